using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Valtato;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// The Valtato platform flows of AutoBidTool (010) against the stand-in sites (PlatformServer --valtato): the CA login
    /// through the government OAuth portal into the trading site, the tender download and the clarification check.
    /// The platform setting is process-wide, so these share the "TgDevice" collection with the other tests that set it.
    /// </summary>
    [Collection("TgDevice")]
    public class ValtatoFlowTests
    {
        private const string Pin = "246810";

        private static Process ValtatoServer(string dir, out byte[] tender)
        {
            tender = Encoding.ASCII.GetBytes("%PMS-4.0%").Concat(Enumerable.Range(0, 4096).Select(i => (byte)(i * 7))).ToArray();
            string tenderFile = Path.Combine(dir, "tender.交易文件");
            File.WriteAllBytes(tenderFile, tender);
            string file = Path.Combine(dir, "valtato-site.json");
            File.WriteAllText(file, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "company", ValtatoCliTests.Bidder }, { "credit_code", ValtatoCliTests.CreditCode }, { "pin", Pin },
                { "inventory_certificates", new[] { CaStandIn.TestKey.Open().SignCertB64 } },
                { "qualifications", new[] { new Dictionary<string, object> { { "certificateName", "建筑工程施工总承包" }, { "qualificationLevel", "QL01" } } } },
                { "projects", new[]
                    {
                        new Dictionary<string, object> { { "project_code", "BJ2026-020" }, { "project_name", "滨江下载工程" }, { "tender_file", tenderFile }, { "clarifications", 0 } },
                        new Dictionary<string, object> { { "project_code", "BJ2026-021" }, { "project_name", "滨江澄清工程" }, { "tender_file", tenderFile }, { "clarifications", 1 } }
                    } }
            }), new UTF8Encoding(false));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var server = Process.Start(new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "--port " + port + " --valtato \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("LISTENING", server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable(ValtatoHttpSession.PlatformVariable, "http://127.0.0.1:" + port);
            return server;
        }

        private static void Stop(Process server)
        {
            Environment.SetEnvironmentVariable(ValtatoHttpSession.PlatformVariable, null);
            try { server.Kill(); server.WaitForExit(5000); } catch { }
            server.Dispose();
        }

        [Fact]
        public void Ca_login_downloads_the_tender_and_checks_clarifications()
        {
            string dir = TestPaths.NewTempDir("bj-site");
            var server = ValtatoServer(dir, out byte[] tender);
            try
            {
                new RegionalCaCredentialStore(dir).SavePin(RegionalCaCredentialStore.ValtatoCaName, Pin);
                var client = ValtatoRuntime.CreatePlatformClient(dir);
                client.BindIdentity(ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode);

                string target = Path.Combine(dir, "downloads", "BJ2026-020.交易文件");
                Assert.Equal(target, client.DownloadTenderFile("BJ2026-020", target));
                Assert.Equal(tender, File.ReadAllBytes(target));
                Assert.False(string.IsNullOrEmpty(((IValtatoCertificateIdentitySource)client).LastLoginCertificateSerial));

                Assert.False(client.HasClarification("BJ2026-020"));
                Assert.True(client.HasClarification("BJ2026-021"));
            }
            finally
            {
                Stop(server);
            }
        }

        [Fact]
        public void Ca_login_with_a_wrong_pin_is_refused()
        {
            string dir = TestPaths.NewTempDir("bj-site");
            var server = ValtatoServer(dir, out _);
            try
            {
                new RegionalCaCredentialStore(dir).SavePin(RegionalCaCredentialStore.ValtatoCaName, "000000");
                var client = ValtatoRuntime.CreatePlatformClient(dir);
                client.BindIdentity(ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode);

                var error = Assert.Throws<ValtatoException>(() => client.HasClarification("BJ2026-020"));
                Assert.Equal("login", error.Stage);
            }
            finally
            {
                Stop(server);
            }
        }

        [Fact]
        public void Submit_reaches_state_1_on_the_same_record_and_a_clarification_withdraws_it()
        {
            string dir = TestPaths.NewTempDir("bj-site");
            var server = ValtatoServer(dir, out _);
            try
            {
                new RegionalCaCredentialStore(dir).SavePin(RegionalCaCredentialStore.ValtatoCaName, Pin);
                var client = ValtatoRuntime.CreatePlatformClient(dir);
                client.BindIdentity(ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode);
                string bidFile = Path.Combine(dir, "测试投标单位有限公司(1A2B3C4D).响应文件");
                File.WriteAllBytes(bidFile, Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray());
                var request = new ValtatoSubmitRequest
                {
                    ProjectCode = "BJ2026-020", ProjectName = "滨江下载工程", BidFile = bidFile, ExpectedSha256 = ValtatoValues.Sha256File(bidFile),
                    CompanyName = ValtatoCliTests.Bidder, CreditCode = ValtatoCliTests.CreditCode, Contact = "张三", Phone = "13800000000",
                    ResponsePrice = "1234.56", Duration = "365", CertificateNames = new List<string> { "建筑工程施工总承包" }
                };

                var codes = ValtatoQualificationResolver.Resolve(request.CertificateNames, client.GetQualificationOptions(request.ProjectCode));
                Assert.Equal(new[] { "QL01" }, codes);
                var submitted = client.Submit(request, codes);
                Assert.True(submitted.SavedState2 && submitted.SubmittedState1 && submitted.VerifiedState1);
                Assert.Equal(1, client.GetSubmission(request.ProjectCode, submitted.BidfinancingId).State);

                var withdrawn = client.Withdraw(request.ProjectCode, submitted.BidfinancingId, request.ExpectedSha256);
                Assert.Equal(4, withdrawn.State);
                Assert.Equal(submitted.BidfinancingId, withdrawn.BidfinancingId);
                Assert.Throws<ValtatoException>(() => client.Withdraw(request.ProjectCode, submitted.BidfinancingId, request.ExpectedSha256));
            }
            finally
            {
                Stop(server);
            }
        }

        [Fact]
        public void Qualifications_the_company_does_not_hold_are_not_submitted()
        {
            var options = new List<ValtatoQualificationOption> { new ValtatoQualificationOption { CertificateName = "市政公用工程施工总承包", QualificationLevel = "QL02" } };
            Assert.Equal("BJ_QUALIFICATION_NOT_MATCHED",
                Assert.Throws<ValtatoException>(() => ValtatoQualificationResolver.Resolve(new List<string> { "建筑工程施工总承包" }, options)).Code);
        }

        [Fact]
        public void Opening_signs_in_and_predecrypts_the_submitted_response_with_the_signing_key()
        {
            string dir = TestPaths.NewTempDir("bj-site");
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                var server = ValtatoServer(dir, out _);
                try
                {
                    new RegionalCaCredentialStore(dir).SavePin(RegionalCaCredentialStore.ValtatoCaName, Pin);
                    var client = ValtatoRuntime.CreatePlatformClient(dir);
                    client.BindIdentity(ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode);
                    string bidFile = Path.Combine(dir, "开标.响应文件");
                    File.WriteAllBytes(bidFile, new byte[4096]);
                    var request = new ValtatoSubmitRequest
                    {
                        ProjectCode = "BJ2026-021", ProjectName = "滨江澄清工程", BidFile = bidFile, ExpectedSha256 = ValtatoValues.Sha256File(bidFile),
                        Contact = "张三", Phone = "13800000000", CertificateNames = new List<string> { "建筑工程施工总承包" }
                    };
                    var submitted = client.Submit(request, new List<string> { "QL01" });

                    Assert.Throws<ValtatoException>(() => client.SignInAndPredecrypt(request.ProjectCode, ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode,
                        "000000", submitted.BidfinancingId, "张三", "13800000000"));
                    var opened = client.SignInAndPredecrypt(request.ProjectCode, ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode,
                        CaStandIn.TestKey.DefaultPin, submitted.BidfinancingId, "张三", "13800000000");
                    Assert.True(opened.SignedIn && opened.Decrypted && opened.DecodeSubmitted);
                    Assert.Equal("2", opened.State);
                }
                finally
                {
                    Stop(server);
                }
            }
        }
    }
}
