using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AutoBidTool.Norravik;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// W5-W8 (Norravik): the 010 flows as the worker runs them, against the platform stand-in (trading site, opening
    /// hall, CA center, seal service) and the Timevale SOF device stand-in through the 009/013 hosts.
    /// </summary>
    [Collection("TgDevice")]
    public sealed class NorravikFlowTests : IDisposable, IClassFixture<NorravikFlowTests.Device>
    {
        /// <summary>One SOF device (its keys take a while to make) for the tests of this class.</summary>
        public sealed class Device : IDisposable
        {
            public readonly string Directory = TestPaths.NewTempDir("yhdevice");
            public void Dispose() { try { System.IO.Directory.Delete(Directory, true); } catch { } }
        }

        private const string Company = "测试投标企业有限公司", Org = "91330110MA2TEST01X", Pin = "123456";
        private const string Section = "0123456789ABCDEF0123456789ABCDEF", Number = "YH2026-001";
        private readonly string _work = TestPaths.NewTempDir("yhflow");
        private readonly Process _server;
        private readonly NorravikCaCertificate _certificate;
        private readonly string _tender;
        private readonly string _exchangeCert;
        private static string Out => TestPaths.ProductDir;

        public NorravikFlowTests(Device device)
        {
            Environment.SetEnvironmentVariable("AUTOBID_TG_DEVICE_DIR", device.Directory);
            string inventory = NorravikProcessRunner.Run(Path.Combine(Out, "AutoBidTgComHost.exe"), "inventory --sof-dll \"timevale/天印签章PDF版/TGSOFSignApi.dll\"", Out, 60000, null);
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(inventory.Trim().Split('\n').Last().Trim()));
            Func<string, string> field = name => Regex.Match(json, "\"" + name + "\":\"([^\"]+)\"").Groups[1].Value;
            _certificate = new NorravikCaCertificate { OptionId = field("option_id"), Serial = field("serial"), Company = Company, OrgCode = Org, SignCertificate = field("sign_cert"), CaType = "B" };
            _exchangeCert = field("exchange_cert");
            _tender = WriteTender(Path.Combine(_work, "发包文件.zbwj"), "30日历天", Section);
            string clarified = WriteTender(Path.Combine(_work, "澄清项目.zbwj"), "30日历天", "FEDCBA9876543210FEDCBA9876543210");
            string registry = Path.Combine(_work, "norravik.json");
            File.WriteAllText(registry, "{\"certificates\":[{\"ca_no\":\"" + _certificate.OptionId + "\",\"company\":\"" + Company + "\",\"org_code\":\"" + Org + "\"}]," +
                "\"managers\":[{\"org_code\":\"" + Org + "\",\"id\":\"M1\",\"xm\":\"李四\",\"zjh\":\"11010519491231002X\",\"zt\":\"0\"},{\"org_code\":\"" + Org + "\",\"id\":\"M2\",\"xm\":\"王五\",\"zjh\":\"110105194912310021\",\"zt\":\"1\"}]," +
                "\"projects\":[{\"project_number\":\"" + Number + "\",\"project_name\":\"测试项目\",\"section_id\":\"" + Section + "\",\"section_code\":\"SEC-001\",\"tender_file\":\"" + _tender +
                "\",\"opening_at\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + " 09:30:00\"},{\"project_number\":\"YH2026-002\",\"project_name\":\"澄清项目\",\"section_id\":\"FEDCBA9876543210FEDCBA9876543210\",\"section_code\":\"SEC-002\",\"tender_file\":\"" +
                clarified + "\",\"clarifications\":[{\"title\":\"第1号澄清\",\"file\":\"澄清文件.pdf\"}],\"opening_at\":\"2000-01-01 09:30:00\"}]}", new UTF8Encoding(false));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(Out, "stubs", "PlatformServer", "PlatformServer.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            _server = Process.Start(new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "--port " + port + " --norravik \"" + registry + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable(NorravikEndpoints.Variable, "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(NorravikEndpoints.Variable, null);
            Environment.SetEnvironmentVariable("AUTOBID_TG_DEVICE_DIR", null);
            try { _server.Kill(); _server.WaitForExit(5000); } catch { }
            _server.Dispose();
            try { Directory.Delete(_work, true); } catch { }
        }

        [Fact]
        public void GenPdfBid_DownloadsGeneratesSignsAndPackages()
        {
            var download = Downloader(Pin).Download(Number, Path.Combine(_work, "out"), Company, Org);
            Assert.True(download.ParticipationChanged);
            Assert.Equal(Section, download.Project.SectionId);
            var tender = NorravikTenderInfoExtractor.Extract(download.FilePath);

            string templates = Path.Combine(_work, "base", "NorravikTemplates", "tbwj_zc");
            Directory.CreateDirectory(templates);
            var document = new Aspose.Words.Document();
            var builder = new Aspose.Words.DocumentBuilder(document);
            builder.Writeln("工程名称：{{gcmc}}，报价：{{xx}}元（{{dx}}），工期{{gq}}天");
            builder.Write("项目负责人：{{xmfzr}} 投标人：{{tbrmc}}");
            document.Save(Path.Combine(templates, "投标函.docx"));
            var personnel = new Dictionary<string, object> { { "project_manager", new object[] { new Dictionary<string, object> {
                { "name", "李四" }, { "id_card_no", "11010519491231002X" },
                { "builder_certificate", new Dictionary<string, object> { { "url", "http://127.0.0.1/b.pdf" } } },
                { "safety_production_certificate", new Dictionary<string, object> { { "url", "http://127.0.0.1/s.pdf" } } } } } } };
            NorravikManagerCandidate manager = new NorravikManagerSelector().Select(Company, Org, tender.BlockId, personnel);
            Assert.Equal("M1", manager.ApiId);
            NorravikTemplateRenderResult rendered;
            var documents = new NorravikDocumentGenerator(Path.Combine(_work, "base")).Generate(Path.Combine(_work, "out"), "", tender, Company, new Dictionary<string, object>(), manager, personnel, new Dictionary<string, object>(), out rendered);
            string pdf = documents.Single().PdfPath;
            using (var reader = new iTextSharp.text.pdf.PdfReader(pdf))
                Assert.Contains("壹拾贰万叁仟肆佰伍拾陆点柒捌", iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, 1).Replace(" ", ""));

            new NorravikPdfSigner(Out).SignAll(documents.Select(item => item.PdfPath).ToList(), download.Certificate, Pin, "仅用于测试");
            Assert.Equal(2, Regex.Matches(Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(pdf)), "/ByteRange").Count);

            var package = new NorravikPackageBuilder(Out).Build(download.FilePath, Path.Combine(_work, "out"), tender, Company, Org, manager, download.Certificate, documents);
            Assert.True(File.Exists(package.FormalPath) && File.Exists(package.EditablePath) && File.Exists(package.RescuePath));
            Assert.Contains("\"offline_structure_passed\":true", File.ReadAllText(package.ValidationReportPath));

            // A rescue file naming another company no longer matches the trio it was built with.
            string tampered = Path.Combine(_work, "tampered.bjtbwj");
            string text = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(package.RescuePath));
            File.WriteAllBytes(tampered, Encoding.GetEncoding(28591).GetBytes(text.Replace("<QYDM>" + Org + "</QYDM>", "<QYDM>91330110MA2OTHER1X</QYDM>")));
            var comparison = new NorravikPackageComparator().Compare(new NorravikPackageSet { EditablePath = package.EditablePath, FormalPath = package.FormalPath, RescuePath = package.RescuePath },
                new NorravikPackageSet { EditablePath = package.EditablePath, FormalPath = package.FormalPath, RescuePath = tampered }, false);
            Assert.False(comparison.Consistent);
            Assert.Contains(comparison.Checks, check => check.Status == "DIFFERENCE" && check.Name == "footer_QYDM");
        }

        [Fact]
        public void SubmitBid_UploadsInChunksRegistersAndReplaces_ThenDeleteWithdrawsIt()
        {
            Downloader(Pin).Download(Number, Path.Combine(_work, "out"), Company, Org);
            string bid = WriteBid(Path.Combine(_work, "out", "SEC-001.tbwj"), _tender);
            var upload = Uploads().Upload(Number, Company, Org, Pin, bid, "张三", "13800000001", Path.Combine(_work, "receipts"));
            Assert.True(upload.Registered && upload.AdvancedToResponseFile);
            Assert.Equal(2, upload.UploadedChunks);
            Assert.Contains(upload.FileMd5, File.ReadAllText(upload.ReceiptPath));

            var replacement = Uploads().Upload(Number, Company, Org, Pin, bid, "张三", "13800000001", Path.Combine(_work, "receipts"));
            Assert.True(replacement.ReplacedExisting);
            Assert.Equal(upload.AttachmentId, replacement.ReplacedAttachmentId);

            var mismatch = Assert.Throws<NorravikBidException>(() => Uploads().DeleteCurrentResponseFile(Number, Company, Org, Pin, upload.AttachmentId));
            Assert.Equal("YH_RESPONSE_DELETE_ARTIFACT_MISMATCH", mismatch.Code);
            var deleted = Uploads().DeleteCurrentResponseFile(Number, Company, Org, Pin, replacement.AttachmentId);
            Assert.True(deleted.Changed);
            Assert.Equal(1, deleted.PreservedInvalidFileCount);
            Assert.True(Uploads().DeleteCurrentResponseFile(Number, Company, Org, Pin, replacement.AttachmentId).AlreadyAbsent);
        }

        [Fact]
        public void SubmitBid_RefusesAResponseBuiltFromAnotherTender()
        {
            Downloader(Pin).Download(Number, Path.Combine(_work, "out"), Company, Org);
            string stale = WriteBid(Path.Combine(_work, "out", "SEC-001.tbwj"), WriteTender(Path.Combine(_work, "old.zbwj"), "45日历天", Section));
            var error = Assert.Throws<NorravikBidException>(() => Uploads().Upload(Number, Company, Org, Pin, stale, "张三", "13800000001", Path.Combine(_work, "receipts")));
            Assert.Equal("YH_VERSION_MISMATCH", error.Code);
        }

        [Fact]
        public void ClarificationCheck_FindsTheRecordsOfTheProjectOnly()
        {
            Downloader(Pin).Download(Number, Path.Combine(_work, "out"), Company, Org);
            Assert.Equal("response_file", Trading().AdvanceToResponseFile(Number, Company, Org, Pin).CurrentNode);
            Assert.False(Trading().CheckClarification(Number, Company, Org, Pin).HasClarification);

            Downloader(Pin).Download("YH2026-002", Path.Combine(_work, "out2"), Company, Org);
            Trading().AdvanceToResponseFile("YH2026-002", Company, Org, Pin);
            var found = Trading().CheckClarification("YH2026-002", Company, Org, Pin);
            Assert.True(found.HasClarification && found.HasClarificationFile);
            Assert.Equal(new[] { "澄清文件.pdf" }, found.FileNames);
        }

        [Fact]
        public void SignIn_FindsTodaysOpeningOfTheSection()
        {
            var opening = new NorravikOpeningWorkflow(Ca(), () => new NorravikWebRequestTransport(NorravikOpeningWorkflow.BaseUrl)).SearchUnique(Number, "SEC-001", Section, Company, Org, Pin);
            Assert.True(opening.Matched);
            Assert.Equal("待开标", opening.StatusName);
            var none = Assert.Throws<NorravikBidException>(() => new NorravikOpeningWorkflow(Ca(), () => new NorravikWebRequestTransport(NorravikOpeningWorkflow.BaseUrl))
                .SearchUnique("YH2026-002", "SEC-002", "FEDCBA9876543210FEDCBA9876543210", Company, Org, Pin));
            Assert.Equal("YH_OPENING_PROJECT_NOT_FOUND", none.Code);
        }

        [Fact]
        public void WrongPin_StopsBeforeThePlatformLogin()
        {
            var error = Assert.Throws<NorravikBidException>(() => Downloader("654321").Download(Number, Path.Combine(_work, "out"), Company, Org));
            Assert.Equal("YH_CA_PIN_INVALID", error.Code);
        }

        private NorravikCaClient Ca()
        {
            var post = (Func<string, IDictionary<string, object>, IDictionary<string, object>>)Delegate.CreateDelegate(typeof(Func<string, IDictionary<string, object>, IDictionary<string, object>>),
                typeof(NorravikCaClient).GetMethod("PostJson", BindingFlags.NonPublic | BindingFlags.Static));
            return new NorravikCaClient(Out, post, () => new[] { _certificate }, null, null);
        }

        private NorravikTenderFileDownloader Downloader(string pin) { return new NorravikTenderFileDownloader(Ca(), () => new NorravikWebRequestTransport(), pin); }
        private NorravikTradingWorkflow Trading() { return new NorravikTradingWorkflow(Ca(), () => new NorravikWebRequestTransport(NorravikTradingWorkflow.BaseUrl)); }
        private NorravikUploadWorkflow Uploads() { return new NorravikUploadWorkflow(Trading()); }

        private string WriteTender(string path, string duration, string section)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Add(zip, "标段信息.xml", "<root><FCZBRMC>测试发包人</FCZBRMC><FCXMMC>测试项目</FCXMMC><FCBDMC>一标段</FCBDMC><FCBDBH>SEC-001</FCBDBH><FCGQ>" + duration + "</FCGQ><FCZLYQ>合格</FCZLYQ>" +
                    "<marketEntityRegion>330110</marketEntityRegion><zbrcatype>B</zbrcatype><encryptcert>" + _exchangeCert + "</encryptcert><jyzxencryptcert>{\"C1\":\"" + _exchangeCert + "\"}</jyzxencryptcert><jyzxcatype>{\"C1\":\"B\"}</jyzxcatype></root>");
                Add(zip, "项目信息.xml", "<root><zblxlxm>1</zblxlxm><xmmc>测试项目</xmmc><bdmc>一标段</bdmc><bdbh>SEC-001</bdbh><bdId>" + section + "</bdId></root>");
                Add(zip, "采购参数.xml", "<root><item><sxdm>tb</sxdm><sxlx>ValidNumeric</sxlx><sxmc>投标报价</sxmc></item></root>");
                Add(zip, "采购清单.xml", "<root><item><sxdm>tb</sxdm><srz>123456.78</srz></item></root>");
                Add(zip, "评标办法参数.xml", "<root><item><csdm>zbj</csdm><csmc>成交价</csmc><mrz></mrz><hms>元</hms></item></root>");
                Add(zip, "func.xml", "<root><item itemtype=\"editfile\" lx=\"1\" name=\"响应函\"/></root>");
            }
            return path;
        }

        /// <summary>A 6 MiB response file whose footer names the tender it was built from (two upload chunks).</summary>
        private static string WriteBid(string path, string tender)
        {
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(tender))).Replace("-", "").ToLowerInvariant();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Enumerable.Range(0, 6 * 1024 * 1024).Select(i => (byte)(i * 7)).Concat(Encoding.UTF8.GetBytes("\n<JMMW>{}</JMMW><HASH>" + hash + "</HASH>")).ToArray());
            return path;
        }

        private static void Add(ZipArchive zip, string name, string xml)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) writer.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml);
        }
    }
}
