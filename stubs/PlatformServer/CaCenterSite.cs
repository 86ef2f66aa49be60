// Stand-in for the CA center the zhaotx-built trading sites trust (ca.zhaotx.cn), served under /ca.zhaotx.cn/...
// (the clients' AUTOBID_PLATFORM_BASE_URL setting maps the host there):
//   GET  /api/v1/ca-center/verify/ca?caNo=a,b&systemCode=..&callback=cb -> cb({"code":"200","data":[registered caNo]})
//   POST /api/v1/ca-center/verify/binding/project {blockId, systemCode, caNo} -> {"code":"200"} when the CA may act on that section
//   POST /api/v1/ca-center/verify/signature {blockId, caNo} -> {"code":"200"} likewise; otherwise code 500 with a message.
// Its registry is the certificates and sections of --selsarix FILE (a certificate acts on the sections it lists) and
// of --norravik FILE (a certificate acts on every section of that file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PlatformServer
{
    internal sealed class CaCenterSite : IPlatformSite
    {
        private const string Host = "/ca.zhaotx.cn";
        private readonly Dictionary<string, HashSet<string>> _sectionsByCa = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

        public CaCenterSite(ServerOptions options)
        {
            foreach (string option in new[] { "selsarix", "norravik" })
            {
                string path = options.Get(option, "");
                if (path.Length == 0) continue;
                var root = (IDictionary<string, object>)Http.Json.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
                var all = List(root, "projects").Select(item => Http.GetString(item, "section_id").ToUpperInvariant()).ToList();
                foreach (var certificate in List(root, "certificates"))
                {
                    string caNo = Http.GetString(certificate, "ca_no");
                    object listed;
                    var sections = option == "selsarix" && certificate.TryGetValue("sections", out listed) && listed is System.Collections.IEnumerable
                        ? ((System.Collections.IEnumerable)listed).Cast<object>().Select(item => Convert.ToString(item).ToUpperInvariant()) : all;
                    if (!_sectionsByCa.ContainsKey(caNo)) _sectionsByCa[caNo] = new HashSet<string>(StringComparer.Ordinal);
                    _sectionsByCa[caNo].UnionWith(sections);
                }
            }
        }

        public bool TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (_sectionsByCa.Count == 0 || !path.StartsWith(Host + "/", StringComparison.Ordinal)) return false;
            path = path.Substring(Host.Length);
            if (path == "/api/v1/ca-center/verify/ca")
            {
                var allowed = (context.Request.QueryString["caNo"] ?? "").Split(',').Where(_sectionsByCa.ContainsKey).ToArray();
                string callback = context.Request.QueryString["callback"] ?? "callback";
                Http.WriteText(context, 200, "application/javascript", callback + "(" + Http.Json.Serialize(new Dictionary<string, object> { { "code", "200" }, { "data", allowed } }) + ")");
                return true;
            }
            if (path != "/api/v1/ca-center/verify/binding/project" && path != "/api/v1/ca-center/verify/signature") return false;
            var body = Http.ReadJsonBody(context.Request);
            HashSet<string> sections;
            bool known = _sectionsByCa.TryGetValue(Http.GetString(body, "caNo"), out sections);
            bool bound = known && sections.Contains(Http.GetString(body, "blockId").ToUpperInvariant());
            Http.WriteJson(context, 200, bound ? new Dictionary<string, object> { { "code", "200" }, { "message", "ok" } }
                : new Dictionary<string, object> { { "code", "500" }, { "message", known ? "证书未绑定该标段" : "证书未登记" } });
            return true;
        }

        internal static IEnumerable<IDictionary<string, object>> List(IDictionary<string, object> root, string key)
        {
            object value;
            return root != null && root.TryGetValue(key, out value) && value is System.Collections.IEnumerable ? ((System.Collections.IEnumerable)value).OfType<IDictionary<string, object>>() : Enumerable.Empty<IDictionary<string, object>>();
        }

        /// <summary>Query, urlencoded or multipart form fields (a multipart file field as Latin-1 text of its bytes; another body under "").</summary>
        internal static IDictionary<string, string> Form(HttpListenerRequest request)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string key in request.QueryString.AllKeys.Where(key => key != null)) values[key] = request.QueryString[key];
            if (!request.HasEntityBody) return values;
            byte[] body;
            using (var buffer = new MemoryStream()) { request.InputStream.CopyTo(buffer); body = buffer.ToArray(); }
            string type = request.ContentType ?? "";
            Encoding latin = Encoding.GetEncoding(28591);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                string boundary = "--" + type.Substring(type.IndexOf("boundary=", StringComparison.Ordinal) + 9).Trim('"');
                foreach (string part in latin.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    Match name = Regex.Match(part, "name=\"([^\"]+)\"");
                    if (split < 0 || !name.Success) continue;
                    string content = part.Substring(split + 4);
                    if (content.EndsWith("\r\n", StringComparison.Ordinal)) content = content.Substring(0, content.Length - 2);
                    values[name.Groups[1].Value] = part.Substring(0, split).Contains("filename=") ? content : Encoding.UTF8.GetString(latin.GetBytes(content));
                }
            }
            else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string pair in Encoding.UTF8.GetString(body).Split('&').Where(item => item.Length > 0))
                {
                    int eq = pair.IndexOf('=');
                    values[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = WebUtility.UrlDecode(eq < 0 ? "" : pair.Substring(eq + 1));
                }
            }
            else values[""] = Encoding.UTF8.GetString(body);
            return values;
        }

        internal static string Id(string kind, string seed) { using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(kind + ":" + seed))).Replace("-", ""); }
        internal static string Md5(byte[] data) { using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant(); }
    }
}
