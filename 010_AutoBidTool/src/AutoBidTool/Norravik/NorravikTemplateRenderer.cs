/*
 * Fills a DOCX template (loaded and saved with Aspose.Words) by replacing {{name}} placeholders
 * with scalar text or with downloaded material assets. Render first rejects any placeholder that
 * is neither a scalar key nor a known material placeholder. It then rewrites each paragraph that
 * contains placeholders, runs cleanup passes for blank rows, repeated blank paragraphs and emptied
 * sections, and checks that no placeholder remains and that the PDF anchors agree before saving.
 * Each material is first written as a unique marker. That marker is then isolated into its own run
 * and replaced, either by a captioned image scaled to the page or, for a PDF, by a unique anchor
 * line between page breaks. Everything produced along the way is collected in the result object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;

namespace AutoBidTool.Norravik
{
    internal sealed partial class NorravikTemplateRenderer
    {
        /// <summary>
        /// Group 1 is the name between the braces, with no braces inside it; surrounding whitespace
        /// falls outside or is trimmed by callers, so "{{ Name }}" yields "Name".
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"\{\{\s*([^{}]+?)\s*\}\}", RegexOptions.Compiled);
        /// <summary>
        /// Fetches each material into the asset directory, giving an asset with a Kind and a local
        /// Path.
        /// </summary>
        private readonly NorravikAssetDownloader _assets;

        public NorravikTemplateRenderer()
            : this(new NorravikAssetDownloader())
        {
        }

        /// <summary>
        /// A null downloader is rejected here, so _assets is never null afterwards.
        /// </summary>
        internal NorravikTemplateRenderer(NorravikAssetDownloader assets)
        {
            if (assets == null) throw new ArgumentNullException("assets");
            _assets = assets;
        }

        /// <summary>
        /// Throws NorravikBidException for a missing, unreadable or unsaveable template. Null
        /// scalar values and null materials act as empty, and the output directory is created
        /// before the template is loaded.
        /// </summary>
        public NorravikTemplateRenderResult Render(
            string templatePath,
            string outputPath,
            IDictionary<string, string> scalarValues,
            NorravikMaterialSet materials,
            string assetDirectory)
        {
            if (!File.Exists(templatePath)) throw new NorravikBidException("template", "YH_TEMPLATE_NOT_FOUND", "余杭DOCX模板不存在：" + templatePath);
            // Only this fallback is ordinal; a caller-supplied dictionary keeps its own key
            // comparer for every lookup below.
            scalarValues = scalarValues ?? new Dictionary<string, string>(StringComparer.Ordinal);
            materials = materials ?? new NorravikMaterialSet();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
            var result = new NorravikTemplateRenderResult { DocxPath = outputPath };
            Document document;
            try { document = new Document(templatePath); }
            catch (Exception ex) { throw new NorravikBidException("template", "YH_TEMPLATE_INVALID", "余杭模板不是有效DOCX：" + ex.Message, ex); }
            // Runs before any node is changed, so an unknown placeholder aborts the render without
            // writing the output file.
            ValidateKnownPlaceholders(document, scalarValues, materials);
            // Snapshot with ToList because processing removes and inserts nodes. Paragraphs
            // inserted by the builder are not in the snapshot and are never reprocessed, and
            // detached ones are skipped.
            foreach (var paragraph in document.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().ToList()) {
                if (paragraph.ParentNode != null) ProcessParagraph(document, paragraph, scalarValues, materials, assetDirectory, result);
            }
            // Rows and repeated blank paragraphs are cleaned first, so the later section check
            // sees their removal.
            CleanupEmptyRows(document);
            CleanupConsecutiveEmptyParagraphs(document);
            CleanupEmptyMaterialSections(document, result.EmptyMaterialSections);
            // A scalar value that itself contains "{{...}}" is inserted verbatim and is never
            // expanded, so it fails this check.
            EnsureNoPlaceholders(document);
            ValidatePdfAnchors(document, result.PdfAnchors);
            try { document.Save(outputPath, SaveFormat.Docx); }
            catch (Exception ex) { throw new NorravikBidException("template", "YH_TEMPLATE_SAVE_FAILED", "保存余杭渲染DOCX失败：" + ex.Message, ex); }
            return result;
        }

        /// <summary>
        /// Scans the whole document text and treats a name as known if it is a scalar key or listed
        /// in materials.KnownPlaceholders. All unknown names are reported together, sorted
        /// ordinally.
        /// </summary>
        internal static void ValidateKnownPlaceholders(Document document, IDictionary<string, string> scalarValues, NorravikMaterialSet materials)
        {
            var unknown = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Match match in Placeholder.Matches(document.Range.Text ?? "")) {
                var name = match.Groups[1].Value.Trim();
                if (!scalarValues.ContainsKey(name) && !materials.KnownPlaceholders.Contains(name)) unknown.Add(name);
            }
            if (unknown.Count > 0) throw new NorravikBidException("template", "YH_TEMPLATE_UNKNOWN_PLACEHOLDER", "余杭模板包含无法识别的占位符：" + string.Join("、", unknown));
        }

        private void ProcessParagraph(Document document, Paragraph paragraph, IDictionary<string, string> scalarValues,
            NorravikMaterialSet materials, string assetDirectory, NorravikTemplateRenderResult result)
        {
            // Matches run against the concatenated, cleaned paragraph text, so a placeholder split
            // across several runs is still found.
            var originalText = CleanNodeText(paragraph.GetText());
            // Paragraphs without placeholders are left untouched and keep their run formatting.
            if (!Placeholder.IsMatch(originalText))
            {
                return;
            }

            var pendingAnchors = new List<NorravikPendingAssetAnchor>();
            var replacement = new StringBuilder();
            var cursor = 0;
            // True only while the last emitted asset was a PDF with no visible text since.
            // Non-blank literal text or a non-blank scalar value resets it.
            var previousAssetWasPdf = false;
            // Set by any earlier asset in this paragraph and never reset by text in between.
            var previousAssetExists = false;
            var thisParagraphRemovedMaterial = false;
            foreach (Match match in Placeholder.Matches(originalText))
            {
                var before = originalText.Substring(cursor, match.Index - cursor);
                replacement.Append(before);
                if (!string.IsNullOrWhiteSpace(before))
                {
                    previousAssetWasPdf = false;
                }

                var name = match.Groups[1].Value.Trim();
                string value;
                // A scalar value wins over materials registered under the same name; a null value
                // becomes empty text.
                if (scalarValues.TryGetValue(name, out value))
                {
                    replacement.Append(value ?? "");
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        previousAssetWasPdf = false;
                    }

                    result.FilledPlaceholders.Add(name);
                    cursor = match.Index + match.Length;
                    continue;
                }

                IList<NorravikMaterial> materialList;
                // A name with no materials, or an empty list, is dropped silently and its section
                // becomes a removal candidate.
                if (!materials.ByPlaceholder.TryGetValue(name, out materialList) || materialList.Count == 0)
                {
                    result.RemovedPlaceholders.Add(name);
                    thisParagraphRemovedMaterial = true;
                    cursor = match.Index + match.Length;
                    continue;
                }

                // OrderBy is stable, so materials with equal Order keep their list order.
                foreach (var material in materialList.OrderBy(item => item.Order))
                {
                    var asset = _assets.Fetch(material, assetDirectory);
                    // The "N" format gives 32 hex digits, so each marker is unique in the document
                    // and contains no braces the placeholder regex could match.
                    var marker = "AUTOBIDYHASSETANCHOR" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                    replacement.Append(marker);
                    pendingAnchors.Add(new NorravikPendingAssetAnchor
                    {
                        Marker = marker, Placeholder = name, PreviousWasPdf = previousAssetWasPdf,
                        HasPreviousAsset = previousAssetExists, Asset = asset
                    });
                    if (asset.Kind == NorravikAssetKind.Pdf) result.DeferredPdfs.Add(asset);
                    previousAssetWasPdf = asset.Kind == NorravikAssetKind.Pdf;
                    previousAssetExists = true;
                }
                result.FilledPlaceholders.Add(name);
                cursor = match.Index + match.Length;
            }
            replacement.Append(originalText.Substring(cursor));
            var replacementText = replacement.ToString();
            // Collapses the paragraph to one run holding the new text, which guarantees every
            // marker lies inside a single run.
            SetParagraphText(document, paragraph, replacementText);
            if (pendingAnchors.Count > 0)
            {
                for (var index = 0; index < pendingAnchors.Count; index++)
                {
                    var pending = pendingAnchors[index];
                    // Split out before moving the builder, so inserted content lands exactly where
                    // the marker stood and text around it keeps its place.
                    var markerRun = IsolateMarkerRun(document, pending.Marker);
                    var builder = new DocumentBuilder(document);
                    builder.MoveTo(markerRun);
                    if (pending.Asset.Kind == NorravikAssetKind.Pdf)
                    {
                        // A page break is skipped when the previous asset was a PDF, because that
                        // PDF already ended with one. Two PDFs in a row thus give break, anchor1,
                        // break, anchor2, break.
                        if (!pending.PreviousWasPdf)
                        {
                            builder.InsertBreak(BreakType.PageBreak);
                        }
                        var pdfAnchor = "AUTOBIDYHPDFANCHOR" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                        // The anchor sits in its own paragraph between page breaks; its text is
                        // what ValidatePdfAnchors later looks for.
                        builder.Writeln(pdfAnchor);
                        builder.InsertBreak(BreakType.PageBreak);
                        result.PdfAnchors.Add(new NorravikPdfAnchor
                        {
                            Marker = pdfAnchor, Placeholder = pending.Placeholder,
                            Sequence = result.PdfAnchors.Count, Asset = pending.Asset
                        });
                        markerRun.Remove();
                        continue;
                    }

                    // The first asset in a paragraph gets no break, and neither does one following
                    // a PDF, which already broke the page. Image then image breaks before the
                    // second; PDF then image does not.
                    if (pending.HasPreviousAsset && !pending.PreviousWasPdf)
                    {
                        builder.InsertBreak(BreakType.PageBreak);
                    }
                    var label = pending.Asset.Material == null ? string.Empty : pending.Asset.Material.DisplayName ?? string.Empty;
                    var caption = builder.CurrentParagraph;
                    // Caption and image share this paragraph, separated by a line break, and
                    // KeepTogether keeps them from being split across pages.
                    caption.ParagraphFormat.KeepTogether = true;
                    caption.ParagraphFormat.WidowControl = false;
                    if (!string.IsNullOrWhiteSpace(label))
                    {
                        builder.Write(label);
                        builder.InsertBreak(BreakType.LineBreak);
                    }
                    // Reserves the estimated caption height so caption and image fit on one page;
                    // it is 0 when there is no label.
                    InsertImageWithinPage(builder, pending.Asset.Path, CaptionHeight(builder, label));
                    // No paragraph break after the final anchor, so the last asset adds no extra
                    // paragraph.
                    if (index < pendingAnchors.Count - 1)
                    {
                        builder.Writeln();
                    }
                    if (!string.IsNullOrWhiteSpace(label))
                    {
                        // Only labelled images are recorded; unlabelled ones leave no expected
                        // name.
                        result.ExpectedImageNames.Add(label);
                    }
                    markerRun.Remove();
                }
                // Any leftover asset marker means an insertion went wrong, and it aborts the
                // render.
                if ((document.Range.Text ?? "").IndexOf("AUTOBIDYHASSETANCHOR", StringComparison.Ordinal) >= 0)
                {
                    throw new NorravikBidException("template", "YH_TEMPLATE_ASSET_ANCHOR_REMAINING",
                        "One or more material anchors could not be replaced at their template position.");
                }
            }
            else if (IsEffectivelyEmpty(replacementText))
            {
                // Captured before removal, because the paragraph may be detached afterwards and
                // then has no ancestor section. Only paragraphs that dropped a material nominate
                // their section.
                var parentSection = thisParagraphRemovedMaterial ? paragraph.GetAncestor(NodeType.Section) as Section : null;
                RemoveEmptyPlaceholderContainer(paragraph);
                if (parentSection != null)
                {
                    result.EmptyMaterialSections.Add(parentSection);
                }
            }
        }

        /// <summary>
        /// Takes the first run in document order that contains the marker and splits it into up to
        /// three runs. For "ab"+marker+"cd", index 2 splits off marker+"cd", and a second split at
        /// the marker length leaves "cd" in its own run.
        /// </summary>
        private static Run IsolateMarkerRun(Document document, string marker)
        {
            foreach (Run run in document.GetChildNodes(NodeType.Run, true).Cast<Run>().ToList())
            {
                var text = run.Text ?? string.Empty;
                var index = text.IndexOf(marker, StringComparison.Ordinal);
                if (index < 0) continue;
                var marked = run;
                if (index > 0) marked = SplitRun(document, run, index);
                if (marked.Text.Length > marker.Length) SplitRun(document, marked, marker.Length);
                marked.Text = marker;
                return marked;
            }
            throw new NorravikBidException("template", "YH_TEMPLATE_ASSET_ANCHOR_MISSING",
                "A material placeholder anchor disappeared before insertion.");
        }

        /// <summary>
        /// The tail is a deep clone, so it keeps the run formatting. The original keeps the text
        /// before position, and the tail holding the rest is inserted right after it and returned.
        /// </summary>
        private static Run SplitRun(Document document, Run run, int position)
        {
            var tail = (Run)run.Clone(true);
            tail.Text = (run.Text ?? string.Empty).Substring(position);
            run.Text = (run.Text ?? string.Empty).Substring(0, position);
            run.ParentNode.InsertAfter(tail, run);
            return tail;
        }

        /// <summary>
        /// All text takes the first run's formatting. Only Run nodes are removed, from the end
        /// backwards so indices stay valid, while other inline nodes stay in the paragraph.
        /// </summary>
        private static void SetParagraphText(Document document, Paragraph paragraph, string value)
        {
            Run run = paragraph.Runs.Count > 0 ? paragraph.Runs[0] : null;
            if (run == null)
            {
                run = new Run(document, "");
                paragraph.AppendChild(run);
            }
            run.Text = value ?? "";
            for (var index = paragraph.Runs.Count - 1; index >= 1; index--)
            {
                paragraph.Runs[index].Remove();
            }
        }

        internal static Shape InsertImageWithinPage(DocumentBuilder builder, string path)
        {
            return InsertImageWithinPage(builder, path, 0);
        }

        /// <summary>
        /// The bounds are the page size minus margins (and gutter for width) minus the reserved
        /// height, never below 1. The image file is opened only to read its pixel size, and Aspose
        /// inserts it again from the path.
        /// </summary>
        internal static Shape InsertImageWithinPage(DocumentBuilder builder, string path, double reservedHeight)
        {
            using (var image = Image.FromFile(path, true))
            {
                var setup = builder.PageSetup;
                var maxWidth = Math.Max(1, setup.PageWidth - setup.LeftMargin - setup.RightMargin - setup.Gutter);
                var maxHeight = Math.Max(1, setup.PageHeight - setup.TopMargin - setup.BottomMargin - Math.Max(0, reservedHeight));
                var fitted = CalculateImageSize(image.Width, image.Height, maxWidth, maxHeight);
                var shape = builder.InsertImage(path);
                shape.Width = fitted[0];
                shape.Height = fitted[1];
                shape.WrapType = WrapType.Inline;
                return shape;
            }
        }

        private static double CaptionHeight(DocumentBuilder builder, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0;
            // Falls back to 12 when the builder's font size is not positive.
            var size = builder.Font.Size > 0 ? builder.Font.Size : 12;
            var setup = builder.PageSetup;
            var maxWidth = Math.Max(1, setup.PageWidth - setup.LeftMargin - setup.RightMargin - setup.Gutter);
            // Rough width estimate: ASCII counts as 0.55 of the font size and any other character
            // as a full size. For 20 CJK characters at 12 the total is 240, which is one line on a
            // 451-wide text area.
            var units = text.Sum(character => character <= 0x7F ? size * 0.55 : size);
            var lines = Math.Max(1, (int)Math.Ceiling(units / maxWidth));
            var format = builder.ParagraphFormat;
            // Line height is the larger of 1.5 times the size and the paragraph's LineSpacing. The
            // result adds spacing before and after plus 8, so one 12-size line with no spacing
            // gives 18 + 8 = 26.
            var lineHeight = Math.Max(size * 1.5, format.LineSpacing > 0 ? format.LineSpacing : 0);
            return (lines * lineHeight) + Math.Max(0, format.SpaceBefore) + Math.Max(0, format.SpaceAfter) + 8;
        }

        /// <summary>
        /// Scales both dimensions by one factor, so aspect ratio is kept and small images are
        /// enlarged to fill the box. For 600×800 in a 451×698 box the scale is min(0.752, 0.873),
        /// giving about 451×601.
        /// </summary>
        internal static double[] CalculateImageSize(int pixelWidth, int pixelHeight, double maximumWidth, double maximumHeight)
        {
            if (pixelWidth <= 0 || pixelHeight <= 0) throw new ArgumentOutOfRangeException("pixelWidth", "Image dimensions must be positive.");
            if (maximumWidth <= 0 || maximumHeight <= 0) throw new ArgumentOutOfRangeException("maximumWidth", "Image bounds must be positive.");
            var scale = Math.Min(maximumWidth / pixelWidth, maximumHeight / pixelHeight);
            // Each side is floored at 1 so an extremely thin image never gets a zero dimension.
            return new[] { Math.Max(1d, pixelWidth * scale), Math.Max(1d, pixelHeight * scale) };
        }

        /// <summary>
        /// Re-encodes every image shape's bytes as PNG through CreateNormalizedBitmap and writes a
        /// new file, leaving the source DOCX unchanged. Shapes without image data are skipped.
        /// </summary>
        internal static void CreateNormalizedImageFallback(string sourceDocx, string outputDocx)
        {
            var document = new Document(sourceDocx);
            foreach (Shape shape in document.GetChildNodes(NodeType.Shape, true).Cast<Shape>())
            {
                if (!shape.HasImage || shape.ImageData == null || shape.ImageData.ImageBytes == null) continue;
                using (var input = new MemoryStream(shape.ImageData.ImageBytes))
                using (var original = Image.FromStream(input, true, true))
                using (var normalized = NorravikAssetDownloader.CreateNormalizedBitmap(original))
                using (var output = new MemoryStream())
                {
                    normalized.Save(output, ImageFormat.Png);
                    output.Position = 0;
                    shape.ImageData.SetImage(output);
                }
            }
            document.Save(outputDocx, SaveFormat.Docx);
        }

        /// <summary>
        /// Removes any row whose text is blank and that has no shapes, including rows that never
        /// held a placeholder; detached rows are skipped.
        /// </summary>
        private static void CleanupEmptyRows(Document document)
        {
            foreach (Row row in document.GetChildNodes(NodeType.Row, true).Cast<Row>().ToList())
            {
                if (row.ParentNode != null && IsEffectivelyEmpty(CleanNodeText(row.GetText()))
                    && row.GetChildNodes(NodeType.Shape, true).Count == 0) row.Remove();
            }
        }

        /// <summary>
        /// Works only on paragraphs directly in each body, not inside tables, and keeps the first
        /// blank paragraph of each run. Text, blank, blank, blank, text becomes text, blank, text.
        /// </summary>
        private static void CleanupConsecutiveEmptyParagraphs(Document document)
        {
            foreach (Section section in document.Sections)
            {
                foreach (Body body in section.GetChildNodes(NodeType.Body, true).Cast<Body>().ToList())
                {
                    var previousEmpty = false;
                    foreach (Paragraph paragraph in body.Paragraphs.Cast<Paragraph>().ToList())
                    {
                        var empty = IsEffectivelyEmpty(CleanNodeText(paragraph.GetText()))
                            && paragraph.GetChildNodes(NodeType.Shape, true).Count == 0;
                        if (empty && previousEmpty && paragraph.ParentNode != null) paragraph.Remove();
                        previousEmpty = empty;
                    }
                }
            }
        }

        /// <summary>
        /// Distinct because every emptied paragraph adds its section. A section is removed only
        /// when its body has no text and no shapes, and never when it is the document's last
        /// section.
        /// </summary>
        private static void CleanupEmptyMaterialSections(Document document, IEnumerable<Section> candidates)
        {
            foreach (var section in (candidates ?? Enumerable.Empty<Section>()).Distinct().ToList())
            {
                if (section.ParentNode == null || document.Sections.Count <= 1) continue;
                var text = CleanNodeText(section.Body.GetText());
                var hasImage = section.Body.GetChildNodes(NodeType.Shape, true).Count > 0;
                if (IsEffectivelyEmpty(text) && !hasImage) section.Remove();
            }
        }

        internal static void EnsureNoPlaceholders(Document document)
        {
            var remaining = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Match match in Placeholder.Matches(document.Range.Text ?? "")) remaining.Add(match.Groups[1].Value.Trim());
            if (remaining.Count > 0) throw new NorravikBidException("template", "YH_TEMPLATE_PLACEHOLDER_REMAINING", "渲染后仍有占位符：" + string.Join("、", remaining));
        }

        /// <summary>
        /// Each anchor needs a marker and a PDF asset, must be unique in the list, and must occur
        /// exactly once in the text, strictly after the previous anchor. Anchors in the list thus
        /// appear in the document in the same order.
        /// </summary>
        internal static void ValidatePdfAnchors(Document document, IList<NorravikPdfAnchor> anchors)
        {
            var text = document == null ? string.Empty : document.Range.Text ?? string.Empty;
            var previousIndex = -1;
            var seenMarkers = new HashSet<string>(StringComparer.Ordinal);
            foreach (var anchor in anchors ?? new List<NorravikPdfAnchor>())
            {
                if (anchor == null || string.IsNullOrWhiteSpace(anchor.Marker) || anchor.Asset == null
                    || anchor.Asset.Kind != NorravikAssetKind.Pdf || !seenMarkers.Add(anchor.Marker))
                    throw new NorravikBidException("template", "YH_TEMPLATE_PDF_ANCHOR_INVALID", "PDF material anchor metadata is invalid.");
                var index = text.IndexOf(anchor.Marker, StringComparison.Ordinal);
                var lastIndex = text.LastIndexOf(anchor.Marker, StringComparison.Ordinal);
                if (index < 0 || index != lastIndex || index <= previousIndex)
                    throw new NorravikBidException("template", "YH_TEMPLATE_PDF_ANCHOR_INVALID",
                        "PDF material anchors are missing, duplicated or out of MQTT order: " + anchor.Placeholder);
                previousIndex = index;
            }
            // Counts every anchor-shaped string, so a matching text not produced by this render
            // also fails.
            var anchorCount = Regex.Matches(text, "AUTOBIDYHPDFANCHOR[A-F0-9]{32}", RegexOptions.CultureInvariant).Count;
            if (anchorCount != seenMarkers.Count)
                throw new NorravikBidException("template", "YH_TEMPLATE_PDF_ANCHOR_UNKNOWN",
                    "The rendered DOCX contains an unaudited PDF anchor.");
        }

        /// <summary>
        /// Drops paragraph marks (\r), cell and row ends (\a) and page or section breaks (\f), then
        /// trims.
        /// </summary>
        private static string CleanNodeText(string value) { return (value ?? "").Replace("\r", "").Replace("\a", "").Replace("\f", "").Trim(); }
        /// <summary>
        /// Text made only of whitespace, including non-breaking spaces, counts as blank.
        /// </summary>
        private static bool IsEffectivelyEmpty(string value) { return string.IsNullOrWhiteSpace((value ?? "").Replace("\u00A0", "")); }
    }
}
