using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AutoBidShared.Net;

namespace AutoBidTool.Valtato
{
    /// <summary>
    /// One browser-like cookie session for the Valtato sites and the local CA client. Redirects are followed here, so
    /// every response carries the final site address (<see cref="ValtatoHttpResponse.Uri"/>) and the cookies are kept
    /// per site host. The one platform setting AUTOBID_PLATFORM_BASE_URL (e.g. http://127.0.0.1:8600) sends a site
    /// address https://host:port/path to {setting}/host/path; the addresses the flows see stay the sites' own. Unset,
    /// the named hosts are called. A timed-out request surfaces as <see cref="TimeoutException"/>.
    /// </summary>
    internal sealed class ValtatoHttpSession : IDisposable
    {
        internal const string PlatformVariable = "AUTOBID_PLATFORM_BASE_URL";
        private const int MaxRedirects = 20;
        private readonly CookieContainer _cookies = new CookieContainer();
        private bool _disposed;

        internal CookieContainer Cookies { get { return _cookies; } }

        static ValtatoHttpSession()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        internal ValtatoHttpResponse Get(string url, IDictionary<string, string> query, IDictionary<string, string> headers, int timeout)
        {
            return Send("GET", WithQuery(url, query), null, null, headers, timeout);
        }

        internal ValtatoHttpResponse PostForm(string url, IEnumerable<KeyValuePair<string, string>> form, IDictionary<string, string> headers, int timeout)
        {
            string body = string.Join("&", (form ?? Enumerable.Empty<KeyValuePair<string, string>>())
                .Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")).ToArray());
            return Send("POST", url, Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded; charset=UTF-8", headers, timeout);
        }

        internal ValtatoHttpResponse PostJson(string url, object body, IDictionary<string, string> headers, int timeout)
        {
            return Send("POST", url, Encoding.UTF8.GetBytes(ValtatoJson.Serialize(body)), "application/json;charset=UTF-8", headers, timeout);
        }

        internal ValtatoHttpResponse PostEmpty(string url, IDictionary<string, string> headers, int timeout)
        {
            return Send("POST", url, new byte[0], null, headers, timeout);
        }

        internal ValtatoHttpResponse PostMultipart(string url, IEnumerable<KeyValuePair<string, string>> form, string fileField, string fileName, byte[] bytes, IDictionary<string, string> headers, int timeout)
        {
            string boundary = "----WebKitFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
            using (var body = new MemoryStream())
            {
                foreach (var field in form ?? Enumerable.Empty<KeyValuePair<string, string>>())
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + (field.Value ?? "") + "\r\n");
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                if (bytes != null) body.Write(bytes, 0, bytes.Length);
                Write(body, "\r\n--" + boundary + "--\r\n");
                return Send("POST", url, body.ToArray(), "multipart/form-data; boundary=" + boundary, headers, timeout);
            }
        }

        /// <summary>Where a site address is sent: the platform setting's server, or the address itself.</summary>
        internal static Uri Transport(Uri site)
        {
            string target = Environment.GetEnvironmentVariable(PlatformVariable);
            if (string.IsNullOrWhiteSpace(target)) return site;
            return new Uri(target.TrimEnd('/') + "/" + site.Host + site.PathAndQuery);
        }

        private ValtatoHttpResponse Send(string method, string url, byte[] body, string contentType, IDictionary<string, string> headers, int timeout)
        {
            if (_disposed) throw new ObjectDisposedException("ValtatoHttpSession");
            var site = new Uri(url);
            for (int hop = 0; hop <= MaxRedirects; hop++)
            {
                var request = (HttpWebRequest)WebRequest.Create(Transport(site));
                request.Method = method;
                request.AllowAutoRedirect = false;
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                ChromeHttpProfile.Apply(request);
                string cookie = _cookies.GetCookieHeader(site);
                if (cookie.Length > 0) request.Headers[HttpRequestHeader.Cookie] = cookie;
                foreach (var header in headers ?? new Dictionary<string, string>())
                    SetHeader(request, header.Key, header.Value);
                if (body != null)
                {
                    if (contentType != null) request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    try
                    {
                        using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                    }
                    catch (WebException error) when (error.Status == WebExceptionStatus.Timeout)
                    {
                        throw new TimeoutException(method + " " + site.AbsoluteUri + " timed out.", error);
                    }
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException error) when (error.Response is HttpWebResponse) { response = (HttpWebResponse)error.Response; }
                catch (WebException error) when (error.Status == WebExceptionStatus.Timeout)
                {
                    throw new TimeoutException(method + " " + site.AbsoluteUri + " timed out.", error);
                }
                using (response)
                {
                    string setCookie = response.Headers[HttpResponseHeader.SetCookie];
                    if (!string.IsNullOrEmpty(setCookie))
                    {
                        try { _cookies.SetCookies(site, setCookie); }
                        catch (CookieException error) { ValtatoLogger.Warn("Ignored an invalid cookie from " + site.Host + ": " + error.Message); }
                    }
                    int status = (int)response.StatusCode;
                    string location = response.Headers[HttpResponseHeader.Location];
                    if (status >= 300 && status < 400 && !string.IsNullOrEmpty(location))
                    {
                        site = Logical(new Uri(site, location));
                        if (status != 307 && status != 308) { method = "GET"; body = null; contentType = null; }
                        continue;
                    }
                    using (var stream = response.GetResponseStream())
                    using (var copy = new MemoryStream())
                    {
                        try { if (stream != null) stream.CopyTo(copy); }
                        catch (IOException error) { throw new TimeoutException(method + " " + site.AbsoluteUri + " ended while reading.", error); }
                        return new ValtatoHttpResponse { Uri = site, StatusCode = response.StatusCode, Body = copy.ToArray() };
                    }
                }
            }
            throw new ValtatoException("platform", "BJ_UNKNOWN", "Too many redirects from " + url);
        }

        /// <summary>A redirect to the platform setting's server names a site address again ({setting}/host/path -> https://host/path).</summary>
        private static Uri Logical(Uri location)
        {
            string target = Environment.GetEnvironmentVariable(PlatformVariable);
            if (string.IsNullOrWhiteSpace(target)) return location;
            var server = new Uri(target.TrimEnd('/') + "/");
            if (!string.Equals(location.Authority, server.Authority, StringComparison.OrdinalIgnoreCase)) return location;
            string path = location.PathAndQuery.TrimStart('/');
            int slash = path.IndexOf('/');
            string host = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? "/" : path.Substring(slash);
            return new Uri("https://" + host + rest);
        }

        private static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "accept": request.Accept = value; break;
                case "referer": request.Referer = value; break;
                case "content-type": request.ContentType = value; break;
                case "user-agent": request.UserAgent = value; break;
                default: request.Headers[name] = value; break;
            }
        }

        private static string WithQuery(string url, IDictionary<string, string> query)
        {
            if (query == null || query.Count == 0) return url;
            string text = string.Join("&", query.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")).ToArray());
            return url + (url.IndexOf('?') >= 0 ? "&" : "?") + text;
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
