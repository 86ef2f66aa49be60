/*
 * A modal WPF window that shows one QR code and waits for it to be scanned. The constructor gets
 * the QR content from its view model, draws it with ZXing into the QrCode image, and starts a
 * background thread that polls the scan result. When the reply reports qrstatus "02", the thread
 * stores the raw JSON in QrCodeRespone, then sets Result and closes the window on the UI thread.
 * Callers of ShowDialog therefore read both properties only after it returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PMSCAService.ZJHRMobileCA.ViewModel;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ZXing;

namespace PMSCAService.ZJHRMobileCA.View
{
    public partial class QrCodeView : Window
    {
        private Thread _thread; 
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        private QrCodeViewModel qrCodeViewModel { get; set; }
        public Boolean Result { get; set; } = false;
        public string QrCodeRespone { get; set; }
        public QrCodeView(string QrCodeType,string aSourceStr)
        {
            InitializeComponent();
            qrCodeViewModel=new QrCodeViewModel();
            DataContext = qrCodeViewModel;
            BuildQrCode(QrCodeType, aSourceStr);
            _thread = new Thread(GetIsScaned);
            _thread.Start();//开始线程 
        }
        /// <summary>
        /// Type "2" builds a signing request, "5" a decryption request, and any other type a plain
        /// certificate request. Empty text, as after a failed post, leaves the image blank.
        /// </summary>
        public void BuildQrCode(string QrCodeType, string aSourceStr)
        {
            string Text = "";
            switch (QrCodeType)
            {
                case "2":
                    Text = qrCodeViewModel.CreateSignQR(QrCodeType, aSourceStr);
                    break;
                case "5":
                    Text = qrCodeViewModel.CreateDecQR(QrCodeType, aSourceStr);
                    break;
                default:
                    Text = qrCodeViewModel.CreateQR(QrCodeType);
                    break;
            }

            if(!string.IsNullOrEmpty(Text))
            {
                //生成二维码
                var writer = new BarcodeWriter();
                writer.Format = BarcodeFormat.QR_CODE;
                var bitmap = writer.Write(Text);
                //将二维码转为WPF格式，并显示出来
                IntPtr hBitmap = bitmap.GetHbitmap();
                System.Windows.Media.ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                bitmap.Dispose();
                QrCode.Source = wpfBitmap;
            }
        }

        /// <summary>
        /// Polls once a second until qrstatus is "02" or more than 120 seconds have passed. A null
        /// or empty reply counts as not scanned yet. On timeout it simply returns, leaving the
        /// window open with Result false.
        /// </summary>
        private void GetIsScaned()
        {
            long ticks = DateTime.Now.Ticks;
            while (_thread != null && _thread.IsAlive)
            {
                this.Closed += MainWindow_OnClosed;
                string ret = qrCodeViewModel.QueryQRResult();
                JObject userInfo = string.IsNullOrEmpty(ret) ? null : (JObject)JsonConvert.DeserializeObject(ret);
                string qrstatus = userInfo?["custom"]?["qrstatus"]?.ToString();
                if ("02".Equals(qrstatus))
                {
                    QrCodeRespone = ret;
                    this.Dispatcher?.BeginInvoke(new Action(() =>
                    {
                        Result = true;
                        this.Close();
                    }));
                    Thread.Sleep(1500);
                    return;
                }
                else
                {
                    Thread.Sleep(1000);
                    //检测时长
                    TimeSpan stopDate = new TimeSpan(DateTime.Now.Ticks - ticks);
                    if (stopDate.TotalSeconds > 120) return;
                }
            }
        }

        /// <summary>
        /// Closing the window stops the polling thread and forces a garbage collection.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            _thread?.Abort();
            GC.Collect();
        }
    }
}
