/*
 * Fills a Word template with bid data and turns it into a PDF. Generate loads the fill data,
 * copies the template into a per-project output folder next to a JSON dump of that data, edits the
 * copy's XML in place through System.IO.Packaging, and then converts it with Aspose.Words.
 * Rendering walks each paragraph of the main document part and of every header and footer part. It
 * replaces {{key}} placeholders first where one sits inside a single text node, then where Word
 * has split one across runs. Depending on which name set the key belongs to, a value becomes plain
 * text, an inline picture sized to the page's content area, or a list of named documents with
 * pictures, and failures surface as GenPdfException with a short code such as TEMPLATE_NOT_FOUND,
 * RENDER_FAILED or PDF_CONVERT_FAILED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// Apart from the static drawing id counter, all state is the readonly base directory, download
    /// delegate and serializer set at construction. Each render keeps its downloaded images in a
    /// temp folder of its own.
    /// </summary>
    internal sealed class BrareliaPdfGenerator
    {
        /// <summary>
        /// Each remote image gets this many download tries before IMAGE_DOWNLOAD_FAILED is thrown;
        /// the same number appears in the retry log and in the error text.
        /// </summary>
        internal const int MaximumImageDownloadAttempts = 3;
        /// <summary>
        /// English Metric Units per twip: 914400 EMU per inch divided by 1440 twips per inch gives
        /// 635. This is the factor CalculatePageContentExtent uses to turn section sizes into
        /// drawing sizes.
        /// </summary>
        private const long EmusPerTwip = 635L;
        /// <summary>
        /// Fallback page size and margins, in twips. Each one is used on its own when a section
        /// lacks that pgSz or pgMar attribute or its value does not parse.
        /// </summary>
        private const long DefaultPageWidthTwips = 11906L;
        private const long DefaultPageHeightTwips = 16838L;
        private const long DefaultMarginTwips = 1440L;
        /// <summary>
        /// Seed for wp:docPr ids, taken from the clock's tick count masked to 31 bits so it starts
        /// non-negative. CreateImageRun bumps it with Interlocked.Increment, so successive pictures
        /// from any call or thread get consecutive ids.
        /// </summary>
        private static int _docPrIdSeed = (int)(DateTime.Now.Ticks & 0x7fffffff);

        /// <summary>
        /// Root passed to RuntimePaths.ResolveRuntimeRelativePath when an image value is a relative
        /// path.
        /// </summary>
        private readonly string _baseDir;
        /// <summary>
        /// Called as (url, targetPath) to fetch a remote image to disk. Each exception it throws
        /// counts as one failed attempt in ResolveImagePath.
        /// </summary>
        private readonly Action<string, string> _downloadFile;

        /// <summary>
        /// Uses the WebClient-based DownloadFile below for remote images.
        /// </summary>
        public BrareliaPdfGenerator(string baseDir)
            : this(baseDir, DownloadFile)
        {
        }

        /// <summary>
        /// Lets the caller supply the image downloader. A null delegate is rejected here, while
        /// baseDir is stored as given.
        /// </summary>
        internal BrareliaPdfGenerator(string baseDir, Action<string, string> downloadFile)
        {
            _baseDir = baseDir;
            _downloadFile = downloadFile ?? throw new ArgumentNullException(nameof(downloadFile));
        }
        /// <summary>
        /// Parses the fill-data file and writes tb_fill_data.json. ScalarToString also uses it to
        /// turn dictionary or array values into JSON text.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        /// <summary>
        /// Order matters here. The output folder is created and all three output paths are probed
        /// for locks before anything is written, so a locked PDF fails with OUTPUT_FILE_LOCKED
        /// before the JSON or DOCX is touched. Only the copied DOCX is edited; the template path is
        /// read, never opened for writing.
        /// </summary>
        public GenPdfResult Generate(GenPdfRequest request)
        {
            Logger.Info("Mode: service gen-pdf.");

            // Runs first because it may replace request.Data, and both the JSON dump and the
            // rendering read that value.
            LoadFillData(request);
            var templatePath = ResolveTemplatePath(request);
            // The project name becomes both the folder name and part of the DOCX file name, so
            // characters invalid in file names are replaced first.
            var projectName = SanitizeFileName(request.ResolveProjectName());
            var projectDir = Path.Combine(request.OutputDir, projectName);

            try
            {
                Directory.CreateDirectory(projectDir);
            }
            catch (Exception ex)
            {
                throw new GenPdfException("OUTPUT_DIR_INVALID", "Failed to create output directory: " + projectDir, ex);
            }

            var jsonFile = Path.Combine(projectDir, "tb_fill_data.json");
            var docxFile = Path.Combine(projectDir, "投标文件_" + projectName + ".docx");
            // ChangeExtension keeps the DOCX's folder and base name, so the PDF sits beside it
            // with only the extension changed.
            var pdfFile = Path.ChangeExtension(docxFile, ".pdf");

            // An existing file that another process holds open fails here with OUTPUT_FILE_LOCKED.
            // Files that do not exist yet pass.
            EnsureOutputFileWritable(jsonFile);
            EnsureOutputFileWritable(docxFile);
            EnsureOutputFileWritable(pdfFile);

            // Saves the data as it stands after LoadFillData has resolved it, which is exactly
            // what rendering will use.
            File.WriteAllText(jsonFile, _serializer.Serialize(request.Data), Encoding.UTF8);

            try
            {
                // Overwrites any DOCX from an earlier run, so rendering starts from a fresh
                // template copy. An IOException, such as the file being open elsewhere, maps to
                // OUTPUT_FILE_LOCKED.
                File.Copy(templatePath, docxFile, true);
            }
            catch (IOException ex)
            {
                throw new GenPdfException("OUTPUT_FILE_LOCKED", "Output DOCX is locked by another process: " + docxFile, ex);
            }

            // Edits the copied DOCX in place. The package is closed when this returns, so the
            // conversion below reads the saved result.
            RenderDocxWithOpenXml(docxFile, request.Data);

            ConvertDocxToPdfWithAspose(
                docxFile,
                pdfFile);

            // Success is set only after this check, so a returned result points at a PDF file that
            // exists.
            if (!File.Exists(pdfFile))
            {
                throw new GenPdfException("PDF_CONVERT_FAILED", "PDF was not generated: " + pdfFile);
            }

            return new GenPdfResult
            {
                Success = true,
                ProjectName = projectName,
                JsonFile = jsonFile,
                DocxFile = docxFile,
                PdfFile = pdfFile
            };
        }

        /// <summary>
        /// When a fill-data file is named, it replaces whatever request.Data held.
        /// JavaScriptSerializer yields a dictionary for a JSON object and an object[] for an array.
        /// An array is accepted only when its first element is an object, and any later elements
        /// are ignored. Any other shape, such as a number or an array of strings, fails with
        /// INVALID_JSON.
        /// </summary>
        private void LoadFillData(GenPdfRequest request)
        {
            if (!string.IsNullOrWhiteSpace(request.FillDataFile))
            {
                if (!File.Exists(request.FillDataFile))
                {
                    throw new GenPdfException("DATA_NOT_FOUND", "fill-data-file not found: " + request.FillDataFile);
                }

                var raw = _serializer.DeserializeObject(File.ReadAllText(request.FillDataFile, Encoding.UTF8));
                if (raw is IDictionary<string, object> objData)
                {
                    request.Data = objData;
                    return;
                }
                if (raw is object[] arr && arr.Length > 0 && arr[0] is IDictionary<string, object> arrData)
                {
                    request.Data = arrData;
                    return;
                }
                throw new GenPdfException("INVALID_JSON", "fill-data-file must contain an object or single-object array.");
            }

            // With no file and no data, an empty dictionary is used so rendering can still run.
            // Every placeholder then matches no key and stays as written.
            if (request.Data == null)
            {
                request.Data = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Only checks that the template file exists; the path is then used as given.
        /// </summary>
        private string ResolveTemplatePath(GenPdfRequest request)
        {
            var path = request.TemplateFile;
            if (!File.Exists(path))
            {
                throw new GenPdfException("TEMPLATE_NOT_FOUND", "Template not found: " + path);
            }

            return path;
        }

        /// <summary>
        /// Opens the DOCX as an OPC package for reading and writing and edits its XML parts;
        /// changes are written back when the package is disposed at the end of the using block.
        /// Image bounds read from the main document's last section serve as the fallback for parts
        /// that have no section properties of their own.
        /// </summary>
        internal void RenderDocxWithOpenXml(string docxPath, IDictionary<string, object> data)
        {
            // A fresh GUID-named folder per call keeps downloaded images from different renders
            // apart. The finally block removes it.
            var imageTempDir = Path.Combine(Path.GetTempPath(), "AutoBidGenPdfImages_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(imageTempDir);

            try
            {
                using (var package = Package.Open(docxPath, FileMode.Open, FileAccess.ReadWrite))
                {
                    var defaultImageBounds = ReadDefaultImageBounds(package);
                    // The main document part is processed first, then each header and footer part.
                    ProcessXmlPart(package, new Uri("/word/document.xml", UriKind.Relative), data, imageTempDir, defaultImageBounds);

                    // The parts are copied into a list first because AddImagePart creates new
                    // media parts while this loop runs. Without the copy, the collection being
                    // enumerated would change.
                    foreach (var part in new List<PackagePart>(package.GetParts()))
                    {
                        var uri = part.Uri.ToString();
                        // Matches part names such as header1.xml or footer2.xml by prefix,
                        // ignoring case.
                        if (uri.StartsWith("/word/header", StringComparison.OrdinalIgnoreCase)
                            || uri.StartsWith("/word/footer", StringComparison.OrdinalIgnoreCase))
                        {
                            ProcessXmlPart(package, part.Uri, data, imageTempDir, defaultImageBounds);
                        }
                    }
                }
            }
            catch (GenPdfException)
            {
                // Coded errors from inner steps, such as IMAGE_DOWNLOAD_FAILED or IMAGE_INVALID,
                // pass through unchanged. Anything else becomes RENDER_FAILED.
                throw;
            }
            catch (Exception ex)
            {
                throw new GenPdfException("RENDER_FAILED", "OpenXML render failed.", ex);
            }
            finally
            {
                // Cleanup failures are ignored so they cannot replace the render result or its
                // exception.
                try { Directory.Delete(imageTempDir, true); } catch { }
            }
        }

        /// <summary>
        /// Missing parts are skipped. Whitespace is preserved on load and formatting is disabled on
        /// save, so the spacing inside w:t text is not altered. The part is rewritten only when at
        /// least one paragraph changed.
        /// </summary>
        private void ProcessXmlPart(Package package, Uri partUri, IDictionary<string, object> data, string imageTempDir, ImageBounds defaultImageBounds)
        {
            if (!package.PartExists(partUri))
            {
                return;
            }

            var part = package.GetPart(partUri);
            XDocument document;
            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
            }

            var w = (XNamespace)"http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var changed = false;
            // The paragraph list is copied because replacements add and remove runs in the live
            // tree. Image bounds are resolved per paragraph, since different sections may have
            // different page sizes.
            foreach (var paragraph in new List<XElement>(document.Descendants(w + "p")))
            {
                var imageBounds = ResolveImageBounds(document, paragraph, w, defaultImageBounds);
                changed |= ReplaceParagraphPlaceholders(package, part, paragraph, data, imageTempDir, w, imageBounds);
            }

            if (changed)
            {
                using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
                {
                    document.Save(stream, SaveOptions.DisableFormatting);
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first pass handles placeholders that lie wholly inside one w:t:
        /// the whole run is replaced by the runs BuildNodeReplacements returns, and runs with no
        /// known key are left alone. The second pass repeats ReplaceSplitPlaceholderOnce for
        /// placeholders whose text is spread over several runs, such as '{{na' in one run and
        /// 'me}}' in the next.
        /// </summary>
        private bool ReplaceParagraphPlaceholders(Package package, PackagePart ownerPart, XElement paragraph, IDictionary<string, object> data, string imageTempDir, XNamespace w, ImageBounds imageBounds)
        {
            var changed = false;
            foreach (var textNode in new List<XElement>(paragraph.Descendants(w + "t")))
            {
                var original = textNode.Value ?? "";
                if (original.IndexOf("{{", StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                var run = textNode.Parent;
                // Only text nodes that are direct children of a w:r are rewritten, because
                // replacement works by inserting sibling runs.
                if (run == null || run.Name != w + "r")
                {
                    continue;
                }
                var replacements = BuildNodeReplacements(package, ownerPart, original, data, imageTempDir, w, run, imageBounds);
                if (replacements == null)
                {
                    continue;
                }
                foreach (var replacement in replacements)
                {
                    // The replacement runs go before the original run in order, and the original
                    // run is then dropped.
                    run.AddBeforeSelf(replacement);
                }
                run.Remove();
                changed = true;
            }

            // int.MaxValue makes the first search start at offset 0. Each successful replacement
            // lowers it to the number of characters left after the placeholder, so later searches
            // skip text that was just inserted.
            var remaining = int.MaxValue;
            while (ReplaceSplitPlaceholderOnce(package, ownerPart, paragraph, data, imageTempDir, w, imageBounds, ref remaining))
            {
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Replaces one placeholder per call, using the paragraph's concatenated run text, and
        /// returns false when none is left. The search starts at fullText.Length - remaining. For
        /// 'ab{{x}}cd' the placeholder spans 2 to 7, so remaining becomes 2. If x becomes 'VAL',
        /// the new text 'abVALcd' is searched from 7 - 2 = 5, so only 'cd' is scanned and an
        /// inserted value containing braces is not read as a placeholder.
        /// </summary>
        private bool ReplaceSplitPlaceholderOnce(
            Package package,
            PackagePart ownerPart,
            XElement paragraph,
            IDictionary<string, object> data,
            string imageTempDir,
            XNamespace w,
            ImageBounds imageBounds,
            ref int remaining)
        {
            string fullText;
            var segments = BuildTextSegments(paragraph, w, out fullText);
            if (segments.Count == 0 || fullText.IndexOf("{{", StringComparison.Ordinal) < 0)
            {
                return false;
            }

            var placeholder = FindNextPlaceholder(fullText, Math.Max(0, fullText.Length - remaining), data);
            if (placeholder == null)
            {
                return false;
            }

            var start = placeholder.Index;
            var end = placeholder.Index + placeholder.Placeholder.Length;
            TextSegment startSegment = null;
            TextSegment endSegment = null;

            // Finds the first and last segments that overlap the range [start, end). A segment
            // ending exactly at start, or beginning exactly at end, lies outside it.
            foreach (var segment in segments)
            {
                var segmentStart = segment.Start;
                var segmentEnd = segment.Start + segment.Text.Length;
                if (segmentEnd <= start || segmentStart >= end)
                {
                    continue;
                }
                if (startSegment == null)
                {
                    startSegment = segment;
                }
                endSegment = segment;
            }

            if (startSegment == null || endSegment == null)
            {
                return false;
            }
            remaining = fullText.Length - end;

            // prefix is the start segment's text before the placeholder, and suffix is the end
            // segment's text after it. Both are kept, while the placeholder's own characters are
            // dropped.
            var prefix = startSegment.Text.Substring(0, Math.Max(0, start - startSegment.Start));
            var suffixIndex = Math.Max(0, end - endSegment.Start);
            var suffix = suffixIndex < endSegment.Text.Length ? endSegment.Text.Substring(suffixIndex) : "";
            // A null or whitespace value leaves a single space so the surrounding text does not
            // run together. xml:space=preserve keeps that space and any edge spaces of the prefix
            // and suffix.
            if (IsNullOrBlankScalar(placeholder.Value))
            {
                startSegment.TextNode.Value = prefix + " " + suffix;
                startSegment.TextNode.SetAttributeValue(XNamespace.Xml + "space", "preserve");
            }
            else if (OtherRequiredDocumentFieldNames.Contains(placeholder.Key))
            {
                // List-type keys: the start run keeps only the prefix and the generated runs are
                // chained after it in order. The suffix goes into a new run styled like the end
                // run. This set is tested before ImageFieldNames, so a key in both sets takes this
                // path.
                startSegment.TextNode.Value = prefix;
                startSegment.TextNode.SetAttributeValue(XNamespace.Xml + "space", "preserve");
                var insertAfter = startSegment.Run;
                var replacements = BuildOtherRequiredDocumentRuns(package, ownerPart, placeholder.Value, imageTempDir, w, startSegment.Run, imageBounds);
                foreach (var replacement in replacements)
                {
                    insertAfter.AddAfterSelf(replacement);
                    insertAfter = replacement;
                }
                if (suffix.Length > 0)
                {
                    var suffixRun = CreateTextRun(suffix, w, endSegment.Run);
                    insertAfter.AddAfterSelf(suffixRun);
                }
            }
            else if (ImageFieldNames.Contains(placeholder.Key))
            {
                // Image keys: an empty value just removes the placeholder. A path or URL that
                // resolves to an existing file adds one picture run; otherwise a warning is logged
                // and nothing is inserted.
                var imagePathValue = ScalarToString(placeholder.Value);
                startSegment.TextNode.Value = prefix;
                startSegment.TextNode.SetAttributeValue(XNamespace.Xml + "space", "preserve");
                var imageInsertAfter = startSegment.Run;
                if (!string.IsNullOrWhiteSpace(imagePathValue))
                {
                    var imagePath = ResolveImagePath(imagePathValue, imageTempDir, placeholder.Key);
                    if (!string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath))
                    {
                        var imageRun = BuildImageRun(package, ownerPart, imagePath, placeholder.Key, startSegment.Run, imageBounds);
                        imageInsertAfter.AddAfterSelf(imageRun);
                        imageInsertAfter = imageRun;
                    }
                    else
                    {
                        Logger.Warn("Image field skipped because image was not found: " + placeholder.Key + " => " + imagePathValue);
                    }
                }
                if (suffix.Length > 0)
                {
                    var suffixRun = CreateTextRun(suffix, w, endSegment.Run);
                    imageInsertAfter.AddAfterSelf(suffixRun);
                }
            }
            else
            {
                // Any other key is written as text into the start node, so the whole placeholder
                // collapses into one run carrying the start run's formatting.
                var valueStr = ScalarToString(placeholder.Value);
                startSegment.TextNode.Value = prefix + valueStr + suffix;
                startSegment.TextNode.SetAttributeValue(XNamespace.Xml + "space", "preserve");
            }

            // Empties the text of every segment after the start segment, up to and including the
            // end segment, which removes the rest of the placeholder while the runs themselves
            // stay. When start and end are the same segment, nothing is cleared.
            var afterStartSegment = false;
            foreach (var segment in segments)
            {
                if (ReferenceEquals(segment, startSegment))
                {
                    afterStartSegment = !ReferenceEquals(startSegment, endSegment);
                    continue;
                }
                if (!afterStartSegment)
                {
                    continue;
                }
                segment.TextNode.Value = "";
                if (ReferenceEquals(segment, endSegment))
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects, in document order, the non-empty w:t nodes that sit directly in a w:r,
        /// recording each one's offset in the concatenated text. For runs holding 'Hello ' and
        /// '{{name}}', fullText is 'Hello {{name}}' and the second segment starts at 6.
        /// </summary>
        private static List<TextSegment> BuildTextSegments(XElement paragraph, XNamespace w, out string fullText)
        {
            var textNodes = new List<XElement>(paragraph.Descendants(w + "t"));
            var segments = new List<TextSegment>();
            var sb = new StringBuilder();
            foreach (var textNode in textNodes)
            {
                var run = textNode.Parent;
                if (run == null || run.Name != w + "r")
                {
                    continue;
                }
                var value = textNode.Value ?? "";
                if (value.Length == 0)
                {
                    continue;
                }
                segments.Add(new TextSegment
                {
                    TextNode = textNode,
                    Run = run,
                    Start = sb.Length,
                    Text = value
                });
                sb.Append(value);
            }
            fullText = sb.ToString();
            return segments;
        }

        /// <summary>
        /// Scans for '{{' from startIndex and pairs it with the next '}}'. A match counts only when
        /// the whole placeholder is at most 120 characters and its trimmed inner text is a data
        /// key; otherwise the scan resumes two characters after that '{{'. For '{{a {{b}}', the
        /// first candidate key 'a {{b' is unknown, so the next try finds '{{b}}' at offset 4.
        /// </summary>
        private PlaceholderMatch FindNextPlaceholder(string text, int startIndex, IDictionary<string, object> data)
        {
            var pos = startIndex;
            while (pos < text.Length)
            {
                var start = text.IndexOf("{{", pos, StringComparison.Ordinal);
                if (start < 0)
                {
                    return null;
                }
                var end = text.IndexOf("}}", start + 2, StringComparison.Ordinal);
                if (end < 0)
                {
                    return null;
                }

                var placeholderLength = end + 2 - start;
                if (placeholderLength <= 120)
                {
                    // Spaces inside the braces are ignored, so '{{ name }}' and '{{name}}' both
                    // look up 'name'. Placeholder keeps the exact text, because its length sets
                    // where the replaced range ends.
                    var key = text.Substring(start + 2, end - start - 2).Trim();
                    if (data.TryGetValue(key, out var value))
                    {
                        return new PlaceholderMatch
                        {
                            Key = key,
                            Value = value,
                            Placeholder = text.Substring(start, placeholderLength),
                            Index = start
                        };
                    }
                }

                pos = start + 2;
            }
            return null;
        }

        /// <summary>
        /// Splits one text node's text into a list of runs, each copying styleSourceRun's
        /// properties: plain text between placeholders, and each known placeholder turned into
        /// text, a picture or a document list. Unknown or over-long placeholders are copied back
        /// literally and scanning resumes after their '}}'. An unmatched '{{' ends the scan,
        /// keeping the rest as text. Returns null when no key matched, so the caller leaves the run
        /// untouched.
        /// </summary>
        private List<XElement> BuildNodeReplacements(Package package, PackagePart ownerPart, string text, IDictionary<string, object> data, string imageTempDir, XNamespace w, XElement styleSourceRun, ImageBounds imageBounds)
        {
            var runs = new List<XElement>();
            var replaced = false;
            var cursor = 0;
            while (cursor < text.Length)
            {
                var start = text.IndexOf("{{", cursor, StringComparison.Ordinal);
                if (start < 0)
                {
                    AddTextRunIfNeeded(runs, text.Substring(cursor), w, styleSourceRun);
                    break;
                }

                var end = text.IndexOf("}}", start + 2, StringComparison.Ordinal);
                if (end < 0)
                {
                    AddTextRunIfNeeded(runs, text.Substring(cursor), w, styleSourceRun);
                    break;
                }

                AddTextRunIfNeeded(runs, text.Substring(cursor, start - cursor), w, styleSourceRun);
                var placeholderLength = end + 2 - start;
                var key = text.Substring(start + 2, end - start - 2).Trim();
                if (placeholderLength <= 120 && data.TryGetValue(key, out var value))
                {
                    if (IsNullOrBlankScalar(value))
                    {
                        AddTextRunIfNeeded(runs, " ", w, styleSourceRun);
                    }
                    else if (OtherRequiredDocumentFieldNames.Contains(key))
                    {
                        runs.AddRange(BuildOtherRequiredDocumentRuns(package, ownerPart, value, imageTempDir, w, styleSourceRun, imageBounds));
                    }
                    else if (ImageFieldNames.Contains(key))
                    {
                        var imageValue = ScalarToString(value);
                        if (!string.IsNullOrWhiteSpace(imageValue))
                        {
                            var imagePath = ResolveImagePath(imageValue, imageTempDir, key);
                            if (!string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath))
                            {
                                runs.Add(BuildImageRun(package, ownerPart, imagePath, key, styleSourceRun, imageBounds));
                            }
                            else
                            {
                                Logger.Warn("Image field skipped because image was not found: " + key + " => " + imageValue);
                            }
                        }
                    }
                    else
                    {
                        var strVal = ScalarToString(value);
                        AddTextRunIfNeeded(runs, strVal, w, styleSourceRun);
                    }
                    // Set for every matched key, including image keys that produced no run, so the
                    // placeholder still disappears.
                    replaced = true;
                }
                else
                {
                    AddTextRunIfNeeded(runs, text.Substring(start, placeholderLength), w, styleSourceRun);
                }

                cursor = end + 2;
            }

            if (!replaced)
            {
                return null;
            }
            return runs;
        }

        /// <summary>
        /// Turns a document-list value into runs. For two items that both have a name and a url,
        /// the order is name, break, picture, break, break, name, break, picture, so items are
        /// separated by a blank line. An item whose picture cannot be found keeps its name and logs
        /// a warning. An empty list, or items that together produced no run, yield the single fixed
        /// fallback text.
        /// </summary>
        private List<XElement> BuildOtherRequiredDocumentRuns(Package package, PackagePart ownerPart, object rawValue, string imageTempDir, XNamespace w, XElement styleSourceRun, ImageBounds imageBounds)
        {
            var items = ParseOtherRequiredDocuments(rawValue);
            var runs = new List<XElement>();
            if (items.Count == 0)
            {
                runs.Add(CreateTextRun("不需要", w, styleSourceRun));
                return runs;
            }

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (i > 0)
                {
                    runs.Add(CreateBreakRun(w, styleSourceRun));
                }
                if (!string.IsNullOrWhiteSpace(item.Name))
                {
                    runs.Add(CreateTextRun(item.Name, w, styleSourceRun));
                    runs.Add(CreateBreakRun(w, styleSourceRun));
                }
                if (!string.IsNullOrWhiteSpace(item.Url))
                {
                    // The item's name, or a fixed key when it has none, labels the download in log
                    // and error messages.
                    var imagePath = ResolveImagePath(item.Url, imageTempDir, string.IsNullOrWhiteSpace(item.Name) ? "other_required_documents" : item.Name);
                    if (!string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath))
                    {
                        runs.Add(BuildImageRun(package, ownerPart, imagePath, item.Name, styleSourceRun, imageBounds));
                    }
                    else
                    {
                        Logger.Warn("Other required document image skipped because image was not found: " + item.Name + " => " + item.Url);
                    }
                }
                if (i < items.Count - 1)
                {
                    runs.Add(CreateBreakRun(w, styleSourceRun));
                }
            }

            if (runs.Count == 0)
            {
                runs.Add(CreateTextRun("不需要", w, styleSourceRun));
            }
            return runs;
        }

        /// <summary>
        /// Accepts three shapes. Null gives no items. A string gives one name-only item, unless it
        /// is blank or equals the fixed fallback text that BuildOtherRequiredDocumentRuns emits for
        /// an empty list. Any other enumerable yields one item per dictionary element. Strings are
        /// checked first because a string is itself IEnumerable and would otherwise be walked
        /// character by character.
        /// </summary>
        private static List<OtherRequiredDocument> ParseOtherRequiredDocuments(object rawValue)
        {
            var result = new List<OtherRequiredDocument>();
            if (rawValue == null)
            {
                return result;
            }

            if (rawValue is string text)
            {
                var trimmed = text.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed) && !string.Equals(trimmed, "不需要", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(new OtherRequiredDocument { Name = trimmed });
                }
                return result;
            }

            var list = rawValue as IEnumerable;
            if (list == null)
            {
                return result;
            }

            foreach (var item in list)
            {
                var dict = item as IDictionary<string, object>;
                if (dict == null)
                {
                    continue;
                }

                // The name and the URL each take the first non-blank of several alternative keys;
                // for example, an item with an empty 'name' and a set 'title' uses the title. An
                // element with neither a name nor a URL is dropped.
                var name = FirstNonEmpty(
                    GetDictionaryString(dict, "name"),
                    GetDictionaryString(dict, "title"),
                    GetDictionaryString(dict, "cert_name"));
                var url = FirstNonEmpty(
                    GetDictionaryString(dict, "url"),
                    GetDictionaryString(dict, "oss_path"),
                    GetDictionaryString(dict, "path"),
                    GetDictionaryString(dict, "file_url"));
                if (!string.IsNullOrWhiteSpace(name) || !string.IsNullOrWhiteSpace(url))
                {
                    result.Add(new OtherRequiredDocument { Name = name, Url = url });
                }
            }
            return result;
        }

        /// <summary>
        /// Skips null or empty text so that no empty runs are produced; a single space still gets a
        /// run.
        /// </summary>
        private static void AddTextRunIfNeeded(List<XElement> runs, string value, XNamespace w, XElement styleSourceRun)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            runs.Add(CreateTextRun(value, w, styleSourceRun));
        }

        /// <summary>
        /// Copies the style source's run properties, if it has any, so the inserted text keeps the
        /// placeholder's formatting. The copy is a new element, so the source run is unchanged.
        /// </summary>
        private static XElement CreateTextRun(string value, XNamespace w, XElement styleSourceRun)
        {
            var run = new XElement(w + "r");
            var props = styleSourceRun == null ? null : styleSourceRun.Element(w + "rPr");
            if (props != null)
            {
                run.Add(new XElement(props));
            }
            run.Add(new XElement(w + "t",
                new XAttribute(XNamespace.Xml + "space", "preserve"),
                value ?? ""));
            return run;
        }

        /// <summary>
        /// A run holding only a line break, styled like the source run.
        /// </summary>
        private static XElement CreateBreakRun(XNamespace w, XElement styleSourceRun)
        {
            var run = new XElement(w + "r");
            var props = styleSourceRun == null ? null : styleSourceRun.Element(w + "rPr");
            if (props != null)
            {
                run.Add(new XElement(props));
            }
            run.Add(new XElement(w + "br"));
            return run;
        }

        /// <summary>
        /// Returns the bounds of the main document's last section, or the fixed defaults when the
        /// part or its section properties are absent. Passing a null paragraph makes
        /// ResolveImageBounds choose the last section.
        /// </summary>
        private static ImageBounds ReadDefaultImageBounds(Package package)
        {
            var w = (XNamespace)"http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var fallback = CreateImageBounds(null, w);
            var documentUri = new Uri("/word/document.xml", UriKind.Relative);
            if (!package.PartExists(documentUri))
            {
                return fallback;
            }

            XDocument document;
            using (var stream = package.GetPart(documentUri).GetStream(FileMode.Open, FileAccess.Read))
            {
                document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
            }

            return ResolveImageBounds(document, null, w, fallback);
        }

        /// <summary>
        /// In WordprocessingML, section properties apply to the paragraphs before them, so the
        /// first sectPr at or after the paragraph in document order is used. A sectPr inside the
        /// paragraph's own properties counts, because a descendant follows its ancestor. Paragraphs
        /// after the last sectPr, and a null paragraph, use the last one, and a part with no sectPr
        /// gets the fallback.
        /// </summary>
        private static ImageBounds ResolveImageBounds(XDocument document, XElement paragraph, XNamespace w, ImageBounds fallback)
        {
            var sections = new List<XElement>(document.Descendants(w + "sectPr"));
            if (sections.Count == 0)
            {
                return fallback;
            }

            XElement section = null;
            if (paragraph != null)
            {
                foreach (var candidate in sections)
                {
                    if (XNode.DocumentOrderComparer.Compare(paragraph, candidate) <= 0)
                    {
                        section = candidate;
                        break;
                    }
                }
            }
            if (section == null)
            {
                section = sections[sections.Count - 1];
            }

            return CreateImageBounds(section, w);
        }

        /// <summary>
        /// Reads the page size and margins from the section, each attribute falling back on its own
        /// default, then converts the usable area to EMU.
        /// </summary>
        private static ImageBounds CreateImageBounds(XElement section, XNamespace w)
        {
            var pageSize = section == null ? null : section.Element(w + "pgSz");
            var pageMargins = section == null ? null : section.Element(w + "pgMar");
            var pageWidth = ReadTwips(pageSize, w + "w", DefaultPageWidthTwips);
            var pageHeight = ReadTwips(pageSize, w + "h", DefaultPageHeightTwips);
            var leftMargin = ReadTwips(pageMargins, w + "left", DefaultMarginTwips);
            var rightMargin = ReadTwips(pageMargins, w + "right", DefaultMarginTwips);
            var topMargin = ReadTwips(pageMargins, w + "top", DefaultMarginTwips);
            var bottomMargin = ReadTwips(pageMargins, w + "bottom", DefaultMarginTwips);
            var gutter = ReadTwips(pageMargins, w + "gutter", 0L);
            var extent = CalculatePageContentExtent(
                pageWidth,
                pageHeight,
                leftMargin,
                rightMargin,
                topMargin,
                bottomMargin,
                gutter);
            return new ImageBounds(extent[0], extent[1]);
        }

        /// <summary>
        /// Usable width is the page width minus both side margins and the gutter; usable height is
        /// the page height minus the top and bottom margins. Each is at least 1 twip and is then
        /// multiplied by 635. With the defaults, 11906 - 2880 = 9026 twips gives 5,731,510 EMU
        /// wide, and 16838 - 2880 = 13958 twips gives 8,863,330 EMU high.
        /// </summary>
        internal static long[] CalculatePageContentExtent(long pageWidthTwips, long pageHeightTwips, long leftMarginTwips, long rightMarginTwips, long topMarginTwips, long bottomMarginTwips, long gutterTwips)
        {
            var widthTwips = Math.Max(1L, pageWidthTwips - leftMarginTwips - rightMarginTwips - gutterTwips);
            var heightTwips = Math.Max(1L, pageHeightTwips - topMarginTwips - bottomMarginTwips);
            return new[]
            {
                widthTwips * EmusPerTwip,
                heightTwips * EmusPerTwip
            };
        }

        /// <summary>
        /// A missing element, a missing attribute or a value that is not a plain integer all return
        /// the fallback; for example, '1440.5' is rejected.
        /// </summary>
        private static long ReadTwips(XElement element, XName attributeName, long fallback)
        {
            var attribute = element == null ? null : element.Attribute(attributeName);
            long value;
            if (attribute == null || !long.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return fallback;
            }
            return value;
        }

        /// <summary>
        /// Sizes the picture first, so an unreadable image fails with IMAGE_INVALID before any
        /// media part is added to the package. It then embeds the file and builds the run.
        /// </summary>
        private XElement BuildImageRun(Package package, PackagePart ownerPart, string imagePath, string fieldName, XElement styleSourceRun, ImageBounds imageBounds)
        {
            var extent = ReadImageExtent(imagePath, fieldName, imageBounds);
            var relationshipId = AddImagePart(package, ownerPart, imagePath);
            return CreateImageRun(relationshipId, Path.GetFileName(imagePath), styleSourceRun, extent[0], extent[1]);
        }

        /// <summary>
        /// Loads the file with System.Drawing only to read its pixel size. Any load or sizing error
        /// becomes IMAGE_INVALID, naming the field and the file.
        /// </summary>
        private static long[] ReadImageExtent(string imagePath, string fieldName, ImageBounds imageBounds)
        {
            try
            {
                using (var image = Image.FromFile(imagePath))
                {
                    return CalculateImageExtent(image.Width, image.Height, imageBounds.WidthEmu, imageBounds.HeightEmu);
                }
            }
            catch (Exception ex)
            {
                throw new GenPdfException("IMAGE_INVALID", "Image is invalid or unsupported. Field=" + fieldName + ", File=" + Path.GetFileName(imagePath), ex);
            }
        }

        /// <summary>
        /// Scales the image uniformly so it fits both limits, treating each pixel as one unit,
        /// which means small images are enlarged as well as large ones reduced. For example, 1000
        /// by 2000 pixels within 5,731,510 by 8,863,330 EMU gives scale min(5731.51, 4431.665) =
        /// 4431.665, so the picture is 4,431,665 by 8,863,330 EMU. Results are rounded and at least
        /// 1.
        /// </summary>
        internal static long[] CalculateImageExtent(int pixelWidth, int pixelHeight, long maximumWidthEmu, long maximumHeightEmu)
        {
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pixelWidth), "Image dimensions must be positive.");
            }
            if (maximumWidthEmu <= 0 || maximumHeightEmu <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumWidthEmu), "Image bounds must be positive.");
            }

            var scale = Math.Min(
                maximumWidthEmu / (double)pixelWidth,
                maximumHeightEmu / (double)pixelHeight);
            return new[]
            {
                Math.Max(1L, (long)Math.Round(pixelWidth * scale)),
                Math.Max(1L, (long)Math.Round(pixelHeight * scale))
            };
        }

        /// <summary>
        /// Stores a copy of the image as a new GUID-named part under /word/media and links it from
        /// the part that will hold the picture, because r:embed ids are looked up in that part's
        /// own relationships. Returns the new relationship id.
        /// </summary>
        private string AddImagePart(Package package, PackagePart ownerPart, string imagePath)
        {
            var extension = Path.GetExtension(imagePath).ToLowerInvariant();
            var contentType = GetImageContentType(extension);
            var fileName = "image_" + Guid.NewGuid().ToString("N") + extension;
            var partUri = new Uri("/word/media/" + fileName, UriKind.Relative);
            var part = package.CreatePart(partUri, contentType, CompressionOption.Normal);
            using (var source = File.OpenRead(imagePath))
            using (var target = part.GetStream(FileMode.Create, FileAccess.Write))
            {
                CopyStream(source, target);
            }

            // The target is relative to /word/, the folder of document.xml and of the header and
            // footer parts matched above.
            var relationship = ownerPart.CreateRelationship(
                new Uri("media/" + fileName, UriKind.Relative),
                TargetMode.Internal,
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
            return relationship.Id;
        }

        /// <summary>
        /// Builds an inline DrawingML picture: a w:drawing holding a wp:inline whose extent and
        /// a:ext both use the computed cx and cy in EMU, a blip pointing at relId, and a locked
        /// aspect ratio. Each call takes the next docPr id from the shared seed; the 31-bit mask
        /// keeps the value non-negative before it is cast to uint.
        /// </summary>
        private static XElement CreateImageRun(string relId, string name, XElement styleSourceRun, long cx, long cy)
        {
            var w = (XNamespace)"http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var wp = (XNamespace)"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
            var a = (XNamespace)"http://schemas.openxmlformats.org/drawingml/2006/main";
            var pic = (XNamespace)"http://schemas.openxmlformats.org/drawingml/2006/picture";
            var r = (XNamespace)"http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            var docPrId = (uint)(Interlocked.Increment(ref _docPrIdSeed) & 0x7fffffff);

            var run = new XElement(w + "r");
            var props = styleSourceRun == null ? null : styleSourceRun.Element(w + "rPr");
            if (props != null)
            {
                run.Add(new XElement(props));
            }

            var picture = new XElement(pic + "pic",
                new XElement(pic + "nvPicPr",
                    new XElement(pic + "cNvPr",
                        new XAttribute("id", 0),
                        new XAttribute("name", name ?? "Picture")),
                    new XElement(pic + "cNvPicPr")),
                new XElement(pic + "blipFill",
                    new XElement(a + "blip", new XAttribute(r + "embed", relId)),
                    new XElement(a + "stretch", new XElement(a + "fillRect"))),
                new XElement(pic + "spPr",
                    new XElement(a + "xfrm",
                        new XElement(a + "off", new XAttribute("x", 0), new XAttribute("y", 0)),
                        new XElement(a + "ext", new XAttribute("cx", cx), new XAttribute("cy", cy))),
                    new XElement(a + "prstGeom", new XAttribute("prst", "rect"), new XElement(a + "avLst"))));

            var inline = new XElement(wp + "inline",
                new XElement(wp + "extent", new XAttribute("cx", cx), new XAttribute("cy", cy)),
                new XElement(wp + "effectExtent", new XAttribute("l", 0), new XAttribute("t", 0), new XAttribute("r", 0), new XAttribute("b", 0)),
                new XElement(wp + "docPr", new XAttribute("id", docPrId), new XAttribute("name", name ?? "Picture")),
                new XElement(wp + "cNvGraphicFramePr",
                    new XElement(a + "graphicFrameLocks", new XAttribute(XName.Get("noChangeAspect", a.NamespaceName), "1"))),
                new XElement(a + "graphic",
                    new XElement(a + "graphicData",
                        new XAttribute("uri", "http://schemas.openxmlformats.org/drawingml/2006/picture"),
                        picture)));

            run.Add(new XElement(w + "drawing", inline));
            return run;
        }

        /// <summary>
        /// Deletes any previous PDF first, so the existence check after Save shows that this run
        /// produced the file. A missing file or any Aspose.Words exception is reported as
        /// PDF_CONVERT_FAILED.
        /// </summary>
        private void ConvertDocxToPdfWithAspose(
            string docxPath,
            string pdfPath)
        {
            try
            {
                if (File.Exists(pdfPath))
                {
                    File.Delete(pdfPath);
                }

                var document = new Aspose.Words.Document(docxPath);
                document.Save(pdfPath, Aspose.Words.SaveFormat.Pdf);
                if (!File.Exists(pdfPath))
                {
                    throw new GenPdfException("PDF_CONVERT_FAILED", "Aspose.Words did not generate PDF: " + pdfPath);
                }
            }
            catch (GenPdfException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GenPdfException("PDF_CONVERT_FAILED", "Aspose.Words PDF conversion failed.", ex);
            }
        }

        /// <summary>
        /// Probes an existing file by opening it for reading and writing with no sharing, then
        /// closing it at once. A sharing violation maps to OUTPUT_FILE_LOCKED, and so does a
        /// permission or read-only error, with a different message.
        /// </summary>
        private static void EnsureOutputFileWritable(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            catch (IOException ex)
            {
                throw new GenPdfException("OUTPUT_FILE_LOCKED", "Output file is locked by another process: " + path, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new GenPdfException("OUTPUT_FILE_LOCKED", "Output file is not writable: " + path, ex);
            }
        }

        /// <summary>
        /// Turns an image value into a local file path. http and https values are downloaded to the
        /// temp folder, with up to MaximumImageDownloadAttempts tries and any partial file deleted
        /// after each failure; when every try fails, IMAGE_DOWNLOAD_FAILED carries the last
        /// exception. Rooted paths are returned as given. Relative paths try the runtime base
        /// directory first and fall back to the current directory. Callers check that the returned
        /// file exists.
        /// </summary>
        internal string ResolveImagePath(string value, string imageTempDir, string fieldName)
        {
            value = value.Trim();
            if (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                // The extension comes from the URL before any query string, so 'a.jpg?x=1' gives
                // '.jpg'. A URL without one gets '.img'.
                var extension = Path.GetExtension(value.Split('?')[0]);
                if (string.IsNullOrWhiteSpace(extension))
                {
                    extension = ".img";
                }
                var tempPath = Path.Combine(imageTempDir, Guid.NewGuid().ToString("N") + extension);
                Exception lastException = null;
                for (var attempt = 1; attempt <= MaximumImageDownloadAttempts; attempt++)
                {
                    try
                    {
                        if (File.Exists(tempPath))
                        {
                            File.Delete(tempPath);
                        }
                        _downloadFile(value, tempPath);
                        return tempPath;
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                        try
                        {
                            if (File.Exists(tempPath))
                            {
                                File.Delete(tempPath);
                            }
                        }
                        catch
                        {
                        }
                        // The logged URL has its query string removed.
                        Logger.Warn("Failed to download image. Field=" + fieldName
                            + ", Attempt=" + attempt + "/" + MaximumImageDownloadAttempts
                            + ", Url=" + SafeImageSource(value)
                            + " | " + ex.Message);
                    }
                }
                throw new GenPdfException(
                    "IMAGE_DOWNLOAD_FAILED",
                    "Image download failed after " + MaximumImageDownloadAttempts
                        + " attempts. Field=" + fieldName + ", Url=" + SafeImageSource(value),
                    lastException);
            }

            if (Path.IsPathRooted(value))
            {
                return value;
            }

            var candidate = RuntimePaths.ResolveRuntimeRelativePath(_baseDir, value);
            if (File.Exists(candidate))
            {
                return candidate;
            }

            return Path.GetFullPath(value);
        }

        /// <summary>
        /// Default downloader: it creates a fresh WebClient per call and passes it to
        /// ChromeHttpProfile.Apply before downloading. Any exception it throws drives the retry
        /// loop.
        /// </summary>
        private static void DownloadFile(string url, string targetPath)
        {
            using (var client = new WebClient())
            {
                AutoBidShared.Net.ChromeHttpProfile.Apply(client);
                client.DownloadFile(url, targetPath);
            }
        }

        /// <summary>
        /// Cuts the value at the first '?', so 'a.png?token=1' is logged as 'a.png'. Null gives an
        /// empty string.
        /// </summary>
        private static string SafeImageSource(string value)
        {
            var marker = (value ?? "").IndexOf('?');
            return marker >= 0 ? value.Substring(0, marker) : (value ?? "");
        }

        /// <summary>
        /// Matches .jpg, .jpeg, .gif and .bmp case-insensitively. Every other extension, including
        /// '.img', is declared image/png.
        /// </summary>
        private static string GetImageContentType(string extension)
        {
            if (string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return "image/jpeg";
            }
            if (string.Equals(extension, ".gif", StringComparison.OrdinalIgnoreCase))
            {
                return "image/gif";
            }
            if (string.Equals(extension, ".bmp", StringComparison.OrdinalIgnoreCase))
            {
                return "image/bmp";
            }
            return "image/png";
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0.
        /// </summary>
        private static void CopyStream(Stream source, Stream target)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Returns an empty string for a missing key or a null value, so FirstNonEmpty can pass
        /// over it. Other values are formatted with the invariant culture.
        /// </summary>
        private static string GetDictionaryString(IDictionary<string, object> dictionary, string key)
        {
            if (dictionary == null || !dictionary.TryGetValue(key, out var value) || value == null)
            {
                return "";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the first value that is not null or whitespace, untrimmed, or an empty string
        /// when there is none.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
            return "";
        }

        /// <summary>
        /// Produces the text for a placeholder value. Null or whitespace becomes one space and
        /// booleans become lowercase 'true' or 'false'. Dictionaries and arrays from the JSON
        /// parser become JSON text. Anything else, such as a decimal 1.5, is formatted with the
        /// invariant culture, so the result does not depend on the machine's locale.
        /// </summary>
        private string ScalarToString(object value)
        {
            if (value == null)
            {
                return " ";
            }
            if (value is string text)
            {
                return string.IsNullOrWhiteSpace(text) ? " " : text;
            }
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }
            if (value is IDictionary<string, object> || value is object[])
            {
                return _serializer.Serialize(value);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True for null and for strings that are empty or whitespace. Non-string values, including
        /// empty arrays, never count as blank here.
        /// </summary>
        private static bool IsNullOrBlankScalar(object value)
        {
            if (value == null)
            {
                return true;
            }
            var text = value as string;
            return text != null && string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Replaces every character that is invalid in file names with '_' and trims the result, so
        /// 'a/b ' becomes 'a_b'. A blank name becomes a fixed default name.
        /// </summary>
        private static string SanitizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "未命名项目";
            }
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(invalidChar, '_');
            }
            return value.Trim();
        }

        /// <summary>
        /// A known key found by FindNextPlaceholder: Placeholder is the exact braced text, and
        /// Index is its offset in the paragraph's concatenated text.
        /// </summary>
        private sealed class PlaceholderMatch
        {
            public string Key;
            public object Value;
            public string Placeholder;
            public int Index;
        }

        /// <summary>
        /// One non-empty w:t and its run, with Start giving the text's offset in the concatenated
        /// paragraph text.
        /// </summary>
        private sealed class TextSegment
        {
            public XElement TextNode;
            public XElement Run;
            public int Start;
            public string Text;
        }

        /// <summary>
        /// One listed document. Either field may be empty, but ParseOtherRequiredDocuments never
        /// adds an item with both empty.
        /// </summary>
        private sealed class OtherRequiredDocument
        {
            public string Name;
            public string Url;
        }

        /// <summary>
        /// The largest picture size allowed within a section's content area, in EMU.
        /// </summary>
        private sealed class ImageBounds
        {
            public readonly long WidthEmu;
            public readonly long HeightEmu;

            public ImageBounds(long widthEmu, long heightEmu)
            {
                WidthEmu = widthEmu;
                HeightEmu = heightEmu;
            }
        }

        /// <summary>
        /// Keys whose value is an image path or URL. Two of them also appear in
        /// OtherRequiredDocumentFieldNames, and both replacement paths test that set first, so
        /// those keys are rendered as document lists.
        /// </summary>
        private static readonly HashSet<string> ImageFieldNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "拟派项目负责人的建造师注册证书",
            "拟派项目负责人的安全生产考核合格证书",
            "拟派项目负责人的社保证明",
            "投标人的营业执照",
            "投标人的资质证书",
            "投标人的安全生产许可证",
            "投标人提交或投标人认为需要提交的其它资料",
            "招标文件要求投标人提交或投标人认为需要提交的其它资料",
            "资质动态核查证明"
        };

        /// <summary>
        /// Keys whose value is a list of named documents, handled by
        /// BuildOtherRequiredDocumentRuns. Matching is exact and case-sensitive.
        /// </summary>
        private static readonly HashSet<string> OtherRequiredDocumentFieldNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "投标人提交或投标人认为需要提交的其它资料",
            "投标人提交或投标人认为需要提交的其他资料",
            "招标文件要求投标人提交或投标人认为需要提交的其它资料",
            "招标文件要求投标人提交或投标人认为需要提交的其他资料",
            "other_required_documents"
        };
    }
}
