/*
 * Splices material PDFs into a converted template PDF at anchor pages. MergeAnchoredPdfs checks
 * the template and every anchor, indexes anchors by marker in Sequence order, then walks the
 * template pages. A page with no known marker is copied as is. A page holding exactly one marker
 * and nothing else is replaced by all pages of that anchor's material PDF. Markers must appear
 * once each and in Sequence order, or a ValtatoException with stage "template" is thrown, and the
 * finished output is then checked with ValidatePdf.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AutoBidTool.Valtato
{
    internal static class ValtatoPdfMerger
    {
        internal static void MergeAnchoredPdfs(string convertedTemplatePdf, IList<ValtatoPdfAnchor> anchors, string output)
        {
            ValtatoPdfConverter.ValidateConverted(convertedTemplatePdf);
            // A null anchor list counts as empty; sorting by Sequence fixes the order in which
            // anchor pages must later be met in the template.
            var ordered = (anchors ?? new List<ValtatoPdfAnchor>()).OrderBy(item => item.Sequence).ToList();
            var byMarker = new Dictionary<string, ValtatoPdfAnchor>(StringComparer.Ordinal);
            foreach (var anchor in ordered)
            {
                // Rejects null anchors, blank markers or paths, missing files and repeated
                // markers, so byMarker holds exactly one entry per item of ordered, which the
                // final count check relies on.
                if (anchor == null || string.IsNullOrWhiteSpace(anchor.Marker) ||
                    anchor.Asset == null || string.IsNullOrWhiteSpace(anchor.Asset.Path) ||
                    !File.Exists(anchor.Asset.Path) || byMarker.ContainsKey(anchor.Marker))
                    throw Error("BJ_OTHER_PDF_ANCHOR_INVALID", "滨江 PDF 材料锚点元数据无效。");
                ValidatePdf(anchor.Asset.Path, "滨江 PDF 材料");
                byMarker.Add(anchor.Marker, anchor);
            }

            // Markers already replaced, in order; its Count is also the index of the next anchor
            // expected in ordered.
            var replacedMarkers = new List<string>();
            using (var converted = new PdfReader(convertedTemplatePdf))
            using (var stream = File.Create(output))
            using (var document = new Document())
            using (var writer = new PdfCopy(document, stream))
            {
                document.Open();
                for (var page = 1; page <= converted.NumberOfPages; page++)
                {
                    var pageText = PdfTextExtractor.GetTextFromPage(converted, page) ?? string.Empty;
                    var markers = byMarker.Keys.Where(marker => pageText.IndexOf(marker, StringComparison.Ordinal) >= 0).ToArray();
                    if (markers.Length == 0)
                    {
                        // The anchor token with no registered marker means the template has an
                        // anchor this call was not given.
                        if (pageText.IndexOf("AUTOBIDBJPDFANCHOR", StringComparison.Ordinal) >= 0)
                            throw Error("BJ_OTHER_PDF_ANCHOR_UNKNOWN", "滨江转换 PDF 包含未知材料锚点。");
                        writer.AddPage(writer.GetImportedPage(converted, page));
                        continue;
                    }
                    // Two markers on one page, or a marker seen again on a later page, is
                    // rejected.
                    if (markers.Length != 1 || replacedMarkers.Contains(markers[0]))
                        throw Error("BJ_OTHER_PDF_ANCHOR_AMBIGUOUS", "滨江转换 PDF 包含重复或同页材料锚点。");
                    // The page must hold only the marker and whitespace, so no body text is lost
                    // when the page is swapped out.
                    if (!string.IsNullOrWhiteSpace(pageText.Replace(markers[0], string.Empty)))
                        throw Error("BJ_OTHER_PDF_ANCHOR_NOT_ISOLATED", "滨江 PDF 材料锚点页包含普通正文。");
                    // The index stays in range: replacedMarkers holds distinct keys, so once it is
                    // full any marker found is already in it and fails the check above. Example:
                    // with ordered markers A then B and A done, the next anchor page must be B.
                    var expectedMarker = ordered[replacedMarkers.Count].Marker;
                    if (!string.Equals(markers[0], expectedMarker, StringComparison.Ordinal))
                        throw Error("BJ_OTHER_PDF_ANCHOR_ORDER_CHANGED", "滨江转换 PDF 改变了 MQTT 材料顺序。");
                    // Each material reader is disposed once its pages are imported.
                    using (var material = new PdfReader(byMarker[markers[0]].Asset.Path))
                    {
                        for (var materialPage = 1; materialPage <= material.NumberOfPages; materialPage++)
                            writer.AddPage(writer.GetImportedPage(material, materialPage));
                    }
                    replacedMarkers.Add(markers[0]);
                }
            }
            // Runs after the writer and stream close; a marker found on no page leaves the count
            // short.
            if (replacedMarkers.Count != ordered.Count)
                throw Error("BJ_OTHER_PDF_ANCHOR_MISSING", "Aspose.Words 转换遗漏了一个或多个滨江 PDF 材料锚点。");
            ValidatePdf(output, "合并后的滨江 PDF");
        }

        /// <summary>
        /// Requires the file to exist, be at least 100 bytes, start with "%PDF-" and open in
        /// PdfReader with at least one page. Reader failures are wrapped, while its own
        /// ValtatoException passes through unchanged.
        /// </summary>
        private static void ValidatePdf(string path, string description)
        {
            if (!File.Exists(path) || new FileInfo(path).Length < 100)
                throw Error("BJ_OTHER_PDF_INVALID", description + "为空或不存在。");
            var header = new byte[5];
            using (var stream = File.OpenRead(path)) stream.Read(header, 0, header.Length);
            if (!string.Equals(System.Text.Encoding.ASCII.GetString(header), "%PDF-", StringComparison.Ordinal))
                throw Error("BJ_OTHER_PDF_INVALID", description + "缺少 PDF 文件头。");
            try
            {
                using (var reader = new PdfReader(path))
                {
                    if (reader.NumberOfPages < 1) throw Error("BJ_OTHER_PDF_INVALID", description + "没有页面。");
                }
            }
            catch (ValtatoException) { throw; }
            catch (Exception exception)
            {
                throw new ValtatoException("template", "BJ_OTHER_PDF_INVALID", description + "无法读取。", exception);
            }
        }

        private static ValtatoException Error(string code, string message)
        { return new ValtatoException("template", code, message); }
    }
}
