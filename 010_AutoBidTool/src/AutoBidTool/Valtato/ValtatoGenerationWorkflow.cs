using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AutoBidShared;

namespace AutoBidTool.Valtato
{
    /// <summary>
    /// gen_pdf_bid for Valtato: CA login and tender download, the response document from the DOCX template and the
    /// task's materials (PDF, with material PDFs merged at their anchors), the formal response file from the engine
    /// (005, signed with the certificate the login used), its re-inspection by the engine, and the
    /// &lt;bid&gt;.autobid.json sidecar that the submit preflight checks.
    /// </summary>
    internal sealed class ValtatoGenerationWorkflow
    {
        internal const string TemplateFolder = "ValtatoTemplates";
        internal const string TemplateName = "响应文件.docx";
        private readonly string _baseDir;
        private readonly Func<string, IValtatoPlatformClient> _platform;

        internal ValtatoGenerationWorkflow(string baseDir) : this(baseDir, ValtatoRuntime.CreatePlatformClient) { }

        internal ValtatoGenerationWorkflow(string baseDir, Func<string, IValtatoPlatformClient> platform)
        {
            _baseDir = baseDir;
            _platform = platform;
        }

        internal ValtatoGenerationResult Generate(IDictionary<string, object> payload)
        {
            var bidData = ValtatoValues.Dictionary(payload, "bid_data");
            var company = ValtatoValues.Dictionary(bidData, "company");
            var projectInfo = ValtatoValues.Dictionary(bidData, "project_info");
            var personnel = ValtatoValues.Dictionary(bidData, "personnel");
            var manager = ValtatoValues.Dictionary(personnel, "project_manager") ?? ValtatoValues.FirstArrayDictionary(personnel, "project_managers");
            string projectCode = ValtatoValues.Require(ValtatoValues.First(ValtatoValues.String(payload, "source_project_id"), ValtatoValues.String(payload, "projectCode"),
                ValtatoValues.String(payload, "project_code"), ValtatoValues.String(projectInfo, "source_project_id")), "source_project_id/projectCode");
            string companyName = ValtatoValues.Require(ValtatoValues.First(ValtatoValues.String(payload, "company_name"), ValtatoValues.String(company, "company_name")), "company_name");
            string creditCode = ValtatoValues.Require(ValtatoValues.First(ValtatoValues.String(payload, "unified_social_credit_code"), ValtatoValues.String(company, "unified_social_credit_code")), "unified_social_credit_code").ToUpperInvariant();
            string responsePrice = ValtatoValues.InvariantDecimal(ValtatoValues.Require(ValtatoValues.First(ValtatoValues.String(payload, "response_price"),
                ValtatoValues.String(projectInfo, "response_price"), ValtatoValues.String(projectInfo, "bid_price")), "response_price"), "response_price");
            string duration = ValtatoValues.Require(ValtatoValues.First(ValtatoValues.String(payload, "duration"), ValtatoValues.String(projectInfo, "construction_duration"),
                ValtatoValues.String(bidData, "construction_duration")), "construction_duration");
            string template = Path.Combine(_baseDir, TemplateFolder, TemplateName);
            string signingPin = ValtatoValues.Require(new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(_baseDir)).LoadPin("valtato_signing_ca"), "滨江 CA 签章 PIN");

            string generationId = Guid.NewGuid().ToString("N");
            string work = RuntimePaths.GetDataPath(_baseDir, "valtato", Safe(projectCode), generationId);
            Directory.CreateDirectory(work);
            ValtatoLogger.Info("Valtato generation started. project_code=" + projectCode + ", generation_id=" + generationId);

            IValtatoPlatformClient client = _platform(_baseDir);
            client.BindIdentity(companyName, creditCode);
            string tender = client.DownloadTenderFile(projectCode, Path.Combine(work, Safe(projectCode) + ".交易文件"));
            string tenderSha = ValtatoValues.Sha256File(tender); // as downloaded: the engine's open step rewrites the file's header
            var identity = client as IValtatoCertificateIdentitySource;
            if (identity == null || string.IsNullOrWhiteSpace(identity.LastLoginCertificateSerial))
                throw new ValtatoException("login", "BJ_CERTIFICATE_UNKNOWN", "The CA login did not report the certificate it used.");

            string pdf = RenderResponsePdf(template, work, company, manager, personnel, projectInfo, companyName, creditCode, responsePrice, duration,
                ValtatoValues.First(ValtatoValues.String(payload, "project_name"), ValtatoValues.String(projectInfo, "project_name")));
            string output = Path.Combine(work, "response");
            Directory.CreateDirectory(output);
            var certificate = new[] { "--cert-serial", identity.LastLoginCertificateSerial, "--cert-public-key-sha256", identity.LastLoginCertificatePublicKeySha256,
                "--oauth-cert-public-key-sha256s", identity.LastLoginCertificateInventoryPublicKeySha256s };
            string engineOutput = RunEngine(work, signingPin, new[] { "--zb-file", tender, "--bid-pdf", pdf, "--bidder", companyName, "--credit-code", creditCode,
                "--formal", "--response-price", responsePrice, "--duration", duration, "--out-dir", output }.Concat(certificate).ToArray());
            string bidFile = engineOutput.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim())
                .LastOrDefault(line => line.EndsWith(".响应文件", StringComparison.OrdinalIgnoreCase) && File.Exists(line));
            if (bidFile == null)
                throw new ValtatoException("package", "BJ_PACKAGE_FAILED", "The Valtato engine reported no response file.");

