// Stand-in for the Selsarix (LPXEJY) trading site (lxyg.lpqfpt.cn), served under /lxyg.lpqfpt.cn/... (the client's
// AUTOBID_PLATFORM_BASE_URL setting maps the host there). Registry from --selsarix FILE (JSON: certificates
// [{ca_no, company, org_code, sections[]}], projects [{project_number, project_name, section_id, tender_file, deadline?,
// clarifications[{title, file}], opening_at, opening_url}], personnel [{org_code, id, xm, zjh, sjh, lx ("xmfzr", "10"
// or "8"), zt}]). State in memory: CA sessions, participation, each company's process node, chunked uploads,
// response-file records and receipts. Past a project's deadline the platform refuses uploads and deletions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PlatformServer
{
    internal sealed class SelsarixSite : IPlatformSite
    {
        private const string Host = "/lxyg.lpqfpt.cn";
        private static readonly string[] Nodes = { "/jy/zbgghzbwj/zbgghzbwjTbrView", "/jy/zbwjcqxg/tbrZbwjTyhzList", "/jy/tbwj/tbwjForm" };
        private readonly object _sync = new object();
        private readonly List<IDictionary<string, object>> _certificates = new List<IDictionary<string, object>>();
        private readonly List<IDictionary<string, object>> _personnel = new List<IDictionary<string, object>>();
        private readonly List<Project> _projects = new List<Project>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SortedDictionary<int, byte[]>> _chunks = new Dictionary<string, SortedDictionary<int, byte[]>>(StringComparer.OrdinalIgnoreCase);

        private sealed class Session { public string Id, Csrf, CaNo, OrgCode, Company; public Project Current; }
        private sealed class Record { public string Id, AttachmentId, Name, Md5, Org; public bool Valid; }
        private sealed class Project
        {
            public string Number, Name, AnnouncementId, ProjectId, SectionId, TenderFile, TenderAttachment, OpeningAt, OpeningUrl, Deadline;
            public List<string> Clarifications = new List<string>();
            public HashSet<string> Participants = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, int> NodeByOrg = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            public List<Record> Records = new List<Record>();
        }

        public SelsarixSite(ServerOptions options)
        {
            string path = options.Get("selsarix", "");
            if (path.Length == 0) return;
            var root = (IDictionary<string, object>)Http.Json.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
            _certificates.AddRange(CaCenterSite.List(root, "certificates"));
            _personnel.AddRange(CaCenterSite.List(root, "personnel"));
            foreach (var item in CaCenterSite.List(root, "projects"))
            {
                var project = new Project
                {
                    Number = Http.GetString(item, "project_number"), Name = Http.GetString(item, "project_name"), SectionId = Http.GetString(item, "section_id").ToUpperInvariant(),
                    TenderFile = Http.GetString(item, "tender_file"), OpeningAt = Http.GetString(item, "opening_at"), OpeningUrl = Http.GetString(item, "opening_url"), Deadline = Http.GetString(item, "deadline")
                };
                project.AnnouncementId = CaCenterSite.Id("announcement", project.Number);
                project.ProjectId = CaCenterSite.Id("project", project.Number);
                project.TenderAttachment = CaCenterSite.Id("tender", project.Number);
                foreach (var clarification in CaCenterSite.List(item, "clarifications"))
                    project.Clarifications.Add("<tr><td>" + Escape(Http.GetString(clarification, "title")) + "</td><td><a onclick=\"xzxgfj('" +
                        CaCenterSite.Id("clarification", Http.GetString(clarification, "file")) + "')\">" + Escape(Http.GetString(clarification, "file")) + "</a></td></tr>");
                _projects.Add(project);
            }
        }

        public bool TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(Host + "/", StringComparison.Ordinal)) return false;
            path = path.Substring(Host.Length);
            var form = CaCenterSite.Form(context.Request);
            lock (_sync) return Request(context, path, form, SessionOf(context));
        }

        private bool Request(HttpListenerContext context, string path, IDictionary<string, string> form, Session session)
        {
            Project project;
            Match match;
            if (path == "/" || path == "/toplogin") return Html(context, "<html><script>var CSRFToken = '" + session.Csrf + "';</script><form action=\"submitCAlogin\"></form></html>");
            if (path == "/check/login")
                return Json(context, new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "canLogin", Certificate(Value(form, "caNo")) != null && Value(form, "CSRFToken") == session.Csrf } } } });
            if (path == "/submitCAlogin") return Text(context, Login(session, form) ? "success" : "fail");
            if (path == "/jy/qyry/xmfzrData" || path == "/jy/qyry/ryData")
            {
                bool managers = path == "/jy/qyry/xmfzrData";
                return Json(context, new Dictionary<string, object> { { "list", _personnel.Where(item => Http.GetString(item, "org_code") == Value(form, "zzjgdm") &&
                    (managers ? Http.GetString(item, "lx") == "xmfzr" : Http.GetString(item, "lx") != "xmfzr")).Select(item => new Dictionary<string, object> {
                    { "id", Http.GetString(item, "id") }, { "xm", Http.GetString(item, "xm") }, { "zjh", Http.GetString(item, "zjh") }, { "sjh", Http.GetString(item, "sjh") },
                    { "lx", Http.GetString(item, "lx") }, { "zt", Http.GetString(item, "zt") } }).ToArray() } });
            }
            if (session.CaNo == null)
            {
                context.Response.Redirect(context.Request.Url.GetLeftPart(UriPartial.Authority) + Host + "/toplogin");
                context.Response.Close();
                return true;
            }
            if (Value(form, "CSRFToken") != session.Csrf && context.Request.HttpMethod == "POST") return Text(context, "CSRF", 403);
            if (path == "/index") return Html(context, "<html><script>var CSRFToken = '" + session.Csrf + "';</script>首页 " + Escape(session.Company) + "</html>");
            if (path == "/jy/zbgg/zbggdata")
            {
                string term = Value(form, "search_gjz");
                return Text(context, "<rows>" + string.Concat(_projects.Where(item => term.Length > 0 && item.Number.Contains(term)).Select(item => "<row id=\"" + item.AnnouncementId +
                    "\"><cell>1</cell><cell>施工</cell><cell>" + Escape(item.Name) + "</cell><cell>招标公告</cell><cell>" + Escape(item.Number) + "</cell></row>")) + "</rows>", 200, "text/xml");
            }
            if ((match = Regex.Match(path, "^/jy/zbgg/zbggBm/([A-F0-9]{32})$")).Success && (project = _projects.FirstOrDefault(item => item.AnnouncementId == match.Groups[1].Value)) != null)
                return Html(context, "<script>var zbxmId = '" + project.ProjectId + "';</script><a onclick=\"seeBd('" + project.SectionId + "')\">标段</a>" +
                    (project.Participants.Contains(session.OrgCode) ? "<a onclick=\"jrlc('" + project.ProjectId + "')\">进入流程</a>" : "<a onclick=\"bm('" + project.SectionId + "')\">参与</a>"));
            if ((match = Regex.Match(path, "^/jy/zbgg/sfyzz/([A-F0-9]{32})$")).Success) return Text(context, BySection(match.Groups[1].Value) != null ? "true" : "false");
            if ((match = Regex.Match(path, "^/jy/tbbm/bm/([A-F0-9]{32})$")).Success && (project = BySection(match.Groups[1].Value)) != null)
            {
                project.Participants.Add(session.OrgCode);
                return Json(context, new Dictionary<string, object> { { "tags", "hytg" } });
            }
            if (path == "/jy/zbxm/kkbxmData")
            {
                string term = FirstNonEmpty(Value(form, "search_xmbh"), Value(form, "search_zbxmbh"));
                return Text(context, "<rows>" + string.Concat(_projects.Where(item => term.Length > 0 && item.Number == term && item.Participants.Contains(session.OrgCode)).Select(item =>
                    "<row id=\"" + CaCenterSite.Id("opening", item.Number) + "\">" + string.Concat(new[] { "1", item.Name, item.Number, item.Name, item.Number, "施工", "公开招标", item.OpeningAt, "", "", "", "", "待开标", "" }
                    .Select(cell => "<cell>" + Escape(cell) + "</cell>")) + "</row>")) + "</rows>", 200, "text/xml");
            }
            if ((match = Regex.Match(path, "^/jy/zbxm/kkbxmpd/([A-F0-9]{32})$")).Success)
            {
                project = _projects.FirstOrDefault(item => CaCenterSite.Id("opening", item.Number) == match.Groups[1].Value && item.Participants.Contains(session.OrgCode));
                bool open = project != null && project.Records.Any(item => item.Org == session.OrgCode && item.Valid);
                return Json(context, new Dictionary<string, object> { { "sfkjr", open }, { "kbbxmdz", open ? project.OpeningUrl : "" } });
            }
            if ((match = Regex.Match(path, "^/upload/isCheckFileExit/([A-F0-9]{32})$")).Success)
                return Text(context, _projects.Any(item => item.TenderAttachment == match.Groups[1].Value && item.Participants.Contains(session.OrgCode) && File.Exists(item.TenderFile)) ? "true" : "false");
            project = Joined(session, Value(form, "zbxmId"), Value(form, "bdId")) ?? session.Current;
            session.Current = project;
            if (project == null) return Text(context, "项目不存在或未参与", 404);
            int node = project.NodeByOrg.ContainsKey(session.OrgCode) ? project.NodeByOrg[session.OrgCode] : (project.NodeByOrg[session.OrgCode] = 0);
            if (path == "/lc/lczjd/getjylcProcess")
            {
                var page = new StringBuilder("<script>var zbxmId = '" + project.ProjectId + "'; var djLczjdId = '" + NodeId(project, node) + "'; var currFwdz = '" + Nodes[node] + "?a=1';</script>");
                for (int index = 0; index <= node; index++) page.Append("<li onclick=\"openlcjd('" + Nodes[index] + "','" + project.ProjectId + "','" + NodeId(project, index) + "')\"></li>");
                return Html(context, page.ToString());
            }
            if (path == "/lc/lczt/tbrSubmitDqcz" || path == "/lc/lczt/tbrZbwjSubmitDqcz")
            {
                if ((path == "/lc/lczt/tbrZbwjSubmitDqcz") != (node == 1) || node >= Nodes.Length - 1) return Json(context, new Dictionary<string, object> { { "msg", "当前节点不能提交" } });
                project.NodeByOrg[session.OrgCode] = node + 1;
                return Json(context, new Dictionary<string, object> { { "reloadUrl", "/lc/lczjd/getjylcProcess?zbxmId=" + project.ProjectId } });
            }
            if (path == Nodes[0])
                return Html(context, "<li title='" + Escape(Path.GetFileName(project.TenderFile)) + "'><a onclick=\"downLoad('" + project.TenderAttachment + "','" + project.SectionId + "')\">下载</a></li>");
            if (path == "/jy/zbwj/downLoadZbwjPd") return Json(context, new Dictionary<string, object> { { "jg", Value(form, "fjId") == project.TenderAttachment } });
            if (path == "/upload/downloadZbwj")
            {
                if (Value(form, "id") != project.TenderAttachment) return Text(context, "附件不存在", 404);
                byte[] data = File.ReadAllBytes(project.TenderFile);
                context.Response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(Path.GetFileName(project.TenderFile)));
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.OutputStream.Close();
                return true;
            }
            if (path == Nodes[1]) return Html(context, "<script>var cqxgLx = '2';</script>");
            if (path == "/jy/zbwjcqxg/tbrZbwjTyhzDate")
                return Json(context, new Dictionary<string, object> { { "cqxg", "<table>" + (project.Clarifications.Count == 0 ? "<tr class=\"noDate\"><td>暂无数据</td></tr>" : string.Concat(project.Clarifications)) + "</table>" }, { "tyhz", "" } });
            if (node != 2) return Text(context, "当前不在投标文件节点", 409);
            var mine = project.Records.Where(item => item.Org == session.OrgCode).ToList();
            if (path == Nodes[2])
                return Html(context, "<script>var qyryId = '" + CaCenterSite.Id("bidder", session.OrgCode) + "';</script><a onclick=\"uploadShow('files_" + project.SectionId + "','sxfj_" + project.SectionId +
                    "','tbwjTable','23','1','1','" + project.SectionId + "','" + project.ProjectId + "','tbwj')\">上传</a>" +
                    "<input id=\"files_" + project.SectionId + "\" value=\"" + string.Join(",", mine.Where(item => item.Valid).Select(item => item.AttachmentId)) + "\"/>" +
                    "<input id=\"sxfj_" + project.SectionId + "\" value=\"" + string.Join(",", mine.Where(item => !item.Valid).Select(item => item.AttachmentId)) + "\"/>");
            if (path == "/jy/tbwj/tbwjGrid") return Html(context, Grid(project, mine));
            if (path == "/jy/tbwj/checkTbdjjzsj")
                return Json(context, new Dictionary<string, object> { { "msg", Closed(project) ? "已超过投标文件递交截止时间" : "success" }, { "wjlx", "tbwj" } });
            if (path == "/upload/tbwjUpload/") return Html(context, "<script>var CSRFToken = '" + session.Csrf + "';</script><div id=\"uploader\"></div>");
            if (path == "/upload/checkFile" && Value(form, "status") == "chunkCheck")
            {
                SortedDictionary<int, byte[]> parts;
                int index = int.Parse(Value(form, "chunkIndex"), CultureInfo.InvariantCulture);
                bool have = _chunks.TryGetValue(Value(form, "uniqueFileName"), out parts) && parts.ContainsKey(index) && CaCenterSite.Md5(parts[index]) == Value(form, "chunk_md5Mark");
                return Json(context, new Dictionary<string, object> { { "state", true }, { "msg", have } });
            }
            if (path == "/upload/uploadFile")
            {
                string md5 = Value(form, "md5_val");
                if (!_chunks.ContainsKey(md5)) _chunks[md5] = new SortedDictionary<int, byte[]>();
                _chunks[md5][form.ContainsKey("chunk") ? int.Parse(form["chunk"], CultureInfo.InvariantCulture) : 0] = Encoding.GetEncoding(28591).GetBytes(Value(form, "file"));
                return Json(context, new Dictionary<string, object> { { "state", true } });
            }
            if (path == "/upload/checkFile" && Value(form, "status") == "chunksMerge")
            {
                SortedDictionary<int, byte[]> parts;
                if (!_chunks.TryGetValue(Value(form, "uniqueFileName"), out parts) || parts.Count != int.Parse(Value(form, "chunks"), CultureInfo.InvariantCulture) + 1)
                    return Json(context, new Dictionary<string, object> { { "state", false } });
                byte[] merged = parts.Values.SelectMany(item => item).ToArray();
                if (CaCenterSite.Md5(merged) != Value(form, "uniqueFileName")) return Json(context, new Dictionary<string, object> { { "state", false }, { "msg", "md5" } });
                string id = CaCenterSite.Id("attachment", Guid.NewGuid().ToString());
                _files[id] = merged;
                _names[id] = Value(form, "name");
                _chunks.Remove(Value(form, "uniqueFileName"));
                return Json(context, new Dictionary<string, object> { { "state", true }, { "id", id } });
            }
            if (path == "/upload/checkPMtbwjVersion")
            {
                var file = _files.Values.FirstOrDefault(item => CaCenterSite.Md5(item) == Value(form, "fileMd5"));
                Match hash = file == null ? Match.Empty : Regex.Match(Encoding.UTF8.GetString(file, Math.Max(0, file.Length - 65536), Math.Min(file.Length, 65536)), "<HASH>([0-9A-Fa-f]+)</HASH>");
                return Text(context, hash.Success && string.Equals(hash.Groups[1].Value, Sha256(File.ReadAllBytes(project.TenderFile)), StringComparison.OrdinalIgnoreCase) ? "true" : "false");
            }
            if (path == "/jy/tbwj/createTbwj")
            {
                byte[] file;
                if (Closed(project)) return Text(context, "-1");
                if (!_files.TryGetValue(Value(form, "fjId"), out file)) return Text(context, "-2");
                if (mine.Any(item => item.AttachmentId == Value(form, "fjId"))) return Text(context, "-3");
                foreach (var record in mine) record.Valid = false;
                project.Records.Add(new Record { Id = CaCenterSite.Id("record", Guid.NewGuid().ToString()), AttachmentId = Value(form, "fjId"), Name = _names[Value(form, "fjId")], Md5 = CaCenterSite.Md5(file), Org = session.OrgCode, Valid = true });
                return Text(context, "1");
            }
            if ((match = Regex.Match(path, "^/jy/tbwj/hzd/([A-F0-9]{32})$")).Success)
            {
                var record = mine.FirstOrDefault(item => item.Id == match.Groups[1].Value && item.AttachmentId == Value(form, "fjId"));
                if (record == null) return Text(context, "回执不存在", 404);
                return Html(context, "<form id=\"myform\"><input name=\"bd\" value=\"" + Escape(project.Name) + "\"/><input name=\"fjId\" value=\"" + record.AttachmentId +
                    "\"/><input name=\"wjjym\" value=\"" + record.Md5 + "\"/><input name=\"tbr\" value=\"" + Escape(session.Company) + "\"/><input name=\"dysj\" disabled value=\"" +
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\"/><input name=\"CSRFToken\" value=\"" + session.Csrf + "\"/></form>");
            }
            if ((match = Regex.Match(path, "^/jy/tbwj/deleteTbwjfj/([A-F0-9]{32})$")).Success)
            {
                if (Closed(project)) return Text(context, "-1");
                int removed = project.Records.RemoveAll(item => item.Org == session.OrgCode && item.Valid && item.Id == match.Groups[1].Value && item.AttachmentId == Value(form, "fjId"));
                return Text(context, removed == 1 ? "1" : "-1");
            }
            return Text(context, "Not found: " + path, 404);
        }

        private bool Login(Session session, IDictionary<string, string> form)
        {
            var certificate = Certificate(Value(form, "CAname"));
            if (certificate == null || Value(form, "CSRFToken") != session.Csrf) return false;
            session.CaNo = Http.GetString(certificate, "ca_no");
            session.OrgCode = Http.GetString(certificate, "org_code");
            session.Company = Http.GetString(certificate, "company");
            return true;
        }

        private static bool Closed(Project project)
        {
            DateTime deadline;
            return DateTime.TryParse(project.Deadline, CultureInfo.InvariantCulture, DateTimeStyles.None, out deadline) && DateTime.Now >= deadline;
        }

        private Project Joined(Session session, params string[] ids)
        {
            return _projects.FirstOrDefault(item => item.Participants.Contains(session.OrgCode ?? "") && ids.Any(id => id.Length > 0 && (id.Equals(item.ProjectId, StringComparison.OrdinalIgnoreCase) || id.Equals(item.SectionId, StringComparison.OrdinalIgnoreCase))));
        }

        private static string Grid(Project project, IEnumerable<Record> records)
        {
            return string.Concat(records.Select(item => "<tr><td>" + Escape(item.Name) + "</td><td>" + (item.Valid ? "有效" : "失效") + "</td><td><a onclick=\"deleteFj('" + project.SectionId + "','" + item.Id + "','" +
                item.AttachmentId + "','1')\">删除</a>" + (item.Valid ? " <a onclick=\"hzd('" + item.Id + "','" + item.AttachmentId + "')\">回执</a>" : "") + "</td></tr>"));
        }

        private Project BySection(string sectionId) { return _projects.FirstOrDefault(item => item.SectionId == sectionId); }
        private IDictionary<string, object> Certificate(string caNo) { return string.IsNullOrWhiteSpace(caNo) ? null : _certificates.FirstOrDefault(item => Http.GetString(item, "ca_no") == caNo); }

        private Session SessionOf(HttpListenerContext context)
        {
            Cookie cookie = context.Request.Cookies["LPSESSION"];
            Session session;
            if (cookie == null || !_sessions.TryGetValue(cookie.Value, out session))
            {
                session = new Session { Id = Guid.NewGuid().ToString("N"), Csrf = Guid.NewGuid().ToString("N") };
                _sessions[session.Id] = session;
                context.Response.AppendCookie(new Cookie("LPSESSION", session.Id, "/"));
            }
            return session;
        }

        private static string FirstNonEmpty(params string[] values) { return values.FirstOrDefault(value => !string.IsNullOrEmpty(value)) ?? ""; }
        private static string Value(IDictionary<string, string> form, string key) { string value; return form.TryGetValue(key, out value) ? value : ""; }
        private static string NodeId(Project project, int node) { return CaCenterSite.Id("node" + node, project.ProjectId); }
        private static string Sha256(byte[] data) { using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant(); }
        /// <summary>HTML escaping of the markup characters only; Chinese text stays as the site writes it.</summary>
        private static string Escape(string value) { return (value ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;"); }
        private static bool Html(HttpListenerContext context, string html) { Http.WriteText(context, 200, "text/html; charset=utf-8", html); return true; }
        private static bool Json(HttpListenerContext context, object value) { Http.WriteJson(context, 200, value); return true; }
        private static bool Text(HttpListenerContext context, string text, int status = 200, string type = "text/plain") { Http.WriteText(context, status, type + "; charset=utf-8", text); return true; }
    }
}
