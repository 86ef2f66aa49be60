// Stand-in for the TIMEVALE ZJCA USB-key control (TgSignLib.TgSignControl / TgSignControlClass): managed, over the soft
// test key (TestKey), so the adapter's "new TgSignControlClass()" works on Mono. Return codes: 0 is success.
using System;
using System.Text;
using CaStandIn;

namespace TgSignLib
{
    public class TgSignControl
    {
        private TestKey _key;

        private TestKey Key => _key ?? (_key = TestKey.Open());

        public int GetCertData() { try { return Key != null ? 0 : 1; } catch (Exception) { return 1; } }
        public short SelectOnlyOneCert(string issuerFilter) => (short)GetCertData();
        public string GetCertSerialNumber() => _key?.Serial ?? "";
        public string GetBase64Cert(short certType) => _key == null ? "" : certType == 1 ? _key.SignCertB64 : _key.EncCertB64;
        public string GetCommonName() => _key?.Company ?? "";
        public string GetJgdmh() => _key?.OrgCode ?? "";
        public string GetCertEndDate() => _key?.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "";

        public string Encrypt(string data, string certB64)
        {
            try { return Convert.ToBase64String(TestKey.Encrypt(Convert.FromBase64String(certB64), Encoding.UTF8.GetBytes(data ?? ""))); }
            catch (Exception) { return ""; }
        }

        public string Decrypt(string data)
        {
            byte[] plain = null;
            try { plain = Key.Decrypt(Convert.FromBase64String(data ?? "")); } catch (FormatException) { }
            return plain == null ? "" : Encoding.UTF8.GetString(plain);
        }

        public string SignData(string data, short certType) => Convert.ToBase64String(Key.Sign(Encoding.UTF8.GetBytes(data ?? "")));

        public int VerifyData(string data, string signature, short certType)
        {
            try { return TestKey.Verify(Key.SignCert.GetEncoded(), Encoding.UTF8.GetBytes(data ?? ""), Convert.FromBase64String(signature ?? "")) ? 0 : 1; }
            catch (FormatException) { return 1; }
        }
    }

    public class TgSignControlClass : TgSignControl
    {
    }
}
