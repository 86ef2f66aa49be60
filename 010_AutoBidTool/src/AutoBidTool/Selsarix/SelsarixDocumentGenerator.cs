/*
 * Turns a tender's list of required documents into PDFs for a bid. Generate walks tender.Documents
 * and sends each item down one path. A built-in DOCX template can be filled from the flat values
 * map. A business-license image can be wrapped in an A4 page. Otherwise a downloaded bid-format
 * template is filled with values and company or personnel material images, with downloaded PDF
 * materials appended after it. Each path writes a DOCX into workspace.Documents, converts it with
 * the shared SelsarixPdfConverter and adds a SelsarixGeneratedDocument to the result. The license
 * and other-document paths also keep a ".import.pdf" copy. Render is the shared placeholder
 * engine, and the Cleanup helpers tidy up what removed placeholders leave behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Section = Aspose.Words.Section;
using SaveFormat = Aspose.Words.SaveFormat;
using PaperSize = Aspose.Words.PaperSize;
using iTextSharp.text.pdf;

namespace AutoBidTool.Selsarix
{
    internal sealed partial class SelsarixDocumentGenerator
    {
        /// <summary>
        /// Matches "{{ key }}" with no braces inside. The lazy group plus the surrounding \s*
        /// leaves the key without outer spaces, so "{{  name }}" yields "name".
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"\{\{\s*([^{}]+?)\s*\}\}", RegexOptions.Compiled);
        /// <summary>
        /// Root folder that TemplatePath searches for the built-in templates.
        /// </summary>
        private readonly string _baseDir;
        private readonly SelsarixPdfConverter _converter = new SelsarixPdfConverter();
        private readonly SelsarixAssetDownloader _downloader = new SelsarixAssetDownloader();

        internal SelsarixDocumentGenerator(string baseDir)
        {
            _baseDir = baseDir;
        }

        /// <summary>
        /// Items are handled in tender order, and the order of the checks matters: a built-in
        /// template wins over the license and other-document tests. An item with no type code, or
        /// one matching none of the paths, throws, so no partial list is returned.
        /// </summary>
        internal IList<SelsarixGeneratedDocument> Generate(SelsarixWorkspace workspace, SelsarixTenderModel tender, IDictionary<string, string> values, IDictionary<string, object> payload)
        {
            var result = new List<SelsarixGeneratedDocument>();
            var bidData = SelsarixValues.Dictionary(payload, "bid_data");
            var company = SelsarixValues.Dictionary(bidData, "company");
            foreach (var item in tender.Documents)
            {
                if (string.IsNullOrWhiteSpace(item.TypeCode))
                    throw new SelsarixException("template", "LP_FUNC_TYPE_CODE_MISSING", "临平 func.xml 文档缺少类型代码：" + item.Name + "。");
                // An empty name means there is no built-in template for this project type and type
                // code.
                var templateName = BuiltInTemplate(tender.ProjectType, item);
                if (templateName.Length > 0)
                {
                    var docx = Path.Combine(workspace.Documents, SelsarixValues.SafeFileName(item.Name) + ".docx");
                    var pdf = Path.ChangeExtension(docx, ".pdf");
                    // Built-in templates get no materials, so any placeholder missing from values
                    // is replaced with empty text rather than failing.
                    Render(TemplatePath(templateName), docx, values, null);
                    _converter.Convert(docx, pdf);
                    result.Add(new SelsarixGeneratedDocument
                    {
                        DisplayName = item.Name,
                        TypeCode = item.TypeCode,
                        PdfPath = pdf,
                        OriginalFileName = PhysicalName(item) + ".pdf"
                    });
                    continue;
                }
                if (IsBusinessLicense(item))
                {
                    AddBusinessLicense(result, workspace, item, company);
                    continue;
                }
                if (IsOtherDocument(item))
                {
                    AddOtherDocument(result, workspace, item, values, payload);
                    continue;
                }
                throw new SelsarixException("template", "LP_FUNC_DOCUMENT_UNSUPPORTED", "临平 func.xml 包含原客户端证据尚不足以自动生成的文档：" + item.Name + "(lx=" + item.TypeCode + ")。");
            }
            return result;
        }

        /// <summary>
        /// Requires company.business_license.oss_path. It downloads the image, places it on a blank
        /// A4 document scaled to the printable area, converts that to PDF and copies it to a
        /// ".import.pdf" twin that ImportSourcePath points at.
        /// </summary>
        private void AddBusinessLicense(ICollection<SelsarixGeneratedDocument> result, SelsarixWorkspace workspace, SelsarixTenderDocument item, IDictionary<string, object> company)
        {
            var license = SelsarixValues.Dictionary(company, "business_license");
            var url = SelsarixValues.String(license, "oss_path");
            if (url.Length == 0)
                throw new SelsarixException("validate", "LP_BUSINESS_LICENSE_MISSING", "临平 func.xml 要求营业执照，但任务缺少 bid_data.company.business_license.oss_path。");
            // The order argument here is -1, while material downloads pass their running counter
            // starting at 0.
            var asset = _downloader.Download(url, item.Name, -1, workspace.Assets, true, false);
            var safeName = SelsarixValues.SafeFileName(item.Name);
            var docx = Path.Combine(workspace.Documents, safeName + ".docx");
            var pdf = Path.ChangeExtension(docx, ".pdf");
            var document = new Document();
            foreach (Section section in document.Sections)
                section.PageSetup.PaperSize = PaperSize.A4;
            InsertImage(new DocumentBuilder(document), asset.Path);
            document.Save(docx, SaveFormat.Docx);
            _converter.Convert(docx, pdf);
            var importPdf = Path.Combine(workspace.Documents, safeName + ".import.pdf");
            File.Copy(pdf, importPdf, true);
            // cert_name is preferred over the fixed fallback. The next line strips any extension,
            // so a cert_name of "license.jpg" gives the file name "license.pdf".
            var name = SelsarixValues.First(new[] { SelsarixValues.String(license, "cert_name"), "营业执照" });
            name = Path.GetFileNameWithoutExtension(name);
            result.Add(new SelsarixGeneratedDocument
            {
                DisplayName = item.Name,
                TypeCode = item.TypeCode,
                PdfPath = pdf,
                OriginalFileName = name + ".pdf",
                Imported = true,
                ImportSourcePath = importPdf,
                ImportOriginalName = name
            });
        }

        /// <summary>
        /// Takes the bid-format URL from project_info.bid_format_path, then from
        /// project_info.template.bid_format_path, and throws if both are empty. The template is
        /// rendered with values and image materials to DOCX, then converted to ".base.pdf". That
        /// base PDF and then the PDF materials returned by Render are merged into the final PDF.
        /// </summary>
        private void AddOtherDocument(ICollection<SelsarixGeneratedDocument> result, SelsarixWorkspace workspace, SelsarixTenderDocument item, IDictionary<string, string> values, IDictionary<string, object> payload)
        {
            var bidData = SelsarixValues.Dictionary(payload, "bid_data");
            var projectInfo = SelsarixValues.Dictionary(bidData, "project_info");
            var template = SelsarixValues.Dictionary(projectInfo, "template");
            var bidFormatUrl = SelsarixValues.First(new[] { SelsarixValues.String(projectInfo, "bid_format_path"), SelsarixValues.String(template, "bid_format_path") });
            if (bidFormatUrl.Length == 0)
                throw new SelsarixException("template", "LP_BID_FORMAT_MISSING", "临平 func.xml 要求其它文件，但任务缺少 template.bid_format_path。");
            var bidFormat = _downloader.Download(bidFormatUrl, "其它文件模板", -2, workspace.Assets, false, true);
            var materials = MaterialAssets(payload, workspace.Assets);
            var safeName = SelsarixValues.SafeFileName(item.Name);
            var docx = Path.Combine(workspace.Documents, safeName + ".docx");
            var basePdf = Path.Combine(workspace.Documents, safeName + ".base.pdf");
            var pdf = Path.Combine(workspace.Documents, safeName + ".pdf");
            var images = Render(bidFormat.Path, docx, values, materials);
            _converter.Convert(docx, basePdf);
            // The base PDF comes first, and the PDF materials follow in the Order that Render
            // sorted them by.
            MergePdfs(new[] { basePdf }.Concat(images.Select(asset => asset.Path)), pdf);
            var importPdf = Path.Combine(workspace.Documents, safeName + ".import.pdf");
            File.Copy(pdf, importPdf, true);
            // Name preference is template.bid_format_template, then the downloaded template's file
            // name, then a fixed fallback. The extension is stripped on the next line.
            var name = SelsarixValues.First(new[] { SelsarixValues.String(template, "bid_format_template"), Path.GetFileNameWithoutExtension(bidFormat.Path), "其他文件" });
            name = Path.GetFileNameWithoutExtension(name);
            result.Add(new SelsarixGeneratedDocument
            {
                DisplayName = item.Name,
                TypeCode = item.TypeCode,
                PdfPath = pdf,
                OriginalFileName = name + ".pdf",
                Imported = true,
                ImportSourcePath = importPdf,
                ImportOriginalName = name
            });
        }

        /// <summary>
        /// Downloads materials in a fixed sequence: each construction qualification (certificate,
        /// then dynamic verification), then the company licences, the project manager, construction
        /// worker and safety officer documents, and finally project_info.other_required_documents.
        /// order is passed by ref through every helper, so each download receives the next integer,
        /// and Render later sorts by it. Entries without a URL are skipped and use no number. Each
        /// asset's Placeholder is set to a fixed label that a template key must equal exactly to
        /// receive it.
        /// </summary>
        private IList<SelsarixAsset> MaterialAssets(IDictionary<string, object> payload, string directory)
        {
            var assets = new List<SelsarixAsset>();
            var order = 0;
            var bidData = SelsarixValues.Dictionary(payload, "bid_data");
            var company = SelsarixValues.Dictionary(bidData, "company");
            var personnel = SelsarixValues.Dictionary(bidData, "personnel");
            foreach (var qualification in SelsarixValues.Array(company, "construction_qualifications").Select(SelsarixValues.AsDictionary).Where(item => item != null))
            {
                AddUrl(assets, SelsarixValues.String(qualification, "qualification_oss_path"), SelsarixValues.First(new[] { SelsarixValues.String(qualification, "cert_name"), "企业资质证书" }), "企业资质证书", ref order, directory);
                AddUrl(assets, SelsarixValues.String(qualification, "dynamic_verification_oss_path"), "企业资质动态核查证明", "企业资质动态核查证明", ref order, directory);
            }
            AddDocument(assets, SelsarixValues.Dictionary(company, "safety_production_license"), "企业安全生产许可证", "企业安全生产许可证", ref order, directory);
            AddDocument(assets, SelsarixValues.Dictionary(company, "zhejiang_filing"), "企业进浙备案证明", "企业进浙备案证明", ref order, directory);
            // project_manager may be an array, whose first dictionary entry is used, or a single
            // object.
            var projectManager = SelsarixValues.Array(personnel, "project_manager").Select(SelsarixValues.AsDictionary).FirstOrDefault(item => item != null) ?? SelsarixValues.Dictionary(personnel, "project_manager");
            AddDocument(assets, SelsarixValues.Dictionary(projectManager, "builder_certificate"), "项目负责人建造师注册证书", "项目负责人建造师注册证书", ref order, directory);
            AddDocument(assets, SelsarixValues.Dictionary(projectManager, "social_security_proof"), "项目负责人社保证明", "项目负责人社保证明", ref order, directory);
            AddDocument(assets, SelsarixValues.Dictionary(projectManager, "safety_production_certificate"), "项目负责人安全生产考核B证", "项目负责人安全生产考核B证", ref order, directory);
            var constructionWorker = SelsarixValues.Dictionary(personnel, "construction_worker");
            AddDocument(assets, SelsarixValues.Dictionary(constructionWorker, "social_security_proof"), "施工员社保证明", "施工员社保证明", ref order, directory);
            AddDocument(assets, SelsarixValues.Dictionary(constructionWorker, "construction_worker_certificate"), "施工员上岗证书", "施工员上岗证书", ref order, directory);
            var safetyOfficer = SelsarixValues.Dictionary(personnel, "safety_officer");
            AddDocument(assets, SelsarixValues.Dictionary(safetyOfficer, "social_security_proof"), "安全员社保证明", "安全员社保证明", ref order, directory);
            AddDocument(assets, SelsarixValues.Dictionary(safetyOfficer, "safety_production_certificate"), "安全员安全生产考核C证", "安全员安全生产考核C证", ref order, directory);
            AddFrom(assets, SelsarixValues.Dictionary(bidData, "project_info"), "other_required_documents", "其它要求材料", ref order, directory);
            return assets;
        }

        /// <summary>
        /// A null document object is skipped. Otherwise its URL comes from DocumentUrl and its name
        /// prefers cert_name over the fallback.
        /// </summary>
        private void AddDocument(ICollection<SelsarixAsset> target, IDictionary<string, object> document, string fallbackName, string placeholder, ref int order, string directory)
        {
            if (document == null)
                return;
            AddUrl(target, DocumentUrl(document), SelsarixValues.First(new[] { SelsarixValues.String(document, "cert_name"), fallbackName }), placeholder, ref order, directory);
        }

        /// <summary>
        /// order++ hands the current number to this download and advances it only when a URL is
        /// present.
        /// </summary>
        private void AddUrl(ICollection<SelsarixAsset> target, string url, string name, string placeholder, ref int order, string directory)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;
            var asset = _downloader.Download(url, name, order++, directory, false, false);
            asset.Placeholder = placeholder;
            target.Add(asset);
        }

        /// <summary>
        /// raw may be one string (a single URL), any other enumerable (each element is handled) or
        /// anything else (nothing is added). The string check comes first because a string is
        /// itself enumerable over its characters.
        /// </summary>
        private void AddFrom(ICollection<SelsarixAsset> target, IDictionary<string, object> parent, string key, string label, ref int order, string directory)
        {
            object raw;
            if (!SelsarixValues.TryGet(parent, key, out raw) || raw == null)
                return;
            var items = !(raw is string) ? ((raw as IEnumerable) ?? new object[0]).Cast<object>() : new object[] { raw };
            foreach (var entry in items)
            {
                // Dictionary entries take their URL from DocumentUrl and their name from name,
                // then cert_name, then label. Any other entry is converted to text and used as the
                // URL.
                var dictionary = entry as IDictionary<string, object>;
                var url = dictionary == null ? Convert.ToString(entry, CultureInfo.InvariantCulture) : DocumentUrl(dictionary);
                if (string.IsNullOrWhiteSpace(url))
                    continue;
                var fallback = dictionary == null ? label : SelsarixValues.First(new[] { SelsarixValues.String(dictionary, "name"), SelsarixValues.String(dictionary, "cert_name"), label });
                var asset = _downloader.Download(url, fallback, order++, directory, false, false);
                asset.Placeholder = label;
                target.Add(asset);
            }
        }

        /// <summary>
        /// Opens the template and replaces each placeholder with its value, with empty text, or
        /// with the image materials tagged with that key. It then removes paragraphs, rows and
        /// sections left empty and saves. It returns the PDF-kind materials whose key appeared in
        /// the template, sorted by Order, for the caller to append. It throws if the template can't
        /// be opened, an anchor is lost, or any placeholder survives.
        /// </summary>
        internal static IList<SelsarixAsset> Render(string templatePath, string output, IDictionary<string, string> values, IList<SelsarixAsset> materials)
        {
            Document document;
            try
            {
                document = new Document(templatePath);
            }
            catch (Exception exception)
            {
                throw new SelsarixException("template", "LP_TEMPLATE_INVALID", "临平 DOCX 模板无法打开。", exception);
            }
            // The text is captured before any edit, so every placeholder in the template is seen.
            var originalText = document.Range.Text ?? "";
            var imageAssets = new List<SelsarixAsset>();
            var materialByAnchor = new Dictionary<string, IList<SelsarixAsset>>(StringComparer.Ordinal);
            var emptyPlaceholderContainers = new HashSet<Paragraph>();
            var emptyPlaceholderSections = new HashSet<Section>();
            // This first pass only records paragraphs holding a placeholder with no value and no
            // material, along with their sections. They are removed later only if they end up
            // empty.
            foreach (var container in document.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().ToList())
            {
                var paragraphText = CleanNodeText(container.GetText());
                foreach (Match placeholderMatch in Placeholder.Matches(paragraphText))
                {
                    var paragraphKey = placeholderMatch.Groups[1].Value.Trim();
                    if (values.ContainsKey(paragraphKey) || (materials ?? new List<SelsarixAsset>()).Any(item => string.Equals(item.Placeholder, paragraphKey, StringComparison.Ordinal)))
                        continue;
                    emptyPlaceholderContainers.Add(container);
                    if (container.GetAncestor(NodeType.Section) is Section section)
                        emptyPlaceholderSections.Add(section);
                }
            }
            // Each distinct placeholder text is processed once, because Range.Replace changes
            // every occurrence. Spellings like "{{a}}" and "{{ a }}" are separate texts that share
            // the key "a".
            foreach (Match match in Placeholder.Matches(originalText).Cast<Match>().Reverse().GroupBy(item => item.Value).Select(group => group.First()))
            {
                var key = match.Groups[1].Value.Trim();
                string value;
                // A key found in values wins even when materials carry the same key. A null value
                // becomes empty text.
                if (values.TryGetValue(key, out value))
                {
                    document.Range.Replace(match.Value, value ?? "", new FindReplaceOptions());
                    continue;
                }
                var matched = (materials ?? new List<SelsarixAsset>()).Where(item => string.Equals(item.Placeholder, key, StringComparison.Ordinal)).OrderBy(item => item.Order).ToList();
                var images = matched.Where(item => item.Kind == SelsarixAssetKind.Image).ToList();
                // PDF materials are not inserted into the document; each is collected once for the
                // later merge.
                imageAssets.AddRange(matched.Where(item => item.Kind == SelsarixAssetKind.Pdf && !imageAssets.Contains(item)));
                // With no image materials, the placeholder is simply deleted.
                if (images.Count == 0)
                {
                    document.Range.Replace(match.Value, "", new FindReplaceOptions());
                    continue;
                }
                // Images can't be placed by text replacement, so the placeholder becomes a unique
                // plain-text anchor that a later pass finds as a run.
                var anchor = "AUTOBIDLPASSET" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                document.Range.Replace(match.Value, anchor, new FindReplaceOptions());
                materialByAnchor[anchor] = images;
            }
            foreach (var pair in materialByAnchor)
            {
                // Only the first run containing the anchor receives images. If the anchor ends up
                // split across runs, none is found and rendering throws.
                var anchorRun = document.GetChildNodes(NodeType.Run, true).Cast<Run>().FirstOrDefault(run => (run.Text ?? "").IndexOf(pair.Key, StringComparison.Ordinal) >= 0);
                if (anchorRun == null)
                    throw new SelsarixException("template", "LP_TEMPLATE_ASSET_ANCHOR_MISSING", "临平材料占位符在插图前丢失。");
                var builder = new DocumentBuilder(document);
                builder.MoveTo(anchorRun);
                // Images for one anchor go in Order, separated by page breaks. Each is preceded by
                // its caption (asset name, else placeholder) and a line break when that caption
                // isn't blank.
                for (var imageIndex = 0; imageIndex < pair.Value.Count; imageIndex++)
                {
                    if (imageIndex > 0)
                        builder.InsertBreak(BreakType.PageBreak);
                    var asset = pair.Value[imageIndex];
                    var caption = SelsarixValues.First(new[] { asset.Name, asset.Placeholder });
                    var captionParagraph = builder.CurrentParagraph;
                    // KeepTogether with widow control off aims to keep the caption and its image
                    // on one page.
                    captionParagraph.ParagraphFormat.KeepTogether = true;
                    captionParagraph.ParagraphFormat.WidowControl = false;
                    if (!string.IsNullOrWhiteSpace(caption))
                    {
                        builder.Write(caption);
                        builder.InsertBreak(BreakType.LineBreak);
                    }
                    // The caption's estimated height is reserved, so the image is scaled to fit
                    // the page area left below it.
                    InsertImage(builder, asset.Path, CaptionHeight(builder, caption));
                    if (imageIndex < pair.Value.Count - 1)
                        builder.Writeln();
                }
                // The anchor text is removed once the images are in place; the inserted images
                // stay.
                document.Range.Replace(pair.Key, "", new FindReplaceOptions());
            }
            // A recorded paragraph is removed only when nothing but whitespace, non-breaking
            // spaces and control marks remains. A null ParentNode means it was already detached.
            foreach (var container in emptyPlaceholderContainers.ToList())
            {
                if (container.ParentNode == null)
                    continue;
                var remainingText = CleanNodeText(container.GetText());
                if (!IsEffectivelyEmpty(remainingText))
                    continue;
                RemoveEmptyPlaceholderContainer(container);
            }
            // Rows are cleaned first, then runs of blank paragraphs, then the sections recorded in
            // the first pass.
            CleanupEmptyRows(document);
            CleanupConsecutiveEmptyParagraphs(document);
            CleanupEmptyMaterialSections(document, emptyPlaceholderSections);
            // A final check over the whole document; any match aborts before the DOCX is saved.
            if (Placeholder.IsMatch(document.Range.Text ?? ""))
                throw new SelsarixException("template", "LP_TEMPLATE_PLACEHOLDER_REMAINING", "临平模板渲染后仍有占位符。");
            document.Save(output, SaveFormat.Docx);
            return imageAssets.OrderBy(item => item.Order).ToList();
        }

        private static void InsertImage(DocumentBuilder builder, string path)
        {
            InsertImage(builder, path, 0);
        }

        /// <summary>
        /// Scales the image by one factor so it fits both the printable width and the remaining
        /// height, keeping its aspect ratio. Small images are enlarged as well. For example, a
        /// printable area of 450×700 minus a reserved 26 leaves 674; a 900×1000 image gets scale
        /// min(0.5, 0.674) = 0.5 and becomes 450×500. Neither side drops below 1.
        /// </summary>
        private static void InsertImage(DocumentBuilder builder, string path, double reservedHeight)
        {
            var pageSetup = builder.CurrentSection.PageSetup;
            var availableWidth = pageSetup.PageWidth - pageSetup.LeftMargin - pageSetup.RightMargin;
            var availableHeight = pageSetup.PageHeight - pageSetup.TopMargin - pageSetup.BottomMargin - Math.Max(0, reservedHeight);
            using (var image = Image.FromFile(path))
            {
                var scale = Math.Min(availableWidth / image.Width, availableHeight / image.Height);
                var shape = builder.InsertImage(path);
                shape.Width = Math.Max(1, image.Width * scale);
                shape.Height = Math.Max(1, image.Height * scale);
                shape.WrapType = WrapType.Inline;
            }
        }

        /// <summary>
        /// Gives a rough height estimate: ASCII characters count as 0.55 of the font size wide and
        /// other characters as a full font size. Lines are the estimated width divided by the
        /// printable width less gutter, rounded up, and each line is at least 1.5× the font size.
        /// Paragraph spacing plus 8 is added. Example: font 12 and 10 non-ASCII characters give 120
        /// wide, one line on a 450-wide page, and line height max(18, 12) = 18; with no spacing the
        /// result is 18 + 8 = 26. A font size of 0 falls back to 12.
        /// </summary>
        private static double CaptionHeight(DocumentBuilder builder, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;
            var fontSize = builder.Font.Size > 0 ? builder.Font.Size : 12;
            var pageSetup = builder.PageSetup;
            var width = Math.Max(1, pageSetup.PageWidth - pageSetup.LeftMargin - pageSetup.RightMargin - pageSetup.Gutter);
            var estimatedWidth = text.Sum(character => character <= 127 ? fontSize * 0.55 : fontSize);
            var lines = Math.Max(1, (int) Math.Ceiling(estimatedWidth / width));
            var paragraph = builder.ParagraphFormat;
            var lineSpacing = Math.Max(fontSize * 1.5, paragraph.LineSpacing > 0 ? paragraph.LineSpacing : 0);
            return lines * lineSpacing + Math.Max(0, paragraph.SpaceBefore) + Math.Max(0, paragraph.SpaceAfter) + 8;
        }

        /// <summary>
        /// Removes table rows whose text is effectively empty and that contain no shapes. Iterating
        /// over a snapshot list lets rows be removed during the loop.
        /// </summary>
        private static void CleanupEmptyRows(Document document)
        {
            foreach (Aspose.Words.Tables.Row row in document.GetChildNodes(NodeType.Row, true).Cast<Aspose.Words.Tables.Row>().ToList())
            {
                if (row.ParentNode == null)
                    continue;
                var rowText = CleanNodeText(row.GetText());
                if (IsEffectivelyEmpty(rowText) && row.GetChildNodes(NodeType.Shape, true).Count == 0)
                    row.Remove();
            }
        }

        /// <summary>
        /// Within each body, the first paragraph of a run of empty ones is kept and the later ones
        /// are removed, so blank spacing shrinks to one paragraph. Paragraphs holding shapes never
        /// count as empty.
        /// </summary>
        private static void CleanupConsecutiveEmptyParagraphs(Document document)
        {
            foreach (Section section in document.Sections)
            {
                foreach (Body body in section.GetChildNodes(NodeType.Body, true).Cast<Body>().ToList())
                {
                    var previousWasEmpty = false;
                    foreach (Paragraph paragraph in body.Paragraphs.Cast<Paragraph>().ToList())
                    {
                        var text = CleanNodeText(paragraph.GetText());
                        var isEmpty = IsEffectivelyEmpty(text) && paragraph.GetChildNodes(NodeType.Shape, true).Count == 0;
                        if (isEmpty && previousWasEmpty && paragraph.ParentNode != null)
                            paragraph.Remove();
                        previousWasEmpty = isEmpty;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a recorded section only when its body has no shapes and no text, and never when
        /// it is the document's only section.
        /// </summary>
        private static void CleanupEmptyMaterialSections(Document document, IEnumerable<Section> candidates)
        {
            foreach (var section in (candidates ?? Enumerable.Empty<Section>()).Distinct().ToList())
            {
                if (section.ParentNode == null || document.Sections.Count <= 1)
                    continue;
                var bodyText = CleanNodeText(section.Body.GetText());
                var hasImages = section.Body.GetChildNodes(NodeType.Shape, true).Count > 0;
                if (!hasImages && IsEffectivelyEmpty(bodyText))
                    section.Remove();
            }
        }

        /// <summary>
        /// Strips the paragraph and cell marks (\r, \a) and page breaks (\f) that GetText includes,
        /// then trims the result.
        /// </summary>
        private static string CleanNodeText(string value)
        {
            return (value ?? "").Replace("\r", "").Replace("\a", "").Replace("\f", "").Trim();
        }

        /// <summary>
        /// Non-breaking spaces count as blank, along with ordinary whitespace.
        /// </summary>
        private static bool IsEffectivelyEmpty(string value)
        {
            return string.IsNullOrWhiteSpace((value ?? "").Replace("\u00A0", ""));
        }

        /// <summary>
        /// Inputs that don't exist are skipped. Every page of each remaining file is copied in
        /// input order into one new PDF, which is then checked with ValidatePdf.
        /// </summary>
        private static void MergePdfs(IEnumerable<string> inputs, string output)
        {
            IList<string> files = inputs.Where(File.Exists).ToList();
            using (var stream = File.Create(output))
            {
                using (var full = new iTextSharp.text.Document())
                {
                    using (var copy = new PdfCopy(full, stream))
                    {
                        full.Open();
                        foreach (var file in files)
                        {
                            using (var reader = new PdfReader(file))
                            {
                                for (int page = 1; page <= reader.NumberOfPages; page++)
                                    copy.AddPage(copy.GetImportedPage(reader, page));
                            }
                        }
                    }
                }
            }
            SelsarixPdfConverter.ValidatePdf(output);
        }

        /// <summary>
        /// Looks for the template under tbwj_zc, preferring the copy in SelsarixTemplates and then
        /// the Templates folder under AutoBidTool/Selsarix. It throws if neither file exists.
        /// </summary>
        private string TemplatePath(string name)
        {
            var candidate = Path.Combine("tbwj_zc", name);
            var copied = Path.Combine(_baseDir, "SelsarixTemplates", candidate);
            if (File.Exists(copied))
                return copied;
            var source = Path.Combine(new[] { _baseDir, "AutoBidTool", "Selsarix", "Templates", candidate });
            if (File.Exists(source))
                return source;
            throw new SelsarixException("template", "LP_BUILTIN_TEMPLATE_MISSING", "临平内置模板不存在：" + name + "。");
        }

        /// <summary>
        /// Only a projectType exactly equal to "施工" with type code 0–3 maps to a template. Anything
        /// else, including a null item, returns "", which Generate treats as no built-in template.
        /// </summary>
        internal static string BuiltInTemplate(string projectType, SelsarixTenderDocument item)
        {
            if (item == null || !string.Equals(projectType, "施工", StringComparison.Ordinal))
                return "";
            switch (item.TypeCode)
            {
                case "0":
                    return "投标文件封面.docx";
                case "1":
                    return "投标函.docx";
                case "2":
                    return "投标人诚信承诺书.docx";
                case "3":
                    return "工程结算承诺书.docx";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Both the type code and a fragment of the name must match.
        /// </summary>
        private static bool IsBusinessLicense(SelsarixTenderDocument item)
        {
            return item.TypeCode == "4" && item.Name.IndexOf("营业执照", StringComparison.Ordinal) >= 0;
        }

        private static bool IsOtherDocument(SelsarixTenderDocument item)
        {
            return item.TypeCode == "6" && (item.Name.IndexOf("其它", StringComparison.Ordinal) >= 0 || item.Name.IndexOf("其他", StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// Codes 0–3 get fixed names matching their built-in templates; all other codes use
        /// item.Name.
        /// </summary>
        private static string PhysicalName(SelsarixTenderDocument item)
        {
            if (item.TypeCode == "0")
                return "投标文件封面";
            if (item.TypeCode == "1")
                return "投标函";
            if (item.TypeCode == "2")
                return "投标人诚信承诺书";
            if (item.TypeCode == "3")
                return "工程结算承诺书";
            return item.Name;
        }

        /// <summary>
        /// Passes oss_path, url, path and file_url, in that order, to SelsarixValues.First.
        /// </summary>
        internal static string DocumentUrl(IDictionary<string, object> value)
        {
            return SelsarixValues.First(new[] { SelsarixValues.String(value, "oss_path"), SelsarixValues.String(value, "url"), SelsarixValues.String(value, "path"), SelsarixValues.String(value, "file_url") });
        }
    }
}
