// Stand-in for the CaTool CA ActiveX control (coclass MelnoNo.CaToolClass behind the ICaTool interop in 002):
// a managed class over the soft test key (TestKey), so "new CaToolClass()" works on Mono, where COM activation does not.
using System;
using System.Text;
using CaStandIn;

namespace MelnoNo
{
    public class CaToolClass : CaTool
    {
        private TestKey _key;
        private int _errorCode;
        private string _errorMsg = "";

        private string Fail(int code, string message) { _errorCode = code; _errorMsg = message; return ""; }

        public stdole.IFontDisp get_Font() => null;
        public void let_Font(stdole.IFontDisp Value) { }
        public void set_Font(ref stdole.IFontDisp Value) { }

        public bool Ralviren_LoadCa(short nCaType)
        {
            try { _key = TestKey.Open(); _errorCode = 0; return true; }
            catch (Exception error) { Fail(1, "未检测到CA锁：" + error.Message); return false; }
        }

        public void Ralviren_CloseCa() { _key = null; }
        public short Ralviren_GetCaType() => (short)(_key == null ? 0 : 1);
        public string Ralviren_GetVersion() => "1.0";
        public string Ralviren_GetKeySerial() => _key?.UKeySerial ?? Fail(2, "CA锁未加载");
        public int Ralviren_GetErrorCode() => _errorCode;
        public string Ralviren_GetErrorMsg(int nErrCode) => nErrCode == _errorCode ? _errorMsg : "";
        public string Ralviren_GetSignCert() => _key?.SignCertB64 ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetEnrcCert() => _key?.EncCertB64 ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetSignCertSN() => _key?.Serial ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetSignCertCoName() => _key?.Company ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetSignCertCoCode() => _key?.OrgCode ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetSignCertEndTime() => _key?.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetSignCertIssuerDN() => _key?.SignCert.IssuerDN.ToString() ?? Fail(2, "CA锁未加载");
        public string Ralviren_GetSignCertDN() => _key?.SignCert.SubjectDN.ToString() ?? Fail(2, "CA锁未加载");

        public string Ralviren_EncryptData(string nData, string nCert)
        {
            try { return Convert.ToBase64String(TestKey.Encrypt(Convert.FromBase64String(nCert), Encoding.UTF8.GetBytes(nData ?? ""))); }
            catch (Exception error) { return Fail(3, "加密失败：" + error.Message); }
        }

        public string Ralviren_DecryptData(string nData)
        {
            if (_key == null) return Fail(2, "CA锁未加载");
            byte[] plain = null;
            try { plain = _key.Decrypt(Convert.FromBase64String(nData ?? "")); } catch (FormatException) { }
            return plain == null ? Fail(4, "解密失败") : Encoding.UTF8.GetString(plain);
        }

        public string Ralviren_EncryptSignData(string nData)
        {
            if (_key == null) return Fail(2, "CA锁未加载");
            return Convert.ToBase64String(_key.Sign(Encoding.UTF8.GetBytes(nData ?? "")));
        }

        /// <summary>0 when the signature verifies against the given certificate (or, for this key's own certificate, its sign certificate).</summary>
        public int Ralviren_DecryptSignData(string nData, string nSignValue, string nCert)
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(nData ?? ""), signature = Convert.FromBase64String(nSignValue ?? "");
                if (TestKey.Verify(Convert.FromBase64String(nCert), data, signature)) return 0;
                if (_key != null && nCert == _key.EncCertB64 && TestKey.Verify(_key.SignCert.GetEncoded(), data, signature)) return 0;
            }
            catch (FormatException) { }
            _errorCode = 5; _errorMsg = "验签失败";
            return 5;
        }
    }
}
