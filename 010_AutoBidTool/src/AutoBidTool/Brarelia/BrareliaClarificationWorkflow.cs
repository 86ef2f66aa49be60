namespace AutoBidTool.Brarelia
{
    /// <summary>The clarification check the worker runs; the logic is BrareliaTenderFileDownloader.CheckClarification.</summary>
    internal sealed class BrareliaClarificationWorkflow
    {
        private readonly string _baseDir;

        public BrareliaClarificationWorkflow(string baseDir)
        {
            _baseDir = baseDir;
        }

        public ClarificationCheckResult Check(string transactionCode, string caPin, string source)
        {
            // The worker passes (code, pin, source); the downloader takes (code, source, pin).
            return new BrareliaTenderFileDownloader(_baseDir).CheckClarification(transactionCode, source, caPin);
        }
    }
}
