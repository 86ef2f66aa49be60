/*
 * Calls an HTTP authentication service for this device: a company lookup by phone, login, device
 * binding, token refresh and MQTT broker settings. AuthenticationApiClient builds each call and
 * hands an AuthHttpRequest to an IAuthenticationHttpTransport. Every call except the company
 * lookup carries signed headers built from a DeviceIdentity. The default transport,
 * HttpWebRequestAuthenticationTransport, sends the request with a clamped timeout, no redirects
 * and a 1 MiB response cap. Each reply is parsed into a ResponseEnvelope, whose success flag and
 * code fall back to the HTTP status, and then into a typed result. Failures surface as
 * AuthenticationApiException with a code and a transient flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidService.Auth;

namespace AutoBidService.Api
{
    /// <summary>
    /// Plain data passed from the client to the transport; a null Body means no request body is
    /// written at all.
    /// </summary>
    internal sealed class AuthHttpRequest
    {
        public string Method;
        public Uri Uri;
        public string ContentType;
        public byte[] Body;
        /// <summary>
        /// Applied to the outgoing request by name, with null values sent as empty strings.
        /// </summary>
        public IDictionary<string, string> Headers;
    }

    /// <summary>
    /// Status code and UTF-8 decoded body; error statuses are also returned this way when the
    /// server sent a response.
    /// </summary>
    internal sealed class AuthHttpResponse
    {
        public int StatusCode;
        public string Body;
    }

    /// <summary>
    /// The client depends only on this single method, so the internal constructor can substitute
    /// any implementation for HttpWebRequestAuthenticationTransport.
    /// </summary>
    internal interface IAuthenticationHttpTransport
    {
        AuthHttpResponse Send(AuthHttpRequest request);
    }

    internal interface IAuthenticationApiClient
    {
        CompanyInfoResult GetCompanyInfo(string phone);
        TokenResult Login(DeviceIdentity identity, string phone, string passwordMd5);
        BindResult BindDevice(DeviceIdentity identity, string accessToken);
        TokenResult Refresh(DeviceIdentity identity, string refreshToken);
        MqttRuntimeConfig GetMqttConfig(DeviceIdentity identity, string accessToken);
    }

    /// <summary>
    /// Sends requests with HttpWebRequest and turns both success and HTTP error responses into
    /// AuthHttpResponse. Network, read and URI failures become AuthenticationApiException.
    /// </summary>
    internal sealed class HttpWebRequestAuthenticationTransport : IAuthenticationHttpTransport
    {
        /// <summary>
        /// 1048576 bytes (1 MiB). ReadResponse enforces it both on the declared Content-Length and
        /// on the bytes actually read.
        /// </summary>
        internal const int MaximumResponseBytes = 1048576;
        private readonly int _timeoutMilliseconds;

        public HttpWebRequestAuthenticationTransport(int timeoutSeconds)
        {
            // Clamps the timeout to 1..600 seconds: 0 gives 1000 ms, 900 gives 600000 ms, and 30
            // gives 30000 ms.
            int seconds = Math.Max(1, Math.Min(600, timeoutSeconds));
            _timeoutMilliseconds = seconds * 1000;
            // The OR adds TLS 1.2 to the process-wide protocol set without removing any protocol
            // already enabled; this affects every ServicePointManager connection in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        public AuthHttpResponse Send(AuthHttpRequest request)
        {
            // A null request or a null Uri is rejected before any network work.
            if (request == null || request.Uri == null)
            {
                throw new ArgumentNullException("request");
            }

            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(request.Uri);
                webRequest.Method = request.Method;
                webRequest.Timeout = _timeoutMilliseconds;
                webRequest.ReadWriteTimeout = _timeoutMilliseconds;
                webRequest.KeepAlive = true;
                // With redirects off, 3xx responses reach ReadResponse, which rejects them instead
                // of following them.
                webRequest.AllowAutoRedirect = false;
                webRequest.Accept = "application/json";
                webRequest.UserAgent = "AutoBidService/1";
                if (!string.IsNullOrWhiteSpace(request.ContentType))
                {
                    webRequest.ContentType = request.ContentType;
                }

                if (request.Headers != null)
                {
                    foreach (KeyValuePair<string, string> pair in request.Headers)
                    {
                        webRequest.Headers[pair.Key] = pair.Value ?? "";
                    }
                }

                byte[] body = request.Body;
                if (body != null)
                {
                    // ContentLength must be set before GetRequestStream so HttpWebRequest can send
                    // exactly this many bytes.
                    webRequest.ContentLength = body.Length;
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }

                // HttpWebRequest throws WebException for 4xx/5xx statuses. The handler below
                // recovers the attached response so the JSON error envelope can still be parsed.
                try
                {
                    using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        return ReadResponse(webResponse);
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        using (errorResponse)
                        {
                            return ReadResponse(errorResponse);
                        }
                    }

                    // No response object means the server was never reached: code 0, marked
                    // transient.
                    throw new AuthenticationApiException("无法连接认证服务，请检查网络后重试。", 0, true, ex);
                }
            }
            catch (AuthenticationApiException)
            {
                // Rethrown unchanged so that exceptions raised above (redirect, size cap, no
                // connection) are not rewrapped by the broader handlers below.
                throw;
            }
            catch (WebException ex)
            {
                // Covers WebExceptions raised outside GetResponse, for example while opening or
                // writing the request stream.
                throw new AuthenticationApiException("认证服务网络请求失败，请稍后重试。", 0, true, ex);
            }
            catch (IOException ex)
            {
                throw new AuthenticationApiException("读取认证服务响应失败，请稍后重试。", 0, true, ex);
            }
            catch (UriFormatException ex)
            {
                // A malformed address will not fix itself on retry, so this failure is the only
                // one here marked non-transient.
                throw new AuthenticationApiException("认证服务地址配置无效。", 0, false, ex);
            }
        }

        /// <summary>
        /// Converts a response into AuthHttpResponse. It rejects redirects and oversized bodies,
        /// then reads the stream in 8 KiB chunks.
        /// </summary>
        private static AuthHttpResponse ReadResponse(HttpWebResponse response)
        {
            int statusCode = (int)response.StatusCode;
            // Any 3xx status throws, carrying that status as the code.
            if (statusCode >= 300 && statusCode < 400)
            {
                throw new AuthenticationApiException("认证服务不允许 HTTP 重定向。", statusCode, false);
            }

            string body = "";
            // ContentLength is -1 when the server does not declare it, so this check passes and
            // the streaming check below enforces the cap instead.
            if (response.ContentLength > MaximumResponseBytes)
            {
                throw new AuthenticationApiException("认证服务响应超过 1 MiB 上限。", statusCode, false);
            }

            Stream stream = response.GetResponseStream();
            if (stream != null)
            {
                using (stream)
                using (MemoryStream output = new MemoryStream())
                {
                    byte[] buffer = new byte[8192];
                    while (true)
                    {
                        int read = stream.Read(buffer, 0, buffer.Length);
                        if (read <= 0)
                        {
                            break;
                        }

                        // The check runs before writing. With 1048000 bytes buffered and 8192 more
                        // read, the total of 1056192 exceeds 1048576 and the call throws.
                        if (output.Length + read > MaximumResponseBytes)
                        {
                            throw new AuthenticationApiException("认证服务响应超过 1 MiB 上限。", statusCode, false);
                        }

                        output.Write(buffer, 0, read);
                    }

                    // The body is decoded as UTF-8 whatever charset the response declares; an
                    // absent stream leaves the body empty.
                    body = Encoding.UTF8.GetString(output.ToArray());
                }
            }

            AuthHttpResponse authResponse = new AuthHttpResponse();
            authResponse.StatusCode = statusCode;
            authResponse.Body = body;
            return authResponse;
        }
    }

    /// <summary>
    /// Maps each service endpoint to a typed result. Login and BindDevice report API failures
    /// inside their results, while the other calls throw AuthenticationApiException.
    /// </summary>
    internal sealed class AuthenticationApiClient : IAuthenticationApiClient
    {
        private const string CompanyInfoPath = "/api/client/auth/company-info";
        private const string LoginPath = "/api/client/auth/login";
        private const string BindPath = "/api/client/device/bind";
        private const string RefreshPath = "/api/client/auth/refresh";
        private const string MqttConfigPath = "/api/client/mqtt/config";
        private const string DeviceIdHeader = "device-id";
        private const string CompanyCodeHeader = "company-code";
        private const string HardwareIdHashHeader = "hardware-id-hash";
        private const string DeviceSecretHeader = "device-secret";
        private const string AccessTokenHeader = "access-token";

        /// <summary>
        /// Normalised view of one reply. Success and Code come from the JSON when present, or else
        /// from the HTTP status.
        /// </summary>
        private sealed class ResponseEnvelope
        {
            public int HttpStatusCode;
            public bool Success;
            public int Code;
            public string Message;
            /// <summary>
            /// The raw deserialized "result" value. GetResult treats anything other than a JSON
            /// object as an empty dictionary.
            /// </summary>
            public object Result;
        }

        private readonly Uri _baseUri;
        private readonly IAuthenticationHttpTransport _transport;
        private readonly IAuthenticationClock _clock;
        private readonly IAuthenticationRandom _random;
        private readonly JavaScriptSerializer _serializer;

        /// <summary>
        /// A null config gives an empty base URL, which the internal constructor rejects, and a 30
        /// second timeout.
        /// </summary>
        public AuthenticationApiClient(ServiceConfig config)
            : this(
                config == null ? "" : config.ApiBaseUrl,
                new HttpWebRequestAuthenticationTransport(config == null ? 30 : config.ApiTimeoutSeconds),
                new SystemAuthenticationClock(),
                new CryptographicAuthenticationRandom())
        {
        }

        internal AuthenticationApiClient(
            string baseUrl,
            IAuthenticationHttpTransport transport,
            IAuthenticationClock clock,
            IAuthenticationRandom random)
        {
            Uri parsed;
            if (!Uri.TryCreate((baseUrl ?? "").Trim().TrimEnd('/'), UriKind.Absolute, out parsed) ||
                (!string.Equals(parsed.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                throw new AuthenticationApiException("[Api] BaseUrl 必须是有效的 HTTP 或 HTTPS 地址。", 0, false);
            }

            _baseUri = parsed;
            if (transport == null)
            {
                throw new ArgumentNullException("transport");
            }

            if (clock == null)
            {
                throw new ArgumentNullException("clock");
            }

            if (random == null)
            {
                throw new ArgumentNullException("random");
            }

            _transport = transport;
            _clock = clock;
            _random = random;
            _serializer = new JavaScriptSerializer();
        }

        /// <summary>
        /// The company lookup is the only call sent without headers or a signature. The phone is
        /// trimmed and URL-escaped into the query string.
        /// </summary>
        public CompanyInfoResult GetCompanyInfo(string phone)
        {
            string query = "?phone=" + Uri.EscapeDataString((phone ?? "").Trim());
            ResponseEnvelope response = Send("GET", CompanyInfoPath, query, null, null);
            // The resolved message is used only when the server's own message is blank (see
            // CreateApiFailure).
            EnsureSuccess(response, AuthenticationApiCodes.ResolveCompanyInfoMessage(response.Code, response.Message));
            Dictionary<string, object> result = GetResult(response);
            // Snake_case keys are tried before camelCase. A missing or blank company code is
            // treated as a malformed response.
            string companyCode = GetString(result, "company_code", "companyCode");
            if (companyCode.Length == 0)
            {
                throw new AuthenticationApiException("公司信息响应缺少 company_code", response.Code, false);
            }

            CompanyInfoResult value = new CompanyInfoResult();
            value.CompanyCode = companyCode;
            value.CompanyName = GetString(result, "company_name", "companyName");
            value.UnifiedSocialCreditCode = GetString(result, "unified_social_credit_code", "unifiedSocialCreditCode");
            value.DeviceId = GetString(result, "device_id", "deviceId");
            value.Subscriptions = GetSubscriptions(result);
            return value;
        }

        /// <summary>
        /// API failures do not throw here. The caller must check Success and Code on the returned
        /// TokenResult. The password is trimmed and lower-cased before sending.
        /// </summary>
        public TokenResult Login(DeviceIdentity identity, string phone, string passwordMd5)
        {
            ValidateIdentity(identity);
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["phone"] = (phone ?? "").Trim();
            body["password"] = (passwordMd5 ?? "").Trim().ToLowerInvariant();
            // The signature covers method, path, device id, hardware hash, timestamp and nonce.
            // The query, the body and headers added afterwards are not inputs to it.
            IDictionary<string, string> headers = CreateSignedHeaders(identity, "POST", LoginPath);
            headers[CompanyCodeHeader] = identity.CompanyCode;
            return ParseTokenResult(Send("POST", LoginPath, "", body, headers));
        }

        /// <summary>
        /// Like Login, this returns the outcome rather than throwing on an API failure.
        /// </summary>
        public BindResult BindDevice(DeviceIdentity identity, string accessToken)
        {
            ValidateIdentity(identity);
            IDictionary<string, string> headers = CreateSignedHeaders(identity, "POST", BindPath);
            headers[CompanyCodeHeader] = identity.CompanyCode;
            headers[AccessTokenHeader] = accessToken ?? "";
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["device_secret"] = identity.DeviceSecret;
            ResponseEnvelope response = Send("POST", BindPath, "", body, headers);
            bool bound;
            bool hasBound = TryGetBoolean(GetResult(response), "bound", out bound);
            BindResult value = new BindResult();
            value.Success = response.Success;
            value.Code = response.Code;
            value.Message = AuthenticationApiCodes.ResolveBindMessage(response.Code, response.Message);
            // An explicit "bound" value wins. Without one, success with code 200 counts as bound.
            // So {"bound":false} yields false even on success, while a missing field with code 200
            // yields true.
            value.Bound = hasBound ? bound : (response.Success && response.Code == 200);
            return value;
        }

        /// <summary>
        /// Refresh throws on failure, unlike Login, and requires both tokens in the reply.
        /// </summary>
        public TokenResult Refresh(DeviceIdentity identity, string refreshToken)
        {
            ValidateIdentity(identity);
            IDictionary<string, string> headers = CreateSignedHeaders(identity, "GET", RefreshPath);
            headers[CompanyCodeHeader] = identity.CompanyCode;
            headers[DeviceSecretHeader] = identity.DeviceSecret;
            string query = "?refresh_token=" + Uri.EscapeDataString((refreshToken ?? "").Trim());
            ResponseEnvelope response = Send("GET", RefreshPath, query, null, headers);
            // ParseTokenResult resolves its message with the login table. The failure path below
            // uses the refresh-specific message instead.
            TokenResult result = ParseTokenResult(response);
            if (!result.Success || result.Code != 200)
            {
                throw CreateApiFailure(response, AuthenticationApiCodes.ResolveRefreshMessage(response.Code, response.Message));
            }

            if (string.IsNullOrWhiteSpace(result.AccessToken) || string.IsNullOrWhiteSpace(result.RefreshToken))
            {
                throw new AuthenticationApiException("刷新响应缺少 accessToken 或 refreshToken", result.Code, false);
            }

            return result;
        }

        public MqttRuntimeConfig GetMqttConfig(DeviceIdentity identity, string accessToken)
        {
            ValidateIdentity(identity);
            IDictionary<string, string> headers = CreateSignedHeaders(identity, "GET", MqttConfigPath);
            headers[CompanyCodeHeader] = identity.CompanyCode;
            headers[DeviceSecretHeader] = identity.DeviceSecret;
            headers[AccessTokenHeader] = accessToken ?? "";
            ResponseEnvelope response = Send("GET", MqttConfigPath, "", null, headers);
            EnsureSuccess(response, AuthenticationApiCodes.ResolveMqttConfigMessage(response.Code, response.Message));
            Dictionary<string, object> result = GetResult(response);
            string brokerUri = GetString(result, "broker_uri", "brokerUri");
            string username = GetString(result, "mqtt_username", "mqttUsername");
            string mqttToken = GetString(result, "mqtt_token", "mqttToken");
            int subscribeQos;
            // QoS is read from "subscribe_qos" first, then "qos". It must be present and in 0..2,
            // or the check below throws.
            bool subscribeQosKnown = TryGetInt(result, "subscribe_qos", out subscribeQos) || TryGetInt(result, "qos", out subscribeQos);
            bool cleanSession;
            // TryGetBoolean also accepts "true"/"false" text and integers, so clean_session 1
            // counts as true.
            bool cleanSessionKnown = TryGetBoolean(result, "clean_session", out cleanSession) || TryGetBoolean(result, "cleanSession", out cleanSession);
            if (brokerUri.Length == 0 || mqttToken.Length == 0 || !subscribeQosKnown || !cleanSessionKnown || subscribeQos < 0 || subscribeQos > 2)
            {
                throw new AuthenticationApiException("MQTT 配置缺少 broker_uri、mqtt_token、QoS 或 clean_session", response.Code, false);
            }

            if (brokerUri.IndexOf("://", StringComparison.Ordinal) < 0)
            {
                brokerUri = "mqtt://" + brokerUri;
            }

            Uri parsedBrokerUri;
            if (!Uri.TryCreate(brokerUri, UriKind.Absolute, out parsedBrokerUri) ||
                (!string.Equals(parsedBrokerUri.Scheme, "mqtt", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(parsedBrokerUri.Scheme, "tcp", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(parsedBrokerUri.Scheme, "ws", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(parsedBrokerUri.Scheme, "wss", StringComparison.OrdinalIgnoreCase)))
            {
                throw new AuthenticationApiException("MQTT broker_uri 必须使用 mqtt://、tcp://、ws:// 或 wss://", response.Code, false);
            }

            MqttRuntimeConfig config = new MqttRuntimeConfig();
            // The stored value is the possibly prefixed string, not the parsed Uri.
            config.BrokerUri = brokerUri;
            config.ClientId = identity.DeviceId;
            // With no username supplied, company code "C01" gives "company_C01".
            config.Username = username.Length > 0 ? username : "company_" + identity.CompanyCode;
            config.Password = mqttToken;
            config.CompanyCode = identity.CompanyCode;
            config.CleanSession = cleanSession;
            config.SubscribeQos = subscribeQos;
            return config;
        }

        /// <summary>
        /// Each call takes a fresh clock timestamp and a new random nonce for the signature. The
        /// dictionary is case-insensitive, so headers added later with different casing replace
        /// entries instead of duplicating them.
        /// </summary>
        private IDictionary<string, string> CreateSignedHeaders(DeviceIdentity identity, string method, string path)
        {
            long timestamp = _clock.UnixMilliseconds;
            string nonce = _random.Hex(16);
            string signature = AuthenticationCrypto.ComputeSignature(
                identity.DeviceSecret,
                method,
                path,
                identity.DeviceId,
                identity.HardwareIdHash,
                timestamp,
                nonce);
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            headers[DeviceIdHeader] = identity.DeviceId;
            headers[HardwareIdHashHeader] = identity.HardwareIdHash;
            headers["timestamp"] = timestamp.ToString(CultureInfo.InvariantCulture);
            headers["nonce"] = nonce;
            headers["signature"] = signature;
            return headers;
        }

        private ResponseEnvelope Send(
            string method,
            string path,
            string query,
            IDictionary<string, object> body,
            IDictionary<string, string> headers)
        {
            // GET calls pass a null body, so no bytes are sent and ContentLength stays unset.
            byte[] requestBody = null;
            if (body != null)
            {
                requestBody = Encoding.UTF8.GetBytes(_serializer.Serialize(body));
            }

            Uri url = new Uri(_baseUri.AbsoluteUri.TrimEnd('/') + path + query);
            AuthHttpRequest request = new AuthHttpRequest();
            request.Method = method;
            request.Uri = url;
            // Set even for GET requests; the transport applies any non-blank content type.
            request.ContentType = "application/json";
            request.Body = requestBody;
            request.Headers = headers ?? new Dictionary<string, string>();
            // Only header and body field names are logged. Values such as tokens, secrets and the
            // password never reach this log line.
            AutoBidShared.Logger.Info(
                "Authentication API request. Method=" + method +
                ", Path=" + path +
                ", HeaderNames=" + GetSafeKeyList(request.Headers) +
                ", BodyFields=" + GetSafeKeyList(body));

            AuthHttpResponse httpResponse;
            try
            {
                httpResponse = _transport.Send(request);
            }
            catch (AuthenticationApiException ex)
            {
                // Transport failures are logged with their code and transient flag, then rethrown
                // unchanged. Other exception types pass through without this log.
                AutoBidShared.Logger.Warn(
                    "Authentication API transport failed. Method=" + method +
                    ", Path=" + path +
                    ", Code=" + ex.Code.ToString(CultureInfo.InvariantCulture) +
                    ", Transient=" + ex.IsTransient.ToString().ToLowerInvariant());
                throw;
            }

            // ParseEnvelope can throw for invalid or empty JSON, and that happens before the
            // response summary is logged.
            ResponseEnvelope envelope = ParseEnvelope(httpResponse);
            string responseSummary =
                "Authentication API response. Method=" + method +
                ", Path=" + path +
                ", HttpStatus=" + httpResponse.StatusCode.ToString(CultureInfo.InvariantCulture) +
                ", Code=" + envelope.Code.ToString(CultureInfo.InvariantCulture) +
                ", Success=" + envelope.Success.ToString().ToLowerInvariant();
            // A non-success envelope is logged as a warning but still returned. The calling method
            // decides whether to throw.
            if (envelope.Success && envelope.Code == 200)
            {
                AutoBidShared.Logger.Info(responseSummary);
            }
            else
            {
                AutoBidShared.Logger.Warn(responseSummary);
            }

            return envelope;
        }

        /// <summary>
        /// Returns the keys sorted case-insensitively and comma-joined, so {signature, device-id}
        /// becomes "device-id,signature". Null or empty input gives "(none)".
        /// </summary>
        private static string GetSafeKeyList<TValue>(IDictionary<string, TValue> values)
        {
            if (values == null || values.Count == 0)
            {
                return "(none)";
            }

            List<string> names = new List<string>();
            foreach (string key in values.Keys)
            {
                names.Add(key ?? "");
            }

            names.Sort(StringComparer.OrdinalIgnoreCase);
            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// Deserializes the body into a JSON object and fills a ResponseEnvelope, falling back to
        /// the HTTP status for missing fields.
        /// </summary>
        private ResponseEnvelope ParseEnvelope(AuthHttpResponse httpResponse)
        {
            if (httpResponse == null)
            {
                throw new AuthenticationApiException("认证服务未返回响应。", 0, true);
            }

            Dictionary<string, object> root;
            try
            {
                root = _serializer.Deserialize<Dictionary<string, object>>(httpResponse.Body ?? "");
            }
            catch (ArgumentException ex)
            {
                // Serializer failures are reported as invalid JSON, marked transient only when the
                // HTTP status is 500 or above.
                throw new AuthenticationApiException("认证服务返回了无效 JSON。", httpResponse.StatusCode, httpResponse.StatusCode >= 500, ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new AuthenticationApiException("认证服务返回了无效 JSON。", httpResponse.StatusCode, httpResponse.StatusCode >= 500, ex);
            }

            if (root == null)
            {
                throw new AuthenticationApiException("认证服务返回了空响应。", httpResponse.StatusCode, httpResponse.StatusCode >= 500);
            }

            bool success;
            if (!TryGetBoolean(root, "success", out success))
            {
                // Example: no "success" field and HTTP 404 gives Success false. The code fallback
                // below then gives Code 404.
                success = httpResponse.StatusCode >= 200 && httpResponse.StatusCode < 300;
            }

            int code;
            if (!TryGetInt(root, "code", out code))
            {
                code = httpResponse.StatusCode;
            }

            object result;
            // A missing "result" leaves null, which GetResult turns into an empty dictionary.
            root.TryGetValue("result", out result);
            ResponseEnvelope envelope = new ResponseEnvelope();
            envelope.HttpStatusCode = httpResponse.StatusCode;
            envelope.Success = success;
            envelope.Code = code;
            envelope.Message = GetString(root, "message");
            envelope.Result = result;
            return envelope;
        }

        /// <summary>
        /// Never throws for an API failure, and camelCase token keys are tried before snake_case.
        /// Missing tokens become empty strings.
        /// </summary>
        private static TokenResult ParseTokenResult(ResponseEnvelope response)
        {
            Dictionary<string, object> result = GetResult(response);
            TokenResult value = new TokenResult();
            value.Success = response.Success;
            value.Code = response.Code;
            value.Message = AuthenticationApiCodes.ResolveLoginMessage(response.Code, response.Message);
            value.AccessToken = GetString(result, "accessToken", "access_token");
            value.RefreshToken = GetString(result, "refreshToken", "refresh_token");
            return value;
        }

        private static void EnsureSuccess(ResponseEnvelope response, string fallbackMessage)
        {
            if (!response.Success || response.Code != 200)
            {
                throw CreateApiFailure(response, fallbackMessage);
            }
        }

        private static AuthenticationApiException CreateApiFailure(ResponseEnvelope response, string fallbackMessage)
        {
            string message = string.IsNullOrWhiteSpace(response.Message) ? fallbackMessage : response.Message;
            // Transient means HTTP 408, 429 or any 5xx, or the business code 500002, regardless of
            // HTTP status.
            bool transient = response.HttpStatusCode == 408 ||
                             response.HttpStatusCode == 429 ||
                             response.HttpStatusCode >= 500 ||
                             response.Code == 500002;
            return new AuthenticationApiException(message, response.Code, transient);
        }

        private static void ValidateIdentity(DeviceIdentity identity)
        {
            // Rejects a null identity, or one whose IsComplete returns false, before any header or
            // request is built.
            if (identity == null || !identity.IsComplete())
            {
                throw new AuthenticationApiException("本机设备身份不完整。", 0, false);
            }
        }

        private static Dictionary<string, object> GetResult(ResponseEnvelope response)
        {
            // A null result, or one that is an array or scalar, becomes an empty case-insensitive
            // dictionary, so key lookups simply miss.
            return response.Result as Dictionary<string, object> ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The first key present with a non-null value wins, even if it trims to empty.
        /// {"company_code":" "} returns "" without trying "companyCode".
        /// </summary>
        private static string GetString(IDictionary<string, object> values, params string[] keys)
        {
            if (values == null)
            {
                return "";
            }

            foreach (string key in keys)
            {
                object value;
                if (values.TryGetValue(key, out value) && value != null)
                {
                    return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
                }
            }

            return "";
        }

        /// <summary>
        /// Reads "subscriptions" as a list. A missing value, a null, a string or a non-list gives
        /// an empty list, and entries that are not JSON objects are skipped.
        /// </summary>
        private static List<CompanySubscription> GetSubscriptions(IDictionary<string, object> values)
        {
            List<CompanySubscription> subscriptions = new List<CompanySubscription>();
            object raw;
            if (values == null || !values.TryGetValue("subscriptions", out raw) || raw == null)
            {
                return subscriptions;
            }

            IEnumerable list = raw as IEnumerable;
            // A string is itself IEnumerable (of chars), so it is excluded explicitly.
            if (list == null || raw is string)
            {
                return subscriptions;
            }

            foreach (object item in list)
            {
                Dictionary<string, object> entry = item as Dictionary<string, object>;
                if (entry != null)
                {
                    CompanySubscription subscription = new CompanySubscription();
                    subscription.SourceType = GetString(entry, "source_type", "sourceType");
                    subscription.TradeType = GetString(entry, "trade_type", "tradeType");
                    subscriptions.Add(subscription);
                }
            }

            return subscriptions;
        }

        /// <summary>
        /// Parses through the invariant string form. 2 and "2" succeed, while 1.5 ("1.5") fails and
        /// leaves result 0.
        /// </summary>
        private static bool TryGetInt(IDictionary<string, object> values, string key, out int result)
        {
            result = 0;
            object value;
            return values != null &&
                   values.TryGetValue(key, out value) &&
                   value != null &&
                   int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Accepts a real bool, "true"/"False" text in any case, or an integer where nonzero is
        /// true. "yes" and missing keys return false with result false.
        /// </summary>
        private static bool TryGetBoolean(IDictionary<string, object> values, string key, out bool result)
        {
            result = false;
            object value;
            if (values == null || !values.TryGetValue(key, out value) || value == null)
            {
                return false;
            }

            if (value is bool)
            {
                result = (bool)value;
                return true;
            }

            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (bool.TryParse(text, out result))
            {
                return true;
            }

            int numeric;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out numeric))
            {
                result = numeric != 0;
                return true;
            }

            return false;
        }
    }
}
