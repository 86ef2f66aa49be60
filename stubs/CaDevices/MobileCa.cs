// Stand-in for the mobile-certificate helper library (mobileca.PublicMobileCAHelper) the DORTAZO adapter falls back to
// when a mobile certificate is in use: the certificate is the soft test key's (TestKey), found once InitCert has run.
using System;
using System.Text;
using CaStandIn;

namespace mobileca.PublicMobileCAHelper
{
    public static class PublicStaticParameter
    {
        /// <summary>Whether the bid tool runs with a mobile certificate (set by the host; off by default).</summary>
        public static bool IsMobileCa;
        public static string MobileCaDirName = "MobileCA";
    }

    public static class MobileCaHelper
    {
        private static TestKey _key;

        public static bool InitCert(string mobileCaDirPath)
        {
            try { _key = TestKey.Open(); return true; }
            catch (Exception) { _key = null; return false; }
        }

        public static string GetSignCert() => _key?.Serial ?? "";
        public static string GetSignCertPublicKey() => _key?.SignCertB64 ?? "";
        public static string GetEncCertPublicKey() => _key?.EncCertB64 ?? "";
        public static string GetTbdw() => _key?.Company ?? "";
        public static string GetEndTime() => _key?.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "";

        public static string EncryptString(string source)
            => _key == null ? "" : Convert.ToBase64String(TestKey.Encrypt(_key.EncCert.GetEncoded(), Encoding.UTF8.GetBytes(source ?? "")));

        public static string DecryptString(string envelope)
        {
            byte[] plain = null;
            try { plain = _key?.Decrypt(Convert.FromBase64String(envelope ?? "")); } catch (FormatException) { }
            return plain == null ? "" : Encoding.UTF8.GetString(plain);
        }
    }
}
