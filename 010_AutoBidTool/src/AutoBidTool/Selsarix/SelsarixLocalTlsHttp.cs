namespace AutoBidTool.Selsarix {
    /// <summary>
    /// JSON POST to the local CA agent (https://127.0.0.1:7688/TGCtrlApi) through the Norravik folder's loopback TLS client,
    /// with the Selsarix trading site as its Origin and Referer.
    /// </summary>
    internal static class SelsarixLocalTlsHttp {
        internal static string PostJson(string url, string json, int timeoutMilliseconds) {
            return AutoBidTool.Norravik.NorravikLoopbackTlsHttp.PostJson(url, json, timeoutMilliseconds, SelsarixPlatformClient.BaseUrl);
        }
    }
}
