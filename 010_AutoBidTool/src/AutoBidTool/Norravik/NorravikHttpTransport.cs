using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AutoBidShared.Net;

namespace AutoBidTool.Norravik
{
    /// <summary>A browser-like HTTP session against one Norravik site (paths are relative to its base URL; absolute URLs go as given).</summary>
    internal interface INorravikHttpTransport : IDisposable
    {
        NorravikHttpResponse Get(string path, IDictionary<string, string> query, IDictionary<string, string> headers);
        NorravikHttpResponse PostForm(string path, IDictionary<string, string> query, IDictionary<string, string> form, IDictionary<string, string> headers);
        NorravikHttpResponse PostMultipart(string path, IDictionary<string, string> query, IDictionary<string, string> fields, string fileField, string fileName, string mime, byte[] bytes, IDictionary<string, string> headers);
    }

    /// <summary>HttpWebRequest session with its own cookies; HTTP error statuses come back as responses, not exceptions.</summary>
    internal sealed class NorravikWebRequestTransport : INorravikHttpTransport
    {
        private readonly string _baseUrl;
        private readonly CookieContainer _cookies = new CookieContainer();

        public NorravikWebRequestTransport() : this(NorravikTradingWorkflow.BaseUrl) { }

        public NorravikWebRequestTransport(string baseUrl)
        {
            _baseUrl = NorravikEndpoints.Resolve(baseUrl).TrimEnd('/');
        }

        public NorravikHttpResponse Get(string path, IDictionary<string, string> query, IDictionary<string, string> headers)
        {
            return Send("GET", path, query, headers, null, null);
        }

        public NorravikHttpResponse PostForm(string path, IDictionary<string, string> query, IDictionary<string, string> form, IDictionary<string, string> headers)
        {
            byte[] body = Encoding.UTF8.GetBytes(Encode(form));
            return Send("POST", path, query, headers, body, "application/x-www-form-urlencoded; charset=UTF-8");
        }

        public NorravikHttpResponse PostMultipart(string path, IDictionary<string, string> query, IDictionary<string, string> fields, string fileField, string fileName, string mime, byte[] bytes, IDictionary<string, string> headers)
        {
            string boundary = "----WebKitFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
            using (var body = new MemoryStream())
            {
                foreach (var field in fields ?? new Dictionary<string, string>())
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + (field.Value ?? "") + "\r\n");
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + (mime ?? "application/octet-stream") + "\r\n\r\n");
                body.Write(bytes ?? new byte[0], 0, bytes == null ? 0 : bytes.Length);
                Write(body, "\r\n--" + boundary + "--\r\n");
                return Send("POST", path, query, headers, body.ToArray(), "multipart/form-data; boundary=" + boundary);
            }
        }

        public void Dispose() { }

        private NorravikHttpResponse Send(string method, string path, IDictionary<string, string> query, IDictionary<string, string> headers, byte[] body, string contentType)
        {
            string url = path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                ? NorravikEndpoints.Resolve(path) : _baseUrl + path;
            string encoded = Encode(query);
            if (encoded.Length > 0) url += (url.IndexOf('?') >= 0 ? "&" : "?") + encoded;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = _cookies;
            request.AllowAutoRedirect = true;
            request.Timeout = 60000;
            request.ReadWriteTimeout = 120000;
            ChromeHttpProfile.Apply(request);
            foreach (var header in headers ?? new Dictionary<string, string>())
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
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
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
                return new NorravikHttpResponse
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

        private static string Encode(IDictionary<string, string> values)
        {
            return string.Join("&", (values ?? new Dictionary<string, string>()).Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
