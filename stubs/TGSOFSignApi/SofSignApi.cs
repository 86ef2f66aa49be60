// Stand-in for the Timevale TGSOFSignApi.dll SOF COM class {1246FA8B-...} (GM/T 0020 style SOF_* calls), as loaded by
// AutoBidTgComHost / AutoBidNorravikComHost. Real RSA signing (PKCS#7) and public-key encryption with the stand-in device's key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace TGSOFSignApi
{
    [ComVisible(true)]
    [Guid("1246FA8B-41FD-4B45-90B8-47ED9772A1CD")]
    public sealed class SofSignApi
    {
        private readonly SofDevice _device = SofDevice.Open();
        private readonly HashSet<string> _loggedIn = new HashSet<string>(StringComparer.Ordinal);
        private short _signMethod = 2;
        private string _error = string.Empty;
        private string _server;
        private int _port;

        public int SOF_SetSignWayAndDll(int way, string dll) { return 0; }

        public int SOF_SetSignMethod(short method) { _signMethod = method; return 0; }

        public string SOF_GetSignMethod()
        {
            switch (_signMethod) { case 1: return "SM3_SM2"; case 2: return "SHA1_RSA"; case 3: return "SHA256_RSA"; default: return string.Empty; }
        }

        public string SOF_GetErrorMessage() { return _error; }

        public string SOF_GetUserList() { return _device.Company + "||" + _device.Container + "&&&"; }

        /// <summary>Returns -1 (VARIANT_TRUE) on success, 0 on failure.</summary>
        public int SOF_Login(string container, string pin)
        {
            if (!Known(container)) return 0;
            if (!string.Equals(pin, _device.Pin, StringComparison.Ordinal)) { _error = "PIN incorrect"; return 0; }
            _loggedIn.Add(container);
            return -1;
        }

        public int SOF_Logout(string container) { _loggedIn.Remove(container ?? string.Empty); return -1; }

        public string SOF_ExportUserCert(string container) { return Known(container) ? Convert.ToBase64String(_device.SignCert.GetEncoded()) : string.Empty; }

        public string SOF_ExportExChangeUserCert(string container) { return Known(container) ? Convert.ToBase64String(_device.ExchangeCert.GetEncoded()) : string.Empty; }

        public int SOF_SetServer(string server, short port)
        {
            // The port arrives as a 16-bit value; ports above 32767 wrap negative.
            if (string.IsNullOrWhiteSpace(server) || port == 0) { _error = "invalid server"; return 1; }
            _server = server; _port = (ushort)port;
            return 0;
        }

        /// <summary>Certificate field by GM/T 0020 type code.</summary>
        public string SOF_GetCertInfo(string certB64, short type)
        {
            X509Certificate cert;
            try { cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certB64)); }
            catch (Exception ex) { _error = "invalid certificate: " + ex.Message; return string.Empty; }
            switch (type)
            {
                case 1: return cert.Version.ToString(CultureInfo.InvariantCulture);
                case 2: return cert.SerialNumber.ToString(16).ToUpperInvariant();
                case 5: return cert.IssuerDN.ToString();
                case 6: return Time(cert.NotBefore) + "~" + Time(cert.NotAfter);
                case 7: return cert.SubjectDN.ToString();
                case 0x21: return First(cert.IssuerDN, X509Name.CN);
                case 0x22: return First(cert.IssuerDN, X509Name.O);
                case 0x31: return First(cert.SubjectDN, X509Name.CN);
                case 0x32: return First(cert.SubjectDN, X509Name.O);
                case 0x33: return First(cert.SubjectDN, X509Name.OU);
                case 0x35: return Time(cert.NotBefore);
                case 0x36: return Time(cert.NotAfter);
                default: _error = "unsupported certificate info type " + type; return string.Empty;
            }
        }

        /// <summary>PKCS#7 signed data over the base64-decoded input; mode 0 keeps the content attached.</summary>
        public string SOF_SignDataByP7(string container, string dataB64, int mode)
        {
            if (!_loggedIn.Contains(container ?? string.Empty)) { _error = "not logged in"; return "ERROR:not logged in"; }
            try
            {
                var generator = new CmsSignedDataGenerator();
                generator.AddSigner(_device.SignKey, _device.SignCert, _signMethod == 3 ? CmsSignedGenerator.DigestSha256 : CmsSignedGenerator.DigestSha1);
                generator.AddCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { _device.SignCert }));
                CmsSignedData signed = generator.Generate(new CmsProcessableByteArray(Convert.FromBase64String(dataB64)), mode == 0);
                return Convert.ToBase64String(signed.GetEncoded("DER"));
            }
            catch (Exception ex) { _error = ex.Message; return "ERROR:" + ex.Message; }
        }

        /// <summary>RSA PKCS#1 v1.5 encryption of the text to the certificate's public key; empty when the text is too long for one block.</summary>
        public string SOF_PubKeyEncrypt(string certB64, string text)
        {
            try
            {
                X509Certificate cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certB64));
                var engine = new Pkcs1Encoding(new RsaEngine());
                engine.Init(true, cert.GetPublicKey());
                byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                if (plain.Length > engine.GetInputBlockSize()) { _error = "data too long for public key encryption"; return string.Empty; }
                return Convert.ToBase64String(engine.ProcessBlock(plain, 0, plain.Length));
            }
            catch (Exception ex) { _error = ex.Message; return string.Empty; }
        }

        /// <summary>Decrypts SOF_PubKeyEncrypt output with the container's exchange key.</summary>
        public string SOF_PriKeyDecrypt(string container, string cipherB64)
        {
            if (!_loggedIn.Contains(container ?? string.Empty)) { _error = "not logged in"; return string.Empty; }
            try
            {
                var engine = new Pkcs1Encoding(new RsaEngine());
                engine.Init(false, _device.ExchangeKey);
                byte[] cipher = Convert.FromBase64String(cipherB64);
                return Encoding.UTF8.GetString(engine.ProcessBlock(cipher, 0, cipher.Length));
            }
            catch (Exception ex) { _error = ex.Message; return string.Empty; }
        }

        private bool Known(string container)
        {
            if (string.Equals(container, _device.Container, StringComparison.Ordinal)) return true;
            _error = "container not found: " + container;
            return false;
        }

        private static string First(X509Name name, Org.BouncyCastle.Asn1.DerObjectIdentifier oid)
        {
            var values = name.GetValueList(oid);
            return values.Count > 0 ? values[0] : string.Empty;
        }

        private static string Time(DateTime value) { return value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
    }
}
