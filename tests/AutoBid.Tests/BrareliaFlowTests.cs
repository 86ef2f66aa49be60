using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AutoBidTool.Brarelia;
using CaStandIn;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// W1-W4, W18, W20 (Brarelia): the 010 flows as the worker runs them, against the platform stand-in's Brarelia
    /// site and the local CA agent stand-in (the certificate manager control off Windows).
    /// </summary>
    [Collection("TgDevice")]
    public sealed class BrareliaFlowTests : IDisposable
    {
        private const string Open = "XS2026-001", Clarified = "XS2026-002", Closed = "XS2026-003";
        private readonly string _work = TestPaths.NewTempDir("xsflow");
        private readonly Process _server;
        private readonly IDisposable _agent;
        private readonly string _tender;
        private readonly string _pin;

        public BrareliaFlowTests()
        {
            _agent = TgCtrlAgent.Acquire();
            TestKey key = TestKey.Open();
            _pin = TestKey.DefaultPin;
            _tender = Path.Combine(_work, "tender.bin");
            File.WriteAllBytes(_tender, Encoding.UTF8.GetBytes("sealed tender package"));
            string registry = Path.Combine(_work, "brarelia.json");
            Func<string, string, string, bool, bool, string> project = (code, id, clarifications, opening, closed) =>
                "{\"project_code\":\"" + code + "\",\"project_id\":\"" + id + "\",\"project_name\":\"测试工程" + code + "\",\"tender_file\":\"" + _tender.Replace("\\", "\\\\") +
                "\",\"clarifications\":[" + clarifications + "],\"opening\":" + (opening ? "true" : "false") + ",\"closed\":" + (closed ? "true" : "false") + "}";
            File.WriteAllText(registry, "{\"certificates\":[{\"serial\":\"" + key.Serial + "\",\"company\":\"" + key.Company + "\"}],\"projects\":[" +
                project(Open, "P001", "", true, false) + "," + project(Clarified, "P002", "\"第1号澄清.pdf\"", false, false) + "," + project(Closed, "P003", "", false, true) + "]}",
                new UTF8Encoding(false));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            _server = Process.Start(new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : "\"" + exe + "\" ") + "--port " + port + " --brarelia \"" + registry + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("LISTENING", _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable(BrareliaEndpoints.Variable, "http://127.0.0.1:" + port);
            Logger.Init(_work);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(BrareliaEndpoints.Variable, null);
            try { _server.Kill(); _server.WaitForExit(5000); } catch { }
            _server.Dispose();
            _agent.Dispose();
            try { Directory.Delete(_work, true); } catch { }
        }

        [Fact]
        public void DownloadZb_SavesTheTenderPackage()
        {
            string file = new BrareliaTenderFileDownloader(_work).Download("P001", Path.Combine(_work, "downloads"), _pin);
            Assert.EndsWith("测试工程" + Open + ".招标文件", file);
            Assert.Equal(File.ReadAllBytes(_tender), File.ReadAllBytes(file));
        }

        [Fact]
        public void ClarificationCheck_FindsRecordsOnlyWhereThePlatformListsThem()
        {
            var workflow = new BrareliaClarificationWorkflow(_work);
            ClarificationCheckResult found = workflow.Check(Clarified, _pin, "all");
            Assert.True(found.Ok && found.HasClarificationFile);
            Assert.Equal("P002", found.ProjectId);
            ClarificationCheckResult none = workflow.Check(Open, _pin, "all");
            Assert.True(none.Ok);
            Assert.False(none.HasClarificationFile);
        }

        [Fact]
        public void SubmitThenSignIn_UploadsTheBidAndSignsInOnce()
        {
            string bid = Path.Combine(_work, "测试投标单位(ABC).投标文件");
            var bytes = new byte[6 * 1024 * 1024 + 10];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(bid, bytes);

            SubmitBidResult submitted = new BrareliaSubmitBidWorkflow(_work).Submit(new SubmitBidRequest { ProjectCode = Open, CaPin = _pin, BidFile = bid });
            Assert.True(submitted.Success);
            var again = Assert.Throws<SubmitBidException>(() => new BrareliaSubmitBidWorkflow(_work).Submit(new SubmitBidRequest { ProjectCode = Open, CaPin = _pin, BidFile = bid }));
            Assert.Equal("ALREADY_SUBMITTED", again.Code);

            var request = new SignInRequest { ProjectCode = Open, CaPin = _pin, ContactName = "张三", ContactPhone = "13800000000" };
            Assert.True(new BrareliaSignInWorkflow(_work).SignIn(request).Success);
            var twice = Assert.Throws<SignInException>(() => new BrareliaSignInWorkflow(_work).SignIn(request));
            Assert.Equal("ALREADY_SIGNED", twice.Code);
        }

        [Fact]
        public void Submit_RefusedByThePlatformAfterTheDeadline_AndAWrongPinNeverLogsIn()
        {
            string bid = Path.Combine(_work, "late.投标文件");
            File.WriteAllBytes(bid, new byte[] { 1, 2, 3 });
            var refused = Assert.Throws<SubmitBidException>(() => new BrareliaSubmitBidWorkflow(_work).Submit(new SubmitBidRequest { ProjectCode = Closed, CaPin = _pin, BidFile = bid }));
            Assert.Contains("投标截止时间已过", refused.Message);

            var wrongPin = Assert.Throws<SubmitBidException>(() => new BrareliaSubmitBidWorkflow(_work).Submit(new SubmitBidRequest { ProjectCode = Open, CaPin = "000000", BidFile = bid }));
            Assert.Equal("PIN_ERROR", wrongPin.Code);
        }

        [Fact]
        public void SignIn_RefusedForAProjectWithoutThisBidder()
        {
            var error = Assert.Throws<SignInException>(() => new BrareliaSignInWorkflow(_work).SignIn(
                new SignInRequest { ProjectCode = Open, CaPin = _pin, ContactName = "张三", ContactPhone = "13800000000" }));
            Assert.Equal("NOT_SUBMITTED", error.Code);
        }

        [Fact]
        public void GenBid_SealsThePdfAndReleasesTheBidFileFromTheTenderFile()
        {
            string tender = BrareliaCliTests.Tender(_work);
            string pdf = Path.Combine(_work, "投标文件.pdf");
            var document = new iTextSharp.text.Document();
            using (var stream = new FileStream(pdf, FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("Bid letter " + Guid.NewGuid()));
                document.Close();
            }
            string company = TestKey.Open().Company;
            var request = GenBidRequest.FromDictionary(new Dictionary<string, object>
            {
                { "zb-file", tender }, { "bid-pdf", pdf }, { "bidder", company }, { "sign-engine", "tg-v5-api" }, { "ca-pin", _pin },
                { "sign-credit-code", "91330000000000000X" }, { "sign-cert-serial", TestKey.Open().Serial }, { "sign-rule", new[] { "company:any", "legal:any" } },
                { "signed-pdf-out", Path.Combine(_work, "signed", "投标文件.pdf") }, { "out-dir", Path.Combine(_work, "bids") }, { "TB_Prj_Manager", "张三" }
            });
            request.Validate();
            GenBidOptions options = request.ToOptions();
            options.Validate();
            options.EnsureOutputDirectories();
            PmsRuntimePathConfigurator.Configure(_work);
            ServiceContract.drarolia.Public.AppHelper.AppversionPath = Path.Combine(TestPaths.ProductDir, "version.ini"); // the worker's folder

            GenBidResult result = new BrareliaBidWorkflow(_work).GenerateBid(options);

            Assert.True(result.Success);
            Assert.Equal("测试工程", result.ProjectName);
            Assert.StartsWith(company + "(", Path.GetFileName(result.BidFile));
            using (var reader = new iTextSharp.text.pdf.PdfReader(result.SignedPdf))
                Assert.Equal(2, reader.AcroFields.GetSignatureNames().Count);
            Assert.NotNull(BundleHost.Service<ServiceContract.drarolia.tb.ITbDataContextBuilder>().CreateDataContext("", result.BidFile));
        }

        [Fact]
        public void GenPdf_FillsTheTemplateAndConvertsItToPdf()
        {
            const string w = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
            string template = Path.Combine(_work, "投标函模板.docx");
            using (var package = WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                main.FeedData(new MemoryStream(Encoding.UTF8.GetBytes("<w:document " + w + "><w:body>" +
                    "<w:p><w:r><w:t>工程名称：{{工程</w:t></w:r><w:r><w:t>名称}}</w:t></w:r></w:p>" +
                    "<w:p><w:r><w:t>投标人：{{投标人}}，报价{{投标报价}}元</w:t></w:r></w:p></w:body></w:document>")));
            }
            var request = new GenPdfRequest
            {
                TemplateFile = template,
                OutputDir = Path.Combine(_work, "gen"),
                Data = new Dictionary<string, object> { { "工程名称", "萧山测试工程" }, { "投标人", "测试投标单位有限公司" }, { "投标报价", "123456.78" } }
            };
            request.Validate();
            GenPdfResult result = new BrareliaPdfGenerator(_work).Generate(request);
            Assert.True(result.Success);
            using (var reader = new iTextSharp.text.pdf.PdfReader(result.PdfFile))
            {
                string text = iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, 1).Replace(" ", "");
                Assert.Contains("萧山测试工程", text);
                Assert.Contains("123456.78", text);
                Assert.DoesNotContain("{{", text);
            }
        }

        [Fact]
        public void GenPdf_FillsAValueHoldingItsOwnPlaceholderOnceAndKeepsTheRestOfTheParagraph()
        {
            const string w = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
            string template = Path.Combine(_work, "备注模板.docx");
            using (var package = WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                package.AddMainDocumentPart().FeedData(new MemoryStream(Encoding.UTF8.GetBytes("<w:document " + w + "><w:body>" +
                    "<w:p><w:r><w:t>备注：{{备</w:t></w:r><w:r><w:t>注}}</w:t></w:r><w:r><w:t>，工期90天</w:t></w:r></w:p></w:body></w:document>")));
            }
            var request = new GenPdfRequest
            {
                TemplateFile = template,
                OutputDir = Path.Combine(_work, "gen-note"),
                Data = new Dictionary<string, object> { { "备注", "见{{备注}}附件" } }
            };
            request.Validate();
            var generation = System.Threading.Tasks.Task.Run(() => new BrareliaPdfGenerator(_work).Generate(request));
            Assert.True(generation.Wait(TimeSpan.FromMinutes(2)), "generation hangs");
            using (var reader = new iTextSharp.text.pdf.PdfReader(generation.Result.PdfFile))
            {
                Assert.Contains("备注：见{{备注}}附件，工期90天", iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, 1).Replace(" ", ""));
            }
        }
    }
}
