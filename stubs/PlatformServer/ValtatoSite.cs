// Stand-in for the Valtato (BJXEJY) web platforms and the local CA client, served under /<host>/... (the client's
// AUTOBID_PLATFORM_BASE_URL setting maps each site address there):
//   localhost:9819 local CA client (its inventory also lists the registry's inventory_certificates, e.g. the signing key's): POST /localhost/HxApi {funcName:GetCertList} -> {retcode, retvalue:[{signCertBase64, encCertBase64}]};
//     GET /localhost/lps?method=26&signcontent=..&password=PIN&name=serial&callback=cb -> cb({retcode, retvalue:"cert:B64,sign:B64"}) (SHA256withRSA)
//   oauth.zjzwfw.gov.cn: GET /login.jsp (certificate form, or 302 home when signed in), POST /user/authcode {authCode},
//     POST /certLogin (signature of an issued auth code by the registered certificate -> session cookie), GET /sso/authorize -> ticket
//   portal.zjzwfw.gov.cn: GET /uc/sso/login -> /sso/authorize (appId must be the configured one), GET /uc/home
//   bhb.hhtz.gov.cn: loginByToken (ticket), getloginresult, getauthtoken (appKey), /bj-tradding/xe/loginForGB, /bj-tradding/xe/index;
//     ybt/api/dataflow trading_announcement page (type 2 tender notice, type 3 clarifications) and getById (signed headers checked),
//     /ybt/oss/tender/<id>/<name> the tender file.
// Registry from --valtato FILE (JSON: company, credit_code, pin, app_id?, app_key?, projects [{project_code, project_name,
// tender_file, clarifications}]). A certificate (issuer ZJCA, O = company, OU = credit code) is made at start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace PlatformServer
{
    internal sealed partial class ValtatoSite : IPlatformSite
    {
        private readonly IDictionary<string, object> _registry;
        private readonly string _company, _creditCode, _pin, _appId, _appKey;
        private readonly X509Certificate _certificate;
        private readonly AsymmetricKeyParameter _key;
        private readonly ConcurrentDictionary<string, bool> _authCodes = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();

        public ValtatoSite(ServerOptions options)
        {
            string path = options.Get("valtato", "");
            if (path.Length == 0) return;
            _registry = (IDictionary<string, object>)Http.Json.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
            _company = Http.GetString(_registry, "company");
            _creditCode = Http.GetString(_registry, "credit_code");
            _pin = Http.GetString(_registry, "pin");
            _appId = Value(_registry, "app_id", "APP_ID_PLACEHOLDER");
            _appKey = Value(_registry, "app_key", "TRADING_APP_KEY_PLACEHOLDER");
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var caPair = generator.GenerateKeyPair();
            var userPair = generator.GenerateKeyPair();
            _key = userPair.Private;
            var builder = new X509V3CertificateGenerator();
            builder.SetSerialNumber(new BigInteger(64, new SecureRandom()).Add(BigInteger.One));
            builder.SetIssuerDN(new X509Name("CN=ZJCA,O=ZJCA,C=CN"));
            builder.SetSubjectDN(new X509Name("CN=" + _company + ",O=" + _company + ",OU=" + _creditCode + ",C=CN"));
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
            builder.SetPublicKey(userPair.Public);
            _certificate = builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", caPair.Private));
        }

        private string CertificateB64 { get { return Convert.ToBase64String(_certificate.GetEncoded()); } }
        private string Serial { get { return _certificate.SerialNumber.ToString(16).ToUpperInvariant(); } }

        public bool TryHandle(HttpListenerContext context)
        {
            if (_registry == null) return false;
            string path = context.Request.Url.AbsolutePath;
            switch (path)
            {
                case "/localhost/HxApi":
                    var inventory = new List<object> { new Dictionary<string, object> { { "signCertBase64", CertificateB64 }, { "encCertBase64", CertificateB64 } } };
                    foreach (string other in Strings("inventory_certificates")) inventory.Add(new Dictionary<string, object> { { "signCertBase64", other }, { "encCertBase64", other } });
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "retcode", "0" }, { "retvalue", inventory } });
                    return true;
                case "/localhost/lps": LocalSign(context); return true;
                case "/oauth.zjzwfw.gov.cn/login.jsp":
                    if (Session(context, "OAUTHSESSION") != null) Redirect(context, "https://portal.zjzwfw.gov.cn/uc/home");
                    else Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body><form id=\"certForm\" action=\"/certLogin\" method=\"post\">" +
                        "<input type=\"hidden\" name=\"goto\" value=\"https://portal.zjzwfw.gov.cn/uc/home\"/><input type=\"hidden\" name=\"signData\" value=\"\"/>" +
                        "<input type=\"hidden\" name=\"signCert\" value=\"\"/><input type=\"submit\" value=\"登录\"/></form></body></html>");
                    return true;
                case "/oauth.zjzwfw.gov.cn/user/authcode":
                    string code = Guid.NewGuid().ToString("N");
                    _authCodes[code] = true;
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "authCode", code } });
                    return true;
                case "/oauth.zjzwfw.gov.cn/certLogin": CertificateLogin(context); return true;
                case "/oauth.zjzwfw.gov.cn/sso/authorize":
                    if (Session(context, "OAUTHSESSION") == null || context.Request.QueryString["appId"] != _appId) { Redirect(context, "https://oauth.zjzwfw.gov.cn/login.jsp"); return true; }
                    Redirect(context, "https://oauth.zjzwfw.gov.cn/sso/ticket?ticketId=" + NewSession("ticket"));
                    return true;
                case "/oauth.zjzwfw.gov.cn/sso/ticket":
                case "/portal.zjzwfw.gov.cn/uc/home":
                    Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>ok</body></html>");
                    return true;
                case "/portal.zjzwfw.gov.cn/uc/sso/login":
                    Redirect(context, "https://oauth.zjzwfw.gov.cn/sso/authorize?appId=" + Uri.EscapeDataString(context.Request.QueryString["appId"] ?? "") + "&sp=" + Uri.EscapeDataString(context.Request.QueryString["sp"] ?? ""));
                    return true;
                case "/bhb.hhtz.gov.cn/bj_bhb_com_api/pc/zlb/v2/login/loginByToken":
                    var login = Http.ReadJsonBody(context.Request);
                    string ticket = Http.GetString(login, "ticket");
                    string ticketSession;
                    if (!_sessions.TryRemove(ticket, out ticketSession) || ticketSession != "ticket" || Http.GetString(login, "appId") != _appId)
                    { Http.WriteJson(context, 200, new Dictionary<string, object> { { "status", 401 }, { "message", "ticket invalid" } }); return true; }
                    context.Response.AppendHeader("Set-Cookie", "BHBSESSION=" + NewSession("bhb") + "; path=/");
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "status", 200 }, { "data", new Dictionary<string, object> { { "userType", "legal" } } } });
                    return true;
                case "/bhb.hhtz.gov.cn/bj_bhb_com_api/pc/zlb/v2/login/getloginresult":
                    Http.WriteJson(context, 200, new Dictionary<string, object> { { "status", Session(context, "BHBSESSION") == "bhb" ? 200 : 401 } });
                    return true;
                case "/bhb.hhtz.gov.cn/bj_bhb_com_api/third/user/getauthtoken":
                    bool granted = Session(context, "BHBSESSION") == "bhb" && Http.GetString(Http.ReadJsonBody(context.Request), "appKey") == _appKey;
                    Http.WriteJson(context, 200, granted ? new Dictionary<string, object> { { "status", 200 }, { "data", NewSession("third") } } : new Dictionary<string, object> { { "status", 403 } });
                    return true;
                case "/bhb.hhtz.gov.cn/bj-tradding/xe/loginForGB":
                    string third;
                    if (_sessions.TryRemove(context.Request.QueryString["thirdToken"] ?? "", out third) && third == "third")
                        context.Response.AppendHeader("Set-Cookie", "XESESSION=" + NewSession("xe") + "; path=/bj-tradding");
                    Redirect(context, "https://bhb.hhtz.gov.cn/bj-tradding/xe/index");
                    return true;
                case "/bhb.hhtz.gov.cn/bj-tradding/xe/index":
                    if (Session(context, "XESESSION") == "xe") Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>交易系统</body></html>");
                    else Redirect(context, "https://bhb.hhtz.gov.cn/bj-tradding/xe/login");
                    return true;
                case "/bhb.hhtz.gov.cn/ybt/api/dataflow/official_website/trading_announcement/page": AnnouncementPage(context); return true;
                case "/bhb.hhtz.gov.cn/ybt/api/dataflow/official_website/trading_announcement/getById": AnnouncementDetail(context); return true;
            }
            var oss = Regex.Match(path, "^/bhb.hhtz.gov.cn/ybt/oss/tender/(?<id>\\d+)/");
            if (oss.Success)
            {
                var project = Projects().FirstOrDefault(item => Id(item) == oss.Groups["id"].Value);
                if (project == null) { Http.WriteText(context, 404, "text/plain", "no such file"); return true; }
                byte[] bytes = File.ReadAllBytes(Http.GetString(project, "tender_file"));
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return true;
            }
            return TryTrading(context, path) || TryOpening(context, path);
        }

        private void LocalSign(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string callback = query["callback"] ?? "callback";
            object reply;
            if (query["method"] != "26" || query["password"] != _pin || (query["name"] ?? "").TrimStart('0') != Serial.TrimStart('0'))
                reply = new Dictionary<string, object> { { "retcode", "1" }, { "retvalue", "PIN或证书错误" } };
            else
            {
                var signer = SignerUtilities.GetSigner("SHA256WITHRSA");
                signer.Init(true, _key);
                byte[] content = Encoding.UTF8.GetBytes(query["signcontent"] ?? "");
                signer.BlockUpdate(content, 0, content.Length);
                reply = new Dictionary<string, object> { { "retcode", "0" }, { "retvalue", "cert:" + CertificateB64 + ",sign:" + Convert.ToBase64String(signer.GenerateSignature()) } };
            }
            Http.WriteText(context, 200, "application/javascript", callback + "(" + Http.Json.Serialize(reply) + ");");
        }

        private void CertificateLogin(HttpListenerContext context)
        {
            var form = System.Web.HttpUtility.ParseQueryString(Http.ReadBody(context.Request));
            bool ok = false;
            try
            {
                if (form["signCert"] == CertificateB64)
                {
                    byte[] signature = Convert.FromBase64String(form["signData"] ?? "");
                    foreach (string code in _authCodes.Keys.ToList())
                    {
                        var verifier = SignerUtilities.GetSigner("SHA256WITHRSA");
                        verifier.Init(false, _certificate.GetPublicKey());
                        byte[] content = Encoding.UTF8.GetBytes(code);
                        verifier.BlockUpdate(content, 0, content.Length);
                        bool dummy;
                        if (verifier.VerifySignature(signature) && _authCodes.TryRemove(code, out dummy)) { ok = true; break; }
                    }
                }
            }
            catch (FormatException) { }
            if (!ok) { Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>证书登录失败</body></html>"); return; }
            context.Response.AppendHeader("Set-Cookie", "OAUTHSESSION=" + NewSession("oauth") + "; path=/");
            Redirect(context, "https://portal.zjzwfw.gov.cn/uc/home");
        }

        private void AnnouncementPage(HttpListenerContext context)
        {
            string body = Http.ReadBody(context.Request);
            var parameters = new Dictionary<string, object> { { "current", context.Request.QueryString["current"] }, { "size", context.Request.QueryString["size"] } };
            if (!Signed(context, parameters, body)) return;
            var query = (IDictionary<string, object>)Http.Json.DeserializeObject(body);
            string code = Http.GetString(query, "projectCode");
            var project = Projects().FirstOrDefault(item => Http.GetString(item, "project_code") == code);
            var records = new List<object>();
            if (project != null && Http.GetString(query, "type") == "2")
                records.Add(new Dictionary<string, object> { { "id", Id(project) }, { "projectCode", code }, { "title", Http.GetString(project, "project_name") + "交易公告" } });
            if (project != null && Http.GetString(query, "type") == "3")
            {
                int count;
                int.TryParse(Http.GetString(project, "clarifications"), out count);
                for (int i = 1; i <= count; i++) records.Add(new Dictionary<string, object> { { "id", Id(project) + i }, { "projectCode", code }, { "title", "澄清公告" + i } });
            }
            Http.WriteJson(context, 200, new Dictionary<string, object> { { "code", "200" }, { "result", new Dictionary<string, object> { { "total", records.Count }, { "records", records } } } });
        }

        private void AnnouncementDetail(HttpListenerContext context)
        {
            string id = context.Request.QueryString["id"] ?? "";
            if (!Signed(context, new Dictionary<string, object> { { "id", id } }, "")) return;
            var project = Projects().FirstOrDefault(item => Id(item) == id);
            if (project == null) { Http.WriteJson(context, 200, new Dictionary<string, object> { { "code", "404" }, { "message", "公告不存在" } }); return; }
            string name = Http.GetString(project, "project_name") + ".交易文件";
            Http.WriteJson(context, 200, new Dictionary<string, object> { { "code", "200" }, { "result", new Dictionary<string, object>
            {
                { "id", id }, { "objectId", id },
                { "otherFile", new[] { new Dictionary<string, object> { { "fileName", name }, { "fileUrl", "/ybt/oss/tender/" + id + "/" + Uri.EscapeDataString(name) } } } }
            } } });
        }

        /// <summary>The client's request signature (SHA-256 over sorted parameters, JSON body, nonce and time), as AutoBidTool's ValtatoRequestSigning makes it.</summary>
        private static bool Signed(HttpListenerContext context, IDictionary<string, object> parameters, string body)
        {
            string nonce = context.Request.Headers["X-Nonce"] ?? "", timestamp = context.Request.Headers["X-Timestamp"] ?? "";
            string canonical = string.Join("&", parameters.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Key + "=" + Convert.ToString(pair.Value)).ToArray())
                + "\n" + body + "\n" + nonce + "\n" + timestamp;
            string expected;
            using (var sha = SHA256.Create()) expected = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(canonical))).Replace("-", "").ToLowerInvariant();
            if (nonce.Length > 0 && string.Equals(expected, context.Request.Headers["X-Sign"], StringComparison.Ordinal)) return true;
            Http.WriteJson(context, 200, new Dictionary<string, object> { { "code", "401" }, { "message", "签名错误" } });
            return false;
        }

        private IEnumerable<IDictionary<string, object>> Projects()
        {
            object value;
            return _registry.TryGetValue("projects", out value) && value is System.Collections.IEnumerable
                ? ((System.Collections.IEnumerable)value).OfType<IDictionary<string, object>>() : Enumerable.Empty<IDictionary<string, object>>();
        }

        private string Id(IDictionary<string, object> project)
        {
            return (1000 + Projects().ToList().IndexOf(project)).ToString() + "0";
        }

        private string NewSession(string kind)
        {
            string token = Guid.NewGuid().ToString("N");
            _sessions[token] = kind;
            return token;
        }

        private string Session(HttpListenerContext context, string cookie)
        {
            var value = context.Request.Cookies[cookie];
            string kind;
            return value != null && _sessions.TryGetValue(value.Value, out kind) ? kind : null;
        }

        private static void Redirect(HttpListenerContext context, string location)
        {
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = location;
            context.Response.Close();
        }

        private static string Value(IDictionary<string, object> values, string key, string fallback)
        {
            string value = Http.GetString(values, key);
            return value.Length == 0 ? fallback : value;
        }
    }
}
