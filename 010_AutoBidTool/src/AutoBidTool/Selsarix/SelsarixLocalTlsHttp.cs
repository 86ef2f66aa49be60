using AutoBidTool.Norravik;

namespace AutoBidTool.Selsarix
{
    /// <summary>
    /// JSON POST to the local CA agent (https://127.0.0.1:7688/TGCtrlApi). The same client stands in the Norravik
    /// folder as <see cref="NorravikLoopbackTlsHttp"/> (same call, same checks); the Selsarix callers use that one.
    /// </summary>
    internal static class SelsarixLocalTlsHttp
    {
        internal static string PostJson(string url, string json, int timeoutMilliseconds)
        {
            return NorravikLoopbackTlsHttp.PostJson(url, json, timeoutMilliseconds);
        }
    }
}
