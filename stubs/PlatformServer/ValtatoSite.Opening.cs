// Stand-in for the Valtato opening hall (bhb.hhtz.gov.cn/bj-tradding/xe/bidopen_new/conformBid -> bidweb/?token=..., and the
// bidweb/proxyapi API: oauth/tokenLogin, userinfo (role B), bid/section/page, program, getPresent, signProject, sueSigned,
// bid/file/openFile, getSecretKey, openBidInfo/decode, queenUp, opt/record/save), and for the local CA agent address
// localhost:7688/TGCtrlApi, which it hands on to the local CA agent stand-in (registry tg_agent, default
// https://localhost:7688/TGCtrlApi). A section has a response file once the project's record is in state 1; its session key is
// encrypted for the agent's certificate, and pre-decryption succeeds when the bidder sends that key back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace PlatformServer
{
    internal sealed partial class ValtatoSite
    {
        private const string BidWeb = "/bhb.hhtz.gov.cn/bj-tradding/bidweb/";
        private readonly ConcurrentDictionary<string, bool> _signed = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _sessionKeys = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, int> _decrypt = new ConcurrentDictionary<string, int>();

        private bool TryOpening(HttpListenerContext context, string path)
        {
            if (path == "/localhost/TGCtrlApi") { Http.WriteText(context, 200, "application/json", Agent(Http.ReadBody(context.Request))); return true; }
            if (path == "/bhb.hhtz.gov.cn/bj-tradding/xe/bidopen_new/conformBid")
            {
                if (Session(context, "XESESSION") != "xe") Redirect(context, "https://bhb.hhtz.gov.cn/bj-tradding/xe/login");
                else Redirect(context, "https://bhb.hhtz.gov.cn/bj-tradding/bidweb/?token=" + NewSession("bidtoken"));
                return true;
            }
            if (path == BidWeb) { Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>开标大厅</body></html>"); return true; }
            if (!path.StartsWith(BidWeb + "proxyapi/", StringComparison.Ordinal)) return false;
            string api = path.Substring((BidWeb + "proxyapi/").Length);
            if (api == "oauth/tokenLogin")
            {
                string kind;
                if (!_sessions.TryRemove(context.Request.QueryString["token"] ?? "", out kind) || kind != "bidtoken") { Fail(context, "token无效"); return true; }
                context.Response.AppendHeader("Set-Cookie", "BIDWEB=" + NewSession("bidweb") + "; path=/bj-tradding/bidweb");
                Ok(context, new Dictionary<string, object>());
                return true;
            }
            if (Session(context, "BIDWEB") != "bidweb") { Fail(context, "未登录"); return true; }
            string[] parts = api.Split('/');
            var body = context.Request.HttpMethod == "POST" ? Http.ReadBody(context.Request) : "";
            if (api == "userinfo") { Ok(context, new Dictionary<string, object> { { "userId", "U1" }, { "roles", new[] { "B" } }, { "name", _company } }); return true; }
            if (api == "bid/section/page")
            {
                string key = Http.GetString((IDictionary<string, object>)Http.Json.DeserializeObject(body), "searchKey");
                Ok(context, new Dictionary<string, object> { { "rows", Projects().Where(item => Http.GetString(item, "project_code") == key)
                    .Select(item => new Dictionary<string, object> { { "id", "S" + Id(item) }, { "projectCode", Http.GetString(item, "project_code") }, { "sectionCode", Http.GetString(item, "project_code") + "-1" } }).ToArray() } });
                return true;
            }
            string section = parts.Length > 3 ? parts[3] : "";
            if (api.StartsWith("bid/section/program/", StringComparison.Ordinal)) { Ok(context, new Dictionary<string, object> { { "sectionCategory", "1" } }); return true; }
            if (api.StartsWith("bid/present/getPresent/", StringComparison.Ordinal)) { Ok(context, new Dictionary<string, object> { { "signMark", _signed.ContainsKey(section) ? 1 : 0 } }); return true; }
            if (api.StartsWith("bid/section/signProject/", StringComparison.Ordinal) || api == "opt/record/save" || api.StartsWith("openBidInfo/queenUp/", StringComparison.Ordinal)) { Ok(context, null); return true; }
            if (api == "bid/present/sueSigned")
            {
                var sign = (IDictionary<string, object>)Http.Json.DeserializeObject(body);
                if (Http.GetString(sign, "linkman").Length == 0 || Http.GetString(sign, "linkPhone").Length != 11) { Fail(context, "联系人或电话无效"); return true; }
                _signed[Http.GetString(sign, "sectionId")] = true;
                Ok(context, null);
                return true;
            }
            if (api.StartsWith("bid/file/openFile/", StringComparison.Ordinal))
            {
                string file = ResponseFileId(section);
                Ok(context, file == null ? new Dictionary<string, object>() : new Dictionary<string, object> { { "id", file }, { "isdecrypt", _decrypt.TryGetValue(file, out var state) ? state : 0 } });
                return true;
            }
            if (api.StartsWith("bid/file/getSecretKey/", StringComparison.Ordinal))
            {
                string file = parts[3];
                string plain = _sessionKeys.GetOrAdd(file, id => Guid.NewGuid().ToString("N"));
                var certificates = (IDictionary<string, object>)Http.Json.DeserializeObject(AgentResult("getCertList", new Dictionary<string, object>()));
                var first = ((System.Collections.IEnumerable)certificates["certData"]).OfType<IDictionary<string, object>>().First();
                string encrypted = AgentResult("PubKeyEncrypt", new Dictionary<string, object> { { "certB64", Http.GetString(first, "encryptCertBase64") }, { "plainTextB64", Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)) } });
                Ok(context, new Dictionary<string, object> { { "encryptKey", encrypted } });
                return true;
            }
            if (api == "openBidInfo/decode")
            {
                var decode = (IDictionary<string, object>)Http.Json.DeserializeObject(body);
                string file = Http.GetString(decode, "id");
                _decrypt[file] = _sessionKeys.TryGetValue(file, out var expected) && expected == Http.GetString(decode, "decodeKey") ? 2 : 3;
                Ok(context, null);
                return true;
            }
            return false;
        }

        /// <summary>The response file of a section: the project's record once it is submitted (state 1).</summary>
        private string ResponseFileId(string section)
        {
            var project = Projects().FirstOrDefault(item => "S" + Id(item) == section);
            if (project == null) return null;
            var record = _records.Values.FirstOrDefault(item => Http.GetString(item, "projectCode") == Http.GetString(project, "project_code") && Http.GetString(item, "state") == "1");
            return record == null ? null : "RF" + Http.GetString(record, "bidfinancingId");
        }

        private static void Ok(HttpListenerContext context, object data)
        {
            Http.WriteJson(context, 200, new Dictionary<string, object> { { "code", "1" }, { "msg", "成功" }, { "data", data } });
        }

        private static void Fail(HttpListenerContext context, string message)
        {
            Http.WriteJson(context, 200, new Dictionary<string, object> { { "code", "0" }, { "msg", message } });
        }

        private string AgentResult(string function, IDictionary<string, object> parameters)
        {
            var reply = (IDictionary<string, object>)Http.Json.DeserializeObject(Agent(Http.Json.Serialize(new Dictionary<string, object>
            {
                { "serverName", "{0DADE507-64D6-4306-956A-2ED144FF0ED1}" }, { "funcName", function }, { "param", Http.Json.Serialize(parameters) }
            })));
            if (Http.GetString(reply, "errorCode") != "0") throw new InvalidOperationException(function + ": " + Http.GetString(reply, "errorMsg"));
            return Http.GetString(reply, "result");
        }

        /// <summary>One TGCtrlApi request handed on to the local CA agent stand-in.</summary>
        private string Agent(string request)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json;charset=UTF-8";
                return client.UploadString(Value(_registry, "tg_agent", "https://localhost:7688/TGCtrlApi"), request);
            }
        }

        private IEnumerable<string> Strings(string key)
        {
            object value;
            return _registry.TryGetValue(key, out value) && value is System.Collections.IEnumerable && !(value is string)
                ? ((System.Collections.IEnumerable)value).Cast<object>().Select(item => Convert.ToString(item)) : Enumerable.Empty<string>();
        }
    }
}
