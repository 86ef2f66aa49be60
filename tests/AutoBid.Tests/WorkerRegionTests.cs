using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Norravik;
using AutoBidTool.Selsarix;
using AutoBidWorker;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// Regional jobs through JobWorker.ProcessOne (the region's lane) against the PlatformServer stand-in, with the CA key
    /// through the local CA agent stand-in. The platform comes from AUTOBID_PLATFORM_BASE_URL, hence the TgDevice collection.
    /// </summary>
    [Collection("TgDevice")]
    public sealed class WorkerSelsarixTests : IDisposable
    {
        private const string Deadline = "2027-06-30 09:30:00";
        private readonly string _dir = TestPaths.NewTempDir("worker-selsarix");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly CaStandIn.TestKey _key = CaStandIn.TestKey.Open();
        private readonly Process _server;
        private readonly string _tender;

        public WorkerSelsarixTests()
        {
            _tender = SelsarixPlatformTests.TenderZip(_dir, null);
            Func<string, string, string, Dictionary<string, object>> project = (number, section, clarification) => new Dictionary<string, object>
            {
                { "project_number", number }, { "project_name", "临平测试道路改造工程" }, { "section_id", section }, { "tender_file", _tender },
                { "deadline", Deadline }, { "opening_at", Deadline }, { "opening_url", "https://kb.example.test/kb/" + number },
                { "clarifications", clarification == null ? new object[0] : new object[] { new Dictionary<string, object> { { "title", "第1号补遗" }, { "file", clarification } } } }
            };
            string registry = new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "certificates", new[] { new Dictionary<string, object> { { "ca_no", _key.Serial }, { "company", _key.Company }, { "org_code", _key.OrgCode },
                    { "sections", new[] { "5E0A1B2C3D4E5F60718293A4B5C6D7E8", "7E0A1B2C3D4E5F60718293A4B5C6D7E8" } } } } },
                { "projects", new[] { project("LP-0002", "7E0A1B2C3D4E5F60718293A4B5C6D7E8", null), project("LP-0001", "5E0A1B2C3D4E5F60718293A4B5C6D7E8", "补遗文件1.pdf") } },
                { "personnel", new object[0] }
            });
            _server = SelsarixPlatformTests.StartServer(_dir, registry);
            new RegionalCaCredentialStore(_dir).SaveRegionSettings("LPXEJY", true, new Dictionary<string, string> { { "selsarix_ca", "123456" } });
            SelsarixLogger.Init(_dir);
        }

        public void Dispose()
        {
            SelsarixPlatformTests.StopServer(_server);
            _agent.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        // W14 then W15: the submit uploads the response and schedules the combined sign-in; the sign-in finds no
        // clarification and enters the opening.
        [Fact]
        public void W14_W15_submit_schedules_the_sign_in_which_enters_the_opening()
        {
            string signIn = Submit("LP-0002", "961");
            RunSignInNow(signIn);

            Assert.Equal("done", WorkerGateTests.Row(_dir, signIn).CurrentStepStatus);
            string[] statuses = WorkerGateTests.Outbox(_dir);
            Assert.Contains(statuses, s => s.Contains("\"step\":\"signin\"") && s.Contains("\"status\":\"SUCCEEDED\",\"code\":\"LP_OPENING_ENTERED\""));
        }

        // W16 (before the sign-in): a clarification on the project deletes this generation's response and the sign-in does not run.
        [Fact]
        public void W16_clarification_found_before_the_sign_in_deletes_the_response()
        {
            string signIn = Submit("LP-0001", "962");
            RunSignInNow(signIn);

            string[] statuses = WorkerGateTests.Outbox(_dir);
            Assert.Contains(statuses, s => s.Contains("LP_CLARIFICATION_FOUND_RESPONSE_DELETED"));
            Assert.DoesNotContain(statuses, s => s.Contains("LP_OPENING_ENTERED"));
        }

        private string Submit(string project, string taskId)
        {
            using (var client = new SelsarixPlatformClient(_dir, "123456"))
            {
                client.Login(_key.Company, _key.OrgCode);
                client.DownloadTender(project, Path.Combine(_dir, "downloads"));
            }
            string bid = BidFile(project);
            string md5;
            using (var hash = MD5.Create()) md5 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(bid))).Replace("-", "").ToLowerInvariant();
            string id = JobDatabase.Enqueue(_dir, "submit_bid", WorkerGateTests.Payload("task_id", taskId, "company_code", "C001", "source_type", "LPXEJY",
                "transaction_code", project, "company_name", _key.Company, "unified_social_credit_code", _key.OrgCode, "bid_file", bid, "file_md5", md5,
                "contact_name", "张三", "contact_phone", "13800000001", "end_time", Deadline));

            Assert.True(new JobWorker(_dir, 120, "LPXEJY", false, false).ProcessOne(), "submit");

            Assert.Equal("done", WorkerGateTests.Row(_dir, id).CurrentStepStatus);
            Assert.Contains(WorkerGateTests.Outbox(_dir), s => s.Contains("\"task_id\":" + taskId) && s.Contains("\"status\":\"SUCCEEDED\",\"code\":\"LP_UPLOAD_REGISTERED\""));
            JobRecord signIn = JobDatabase.ReadAll(_dir).Single(j => j.JobType == "sign_in" && j.TaskId == taskId);
            Assert.Equal("scheduled", signIn.CurrentStepStatus);
            Assert.True(signIn.ScheduledAt > DateTime.Now.AddDays(1), signIn.ScheduledAt.ToString());
            return signIn.Id;
        }

        private void RunSignInNow(string id)
        {
            JobRecord signIn = WorkerGateTests.Row(_dir, id);
            // Brought forward as a time of the company gate (its last operation long over).
            JobDatabase.RescheduleCompanyOperation(_dir, id, signIn.PayloadJson, DateTime.Now.AddSeconds(-1), signIn.RetryCount, DateTime.Now.AddMinutes(-11));
            Assert.True(new JobWorker(_dir, 120, "LPXEJY", false, false).ProcessOne(), "sign-in " + string.Join(" | ", JobDatabase.ReadAll(_dir).Select(j => j.Id + "," + j.JobType + "," + j.SourceType + "," + j.CurrentStepStatus + "," + j.ScheduledAt + "," + j.DependsOnId)));
        }

        /// <summary>A formal response file as the package builder ends it: cipher bytes, then the footer naming the tender's SHA-256.</summary>
        private string BidFile(string project)
        {
            var bytes = new byte[600000];
            new Random(project.GetHashCode()).NextBytes(bytes);
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(_tender))).Replace("-", "").ToLowerInvariant();
            string path = Path.Combine(_dir, project + ".tbwj");
            File.WriteAllBytes(path, bytes.Concat(Encoding.UTF8.GetBytes("\n<JMMW>{}</JMMW><bh>" + project + "</bh><HASH>" + hash + "</HASH><CERTINFO>{}</CERTINFO>")).ToArray());
            return path;
        }
    }

    /// <summary>
    /// W13 (Selsarix) gen_pdf_bid through the LPXEJY lane with the product's own built-in templates (SelsarixTemplates
    /// beside the worker) and watermark font (Fonts/simsun.ttc), against the platform stand-in and the CA agent stand-in.
    /// </summary>
    [Collection("TgDevice")]
    public sealed class WorkerSelsarixGenerationTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("worker-selsarix-gen");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly CaStandIn.TestKey _key = CaStandIn.TestKey.Open();
        private readonly System.Net.HttpListener _oss = new System.Net.HttpListener();
        private readonly Process _server;

        public WorkerSelsarixGenerationTests()
        {
            WorkerRegionFiles.ShippedBeside(_dir, "SelsarixTemplates");
            string tender = SelsarixPlatformTests.TenderZip(_dir, null, SelsarixGenerationTests.TenderEntries(_key));
            _server = SelsarixPlatformTests.StartServer(_dir, SelsarixPlatformTests.Registry(_key, tender, new[]
            {
                new Dictionary<string, object> { { "org_code", _key.OrgCode }, { "id", "P1" }, { "xm", "李经理" }, { "zjh", "330102198001011234" }, { "sjh", "13900000002" }, { "lx", "xmfzr" }, { "zt", "" } }
            }));
            new RegionalCaCredentialStore(_dir).SaveRegionSettings("LPXEJY", true, new Dictionary<string, string> { { "selsarix_ca", "123456" } });
            SelsarixLogger.Init(_dir);
        }

        public void Dispose()
        {
            SelsarixPlatformTests.StopServer(_server);
            _oss.Close();
            _agent.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        // W13: the three signed response files are built and the submit is planned with the formal file.
        [Fact]
        public void W13_gen_pdf_bid_builds_the_signed_response_files_and_plans_the_submit()
        {
            Dictionary<string, object> payload = SelsarixGenerationTests.Payload(_key, SelsarixGenerationTests.ServeLicence(_oss), Path.Combine(_dir, "artifacts"));
            payload["task_id"] = "971";
            payload["company_code"] = "C001";
            payload["source_type"] = "LPXEJY";
            payload["end_time"] = "2027-06-30 09:30:00";
            string id = JobDatabase.Enqueue(_dir, "gen_pdf_bid", new JavaScriptSerializer().Serialize(payload));

            Assert.True(new JobWorker(_dir, 300, "LPXEJY", false, false).ProcessOne(), "gen_pdf_bid");

            JobRecord row = WorkerGateTests.Row(_dir, id);
            // Succeeded; its files wait for the maintenance lane to keep them.
            Assert.True(row.CurrentStepStatus == "artifact_pending", row.ErrorCode + " " + row.ErrorMessage);
            var data = (IDictionary<string, object>)((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(row.ResultJson))["data"];
            foreach (string key in new[] { "editable_file", "rescue_file", "bid-file" })
                Assert.True(File.Exists((string)data[key]), key);
            Assert.Contains(WorkerGateTests.Outbox(_dir), s => s.Contains("\"code\":\"LP_BID_GENERATED\""));
            JobRecord submit = JobDatabase.ReadAll(_dir).Single(j => j.JobType == "submit_bid" && j.TaskId == "971");
            Assert.Equal(data["submit_job_id"], submit.Id);
            Assert.Equal("scheduled", submit.CurrentStepStatus);
            Assert.Contains(data["bid-file"], ((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(submit.PayloadJson)).Values);
        }
    }

    /// <summary>The product files the regional generation finds: its built-in templates beside the worker, the TG host and the font beside the running assembly.</summary>
    internal static class WorkerRegionFiles
    {
        internal static void ShippedBeside(string baseDir, string templates)
        {
            SelsarixGenerationTests.ProductFilesBesideTheTests();
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(TestPaths.ProductDir, "Fonts", "simsun.ttc"), Path.Combine(bin, "Fonts", "simsun.ttc"), true);
            string shipped = Path.Combine(TestPaths.ProductDir, templates);
            foreach (string file in Directory.GetFiles(shipped, "*.docx", SearchOption.AllDirectories))
            {
                string target = Path.Combine(baseDir, templates, file.Substring(shipped.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        internal static void TgHostBeside(string baseDir)
        {
            foreach (string file in new[] { "AutoBidTgComHost.exe", "AutoBidTgComHost.exe.config" }.Select(name => Path.Combine(TestPaths.ProductDir, name))
                .Concat(Directory.GetFiles(Path.Combine(TestPaths.ProductDir, "timevale"), "*", SearchOption.AllDirectories).Where(path => !path.EndsWith("device.txt", StringComparison.Ordinal))))
            {
                string target = Path.Combine(baseDir, file.Substring(TestPaths.ProductDir.TrimEnd('/').Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }

    /// <summary>
    /// End to end: a task-ready message on the broker -> the service (job row) -> the worker it started -> the Selsarix
    /// site of the stand-in -> the task's status on the broker.
    /// </summary>
    [Collection("AutoBidService")]
    public sealed class WorkerEndToEndTests
    {
        [Fact]
        public void Submit_task_from_the_broker_is_uploaded_by_the_worker_and_its_status_published()
        {
            string dir = TestPaths.NewTempDir("worker-e2e");
            using (CaStandIn.TgCtrlAgent.Acquire())
            using (var rig = new ServiceRig("[Worker]\nEnabled=true\nStopTimeoutSeconds=2\n"))
            {
                CaStandIn.TestKey key = CaStandIn.TestKey.Open();
                string tender = SelsarixPlatformTests.TenderZip(dir, null);
                string registry = Path.Combine(dir, "selsarix.json");
                File.WriteAllText(registry, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "certificates", new[] { new Dictionary<string, object> { { "ca_no", key.Serial }, { "company", key.Company }, { "org_code", key.OrgCode }, { "sections", new[] { "7E0A1B2C3D4E5F60718293A4B5C6D7E8" } } } } },
                    { "projects", new[] { new Dictionary<string, object> { { "project_number", "LP-0002" }, { "project_name", "临平测试道路改造工程" },
                        { "section_id", "7E0A1B2C3D4E5F60718293A4B5C6D7E8" }, { "tender_file", tender }, { "deadline", "2027-06-30 09:30:00" }, { "opening_at", "2027-06-30 09:30:00" },
                        { "opening_url", "https://kb.example.test/kb/LP-0002" }, { "clarifications", new object[0] } } } },
                    { "personnel", new object[0] }
                }));
                string baseUrl = File.ReadAllLines(Path.Combine(rig.BaseDir, "AutoBidService.ini"))[1].Substring("BaseUrl=".Length);
                Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", baseUrl);
                var status = new List<string>();
                Process sub = null;
                try
                {
                    rig.StartCloud("--selsarix \"" + registry + "\"");
                    using (var client = new SelsarixPlatformClient(dir, "123456"))
                    {
                        client.Login(key.Company, key.OrgCode);
                        client.DownloadTender("LP-0002", Path.Combine(dir, "downloads"));
                    }
                    string bid = Path.Combine(dir, "LP-0002.tbwj");
                    string hash, md5;
                    using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(tender))).Replace("-", "").ToLowerInvariant();
                    File.WriteAllBytes(bid, new byte[600000].Concat(Encoding.UTF8.GetBytes("\n<JMMW>{}</JMMW><bh>LP-0002</bh><HASH>" + hash + "</HASH><CERTINFO>{}</CERTINFO>")).ToArray());
                    using (var m = MD5.Create()) md5 = BitConverter.ToString(m.ComputeHash(File.ReadAllBytes(bid))).Replace("-", "").ToLowerInvariant();

                    rig.StartService();
                    Assert.Equal("Active", rig.Login()["state"]);
                    Assert.True((bool)rig.Pipe("SaveRegionalCaSettings", "sourceType", "LPXEJY", "regionEnabled", true, "selsarixCaPin", "123456")["success"]);
                    sub = ServiceRig.Subscribe("autobid/company/" + ServiceRig.Company + "/task/+/status", status);
                    ServiceRig.Publish("autobid/company/" + ServiceRig.Company + "/task/ready", WorkerGateTests.Payload("task_id", "7001", "company_code", ServiceRig.Company,
                        "source_type", "LPXEJY", "step", "submit", "transaction_code", "LP-0002", "company_name", key.Company, "unified_social_credit_code", key.OrgCode,
                        "bid_file", bid, "file_md5", md5, "contact_name", "张三", "contact_phone", "13800000001", "end_time", "2027-06-30 09:30:00"));

                    ServiceRig.WaitUntil(() => ServiceRig.Contains(status, "task/7001/status"), 60000, "the submit status on the broker");
                    Assert.True(ServiceRig.Contains(status, "\"step\":\"submit\",\"result\":{\"status\":\"SUCCEEDED\",\"code\":\"LP_UPLOAD_REGISTERED\""), string.Join("\n", status));
                    Assert.Contains(JobDatabase.ReadAll(rig.DataDir), j => j.JobType == "sign_in" && j.TaskId == "7001" && j.CurrentStepStatus == "scheduled");
                }
                finally
                {
                    ServiceRig.Kill(sub);
                    Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", null);
                    try { Directory.Delete(dir, true); } catch { }
                }
            }
        }
    }

    /// <summary>Brarelia (XSXEJY) jobs through the worker's lane, and its download-zb command, against the stand-in's Brarelia site.</summary>
    [Collection("TgDevice")]
    public sealed class WorkerBrareliaTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("worker-brarelia");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly Process _server;
        private readonly string _tender;
        private readonly string _end = DateTime.Now.AddDays(5).ToString("yyyy-MM-dd HH:mm:ss");

        public WorkerBrareliaTests()
        {
            CaStandIn.TestKey key = CaStandIn.TestKey.Open();
            _tender = Path.Combine(_dir, "tender.bin");
            File.WriteAllBytes(_tender, Encoding.UTF8.GetBytes("sealed tender package"));
            Func<string, string, object[], Dictionary<string, object>> project = (code, id, clarifications) => new Dictionary<string, object>
            {
                { "project_code", code }, { "project_id", id }, { "project_name", "测试工程" + code }, { "tender_file", _tender },
                { "clarifications", clarifications }, { "opening", true }, { "closed", false }
            };
            string registry = Path.Combine(_dir, "brarelia.json");
            File.WriteAllText(registry, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "certificates", new[] { new Dictionary<string, object> { { "serial", key.Serial }, { "company", key.Company } } } },
                { "projects", new[] { project("XS2026-001", "P001", new object[0]), project("XS2026-002", "P002", new object[] { "第1号澄清.pdf" }) } }
            }), new UTF8Encoding(false));
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe") + "\" --port " + port + " --brarelia \"" + registry + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", "http://127.0.0.1:" + port);
            new RegionalCaCredentialStore(_dir).SaveRegionSettings("XSXEJY", true, new Dictionary<string, string> { { "brarelia_signing_ca", "123456" } });
            // The worker's Main points the region's log here once per process; in-process each test gives its own folder.
            AutoBidTool.Brarelia.Logger.Init(_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", null);
            ServiceRig.Kill(_server);
            _agent.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        private string Run(string jobType, params object[] pairs)
        {
            var fields = new List<object> { "task_id", "81", "company_code", "C001", "source_type", "XSXEJY", "end_time", _end };
            fields.AddRange(pairs);
            string id = JobDatabase.Enqueue(_dir, jobType, WorkerGateTests.Payload(fields.ToArray()));
            Assert.True(new JobWorker(_dir, 120, "XSXEJY", false, false).ProcessOne());
            JobRecord row = WorkerGateTests.Row(_dir, id);
            return row.CurrentStepStatus == "done" ? "done" : row.CurrentStepStatus + " " + row.ErrorCode + " " + row.ErrorMessage;
        }

        private static void Done(string status)
        {
            Assert.True(status == "done", status);
        }

        // W2 then W3: the bid is uploaded; the combined sign-in checks for clarifications (none) and signs in.
        [Fact]
        public void W2_W3_submit_then_combined_sign_in()
        {
            string bid = Path.Combine(_dir, "测试投标单位(ABC).投标文件");
            File.WriteAllBytes(bid, new byte[2 * 1024 * 1024 + 10]);
            Done(Run("submit_bid", "project-code", "XS2026-001", "bid-file", bid));
            Done(Run("sign_in", "project-code", "XS2026-001", "transaction_code", "XS2026-001", "source", "all", "contact-name", "张三",
                "contact-phone", "13800000000", "signin_attempt", 1, "defer_failure_status", true, "clarification_before_signin", true,
                "clarification_state", "pending", "clarification_attempt", 1));
            string[] statuses = WorkerGateTests.Outbox(_dir);
            Assert.Contains(statuses, s => s.Contains("\"step\":\"submit\",\"result\":{\"status\":\"SUCCEEDED\""));
            Assert.Contains(statuses, s => s.Contains("\"step\":\"signin\",\"result\":{\"status\":\"SUCCEEDED\""));
        }

        // W4: the clarification check finds the platform's clarification record.
        [Fact]
        public void W4_clarification_check_finds_the_record()
        {
            Done(Run("clarification_check", "transaction_code", "XS2026-002", "source", "all"));
            Assert.Contains(WorkerGateTests.Outbox(_dir), s => s.Contains("\"code\":\"CLARIFICATION_FOUND\""));
        }

        // W18 then W19: gen_pdf fills the template into DOCX and PDF; the maintenance lane then keeps both under artifacts/<job>.
        [Fact]
        public void W18_gen_pdf_fills_the_template_and_its_files_are_kept()
        {
            string template = Path.Combine(_dir, "投标函模板.docx");
            using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                package.AddMainDocumentPart().FeedData(new MemoryStream(Encoding.UTF8.GetBytes("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                    "<w:p><w:r><w:t>工程名称：{{工程名称}}，投标人：{{投标人}}</w:t></w:r></w:p></w:body></w:document>")));
            string id = JobDatabase.Enqueue(_dir, "gen_pdf", WorkerGateTests.Payload("task_id", "83", "company_code", "C001", "template-file", template,
                "out-dir", Path.Combine(_dir, "gen"), "data", new Dictionary<string, object> { { "工程名称", "萧山测试工程" }, { "投标人", "测试投标单位有限公司" } }));
            var lane = new JobWorker(_dir, 300, null, true, true);

            Assert.True(lane.ProcessOne());
            Assert.Equal("artifact_pending", WorkerGateTests.Row(_dir, id).CurrentStepStatus);
            Assert.True(lane.ProcessOne());

            JobRecord row = WorkerGateTests.Row(_dir, id);
            Assert.Equal("done", row.CurrentStepStatus);
            string pdf = Assert.Single(Directory.GetFiles(row.ArtifactPath, "*.pdf"));
            Assert.Single(Directory.GetFiles(row.ArtifactPath, "*.docx"));
            using (var reader = new iTextSharp.text.pdf.PdfReader(pdf))
                Assert.Contains("萧山测试工程", iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, 1).Replace(" ", ""));
        }

        // W1: gen_pdf_bid downloads the tender, fills the downloaded bid-letter template into a PDF, seals it into the bid file and plans the submit and the sign-in.
        [Fact]
        public void W1_gen_pdf_bid_downloads_the_tender_generates_the_bid_file_and_plans_the_submit()
        {
            CaStandIn.TestKey key = CaStandIn.TestKey.Open();
            File.Copy(Tender(_dir), _tender, true);
            string template = Path.Combine(_dir, "投标函模板.docx");
            using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                package.AddMainDocumentPart().FeedData(new MemoryStream(Encoding.UTF8.GetBytes("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                    "<w:p><w:r><w:t>投标人：{{投标人}}</w:t></w:r></w:p></w:body></w:document>")));
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var web = new System.Net.HttpListener())
            {
                web.Prefixes.Add("http://127.0.0.1:" + port + "/");
                web.Start();
                web.BeginGetContext(ar =>
                {
                    try
                    {
                        var context = web.EndGetContext(ar);
                        byte[] bytes = File.ReadAllBytes(template);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                    catch { }
                }, null);
                AutoBidTool.Brarelia.PmsRuntimePathConfigurator.Configure(_dir); // as the worker's Main
                ServiceContract.drarolia.Public.AppHelper.AppversionPath = Path.Combine(TestPaths.ProductDir, "version.ini"); // the worker's folder
                string id = JobDatabase.Enqueue(_dir, "gen_pdf_bid", WorkerGateTests.Payload("task_id", "85", "company_code", "C001", "source_type", "XSXEJY", "end_time", _end,
                    "out-dir", Path.Combine(_dir, "gen"), "sign-rule", new[] { "company:any", "legal:any" }, "bid_data", new Dictionary<string, object>
                    {
                        { "company", new Dictionary<string, object> { { "company_name", key.Company }, { "unified_social_credit_code", key.OrgCode } } }, // no cert_serial: signed by the credit code
                        { "project_info", new Dictionary<string, object> { { "source_project_id", "P001" },
                            { "template", new Dictionary<string, object> { { "bid_format_path", "http://127.0.0.1:" + port + "/投标函模板.docx" } } } } },
                        { "personnel", new Dictionary<string, object>
                        {
                            { "project_manager", new Dictionary<string, object> { { "name", "张三" }, { "id_card_no", "11010519491231002X" } } },
                            { "bid_opening_contacts", new object[] { new Dictionary<string, object> { { "name", "张三" }, { "phone", "13800000000" } } } }
                        } }
                    }));

                Assert.True(new JobWorker(_dir, 300, "XSXEJY", false, false).ProcessOne());

                JobRecord row = WorkerGateTests.Row(_dir, id);
                Assert.True(row.CurrentStepStatus == "artifact_pending", row.ErrorCode + " " + row.ErrorMessage + " " + row.ResultJson);
                var data = (IDictionary<string, object>)((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(row.ResultJson))["data"];
                foreach (string file in new[] { "tender_file", "pdf_file", "signed_pdf", "bid-file" })
                    Assert.True(File.Exists((string)data[file]), file);
                Assert.StartsWith(Path.Combine(_dir, "gen"), (string)data["tender_file"]);
                Assert.StartsWith(key.Company + "(", Path.GetFileName((string)data["bid-file"]));
                string[] statuses = WorkerGateTests.Outbox(_dir);
                Assert.Contains(statuses, s => s.Contains("\"code\":\"TPB_SUCCEEDED\""));
                Assert.Contains(statuses, s => s.Contains("\"code\":\"BID_GEN_SUCCEEDED\""));
                JobRecord submit = JobDatabase.ReadAll(_dir).Single(j => j.JobType == "submit_bid" && j.TaskId == "85");
                Assert.Equal("scheduled", submit.CurrentStepStatus);
                Assert.Contains("XS2026-001", submit.PayloadJson);
                Assert.Contains(JobDatabase.ReadAll(_dir), j => j.JobType == "sign_in" && j.TaskId == "85" && j.CurrentStepStatus == "scheduled");
            }
        }

        /// <summary>A released tender file (as BrareliaCliTests.Tender) whose summary also names the project code, by which the generation plans the submit.</summary>
        private static string Tender(string dir)
        {
            var zb = BundleHost.Service<ServiceContract.drarolia.zb.IZbDataContextBuilder>();
            string template = BundleHost.TenderTemplate();
            File.WriteAllText(Path.Combine(template, "Configuration.xml"), "<Configuration version=\"1\" addversion=\"0\"><Summarys><SummaryTitle Token=\"zb\" Text=\"招标信息\"><SummaryItems>" +
                "<SummaryItem Token=\"ZB_Prj_ProjectName\" Text=\"工程名称\" Value=\"测试工程\" /><SummaryItem Token=\"ZB_Prj_ProjectCode\" Text=\"项目编号\" Value=\"XS2026-001\" />" +
                "<SummaryItem Token=\"ZB_Prj_SectionCode\" Text=\"标段编号\" Value=\"XS2026-001\" />" +
                "</SummaryItems></SummaryTitle><SummaryTitle Token=\"tb\" Text=\"投标信息\"><SummaryItems><SummaryItem Token=\"TB_Prj_Tbr\" Text=\"投标人\" Value=\"\" />" +
                "</SummaryItems></SummaryTitle></Summarys></Configuration>");
            var context = zb.CreateDataContext(template, Path.Combine(dir, "测试工程.招标项目"));
            context.BidFileType = ServiceContract.drarolia.zb.BidFileType.ZbV3;
            File.WriteAllText(Path.Combine(context.BuildPath, "Config.ini"), "[Encrypt]\r\nZbNeedJm=0\r\n");
            File.Copy(Path.Combine(TestPaths.ProductDir, "version.ini"), Path.Combine(context.BuildPath, "version.ini"));
            File.WriteAllText(Path.Combine(context.BuildPath, "InputInterface.xml"), "<DenominatedConfig><Interface Area=\"test\" TbDbToken=\"None\">" +
                "<InputConfig ZbCheckConfigPath=\"\" ZbReportPath=\"\" TbCheckConfigPath=\"\" TbReportPath=\"\" /></Interface></DenominatedConfig>");
            string tender = Path.Combine(dir, "测试工程.招标文件");
            Assert.True(zb.ReleaseBidFile(context, tender));
            return tender;
        }

        // W17: gen_bid seals the PDF through the CA agent and releases the sealed bid file from a tender file; its files wait for the maintenance lane.
        [Fact]
        public void W17_gen_bid_seals_the_pdf_and_releases_the_bid_file()
        {
            CaStandIn.TestKey key = CaStandIn.TestKey.Open();
            string tender = BrareliaCliTests.Tender(_dir);
            string pdf = Path.Combine(_dir, "投标文件.pdf");
            var document = new iTextSharp.text.Document();
            using (var stream = new FileStream(pdf, FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("Bid letter"));
                document.Close();
            }
            AutoBidTool.Brarelia.PmsRuntimePathConfigurator.Configure(_dir); // as the worker's Main
            ServiceContract.drarolia.Public.AppHelper.AppversionPath = Path.Combine(TestPaths.ProductDir, "version.ini"); // the worker's folder
            string id = JobDatabase.Enqueue(_dir, "gen_bid", WorkerGateTests.Payload("task_id", "84", "company_code", "C001", "source_type", "XSXEJY",
                "zb-file", tender, "bid-pdf", pdf, "bidder", key.Company, "sign-engine", "tg-v5-api", "ca-pin", "123456", "sign-cert-filter", key.OrgCode,
                "sign-rule", new[] { "company:any", "legal:any" }, "signed-pdf-out", Path.Combine(_dir, "signed", "投标文件.pdf"),
                "out-dir", Path.Combine(_dir, "bids"), "TB_Prj_Manager", "张三"));

            Assert.True(new JobWorker(_dir, 300, "XSXEJY", false, false).ProcessOne());

            JobRecord row = WorkerGateTests.Row(_dir, id);
            Assert.True(row.CurrentStepStatus == "artifact_pending", row.ErrorCode + " " + row.ErrorMessage + " " + row.ResultJson);
            var data = (IDictionary<string, object>)((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(row.ResultJson))["data"];
            Assert.StartsWith(key.Company + "(", Path.GetFileName((string)data["bid-file"]));
            Assert.True(File.Exists((string)data["bid-file"]));
            using (var reader = new iTextSharp.text.pdf.PdfReader((string)data["signed_pdf"]))
                Assert.Equal(2, reader.AcroFields.GetSignatureNames().Count);
        }

        // W20: download-zb from the command line prints the downloaded tender file.
        [Fact]
        public void W20_download_zb_prints_the_tender_file()
        {
            string outDir = Path.Combine(_dir, "zb");
            ExeResult run = WorkerExe.Run(_dir, "download-zb --source-project-id P001 --out-dir \"" + outDir + "\" --ca-pin 123456", 120000);
            Assert.True(run.ExitCode == 0, run.Error);
            string file = run.Output.Trim().Split('\n').Last().Trim();
            Assert.StartsWith(outDir, file);
            Assert.Equal(File.ReadAllBytes(_tender), File.ReadAllBytes(file));
        }
    }

    /// <summary>Norravik (YHXEJY) sign-in through the worker's lane against the stand-in's opening hall, the CA key through the CA agent (B1).</summary>
    [Collection("TgDevice")]
    public sealed class WorkerNorravikTests : IDisposable
    {
        private const string Section = "0123456789ABCDEF0123456789ABCDEF";
        private readonly string _dir = TestPaths.NewTempDir("worker-norravik");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly CaStandIn.TestKey _key = CaStandIn.TestKey.Open();
        private readonly Process _server;

        public WorkerNorravikTests()
        {
            string registry = Path.Combine(_dir, "norravik.json");
            File.WriteAllText(registry, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "certificates", new[] { new Dictionary<string, object> { { "ca_no", _key.Serial }, { "company", _key.Company }, { "org_code", _key.OrgCode } } } },
                { "projects", new[] { new Dictionary<string, object> { { "project_number", "YH2026-001" }, { "project_name", "测试项目" }, { "section_id", Section },
                    { "section_code", "SEC-001" }, { "tender_file", Path.Combine(_dir, "none.zbwj") }, { "opening_at", DateTime.Now.ToString("yyyy-MM-dd") + " 09:30:00" } } } },
                { "managers", new[] { new Dictionary<string, object> { { "org_code", _key.OrgCode }, { "id", "M1" }, { "xm", "李四" }, { "zjh", "11010519491231002X" }, { "zt", "0" } } } }
            }), new UTF8Encoding(false));
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe") + "\" --port " + port + " --norravik \"" + registry + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", "http://127.0.0.1:" + port);
            new RegionalCaCredentialStore(_dir).SaveRegionSettings("YHXEJY", true, new Dictionary<string, string> { { "norravik_ca", "123456" } });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", null);
            ServiceRig.Kill(_server);
            _agent.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        // W7: the sign-in logs in to the opening hall and finds today's opening of the section.
        [Fact]
        public void W7_sign_in_finds_todays_opening()
        {
            string id = JobDatabase.Enqueue(_dir, "sign_in", WorkerGateTests.Payload("task_id", "991", "company_code", "C001", "source_type", "YHXEJY",
                "end_time", DateTime.Now.AddHours(6).ToString("yyyy-MM-dd HH:mm:ss"), "transaction_code", "YH2026-001", "company_name", _key.Company,
                "unified_social_credit_code", _key.OrgCode, "section_id", Section, "section_code", "SEC-001"));
            Assert.True(new JobWorker(_dir, 120, "YHXEJY", false, false).ProcessOne());
            JobRecord row = WorkerGateTests.Row(_dir, id);
            Assert.True(row.CurrentStepStatus == "done", row.ErrorCode + " " + row.ErrorMessage);
            Assert.Contains(WorkerGateTests.Outbox(_dir), s => s.Contains("\"step\":\"signin\",\"result\":{\"status\":\"SUCCEEDED\",\"code\":\"YH_OPENING_PROJECT_FOUND\""));
        }

        // W6: the response file is uploaded and registered; the combined sign-in is scheduled.
        [Fact]
        public void W6_submit_uploads_the_response_and_schedules_the_sign_in()
        {
            string tender = Participate();
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(tender))).Replace("-", "").ToLowerInvariant();
            string bid = Path.Combine(_dir, "SEC-001.tbwj");
            File.WriteAllBytes(bid, Enumerable.Range(0, 3 * 1024 * 1024).Select(i => (byte)(i * 7)).Concat(Encoding.UTF8.GetBytes("\n<JMMW>{}</JMMW><HASH>" + hash + "</HASH>")).ToArray());
            string id = JobDatabase.Enqueue(_dir, "submit_bid", WorkerGateTests.Payload("task_id", "993", "company_code", "C001", "source_type", "YHXEJY",
                "end_time", DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss"), "transaction_code", "YH2026-001", "company_name", _key.Company,
                "unified_social_credit_code", _key.OrgCode, "bid-file", bid, "contact-name", "张三", "contact-phone", "13800000001"));
            Assert.True(new JobWorker(_dir, 120, "YHXEJY", false, false).ProcessOne());
            JobRecord row = WorkerGateTests.Row(_dir, id);
            Assert.True(row.CurrentStepStatus == "done", row.ErrorCode + " " + row.ErrorMessage);
            Assert.Contains(WorkerGateTests.Outbox(_dir), s => s.Contains("\"step\":\"submit\",\"result\":{\"status\":\"SUCCEEDED\""));
            Assert.Contains(JobDatabase.ReadAll(_dir), j => j.JobType == "sign_in" && j.TaskId == "993" && j.CurrentStepStatus == "scheduled");
        }

        /// <summary>The project's tender (as the platform serves it), downloaded as the generation does: the company takes part.</summary>
        private string Participate()
        {
            string tender = Path.Combine(_dir, "none.zbwj");
            string cert = Convert.ToBase64String(_key.EncCert.GetEncoded());
            using (var zip = System.IO.Compression.ZipFile.Open(tender, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (var entry in new Dictionary<string, string>
                {
                    { "标段信息.xml", "<root><FCZBRMC>测试发包人</FCZBRMC><FCXMMC>测试项目</FCXMMC><FCBDMC>一标段</FCBDMC><FCBDBH>SEC-001</FCBDBH><FCGQ>30日历天</FCGQ><FCZLYQ>合格</FCZLYQ>" +
                        "<marketEntityRegion>330110</marketEntityRegion><zbrcatype>B</zbrcatype><encryptcert>" + cert + "</encryptcert><jyzxencryptcert>{\"C1\":\"" + cert + "\"}</jyzxencryptcert><jyzxcatype>{\"C1\":\"B\"}</jyzxcatype></root>" },
                    { "项目信息.xml", "<root><zblxlxm>1</zblxlxm><xmmc>测试项目</xmmc><bdmc>一标段</bdmc><bdbh>SEC-001</bdbh><bdId>" + Section + "</bdId></root>" },
                    { "采购参数.xml", "<root><item><sxdm>tb</sxdm><sxlx>ValidNumeric</sxlx><sxmc>投标报价</sxmc></item></root>" },
                    { "采购清单.xml", "<root><item><sxdm>tb</sxdm><srz>123456.78</srz></item></root>" },
                    { "评标办法参数.xml", "<root><item><csdm>zbj</csdm><csmc>成交价</csmc><mrz></mrz><hms>元</hms></item></root>" },
                    { "func.xml", "<root><item itemtype=\"editfile\" lx=\"1\" name=\"响应函\"/></root>" }
                })
                    using (var w = new StreamWriter(zip.CreateEntry(entry.Key).Open(), new UTF8Encoding(false))) w.Write(entry.Value);
            }
            new NorravikTenderFileDownloader(_dir).Download("YH2026-001", Path.Combine(_dir, "downloads"), _key.Company, _key.OrgCode);
            return tender;
        }

        // W5: the response letter is made from the shipped built-in template, signed through the CA agent and packed; the submit
        // is planned with the formal file.
        [Fact]
        public void W5_gen_pdf_bid_builds_the_signed_response_files_and_plans_the_submit()
        {
            Participate();
            WorkerRegionFiles.ShippedBeside(_dir, "NorravikTemplates");
            WorkerRegionFiles.TgHostBeside(_dir);
            Func<string, Dictionary<string, object>> document = url => new Dictionary<string, object> { { "url", url } };
            string id = JobDatabase.Enqueue(_dir, "gen_pdf_bid", WorkerGateTests.Payload("task_id", "994", "company_code", "C001", "source_type", "YHXEJY",
                "end_time", DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss"), "out-dir", Path.Combine(_dir, "gen"), "bid_data", new Dictionary<string, object>
                {
                    { "company", new Dictionary<string, object> { { "company_name", _key.Company }, { "unified_social_credit_code", _key.OrgCode }, { "business_license", document("http://127.0.0.1/licence.png") } } },
                    { "project_info", new Dictionary<string, object> { { "source_project_id", "YH2026-001" }, { "bid_format_path", "http://127.0.0.1/other.docx" } } },
                    { "personnel", new Dictionary<string, object>
                    {
                        { "project_manager", new object[] { new Dictionary<string, object> { { "name", "李四" }, { "id_card_no", "11010519491231002X" },
                            { "builder_certificate", document("http://127.0.0.1/b.pdf") }, { "safety_production_certificate", document("http://127.0.0.1/s.pdf") } } } },
                        { "bid_opening_contacts", new object[] { new Dictionary<string, object> { { "name", "张三" }, { "phone", "13800000001" } } } }
                    } }
                }));

            Assert.True(new JobWorker(_dir, 300, "YHXEJY", false, false).ProcessOne());

            JobRecord row = WorkerGateTests.Row(_dir, id);
            // Succeeded; its files wait for the maintenance lane to keep them.
            Assert.True(row.CurrentStepStatus == "artifact_pending", row.ErrorCode + " " + row.ErrorMessage + " " + row.ResultJson);
            var data = (IDictionary<string, object>)((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(row.ResultJson))["data"];
            foreach (string key in new[] { "editable_file", "rescue_file", "bid-file" })
                Assert.True(File.Exists((string)data[key]), key);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Directory.GetFiles(Path.Combine(_dir, "gen"), "响应函.pdf", SearchOption.AllDirectories).Single())), "/ByteRange").Count);
            JobRecord submit = JobDatabase.ReadAll(_dir).Single(j => j.JobType == "submit_bid" && j.TaskId == "994");
            Assert.Equal(data["submit_job_id"], submit.Id);
            Assert.Equal("scheduled", submit.CurrentStepStatus);
            Assert.Contains(data["bid-file"], ((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(submit.PayloadJson)).Values);
        }

        // W8: the clarification check finds no clarification record or file for the project.
        [Fact]
        public void W8_clarification_check_finds_none()
        {
            Participate();
            // As the submit leaves the project: the flow at the response-file node.
            new NorravikTradingWorkflow(_dir).AdvanceToResponseFile("YH2026-001", _key.Company, _key.OrgCode, "123456");
            string id = JobDatabase.Enqueue(_dir, "clarification_check", WorkerGateTests.Payload("task_id", "992", "company_code", "C001", "source_type", "YHXEJY",
                "end_time", DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss"), "transaction_code", "YH2026-001", "company_name", _key.Company,
                "unified_social_credit_code", _key.OrgCode));
            Assert.True(new JobWorker(_dir, 120, "YHXEJY", false, false).ProcessOne());
            JobRecord row = WorkerGateTests.Row(_dir, id);
            Assert.True(row.CurrentStepStatus == "done", row.ErrorCode + " " + row.ErrorMessage);
            Assert.Contains(WorkerGateTests.Outbox(_dir), s => s.Contains("\"code\":\"YH_CLARIFICATION_NOT_FOUND\""));
        }
    }

    /// <summary>Valtato (BJXEJY) clarification check through the worker's lane against the stand-in's Valtato sites and local CA client.</summary>
    [Collection("TgDevice")]
    public sealed class WorkerValtatoTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("worker-valtato");
        private readonly Process _server;

        public WorkerValtatoTests()
        {
            string tender = Path.Combine(_dir, "tender.bin");
            File.WriteAllBytes(tender, Encoding.UTF8.GetBytes("tender"));
            string registry = Path.Combine(_dir, "valtato.json");
            File.WriteAllText(registry, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "company", "测试建设有限公司" }, { "credit_code", "91330108MA2TEST01X" }, { "pin", "123456" },
                { "projects", new[] { new Dictionary<string, object> { { "project_code", "BJ2026-001" }, { "project_name", "滨江测试工程" }, { "tender_file", tender }, { "clarifications", new object[0] } } } }
            }), new UTF8Encoding(false));
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe") + "\" --port " + port + " --valtato \"" + registry + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", "http://127.0.0.1:" + port);
            new RegionalCaCredentialStore(_dir).SaveRegionSettings("BJXEJY", true, new Dictionary<string, string> { { "valtato_ca", "123456" }, { "valtato_signing_ca", "123456" } });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", null);
            ServiceRig.Kill(_server);
            try { Directory.Delete(_dir, true); } catch { }
        }

        // W12: no type-3 clarification announcement for the project: nothing is withdrawn.
        [Fact]
        public void W12_clarification_check_finds_none()
        {
            string id = JobDatabase.Enqueue(_dir, "clarification_check", WorkerGateTests.Payload("task_id", "995", "company_code", "C001", "source_type", "BJXEJY",
                "end_time", DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss"), "project_code", "BJ2026-001", "transaction_code", "BJ2026-001",
                "company_name", "测试建设有限公司", "unified_social_credit_code", "91330108MA2TEST01X", "bidfinancingId", "F1", "artifact_sha256", "00"));
            Assert.True(new JobWorker(_dir, 120, "BJXEJY", false, false).ProcessOne());
            JobRecord row = WorkerGateTests.Row(_dir, id);
            Assert.True(row.CurrentStepStatus == "done", row.ErrorCode + " " + row.ErrorMessage);
            Assert.Contains("BJ_CLARIFICATION_NOT_FOUND", row.ResultJson);
        }
    }
}
