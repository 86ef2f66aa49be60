using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidTool.Selsarix;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// W13-W16 platform side: the Selsarix client (as the worker's handlers call it) against the PlatformServer's Selsarix
    /// site and CA center, with the CA key through the local CA agent stand-in. The platform host comes from the one
    /// setting AUTOBID_PLATFORM_BASE_URL, so tests that set it (or use the TG device) share the "TgDevice" collection.
    /// </summary>
    [Collection("TgDevice")]
    public sealed class SelsarixPlatformTests : IDisposable
    {
        internal const string Section = "5E0A1B2C3D4E5F60718293A4B5C6D7E8", LateSection = "6E0A1B2C3D4E5F60718293A4B5C6D7E8", OpeningUrl = "https://kb.example.test/kb/LP-0001";
        private readonly string _dir = TestPaths.NewTempDir("selsarix");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly CaStandIn.TestKey _key = CaStandIn.TestKey.Open();
        private readonly Process _server;
        private readonly string _tender;

        public SelsarixPlatformTests()
        {
            _tender = TenderZip(_dir, null);
            _server = StartServer(_dir, Registry(_key, _tender, null));
        }

        public void Dispose()
        {
            StopServer(_server);
            _agent.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void Submit_DownloadsTheTender_RegistersTheResponse_ThenReplacesIt()
        {
            using (var client = Client())
            {
                Assert.Equal(_key.Serial, client.Login(_key.Company, _key.OrgCode).Serial);
                SelsarixTenderDownload download = client.DownloadTender("LP-0001", Path.Combine(_dir, "downloads"));
                Assert.True(download.ParticipationChanged && download.AdvancedToClarification);
                Assert.Equal(File.ReadAllBytes(_tender), File.ReadAllBytes(download.FilePath));

                string receipts = Path.Combine(_dir, "receipts");
                SelsarixUploadResult first = client.UploadResponse("LP-0001", BidFile(_dir, "a.tbwj", _tender), "张三", "13800000001", receipts);
                Assert.True(first.Registered && first.AdvancedToResponseFile && !first.ReplacedExisting);
                var receipt = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(first.ReceiptPath));
                Assert.Equal(first.RecordId, receipt["record_id"]);
                Assert.Equal(first.FileMd5, ((IDictionary<string, object>)receipt["fields"])["wjjym"]);

                SelsarixUploadResult second = client.UploadResponse("LP-0001", BidFile(_dir, "b.tbwj", _tender), "张三", "13800000001", receipts);
                Assert.True(second.Registered && second.ReplacedExisting);
                Assert.NotEqual(first.AttachmentId, second.AttachmentId);
                Assert.Equal(second.ReceiptPath, first.ReceiptPath);
            }
        }

        [Fact]
        public void Submit_ABidFileMadeFromAnotherTender_IsNotRegistered()
        {
            using (var client = Client())
            {
                client.Login(_key.Company, _key.OrgCode);
                client.DownloadTender("LP-0001", Path.Combine(_dir, "downloads"));
                var error = Assert.Throws<SelsarixException>(() => client.UploadResponse("LP-0001", BidFile(_dir, "a.tbwj", TenderZip(_dir, "other")), "张三", "13800000001", _dir));
                Assert.Equal("LP_BID_VERSION_MISMATCH", error.Code);
            }
        }

        [Fact]
        public void Submit_AfterTheDeadline_IsRefusedByThePlatform()
        {
            using (var client = Client())
            {
                client.Login(_key.Company, _key.OrgCode);
                client.DownloadTender("LP-LATE", Path.Combine(_dir, "downloads"));
                var error = Assert.Throws<SelsarixException>(() => client.UploadResponse("LP-LATE", BidFile(_dir, "a.tbwj", _tender), "张三", "13800000001", _dir));
                Assert.Equal("LP_UPLOAD_DEADLINE_REJECTED", error.Code);
            }
        }

        [Fact]
        public void Clarification_FoundOnTheResponseNode_ThenThisGenerationsResponseIsDeleted()
        {
            using (var client = Client())
            {
                client.Login(_key.Company, _key.OrgCode);
                client.DownloadTender("LP-0001", Path.Combine(_dir, "downloads"));
                Assert.Equal("LP_WRONG_PROCESS_NODE", Assert.Throws<SelsarixException>(() => client.CheckClarification("LP-0001")).Code);
                SelsarixUploadResult upload = client.UploadResponse("LP-0001", BidFile(_dir, "a.tbwj", _tender), "张三", "13800000001", _dir);

                SelsarixClarification clarification = client.CheckClarification("LP-0001");
                Assert.True(clarification.HasClarification && clarification.HasFile);
                Assert.Equal(new[] { "补遗文件1.pdf" }, clarification.FileNames);

                Assert.Equal("LP_RESPONSE_DELETE_ARTIFACT_MISMATCH", Assert.Throws<SelsarixException>(() => client.DeleteCurrentResponseFile("LP-0001", upload.RecordId, upload.RecordId)).Code);
                SelsarixResponseDeleteResult deleted = client.DeleteCurrentResponseFile("LP-0001", upload.RecordId, upload.AttachmentId);
                Assert.True(deleted.Changed && !deleted.AlreadyAbsent);
                Assert.Equal(0, deleted.RemainingListedRows);
                Assert.True(client.DeleteCurrentResponseFile("LP-0001", upload.RecordId, upload.AttachmentId).AlreadyAbsent);
            }
        }

        [Fact]
        public void Opening_IsEnteredOnlyWithARegisteredResponse()
        {
            using (var client = Client())
            {
                client.Login(_key.Company, _key.OrgCode);
                client.DownloadTender("LP-0001", Path.Combine(_dir, "downloads"));
                Assert.Equal("LP_OPENING_ENTRY_DENIED", Assert.Throws<SelsarixException>(() => client.EnterOpening("LP-0001")).Code);
                client.UploadResponse("LP-0001", BidFile(_dir, "a.tbwj", _tender), "张三", "13800000001", _dir);

                SelsarixOpeningResult opening = client.EnterOpening("LP-0001");
                Assert.True(opening.Matched);
                Assert.Equal(OpeningUrl, opening.OpeningUrl);
                Assert.Equal("2027-06-30 09:30:00", opening.OpeningAt);
            }
        }

        [Fact]
        public void Login_WithAPinTheKeyRefuses_FailsBeforeTheSite()
        {
            using (var client = new SelsarixPlatformClient(_dir, "000000"))
                Assert.Equal("LP_CA_PIN_INVALID", Assert.Throws<SelsarixException>(() => client.Login(_key.Company, _key.OrgCode)).Code);
        }

        private SelsarixPlatformClient Client() { return new SelsarixPlatformClient(_dir, "123456"); }

        /// <summary>The site's registry: the test key bound to the sections, the tender, personnel.</summary>
        internal static string Registry(CaStandIn.TestKey key, string tender, IEnumerable<IDictionary<string, object>> personnel)
        {
            Func<string, string, string, string, Dictionary<string, object>> project = (number, section, deadline, clarification) => new Dictionary<string, object>
            {
                { "project_number", number }, { "project_name", "临平测试道路改造工程" }, { "section_id", section }, { "tender_file", tender },
                { "deadline", deadline }, { "opening_at", "2027-06-30 09:30:00" }, { "opening_url", OpeningUrl },
                { "clarifications", clarification == null ? new object[0] : new object[] { new Dictionary<string, object> { { "title", "第1号补遗" }, { "file", clarification } } } }
            };
            return new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "certificates", new[] { new Dictionary<string, object> { { "ca_no", key.Serial }, { "company", key.Company }, { "org_code", key.OrgCode }, { "sections", new[] { Section, LateSection } } } } },
                { "projects", new[] { project("LP-0001", Section, "2027-06-30 09:30:00", "补遗文件1.pdf"), project("LP-LATE", LateSection, "2020-01-01 09:00:00", null) } },
                { "personnel", (personnel ?? new IDictionary<string, object>[0]).ToArray() }
            });
        }

        internal static Process StartServer(string dir, string registry)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string file = Path.Combine(dir, "selsarix-site.json");
            File.WriteAllText(file, registry, new UTF8Encoding(false));
            string exe = Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var server = Process.Start(new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "--port " + port + " --selsarix \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("LISTENING", server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", "http://127.0.0.1:" + port);
            return server;
        }

        internal static void StopServer(Process server)
        {
            Environment.SetEnvironmentVariable("AUTOBID_PLATFORM_BASE_URL", null);
            try { server.Kill(); server.WaitForExit(5000); } catch { }
            server.Dispose();
        }

        /// <summary>A tender file (.zbwj ZIP); <paramref name="entries"/> names its members, else one text member.</summary>
        internal static string TenderZip(string dir, string seed, IDictionary<string, byte[]> entries = null)
        {
            string path = Path.Combine(dir, "临平测试道路改造工程" + (seed ?? "") + ".zbwj");
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var entry in entries ?? new Dictionary<string, byte[]> { { "readme.txt", Encoding.UTF8.GetBytes("tender " + seed) } })
                    using (Stream stream = archive.CreateEntry(entry.Key).Open()) stream.Write(entry.Value, 0, entry.Value.Length);
            return path;
        }

        /// <summary>A formal response file as the package builder ends it: cipher bytes, then the footer naming the tender's SHA-256.</summary>
        private static string BidFile(string dir, string name, string tender)
        {
            var bytes = new byte[600000];
            new Random(name.GetHashCode()).NextBytes(bytes);
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(tender))).Replace("-", "").ToLowerInvariant();
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes.Concat(Encoding.UTF8.GetBytes("\n<JMMW>{}</JMMW><bh>LP-0001</bh><HASH>" + hash + "</HASH><CERTINFO>{}</CERTINFO>")).ToArray());
            return path;
        }
    }
}
