using System.Collections.Generic;
using System.Net;

namespace AutoBidShared.Net
{
    /// <summary>
    /// Makes plain .NET requests present themselves as a desktop Chrome browser,
    /// which the tender platforms expect.
    /// </summary>
    public static class ChromeHttpProfile
    {
        public const string UserAgent =
            "Mozilla/5.0 (Windows NT 10.0; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Safari/537.36";
        public const string AcceptLanguage = "zh-CN,zh;q=0.9,en;q=0.8";
        private const string SecChUa = "\"Not_A Brand\";v=\"8\", \"Chromium\";v=\"120\", \"Google Chrome\";v=\"120\"";

        public static void Apply(HttpWebRequest request)
        {
            if (request == null) return;
            request.UserAgent = UserAgent;
            request.Headers[HttpRequestHeader.AcceptLanguage] = AcceptLanguage;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        public static void Apply(WebClient client)
        {
            if (client == null) return;
            client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
            client.Headers[HttpRequestHeader.AcceptLanguage] = AcceptLanguage;
        }

        // Headers of a top-level page load; the caller's own values stay.
        public static void AddNavigationHeaders(IDictionary<string, string> headers)
        {
            AddCommon(headers);
            AddMissing(headers, "Upgrade-Insecure-Requests", "1");
            AddMissing(headers, "Sec-Fetch-Dest", "document");
            AddMissing(headers, "Sec-Fetch-Mode", "navigate");
            AddMissing(headers, "Sec-Fetch-User", "?1");
            AddMissing(headers, "Sec-Fetch-Site", "same-origin");
        }

        // Headers of a script fetch/XHR from the page; the caller's own values stay.
        public static void AddCorsFetchHeaders(IDictionary<string, string> headers)
        {
            AddCommon(headers);
            AddMissing(headers, "Sec-Fetch-Dest", "empty");
            AddMissing(headers, "Sec-Fetch-Mode", "cors");
            AddMissing(headers, "Sec-Fetch-Site", "same-origin");
        }

        private static void AddCommon(IDictionary<string, string> headers)
        {
            AddMissing(headers, "Accept-Language", AcceptLanguage);
            AddMissing(headers, "sec-ch-ua", SecChUa);
            AddMissing(headers, "sec-ch-ua-mobile", "?0");
            AddMissing(headers, "sec-ch-ua-platform", "\"Windows\"");
        }

        private static void AddMissing(IDictionary<string, string> headers, string name, string value)
        {
            if (headers == null) return;
            foreach (string key in headers.Keys)
            {
                if (string.Equals(key, name, System.StringComparison.OrdinalIgnoreCase)) return;
            }
            headers[name] = value;
        }
    }
}
