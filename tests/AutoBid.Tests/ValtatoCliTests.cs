using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.zb;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The Valtato engine exe (005) as its users run it: V1 the response file and the host's `package` re-inspection, V2 --save-ca-pin.</summary>
    [Collection("Bundles")]
    public class ValtatoCliTests
    {
        internal const string Bidder = "测试投标单位有限公司";
        internal const string CreditCode = "91330100MA2TEST88X";
        internal static string Exe => Path.Combine(TestPaths.ProductDir, "Valtato", "AutoBidValtatoCli.exe");

        /// <summary>Engine runs and the agent they use are kept to one at a time across the test collections.</summary>
        internal static readonly object EngineLock = new object();

        internal static ExeResult Run(string arguments, IDictionary<string, string> environment, string stdin = null)
        {
            lock (EngineLock) return RunExclusive(arguments, environment, stdin);
        }

        private static ExeResult RunExclusive(string arguments, IDictionary<string, string> environment, string stdin)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(Exe)
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var item in environment) psi.EnvironmentVariables[item.Key] = item.Value;
            using (var p = Process.Start(psi))
            {
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(stdin ?? "");
                p.StandardInput.Close();
                if (!p.WaitForExit(120000)) { try { p.Kill(); } catch { } throw new TimeoutException(arguments); }
                p.WaitForExit();
                return new ExeResult { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }

        /// <summary>A Valtato tender file (.交易文件) released by the tender bundle with the fixed tender password the engine uses.</summary>
        internal static string Tender(string projectName, string projectCode)
        {
            string dir = TestPaths.NewTempDir("bj-zb-template");
            const string versionIni = "[softversion]\r\nareaname=滨江\r\nareano=330108\r\nversionno=1.0.0\r\n";
            File.WriteAllText(Path.Combine(dir, "Configuration.xml"),
                "<Configuration version=\"1\" addversion=\"0\" prjguid=\"{" + Guid.NewGuid() + "}\"><Summarys>" +
                "<SummaryTitle Token=\"zb\" Text=\"招标信息\"><SummaryItems>" +
                "<SummaryItem Token=\"ZB_Prj_ProjectName\" Text=\"项目名称\" Value=\"" + projectName + "\" />" +
                "<SummaryItem Token=\"ZB_Prj_ProjectCode\" Text=\"项目编号\" Value=\"" + projectCode + "\" />" +
                "<SummaryItem Token=\"ZB_Prj_SectionCode\" Text=\"标段编号\" Value=\"" + projectCode + "-1\" /></SummaryItems></SummaryTitle>" +
                "<SummaryTitle Token=\"tb\" Text=\"响应信息\"><SummaryItems>" +
                "<SummaryItem Token=\"TB_Prj_Tbr\" Text=\"响应人\" Required=\"1\" Value=\"\" />" +
                "<SummaryItem Token=\"TB_Prj_BidderPrice\" Text=\"响应报价\" Required=\"1\" Value=\"\" />" +
                "<SummaryItem Token=\"TB_Prj_BidderDate\" Text=\"工期\" Required=\"1\" Value=\"\" />" +
                "<SummaryItem Token=\"HardWareInfo\" Text=\"硬件信息\" Value=\"\" /></SummaryItems></SummaryTitle>" +
                "</Summarys></Configuration>");
            File.WriteAllText(Path.Combine(dir, "version.ini"), versionIni);
            File.WriteAllText(Path.Combine(dir, "InputInterface.xml"), "<DenominatedConfig><Interface Area=\"滨江\" TbDbToken=\"None\">" +
                "<InputConfig ZbCheckConfigPath=\"\" ZbReportPath=\"\" /></Interface></DenominatedConfig>");
            string eval = Directory.CreateDirectory(Path.Combine(dir, "Evaluation")).FullName;
            File.WriteAllText(Path.Combine(eval, "ReviewFlowRepository.xml"),
                "<ReviewFlowRepository><ReviewFlows><ReviewFlow flowid=\"1\" key=\"1\" text=\"综合评估法\" tokenref=\"zhpgf\" pattern=\"1\" defaultrwkey=\"none\" defaultflow=\"1\" /></ReviewFlows></ReviewFlowRepository>");
            File.WriteAllText(Path.Combine(eval, "ReviewMethodRepository.xml"), "<MethodRepository methodVersion=\"1\" />");
            File.WriteAllText(Path.Combine(eval, "ReviewRepository.xml"), "<ReviewRepository><Reviews /></ReviewRepository>");

            // Released without a password (ZbNeedJm=0), so no tender key is involved.
            var builder = BundleHost.Service<IZbDataContextBuilder>();
            string output = TestPaths.NewTempDir("bj-zb");
            var context = builder.CreateDataContext(dir, Path.Combine(output, projectName + ".招标项目"));
            context.BidFileType = BidFileType.ZbV3;
            File.WriteAllText(Path.Combine(context.BuildPath, "Config.ini"), "[Encrypt]\r\nZbNeedJm=0\r\n");
            File.WriteAllText(Path.Combine(context.BuildPath, "version.ini"), versionIni);
            File.Copy(Path.Combine(dir, "InputInterface.xml"), Path.Combine(context.BuildPath, "InputInterface.xml"), true);
            string released = Path.Combine(output, projectName + ".交易文件");
            Assert.True(builder.ReleaseBidFile(context, released));
            return released;
        }

        internal static string Pdf()
        {
            string file = Path.Combine(TestPaths.NewTempDir("bj-pdf"), "响应文件.pdf");
            var document = new iTextSharp.text.Document();
            using (var stream = new FileStream(file, FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("Response document"));
                document.Close();
            }
            return file;
        }

        internal static string Formal(string tender, string outDir, IDictionary<string, string> environment, string pinEnvironment, out ExeResult result)
        {
            string manifest = Path.Combine(outDir, "generate.json");
            string args = string.Join(",", new[] { "--zb-file", tender, "--bid-pdf", Pdf(), "--bidder", Bidder, "--credit-code", CreditCode, "--formal", "--no-auto-seal",
                "--response-price", "1234.56", "--duration", "365", "--out-dir", outDir }.Select(Quote));
            File.WriteAllText(manifest, "{\"data_directory\":" + Quote(environment["AUTOBID_VALTATO_DATA_DIR"]) + ",\"args\":[" + args + "]}");
            result = Run("package --runtime \"" + Path.GetDirectoryName(Exe) + "\" --manifest \"" + manifest + "\" --pin-env " + pinEnvironment, environment);
            var lines = result.Output.Trim().Split('\n');
            return lines[lines.Length - 1].Trim();
        }

        private static string GenerateArgs(string tender, string outDir)
        {
            return "--zb-file \"" + tender + "\" --bid-pdf \"" + Pdf() + "\" --bidder " + Bidder + " --credit-code " + CreditCode
                + " --formal --no-auto-seal --response-price 1234.56 --duration 365 --out-dir \"" + outDir + "\"";
        }

        private static string Quote(string value) => new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(value);

        internal static Dictionary<string, string> Environment(string pin = CaStandIn.TestKey.DefaultPin)
        {
            return new Dictionary<string, string> { { "AUTOBID_VALTATO_DATA_DIR", TestPaths.NewTempDir("bj-data") }, { "BJ_TEST_PIN", pin } };
        }

        [Fact]
        public void V1_formal_response_file_from_a_tender_and_the_package_reinspection()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                string outDir = TestPaths.NewTempDir("bj-out");
                var environment = Environment();
                string response = Formal(Tender("滨江测试工程", "BJ2026-001"), outDir, environment, "BJ_TEST_PIN", out var made);

                Assert.True(made.ExitCode == 0, made.Error);
                Assert.EndsWith(".响应文件", response);
                Assert.Equal("%PMS-4.0%", Encoding.ASCII.GetString(File.ReadAllBytes(response), 0, 9));

                string inspection = Path.Combine(outDir, "inspection");
                string manifest = Path.Combine(outDir, "inspect.json");
                string key = AutoBidShared.CertificateSerialIdentity.PublicKeySha256(CaStandIn.TestKey.Open().SignCertB64);
                File.WriteAllText(manifest, "{\"data_directory\":" + Quote(environment["AUTOBID_VALTATO_DATA_DIR"]) + ",\"args\":[" +
                    string.Join(",", new[] { "--inspect-response", response, "--inspect-out", inspection, "--cert-serial", CaStandIn.TestKey.Open().Serial,
                        "--cert-public-key-sha256", key, "--oauth-cert-public-key-sha256s", key }.Select(Quote)) + "]}");
                var inspected = Run("package --runtime \"" + Path.GetDirectoryName(Exe) + "\" --manifest \"" + manifest + "\" --pin-env BJ_TEST_PIN", environment);

                Assert.True(inspected.ExitCode == 0, inspected.Error);
                string report = File.ReadAllText(Path.Combine(inspection, "filled-fields.txt"));
                foreach (string expected in new[] { "滨江测试工程", "BJ2026-001", "1234.56", "365", Bidder })
                    Assert.Contains(expected, report);
            }
        }

        [Fact]
        public void V2_save_ca_pin_then_generation_seals_with_the_saved_pin()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                var environment = Environment();
                var saved = Run("--save-ca-pin", environment, CaStandIn.TestKey.DefaultPin + "\n");
                Assert.True(saved.ExitCode == 0, saved.Error);
                Assert.True(File.Exists(Path.Combine(environment["AUTOBID_VALTATO_DATA_DIR"], "secrets", "ca-pin.dpapi")));

                string outDir = TestPaths.NewTempDir("bj-out");
                var made = Run(GenerateArgs(Tender("滨江保存PIN工程", "BJ2026-002"), outDir), environment);
                Assert.True(made.ExitCode == 0, made.Error);
                Assert.Single(Directory.GetFiles(outDir, "*.响应文件"));
            }
        }

        [Fact]
        public void Formal_generation_refuses_without_a_pin_and_with_a_wrong_pin()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                string tender = Tender("滨江无PIN工程", "BJ2026-003");
                string outDir = TestPaths.NewTempDir("bj-out");
                Formal(tender, outDir, Environment(), "BJ_UNSET_PIN_VARIABLE", out var missing);
                Assert.Equal(1, missing.ExitCode);
                Assert.Contains("--save-ca-pin", missing.Error);

                Formal(tender, outDir, Environment("000000"), "BJ_TEST_PIN", out var wrong);
                Assert.Equal(1, wrong.ExitCode);
                Assert.Contains("TG_VerifyPin", wrong.Error);
                Assert.Empty(Directory.GetFiles(outDir, "*.响应文件"));
            }
        }
    }
}
