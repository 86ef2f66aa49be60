using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Norravik;
using AutoBidWorker.Api;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// W7-W8 (Norravik) through the worker's handlers as the worker builds them: the project-bound B1 certificate of the
    /// local CA agent stand-in, the PIN from the data folder, the platform stand-in through AUTOBID_PLATFORM_BASE_URL.
    /// </summary>
    [Collection("TgDevice")]
    public sealed class NorravikWorkerTests : IDisposable
    {
        private const string Section = "0123456789ABCDEF0123456789ABCDEF", Number = "YH2026-101";
        private readonly string _data = TestPaths.NewTempDir("yhworker");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly CaStandIn.TestKey _key = CaStandIn.TestKey.Open();
        private readonly Process _server;

        public NorravikWorkerTests()
        {
            new RegionalCaCredentialStore(_data).SavePin("norravik_ca", CaStandIn.TestKey.DefaultPin);
            string tender = Path.Combine(_data, "t.zbwj");
            using (var zip = ZipFile.Open(tender, ZipArchiveMode.Create))
            {
                Add(zip, "标段信息.xml", "<root><FCXMMC>测试项目</FCXMMC><FCBDBH>SEC-101</FCBDBH><FCGQ>30日历天</FCGQ><FCZLYQ>合格</FCZLYQ><marketEntityRegion>1</marketEntityRegion></root>");
                Add(zip, "项目信息.xml", "<root><zblxlxm>1</zblxlxm><xmmc>测试项目</xmmc><bdbh>SEC-101</bdbh><bdId>" + Section + "</bdId></root>");
                Add(zip, "采购参数.xml", "<root><item><sxdm>tb</sxdm><sxlx>ValidNumeric</sxlx></item></root>");
                Add(zip, "采购清单.xml", "<root><item><sxdm>tb</sxdm><srz>100</srz></item></root>");
                Add(zip, "评标办法参数.xml", "<root><item><csdm>zbj</csdm><csmc>成交价</csmc></item></root>");
                Add(zip, "func.xml", "<root><item itemtype=\"editfile\" lx=\"1\" name=\"响应函\"/></root>");
            }
            string registry = Path.Combine(_data, "norravik.json");
            File.WriteAllText(registry, "{\"certificates\":[{\"ca_no\":\"" + _key.Serial + "\",\"company\":\"" + _key.Company + "\",\"org_code\":\"" + _key.OrgCode + "\"}],\"projects\":[{\"project_number\":\"" + Number +
                "\",\"project_name\":\"测试项目\",\"section_id\":\"" + Section + "\",\"section_code\":\"SEC-101\",\"tender_file\":\"" + tender.Replace("\\", "\\\\") + "\",\"clarifications\":[{\"title\":\"第1号澄清\",\"file\":\"澄清.pdf\"}],\"opening_at\":\"" +
                DateTime.Now.ToString("yyyy-MM-dd") + " 10:00:00\"}]}", new UTF8Encoding(false));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            _server = Process.Start(new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "--port " + port + " --norravik \"" + registry + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable(NorravikEndpoints.Variable, "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(NorravikEndpoints.Variable, null);
            try { _server.Kill(); _server.WaitForExit(5000); } catch { }
            _server.Dispose();
            _agent.Dispose();
            try { Directory.Delete(_data, true); } catch { }
        }

        [Fact]
        public void SignIn_FindsTheOpeningWithTheProjectBoundCertificate()
        {
            var result = Json(new NorravikOpeningJobHandler(_data).Handle(Payload(), null, _data));
            Assert.True((bool)result["success"], result.ContainsKey("error_message") ? (string)result["error_message"] : "");
            Assert.Equal("YH_OPENING_PROJECT_FOUND", result["code"]);
            Assert.Equal(Section, ((IDictionary<string, object>)result["data"])["section_id"]);
        }

        [Fact]
        public void ClarificationCheck_FoundWithoutAPlanToCancel_StopsBeforeDeleting()
        {
            new NorravikTenderFileDownloader(_data).Download(Number, Path.Combine(_data, "out"), _key.Company, _key.OrgCode);
            new NorravikTradingWorkflow(_data).AdvanceToResponseFile(Number, _key.Company, _key.OrgCode, CaStandIn.TestKey.DefaultPin);
            var result = Json(new NorravikClarificationJobHandler(_data).Handle(Payload(), null, _data));
            Assert.False((bool)result["success"]);
            Assert.Equal("YH_FOLLOW_UP_CANCEL_SCOPE_MISSING", result["error"]);
            Assert.True((bool)result["clarification_detected"]);
        }

        [Fact]
        public void SubmitBid_RegistersTheResponseAndSchedulesTheSignIn()
        {
            new NorravikTenderFileDownloader(_data).Download(Number, Path.Combine(_data, "out"), _key.Company, _key.OrgCode);
            string tender = Path.Combine(_data, "t.zbwj"), bid = Path.Combine(_data, "out", "SEC-101.tbwj");
            string hash;
            using (var sha = System.Security.Cryptography.SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(tender))).Replace("-", "").ToLowerInvariant();
            File.WriteAllBytes(bid, Encoding.UTF8.GetBytes(new string('x', 4096) + "\n<JMMW>{}</JMMW><HASH>" + hash + "</HASH>"));
            var payload = Payload();
            payload["bid-file"] = bid;
            payload["contact-name"] = "张三";
            payload["contact-phone"] = "13800000001";
            payload["end_time"] = DateTime.Today.AddDays(2).AddHours(23).ToString("yyyy-MM-ddTHH:mm:ss");

            var result = Json(new NorravikSubmitBidJobHandler(_data).Handle(payload, null, _data));
            Assert.True((bool)result["success"], result.ContainsKey("error_message") ? (string)result["error_message"] : "");
            Assert.Equal("YH_UPLOAD_REGISTERED", result["code"]);
            var data = (IDictionary<string, object>)result["data"];
            Assert.True(File.Exists((string)data["receipt_path"]));
            Assert.False(string.IsNullOrEmpty((string)data["sign_in_job_id"]));
        }

        private Dictionary<string, object> Payload()
        {
            return new Dictionary<string, object>
            {
                { "source_type", "YHXEJY" }, { "task_id", "T1" }, { "company_code", "C1" }, { "transaction_code", Number },
                { "company_name", _key.Company }, { "unified_social_credit_code", _key.OrgCode }, { "section_id", Section }, { "section_code", "SEC-101" }
            };
        }

        private static IDictionary<string, object> Json(string text)
        {
            return (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(text);
        }

        private static void Add(ZipArchive zip, string name, string xml)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) writer.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml);
        }
    }
}
