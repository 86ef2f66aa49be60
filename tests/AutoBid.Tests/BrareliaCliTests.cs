using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>B1-B5: AutoBidBrareliaCli.exe run as its user runs it.</summary>
    [Collection("Bundles")]
    public sealed class BrareliaCliTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("brcli");
        private static string Cli => Path.Combine(TestPaths.ProductDir, "AutoBidBrareliaCli.exe");

        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

        private ExeResult Run(string arguments) => TestPaths.RunExe(Cli, arguments, 120000, _dir);

        /// <summary>A bid-letter template as a user saves it: two styles, a line grid, a bordered table.</summary>
        private string MakeTemplateDocx()
        {
            const string w = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
            string cell(string text) => "<w:tc><w:tcPr><w:tcW w:w=\"4000\" w:type=\"dxa\"/></w:tcPr><w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:tc>";
            string border(string side) => "<w:" + side + " w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>";
            string document = "<w:document " + w + "><w:body>" +
                "<w:p><w:pPr><w:pStyle w:val=\"Title1\"/></w:pPr><w:r><w:t>投标函</w:t></w:r></w:p>" +
                "<w:p><w:pPr><w:spacing w:line=\"360\" w:lineRule=\"auto\"/><w:ind w:firstLine=\"480\"/></w:pPr><w:r><w:t xml:space=\"preserve\">致：</w:t></w:r>" +
                "<w:r><w:rPr><w:b/><w:u w:val=\"single\"/></w:rPr><w:t>{{tenderer}}</w:t></w:r></w:p>" +
                "<w:tbl><w:tblPr><w:tblW w:w=\"8000\" w:type=\"dxa\"/><w:tblBorders>" + border("top") + border("left") + border("bottom") + border("right") + border("insideH") + border("insideV") +
                "</w:tblBorders></w:tblPr><w:tblGrid><w:gridCol w:w=\"4000\"/><w:gridCol w:w=\"4000\"/></w:tblGrid>" +
                "<w:tr>" + cell("项目名称") + cell("{{project_name}}") + "</w:tr><w:tr>" + cell("投标报价") + cell("{{price}}") + "</w:tr></w:tbl>" +
                "<w:p><w:r><w:t>日期：{{date}}</w:t></w:r></w:p>" +
                "<w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/><w:pgMar w:top=\"1440\" w:right=\"1800\" w:bottom=\"1440\" w:left=\"1800\" w:header=\"851\" w:footer=\"992\" w:gutter=\"0\"/>" +
                "<w:docGrid w:type=\"lines\" w:linePitch=\"312\"/></w:sectPr></w:body></w:document>";
            string styles = "<w:styles " + w + ">" +
                "<w:style w:type=\"paragraph\" w:default=\"1\" w:styleId=\"Normal\"><w:name w:val=\"Normal\"/><w:rPr><w:rFonts w:ascii=\"SimSun\" w:eastAsia=\"SimSun\"/><w:sz w:val=\"24\"/></w:rPr></w:style>" +
                "<w:style w:type=\"paragraph\" w:styleId=\"Title1\"><w:name w:val=\"Title 1\"/><w:basedOn w:val=\"Normal\"/><w:pPr><w:jc w:val=\"center\"/></w:pPr><w:rPr><w:b/><w:sz w:val=\"32\"/></w:rPr></w:style>" +
                "<w:style w:type=\"table\" w:default=\"1\" w:styleId=\"TableNormal\"><w:name w:val=\"Normal Table\"/></w:style></w:styles>";
            string path = Path.Combine(_dir, "bid-letter.docx");
            using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                main.FeedData(new MemoryStream(Encoding.UTF8.GetBytes(document)));
                main.AddNewPart<StyleDefinitionsPart>().FeedData(new MemoryStream(Encoding.UTF8.GetBytes(styles)));
            }
            return path;
        }

        private string Export(string docx, string json)
        {
            var result = Run("--export-template --docx-in \"" + docx + "\" --template-json-out \"" + json + "\" --template-id bid-letter --overwrite");
            Assert.True(result.ExitCode == 0, result.Output + result.Error);
            return File.ReadAllText(json);
        }

        [Fact]
        public void ExportTemplate_DescribesStylesSectionsAndTable()
        {
            var result = Run("--export-template --docx-in \"" + MakeTemplateDocx() + "\" --template-json-out out.json --template-id bid-letter");
            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Paragraphs: 7", result.Output);
            Assert.Contains("Tables   : 1", result.Output);
            string json = File.ReadAllText(Path.Combine(_dir, "out.json"));
            Assert.Contains("\"templateId\": \"bid-letter\"", json);
            Assert.Contains("\"layoutMode\": \"LineGrid\"", json);
            Assert.Contains("\"linePitch\": 15.6", json);
            Assert.Contains("\"baseStyle\": \"Normal\"", json);
            Assert.Contains("{{project_name}}", json);
        }

        [Fact]
        public void GenerateTemplate_RebuildsTheSameDocumentWithoutPersonalMetadata()
        {
            string first = Export(MakeTemplateDocx(), Path.Combine(_dir, "first.json"));
            var result = Run("--generate-template --template-json first.json --docx-out generated.docx");
            Assert.True(result.ExitCode == 0, result.Output + result.Error);
            string generated = Path.Combine(_dir, "generated.docx");
            Assert.Equal(first, Export(generated, Path.Combine(_dir, "second.json")));
            using (var package = WordprocessingDocument.Open(generated, false))
                Assert.True(string.IsNullOrEmpty(package.PackageProperties.Creator));

            var again = Run("--generate-template --template-json first.json --docx-out generated.docx");
            Assert.NotEqual(0, again.ExitCode);
            Assert.Contains("--overwrite", again.Error);
        }

        [Fact]
        public void MissingArguments_PrintUsage()
        {
            var result = Run("--generate-template");
            Assert.Equal(2, result.ExitCode);
            Assert.Contains("Usage:", result.Output);
        }

        [Theory]
        [InlineData("\"AdjustLineHeightInTable\": false,", "", "Missing compatibility option: AdjustLineHeightInTable")]
        [InlineData("\"style\": \"Title 1\"", "\"style\": \"Heading 9\"", "Unknown paragraph style: Heading 9")]
        [InlineData("\"layoutMode\": \"LineGrid\"", "\"layoutMode\": \"Default\"", "linePitch must be zero when layoutMode is Default")]
        [InlineData("\"scaling\": 100", "\"scaling\": 0", "font.scaling must be between 1 and 600")]
        public void GenerateTemplate_RejectsAnInvalidDescription(string from, string to, string error)
        {
            string json = Export(MakeTemplateDocx(), Path.Combine(_dir, "valid.json"));
            Assert.Contains(from, json);
            File.WriteAllText(Path.Combine(_dir, "broken.json"), json.Replace(from, to));
            var result = Run("--generate-template --template-json broken.json --docx-out broken.docx");
            Assert.Equal(1, result.ExitCode);
            Assert.Contains(error, result.Error);
            Assert.False(File.Exists(Path.Combine(_dir, "broken.docx")));
        }
            private string MakePdf()
        {
            string docx = MakeTemplateDocx();
            Export(docx, Path.Combine(_dir, "t.json"));
            Assert.Equal(0, Run("--generate-template --template-json t.json --docx-out letter.docx").ExitCode);
            string pdf = Path.Combine(_dir, "letter.pdf");
            new Aspose.Words.Document(Path.Combine(_dir, "letter.docx")).Save(pdf, Aspose.Words.SaveFormat.Pdf);
            return pdf;
        }

        /// <summary>A Brarelia tender file released by the tender bundle without a password (ZbNeedJm=0).</summary>
        internal static string Tender(string dir)
        {
            var zb = BundleHost.Service<ServiceContract.drarolia.zb.IZbDataContextBuilder>();
            string template = BundleHost.TenderTemplate();
            File.WriteAllText(Path.Combine(template, "Configuration.xml"), "<Configuration version=\"1\" addversion=\"0\"><Summarys><SummaryTitle Token=\"zb\" Text=\"招标信息\"><SummaryItems>" +
                "<SummaryItem Token=\"ZB_Prj_ProjectName\" Text=\"工程名称\" Value=\"测试工程\" /><SummaryItem Token=\"ZB_Prj_SectionCode\" Text=\"标段编号\" Value=\"XS2026-001\" />" +
                "</SummaryItems></SummaryTitle><SummaryTitle Token=\"tb\" Text=\"投标信息\"><SummaryItems><SummaryItem Token=\"TB_Prj_Tbr\" Text=\"投标人\" Value=\"\" />" +
                "</SummaryItems></SummaryTitle></Summarys></Configuration>");
            var context = zb.CreateDataContext(template, Path.Combine(dir, "测试工程.招标项目"));
            context.BidFileType = ServiceContract.drarolia.zb.BidFileType.ZbV3;
            File.WriteAllText(Path.Combine(context.BuildPath, "Config.ini"), "[Encrypt]\r\nZbNeedJm=0\r\n");
            File.Copy(Path.Combine(TestPaths.ProductDir, "version.ini"), Path.Combine(context.BuildPath, "version.ini")); // the tool's area
            File.WriteAllText(Path.Combine(context.BuildPath, "InputInterface.xml"), "<DenominatedConfig><Interface Area=\"test\" TbDbToken=\"None\">" +
                "<InputConfig ZbCheckConfigPath=\"\" ZbReportPath=\"\" TbCheckConfigPath=\"\" TbReportPath=\"\" /></Interface></DenominatedConfig>");
            string tender = Path.Combine(dir, "测试工程.招标文件");
            Assert.True(zb.ReleaseBidFile(context, tender));
            return tender;
        }

        [Fact]
        public void BuildBid_FromTenderFileAndPdf_ThenInspect()
        {
            string tender = Tender(_dir);
            string pdf = MakePdf();
            ExeResult build;
            using (CaStandIn.TgCtrlAgent.Acquire())
                build = Run("--zb-file \"" + tender + "\" --bid-pdf \"" + pdf + "\" --bidder 测试投标单位有限公司 --out-dir bids --sign-pin 123456 --sign-rule company:any --sign-rule legal:any");
            Assert.True(build.ExitCode == 0, build.Output + build.Error);
            string bid = Directory.GetFiles(Path.Combine(_dir, "bids"))[0];
            Assert.Contains("测试投标单位有限公司(", Path.GetFileName(bid));

            var inspect = Run("--inspect-bid \"" + bid + "\" --inspect-out inspect");
            Assert.True(inspect.ExitCode == 0, inspect.Output + inspect.Error);
            string report = File.ReadAllText(Path.Combine(_dir, "inspect", "inspection-report.txt"));
            Assert.Contains("投标单位: 测试投标单位有限公司", report);
            Assert.Contains("TotalSign=2 | 公章=1 | 法人章=1 | Error=", report);
        }

        [Fact]
        public void BuildBid_FromProjectAndPdf_ThenInspect()
        {
            string project = BundleHost.BidProjectFile("测试投标单位有限公司");
            string pdf = MakePdf();
            var build = Run("--project \"" + project + "\" --bid-pdf \"" + pdf + "\" --out-dir bids --set TB_Prj_Manager=张三");
            Assert.True(build.ExitCode == 0, build.Output + build.Error);
            string bid = Directory.GetFiles(Path.Combine(_dir, "bids"))[0];
            Assert.Contains("测试投标单位有限公司(", Path.GetFileName(bid));

            var inspect = Run("--inspect-bid \"" + bid + "\" --inspect-out inspect");
            Assert.True(inspect.ExitCode == 0, inspect.Output + inspect.Error);
            string report = File.ReadAllText(Path.Combine(_dir, "inspect", "inspection-report.txt"));
            Assert.Contains("投标单位: 测试投标单位有限公司", report);
        }
            [Fact]
        public void BuildBid_RefusesAFileThatIsNoTenderFile()
        {
            string notTender = Path.Combine(_dir, "测试工程.招标文件");
            File.Copy(BundleHost.BidProjectFile("测试投标单位有限公司"), notTender);
            string pdf = Path.Combine(_dir, "bid.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            var result = Run("--zb-file \"" + notTender + "\" --bid-pdf \"" + pdf + "\" --bidder 测试投标单位有限公司 --out-dir bids");
            Assert.Equal(1, result.ExitCode);
            Assert.DoesNotContain("Output  :", result.Output);
            Assert.False(Directory.Exists(Path.Combine(_dir, "bids")) && Directory.GetFiles(Path.Combine(_dir, "bids")).Length > 0);
        }

        [Fact]
        public void SignOnly_SealsThroughTheCaAgent_AndRefusesAWrongPin()
        {
            string pdf = MakePdf();
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                var signed = Run("--sign-only --bid-pdf \"" + pdf + "\" --signed-pdf-out signed.pdf --sign-pin 123456 --sign-rule company:any --sign-rule legal:any");
                Assert.True(signed.ExitCode == 0, signed.Output + signed.Error);
                using (var reader = new iTextSharp.text.pdf.PdfReader(Path.Combine(_dir, "signed.pdf")))
                    Assert.Equal(2, reader.AcroFields.GetSignatureNames().Count);

                var wrong = Run("--sign-only --bid-pdf \"" + pdf + "\" --signed-pdf-out wrong.pdf --sign-pin 000000 --sign-rule company:any");
                Assert.Equal(1, wrong.ExitCode);
                Assert.Contains("VerifyPin", wrong.Error);
                Assert.False(File.Exists(Path.Combine(_dir, "wrong.pdf")));
            }
        }
    }
}
