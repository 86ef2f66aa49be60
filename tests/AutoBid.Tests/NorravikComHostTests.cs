using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>N1: AutoBidNorravikComHost.exe signs every PDF of a manifest through the SOF device stand-in and the seal service stand-in.</summary>
    public sealed class NorravikComHostTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("yhsign");
        private readonly Process _server;
        private readonly int _port;
        private static string Host => Path.Combine(TestPaths.ProductDir, "AutoBidNorravikComHost.exe");

        public NorravikComHostTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            _server = Process.Start(new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "--port " + _port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            try { _server.Kill(); _server.WaitForExit(5000); } catch { }
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void SignAll_SealsEveryPdfWithCompanyAndLegalSignatures()
        {
            string one = WritePdf("one.pdf", 1), three = WritePdf("three.pdf", 3);
            var result = Run(Manifest("测试水印", one, three), "123456");

            Assert.True(result.ExitCode == 0, result.Error);
            Assert.Contains("\nYH_SIGN_ALL|DONE|files=2\n", result.Output.Replace("\r", ""));
            Assert.Contains("HEADLESS|PDF_OK|one.pdf|pages=1", result.Output);
            Assert.Contains("HEADLESS|PDF_OK|three.pdf|pages=3", result.Output);
            foreach (string path in new[] { one, three })
            {
                string raw = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(path));
                Assert.Equal(2, Regex.Matches(raw, "/ByteRange").Count);
                Assert.False(File.Exists(path + ".headless-sign.tmp.pdf"));
            }
        }

        [Fact]
        public void SignAll_WithAWrongPin_FailsAndLeavesThePdfsAlone()
        {
            string one = WritePdf("one.pdf", 1);
            byte[] before = File.ReadAllBytes(one);
            var result = Run(Manifest("", one), "000000");

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("SOF_Login failed", result.Error);
            Assert.DoesNotContain("YH_SIGN_ALL", result.Output);
            Assert.Equal(before, File.ReadAllBytes(one));
        }

        [Fact]
        public void BadArguments_ExitWithUsage()
        {
            Assert.Equal(2, Run("sign-all", "123456", raw: true).ExitCode);
            Assert.Equal(2, Run("sign --manifest x.json", "123456", raw: true).ExitCode);
        }

        private ExeResult Run(string manifestOrArguments, string pin, bool raw = false)
        {
            return CaHostProcess.Run(Host, raw ? manifestOrArguments : "sign-all --manifest \"" + manifestOrArguments + "\" --parent-pid " + Process.GetCurrentProcess().Id,
                new Dictionary<string, string> { { "AUTOBID_TG_DEVICE_DIR", Path.Combine(_dir, "device") }, { "YH_TEST_PIN", pin } });
        }

        private string Manifest(string watermark, params string[] files)
        {
            // The device's only container is read from the SOF stand-in's inventory through the TG host.
            var inventory = CaHostProcess.Run(Path.Combine(TestPaths.ProductDir, "AutoBidTgComHost.exe"), "inventory --sof-dll \"timevale/天印签章PDF版/TGSOFSignApi.dll\"",
                new Dictionary<string, string> { { "AUTOBID_TG_DEVICE_DIR", Path.Combine(_dir, "device") } });
            string[] lines = inventory.Output.Trim().Split('\n');
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(lines[lines.Length - 1].Trim()));
            string account = Regex.Match(json, "\"option_id\":\"([^\"]+)\"").Groups[1].Value;
            var text = new StringBuilder("{\"pin_env\":\"YH_TEST_PIN\",\"sof_dll\":\"timevale/天印签章PDF版/TGSOFSignApi.dll\",\"account\":\"" + account +
                "\",\"seal_server\":\"127.0.0.1\",\"seal_port\":" + _port + ",\"watermark\":\"" + watermark + "\",\"files\":[");
            for (int i = 0; i < files.Length; i++) text.Append(i == 0 ? "" : ",").Append("{\"path\":\"" + files[i].Replace("\\", "\\\\") + "\"}");
            string path = Path.Combine(_dir, "manifest.json");
            File.WriteAllText(path, text.Append("]}").ToString(), new UTF8Encoding(false));
            return path;
        }

        /// <summary>A minimal PDF of blank A4 pages.</summary>
        private string WritePdf(string name, int pages)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>" };
            var kids = new StringBuilder();
            for (int i = 0; i < pages; i++) kids.Append(3 + i).Append(" 0 R ");
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages + " >>");
            for (int i = 0; i < pages; i++) objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>");
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++) { offsets.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }
    }
}
