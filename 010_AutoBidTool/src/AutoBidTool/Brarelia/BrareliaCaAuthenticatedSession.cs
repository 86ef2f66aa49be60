using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using AutoBidShared.Net;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// A logged-in session with the Brarelia trading platform. The login selects the CA certificate
    /// through the TG certificate manager, verifies its PIN, and posts the certificate (serial, sign and
    /// encryption certificates) to the platform's CA login; the platform's session cookie then carries
    /// every request of the flows.
    /// </summary>
    internal sealed class BrareliaCaAuthenticatedSession
    {
        internal const string BaseUrl = "https://xsxejy.brarelia.gov.cn/xe";
        internal const string CertificateFilter = "{\"algorithmType\":2,\"isCheckValid\":1,\"checkOwner\":1}";
        private const int TimeoutMilliseconds = 120000;

        private readonly string _baseDir;
        private readonly TgCertManagerClient _certificates;
        private readonly CookieContainer _cookies = new CookieContainer();

        public BrareliaCaAuthenticatedSession(string baseDir) : this(baseDir, new TgCertManagerClient())
        {
        }

        internal BrareliaCaAuthenticatedSession(string baseDir, TgCertManagerClient certificates)
        {
            _baseDir = baseDir;
            _certificates = certificates;
        }

        public IDictionary<string, object> SelectAndVerifyPin(string pin)
        {
            return _certificates.SelectAndVerifyPin(CertificateFilter, pin);
        }

        public void Login(string pin)
        {
            IDictionary<string, object> certificate = SelectAndVerifyPin(pin);
            GetResponse(BaseUrl + "/login", HtmlHeaders(BaseUrl + "/index"));
            var form = new Dictionary<string, string>
            {
                { "certSerial", Value(certificate, "certSerial") },
                { "certBase64", Value(certificate, "certBase64") },
                { "encryptCertBase64", Value(certificate, "encryptCertBase64") }
            };
            BrareliaHttpResponse response = PostForm(BaseUrl + "/login/caLogin", form, AjaxPostHeaders(BaseUrl + "/login"));
            if (IsLoginPage(response, response.Text))
            {
                throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, "The platform refused the CA login: " + Shorten(response.Text));
            }
            Logger.Info("Platform CA login accepted.");
        }

        public BrareliaHttpResponse GetResponse(string url, IDictionary<string, string> headers)
        {
            HttpWebRequest request = Create(url, "GET", headers);
            return Read(request);
        }

        public string Get(string url, IDictionary<string, string> headers)
        {
            return GetResponse(url, headers).Text;
        }

        public BrareliaHttpResponse PostForm(string url, IDictionary<string, string> form, IDictionary<string, string> headers)
        {
            var body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in form ?? new Dictionary<string, string>())
            {
                if (body.Length > 0) body.Append('&');
                body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
            }
            HttpWebRequest request = Create(url, "POST", headers);
            request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            return Send(request, Encoding.UTF8.GetBytes(body.ToString()));
        }

        public string PostJson(string url, string json, IDictionary<string, string> headers)
        {
            HttpWebRequest request = Create(url, "POST", headers);
            request.ContentType = "application/json;charset=UTF-8";
            return Send(request, Encoding.UTF8.GetBytes(json ?? "")).Text;
        }

        public string PostMultipart(string url, IDictionary<string, string> form, string fileField, string fileName, byte[] content, IDictionary<string, string> headers)
        {
            string boundary = "----WebKitFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
            using (var body = new MemoryStream())
            {
                foreach (KeyValuePair<string, string> field in form ?? new Dictionary<string, string>())
                {
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + (field.Value ?? "") + "\r\n");
                }
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName +
                    "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(content, 0, content.Length);
                Write(body, "\r\n--" + boundary + "--\r\n");
                HttpWebRequest request = Create(url, "POST", headers);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                return Send(request, body.ToArray()).Text;
            }
        }

        public static IDictionary<string, string> HtmlHeaders(string referer)
        {
            var headers = new Dictionary<string, string>
            {
                { "Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8" },
                { "Referer", referer }
            };
            ChromeHttpProfile.AddNavigationHeaders(headers);
            return headers;
        }

        public static IDictionary<string, string> AjaxHeaders(string referer)
        {
            return new Dictionary<string, string>
            {
                { "Accept", "application/json, text/javascript, */*; q=0.01" },
                { "X-Requested-With", "XMLHttpRequest" },
                { "Referer", referer }
            };
        }

        public static IDictionary<string, string> AjaxPostHeaders(string referer)
        {
            IDictionary<string, string> headers = AjaxHeaders(referer);
            headers["Origin"] = "https://xsxejy.brarelia.gov.cn";
            return headers;
        }

        public static IDictionary<string, string> UploadHeaders(string referer)
        {
            IDictionary<string, string> headers = AjaxPostHeaders(referer);
            headers["Accept"] = "*/*";
            return headers;
        }

        public static IDictionary<string, string> DownloadHeaders(string referer)
        {
            return new Dictionary<string, string>
            {
                { "Accept", "*/*" },
                { "Referer", referer }
            };
        }

        public static IDictionary<string, string> BidwebHeaders(string contentType = null)
        {
            var headers = new Dictionary<string, string>
            {
                { "Accept", "application/json, text/plain, */*" },
                { "Referer", "https://xsxejy.brarelia.gov.cn/bidweb/" },
                { "Origin", "https://xsxejy.brarelia.gov.cn" }
            };
            if (!string.IsNullOrWhiteSpace(contentType))
                headers["Content-Type"] = contentType;
            return headers;
        }

        public static bool IsLoginPage(BrareliaHttpResponse response, string text)
        {
            string path = response == null || response.ResponseUri == null ? "" : response.ResponseUri.AbsolutePath;
            if (path.EndsWith("/login", StringComparison.OrdinalIgnoreCase) || path.IndexOf("/login.", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            text = text ?? "";
            return text.IndexOf("id=\"loginForm\"", StringComparison.OrdinalIgnoreCase) >= 0
                || text.IndexOf("/login/caLogin", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private HttpWebRequest Create(string url, string method, IDictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(BrareliaEndpoints.Resolve(url));
            ChromeHttpProfile.Apply(request);
            request.Method = method;
            request.CookieContainer = _cookies;
            request.AllowAutoRedirect = true;
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
            {
                if (string.Equals(header.Key, "Accept", StringComparison.OrdinalIgnoreCase)) request.Accept = header.Value;
                else if (string.Equals(header.Key, "Referer", StringComparison.OrdinalIgnoreCase)) request.Referer = header.Value;
                else if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = header.Value;
                else if (string.Equals(header.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = header.Value;
                else if (string.Equals(header.Key, "Connection", StringComparison.OrdinalIgnoreCase) || string.Equals(header.Key, "Host", StringComparison.OrdinalIgnoreCase)) continue;
                else request.Headers[header.Key] = header.Value;
            }
            return request;
        }

        private static BrareliaHttpResponse Send(HttpWebRequest request, byte[] body)
        {
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return Read(request);
        }

        private static BrareliaHttpResponse Read(HttpWebRequest request)
        {
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var buffer = new MemoryStream())
            {
                using (Stream stream = response.GetResponseStream())
                    stream.CopyTo(buffer);
                byte[] bytes = buffer.ToArray();
                Encoding encoding = Encoding.UTF8;
                try
                {
                    if (!string.IsNullOrWhiteSpace(response.CharacterSet)) encoding = Encoding.GetEncoding(response.CharacterSet);
                }
                catch (ArgumentException)
                {
                }
                return new BrareliaHttpResponse
                {
                    Body = bytes,
                    Text = encoding.GetString(bytes),
                    ContentType = response.ContentType,
                    ContentDisposition = response.Headers["Content-Disposition"],
                    ResponseUri = response.ResponseUri,
                    StatusCode = response.StatusCode
                };
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Value(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : "";
        }

        private static string Shorten(string value)
        {
            value = value ?? "";
            return value.Length <= 200 ? value : value.Substring(0, 200) + "...";
        }
    }
}
