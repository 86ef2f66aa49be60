// Stand-in for a CA USB key: one soft token with a sign and an encryption RSA key pair and their certificates,
// made on first use and kept in a device folder (AUTOBID_CA_DEVICE_DIR, else <AppData>/AutoBidCaDevice).
// Its PIN is set when it is made (AUTOBID_CA_DEVICE_PIN, else 123456) and a wrong PIN is refused.
// Signatures are PKCS#1 SHA-256 with RSA; encryption is a CMS (PKCS#7) envelope to the peer's certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CaStandIn
{
    public sealed class TestKey
    {
        public const string DefaultPin = "123456";
        private static readonly object FileLock = new object();

        public string Company, OrgCode, UKeySerial;
        public X509Certificate SignCert, EncCert;
        private AsymmetricKeyParameter _signKey, _encKey;
        private string _pin;

        public static string Directory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("AUTOBID_CA_DEVICE_DIR");
                return string.IsNullOrWhiteSpace(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoBidCaDevice")
                    : dir;
            }
        }

        /// <summary>Opens the key; what device.txt lacks (all of it on first use) is made and saved.</summary>
        public static TestKey Open()
        {
            lock (FileLock)
            {
                System.IO.Directory.CreateDirectory(Directory);
                string path = Path.Combine(Directory, "device.txt");
                using (Lock(path + ".lock"))
                {
                    var values = new Dictionary<string, string>(StringComparer.Ordinal);
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                        }
                    }
                    int known = values.Count;
                    var key = new TestKey
                    {
                        Company = Get(values, "company", "测试投标单位有限公司"),
                        OrgCode = Get(values, "org_code", "91330100MA2TEST88X"),
                        UKeySerial = Get(values, "ukey_sn", "UK" + Guid.NewGuid().ToString("N").Substring(0, 14).ToUpperInvariant()),
                        _pin = Get(values, "pin", Environment.GetEnvironmentVariable("AUTOBID_CA_DEVICE_PIN") ?? DefaultPin)
                    };
                    key._signKey = KeyPair(values, "sign", key, out key.SignCert);
                    key._encKey = KeyPair(values, "enc", key, out key.EncCert);
                    if (values.Count != known)
                    {
                        var lines = new List<string>();
                        foreach (var item in values) lines.Add(item.Key + "=" + item.Value);
                        string temp = path + "." + Guid.NewGuid().ToString("N");
                        File.WriteAllLines(temp, lines, new UTF8Encoding(false));
                        if (File.Exists(path)) File.Delete(path);
                        File.Move(temp, path);
                    }
                    return key;
                }
            }
        }

        public bool CheckPin(string pin) => pin != null && pin == _pin;

        /// <summary>The sign key, for a signature the key computes itself (PDF signatures).</summary>
        internal AsymmetricKeyParameter SignKey => _signKey;

        /// <summary>Serial of the sign certificate, upper-case hex.</summary>
        public string Serial => SignCert.SerialNumber.ToString(16).ToUpperInvariant();
        public string SignCertB64 => Convert.ToBase64String(SignCert.GetEncoded());
        public string EncCertB64 => Convert.ToBase64String(EncCert.GetEncoded());

        public byte[] Sign(byte[] data)
        {
            ISigner signer = SignerUtilities.GetSigner("SHA256WITHRSA");
            signer.Init(true, _signKey);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        public static bool Verify(byte[] certificate, byte[] data, byte[] signature)
        {
            try
            {
                ISigner signer = SignerUtilities.GetSigner("SHA256WITHRSA");
                signer.Init(false, new X509CertificateParser().ReadCertificate(certificate).GetPublicKey());
                signer.BlockUpdate(data, 0, data.Length);
                return signer.VerifySignature(signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A CMS envelope of the data for the holder of the given certificate (DER).</summary>
        public static byte[] Encrypt(byte[] certificate, byte[] data)
        {
            var generator = new CmsEnvelopedDataGenerator();
            generator.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(certificate));
            return generator.Generate(new CmsProcessableByteArray(data), CmsEnvelopedGenerator.Aes128Cbc).GetEncoded();
        }

        /// <summary>Opens an envelope made for this key's encryption (or sign) certificate; null if it is not for this key.</summary>
        public byte[] Decrypt(byte[] envelope)
        {
            try
            {
                foreach (RecipientInformation recipient in new CmsEnvelopedData(envelope).GetRecipientInfos().GetRecipients())
                {
                    if (recipient.RecipientID.Match(EncCert)) return recipient.GetContent(_encKey);
                    if (recipient.RecipientID.Match(SignCert)) return recipient.GetContent(_signKey);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static IDisposable Lock(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose); }
                catch (IOException) when (attempt < 200) { System.Threading.Thread.Sleep(50); }
            }
        }

        private static string Get(IDictionary<string, string> values, string key, string fallback)
        {
            string value;
            if (!values.TryGetValue(key, out value) || value.Length == 0) values[key] = value = fallback;
            return value;
        }

        private static AsymmetricKeyParameter KeyPair(IDictionary<string, string> values, string use, TestKey key, out X509Certificate cert)
        {
            string privateKey, certText;
            if (values.TryGetValue(use + "_key", out privateKey) && values.TryGetValue(use + "_cert", out certText))
            {
                cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certText));
                return PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            }
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            byte[] serial = new byte[16];
            new SecureRandom().NextBytes(serial);
            var builder = new X509V3CertificateGenerator();
            builder.SetSerialNumber(new BigInteger(1, serial));
            builder.SetIssuerDN(new X509Name("C=CN,O=AutoBid Test CA,CN=AutoBid Test CA"));
            builder.SetSubjectDN(new X509Name(
                new List<Org.BouncyCastle.Asn1.DerObjectIdentifier> { X509Name.C, X509Name.O, X509Name.OU, X509Name.CN },
                new List<string> { "CN", key.Company, key.OrgCode, key.Company }));
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(2));
            builder.SetPublicKey(pair.Public);
            builder.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(use == "sign"
                ? KeyUsage.DigitalSignature | KeyUsage.NonRepudiation
                : KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment));
            cert = builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            values[use + "_key"] = Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(pair.Private).GetDerEncoded());
            values[use + "_cert"] = Convert.ToBase64String(cert.GetEncoded());
            return pair.Private;
        }
    }
}
