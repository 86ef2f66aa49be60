// Stand-in for the AutoBid cloud API (a sign-in service): company lookup, login, device binding,
// token refresh and the MQTT settings, under /api/client/. Accounts come from a JSON file
// (--cloud-accounts FILE, default cloud-accounts.json beside the exe). It checks the request
// signature headers the client sends (HMAC-SHA256 with the device secret given at binding), issues
// real HS256 JWTs signed with a key made at start, allows one bound device per company, and keeps
// its state in memory for the life of the process. The MQTT settings point at the local broker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PlatformServer
{
    internal sealed class CloudApiSite : IPlatformSite
    {
        private const string Prefix = "/api/client/";
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly object _sync = new object();
        private readonly byte[] _tokenKey = new byte[32];
        private readonly List<Company> _companies = new List<Company>();
        private readonly HashSet<string> _seenNonces = new HashSet<string>(StringComparer.Ordinal);
        private readonly string _brokerUri;
        private readonly int _subscribeQos;
        private readonly bool _cleanSession;
        private readonly int _accessSeconds;
        private readonly int _refreshSeconds;
        private readonly string _baseUrl;

        private sealed class Company
        {
            public string Code, Name, CreditCode;
            public List<object> Subscriptions = new List<object>();
            public Dictionary<string, string> PasswordMd5ByPhone = new Dictionary<string, string>(StringComparer.Ordinal);
            public string DeviceId = "", DeviceSecret = "", HardwareIdHash = "";
        }

        public CloudApiSite(ServerOptions options, string baseUrl)
        {
            _baseUrl = baseUrl;
            new RNGCryptoServiceProvider().GetBytes(_tokenKey);
            string path = options.Get("cloud-accounts", Path.Combine(options.BaseDirectory, "cloud-accounts.json"));
            var root = (IDictionary<string, object>)Http.Json.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
            foreach (object item in (System.Collections.IEnumerable)root["companies"])
            {
                var entry = (IDictionary<string, object>)item;
                var company = new Company
                {
                    Code = Http.GetString(entry, "company_code"),
                    Name = Http.GetString(entry, "company_name"),
                    CreditCode = Http.GetString(entry, "unified_social_credit_code")
                };
                object subscriptions;
                if (entry.TryGetValue("subscriptions", out subscriptions) && subscriptions is System.Collections.IEnumerable)
                    foreach (object s in (System.Collections.IEnumerable)subscriptions) company.Subscriptions.Add(s);
                foreach (object u in (System.Collections.IEnumerable)entry["users"])
                {
                    var user = (IDictionary<string, object>)u;
                    company.PasswordMd5ByPhone[Http.GetString(user, "phone")] = Http.GetString(user, "password_md5").ToLowerInvariant();
                }
                _companies.Add(company);
            }
            var mqtt = root.ContainsKey("mqtt") ? (IDictionary<string, object>)root["mqtt"] : new Dictionary<string, object>();
            _brokerUri = options.Get("broker-uri", Http.GetString(mqtt, "broker_uri"));
            if (_brokerUri.Length == 0) _brokerUri = "mqtt://127.0.0.1:1883";
            _subscribeQos = mqtt.ContainsKey("subscribe_qos") ? Convert.ToInt32(mqtt["subscribe_qos"]) : 1;
            _cleanSession = mqtt.ContainsKey("clean_session") && Convert.ToBoolean(mqtt["clean_session"]);
            _accessSeconds = options.GetInt("access-token-seconds", root.ContainsKey("access_token_seconds") ? Convert.ToInt32(root["access_token_seconds"]) : 7200);
            _refreshSeconds = options.GetInt("refresh-token-seconds", root.ContainsKey("refresh_token_seconds") ? Convert.ToInt32(root["refresh_token_seconds"]) : 30 * 24 * 3600);
        }

        public bool TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/register")
            {
                Http.WriteText(context, 200, "text/html; charset=utf-8",
                    "<html><body><h1>AutoBid 注册</h1><p>Stand-in registration page of " + _baseUrl + "</p></body></html>");
                return true;
            }
            if (!path.StartsWith(Prefix, StringComparison.Ordinal)) return false;

            string method = context.Request.HttpMethod;
            Dictionary<string, object> reply;
            lock (_sync)
            {
                if (method == "GET" && path == "/api/client/auth/company-info") reply = CompanyInfo(context.Request);
                else if (method == "POST" && path == "/api/client/auth/login") reply = Login(context.Request);
                else if (method == "POST" && path == "/api/client/device/bind") reply = Bind(context.Request);
                else if (method == "GET" && path == "/api/client/auth/refresh") reply = Refresh(context.Request);
                else if (method == "GET" && path == "/api/client/mqtt/config") reply = MqttConfig(context.Request);
                else reply = Fail(404001, "接口不存在");
            }
            Console.WriteLine("CLOUD " + method + " " + path + " code=" + reply["code"] +
                " device=" + (context.Request.Headers["device-id"] ?? ""));
            Console.Out.Flush();
            Http.WriteJson(context, 200, reply);
            return true;
        }

        private Dictionary<string, object> CompanyInfo(HttpListenerRequest request)
        {
            string phone = (request.QueryString["phone"] ?? "").Trim();
            if (phone.Length == 0) return Fail(400001, "请求参数缺少必填字段");
            Company company = FindByPhone(phone);
            if (company == null) return Fail(404002, "该手机号未关联企业");
            return Ok(new Dictionary<string, object>
            {
                { "company_code", company.Code }, { "company_name", company.Name },
                { "unified_social_credit_code", company.CreditCode }, { "device_id", company.DeviceId },
                { "subscriptions", company.Subscriptions }
            });
        }

        private Dictionary<string, object> Login(HttpListenerRequest request)
        {
            IDictionary<string, object> body = Http.ReadJsonBody(request);
            string phone = Http.GetString(body, "phone");
            string password = Http.GetString(body, "password").ToLowerInvariant();
            if (phone.Length == 0 || password.Length == 0) return Fail(400001, "请求参数缺少必填字段");
            Company company = FindByPhone(phone);
            string expected;
            if (company == null || !company.PasswordMd5ByPhone.TryGetValue(phone, out expected) || expected != password)
                return Fail(401001, "手机号或密码错误");
            if (!string.Equals(request.Headers["company-code"], company.Code, StringComparison.Ordinal))
                return Fail(403004, "company_code 非法");
            string deviceId = request.Headers["device-id"] ?? "";
            if (company.DeviceId.Length == 0)
            {
                // The device secret is only known from the binding; until then only the header form is checked.
                if (!HasSignatureHeaders(request)) return Fail(401005, "设备签名校验失败");
                return new Dictionary<string, object>
                {
                    { "success", true }, { "code", 409007 }, { "message", "设备未绑定，请完成设备绑定" },
                    { "result", new Dictionary<string, object> { { "accessToken", IssueToken(company, deviceId, "bind", 600) } } }
                };
            }
            if (company.DeviceId != deviceId || company.HardwareIdHash != (request.Headers["hardware-id-hash"] ?? ""))
                return Fail(403005, "不可更换设备，请联系管理员更换");
            if (!VerifySignature(request, company.DeviceSecret)) return Fail(401005, "设备签名校验失败");
            return Ok(IssuePair(company, deviceId));
        }

        private Dictionary<string, object> Bind(HttpListenerRequest request)
        {
            IDictionary<string, object> body = Http.ReadJsonBody(request);
            string secret = Http.GetString(body, "device_secret");
            if (secret.Length == 0) return Fail(400001, "请求参数缺少必填字段");
            string deviceId = request.Headers["device-id"] ?? "";
            IDictionary<string, object> claims = ReadToken(request.Headers["access-token"], "bind");
            if (claims == null) return Fail(401003, "无效或已过期的 access_token");
            Company company = FindByCode(Http.GetString(claims, "sub"));
            if (company == null || Http.GetString(claims, "device_id") != deviceId) return Fail(403002, "access_token非法");
            if (!string.Equals(request.Headers["company-code"], company.Code, StringComparison.Ordinal))
                return Fail(403004, "company_code 非法");
            if (!VerifySignature(request, secret)) return Fail(401005, "设备签名校验失败");
            if (company.DeviceId.Length > 0 && company.DeviceId != deviceId) return Fail(409008, "公司已绑定其他设备");
            company.DeviceId = deviceId;
            company.DeviceSecret = secret;
            company.HardwareIdHash = request.Headers["hardware-id-hash"] ?? "";
            return Ok(new Dictionary<string, object> { { "bound", true } });
        }

        private Dictionary<string, object> Refresh(HttpListenerRequest request)
        {
            Company company;
            Dictionary<string, object> failure = CheckBoundDevice(request, out company);
            if (failure != null) return failure;
            IDictionary<string, object> claims = ReadToken(request.QueryString["refresh_token"], "refresh");
            if (claims == null || Http.GetString(claims, "sub") != company.Code || Http.GetString(claims, "device_id") != company.DeviceId)
                return Fail(401006, "无效或已过期的 refresh_token");
            return Ok(IssuePair(company, company.DeviceId));
        }

        private Dictionary<string, object> MqttConfig(HttpListenerRequest request)
        {
            Company company;
            Dictionary<string, object> failure = CheckBoundDevice(request, out company);
            if (failure != null) return failure;
            IDictionary<string, object> claims = ReadToken(request.Headers["access-token"], "access");
            if (claims == null) return Fail(401003, "无效或已过期的 access_token");
            if (Http.GetString(claims, "sub") != company.Code || Http.GetString(claims, "device_id") != company.DeviceId)
                return Fail(403002, "access_token非法");
            return Ok(new Dictionary<string, object>
            {
                { "broker_uri", _brokerUri }, { "mqtt_username", "company_" + company.Code },
                { "mqtt_token", Hex(RandomBytes(16)) }, { "subscribe_qos", _subscribeQos }, { "clean_session", _cleanSession }
            });
        }

        private Dictionary<string, object> CheckBoundDevice(HttpListenerRequest request, out Company company)
        {
            company = FindByCode(request.Headers["company-code"] ?? "");
            if (company == null) return Fail(403004, "company_code非法");
            string deviceId = request.Headers["device-id"] ?? "";
            if (company.DeviceId.Length == 0 || company.DeviceId != deviceId
                || company.HardwareIdHash != (request.Headers["hardware-id-hash"] ?? ""))
                return Fail(403005, "不可更换设备，请联系管理员更换");
            if (request.Headers["device-secret"] != company.DeviceSecret || !VerifySignature(request, company.DeviceSecret))
                return Fail(401005, "设备签名校验失败");
            return null;
        }

        private bool HasSignatureHeaders(HttpListenerRequest request)
        {
            long timestamp;
            string nonce = request.Headers["nonce"] ?? "";
            string signature = request.Headers["signature"] ?? "";
            return (request.Headers["device-id"] ?? "").Length > 0
                && (request.Headers["hardware-id-hash"] ?? "").Length == 64
                && long.TryParse(request.Headers["timestamp"], NumberStyles.Integer, CultureInfo.InvariantCulture, out timestamp)
                && Math.Abs(NowMilliseconds() - timestamp) <= 5 * 60 * 1000
                && nonce.Length == 32 && signature.Length == 64
                && _seenNonces.Add(nonce);
        }

        private bool VerifySignature(HttpListenerRequest request, string deviceSecret)
        {
            if (!HasSignatureHeaders(request)) return false;
            string canonical = request.HttpMethod.ToUpperInvariant() + request.Url.AbsolutePath
                + request.Headers["device-id"] + request.Headers["hardware-id-hash"]
                + request.Headers["timestamp"] + request.Headers["nonce"];
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(deviceSecret ?? "")))
            {
                return Hex(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical))) == (request.Headers["signature"] ?? "").ToLowerInvariant();
            }
        }

        private Dictionary<string, object> IssuePair(Company company, string deviceId)
        {
            return new Dictionary<string, object>
            {
                { "accessToken", IssueToken(company, deviceId, "access", _accessSeconds) },
                { "refreshToken", IssueToken(company, deviceId, "refresh", _refreshSeconds) }
            };
        }

        private string IssueToken(Company company, string deviceId, string type, int seconds)
        {
            long now = NowMilliseconds() / 1000;
            string header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            string payload = Base64Url(Encoding.UTF8.GetBytes(Http.Json.Serialize(new Dictionary<string, object>
            {
                { "sub", company.Code }, { "device_id", deviceId }, { "typ", type },
                { "iat", now }, { "exp", now + seconds }, { "jti", Hex(RandomBytes(8)) }
            })));
            return header + "." + payload + "." + Sign(header + "." + payload);
        }

        private IDictionary<string, object> ReadToken(string token, string type)
        {
            string[] parts = (token ?? "").Split('.');
            if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2]) return null;
            var claims = Http.Json.DeserializeObject(Encoding.UTF8.GetString(FromBase64Url(parts[1]))) as IDictionary<string, object>;
            if (claims == null || Http.GetString(claims, "typ") != type) return null;
            return Convert.ToInt64(claims["exp"], CultureInfo.InvariantCulture) > NowMilliseconds() / 1000 ? claims : null;
        }

        private string Sign(string value)
        {
            using (var hmac = new HMACSHA256(_tokenKey)) return Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(value)));
        }

        private Company FindByPhone(string phone)
        {
            foreach (Company company in _companies) if (company.PasswordMd5ByPhone.ContainsKey(phone)) return company;
            return null;
        }

        private Company FindByCode(string code)
        {
            foreach (Company company in _companies) if (company.Code == code) return company;
            return null;
        }

        private static Dictionary<string, object> Ok(object result)
        {
            return new Dictionary<string, object> { { "success", true }, { "code", 200 }, { "message", "成功" }, { "result", result } };
        }

        private static Dictionary<string, object> Fail(int code, string message)
        {
            return new Dictionary<string, object> { { "success", false }, { "code", code }, { "message", message }, { "result", null } };
        }

        private static long NowMilliseconds()
        {
            return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            new RNGCryptoServiceProvider().GetBytes(bytes);
            return bytes;
        }

        private static string Hex(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes) sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string value)
        {
            string s = value.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }
    }
}
