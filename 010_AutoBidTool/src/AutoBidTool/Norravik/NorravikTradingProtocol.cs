using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace AutoBidTool.Norravik
{
    /// <summary>The trading site's process pages: current node, next step, clarification list; shared request helpers.</summary>
    internal static class NorravikTradingProtocol
    {
        private static readonly Regex OpaqueId = new Regex("^[A-F0-9]{32}$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static readonly IDictionary<string, string[]> Nodes = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "/jy/zbgghzbwj/zbgghzbwjTbrView", new[] { "tender_documents", "招标公告和招标文件", "/lc/lczt/tbrSubmitDqcz" } },
            { "/jy/zbwjcqxg/tbrZbwjTyhzList", new[] { "clarifications", "招标文件澄清与修改", "/lc/lczt/tbrZbwjSubmitDqcz" } },
            { "/jy/tbwj/tbwjForm", new[] { "response_file", "投标文件", "/lc/lczt/tbrSubmitDqcz" } }
        };

        internal static IDictionary<string, object> Json(string text)
        {
            IDictionary<string, object> values = null;
            try { values = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(text ?? "") as IDictionary<string, object>; }
            catch (Exception ex) { throw new NorravikBidException("web_protocol", "YH_JSON_INVALID", "余杭平台响应不是有效JSON。", ex); }
            if (values == null) throw new NorravikBidException("web_protocol", "YH_JSON_INVALID", "余杭平台响应不是JSON对象。");
            return values;
        }

        internal static string CurrentCsrf(INorravikHttpTransport transport)
        {
            var page = transport.Get("/toplogin", null, Navigation(NorravikTradingWorkflow.BaseUrl + "/index"));
            Ensure(page, "YH_CSRF_PAGE_FAILED");
            return NorravikTenderFileDownloader.ParseCsrf(page.Text);
        }

        internal static NorravikProcessState OpenProcess(INorravikHttpTransport transport, NorravikProjectReference project, string csrf)
        {
            return ParseProcessState(ProcessPage(transport, project, csrf), project.ProjectId);
        }

        /// <summary>Takes the platform's next step when the process stands at expectedNode; false when it is already past it.</summary>
        internal static bool Advance(INorravikHttpTransport transport, NorravikProjectReference project, string csrf, string expectedNode)
        {
            var state = OpenProcess(transport, project, csrf);
            if (state.NodeKey != expectedNode)
            {
                var lawful = expectedNode == "tender_documents" ? "clarifications" : "response_file";
                if (state.NodeKey == lawful || expectedNode == "tender_documents" && state.NodeKey == "response_file") return false;
                throw new NorravikBidException("web_state", "YH_WRONG_PROCESS_NODE", "余杭流程节点与当前任务不匹配：" + state.NodeKey + "。");
            }
            var next = transport.PostForm(Nodes[state.Path][2], null, new Dictionary<string, string> { { "CSRFToken", csrf } }, Ajax(state.Path));
            Ensure(next, "YH_NEXT_STEP_FAILED");
            if (NorravikValues.String(Json(next.Text), "reloadUrl").Length == 0)
                throw new NorravikBidException("web_state", "YH_NEXT_STEP_REJECTED", "余杭平台未接受流程下一步。");
            if (OpenProcess(transport, project, csrf).NodeId == state.NodeId)
                throw new NorravikBidException("web_state", "YH_NEXT_STEP_NOT_CHANGED", "余杭流程下一步后节点未变化。");
            return true;
        }

        internal static NorravikClarificationResult QueryClarifications(INorravikHttpTransport transport, NorravikProjectReference project, string csrf)
        {
            string page = ProcessPage(transport, project, csrf);
            string nodeId;
            if (!ParseProcessNodes(page, project.ProjectId).TryGetValue("/jy/zbwjcqxg/tbrZbwjTyhzList", out nodeId))
                throw new NorravikBidException("clarification_check", "YH_CLARIFICATION_NODE_UNAVAILABLE", "当前余杭流程未开放澄清节点。");
            var entry = transport.Get("/jy/zbwjcqxg/tbrZbwjTyhzList", new Dictionary<string, string> { { "djLczjdId", nodeId }, { "zbxmId", project.ProjectId }, { "CSRFToken", csrf } }, Ajax("/index"));
            Ensure(entry, "YH_CLARIFICATION_PAGE_FAILED");
            string type = JavaScriptString(entry.Text, "cqxgLx");
            string payloadPath = type == "1" ? "/jy/zgyswjcqxg/tbrZgyswjTyhzDate" :
                type == "2" ? "/jy/zbwjcqxg/tbrZbwjTyhzDate" :
                type == "3" ? "/jy/zbhxrgscqxg/tbrZbhxrgsTyhzDate" : "";
            if (payloadPath.Length == 0) throw new NorravikBidException("clarification_check", "YH_CLARIFICATION_TYPE_UNSUPPORTED", "余杭澄清类型不受支持。");
            var response = transport.PostForm(payloadPath, null, new Dictionary<string, string> { { "CSRFToken", csrf } }, Ajax("/jy/zbwjcqxg/tbrZbwjTyhzList"));
            Ensure(response, "YH_CLARIFICATION_QUERY_FAILED");
            var result = ParseClarifications(Json(response.Text));
            result.ProjectNumber = project.ProjectNumber;
            result.ProjectName = project.ProjectName;
            result.ProjectId = project.ProjectId;
            result.SectionId = project.SectionId;
            return result;
        }

        internal static NorravikClarificationResult ParseClarifications(IDictionary<string, object> payload)
        {
            object cqxg;
            if (!NorravikValues.TryGet(payload, "cqxg", out cqxg) || !(cqxg is string))
                throw new NorravikBidException("clarification_check", "YH_CLARIFICATION_RESPONSE_INVALID", "余杭澄清响应缺少cqxg。");
            var section = (string)cqxg;
            var emptyMarkers = new[] { "无符合条件的信息", "暂无数据", "没有符合条件的信息" };
            var rows = Regex.Matches(section, "<tr\\b[\\s\\S]*?</tr>", RegexOptions.IgnoreCase).Cast<Match>()
                .Where(match => match.Value.IndexOf("noDate", StringComparison.OrdinalIgnoreCase) < 0)
                .Select(match => StripHtml(match.Value))
                .Where(value => value.Length > 0 && !emptyMarkers.Any(marker => value.IndexOf(marker, StringComparison.Ordinal) >= 0))
                .ToArray();
            var fileNames = Regex.Matches(StripHtml(section), @"[^\s<>""']+\.(?:pdf|docx?|xlsx?|zbwj|zip|rar)", RegexOptions.IgnoreCase).Cast<Match>()
                .Select(match => match.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return new NorravikClarificationResult
            {
                HasClarification = rows.Length > 0,
                ClarificationCount = rows.Length,
                FileNames = fileNames,
                HasClarificationFile = fileNames.Length > 0 || Regex.IsMatch(section, @"\b(?:xzxgfj|downloadfjFile|download)\s*\(", RegexOptions.IgnoreCase)
            };
        }

        internal static IDictionary<string, string> Ajax(string referer)
        {
            var headers = new Dictionary<string, string>
            {
                { "Accept", "application/json, text/javascript, */*; q=0.01" }, { "X-Requested-With", "XMLHttpRequest" },
                { "Origin", NorravikTradingWorkflow.BaseUrl }, { "Referer", NorravikTradingWorkflow.BaseUrl + referer }
            };
            AutoBidShared.Net.ChromeHttpProfile.AddCorsFetchHeaders(headers);
            return headers;
        }

        internal static void Ensure(NorravikHttpResponse response, string code)
        {
            if (response == null || response.StatusCode < 200 || response.StatusCode >= 400)
                throw new NorravikBidException("web_http", code, "余杭HTTP请求失败，状态码=" + (response == null ? 0 : response.StatusCode));
        }

        internal static bool Bool(object value)
        {
            if (value is bool) return (bool)value;
            string text = Convert.ToString(value ?? "").Trim().Trim('"');
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("success", StringComparison.OrdinalIgnoreCase);
        }

        private static string ProcessPage(INorravikHttpTransport transport, NorravikProjectReference project, string csrf)
        {
            var page = transport.Get("/lc/lczjd/getjylcProcess", new Dictionary<string, string> { { "zbxmId", project.ProjectId }, { "CSRFToken", csrf } }, Ajax("/index"));
            Ensure(page, "YH_PROCESS_PAGE_FAILED");
            return page.Text ?? "";
        }

        private static IDictionary<string, string> Navigation(string referer)
        {
            var headers = new Dictionary<string, string> { { "Accept", "text/html,*/*;q=0.8" }, { "Referer", referer } };
            AutoBidShared.Net.ChromeHttpProfile.AddNavigationHeaders(headers);
            return headers;
        }

        private static IDictionary<string, string> ParseProcessNodes(string source, string projectId)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (Match match in Regex.Matches(source ?? "", "openlcjd\\(\\s*['\"]([^'\"]+)['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]", RegexOptions.IgnoreCase))
                if (match.Groups[2].Value.Equals(projectId, StringComparison.OrdinalIgnoreCase) && Nodes.ContainsKey(match.Groups[1].Value))
                    result[match.Groups[1].Value] = match.Groups[3].Value.ToUpperInvariant();
            return result;
        }

        private static NorravikProcessState ParseProcessState(string source, string projectId)
        {
            var detectedProject = JavaScriptString(source, "zbxmId").ToUpperInvariant();
            var nodeId = JavaScriptString(source, "djLczjdId").ToUpperInvariant();
            var path = JavaScriptString(source, "currFwdz").Split('?')[0];
            if (!detectedProject.Equals(projectId ?? "", StringComparison.OrdinalIgnoreCase) || !OpaqueId.IsMatch(nodeId) || !Nodes.ContainsKey(path))
                throw new NorravikBidException("web_state", "YH_PROCESS_CONTEXT_INVALID", "余杭流程页不属于当前项目或节点不受支持。");
            string visibleId;
            if (!ParseProcessNodes(source, detectedProject).TryGetValue(path, out visibleId) || visibleId != nodeId)
                throw new NorravikBidException("web_state", "YH_PROCESS_NODE_NOT_VISIBLE", "余杭当前流程节点未在项目页面中公开。");
            return new NorravikProcessState { ProjectId = detectedProject, NodeId = nodeId, Path = path, NodeKey = Nodes[path][0], NodeName = Nodes[path][1] };
        }

        private static string JavaScriptString(string source, string name)
        {
            var match = Regex.Match(source ?? "", "\\b(?:var\\s+)?" + Regex.Escape(name) + "\\s*=\\s*['\"]([^'\"]*)['\"]", RegexOptions.IgnoreCase);
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value).Trim() : "";
        }

        private static string StripHtml(string source)
        {
            return Regex.Replace(HttpUtility.HtmlDecode(Regex.Replace(source ?? "", "<[^>]+>", " ")), "\\s+", " ").Trim();
        }
    }
}
