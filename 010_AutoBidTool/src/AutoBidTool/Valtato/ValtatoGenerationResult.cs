/*
 * Data holder for one generated response: project identity, artifact path and hashes, tender hash,
 * PDF path, price and duration.
 */
namespace AutoBidTool.Valtato
{
    internal sealed class ValtatoGenerationResult
    {
        internal string ProjectCode;
        internal string ProjectName;
        internal string BidFile;
        internal string ArtifactSha256;
        internal string GenerationId;
        internal string TenderSha256;
        internal string PdfPath;
        internal string ResponsePrice;
        internal string Duration;
    }
}
