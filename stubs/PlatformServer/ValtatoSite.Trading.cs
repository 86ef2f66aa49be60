// Stand-in for the Valtato trading site's response-file pages (bhb.hhtz.gov.cn/bj-tradding/xe/..., signed-in trading session only):
// bid sections of the registry's projects, qualification options (the registry's qualifications), chunked upload (mutil/upload),
// tender check, the response form, the blacklist check (never a hit), saveOrUpdate (state 2 draft, 1 submitted, 4 withdrawn),
// and the response records (searchBidfinancing). A record keeps the SHA-256 of the uploaded file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PlatformServer
{
    internal sealed partial class ValtatoSite
    {
        private const string Trading = "/bhb.hhtz.gov.cn/bj-tradding/xe/";
        private readonly ConcurrentDictionary<string, MemoryStream> _uploads = new ConcurrentDictionary<string, MemoryStream>();
        private readonly ConcurrentDictionary<string, string> _uploadedSha = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Dictionary<string, object>> _records = new ConcurrentDictionary<string, Dictionary<string, object>>();

        private bool TryTrading(HttpListenerContext context, string path)
        {
            if (!path.StartsWith(Trading, StringComparison.Ordinal)) return false;
            string page = path.Substring(Trading.Length);
            if (Session(context, "XESESSION") != "xe") { Redirect(context, "https://bhb.hhtz.gov.cn/bj-tradding/xe/login"); return true; }
            if (page == "mutil/upload") { Upload(context); return true; }
            var form = page == "bidfinancing/bidfinancingForm" || page == "bidfinancing/chooseTPBidFromTPBidfinancing"
                ? context.Request.QueryString : System.Web.HttpUtility.ParseQueryString(Http.ReadBody(context.Request));
            var project = ProjectByBid(form["bidId"] ?? form["bidid"] ?? form["projectId"] ?? "");
            switch (page)
            {
                case "bidfinancing/searchBidfinancing":
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "rows", _records.Values.Where(record => Http.GetString(record, "projectCode") == form["q"]).ToArray() } });
                    return true;
                case "bidfinancing/chooseTPBidFromTPBidfinancing":
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "rows", Projects().Where(item => Http.GetString(item, "project_code") == form["q"]).Select(Bid).ToArray() } });
                    return true;
                case "bid/getBidByBidId":
                    Http.WriteJson(context, 200, project == null ? new Dictionary<string, object>() : Bid(project));
                    return true;
                case "bidfinancing/getQualificationListByBidId":
                    var qualifications = project == null ? new object[0] : ((_registry.TryGetValue("qualifications", out var listed) ? listed as System.Collections.IEnumerable : null) ?? new object[0]).Cast<object>().ToArray();
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", true }, { "data", new[] { new Dictionary<string, object> { { "entName", _company }, { "qulifications", qualifications } } } } });
                    return true;
                case "bidfinancing/tenderCheck":
                    bool uploaded = _uploadedSha.ContainsKey(form["filePath"] ?? "");
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", uploaded && project != null }, { "msg", uploaded ? "" : "文件不存在" }, { "data", new object[0] } });
                    return true;
                case "blackListAlert/submitIRSList":
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", false } });
                    return true;
                case "bidfinancing/bidfinancingForm": ResponseForm(context, form["id"] ?? ""); return true;
                case "bidfinancing/saveOrUpdate": Save(context, form); return true;
            }
            return false;
        }

        private IDictionary<string, object> ProjectByBid(string bidId)
        {
            return Projects().FirstOrDefault(item => "B" + Id(item) == bidId);
        }

        private Dictionary<string, object> Bid(IDictionary<string, object> project)
        {
            return new Dictionary<string, object>
            {
                { "bidId", "B" + Id(project) }, { "projectCode", Http.GetString(project, "project_code") }, { "projectName", Http.GetString(project, "project_name") },
                { "sectionName", Http.GetString(project, "project_name") }, { "sectionNum", Http.GetString(project, "project_code") + "-1" }, { "subjectType", "1" },
                { "bidopenTime", "2027-06-30 09:30:00" }, { "depositAmount", "0" }, { "bondType", "1" }, { "notice", new Dictionary<string, object> { { "riskControlPrice", "" } } }
            };
        }

        private void Upload(HttpListenerContext context)
        {
            var parts = Multipart(context.Request);
            string hash = Text(parts, "fhashcode"), name = Text(parts, "fname");
            int blocks, ready;
            int.TryParse(Text(parts, "fblocks"), out blocks);
            int.TryParse(Text(parts, "fready"), out ready);
            byte[] chunk;
            if (!parts.TryGetValue("file1", out chunk) || hash.Length == 0 || !name.EndsWith(".响应文件", StringComparison.Ordinal))
            { Http.WriteJson(context, 200, new Dictionary<string, object> { { "fsuccess", "0" } }); return; }
            var buffer = _uploads.GetOrAdd(hash, key => new MemoryStream());
            lock (buffer) buffer.Write(chunk, 0, chunk.Length);
            var reply = new Dictionary<string, object> { { "fsuccess", "1" } };
            if (ready == blocks - 1)
            {
                MemoryStream done;
                _uploads.TryRemove(hash, out done);
                string filePath = "/upload/" + hash + "/" + name;
                using (var sha = SHA256.Create()) _uploadedSha[filePath] = BitConverter.ToString(sha.ComputeHash(done.ToArray())).Replace("-", "").ToLowerInvariant();
                reply["filePath"] = filePath;
                reply["sizetext"] = (done.Length / 1024.0).ToString("0.00") + "KB";
                reply["uploadTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            Http.WriteJson(context, 200, reply);
        }

        private void ResponseForm(HttpListenerContext context, string id)
        {
            Dictionary<string, object> record;
            _records.TryGetValue(id, out record);
            var html = new StringBuilder("<html><body><form id=\"inputForm\" action=\"saveOrUpdate\" method=\"post\">");
            foreach (string name in new[] { "id", "bidId", "sectionName", "sectionNum", "subjectType", "bidfileSubmitTime", "supplierFormulaw", "depositAmount", "riskControlPrice", "bondType",
                "supplierName", "supplierIdname", "linkMan", "linkPhone", "attachments[0].name", "attachments[0].filePath", "attachments[0].fileType", "attachments[0].remark",
                "attachments[0].createDate", "attachments[0].updateDate", "state", "historyid" })
                html.Append("<input type=\"hidden\" name=\"" + name + "\" value=\"" + WebUtility.HtmlEncode(name == "id" ? id : record == null ? "" : Http.GetString(record, "form:" + name)) + "\"/>");
            html.Append("</form></body></html>");
            Http.WriteText(context, 200, "text/html; charset=utf-8", html.ToString());
        }

        private void Save(HttpListenerContext context, System.Collections.Specialized.NameValueCollection form)
        {
            var project = ProjectByBid(form["bidId"] ?? "");
            string state = form["state"] ?? "", id = form["id"] ?? "", file = form["attachments[0].filePath"] ?? "";
            Dictionary<string, object> record = null;
            if (id.Length > 0 && !_records.TryGetValue(id, out record)) record = null;
            string error = project == null ? "标段不存在" : id.Length > 0 && record == null ? "记录不存在"
                : (state == "2" || state == "1") && !_uploadedSha.ContainsKey(file) ? "响应文件未上传"
                : state == "4" && (record == null || Http.GetString(record, "state") != "1") ? "只能撤回已递交的响应文件"
                : state != "1" && state != "2" && state != "4" ? "状态无效" : null;
            if (error != null) { Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", false }, { "msg", error } }); return; }
            if (record == null)
            {
                id = "F" + Guid.NewGuid().ToString("N").Substring(0, 12);
                record = new Dictionary<string, object> { { "bidfinancingId", id }, { "projectCode", Http.GetString(project, "project_code") }, { "sectionNum", Http.GetString(project, "project_code") + "-1" }, { "bidId", form["bidId"] } };
            }
            foreach (string key in form.AllKeys) record["form:" + key] = form[key];
            record["state"] = int.Parse(state);
            record["fileSha256"] = _uploadedSha.TryGetValue(file, out var sha) ? sha : "";
            _records[id] = record;
            Http.WriteJson(context, 200, new Dictionary<string, object> { { "success", true }, { "data", new Dictionary<string, object> { { "bidfinancingId", id }, { "state", record["state"] } } } });
        }

        private static string Text(IDictionary<string, byte[]> parts, string name)
        {
            byte[] value;
            return parts.TryGetValue(name, out value) ? Encoding.UTF8.GetString(value) : "";
        }

        /// <summary>The parts of a multipart/form-data body by name (file parts as bytes).</summary>
        private static IDictionary<string, byte[]> Multipart(HttpListenerRequest request)
        {
            var parts = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            var boundary = Regex.Match(request.ContentType ?? "", "boundary=(?<b>[^;]+)").Groups["b"].Value.Trim('"');
            byte[] body;
            using (var copy = new MemoryStream()) { request.InputStream.CopyTo(copy); body = copy.ToArray(); }
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            int position = IndexOf(body, marker, 0);
            while (position >= 0)
            {
                int headerStart = position + marker.Length + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (headerEnd < 0) break;
                int next = IndexOf(body, marker, headerEnd);
                if (next < 0) break;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                string name = Regex.Match(headers, "name=\"(?<n>[^\"]*)\"").Groups["n"].Value;
                int start = headerEnd + 4, length = next - 2 - start;
                parts[name] = body.Skip(start).Take(Math.Max(0, length)).ToArray();
                position = next;
                if (body.Length >= next + marker.Length + 2 && body[next + marker.Length] == '-') break;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
