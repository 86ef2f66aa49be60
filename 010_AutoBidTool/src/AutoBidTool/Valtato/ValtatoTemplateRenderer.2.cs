/*
 * Fills a DOCX template's {{key}} placeholders with scalar text or with downloaded material files,
 * then tidies and checks the document before saving it. Render loads the template, rejects keys
 * that neither input map knows, and passes a snapshot of paragraphs to ProcessParagraph.
 * ProcessParagraph rewrites placeholder text across formatted runs and swaps each material key for
 * unique marker strings. Each marker is then isolated into its own run and replaced: an image goes
 * in inline, scaled to the page, with its caption, and a PDF becomes a page-broken anchor line
 * recorded for later handling. Cleanup then drops emptied rows, paragraphs and sections, and the
 * saved text must hold no placeholder and exactly the recorded PDF anchors, in order.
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

namespace AutoBidTool.Valtato
{
    internal sealed partial class ValtatoTemplateRenderer
    {
        /// <summary>
        /// The capture excludes braces, so nested or unbalanced braces never match. For "{{ name
        /// }}", the leading \s* and the lazy group leave "name", and callers still Trim the
        /// capture.
        /// </summary>
        private static readonly Regex Placeholder =
            new Regex(@"\{\{\s*([^{}]+?)\s*\}\}", RegexOptions.Compiled);
        /// <summary>
        /// Supplies local copies of material files; every Render call on this instance shares it.
        /// </summary>
        private readonly ValtatoAssetDownloader _assets;

        /// <summary>
        /// Builds its own downloader.
        /// </summary>
        public ValtatoTemplateRenderer()
            : this(new ValtatoAssetDownloader())
        {
        }

        /// <summary>
        /// Lets a different downloader be supplied; a null one is rejected at once.
        /// </summary>
        internal ValtatoTemplateRenderer(ValtatoAssetDownloader assets)
        {
            if (assets == null) throw new ArgumentNullException("assets");
            _assets = assets;
        }

        /// <summary>
        /// The returned result gathers filled and removed keys, deferred PDFs, PDF anchors,
        /// expected image names and emptied sections; null maps are treated as empty.
        /// </summary>
        public ValtatoTemplateRenderResult Render(string templatePath, string outputPath,
            IDictionary<string, string> scalarValues, ValtatoMaterialSet materials,
            string assetDirectory)
        {
            if (!File.Exists(templatePath))
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_NOT_FOUND",
                    "滨江DOCX模板不存在：" + templatePath);
            }
            scalarValues = scalarValues ??
                new Dictionary<string, string>(StringComparer.Ordinal);
            materials = materials ?? new ValtatoMaterialSet();
            // GetFullPath gives even a bare file name a directory, so the output folder exists
            // before anything is rendered.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));

            var result = new ValtatoTemplateRenderResult { DocxPath = outputPath };
            Document document;
            try { document = new Document(templatePath); }
            catch (Exception ex)
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_INVALID",
                    "滨江模板不是有效DOCX：" + ex.Message, ex);
            }

            // Runs before any edit, so an unknown key fails the call with the template untouched.
            ValidateKnownPlaceholders(document, scalarValues, materials);

            // ToList takes a snapshot because processing inserts and removes paragraphs, which
            // would disturb a live node collection.
            var paragraphs = document.GetChildNodes(NodeType.Paragraph, true)
                .Cast<Paragraph>().ToList();
            foreach (Paragraph paragraph in paragraphs)
            {
                // A paragraph detached earlier in this loop, for example with a removed container,
                // is skipped.
                if (paragraph.ParentNode == null) continue;
                ProcessParagraph(document, paragraph, scalarValues, materials,
                    assetDirectory, result);
            }
            // Cleanup goes from rows to paragraphs to sections, and the two checks run last
            // against the final text so that nothing later can reintroduce a placeholder or drop
            // an anchor unseen.
            CleanupEmptyRows(document);
            CleanupConsecutiveEmptyParagraphs(document);
            CleanupEmptyMaterialSections(document, result.EmptyMaterialSections);
            EnsureNoPlaceholders(document);
            ValidatePdfAnchors(document, result.PdfAnchors);

            try { document.Save(outputPath, SaveFormat.Docx); }
            catch (Exception ex)
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_SAVE_FAILED",
                    "保存滨江渲染DOCX失败：" + ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// A key is accepted if the scalar map or the material set's known placeholders hold it.
        /// Known material keys with no materials pass here and are blanked later. Unknown keys are
        /// sorted ordinally so the error message lists them in a stable order.
        /// </summary>
        internal static void ValidateKnownPlaceholders(Document document,
            IDictionary<string, string> scalarValues, ValtatoMaterialSet materials)
        {
            var unknown = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Match match in Placeholder.Matches(document.Range.Text ?? ""))
            {
                string key = match.Groups[1].Value.Trim();
                if (!scalarValues.ContainsKey(key) &&
                    !materials.KnownPlaceholders.Contains(key))
                {
                    unknown.Add(key);
                }
            }
            if (unknown.Count > 0)
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_UNKNOWN_PLACEHOLDER",
                    "滨江模板包含无法识别的占位符：" + string.Join("、", unknown));
            }
        }

        /// <summary>
        /// Works in two passes: it collects replacements from the paragraph's concatenated run text
        /// and applies them, then turns any asset markers into inserted content.
        /// </summary>
        private void ProcessParagraph(Document document, Paragraph paragraph,
            IDictionary<string, string> scalarValues, ValtatoMaterialSet materials,
            string assetDirectory, ValtatoTemplateRenderResult result)
        {
            // Uses run text, not the paragraph's full text, so match offsets line up with the run
            // offsets that ReplaceRunText rebuilds.
            string text = ParagraphRunText(paragraph);
            if (!Placeholder.IsMatch(text)) return;

            var pendingAssets = new List<ValtatoPendingAssetAnchor>();
            var replacements = new List<ParagraphReplacement>();
            // cursor marks the end of the previous match; previousWasPdf means the last output was
            // a PDF with nothing visible since; hadPreviousAsset means this paragraph already
            // emitted an asset.
            int cursor = 0;
            bool previousWasPdf = false;
            bool hadPreviousAsset = false;
            bool unresolvedMaterial = false;

            foreach (Match match in Placeholder.Matches(text))
            {
                // Visible text between placeholders breaks PDF adjacency, so the next PDF gets its
                // own leading page break.
                if (!string.IsNullOrWhiteSpace(text.Substring(cursor, match.Index - cursor)))
                {
                    previousWasPdf = false;
                }
                string key = match.Groups[1].Value.Trim();
                string scalar;
                // A scalar value wins over a material with the same key.
                if (scalarValues.TryGetValue(key, out scalar))
                {
                    replacements.Add(new ParagraphReplacement
                    {
                        Index = match.Index,
                        Length = match.Length,
                        Text = scalar ?? ""
                    });
                    // An empty scalar keeps the PDF chain intact, so two PDFs separated only by a
                    // blank value share one page break.
                    if (!string.IsNullOrWhiteSpace(scalar)) previousWasPdf = false;
                    result.FilledPlaceholders.Add(key);
                    cursor = match.Index + match.Length;
                    continue;
                }
                IList<ValtatoMaterial> materialList;
                // A known material key with nothing to insert is blanked and flagged, so that its
                // section can become a cleanup candidate if the paragraph ends up empty.
                if (!materials.ByPlaceholder.TryGetValue(key, out materialList) ||
                    materialList.Count == 0)
                {
                    replacements.Add(new ParagraphReplacement
                    {
                        Index = match.Index, Length = match.Length, Text = ""
                    });
                    result.RemovedPlaceholders.Add(key);
                    unresolvedMaterial = true;
                    cursor = match.Index + match.Length;
                    continue;
                }

                // One key may expand to several materials, taken by Order; their markers are
                // concatenated in place of the single placeholder.
                var marker = new StringBuilder();
                foreach (ValtatoMaterial material in materialList.OrderBy(item => item.Order))
                {
                    // Downloads happen during the text pass, so if Fetch throws, this paragraph's
                    // runs are still unchanged.
                    ValtatoDownloadedAsset asset = _assets.Fetch(material, assetDirectory);
                    // The marker is letters plus 32 uppercase hex digits with no braces, so it
                    // never matches Placeholder and is unique for the document-wide search in
                    // IsolateMarkerRun.
                    string markerText = "AUTOBIDBJASSETANCHOR" +
                        Guid.NewGuid().ToString("N").ToUpperInvariant();
                    marker.Append(markerText);
                    // Records the adjacency state as it stood before this material, which later
                    // decides its page breaks.
                    pendingAssets.Add(new ValtatoPendingAssetAnchor
                    {
                        Marker = markerText,
                        Placeholder = key,
                        PreviousWasPdf = previousWasPdf,
                        HasPreviousAsset = hadPreviousAsset,
                        Asset = asset
                    });
                    // PDFs are also queued on the result for later processing.
                    if (asset.Kind == ValtatoAssetKind.Pdf) result.DeferredPdfs.Add(asset);
                    previousWasPdf = asset.Kind == ValtatoAssetKind.Pdf;
                    hadPreviousAsset = true;
                }
                replacements.Add(new ParagraphReplacement
                {
                    Index = match.Index,
                    Length = match.Length,
                    Text = marker.ToString()
                });
                result.FilledPlaceholders.Add(key);
                cursor = match.Index + match.Length;
            }

            // Applying from the highest index down keeps earlier offsets valid. With matches at 0
            // (length 8) and 20 (length 9), rewriting at 20 first leaves 0..8 untouched.
            foreach (ParagraphReplacement replacement in replacements
                .OrderByDescending(item => item.Index))
            {
                ReplaceRunText(paragraph, replacement.Index, replacement.Length,
                    replacement.Text);
            }

            // Text after replacement, used to decide whether the paragraph was left empty.
            string paragraphText = CleanNodeText(paragraph.GetText());
            if (pendingAssets.Count > 0)
            {
                for (int assetIndex = 0; assetIndex < pendingAssets.Count; assetIndex++)
                {
                    ValtatoPendingAssetAnchor pending = pendingAssets[assetIndex];
                    // Splits the marker into a run of its own so the builder inserts at exactly
                    // its position.
                    Run anchor = IsolateMarkerRun(document, pending.Marker);
                    var builder = new DocumentBuilder(document);
                    builder.MoveTo(anchor);
                    bool lastAsset = assetIndex == pendingAssets.Count - 1;

                    if (pending.Asset.Kind == ValtatoAssetKind.Pdf)
                    {
                        // A PDF that follows another PDF needs no leading break, because that PDF
                        // already ended with one; the anchor line then sits alone between two page
                        // breaks.
                        if (!pending.PreviousWasPdf) builder.InsertBreak(BreakType.PageBreak);
                        string pdfMarker = "AUTOBIDBJPDFANCHOR" +
                            Guid.NewGuid().ToString("N").ToUpperInvariant();
                        builder.Writeln(pdfMarker);
                        builder.InsertBreak(BreakType.PageBreak);
                        // Sequence is the anchor count before adding, so anchors are numbered 0,
                        // 1, 2 in insertion order.
                        result.PdfAnchors.Add(new ValtatoPdfAnchor
                        {
                            Marker = pdfMarker,
                            Placeholder = pending.Placeholder,
                            Sequence = result.PdfAnchors.Count,
                            Asset = pending.Asset
                        });
                    }
                    else
                    {
                        // Only an image that follows an earlier image starts a new page; the first
                        // asset stays on the current page, and after a PDF the trailing page break
                        // already suffices.
                        if (pending.HasPreviousAsset && !pending.PreviousWasPdf)
                        {
                            builder.InsertBreak(BreakType.PageBreak);
                        }
                        string caption = pending.Asset.Material == null
                            ? string.Empty
                            : pending.Asset.Material.DisplayName ?? string.Empty;
                        Paragraph captionParagraph = builder.CurrentParagraph;
                        // Keeps the caption and its image from being split across pages.
                        captionParagraph.ParagraphFormat.KeepTogether = true;
                        captionParagraph.ParagraphFormat.WidowControl = false;
                        if (!string.IsNullOrWhiteSpace(caption))
                        {
                            builder.Write(caption);
                            builder.InsertBreak(BreakType.LineBreak);
                        }
                        // The caption's estimated height is reserved from the image's height limit
                        // so the caption and image fit on one page.
                        double captionHeight = CaptionHeight(builder, caption);
                        InsertImageWithinPage(builder, pending.Asset.Path, captionHeight);
                        // Separates assets with a new paragraph but adds none after the last,
                        // avoiding a trailing empty paragraph.
                        if (!lastAsset) builder.Writeln();
                        if (!string.IsNullOrWhiteSpace(caption))
                        {
                            result.ExpectedImageNames.Add(caption);
                        }
                    }
                    // Removing the anchor run after insertion leaves only the inserted content.
                    anchor.Remove();
                }
                // Checks the whole document, because any marker still present means an asset was
                // never placed.
                if ((document.Range.Text ?? "").IndexOf("AUTOBIDBJASSETANCHOR",
                    StringComparison.Ordinal) >= 0)
                {
                    throw new ValtatoException("template", "BJ_TEMPLATE_ASSET_ANCHOR_REMAINING",
                        "One or more material anchors could not be replaced at their template position.");
                }
            }
            else if (IsEffectivelyEmpty(paragraphText))
            {
                // The section is taken before removal, since a detached paragraph no longer has an
                // ancestor; it is recorded only when an unresolved material caused the emptiness.
                Section ownerSection = unresolvedMaterial
                    ? paragraph.GetAncestor(NodeType.Section) as Section
                    : null;
                RemoveEmptyPlaceholderContainer(paragraph);
                if (ownerSection != null) result.EmptyMaterialSections.Add(ownerSection);
            }
        }

        /// <summary>
        /// Relies on each marker sitting inside one run, which holds because ReplaceRunText writes
        /// a whole value into a single run. For run "abcMARKERxyz", splitting at 3 gives "abc" and
        /// "MARKERxyz", and splitting at the marker length leaves "MARKER" and "xyz".
        /// </summary>
        private static Run IsolateMarkerRun(Document document, string marker)
        {
            foreach (Run run in document.GetChildNodes(NodeType.Run, true).Cast<Run>().ToList())
            {
                int offset = (run.Text ?? string.Empty).IndexOf(marker, StringComparison.Ordinal);
                if (offset < 0) continue;
                Run anchor = run;
                if (offset > 0) anchor = SplitRun(run, offset);
                if (anchor.Text.Length > marker.Length) SplitRun(anchor, marker.Length);
                anchor.Text = marker;
                return anchor;
            }
            throw new ValtatoException("template", "BJ_TEMPLATE_ASSET_ANCHOR_MISSING",
                "A material placeholder anchor disappeared before insertion.");
        }

        /// <summary>
        /// The deep clone keeps the run's formatting; the original keeps the prefix, the clone
        /// takes the suffix and is placed after it and returned. The run must have a parent.
        /// </summary>
        private static Run SplitRun(Run run, int position)
        {
            var suffix = (Run)run.Clone(true);
            suffix.Text = (run.Text ?? string.Empty).Substring(position);
            run.Text = (run.Text ?? string.Empty).Substring(0, position);
            run.ParentNode.InsertAfter(suffix, run);
            return suffix;
        }

        /// <summary>
        /// Concatenates in document order, the same order ReplaceRunText uses to assign offsets.
        /// </summary>
        private static string ParagraphRunText(Paragraph paragraph)
        {
            return string.Concat(paragraph.GetChildNodes(NodeType.Run, true)
                .Cast<Run>().Select(run => run.Text ?? string.Empty));
        }

        /// <summary>
        /// Maps a span of concatenated text back onto runs. The value goes into the first run so it
        /// takes that run's formatting, middle runs are blanked, and the last run keeps its suffix.
        /// For runs "ab{{", "na" and "me}}cd" with a match at 2 of length 8, the end is 10, so "ab"
        /// plus the value, "" and "cd" remain.
        /// </summary>
        private static void ReplaceRunText(Paragraph paragraph, int index, int length, string value)
        {
            var segments = new List<RunSegment>();
            int position = 0;
            foreach (Run run in paragraph.GetChildNodes(NodeType.Run, true).Cast<Run>())
            {
                string text = run.Text ?? string.Empty;
                // Empty runs get no segment, so no offset can resolve to a run with no text.
                if (text.Length == 0) continue;
                segments.Add(new RunSegment { Run = run, Start = position, Text = text });
                position += text.Length;
            }

            // checked raises an overflow instead of wrapping to a negative end.
            int end = checked(index + length);
            RunSegment first = segments.FirstOrDefault(segment =>
                segment.Start <= index && index < segment.Start + segment.Text.Length);
            RunSegment last = segments.FirstOrDefault(segment =>
                segment.Start < end && end <= segment.Start + segment.Text.Length);
            // Either lookup fails when the span lies outside the runs' text, for instance if the
            // runs changed after the offsets were taken.
            if (first == null || last == null)
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_RENDER_FAILED",
                    "The Valtato placeholder could not be mapped back to its formatted Word runs.");
            }

            int firstOffset = index - first.Start;
            int lastOffset = end - last.Start;
            string firstPrefix = first.Text.Substring(0, firstOffset);
            string lastSuffix = last.Text.Substring(lastOffset);
            if (first == last)
            {
                first.Run.Text = firstPrefix + value + lastSuffix;
                return;
            }
            first.Run.Text = firstPrefix + value;
            bool inside = false;
            foreach (RunSegment segment in segments)
            {
                if (segment == first) { inside = true; continue; }
                if (!inside) continue;
                if (segment == last)
                {
                    segment.Run.Text = lastSuffix;
                    break;
                }
                segment.Run.Text = "";
            }
        }

        /// <summary>
        /// Same as the overload below with no height reserved.
        /// </summary>
        internal static Shape InsertImageWithinPage(DocumentBuilder builder, string path)
        {
            return InsertImageWithinPage(builder, path, 0);
        }

        /// <summary>
        /// The limits are the page's text area, never below 1. For a 2000x1000 pixel image with
        /// limits 450 and 600, the scale is min(0.225, 0.6), giving 450x225. A 100x50 image scales
        /// up by 4.5 to the same size. The image is read only for its pixel size and disposed after
        /// insertion.
        /// </summary>
        internal static Shape InsertImageWithinPage(DocumentBuilder builder, string path,
            double reservedHeight)
        {
            using (Image image = Image.FromFile(path, true))
            {
                PageSetup pageSetup = builder.PageSetup;
                double maxWidth = Math.Max(1,
                    pageSetup.PageWidth - pageSetup.LeftMargin
                    - pageSetup.RightMargin - pageSetup.Gutter);
                double maxHeight = Math.Max(1,
                    pageSetup.PageHeight - pageSetup.TopMargin
                    - pageSetup.BottomMargin - Math.Max(0, reservedHeight));
                double[] displaySize = CalculateImageSize(
                    image.Width, image.Height, maxWidth, maxHeight);
                Shape shape = builder.InsertImage(path);
                shape.Width = displaySize[0];
                shape.Height = displaySize[1];
                shape.WrapType = WrapType.Inline;
                return shape;
            }
        }

        /// <summary>
        /// Estimates caption height for page fitting. For example, 20 CJK characters at 12 points
        /// measure 240, which is one line in a 450-wide area; with no spacing set, that gives
        /// max(18, line spacing) plus 8, so 26.
        /// </summary>
        private static double CaptionHeight(DocumentBuilder builder, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0;
            double fontSize = builder.Font.Size > 0 ? builder.Font.Size : 12;
            PageSetup pageSetup = builder.PageSetup;
            double availableWidth = Math.Max(1,
                pageSetup.PageWidth - pageSetup.LeftMargin
                - pageSetup.RightMargin - pageSetup.Gutter);
            // Conservative CJK estimate: ASCII glyphs are about half an EM,
            // while normal CJK glyphs are close to one EM.
            double width = text.Sum(character =>
                character <= 127 ? fontSize * 0.55 : fontSize);
            int lineCount = Math.Max(1, (int)Math.Ceiling(width / availableWidth));
            ParagraphFormat format = builder.ParagraphFormat;
            double lineHeight = Math.Max(fontSize * 1.5,
                format.LineSpacing > 0 ? format.LineSpacing : 0);
            return lineCount * lineHeight
                + Math.Max(0, format.SpaceBefore)
                + Math.Max(0, format.SpaceAfter)
                + 8;
        }

        /// <summary>
        /// Uses one scale for both axes so the aspect ratio is kept; non-positive inputs throw, and
        /// each result is at least 1.
        /// </summary>
        internal static double[] CalculateImageSize(int pixelWidth, int pixelHeight,
            double maximumWidth, double maximumHeight)
        {
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                throw new ArgumentOutOfRangeException("pixelWidth",
                    "Image dimensions must be positive.");
            }
            if (maximumWidth <= 0 || maximumHeight <= 0)
            {
                throw new ArgumentOutOfRangeException("maximumWidth",
                    "Image bounds must be positive.");
            }
            double scale = Math.Min(maximumWidth / pixelWidth,
                maximumHeight / pixelHeight);
            return new[]
            {
                Math.Max(1, pixelWidth * scale),
                Math.Max(1, pixelHeight * scale)
            };
        }

        /// <summary>
        /// Reopens a rendered DOCX, re-encodes the bytes of every image-bearing shape as PNG
        /// through CreateNormalizedBitmap, and saves to a separate path. Only image data changes,
        /// so iterating the live shape collection is unaffected.
        /// </summary>
        internal static void CreateNormalizedImageFallback(string sourceDocx, string outputDocx)
        {
            var document = new Document(sourceDocx);
            foreach (Shape shape in document.GetChildNodes(NodeType.Shape, true).Cast<Shape>())
            {
                if (!shape.HasImage || shape.ImageData == null ||
                    shape.ImageData.ImageBytes == null)
                {
                    continue;
                }
                using (var input = new MemoryStream(shape.ImageData.ImageBytes))
                using (Image original = Image.FromStream(input, true, true))
                using (Bitmap normalized = ValtatoAssetDownloader.CreateNormalizedBitmap(original))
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
        /// Removes rows with no visible text and no shapes, so image-only rows survive; a snapshot
        /// allows removal during the loop, and already-detached rows are skipped.
        /// </summary>
        private static void CleanupEmptyRows(Document document)
        {
            foreach (Row row in document.GetChildNodes(NodeType.Row, true)
                .Cast<Row>().ToList())
            {
                if (row.ParentNode == null) continue;
                if (IsEffectivelyEmpty(CleanNodeText(row.GetText())) &&
                    row.GetChildNodes(NodeType.Shape, true).Count == 0)
                {
                    row.Remove();
                }
            }
        }

        /// <summary>
        /// Keeps the first of each run of empty paragraphs and removes the rest. Only direct body
        /// paragraphs are walked, so a table between two empty paragraphs does not reset the flag.
        /// </summary>
        private static void CleanupConsecutiveEmptyParagraphs(Document document)
        {
            foreach (Section section in document.Sections)
            {
                foreach (Body body in section.GetChildNodes(NodeType.Body, true)
                    .Cast<Body>().ToList())
                {
                    bool previousEmpty = false;
                    foreach (Paragraph paragraph in body.Paragraphs.Cast<Paragraph>().ToList())
                    {
                        bool empty = IsEffectivelyEmpty(CleanNodeText(paragraph.GetText())) &&
                            paragraph.GetChildNodes(NodeType.Shape, true).Count == 0;
                        if (empty && previousEmpty && paragraph.ParentNode != null)
                        {
                            paragraph.Remove();
                        }
                        previousEmpty = empty;
                    }
                }
            }
        }

        /// <summary>
        /// Several paragraphs may report the same section, hence Distinct. The only remaining
        /// section is never removed, and only the body is inspected, not headers or footers.
        /// </summary>
        private static void CleanupEmptyMaterialSections(Document document,
            IEnumerable<Section> candidates)
        {
            // This cleanup only receives sections whose explicit template
            // material placeholder could not be resolved. It does not try to
            // infer "material pages" from surrounding prose, so static
            // clauses, signatures and ordinary declarations are untouchable.
            foreach (Section section in (candidates ?? Enumerable.Empty<Section>())
                .Distinct().ToList())
            {
                if (section.ParentNode == null) continue;
                if (document.Sections.Count <= 1) continue;
                string bodyText = CleanNodeText(section.Body.GetText());
                if (IsEffectivelyEmpty(bodyText) &&
                    section.Body.GetChildNodes(NodeType.Shape, true).Count == 0)
                {
                    section.Remove();
                }
            }
        }

        /// <summary>
        /// Runs after all replacement; a scalar value that itself contains "{{x}}" would also make
        /// it fail.
        /// </summary>
        internal static void EnsureNoPlaceholders(Document document)
        {
            var remaining = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Match match in Placeholder.Matches(document.Range.Text ?? ""))
            {
                remaining.Add(match.Groups[1].Value.Trim());
            }
            if (remaining.Count > 0)
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_PLACEHOLDER_REMAINING",
                    "渲染后仍有占位符：" + string.Join("、", remaining));
            }
        }

        /// <summary>
        /// Each anchor must be non-null, carry a marker and a PDF asset, be unique, and appear
        /// exactly once after the previous anchor, so the list order matches document order. A null
        /// document gives empty text, so any listed anchor then fails as missing.
        /// </summary>
        internal static void ValidatePdfAnchors(Document document,
            IList<ValtatoPdfAnchor> anchors)
        {
            string text = document == null ? string.Empty : document.Range.Text ?? string.Empty;
            int previousOffset = -1;
            var expected = new HashSet<string>(StringComparer.Ordinal);
            foreach (ValtatoPdfAnchor anchor in anchors ?? new List<ValtatoPdfAnchor>())
            {
                if (anchor == null || string.IsNullOrWhiteSpace(anchor.Marker) ||
                    anchor.Asset == null || anchor.Asset.Kind != ValtatoAssetKind.Pdf ||
                    !expected.Add(anchor.Marker))
                {
                    throw new ValtatoException("template", "BJ_TEMPLATE_PDF_ANCHOR_INVALID",
                        "PDF material anchor metadata is invalid.");
                }
                int first = text.IndexOf(anchor.Marker, StringComparison.Ordinal);
                int last = text.LastIndexOf(anchor.Marker, StringComparison.Ordinal);
                if (first < 0 || first != last || first <= previousOffset)
                {
                    throw new ValtatoException("template", "BJ_TEMPLATE_PDF_ANCHOR_INVALID",
                        "PDF material anchors are missing, duplicated or out of MQTT order: " +
                        anchor.Placeholder);
                }
                previousOffset = first;
            }
            // Counts every marker-shaped string, so an anchor present in the text with no matching
            // record also fails.
            int actual = Regex.Matches(text, "AUTOBIDBJPDFANCHOR[A-F0-9]{32}",
                RegexOptions.CultureInvariant).Count;
            if (actual != expected.Count)
            {
                throw new ValtatoException("template", "BJ_TEMPLATE_PDF_ANCHOR_UNKNOWN",
                    "The rendered DOCX contains an unaudited PDF anchor.");
            }
        }

        /// <summary>
        /// Strips the paragraph-end, cell-end and page-break control characters found in node text
        /// before the emptiness test.
        /// </summary>
        private static string CleanNodeText(string value)
        {
            return (value ?? "").Replace("\r", "").Replace("\a", "").Replace("\f", "").Trim();
        }

        /// <summary>
        /// Text made only of whitespace, including no-break spaces, counts as empty.
        /// </summary>
        private static bool IsEffectivelyEmpty(string value)
        {
            return string.IsNullOrWhiteSpace((value ?? "").Replace("\u00A0", ""));
        }

        /// <summary>
        /// Index and Length are offsets in the paragraph's concatenated run text.
        /// </summary>
        private sealed class ParagraphReplacement
        {
            public int Index;
            public int Length;
            public string Text;
        }

        /// <summary>
        /// Start is the run's offset in the concatenated text; Text is its content at the time of
        /// the scan.
        /// </summary>
        private sealed class RunSegment
        {
            public Run Run;
            public int Start;
            public string Text;
        }
    }

    /// <summary>
    /// Holds the address, status code and raw bytes of an HTTP response.
    /// </summary>
    internal sealed class ValtatoHttpResponse
    {
        internal Uri Uri;
        internal System.Net.HttpStatusCode StatusCode;
        internal byte[] Body;
        /// <summary>
        /// Decodes the body as UTF-8; a null body yields an empty string.
        /// </summary>
        internal string Text
        {
            get { return Encoding.UTF8.GetString(Body ?? new byte[0]); }
        }
    }
}
