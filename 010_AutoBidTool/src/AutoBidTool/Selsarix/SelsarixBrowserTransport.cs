using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AutoBidShared.Net;
using AutoBidTool.Norravik;

namespace AutoBidTool.Selsarix
{
    /// <summary>One browser-like HTTP session (cookies kept) against the Selsarix sites.</summary>
    internal interface ISelsarixHttpTransport : IDisposable
    {
        SelsarixHttpResponse Send(SelsarixRequestSpec spec);
    }

    /// <summary>
    /// HttpWebRequest session with its own cookie jar; HTTP error statuses come back as responses. The sites' named hosts
    /// go through the one platform setting (<see cref="NorravikEndpoints"/>, AUTOBID_PLATFORM_BASE_URL).
    /// </summary>
    internal sealed class SelsarixBrowserTransport : ISelsarixHttpTransport
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        internal static SelsarixRequestSpec Ajax(string method, Uri uri, string origin, string referer, byte[] body, string contentType)
        {
            var spec = new SelsarixRequestSpec { Method = method, Uri = uri, Body = body, ContentType = contentType };
            spec.Headers["Accept"] = "application/json, text/javascript, */*; q=0.01";
            spec.Headers["X-Requested-With"] = "XMLHttpRequest";
            if (!string.IsNullOrWhiteSpace(origin) && body != null) spec.Headers["Origin"] = origin;
            if (!string.IsNullOrWhiteSpace(referer)) spec.Headers["Referer"] = referer;
            ChromeHttpProfile.AddCorsFetchHeaders(spec.Headers);
            return spec;
        }

        internal static SelsarixRequestSpec Navigation(string method, Uri uri, string referer, byte[] body, string contentType)
        {
            var spec = new SelsarixRequestSpec { Method = method, Uri = uri, Body = body, ContentType = contentType, Navigation = true };
            spec.Headers["Accept"] = "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,*/*;q=0.8";
            if (!string.IsNullOrWhiteSpace(referer)) spec.Headers["Referer"] = referer;
            ChromeHttpProfile.AddNavigationHeaders(spec.Headers);
            return spec;
        }

        internal static byte[] Form(IDictionary<string, string> values)
        {
            return Encoding.UTF8.GetBytes(string.Join("&", (values ?? new Dictionary<string, string>())
                .Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? ""))));
        }

        /// <summary>A multipart/form-data body; <paramref name="contentType"/> is the header value with its boundary.</summary>
        internal static byte[] Multipart(IDictionary<string, string> form, string fileField, string fileName, string fileContentType, byte[] bytes, out string contentType)
        {
            string boundary = "----WebKitFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
            using (var body = new MemoryStream())
            {
                foreach (var field in form ?? new Dictionary<string, string>())
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + (field.Value ?? "") + "\r\n");
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + (fileContentType ?? "application/octet-stream") + "\r\n\r\n");
                if (bytes != null) body.Write(bytes, 0, bytes.Length);
                Write(body, "\r\n--" + boundary + "--\r\n");
                contentType = "multipart/form-data; boundary=" + boundary;
                return body.ToArray();
            }
        }

        public SelsarixHttpResponse Send(SelsarixRequestSpec spec)
        {
            if (spec == null || spec.Uri == null) throw new ArgumentNullException("spec");
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(NorravikEndpoints.Resolve(spec.Uri.AbsoluteUri));
            request.Method = spec.Method ?? "GET";
            request.CookieContainer = _cookies;
            request.AllowAutoRedirect = true;
            request.Timeout = 60000;
            request.ReadWriteTimeout = 180000;
            ChromeHttpProfile.Apply(request);
            string contentType = spec.ContentType;
            foreach (var header in spec.Headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "accept": request.Accept = header.Value; break;
                    case "referer": request.Referer = header.Value; break;
                    case "user-agent": request.UserAgent = header.Value; break;
                    case "content-type": contentType = header.Value; break;
                    case "connection": case "host": case "content-length": break;
                    default: request.Headers[header.Key] = header.Value; break;
                }
            }
            if (spec.Body != null)
            {
                request.ContentType = contentType ?? "application/octet-stream";
                request.ContentLength = spec.Body.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(spec.Body, 0, spec.Body.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (Stream stream = response.GetResponseStream() ?? Stream.Null)
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                byte[] bytes = buffer.ToArray();
                Encoding encoding = Encoding.UTF8;
                try { if (!string.IsNullOrWhiteSpace(response.CharacterSet)) encoding = Encoding.GetEncoding(response.CharacterSet); } catch { }
                return new SelsarixHttpResponse
                {
                    StatusCode = (int)response.StatusCode,
                    Bytes = bytes,
                    Text = encoding.GetString(bytes),
                    ContentType = response.ContentType ?? "",
                    ContentDisposition = response.Headers["Content-Disposition"] ?? "",
                    FinalUri = response.ResponseUri
                };
            }
        }

        public void Dispose() { }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
