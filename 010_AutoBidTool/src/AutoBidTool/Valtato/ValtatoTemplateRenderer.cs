/*
 * Holds plain data types for template rendering: a render result with its output path and lists,
 * and anchors that tie a marker and placeholder to a downloaded asset.
 */
using System.Collections.Generic;
using Aspose.Words;

namespace AutoBidTool.Valtato
{
    /// <summary>
    /// Each list is a readonly field that starts empty, so callers add to it rather than replace
    /// it.
    /// </summary>
    internal sealed class ValtatoTemplateRenderResult
    {
        public string DocxPath;
        public readonly IList<ValtatoDownloadedAsset> DeferredPdfs =
            new List<ValtatoDownloadedAsset>();
        public readonly IList<ValtatoPdfAnchor> PdfAnchors = new List<ValtatoPdfAnchor>();
        public readonly IList<string> RemovedPlaceholders = new List<string>();
        public readonly IList<string> FilledPlaceholders = new List<string>();
        public readonly IList<string> ExpectedImageNames = new List<string>();
        internal readonly ISet<Section> EmptyMaterialSections = new HashSet<Section>();
    }

    /// <summary>
    /// Sequence orders several PDF anchors. Marker and Placeholder locate the spot in the document.
    /// </summary>
    internal sealed class ValtatoPdfAnchor
    {
        public string Marker;
        public string Placeholder;
        public int Sequence;
        public ValtatoDownloadedAsset Asset;
    }

    /// <summary>
    /// Records whether a preceding asset exists and whether that asset was a PDF.
    /// </summary>
    internal sealed class ValtatoPendingAssetAnchor
    {
        public string Marker;
        public string Placeholder;
        public bool PreviousWasPdf;
        public bool HasPreviousAsset;
        public ValtatoDownloadedAsset Asset;
    }
}
