// Stand-in for the XSCATool CA control (XSCAToolLib.CATool / CAToolClass) over the soft test key (TestKey). The real
// control only works with a licence added by AddLicense; no licence exists here, so this stand-in keeps that check in
// force: ESSInitClientCert refuses until a licence it can verify is added (none can be), and reports why.
using System;
using System.Text;
using CaStandIn;

namespace XSCAToolLib
{
    public enum InputType
    {
        IN_STR = 0,
        IN_FILE = 1
    }

    public class CATool
    {
        private TestKey _key;
        private int _errorCode;
        private string _errorInfo = "";
        private string _license;

        private string Fail(int code, string message) { _errorCode = code; _errorInfo = message; return ""; }

        public void AddLicense(string license) { _license = license; }
        public void GetCAModule(string caListUrl) { }
        public void SetCertRequirement(string requirement, int type) { }

        public bool ESSInitClientCert()
        {
            if (!LicenseValid(_license)) { Fail(9001, "控件授权无效"); return false; }
            _key = TestKey.Open();
            return true;
        }

        /// <summary>The licence check of the control: no licence can be verified here.</summary>
        private static bool LicenseValid(string license) => false;

        public string ESSClientSignCertSN() => _key?.Serial ?? Fail(9002, "证书未初始化");
        public string ESSClientSignCertCN() => _key?.Company ?? Fail(9002, "证书未初始化");
        public string ESSSignCert() => _key?.SignCertB64 ?? Fail(9002, "证书未初始化");
        public string ESSEncCert() => _key?.EncCertB64 ?? Fail(9002, "证书未初始化");
        public string ESSGetCertDeadline() => _key?.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? Fail(9002, "证书未初始化");

        public string ESSSignData(string data, string cert, int inputType, int flag)
            => _key == null ? Fail(9002, "证书未初始化") : Convert.ToBase64String(_key.Sign(Encoding.UTF8.GetBytes(data ?? "")));

        public bool ESSVerifyData(string data, string signature, int inputType)
        {
            try { return _key != null && TestKey.Verify(_key.SignCert.GetEncoded(), Encoding.UTF8.GetBytes(data ?? ""), Convert.FromBase64String(signature ?? "")); }
            catch (FormatException) { return false; }
        }

        public string ESSEnvelopEncData(string data, string cert, int inputType)
        {
            try { return Convert.ToBase64String(TestKey.Encrypt(Convert.FromBase64String(cert), Encoding.UTF8.GetBytes(data ?? ""))); }
            catch (Exception error) { return Fail(9003, "加密失败：" + error.Message); }
        }

        public string ESSEnvelopDecData(string data, int inputType)
        {
            if (_key == null) return Fail(9002, "证书未初始化");
            byte[] plain = null;
            try { plain = _key.Decrypt(Convert.FromBase64String(data ?? "")); } catch (FormatException) { }
            return plain == null ? Fail(9004, "解密失败") : Encoding.UTF8.GetString(plain);
        }

        public string GetErrorInfo() => _errorInfo;
        public int GetErrorCode() => _errorCode;
        public string GetErrorMsg(int code) => code == _errorCode ? _errorInfo : "";
    }

    public class CAToolClass : CATool
    {
    }
}
