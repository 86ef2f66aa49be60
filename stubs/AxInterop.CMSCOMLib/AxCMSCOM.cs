// Stand-in for the ActiveX wrapper AxCMSCOMLib.AxCMSCOM (CMS certificate control): a WinForms control whose calls work on
// the soft test key (CaStandIn.TestKey). SetPasswd checks the PIN and refuses a wrong one; results of Encrypt, Decrypt
// and Sign are left in EncryptedData, DecryptedData and SignedData as the control does.
using System;
using System.Text;
using System.Windows.Forms;
using CaStandIn;

namespace AxCMSCOMLib
{
    public class AxCMSCOM : Control
    {
        private TestKey _key;
        private string _lastError = "";

        public string EncryptedData { get; private set; } = "";
        public string DecryptedData { get; private set; } = "";
        public string SignedData { get; private set; } = "";

        private bool Fail(string message) { _lastError = message; return false; }

        public bool ClearPasswd() { _key = null; return true; }

        public bool SetPasswd(string szInterface, string szPasswd, int lCKType)
        {
            TestKey key = TestKey.Open();
            if (!key.CheckPin(szPasswd)) return Fail("口令错误");
            _key = key;
            return true;
        }

        /// <summary>The sign (1) or encryption (2) certificate, PEM.</summary>
        public string GetCertEx(short CertType)
        {
            if (_key == null) { Fail("未登录"); return ""; }
            return "-----BEGIN CERTIFICATE-----\n" + (CertType == 2 ? _key.EncCertB64 : _key.SignCertB64) + "\n-----END CERTIFICATE-----\n";
        }

        public bool Encrypt(string Content, string CertPem)
        {
            try { EncryptedData = Convert.ToBase64String(TestKey.Encrypt(Der(CertPem), Encoding.UTF8.GetBytes(Content ?? ""))); return true; }
            catch (Exception error) { return Fail("加密失败：" + error.Message); }
        }

        public bool Decrypt(string EncryptedData)
        {
            if (_key == null) return Fail("未登录");
            byte[] plain = null;
            try { plain = _key.Decrypt(Convert.FromBase64String(EncryptedData ?? "")); } catch (FormatException) { }
            if (plain == null) return Fail("解密失败");
            DecryptedData = Encoding.UTF8.GetString(plain);
            return true;
        }

        public bool Sign(string Content)
        {
            if (_key == null) return Fail("未登录");
            SignedData = Convert.ToBase64String(_key.Sign(Encoding.UTF8.GetBytes(Content ?? "")));
            return true;
        }

        public bool Verify(string Content, string SignedData)
        {
            try { return _key != null && TestKey.Verify(_key.SignCert.GetEncoded(), Encoding.UTF8.GetBytes(Content ?? ""), Convert.FromBase64String(SignedData ?? "")) || Fail("验签失败"); }
            catch (FormatException) { return Fail("验签失败"); }
        }

        /// <summary>Certificate items as the AHCA adapter reads them: 3007 name, 3031 serial, 2007 organisation code, 3041/3042 validity.</summary>
        public string GetCertInfo(string szCertPem, int lItem, string szExOid)
        {
            var cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Der(szCertPem));
            switch (lItem)
            {
                case 3007: return Value(cert, Org.BouncyCastle.Asn1.X509.X509Name.CN);
                case 3031: return cert.SerialNumber.ToString(16).ToUpperInvariant();
                case 2007: return Value(cert, Org.BouncyCastle.Asn1.X509.X509Name.OU);
                case 3041: return cert.NotBefore.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                case 3042: return cert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                default: return "";
            }
        }

        public string GetLastErrorInfo(int errorid) => _lastError;

        private static string Value(Org.BouncyCastle.X509.X509Certificate cert, Org.BouncyCastle.Asn1.DerObjectIdentifier oid)
        {
            var values = cert.SubjectDN.GetValueList(oid);
            return values.Count > 0 ? values[0] : "";
        }

        private static byte[] Der(string pem)
        {
            string body = (pem ?? "").Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "");
            return Convert.FromBase64String(body.Replace("\r", "").Replace("\n", "").Trim());
        }
    }
}
