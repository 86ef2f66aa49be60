/*
 * Collects a six-character PIN in a modal WPF dialog, uses it to unlock a COM certificate
 * component, and then offers encryption, decryption, signing, verification and certificate queries
 * through ICaService. Ahca.Init builds the CmsLib window, takes its embedded Cmscom control and
 * shows the dialog. The view model sets DialogResult to true only for a six-character password.
 * After the PIN is accepted, Init reads the certificate text into CertPem, which the crypto and
 * certificate-info methods check first: while it is empty they return false or an empty string
 * without calling the component. Init must run before any other Ahca member, since Cmscom is only
 * assigned there.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using PMSCommonApi.CA;
using PMSCommonApi;
using AxCMSCOMLib;
using System.Windows.Controls;
using System.Windows.Interop;
using System;

namespace PMSCAService.AHCA
{
    public partial class CmsLib : Window
    {
        /// <summary>
        /// Win32 index GWL_STYLE, passed to GetWindowLong and SetWindowLong to read and write the
        /// window's style bits.
        /// </summary>
        private const int GwlStyle = -16;
        /// <summary>
        /// WS_SYSMENU (0x80000); clearing this style bit removes the title-bar system menu together
        /// with its close button.
        /// </summary>
        private const int WsSysmenu = 524288;

        /// <summary>
        /// 获取窗体的样式
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Writes the style value back, so together with GetWindowLong it forms a read-modify-write
        /// of the window style.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public CmsLib()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The view model receives the window itself, so its commands can read PasswordBox and
            // set DialogResult directly.
            DataContext = new CmsLibViewModel(this);
            Loaded += Window_Loaded;
        }
        /// <summary>
        /// 将窗体的关闭按钮去掉
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window has been created for display, which is
            // why this runs in Loaded rather than in the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;
            // Only the WS_SYSMENU bit is cleared and every other style bit is kept, so the dialog
            // is left through the OK or Cancel commands rather than the title bar.
            SetWindowLong(hwnd, GwlStyle, GetWindowLong(hwnd, GwlStyle) & ~WsSysmenu);
        }
    }

    internal class CmsLibViewModel : ViewModelBase
    {
        CmsLib Window
        {
            get;
        }
        /// <summary>
        /// 点击确定命令绑定方法
        /// </summary>
        public ICommand OkCommand { get { return new DelegateCommand(OnOkCommand); } }

        private void OnOkCommand()
        {
            // Accepts only a password of exactly six characters; for example, five digits shows
            // the prompt and leaves the dialog open, while six sets DialogResult.
            if (Window.PasswordBox.Password.Length != 6 || Window.PasswordBox.Password == "")
            {
                MessageBox.Show("请输入6位口令！");
            }
            else
            {
                // Setting DialogResult on a window opened with ShowDialog ends the modal loop;
                // true is the value Ahca.Init tests before it reads the password.
                Window.DialogResult = true;
                Window?.Close();
            }
        }

        /// <summary>
        /// 点击取消按钮命令绑定方法
        /// </summary>
        public ICommand CancelCommand { get { return new DelegateCommand(OnCancelCommand); } }
        private void OnCancelCommand()
        {
            // False makes ShowDialog in Ahca.Init return false, so Init returns false without
            // setting a password on the component.
            Window.DialogResult = false;
            Window?.Close();
        }

        public CmsLibViewModel(object view)
        {
            // The cast yields null when the argument is not a CmsLib.
            Window = view as CmsLib;
        }
    }
    internal class Ahca : ICaService
    {
        /// <summary>
        /// Holds the certificate text read in Init; while it is empty, the methods below return
        /// false or an empty string.
        /// </summary>
        private string CertPem { get; set; }
        private AxCMSCOM Cmscom { get; set; }

        public bool Init()
        {
            CertPem = "";
            var cmslib = new CmsLib();
            // The control is taken from the window before it is shown, so Cmscom is set even when
            // the user cancels and GetLastErrorText can still query it.
            Cmscom = cmslib.Cmscom;
            if (cmslib.ShowDialog() != true) return false;
            var password = cmslib.PasswordBox.Password;
            try
            {
                // ClearPasswd runs before SetPasswd, and a false from SetPasswd ends Init with
                // CertPem still empty.
                Cmscom.ClearPasswd();
                if (!Cmscom.SetPasswd("P11", password, 1)) return false;
                // The certificate text returned by GetCertEx(1) is passed below to Encrypt and
                // GetCertInfo.
                CertPem = Cmscom.GetCertEx(1);
                return true;
            }
            catch (Exception)
            {
                // Any exception is reported as false, and CertPem stays empty because it is
                // assigned only after GetCertEx returns.
                return false;
            }
        }

        public bool SelectCertificate()
        {
            return true;
        }

        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            encryptStr = "";
            if (CertPem == "") return false;
            var ret = Cmscom.Encrypt(aSourceStr, CertPem);
            // The output is read from EncryptedData only after Encrypt reports success; Decrypt
            // and Sign follow the same call-then-read pattern.
            encryptStr = ret ? Cmscom.EncryptedData : "";
            return ret;
        }

        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            decryptStr = "";
            if (CertPem == "") return false;
            var ret = Cmscom.Decrypt(aSourceStr);
            decryptStr = ret ? Cmscom.DecryptedData : "";
            return ret;
        }

        public bool SignString(string aSourceStr, out string signStr)
        {
            signStr = "";
            if (CertPem == "") return false;
            var ret = Cmscom.Sign(aSourceStr);
            signStr = ret ? Cmscom.SignedData : "";
            return ret;
        }

        public bool VerifyString(string aSourceStr, string signStr)
        {
            // Short-circuits, so Verify is never called while no certificate is loaded.
            return CertPem != "" && Cmscom.Verify(aSourceStr, signStr);
        }

        /// <summary>
        /// 获取证书名称
        /// <returns>证书名称</returns>
        /// </summary>
        public string GetCertificateName()
        {
            // GetCertInfo takes the certificate text and a numeric selector; the info getters
            // below differ only in the selector they pass.
            return CertPem == "" ? "" : Cmscom.GetCertInfo(CertPem, 3007, "");
        }

        /// <summary>
        /// 获取最新的错误信息
        /// <returns>错误信息</returns>
        /// </summary>
        public string GetLastErrorText()
        {
            var err = Cmscom.GetLastErrorInfo(0);
            // An empty error text from the component is replaced by a user-cancellation message.
            return err == "" ? "用户取消！" : err;
        }

        /// <summary>
        /// 获取服务器标识码
        /// <returns>服务器标识码</returns>
        /// </summary>
        public string GetServiceIdentifier()
        {
            return CertPem == "" ? "" : Cmscom.GetCertInfo(CertPem, 3031, "");
        }

        /// <summary>
        /// 获取机构代码号
        /// <returns>机构代码号</returns>
        /// </summary>
        public string GetAcJgdmh()
        {
            return CertPem == "" ? "" : Cmscom.GetCertInfo(CertPem, 2007, "");
        }

        /// <summary>
        /// 获取证书起始时间
        /// <returns>True 成功 False 失败</returns>
        /// </summary>
        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            validPeriodFrom = "";
            if (CertPem == "") return false;
            validPeriodFrom = Cmscom.GetCertInfo(CertPem, 3041, "");
            // Success here means the component returned a non-empty value, not merely that a
            // certificate is loaded.
            return validPeriodFrom != "";
        }

        /// <summary>
        /// 获取证书结束时间
        /// <returns>True 成功 False 失败</returns>
        /// </summary>
        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            validPeriodTo = "";
            if (CertPem == "") return false;
            validPeriodTo = Cmscom.GetCertInfo(CertPem, 3042, "");
            return validPeriodTo != "";
        }

        /// <summary>
        /// 获取可用证书个数
        /// <returns>证书个数</returns>
        /// </summary>
        public int GetCertificatesCount()
        {
            // Reports one certificate without asking the component.
            return 1;
        }

        /// <summary>
        /// 重新选择证书
        /// </summary>
        public bool SelectCaCert()
        {
            return true;
        }

        /// <summary>
        /// 返回签名证书的序列号
        /// 返回值:签名证书的序列号
        /// 失败时返回空的字符串
        /// </summary>
        public string GetCertSerialNumber()
        {
            return "";
        }
    }
}
