// Stand-in for a Timevale (Tianyin) USB CA key: one container holding a sign and an exchange RSA key pair with
// their certificates. The keys and certificates are made on first use and kept in a device file; the PIN is in the same file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace TGSOFSignApi
{
    public sealed class SofDevice
    {
        public const string DefaultPin = "123456";
        private static readonly object FileLock = new object();

        public string Container, Company, OrgCode, Pin;
        public X509Certificate SignCert, ExchangeCert;
        public AsymmetricKeyParameter SignKey, ExchangeKey;

        /// <summary>Device folder: AUTOBID_TG_DEVICE_DIR, else "device" beside this DLL.</summary>
        public static string Directory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("AUTOBID_TG_DEVICE_DIR");
                if (string.IsNullOrWhiteSpace(dir)) dir = Path.Combine(Path.GetDirectoryName(typeof(SofDevice).Assembly.Location), "device");
                return dir;
            }
        }

        /// <summary>Opens the device; fields missing from device.txt (all of them on first use) are made and saved.</summary>
        public static SofDevice Open()
        {
            lock (FileLock)
            {
                string dir = Directory;
                System.IO.Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, "device.txt");
                var values = new Dictionary<string, string>(StringComparer.Ordinal);
                using (var guard = AcquireLock(path + ".lock"))
                {
                    if (File.Exists(path))
                        foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                        }
                    int known = values.Count;
                    var device = new SofDevice
                    {
                        Container = Get(values, "container", "TGKEY-" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant()),
                        Company = Get(values, "company", "测试投标企业有限公司"),
                        OrgCode = Get(values, "org_code", "91330110MA2TEST01X"),
                        Pin = Get(values, "pin", DefaultPin)
                    };
                    device.SignKey = LoadOrMakeKey(values, "sign", device, out device.SignCert);
                    device.ExchangeKey = LoadOrMakeKey(values, "exchange", device, out device.ExchangeCert);
                    if (values.Count != known)
                    {
                        var lines = new List<string>();
                        foreach (var item in values) lines.Add(item.Key + "=" + item.Value);
                        string temp = path + "." + Guid.NewGuid().ToString("N");
                        File.WriteAllLines(temp, lines, new UTF8Encoding(false));
                        if (File.Exists(path)) File.Delete(path);
                        File.Move(temp, path);
                    }
                    return device;
                }
            }
        }

        private static IDisposable AcquireLock(string path)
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

        private static AsymmetricKeyParameter LoadOrMakeKey(IDictionary<string, string> values, string use, SofDevice device, out X509Certificate cert)
        {
            string key, certText;
            if (values.TryGetValue(use + "_key", out key) && values.TryGetValue(use + "_cert", out certText))
            {
                cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certText));
                return PrivateKeyFactory.CreateKey(Convert.FromBase64String(key));
            }
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            var builder = new X509V3CertificateGenerator();
            byte[] serial = new byte[16];
            new SecureRandom().NextBytes(serial);
            builder.SetSerialNumber(new BigInteger(1, serial));
            builder.SetIssuerDN(new X509Name("CN=AutoBid Test CA,O=AutoBid Test"));
            builder.SetSubjectDN(new X509Name(
                new List<Org.BouncyCastle.Asn1.DerObjectIdentifier> { X509Name.C, X509Name.O, X509Name.OU, X509Name.CN },
                new List<string> { "CN", device.Company, device.OrgCode, device.Company }));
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