            string inspection = Path.Combine(work, "inspection");
            RunEngine(work, signingPin, new[] { "--inspect-response", bidFile, "--inspect-out", inspection }.Concat(certificate).ToArray());
            string report = File.ReadAllText(Path.Combine(inspection, "filled-fields.txt"), Encoding.UTF8);
            string projectName = ValtatoValues.First(ReportValue(report, "ZB_Prj_ProjectName"), ValtatoValues.String(payload, "project_name"), ValtatoValues.String(projectInfo, "project_name"));
            string sha = ValtatoValues.Sha256File(bidFile);
            WriteSidecar(bidFile, new Dictionary<string, object>
            {
                { "container_checked", true }, { "signature_checked", true },
                { "project_code", projectCode }, { "project_name", projectName },
                { "artifact_sha256", sha }, { "response_price", responsePrice }, { "duration", duration },
                { "certificate_serial", identity.LastLoginCertificateSerial },
                { "certificate_public_key_sha256", identity.LastLoginCertificatePublicKeySha256 },
                { "certificate_inventory_public_key_sha256s", identity.LastLoginCertificateInventoryPublicKeySha256s },
                { "generation_id", generationId }
            });
            ValtatoLogger.Info("Valtato generation completed. project_code=" + projectCode + ", artifact_sha256=" + sha);
            return new ValtatoGenerationResult
            {
                ProjectCode = projectCode, ProjectName = projectName, BidFile = bidFile, ArtifactSha256 = sha, GenerationId = generationId,
                TenderSha256 = tenderSha, PdfPath = pdf, ResponsePrice = responsePrice, Duration = duration
            };
        }

        private string RenderResponsePdf(string template, string work, IDictionary<string, object> company, IDictionary<string, object> manager,
            IDictionary<string, object> personnel, IDictionary<string, object> projectInfo, string companyName, string creditCode, string responsePrice, string duration, string projectName)
        {
            var scalars = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var source in new[] { projectInfo, company })
                foreach (var pair in source ?? new Dictionary<string, object>())
                    if (pair.Value is string || pair.Value is int || pair.Value is long || pair.Value is decimal || pair.Value is double)
                        scalars[pair.Key] = ValtatoJson.Text(pair.Value);
            Alias(scalars, projectName, "project_name", "项目名称", "工程名称");
            Alias(scalars, companyName, "company_name", "投标人名称", "响应人名称", "单位名称");
            Alias(scalars, creditCode, "unified_social_credit_code", "统一社会信用代码");
            Alias(scalars, responsePrice, "response_price", "响应报价", "投标报价");
            Alias(scalars, duration, "construction_duration", "工期");
            Alias(scalars, ValtatoValues.String(company, "legal_rep"), "legal_rep", "法定代表人");
            Alias(scalars, ValtatoValues.String(manager, "name"), "project_manager", "项目负责人姓名", "拟派项目负责人姓名");
            Alias(scalars, DateTime.Now.ToString("yyyy年M月d日", CultureInfo.InvariantCulture), "date", "日期");
            var materials = ValtatoMaterialBuilder.Build(company, manager, personnel, projectInfo);
            string docx = Path.Combine(work, "response.docx");
            var rendered = new ValtatoTemplateRenderer().Render(template, docx, scalars, materials, Path.Combine(work, "assets"));
            string converted = Path.Combine(work, "response-template.pdf");
            ValtatoPdfConverter.Convert(_baseDir, rendered.DocxPath, converted, rendered.ExpectedImageNames);
            if (rendered.PdfAnchors.Count == 0) return converted;
            string merged = Path.Combine(work, "response.pdf");
            ValtatoPdfMerger.MergeAnchoredPdfs(converted, rendered.PdfAnchors, merged);
            return merged;
        }

        private string RunEngine(string work, string pin, string[] args)
        {
            string manifest = Path.Combine(work, "engine-" + Guid.NewGuid().ToString("N") + ".json");
            string pinEnvironment = "AUTOBID_VALTATO_PIN_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            File.WriteAllText(manifest, ValtatoJson.Serialize(new Dictionary<string, object>
            {
                { "data_directory", RuntimePaths.GetDataDirectory(_baseDir) }, { "args", args }
            }), new UTF8Encoding(false));
            try
            {
                return ValtatoProcessRunner.Run(ValtatoHostPath.Resolve(_baseDir),
                    "package --runtime " + ValtatoProcessRunner.Quote(Path.Combine(_baseDir, "Valtato")) + " --manifest " + ValtatoProcessRunner.Quote(manifest) + " --pin-env " + pinEnvironment,
                    _baseDir, 600000, new Dictionary<string, string> { { pinEnvironment, pin } });
            }
            finally
            {
                try { File.Delete(manifest); } catch { }
            }
        }

        /// <summary>The sidecar beside the response file: what was re-opened and verified, for the submit preflight.</summary>
        internal static void WriteSidecar(string bidFile, IDictionary<string, object> values)
        {
            File.WriteAllText(bidFile + ".autobid.json", ValtatoJson.Serialize(values), new UTF8Encoding(false));
        }

        private static string ReportValue(string report, string token)
        {
            foreach (string line in report.Split('\n'))
            {
                var parts = line.TrimEnd('\r').Split('\t');
                if (parts.Length >= 4 && string.Equals(parts[1], token, StringComparison.Ordinal)) return parts[3].Trim();
            }
            return "";
        }

        private static void Alias(IDictionary<string, string> values, string value, params string[] names)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            foreach (string name in names) values[name] = value;
        }

        private static string Safe(string value)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) value = value.Replace(c, '_');
            return value;
        }
    }
}
