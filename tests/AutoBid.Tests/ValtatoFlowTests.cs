using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Valtato;
using AutoBidWorker;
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
                        new Dictionary<string, object> { { "project_code", "BJ2026-021" }, { "project_name", "滨江澄清工程" }, { "tender_file", tenderFile }, { "clarifications", 1 } },
                        new Dictionary<string, object> { { "project_code", "BJ2026-030" }, { "project_name", "滨江递交工程" }, { "tender_file", tenderFile }, { "clarifications", 0 } }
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

        /// <summary>W9 through the worker's BJXEJY lane: the tender downloaded after the CA login, the template rendered to PDF, the engine's formal response file sealed at the keywords (the PDF seal controls' stand-in), re-inspected, the sidecar written and the submit scheduled.</summary>
        [Fact]
        public void W9_generation_makes_the_signed_response_file_and_sidecar()
        {
            string dir = ValtatoToolTests.BaseDir();
            Directory.CreateDirectory(Path.Combine(dir, ValtatoGenerationWorkflow.TemplateFolder));
            File.Copy(Path.Combine(TestPaths.ProductDir, ValtatoGenerationWorkflow.TemplateFolder, ValtatoGenerationWorkflow.TemplateName),
                Path.Combine(dir, ValtatoGenerationWorkflow.TemplateFolder, ValtatoGenerationWorkflow.TemplateName));
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                byte[] realTender = File.ReadAllBytes(ValtatoCliTests.Tender("滨江下载工程", "BJ2026-020"));
                new RegionalCaCredentialStore(dir).SaveRegionSettings("BJXEJY", true, new Dictionary<string, string>
                    { { RegionalCaCredentialStore.ValtatoCaName, Pin }, { RegionalCaCredentialStore.ValtatoSigningCaName, CaStandIn.TestKey.DefaultPin } });
                string payload = new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "task_id", "970" }, { "company_code", "C001" }, { "source_type", "BJXEJY" }, { "source_project_id", "BJ2026-020" }, { "project_name", "滨江下载工程" },
                    { "response_price", "1234.56" }, { "duration", "365" }, { "end_time", "2027-06-30 09:30:00" },
                    { "bid_data", new Dictionary<string, object>
                        {
                            { "company", new Dictionary<string, object> { { "company_name", ValtatoCliTests.Bidder }, { "unified_social_credit_code", ValtatoCliTests.CreditCode }, { "legal_rep", "李四" } } },
                            { "personnel", new Dictionary<string, object> { { "project_manager", new Dictionary<string, object> { { "name", "王五" } } } } }
                        } }
                });
                var server = ValtatoServer(dir, out _);
                try
                {
                    File.WriteAllBytes(Path.Combine(dir, "tender.交易文件"), realTender);
                    Monitor.Enter(ValtatoCliTests.EngineLock);
                    string job = JobDatabase.Enqueue(dir, "gen_pdf_bid", payload);
                    Assert.True(new JobWorker(dir, 300, "BJXEJY", false, false).ProcessOne(), "generate");
                    Assert.Equal("artifact_pending", WorkerGateTests.Row(dir, job).CurrentStepStatus);
                    var result = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(WorkerGateTests.Row(dir, job).ResultJson);
                    Assert.Equal(ValtatoValues.Sha256File(Path.Combine(dir, "tender.交易文件")), ((IDictionary<string, object>)result["data"])["tender_sha256"]); // the tender as served
                    var submit = JobDatabase.ReadAll(dir).Single(j => j.JobType == "submit_bid");
                    var next = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(submit.PayloadJson);
                    string bidFile = (string)next["bid-file"];
                    Assert.EndsWith(".响应文件", bidFile);
                    Assert.Equal(ValtatoValues.Sha256File(bidFile), next["artifact_sha256"]);
                    var sidecar = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(bidFile + ".autobid.json"));
                    Assert.Equal(next["artifact_sha256"], sidecar["artifact_sha256"]);
                    Assert.True((bool)sidecar["signature_checked"] && (bool)sidecar["container_checked"]);
                    Assert.Equal("滨江下载工程", sidecar["project_name"]);
                }
                finally
                {
                    if (Monitor.IsEntered(ValtatoCliTests.EngineLock)) Monitor.Exit(ValtatoCliTests.EngineLock);
                    Stop(server);
                }
            }
        }

        /// <summary>W10 through the worker's BJXEJY lane: preflight, upload to state 1, checkpoint, combined sign-in scheduled; a retry recovers from the checkpoint without uploading again; then W11/W12: the sign-in job checks clarifications, signs in and pre-decrypts.</summary>
        [Fact]
        public void W10_W12_submit_through_the_worker_checkpoint_retry_then_the_sign_in_pre_decrypts()
        {
            string dir = ValtatoToolTests.BaseDir();
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                string response = ValtatoCliTests.Formal(ValtatoCliTests.Tender("滨江递交工程", "BJ2026-030"), TestPaths.NewTempDir("bj-out"),
                    ValtatoCliTests.Environment(), "BJ_TEST_PIN", out var made);
                Assert.True(made.ExitCode == 0, made.Error);
                string sha = ValtatoValues.Sha256File(response);
                string publicKey = CertificateSerialIdentity.PublicKeySha256(CaStandIn.TestKey.Open().SignCertB64);
                ValtatoGenerationWorkflow.WriteSidecar(response, new Dictionary<string, object>
                {
                    { "container_checked", true }, { "signature_checked", true }, { "project_code", "BJ2026-030" }, { "project_name", "滨江递交工程" },
                    { "artifact_sha256", sha }, { "response_price", "1234.56" }, { "duration", "365" }, { "certificate_serial", CaStandIn.TestKey.Open().Serial },
                    { "certificate_public_key_sha256", publicKey }, { "certificate_inventory_public_key_sha256s", publicKey }
                });
                new RegionalCaCredentialStore(dir).SaveRegionSettings("BJXEJY", true, new Dictionary<string, string>
                    { { RegionalCaCredentialStore.ValtatoCaName, Pin }, { RegionalCaCredentialStore.ValtatoSigningCaName, CaStandIn.TestKey.DefaultPin } });
                string payload = new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "task_id", "971" }, { "company_code", "C001" }, { "source_type", "BJXEJY" }, { "source_project_id", "BJ2026-030" }, { "project_name", "滨江递交工程" },
                    { "bid_file", response }, { "artifact_sha256", sha }, { "response_price", "1234.56" }, { "duration", "365" }, { "end_time", "2027-06-30 09:30:00" },
                    { "plan_root_id", "P971" }, { "generation_id", "G971" },
                    { "bid_data", new Dictionary<string, object>
                        {
                            { "company", new Dictionary<string, object> { { "company_name", ValtatoCliTests.Bidder }, { "unified_social_credit_code", ValtatoCliTests.CreditCode },
                                { "construction_qualifications", new[] { new Dictionary<string, object> { { "cert_name", "建筑工程施工总承包" } } } } } },
                            { "personnel", new Dictionary<string, object> { { "bid_opening_contacts", new[] { new Dictionary<string, object> { { "name", "张三" }, { "phone", "13800000000" } } } } } }
                        } }
                });
                var server = ValtatoServer(dir, out _);
                try
                {
                    Monitor.Enter(ValtatoCliTests.EngineLock);
                    string first = JobDatabase.Enqueue(dir, "submit_bid", payload);
                    Assert.True(new JobWorker(dir, 120, "BJXEJY", false, false).ProcessOne(), "submit");
                    Assert.Equal("done", WorkerGateTests.Row(dir, first).CurrentStepStatus);
                    Assert.Contains(WorkerGateTests.Outbox(dir), s => s.Contains("BJ_SUBMIT_SUCCEEDED"));
                    var checkpoint = JobDatabase.GetValtatoSubmissionCheckpoint(dir, "P971", "G971");
                    Assert.Equal(1, checkpoint.State);
                    Assert.Equal(sha, checkpoint.ArtifactSha256);
                    Assert.Single(JobDatabase.ReadAll(dir), j => j.JobType == "sign_in");

                    // The retry of the job (the handler again with the same plan and generation) finds the checkpoint.
                    var retried = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(
                        new AutoBidWorker.Api.ValtatoSubmitBidJobHandler(dir).Handle((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(payload), null, dir));
                    Assert.Equal("BJ_SUBMIT_RECOVERED", retried["code"]);
                    Assert.Single(JobDatabase.ReadAll(dir), j => j.JobType == "sign_in");
                    Assert.Contains(WorkerGateTests.Outbox(dir), s => s.Contains("BJ_SUBMIT_RECOVERED"));
                    var client = ValtatoRuntime.CreatePlatformClient(dir);
                    client.BindIdentity(ValtatoCliTests.Bidder, ValtatoCliTests.CreditCode);
                    Assert.Equal(1, client.GetSubmission("BJ2026-030", checkpoint.BidfinancingId).State);

                    // W12 (with W11 first): the combined sign-in finds no clarification, signs in and pre-decrypts.
                    JobRecord signIn = JobDatabase.ReadAll(dir).Single(j => j.JobType == "sign_in");
                    JobDatabase.RescheduleCompanyOperation(dir, signIn.Id, signIn.PayloadJson, DateTime.Now.AddSeconds(-1), signIn.RetryCount, DateTime.Now.AddMinutes(-11));
                    Assert.True(new JobWorker(dir, 120, "BJXEJY", false, false).ProcessOne(), "sign-in");
                    Assert.Equal("done", WorkerGateTests.Row(dir, signIn.Id).CurrentStepStatus);
                    Assert.Contains(WorkerGateTests.Outbox(dir), s => s.Contains("BJ_SIGN_IN_DECRYPTED"));
                }
                finally
                {
                    if (Monitor.IsEntered(ValtatoCliTests.EngineLock)) Monitor.Exit(ValtatoCliTests.EngineLock);
                    Stop(server);
                }
            }
        }
    }
}
