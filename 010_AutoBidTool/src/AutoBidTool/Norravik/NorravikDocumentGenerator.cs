/*
 * Turns a tender's list of required response documents into PDF files on disk and returns one
 * record per file produced. Generate builds one shared placeholder map from tender, manager,
 * company and personnel data. It then walks the definitions in order and dispatches on TypeCode:
 * codes 0 to 3 render a built-in Word template, 4 wraps the downloaded business licence image in a
 * one-page document, and 6 renders a downloaded template and splices material PDFs into it at
 * anchor pages. Every Word file goes through the shared converter, and types 4 and 6 also leave an
 * unsigned snapshot for later editable import; any other code stops the run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Words;
using Aspose.Words.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using AutoBidShared.Json;
using AutoBidShared.Net;

namespace AutoBidTool.Norravik
{
    internal sealed class NorravikDocumentGenerator
    {
        private readonly string _baseDir;
        private readonly NorravikPdfConverter _converter;
        private readonly NorravikTemplateRenderer _renderer;

        public NorravikDocumentGenerator(string baseDir)
        {
            _baseDir = baseDir;
            _converter = new NorravikPdfConverter(baseDir);
            _renderer = new NorravikTemplateRenderer();
        }

        public IList<NorravikGeneratedDocument> Generate(
            string outputDirectory,
            string templateUrl,
            NorravikTenderInfo tender,
            string companyName,
            IDictionary<string, object> company,
            NorravikManagerCandidate manager,
            IDictionary<string, object> personnel,
            IDictionary<string, object> projectInfo,
            out NorravikTemplateRenderResult otherResult)
        {
            // Output layout: documents/ holds the rendered .docx and .pdf files and materials/
            // receives downloaded assets. Both folders are created before the definitions are
            // checked, so an empty definition list still leaves them behind.
            Directory.CreateDirectory(outputDirectory);
            string documentsDirectory = Path.Combine(outputDirectory, "documents");
            string materialsDirectory = Path.Combine(outputDirectory, "materials");
            Directory.CreateDirectory(documentsDirectory);
            Directory.CreateDirectory(materialsDirectory);
            // A null tender gives the same missing-document error as an empty list rather than a
            // null reference, which lets the code below read tender fields without further checks.
            IList<NorravikTenderDocument> definitions = tender == null ? null : tender.Documents;
            if (definitions == null || definitions.Count == 0)
            {
                throw new NorravikBidException(
                    "template",
                    "YH_FUNC_DOCUMENT_MISSING",
                    "func.xml没有可生成的响应文件节点。");
            }
            // Import plans are prepared only for the names of type 4 and 6 items, the two kinds
            // that later look up their plan by item.Name in this map.
            IDictionary<string, NorravikEditableImportPlan> editableImports =
                NorravikPackageBuilder.PrepareEditableImportPlan(
                    definitions.Where(item => item.TypeCode == "4" || item.TypeCode == "6")
                        .Select(item => item.Name));

            // The placeholder map is built once and shared by every template in the loop;
            // AddPartyValues then writes the company and personnel keys into the same map.
            IDictionary<string, string> values = BuildValues(tender, manager);
            AddPartyValues(values, companyName, company, personnel);
            var result = new List<NorravikGeneratedDocument>();
            // Stays an empty render result unless a type 6 item is processed; with several type 6
            // items, only the last item's result is returned.
            otherResult = new NorravikTemplateRenderResult();
            // Legacy tenders read fixed templates from the old folder, where AddFixed rejects the
            // unified-quote template variants.
            string templateFolder = tender.UsesLegacyTemplates ? "tbwj_zc_old" : "tbwj_zc";

            foreach (NorravikTenderDocument item in definitions)
            {
                switch (item.TypeCode)
                {
                    // Codes 0 and 1 switch to their unified-quote template variants when
                    // IsUnifiedQuote is set; codes 2 and 3 use the same template in every case.
                    case "0":
                        AddFixed(
                            result,
                            documentsDirectory,
                            templateFolder,
                            tender.IsUnifiedQuote
                                ? "零星维修投标文件封面.docx"
                                : "投标文件封面.docx",
                            item.Name,
                            item.TypeCode,
                            "投标文件封面.pdf",
                            values);
                        break;
                    case "1":
                        AddFixed(
                            result,
                            documentsDirectory,
                            templateFolder,
                            tender.IsUnifiedQuote ? "零星维修投标函.docx" : "投标函.docx",
                            item.Name,
                            item.TypeCode,
                            "投标函.pdf",
                            values);
                        break;
                    case "2":
                        AddFixed(
                            result,
                            documentsDirectory,
                            templateFolder,
                            "投标人诚信承诺书.docx",
                            item.Name,
                            item.TypeCode,
                            "投标人诚信承诺书.pdf",
                            values);
                        break;
                    case "3":
                        AddFixed(
                            result,
                            documentsDirectory,
                            templateFolder,
                            "工程结算承诺书.docx",
                            item.Name,
                            item.TypeCode,
                            "工程结算承诺书.pdf",
                            values);
                        break;
                    case "4":
                        AddBusinessLicense(
                            result,
                            outputDirectory,
                            documentsDirectory,
                            materialsDirectory,
                            item,
                            company,
                            editableImports[item.Name]);
                        break;
                    case "6":
                        otherResult = AddOther(
                            result,
                            outputDirectory,
                            documentsDirectory,
                            materialsDirectory,
                            item,
                            templateUrl,
                            values,
                            company,
                            manager,
                            personnel,
                            projectInfo,
                            editableImports[item.Name]);
                        break;
                    // An unknown code aborts the whole run, so documents already written for
                    // earlier items stay on disk but are not returned.
                    default:
                        throw new NorravikBidException(
                            "template",
                            "YH_FUNC_DOCUMENT_UNSUPPORTED",
                            "func.xml包含原客户端证据尚不足以自动生成的文件类型：" + item.Name + "(lx=" + item.TypeCode + ")。");
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the type 6 document in stages: collect the material set from company, manager and
        /// personnel payloads, download the template DOCX, render it with placeholders and
        /// materials (assets go to the materials folder), convert it to a base PDF, then replace
        /// each anchor page with the material PDF the anchor names. Intermediate files stay beside
        /// the final PDF as .docx, .base.pdf and .compat.docx.
        /// </summary>
        private NorravikTemplateRenderResult AddOther(
            ICollection<NorravikGeneratedDocument> result,
            string outputDirectory,
            string documents,
            string assets,
            NorravikTenderDocument item,
            string templateUrl,
            IDictionary<string, string> values,
            IDictionary<string, object> company,
            NorravikManagerCandidate manager,
            IDictionary<string, object> personnel,
            IDictionary<string, object> projectInfo,
            NorravikEditableImportPlan import)
        {
            IDictionary<string, object> managerPayload = manager == null ? null : manager.Payload;
            NorravikMaterialSet materials = NorravikMaterialBuilder.Build(company, managerPayload, personnel, projectInfo);
            string template = DownloadTemplate(templateUrl, outputDirectory);
            string safeName = NorravikValues.SanitizeFileName(item.Name);
            string otherDocx = Path.Combine(documents, safeName + ".docx");
            NorravikTemplateRenderResult renderResult = _renderer.Render(
                template,
                otherDocx,
                values,
                materials,
                assets);
            string convertedTemplatePdf = Path.Combine(documents, safeName + ".base.pdf");
            string compatibleOtherDocx = Path.Combine(documents, safeName + ".compat.docx");
            // The converter receives the image names the render expects and a callback that writes
            // a normalized-image copy of the rendered document to the .compat.docx path and
            // returns that path; the converter decides when the callback runs.
            _converter.ConvertWithExpectedImages(
                otherDocx,
                convertedTemplatePdf,
                renderResult.ExpectedImageNames,
                () =>
                {
                    NorravikTemplateRenderer.CreateNormalizedImageFallback(otherDocx, compatibleOtherDocx);
                    return compatibleOtherDocx;
                });
            string pdf = Path.Combine(documents, safeName + ".pdf");
            // The base PDF is not returned: only the anchor-merged PDF at safeName.pdf becomes
            // PdfPath and the source of the import snapshot.
            MergeAnchoredPdfs(convertedTemplatePdf, renderResult.PdfAnchors, pdf);
            string importSource = CaptureImportSource(outputDirectory, item.Name, pdf);
            result.Add(new NorravikGeneratedDocument
            {
                DisplayName = item.Name,
                TypeCode = item.TypeCode,
                PdfPath = pdf,
                OriginalFileName = item.Name + ".pdf",
                Imported = true,
                ImportSourcePath = importSource,
                ImportFileName = import.FileName,
                ImportCapturedUnixSeconds = import.UnixSeconds
            });
            return renderResult;
        }

        /// <summary>
        /// Requires a business_license entry with a document URL, downloads it into the materials
        /// folder and requires the download to be an image, so a PDF licence is rejected rather
        /// than embedded. The image is placed in a new Word document, saved as .docx and converted,
        /// so the licence goes through the same conversion path as the templates.
        /// </summary>
        private void AddBusinessLicense(
            ICollection<NorravikGeneratedDocument> result,
            string outputDirectory,
            string documents,
            string assets,
            NorravikTenderDocument item,
            IDictionary<string, object> company,
            NorravikEditableImportPlan import)
        {
            IDictionary<string, object> license = NorravikValues.Dictionary(company, "business_license");
            string url = NorravikMaterialBuilder.DocumentUrl(license);
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new NorravikBidException(
                    "validate",
                    "YH_BUSINESS_LICENSE_MISSING",
                    "func.xml要求营业执照，但MQTT未提供营业执照URL。");
            }
            var downloader = new NorravikAssetDownloader();
            NorravikDownloadedAsset asset = downloader.Fetch(new NorravikMaterial
            {
                Key = "business_license",
                DisplayName = item.Name,
                Url = url,
                Order = -1
            }, assets);
            EnsureBusinessLicenseImage(asset);

            string safeName = NorravikValues.SanitizeFileName(item.Name);
            string pdf = Path.Combine(documents, safeName + ".pdf");
            string wordImage = Path.Combine(documents, safeName + ".docx");
            var word = new Aspose.Words.Document();
            var builder = new DocumentBuilder(word);
            NorravikTemplateRenderer.InsertImageWithinPage(builder, asset.Path);
            word.Save(wordImage, Aspose.Words.SaveFormat.Docx);
            _converter.Convert(wordImage, pdf);
            string importSource = CaptureImportSource(outputDirectory, item.Name, pdf);
            result.Add(new NorravikGeneratedDocument
            {
                DisplayName = item.Name,
                TypeCode = item.TypeCode,
                PdfPath = pdf,
                OriginalFileName = item.Name + ".pdf",
                Imported = true,
                ImportSourcePath = importSource,
                ImportFileName = import.FileName,
                ImportCapturedUnixSeconds = import.UnixSeconds
            });
        }

        /// <summary>
        /// Copies the final PDF to editable-import/&lt;sanitized name&gt;.unsigned.pdf, overwriting
        /// any earlier copy, so the import step keeps its own file. Two items whose names sanitize
        /// to the same string share one snapshot path.
        /// </summary>
        private static string CaptureImportSource(string outputDirectory, string displayName, string pdfPath)
        {
            string directory = Path.Combine(outputDirectory, "editable-import");
            Directory.CreateDirectory(directory);
            string snapshot = Path.Combine(directory, NorravikValues.SanitizeFileName(displayName) + ".unsigned.pdf");
            File.Copy(pdfPath, snapshot, true);
            return snapshot;
        }

        /// <summary>
        /// A null asset, or any asset kind other than Image, fails with a validation error.
        /// </summary>
        internal static void EnsureBusinessLicenseImage(NorravikDownloadedAsset asset)
        {
            if (asset == null || asset.Kind != NorravikAssetKind.Image)
            {
                throw new NorravikBidException(
                    "validate",
                    "YH_BUSINESS_LICENSE_IMAGE_REQUIRED",
                    "营业执照必须是经过校验的图片链接，不能直接使用PDF。");
            }
        }

        /// <summary>
        /// outputDirectory here is the documents folder passed in by Generate. Fixed templates get
        /// an empty material set, so only placeholder values are filled, and render assets go to
        /// outputDirectory/assets. The record leaves the import fields unset, so these documents
        /// keep Imported false.
        /// </summary>
        private void AddFixed(
            ICollection<NorravikGeneratedDocument> files,
            string outputDirectory,
            string templateFolder,
            string templateName,
            string displayName,
            string typeCode,
            string originalFileName,
            IDictionary<string, string> values)
        {
            if (templateFolder == "tbwj_zc_old"
                && templateName.StartsWith("零星维修", StringComparison.Ordinal))
            {
                throw new NorravikBidException(
                    "template",
                    "YH_LEGACY_ZERO_MAINTENANCE_TEMPLATE_MISSING",
                    "旧版余杭发包包要求零星维修模板，但原客户端tbwj_zc_old中不存在该模板。");
            }
            // Lookup tries baseDir/NorravikTemplates/<folder>/<name> first and falls back to
            // baseDir/AutoBidTool/Norravik/Templates/<folder>/<name>; only when neither file
            // exists does generation fail.
            string templateRelativePath = Path.Combine(templateFolder, templateName);
            string template = Path.Combine(_baseDir, "NorravikTemplates", templateRelativePath);
            if (!File.Exists(template))
            {
                template = Path.Combine(_baseDir, "AutoBidTool", "Norravik", "Templates", templateRelativePath);
            }
            if (!File.Exists(template))
            {
                throw new NorravikBidException(
                    "template",
                    "YH_BUILTIN_TEMPLATE_MISSING",
                    "余杭内置模板不存在：" + templateRelativePath + "。");
            }
            string safeName = NorravikValues.SanitizeFileName(displayName);
            string docx = Path.Combine(outputDirectory, safeName + ".docx");
            string pdf = Path.Combine(outputDirectory, safeName + ".pdf");
            _renderer.Render(template, docx, values, new NorravikMaterialSet(), Path.Combine(outputDirectory, "assets"));
            _converter.Convert(docx, pdf);
            files.Add(new NorravikGeneratedDocument
            {
                DisplayName = displayName,
                TypeCode = typeCode,
                PdfPath = pdf,
                OriginalFileName = originalFileName
            });
        }

        /// <summary>
        /// Builds the tender-side placeholders keyed by template field names. Missing tender
        /// strings become empty, manager fields are empty when no manager is given, and the date
        /// parts use today's local date without zero padding (month 3, not 03). The uppercase
        /// amount is empty for unified-quote tenders; otherwise a quote of 1200.50 gives 壹仟贰佰点伍.
        /// Both gq and gzr carry the same DurationWithoutUnit value.
        /// </summary>
        internal static IDictionary<string, string> BuildValues(NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            DateTime now = DateTime.Now;
            string duration = NorravikTenderInfoExtractor.DurationWithoutUnit(tender.Duration);
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                {"zbrmc", tender.IssuerName ?? ""},
                {"zbbh", tender.SectionCode ?? ""},
                {"gcmc", tender.ProjectName ?? ""},
                {"xx", tender.Quote ?? ""},
                {"dx", tender.IsUnifiedQuote ? "" : UpperChineseAmount(tender.Quote)},
                {"gq", duration},
                {"gzr", duration},
                {"xmfzr", manager == null ? "" : manager.Name},
                {"id", manager == null ? "" : manager.IdNumber},
                {"year", now.Year.ToString(CultureInfo.InvariantCulture)},
                {"month", now.Month.ToString(CultureInfo.InvariantCulture)},
                {"day", now.Day.ToString(CultureInfo.InvariantCulture)}
            };
        }

        /// <summary>
        /// Adds company and personnel placeholders, writing each value under two or three keys. The
        /// credit code prefers unified_social_credit_code and falls back to org_code, and ID
        /// numbers prefer id_card_no over id_number. A missing company, personnel or role entry
        /// yields empty strings rather than an error, because the NorravikValues readers return
        /// empty values on null.
        /// </summary>
        private static void AddPartyValues(
            IDictionary<string, string> values,
            string companyName,
            IDictionary<string, object> company,
            IDictionary<string, object> personnel)
        {
            string creditCode = NorravikValues.First(
                NorravikValues.String(company, "unified_social_credit_code"),
                NorravikValues.String(company, "org_code"));
            IDictionary<string, object> worker = NorravikValues.Dictionary(personnel, "construction_worker");
            IDictionary<string, object> safetyOfficer = NorravikValues.Dictionary(personnel, "safety_officer");
            values["tbrmc"] = companyName ?? string.Empty;
            values["tbdwmc"] = companyName ?? string.Empty;
            values["company_name"] = companyName ?? string.Empty;
            values["zzjgdm"] = creditCode;
            values["unified_social_credit_code"] = creditCode;
            values["sgy"] = NorravikValues.String(worker, "name");
            values["sgysfzh"] = NorravikValues.First(
                NorravikValues.String(worker, "id_card_no"),
                NorravikValues.String(worker, "id_number"));
            values["construction_worker_name"] = values["sgy"];
            values["construction_worker_id"] = values["sgysfzh"];
            values["aqy"] = NorravikValues.String(safetyOfficer, "name");
            values["aqysfzh"] = NorravikValues.First(
                NorravikValues.String(safetyOfficer, "id_card_no"),
                NorravikValues.String(safetyOfficer, "id_number"));
            values["safety_officer_name"] = values["aqy"];
            values["safety_officer_id"] = values["aqysfzh"];
        }

        /// <summary>
        /// Accepts only absolute http or https URLs. That check sits outside the try, so a bad URL
        /// surfaces as the URL-invalid error, while any download, zip validation or missing
        /// word/document.xml failure is wrapped as the download-failed error with the original
        /// exception as inner. The file is always saved under the same name, so a second download
        /// replaces the first.
        /// </summary>
        private static string DownloadTemplate(string url, string outputDirectory)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                throw new NorravikBidException("template", "YH_BID_FORMAT_URL_INVALID", "bid_format_path 必须是HTTP/HTTPS DOCX URL。");
            }
            string target = Path.Combine(outputDirectory, "其它文件模板.docx");
            try
            {
                // The OR adds TLS 1.2 to the process-wide protocol set without removing protocols
                // that are already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = new WebClient())
                {
                    AutoBidShared.Net.ChromeHttpProfile.Apply(client);
                    client.DownloadFile(uri, target);
                }
                // Opening the download as a zip and requiring word/document.xml confirms it is a
                // DOCX package before the renderer reads it.
                using (ZipArchive archive = ZipFile.OpenRead(target))
                {
                    NorravikSafeZip.Validate(archive, "其它文件DOCX");
                    if (archive.GetEntry("word/document.xml") == null)
                    {
                        throw new InvalidDataException("缺少word/document.xml");
                    }
                }
                return target;
            }
            catch (Exception exception)
            {
                throw new NorravikBidException(
                    "template",
                    "YH_BID_FORMAT_DOWNLOAD_FAILED",
                    "其它文件DOCX模板下载或校验失败：" + exception.Message,
                    exception);
            }
        }

        /// <summary>
        /// Concatenates every page of the listed PDFs in the given order and skips paths that do
        /// not exist without an error; it fails only when none exist. Each reader is disposed once
        /// its pages are copied.
        /// </summary>
        internal static void MergePdfs(IEnumerable<string> paths, string output)
        {
            IList<string> existing = paths.Where(File.Exists).ToList();
            if (existing.Count == 0)
            {
                throw new NorravikBidException("template", "YH_OTHER_PDF_EMPTY", "其它文件没有可合并PDF。");
            }
            using (FileStream stream = File.Create(output))
            using (var document = new iTextSharp.text.Document())
            using (var copy = new PdfCopy(document, stream))
            {
                document.Open();
                foreach (string item in existing)
                {
                    using (var reader = new PdfReader(item))
                    {
                        for (int page = 1; page <= reader.NumberOfPages; page++)
                        {
                            copy.AddPage(copy.GetImportedPage(reader, page));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the converted template PDF page by page, swapping each anchor page for all
        /// pages of the material PDF that the anchor names. The anchors are first sorted by
        /// Sequence and checked: each needs a marker, an existing and valid asset file, and a
        /// marker not used by another anchor. A page with no known marker is copied unchanged; a
        /// page with exactly one is dropped and replaced by the material pages. Afterwards every
        /// anchor must have been used exactly once, and the output is validated.
        /// </summary>
        internal static void MergeAnchoredPdfs(
            string convertedTemplatePdf,
            IList<NorravikPdfAnchor> anchors,
            string output)
        {
            NorravikPdfConverter.ValidateConverted(convertedTemplatePdf);
            // A null anchor list counts as empty, in which case the template pages are copied
            // straight through.
            IList<NorravikPdfAnchor> ordered = (anchors ?? new List<NorravikPdfAnchor>())
                .OrderBy(item => item.Sequence)
                .ToList();
            var byMarker = new Dictionary<string, NorravikPdfAnchor>(StringComparer.Ordinal);
            foreach (NorravikPdfAnchor item in ordered)
            {
                if (item == null
                    || string.IsNullOrWhiteSpace(item.Marker)
                    || item.Asset == null
                    || string.IsNullOrWhiteSpace(item.Asset.Path)
                    || !File.Exists(item.Asset.Path)
                    || byMarker.ContainsKey(item.Marker))
                {
                    throw new NorravikBidException(
                        "template",
                        "YH_OTHER_PDF_ANCHOR_INVALID",
                        "Other-file PDF anchor metadata is invalid.");
                }
                NorravikPdfConverter.Validate(item.Asset.Path);
                byMarker.Add(item.Marker, item);
            }

            var merged = new List<string>();
            using (var reader = new PdfReader(convertedTemplatePdf))
            using (FileStream stream = File.Create(output))
            using (var document = new iTextSharp.text.Document())
            using (var copy = new PdfCopy(document, stream))
            {
                document.Open();
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    // Markers are matched as plain ordinal substrings of the text extracted from
                    // each page.
                    string pageText = PdfTextExtractor.GetTextFromPage(reader, page) ?? string.Empty;
                    string[] found = byMarker.Keys
                        .Where(marker => pageText.IndexOf(marker, StringComparison.Ordinal) >= 0)
                        .ToArray();
                    if (found.Length == 0)
                    {
                        // Text with the shared anchor prefix but no registered marker means the
                        // PDF holds an anchor this render did not produce, so the run stops
                        // instead of printing the raw marker.
                        if (pageText.IndexOf("AUTOBIDYHPDFANCHOR", StringComparison.Ordinal) >= 0)
                        {
                            throw new NorravikBidException(
                                "template",
                                "YH_OTHER_PDF_ANCHOR_UNKNOWN",
                                "Converted template PDF contains an unknown material anchor.");
                        }
                        copy.AddPage(copy.GetImportedPage(reader, page));
                        continue;
                    }
                    // Two markers on one page, or an already merged marker appearing again, would
                    // make the splice point ambiguous.
                    if (found.Length != 1 || merged.Contains(found[0]))
                    {
                        throw new NorravikBidException(
                            "template",
                            "YH_OTHER_PDF_ANCHOR_AMBIGUOUS",
                            "Converted template PDF contains duplicate or co-located material anchors.");
                    }
                    // Removing the marker must leave only whitespace; otherwise replacing the page
                    // would drop ordinary template text.
                    if (!string.IsNullOrWhiteSpace(pageText.Replace(found[0], string.Empty)))
                    {
                        throw new NorravikBidException(
                            "template",
                            "YH_OTHER_PDF_ANCHOR_NOT_ISOLATED",
                            "Converted template PDF placed ordinary text on a PDF material anchor page.");
                    }
                    // Markers must appear in Sequence order: with anchor A at Sequence 1 and B at
                    // Sequence 2, meeting B first compares it with ordered[0], which is A, and
                    // fails.
                    string expectedMarker = ordered[merged.Count].Marker;
                    if (!string.Equals(found[0], expectedMarker, StringComparison.Ordinal))
                    {
                        throw new NorravikBidException(
                            "template",
                            "YH_OTHER_PDF_ANCHOR_ORDER_CHANGED",
                            "Converted template PDF changed MQTT material order.");
                    }
                    using (var materialReader = new PdfReader(byMarker[found[0]].Asset.Path))
                    {
                        for (int materialPage = 1; materialPage <= materialReader.NumberOfPages; materialPage++)
                        {
                            copy.AddPage(copy.GetImportedPage(materialReader, materialPage));
                        }
                    }
                    merged.Add(found[0]);
                }
            }
            // Catches anchors whose page never appeared in the converted PDF, such as when the
            // conversion lost the marker text.
            if (merged.Count != ordered.Count)
            {
                throw new NorravikBidException(
                    "template",
                    "YH_OTHER_PDF_ANCHOR_MISSING",
                    "Tianyin conversion omitted one or more PDF material anchors.");
            }
            NorravikPdfConverter.Validate(output);
        }

        /// <summary>
        /// Writes a decimal amount in uppercase Chinese numerals. Text that does not parse once
        /// commas are removed is returned unchanged, with null becoming empty. The integer part is
        /// split into four-digit groups starting from the lowest, each group is spelled as digit
        /// plus unit, and the groups are joined with 万, 亿 and 兆. The fractional part, with trailing
        /// zeros removed, is read digit by digit after 点.
        /// </summary>
        private static string UpperChineseAmount(string value)
        {
            decimal amount;
            if (!decimal.TryParse((value ?? "").Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
            {
                return value ?? "";
            }
            var digits = new[] {"零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖"};
            var units = new[] {"", "拾", "佰", "仟"};
            decimal absolute = Math.Abs(amount);
            long number = (long)Math.Truncate(absolute);
            string fraction = absolute.ToString(CultureInfo.InvariantCulture);
            // The fraction digits come from the invariant string form: 1200.50 gives "50", which
            // is trimmed to "5", so decimals becomes 点伍.
            fraction = fraction.Contains(".") ? fraction.Substring(fraction.IndexOf('.') + 1).TrimEnd('0') : "";
            string decimals = fraction.Length == 0 ? "" : "点" + string.Concat(fraction.Select(c => digits[c - '0']));
            if (number == 0)
            {
                return "零" + decimals;
            }
            var groups = new List<string>();
            while (number > 0)
            {
                int group = (int)(number % 10000);
                number /= 10000;
                // A nonzero group below 1000 with a higher group above it needs a leading 零: 10005
                // splits into the groups 5 and 1, giving 壹万零伍.
                bool leadingZero = number > 0 && group > 0 && group < 1000;
                string text = "";
                bool pendingZero = false;
                for (int index = 0; index < 4; index++)
                {
                    int digit = group % 10;
                    group /= 10;
                    if (digit == 0)
                    {
                        // Digits are read from the lowest up. Trailing zeros, met before any digit
                        // is written, are dropped; a zero met after a written digit sets
                        // pendingZero, which inserts one 零 when the next nonzero digit arrives, so
                        // 1050 becomes 壹仟零伍拾.
                        if (text.Length > 0)
                        {
                            pendingZero = true;
                        }
                        continue;
                    }
                    text = digits[digit] + units[index] + (pendingZero ? "零" : "") + text;
                    pendingZero = false;
                }
                groups.Add((leadingZero ? "零" : "") + text);
            }
            var scales = new[] {"", "万", "亿", "兆"};
            string result = "";
            for (int index = groups.Count - 1; index >= 0; index--)
            {
                // Empty groups get no scale word: 100000005 gives the groups 零伍, empty and 壹,
                // producing 壹亿零伍 with no 万.
                if (groups[index].Length > 0)
                {
                    result += groups[index] + scales[index];
                }
            }
            return result + decimals;
        }
    }
}
