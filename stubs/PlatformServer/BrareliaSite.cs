// Stand-in for the Brarelia (XSXEJY) trading platform xsxejy.brarelia.gov.cn: the trading site (/xe: CA login,
// tender file download, project searches, clarification records, bid financing form, chunked upload, saveOrUpdate)
// and its opening hall (/bidweb: token entry, opening projects, sign-in). Served under /xsxejy.brarelia.gov.cn/...
// (the client's AUTOBID_PLATFORM_BASE_URL setting maps the host there). Registry from --brarelia FILE (JSON:
// certificates [{serial, company}], projects [{project_code, project_id?, project_name, tender_file, clarifications [name],
// opening, closed}]). State in memory: sessions, uploads, submissions, sign-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PlatformServer
{
    internal sealed class BrareliaSite : IPlatformSite
    {
        private const string Host = "/xsxejy.brarelia.gov.cn";
        private const string LoginPage = "<html><body><form id=\"loginForm\" action=\"/xe/login/caLogin\" method=\"post\">CA登录</form></body></html>";
        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _certificates = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Project> _projects = new List<Project>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, SortedDictionary<int, byte[]>> _chunks = new Dictionary<string, SortedDictionary<int, byte[]>>();
        private readonly Dictionary<string, byte[]> _uploads = new Dictionary<string, byte[]>();

        private sealed class Project
        {
            public string Code, Name, Id, TenderFile;
            public bool Opening, Closed;
            public List<string> Clarifications = new List<string>();
            public Dictionary<string, string> Submissions = new Dictionary<string, string>(StringComparer.Ordinal);
            public HashSet<string> Signed = new HashSet<string>(StringComparer.Ordinal);
        }

        public BrareliaSite(ServerOptions options)
        {
            string path = options.Get("brarelia", "");
            if (path.Length == 0) return;
            var root = (IDictionary<string, object>)Http.Json.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
            foreach (var item in List(root, "certificates"))
                _certificates[Http.GetString(item, "serial")] = Http.GetString(item, "company");
            foreach (var item in List(root, "projects"))
            {
                var project = new Project
                {
                    Code = Http.GetString(item, "project_code"), Name = Http.GetString(item, "project_name"),
                    TenderFile = Http.GetString(item, "tender_file"),
                    Opening = Http.GetString(item, "opening") == "True", Closed = Http.GetString(item, "closed") == "True"
                };
                project.Id = Http.GetString(item, "project_id");
                if (project.Id.Length == 0) project.Id = Hex(Encoding.UTF8.GetBytes(project.Code));
                object clarifications;
                if (item.TryGetValue("clarifications", out clarifications) && clarifications is object[])
                    project.Clarifications.AddRange(((object[])clarifications).Select(Convert.ToString));
                _projects.Add(project);
            }
        }

        public bool TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(Host + "/", StringComparison.Ordinal)) return false;
            path = path.Substring(Host.Length);
            lock (_sync)
            {
                if (path.StartsWith("/bidweb/", StringComparison.Ordinal)) Bidweb(context, path);
                else Trading(context, path);
            }
            return true;
        }

        private void Trading(HttpListenerContext context, string path)
        {
            HttpListenerRequest request = context.Request;
            if (path == "/xe/login")
            {
                Session(context, true);
                Http.WriteText(context, 200, "text/html; charset=utf-8", LoginPage);
                return;
            }
            if (path == "/xe/login/caLogin")
            {
                string id = Session(context, true);
                var form = Form(request);
                string serial = Get(form, "certSerial");
                if (Get(form, "certBase64").Length == 0 || Get(form, "encryptCertBase64").Length == 0 || !_certificates.ContainsKey(serial))
                {
                    Http.WriteText(context, 200, "text/html; charset=utf-8", LoginPage.Replace("CA登录", "CA登录：证书未注册"));
                    return;
                }
                _sessions[id] = serial;
                Redirect(context, "/xe/index");
                return;
            }
            string company = Company(context);
            if (company == null)
            {
                Http.WriteText(context, 200, "text/html; charset=utf-8", LoginPage);
                return;
            }
            Project project;
            switch (path)
            {
                case "/xe/index":
                    Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>" + WebUtility.HtmlEncode(company) + "</body></html>");
                    return;
                case "/xe/projectfile/downloadTPBuyprojectfilePakge":
                    project = _projects.FirstOrDefault(p => p.Id == request.QueryString["id"] && File.Exists(p.TenderFile));
                    if (project == null) { Http.WriteText(context, 404, "text/plain", "no tender file"); return; }
                    string name = project.Name + ".招标文件";
                    context.Response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(name));
                    WriteBytes(context, "application/octet-stream", File.ReadAllBytes(project.TenderFile));
                    return;
                case "/xe/tenderproject/searchTenderproject":
                case "/xe/bidfinancing/searchBidfinancing":
                case "/xe/bidfinancing/searchSubmitFile":
                    string q = Get(Form(request), "q");
                    var rows = _projects.Where(p => q.Length == 0 || p.Code.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(p => new Dictionary<string, object>
                        {
                            { "projectCode", p.Code }, { "projectName", p.Name }, { "projectId", p.Id },
                            { "bidfinancingId", p.Submissions.ContainsKey(company) ? p.Id + "-" + Hex(Encoding.UTF8.GetBytes(company)).Substring(0, 8) : "" },
                            { "canedit", !p.Submissions.ContainsKey(company) }
                        }).ToList();
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "total", rows.Count }, { "rows", rows } });
                    return;
                case "/xe/tenderprogress/getProjectInfoByType":
                    string projectId = Get(Form(request), "projectId");
                    project = _projects.FirstOrDefault(p => p.Id == projectId);
                    if (project == null) { Http.WriteText(context, 404, "text/plain", "no project"); return; }
                    var html = new StringBuilder("<div class=\"panel-bodying\"><div class=\"information-body staticForm\">");
                    if (project.Clarifications.Count > 0)
                    {
                        html.Append("<div class=\"panel-text\">澄清文件</div><table class=\"myTable\"><tbody id=\"resultList\">");
                        for (int i = 0; i < project.Clarifications.Count; i++)
                            html.Append("<tr><td>" + (i + 1) + "</td><td>" + WebUtility.HtmlEncode(project.Clarifications[i]) +
                                "</td><td><a class=\"btn\" href=\"https://xsxejy.brarelia.gov.cn/xe/attachment/download?id=" + project.Id + "-" + i +
                                "\"><em class=\"icon-download-alt\"></em>下载</a></td></tr>");
                        html.Append("</tbody></table>");
                    }
                    html.Append("</div></div>");
                    Http.WriteText(context, 200, "text/html; charset=utf-8", html.ToString());
                    return;
                case "/xe/bidfinancing/bidfinancingForm":
                    project = _projects.FirstOrDefault(p => p.Id == request.QueryString["projectId"]);
                    if (project == null) { Http.WriteText(context, 404, "text/plain", "no project"); return; }
                    Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body><form>" +
                        "<input type=\"hidden\" id=\"projectId\" value=\"" + project.Id + "\"/>" +
                        "<input type=\"hidden\" id=\"id\" value=\"" + WebUtility.HtmlEncode(request.QueryString["id"] ?? "") + "\"/>" +
                        "<input type=\"hidden\" id=\"bidderName\" value=\"" + WebUtility.HtmlEncode(company) + "\"/></form></body></html>");
                    return;
                case "/xe/projectfile/getMD5BidByProjectId":
                    project = _projects.FirstOrDefault(p => p.Id == request.QueryString["id"]);
                    if (project == null || !File.Exists(project.TenderFile)) { Http.WriteJson(context, 200, new object[0]); return; }
                    using (var md5 = MD5.Create())
                        Http.WriteJson(context, 200, new object[] { new Dictionary<string, object> { { "projectId", project.Id }, { "md5", Hex(md5.ComputeHash(File.ReadAllBytes(project.TenderFile))) } } });
                    return;
                case "/xe/mutil/upload2":
                    Upload(context);
                    return;
                case "/xe/bidfinancing/saveOrUpdate":
                    var fields = Form(request);
                    project = _projects.FirstOrDefault(p => p.Id == Get(fields, "projectId"));
                    string filePath = Get(fields, "bidAttachments[0].filePath");
                    string refusal = project == null ? "项目不存在" : project.Closed ? "投标截止时间已过，不能提交投标文件" :
                        project.Submissions.ContainsKey(company) ? "已提交投标文件" : !_uploads.ContainsKey(filePath) ? "投标文件未上传" : null;
                    if (refusal != null) { Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", false }, { "msg", refusal } }); return; }
                    project.Submissions[company] = filePath;
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", true }, { "msg", "保存成功" } });
                    return;
                case "/xe/bidopen_new/conformBid":
                    string token = Guid.NewGuid().ToString("N");
                    _tokens[token] = company;
                    Redirect(context, "/bidweb/index.html?token=" + token);
                    return;
            }
            Http.WriteText(context, 404, "text/plain", "Not found: " + path);
        }

        private void Upload(HttpListenerContext context)
        {
            var parts = Multipart(context.Request);
            string hash = Text(parts, "fhashcode"), name = Text(parts, "fname");
            int blocks = int.Parse(Text(parts, "fblocks")), ready = int.Parse(Text(parts, "fready"));
            SortedDictionary<int, byte[]> chunks;
            if (!_chunks.TryGetValue(hash, out chunks)) _chunks[hash] = chunks = new SortedDictionary<int, byte[]>();
            byte[] data;
            chunks[ready] = parts.TryGetValue("file1", out data) ? data : new byte[0];
            if (chunks.Count < blocks)
            {
                Http.WriteJson(context, 200, new Dictionary<string, object> { { "chunk", ready } });
                return;
            }
            byte[] whole = chunks.Values.SelectMany(chunk => chunk).ToArray();
            _chunks.Remove(hash);
            string filePath = "/upload/" + hash + "/" + name;
            _uploads[filePath] = whole;
            Http.WriteJson(context, 200, new Dictionary<string, object>
            {
                { "filePath", filePath }, { "sizetext", (whole.Length / 1024.0).ToString("0.00") + "KB" },
                { "uploadTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
            });
        }

        private void Bidweb(HttpListenerContext context, string path)
        {
            HttpListenerRequest request = context.Request;
            if (path == "/bidweb/index.html")
            {
                Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>开标大厅</body></html>");
                return;
            }
            if (path == "/bidweb/proxyapi/oauth/tokenLogin")
            {
                string company;
                if (!_tokens.TryGetValue(request.QueryString["token"] ?? "", out company))
                {
                    Http.WriteJson(context, 200, Code(0, "token无效"));
                    return;
                }
                _tokens.Remove(request.QueryString["token"]);
                string id = Guid.NewGuid().ToString("N");
                _sessions["bidweb:" + id] = company;
                context.Response.AppendCookie(new Cookie("BIDWEBSESSION", id, "/"));
                Http.WriteJson(context, 200, Code(1, "成功"));
                return;
            }
            Cookie cookie = request.Cookies["BIDWEBSESSION"];
            string user;
            if (cookie == null || !_sessions.TryGetValue("bidweb:" + cookie.Value, out user))
            {
                Http.WriteJson(context, 401, Code(0, "未登录"));
                return;
            }
            string userId = Hex(Encoding.UTF8.GetBytes(user)).Substring(0, 16);
            string[] segments = path.Substring("/bidweb/proxyapi".Length).Trim('/').Split('/');
            string route = "/" + string.Join("/", segments.Take(Math.Min(3, segments.Length)));
            Project project;
            if (path == "/bidweb/proxyapi/userinfo")
            {
                Http.WriteJson(context, 200, Data(new Dictionary<string, object> { { "userId", userId }, { "userName", user } }));
                return;
            }
            if (path == "/bidweb/proxyapi/bid/section/page")
            {
                string key = Http.GetString(Http.ReadJsonBody(request), "searchKey");
                var rows = _projects.Where(p => p.Opening && (key.Length == 0 || p.Code.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(p => (object)new Dictionary<string, object> { { "id", p.Id }, { "sectionCode", p.Code }, { "sectionName", p.Name }, { "projectCode", p.Code } }).ToArray();
                Http.WriteJson(context, 200, Data(new Dictionary<string, object> { { "total", rows.Length }, { "rows", rows } }));
                return;
            }
            if (segments.Length == 3 && segments[0] == "openBidInfo" && segments[1] == "getStatus" && (project = Opening(segments[2])) != null)
            {
                Http.WriteJson(context, 200, Data(new Dictionary<string, object> { { "status", "signing" } }));
                return;
            }
            if (segments.Length == 4 && segments[0] == "bid" && segments[1] == "section" && segments[2] == "signProject" && (project = Opening(segments[3])) != null)
            {
                Http.WriteJson(context, 200, Code(1, "成功"));
                return;
            }
            if (segments.Length == 5 && segments[0] == "bid" && segments[1] == "present" && segments[2] == "getPresent" && (project = Opening(segments[3])) != null)
            {
                Http.WriteJson(context, 200, Data(new Dictionary<string, object> { { "signMark", project.Signed.Contains(user) ? "1" : "0" } }));
                return;
            }
            if (path == "/bidweb/proxyapi/bid/present/sueSigned")
            {
                var body = Http.ReadJsonBody(request);
                project = Opening(Http.GetString(body, "sectionId"));
                string refusal = project == null ? "未找到开标项目" : !project.Submissions.ContainsKey(user) ? "尚未投标，不能签到" :
                    project.Signed.Contains(user) ? "已签到" : Http.GetString(body, "linkman").Length == 0 ? "联系人不能为空" : null;
                if (refusal != null) { Http.WriteJson(context, 200, Code(0, refusal)); return; }
                project.Signed.Add(user);
                Http.WriteJson(context, 200, Code(1, "签到成功"));
                return;
            }
            Http.WriteJson(context, 404, Code(0, "not found: " + path));
        }

        private Project Opening(string sectionId)
        {
            return _projects.FirstOrDefault(p => p.Opening && p.Id == sectionId);
        }

        private string Session(HttpListenerContext context, bool create)
        {
            Cookie cookie = context.Request.Cookies["XESESSION"];
            if (cookie != null && (_sessions.ContainsKey(cookie.Value) || !create)) return cookie.Value;
            if (!create) return null;
            string id = Guid.NewGuid().ToString("N");
            _sessions[id] = null;
            context.Response.AppendCookie(new Cookie("XESESSION", id, "/"));
            return id;
        }

        private string Company(HttpListenerContext context)
        {
            string id = Session(context, false), serial;
            return id != null && _sessions.TryGetValue(id, out serial) && serial != null ? _certificates[serial] : null;
        }

        private static void Redirect(HttpListenerContext context, string path)
        {
            Uri url = context.Request.Url;
            context.Response.Redirect(url.Scheme + "://" + url.Authority + Host + path);
            context.Response.Close();
        }

        private static Dictionary<string, object> Code(int code, string message)
        {
            return new Dictionary<string, object> { { "code", code }, { "msg", message } };
        }

        private static Dictionary<string, object> Data(object data)
        {
            var reply = Code(1, "成功");
            reply["data"] = data;
            return reply;
        }

        private static void WriteBytes(HttpListenerContext context, string contentType, byte[] data)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.OutputStream.Close();
        }

        private static Dictionary<string, string> Form(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in Http.ReadBody(request).Split('&'))
            {
                if (pair.Length == 0) continue;
                string[] parts = pair.Split(new[] { '=' }, 2);
                form[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return form;
        }

        private static string Get(IDictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) && value != null ? value : "";
        }

        /// <summary>multipart/form-data parts by field name (file parts as bytes).</summary>
        private static Dictionary<string, byte[]> Multipart(HttpListenerRequest request)
        {
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var parts = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            byte[] marker = Encoding.ASCII.GetBytes(boundary);
            int position = IndexOf(body, marker, 0);
            while (position >= 0)
            {
                int start = position + marker.Length + 2;
                int next = IndexOf(body, marker, start);
                if (next < 0 || start >= body.Length) break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int nameStart = headers.IndexOf("name=\"", StringComparison.Ordinal) + 6;
                string name = headers.Substring(nameStart, headers.IndexOf('"', nameStart) - nameStart);
                int dataStart = headerEnd + 4, dataLength = next - 2 - dataStart;
                parts[name] = body.Skip(dataStart).Take(Math.Max(0, dataLength)).ToArray();
                position = next;
            }
            return parts;
        }

        private static string Text(Dictionary<string, byte[]> parts, string name)
        {
            byte[] value;
            return parts.TryGetValue(name, out value) ? Encoding.UTF8.GetString(value) : "";
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        private static IEnumerable<IDictionary<string, object>> List(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value is object[]
                ? ((object[])value).OfType<IDictionary<string, object>>()
                : Enumerable.Empty<IDictionary<string, object>>();
        }
    }
}
