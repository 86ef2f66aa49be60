// Part of the local CA agent stand-in: its TLS certificate for 127.0.0.1 / localhost, made once beside the test key
// (TestKey.Directory/agent-tls.pfx). Like the real agent's installer, it puts the certificate in the user's trusted
// root store, so the callers' HTTPS clients accept the agent as they would on Windows.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Store = System.Security.Cryptography.X509Certificates.X509Store;

namespace CaStandIn
{
    internal static class TlsCertificate
    {
        private const string Password = "agent";
        private static readonly object Gate = new object();

        public static X509Certificate2 LoadOrMake()
        {
            lock (Gate)
            {
                Directory.CreateDirectory(TestKey.Directory);
                string path = Path.Combine(TestKey.Directory, "agent-tls.pfx");
                if (!File.Exists(path))
                {
                    string temp = path + "." + Guid.NewGuid().ToString("N");
                    File.WriteAllBytes(temp, Make());
                    try { File.Move(temp, path); }
                    catch (IOException) { File.Delete(temp); }
                }
                byte[] pfx = File.ReadAllBytes(path);
                var store = new Pkcs12StoreBuilder().Build();
                store.Load(new MemoryStream(pfx), Password.ToCharArray());
                foreach (string alias in store.Aliases)
                {
                    X509CertificateEntry[] chain = store.GetCertificateChain(alias);
                    if (chain != null && chain.Length > 1) Trust(chain[chain.Length - 1].Certificate);
                }
                return new X509Certificate2(pfx, Password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
            }
        }

        /// <summary>The root goes into the user's trusted roots: the store API, and on Mono also its TLS stack's store (cert-sync).</summary>
        private static void Trust(X509Certificate root)
        {
            var certificate = new X509Certificate2(root.GetEncoded());
            var store = new X509Store(System.Security.Cryptography.X509Certificates.StoreName.Root,
                System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            try
            {
                if (store.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                    store.Add(certificate);
            }
            finally
            {
                store.Close();
            }
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            string pem = "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(root.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n";
            string trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            string body = Convert.ToBase64String(root.GetEncoded()).Substring(0, 64);
            if (Directory.Exists(trusted))
                foreach (string file in Directory.GetFiles(trusted))
                    if (File.ReadAllText(file).Replace("\r", "").Replace("\n", "").Contains(body)) return;
            string pemFile = Path.Combine(TestKey.Directory, "agent-root.crt");
            File.WriteAllText(pemFile, pem);
            using (var sync = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cert-sync", "--quiet --user \"" + pemFile + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            }))
            {
                sync.StandardOutput.ReadToEnd();
                sync.WaitForExit();
            }
        }

        private static byte[] Make()
        {
            AsymmetricCipherKeyPair rootPair = NewPair(), pair = NewPair();
            var rootName = new X509Name("CN=AutoBid Test CA Agent Root " + Guid.NewGuid().ToString("N").Substring(0, 8) + ",O=AutoBid Test CA Agent");
            var root = Builder(rootName, rootName, rootPair.Public);
            root.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            root.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            X509Certificate rootCert = root.Generate(new Asn1SignatureFactory("SHA256WITHRSA", rootPair.Private));
            var leaf = Builder(rootName, new X509Name("CN=127.0.0.1,O=AutoBid Test CA Agent"), pair.Public);
            leaf.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            leaf.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            leaf.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new[]
            {
                new GeneralName(GeneralName.IPAddress, "127.0.0.1"), new GeneralName(GeneralName.IPAddress, "::1"),
                new GeneralName(GeneralName.DnsName, "localhost")
            }));
            leaf.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            X509Certificate cert = leaf.Generate(new Asn1SignatureFactory("SHA256WITHRSA", rootPair.Private));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("agent", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(cert), new X509CertificateEntry(rootCert) });
            using (var output = new MemoryStream())
            {
                store.Save(output, Password.ToCharArray(), new SecureRandom());
                return output.ToArray();
            }
        }

        private static AsymmetricCipherKeyPair NewPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        private static X509V3CertificateGenerator Builder(X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey)
        {
            byte[] serial = new byte[16];
            new SecureRandom().NextBytes(serial);
            var builder = new X509V3CertificateGenerator();
            builder.SetSerialNumber(new BigInteger(1, serial));
            builder.SetIssuerDN(issuer);
            builder.SetSubjectDN(subject);
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(5));
            builder.SetPublicKey(publicKey);
            return builder;
        }
    }
}
