// Stand-in for the certificate SDK control (EpBztSDKComLib.CertificateCollectionX / CertificateX) as the mobile-CA adapter
// uses it: a certificate from Base64, public-key encryption to it (CMS envelope), and PKCS#1 signature check ("0" = valid).
using System;
using System.Text;
using CaStandIn;

namespace EpBztSDKComLib
{
    public class CertificateCollectionX
    {
        public CertificateX CreateCertificateBase64(string certificateB64) => new CertificateX(Convert.FromBase64String(certificateB64));
    }

    public class CertificateCollectionXClass : CertificateCollectionX
    {
    }

    public class CertificateX
    {
        private readonly byte[] _der;

        public CertificateX(byte[] der) { _der = der; }

        public string PublicEncryptExt(string data) => Convert.ToBase64String(TestKey.Encrypt(_der, Encoding.UTF8.GetBytes(data ?? "")));

        public object PKCS1VerifyExt(string signatureB64, string original)
        {
            try { return TestKey.Verify(_der, Encoding.UTF8.GetBytes(original ?? ""), Convert.FromBase64String(signatureB64 ?? "")) ? "0" : "1"; }
            catch (FormatException) { return "1"; }
        }
    }
}
