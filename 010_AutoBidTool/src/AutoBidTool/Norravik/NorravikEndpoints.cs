using System;

namespace AutoBidTool.Norravik
{
    /// <summary>
    /// The one setting that points the Norravik sites (trading, opening hall, CA center) at another server:
    /// environment variable AUTOBID_PLATFORM_BASE_URL (e.g. http://127.0.0.1:8600). When set, a site URL
    /// https://host:port/path becomes {setting}/host/path; unset, the named hosts stay.
    /// </summary>
    internal static class NorravikEndpoints
    {
        internal const string Variable = "AUTOBID_PLATFORM_BASE_URL";

        internal static string Resolve(string url)
        {
            string target = Environment.GetEnvironmentVariable(Variable);
            Uri uri;
            if (string.IsNullOrWhiteSpace(target) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsLoopback) return url;
            return target.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
        }
    }
}
