using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>T1-T4: AutoBidTgComHost.exe against the TGSOFSignApi device stand-in, read as the callers in 010 read it.</summary>
    [Collection("TgDevice")]
    public sealed class TgComHostTests : IDisposable
    {
        private readonly string _device = TestPaths.NewTempDir("tgdevice");
        private static string Host => Path.Combine(TestPaths.ProductDir, "AutoBidTgComHost.exe");
        private static string SofDll => Path.Combine(TestPaths.ProductDir, "timevale", "天印签章PDF版", "TGSOFSignApi.dll");

        public void Dispose() { try { Directory.Delete(_device, true); } catch { } }

        [Fact]
        public void VerifyPin_AcceptsTheDevicePin_AndRefusesAWrongOne()
        {
            string account = (string)Inventory()[0]["option_id"];
            var ok = Run("verify-pin --sof-dll \"" + SofDll + "\" --account " + account + " --pin-env TG_TEST_PIN", "123456");
            Assert.Equal(0, ok.ExitCode);
            Assert.Contains("TG_CA_PIN_OK", ok.Output);

            var wrong = Run("verify-pin --sof-dll \"" + SofDll + "\" --account " + account + " --pin-env TG_TEST_PIN", "654321");
            Assert.NotEqual(0, wrong.ExitCode);
            Assert.DoesNotContain("CA_PIN_OK", wrong.Output);
            Assert.Contains("PIN", wrong.Error);
        }

        [Fact]
        public void PublicCrypto_EncryptsToTheCertificate_AndReportsItsHolder()
        {
            var row = Inventory()[0];
            var result = LastLineJson(Run("public-crypto --manifest \"" + Manifest(row["exchange_cert"], "K3y16CharsLong!!") + "\"", null));
            Assert.Equal(row["exchange_serial"], result["xlh"]);
            Assert.Equal("测试投标企业有限公司", result["qymc"]);
            Assert.Equal("91330110MA2TEST01X", result["qydm"]);
            Assert.False(string.IsNullOrEmpty(result["cert_after"]));

            // The cipher opens with the device's exchange key only.
            Environment.SetEnvironmentVariable("AUTOBID_TG_DEVICE_DIR", _device);
            Type type = System.Reflection.Assembly.LoadFrom(SofDll).GetType("TGSOFSignApi.SofSignApi");
            object sof = Activator.CreateInstance(type);
            Environment.SetEnvironmentVariable("AUTOBID_TG_DEVICE_DIR", null);
            Assert.Equal(-1, type.GetMethod("SOF_Login").Invoke(sof, new object[] { row["option_id"], "123456" }));
            Assert.Equal("K3y16CharsLong!!", type.GetMethod("SOF_PriKeyDecrypt").Invoke(sof, new object[] { row["option_id"], result["cipher"] }));
        }

        [Fact]
        public void CertInfo_ReportsTheCertificateWithoutCipher()
        {
            var row = Inventory()[0];
            var result = LastLineJson(Run("cert-info --manifest \"" + Manifest(row["sign_cert"], null) + "\"", null));
            Assert.Equal(row["serial"], result["xlh"]);
            Assert.Equal(row["valid_to"], result["cert_after"]);
            Assert.False(result.ContainsKey("cipher"));
        }

        [Fact]
        public void Inventory_ListsTheContainerWithBothCertificates()
        {
            var rows = Inventory();
            Assert.Single(rows);
            var row = rows[0];
            Assert.False(string.IsNullOrEmpty(row["option_id"]));
            Assert.NotEqual(row["serial"], row["exchange_serial"]);
            Assert.Equal("91330110MA2TEST01X", row["org_code"]);
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(row["sign_cert"]));
            Assert.Equal((row["serial"]).TrimStart('0'), cert.SerialNumber.TrimStart('0'));
        }

        [Fact]
        public void BadArguments_ExitWithUsage()
        {
            Assert.Equal(2, Run("sign-everything", null).ExitCode);
            Assert.Equal(2, Run("inventory --sof-dll", null).ExitCode);
            Assert.Equal(2, Run("verify-pin --sof-dll x.dll --account a", null).ExitCode); // no --pin-env
            Assert.Equal(1, Run("inventory --sof-dll /nonexistent/TGSOFSignApi.dll", null).ExitCode);
        }

        private List<Dictionary<string, string>> Inventory()
        {
            var rows = new List<Dictionary<string, string>>();
            var result = Run("inventory --sof-dll \"" + SofDll + "\" --parent-pid " + Process.GetCurrentProcess().Id, null);
            Assert.True(result.ExitCode == 0, result.Error);
            foreach (XElement row in Json(Decode(result.Output)).Elements())
                rows.Add(Fields(row));
            return rows;
        }

        private string Manifest(string cert, string text)
        {
            string path = Path.Combine(_device, Guid.NewGuid().ToString("N") + ".json");
            string json = "{\"sof_dll\":\"" + SofDll.Replace("\\", "\\\\") + "\",\"cert\":\"" + cert + "\"" + (text == null ? "" : ",\"text\":\"" + text + "\"") + "}";
            File.WriteAllText(path, json, new UTF8Encoding(false));
            return path;
        }

        private static Dictionary<string, string> LastLineJson(ExeResult result)
        {
            Assert.True(result.ExitCode == 0, result.Error);
            return Fields(Json(Decode(result.Output)));
        }

        private static XElement Json(string text)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(text), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }

        private static Dictionary<string, string> Fields(XElement item)
        {
            return item.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        private static string Decode(string output)
        {
            string[] lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return Encoding.UTF8.GetString(Convert.FromBase64String(lines[lines.Length - 1]));
        }

        private ExeResult Run(string arguments, string pin)
        {
            var environment = new Dictionary<string, string> { { "AUTOBID_TG_DEVICE_DIR", _device } };
            if (pin != null) environment["TG_TEST_PIN"] = pin;
            return CaHostProcess.Run(Host, arguments, environment);
        }
    }

    /// <summary>Runs a CA host exe from the product folder (under mono off Windows) with extra environment variables.</summary>
    internal static class CaHostProcess
    {
        public static ExeResult Run(string exe, string arguments, IDictionary<string, string> environment)
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var psi = new ProcessStartInfo(windows ? exe : "mono", windows ? arguments : "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = new UTF8Encoding(false),
                WorkingDirectory = TestPaths.ProductDir
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var item in environment) psi.EnvironmentVariables[item.Key] = item.Value;
            using (var p = Process.Start(psi))
            {
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(120000)) { try { p.Kill(); } catch { } throw new TimeoutException(arguments); }
                p.WaitForExit();
                return new ExeResult { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }
    }
}
