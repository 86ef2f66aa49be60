/*
 * Selects and checks the regional CA certificate used for bidding. It enumerates local certificate
 * containers and keeps only complete ones that match the responding company and its credit code.
 * It then asks remote endpoints which of those containers the platform accepts for login, for a
 * section binding and for formal signing. Each selection step throws a NorravikBidException
 * carrying a stage and code when zero or more than one container qualifies, instead of falling
 * back to enumeration order. PIN checks go to _b1 for containers whose CaType is B1, and to an
 * external bridge executable otherwise. NorravikCaOptions loads the stored PIN that these checks
 * consume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Aspose.Words;

namespace AutoBidTool.Norravik
{
    /// <summary>
    /// Holds no mutable state: every field is set once in the constructor, and each method either
    /// enumerates containers again or receives them explicitly.
    /// </summary>
    internal sealed class NorravikCaClient
    {
        /// <summary>
        /// BindingUrl and SignatureUrl are sent as JSON POSTs through _postJson, while
        /// LoginFilterUrl is queried by GET with a JSONP callback in FilterPlatformLogin.
        /// </summary>
        internal const string BindingUrl = "https://ca.zhaotx.cn/api/v1/ca-center/verify/binding/project";
        internal const string SignatureUrl = "https://ca.zhaotx.cn/api/v1/ca-center/verify/signature";
        internal const string LoginFilterUrl = "https://ca.zhaotx.cn/api/v1/ca-center/verify/ca";
        private readonly string _baseDir;
        /// <summary>
        /// Takes a URL and a payload and returns the parsed response object; the default PostJson
        /// already throws when the response lacks a code, and injected delegates are still checked
        /// again by RequireBusinessCode.
        /// </summary>
        private readonly Func<string, IDictionary<string, object>, IDictionary<string, object>> _postJson;
        /// <summary>
        /// When non-null this replaces _b1 enumeration entirely inside Inventory.
        /// </summary>
        private readonly Func<IList<NorravikCaCertificate>> _inventoryProvider;
        /// <summary>
        /// Receives same-company candidates and returns the OptionIds the platform accepts; a null
        /// result is treated as an empty list by SelectForLogin.
        /// </summary>
        private readonly Func<IList<NorravikCaCertificate>, IList<string>> _loginFilter;
        private readonly NorravikTgCtrlApi _b1;

        /// <summary>
        /// Uses the real HTTPS PostJson with no injected inventory or login filter.
        /// </summary>
        public NorravikCaClient(string baseDir) : this(baseDir, PostJson, null, null) { }

        internal NorravikCaClient(
            string baseDir,
            Func<string, IDictionary<string, object>, IDictionary<string, object>> postJson)
            : this(baseDir, postJson, null, null)
        {
        }

        internal NorravikCaClient(
            string baseDir,
            Func<string, IDictionary<string, object>, IDictionary<string, object>> postJson,
            Func<IList<NorravikCaCertificate>> inventoryProvider)
            : this(baseDir, postJson, inventoryProvider, null)
        {
        }

        /// <summary>
        /// Only postJson is required; baseDir is not checked here but is later used to locate the
        /// bridge executable and as its working directory.
        /// </summary>
        internal NorravikCaClient(
            string baseDir,
            Func<string, IDictionary<string, object>, IDictionary<string, object>> postJson,
            Func<IList<NorravikCaCertificate>> inventoryProvider,
            Func<IList<NorravikCaCertificate>, IList<string>> loginFilter,
            NorravikTgCtrlApi b1 = null)
        {
            _baseDir = baseDir;
            if (postJson == null) throw new ArgumentNullException("postJson");
            _postJson = postJson;
            _inventoryProvider = inventoryProvider;
            _loginFilter = loginFilter ?? FilterPlatformLogin;
            _b1 = b1 ?? new NorravikTgCtrlApi();
        }

        /// <summary>
        /// Returns a non-empty list or throws; an injected provider returning null is turned into
        /// an empty array so it fails with the same YH_CA_INVENTORY_EMPTY code as an empty list.
        /// </summary>
        public IList<NorravikCaCertificate> Inventory()
        {
            NorravikLogger.Info("CA inventory started.");
            if (_inventoryProvider != null)
            {
                var injected = _inventoryProvider() ?? new NorravikCaCertificate[0];
                if (injected.Count == 0)
                    throw new NorravikBidException("ca", "YH_CA_INVENTORY_EMPTY", "未检测到余杭天谷CA容器。");
                NorravikLogger.Info("CA inventory completed. source=injected, count=" + injected.Count);
                return injected;
            }

            // NorravikBidException is rethrown unchanged so the empty-inventory code is not
            // rewrapped as YH_CA_INVENTORY_FAILED; any other enumeration error becomes FAILED with
            // its message appended.
            try
            {
                var listed = _b1.Inventory();
                if (listed == null || listed.Count == 0)
                {
                    throw new NorravikBidException("ca", "YH_CA_INVENTORY_EMPTY",
                        "本机余杭 B1 CA 接口未检测到证书。");
                }
                NorravikLogger.Info("CA inventory completed. source=tgctrl_b1, count=" + listed.Count);
                return listed;
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex)
            {
                throw new NorravikBidException("ca", "YH_CA_INVENTORY_FAILED", "枚举本机余杭 B1 CA 失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Requires a selected container with an OptionId and a non-blank PIN before dispatching to
        /// one of two verification paths.
        /// </summary>
        public void VerifyPin(NorravikCaCertificate certificate, string pin)
        {
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.OptionId))
                throw new NorravikBidException("ca", "YH_CA_NOT_SELECTED", "尚未选择余杭CA容器。");
            if (string.IsNullOrWhiteSpace(pin))
                throw new NorravikBidException("ca", "YH_CA_PIN_MISSING", "尚未配置yuhang_ca PIN。");

            // The comparison ignores case, so a CaType of "b1" also takes this path and returns
            // without starting the bridge.
            if (string.Equals(certificate.CaType, "B1", StringComparison.OrdinalIgnoreCase))
            {
                NorravikLogger.Info("CA PIN verification started. source=tgctrl_b1, option="
                                  + NorravikLogger.MaskIdentifier(certificate.OptionId));
                _b1.VerifyPin(certificate, pin);
                NorravikLogger.Info("CA PIN verification completed. source=tgctrl_b1, option="
                                  + NorravikLogger.MaskIdentifier(certificate.OptionId));
                return;
            }

            // Only the Tianyin timevale TGSOF path uses the bridge.
            var bridge = Path.Combine(_baseDir, "AutoBidTgComHost.exe");
            var sof = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "timevale", "天印签章PDF版", "TGSOFSignApi.dll");
            // A fresh random name such as AUTOBID_TG_PIN_ followed by 32 uppercase hex digits
            // keeps the PIN out of the argument string; only the variable name goes on the command
            // line.
            var pinVariable = "AUTOBID_TG_PIN_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            var arguments = BuildVerifyPinArguments(sof, certificate.OptionId, pinVariable);
            NorravikLogger.Info("CA PIN verification started. option=" + NorravikLogger.MaskIdentifier(certificate.OptionId));
            try
            {
                // The PIN travels only in the dictionary keyed by the random name that --pin-env
                // refers to.
                var result = NorravikProcessRunner.Run(
                    bridge,
                    arguments,
                    _baseDir,
                    90000,
                    new Dictionary<string, string> { { pinVariable, pin } });
                if (result == null) result = string.Empty;
                // Success is recognised only by the marker text in the output; null output becomes
                // an empty string and so fails here.
                if (result.IndexOf("TG_CA_PIN_OK", StringComparison.Ordinal) < 0)
                    throw new InvalidDataException("PIN校验未返回完成标记。");
                NorravikLogger.Info("CA PIN verification completed. option=" + NorravikLogger.MaskIdentifier(certificate.OptionId));
            }
            catch (Exception ex)
            {
                // Every failure, including a missing bridge or runner error, is reported under the
                // single code YH_CA_PIN_INVALID, with the original exception kept as the inner
                // exception.
                throw new NorravikBidException("ca", "YH_CA_PIN_INVALID", "余杭CA PIN本机校验失败。", ex);
            }
        }

        /// <summary>
        /// Each value is passed through NorravikProcessRunner.Quote, giving verify-pin --sof-dll
        /// &lt;dll&gt; --account &lt;option&gt; --pin-env &lt;variable&gt;.
        /// </summary>
        internal static string BuildVerifyPinArguments(string sofDll, string optionId, string pinVariable)
        {
            return "verify-pin --sof-dll " + NorravikProcessRunner.Quote(sofDll)
                   + " --account " + NorravikProcessRunner.Quote(optionId)
                   + " --pin-env " + NorravikProcessRunner.Quote(pinVariable);
        }

        /// <summary>
        /// Narrows to complete same-company certificates, then lets _loginFilter decide; exactly
        /// one platform-accepted container must remain.
        /// </summary>
        public NorravikCaCertificate SelectForLogin(string company, string orgCode, IList<NorravikCaCertificate> inventory = null)
        {
            var companyCandidates = FilterCompleteCompanyCertificates(inventory ?? Inventory(), company, orgCode);
            if (companyCandidates.Count == 0)
                throw new NorravikBidException("ca", "YH_CA_NOT_FOUND", "未检测到与响应企业一致的余杭 CA 证书。");

            var accepted = _loginFilter(companyCandidates) ?? new string[0];
            // Blank IDs are dropped and matching ignores case, so an accepted "a1" selects a
            // candidate whose OptionId is "A1".
            var allowed = new HashSet<string>(accepted.Where(value => !string.IsNullOrWhiteSpace(value)), StringComparer.OrdinalIgnoreCase);
            var matched = companyCandidates.Where(item => allowed.Contains(item.OptionId)).ToList();
            NorravikLogger.Info("CA platform login selection completed. local_company_count="
                              + companyCandidates.Count + ", platform_match_count=" + matched.Count);
            if (matched.Count == 0)
                throw new NorravikBidException("ca", "YH_CA_LOGIN_BINDING_NONE",
                    "同企业 CA 中没有证书通过余杭平台 systemCode=yh 登录筛选。");
            // More than one accepted container is an error rather than taking the first, because
            // candidate order comes only from sorting the local enumeration.
            if (matched.Count > 1)
                throw new NorravikBidException("ca", "YH_CA_LOGIN_BINDING_AMBIGUOUS",
                    "余杭平台认可多个同企业 CA，禁止按本地枚举顺序选择。");
            return matched[0];
        }

        /// <summary>
        /// Sends one binding check per candidate, in ordinal OptionId order, and returns the only
        /// container answered with business code 200.
        /// </summary>
        public NorravikCaCertificate SelectForProject(string company, string orgCode, string blockId, IList<NorravikCaCertificate> inventory = null)
        {
            var candidates = FilterCompleteCompanyCertificates(inventory ?? Inventory(), company, orgCode);
            NorravikLogger.Info("CA project binding selection started. block_id=" + blockId + ", company_candidate_count=" + candidates.Count);
            if (candidates.Count == 0) throw new NorravikBidException("ca", "YH_CA_NOT_FOUND", "未检测到与响应企业一致的余杭CA证书。");
            // This check runs after the candidate count, so a machine with no matching
            // certificates reports YH_CA_NOT_FOUND even when blockId is also missing.
            if (string.IsNullOrWhiteSpace(blockId)) throw new NorravikBidException("ca", "YH_CA_BLOCK_ID_MISSING", "缺少标段ID，不能执行CA项目绑定筛选。");
            var accepted = new List<NorravikCaCertificate>();
            var rejected = new List<string>();
            foreach (var candidate in candidates)
            {
                var payload = new Dictionary<string, object> {
                    {"blockId", blockId}, {"systemCode", "yh"}, {"caNo", candidate.OptionId}
                };
                var response = _postJson(BindingUrl, payload);
                var code = RequireBusinessCode(response);
                NorravikLogger.Info("CA project binding checked. block_id=" + blockId + ", option=" + NorravikLogger.MaskIdentifier(candidate.OptionId) + ", business_code=" + code);
                bool accept = code == "200";
                if (accept) accepted.Add(candidate);
                else
                {
                    // A rejection must carry a message or msg; a rejection with neither aborts the
                    // whole selection as a protocol error instead of being counted as rejected.
                    var reason = NorravikValues.First(NorravikValues.String(response, "message"), NorravikValues.String(response, "msg"));
                    if (string.IsNullOrWhiteSpace(reason))
                        throw new NorravikBidException("ca", "YH_CA_API_PROTOCOL_INVALID",
                            "CA applicability rejection omitted its business reason.");
                    // Rejections are collected as "optionId:reason" and joined with ";" into the
                    // message thrown when no candidate is accepted.
                    rejected.Add(candidate.OptionId + ":" + reason);
                }
            }
            if (accepted.Count == 0) throw new NorravikBidException("ca", "YH_CA_PROJECT_BINDING_NONE", "同企业CA中没有证书通过当前标段绑定校验：" + string.Join(";", rejected.ToArray()));
            // The platform must identify one applicable container. Falling back to
            // enumeration order can silently sign with the wrong company certificate.
            if (accepted.Count > 1)
                throw new NorravikBidException("ca", "YH_CA_PROJECT_BINDING_AMBIGUOUS",
                    "当前标段有多个CA容器通过绑定校验，禁止按枚举顺序选择："
                    + string.Join(",", accepted.Select(item => item.OptionId).ToArray()));
            NorravikLogger.Info("CA project binding selected. block_id=" + blockId + ", option=" + NorravikLogger.MaskIdentifier(accepted[0].OptionId));
            return accepted[0];
        }

        /// <summary>
        /// Drops null items and items lacking OptionId, Serial or SignCertificate, and requires the
        /// company to match exactly and the org code to match ignoring case. The result is sorted
        /// ordinally, so "B2" comes before "a1". A null inventory yields an empty list.
        /// </summary>
        internal static IList<NorravikCaCertificate> FilterCompleteCompanyCertificates(
            IEnumerable<NorravikCaCertificate> inventory,
            string company,
            string orgCode)
        {
            // Never consult a partially enumerated vendor container: missing PEM
            // or serial can make signature verification fail non-locally.
            return (inventory ?? Enumerable.Empty<NorravikCaCertificate>())
                .Where(item => item != null
                               && !string.IsNullOrWhiteSpace(item.OptionId)
                               && !string.IsNullOrWhiteSpace(item.Serial)
                               && !string.IsNullOrWhiteSpace(item.SignCertificate)
                               && string.Equals(item.Company, company, StringComparison.Ordinal)
                               && string.Equals(item.OrgCode, orgCode, StringComparison.OrdinalIgnoreCase))
                .OrderBy(item => item.OptionId, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Accepts only a single candidate, verifies its PIN through verifyPin and only then calls
        /// discover. A null project is rejected, so the caller always gets a non-null reference or
        /// an exception.
        /// </summary>
        internal static NorravikProjectReference DiscoverProject(
            IList<NorravikCaCertificate> candidates,
            string pin,
            Action<NorravikCaCertificate, string> verifyPin,
            Func<NorravikCaCertificate, NorravikProjectReference> discover)
        {
            if (candidates == null || candidates.Count == 0)
                throw new NorravikBidException("ca", "YH_CA_NOT_FOUND",
                    "No complete Norravik CA certificate is available for project discovery.");
            // Pre-login project/section cannot narrow CA binding. Until the
            // platform selects exactly one certificate, discovery is ambiguous.
            // Trying containers in enumeration order can sign in as the wrong
            // qualified enterprise and must never happen.
            if (candidates.Count != 1)
                throw new NorravikBidException("ca", "YH_CA_LOGIN_BINDING_AMBIGUOUS",
                    "项目发现前必须先由余杭平台唯一确定登录 CA，禁止按枚举顺序选择。");
            // The delegate checks run after the candidate checks, so an empty or ambiguous list is
            // reported before a missing callback.
            if (verifyPin == null) throw new ArgumentNullException("verifyPin");
            if (discover == null) throw new ArgumentNullException("discover");

            var selected = candidates[0];
            verifyPin(selected, pin);
            var project = discover(selected);
            if (project == null)
                throw new NorravikBidException("ca", "YH_PROJECT_DISCOVERY_INVALID",
                    "Project discovery returned no project object.");
            return project;
        }

        /// <summary>
        /// Throws unless both references exist, the discovered IDs are non-blank, and the project
        /// and section IDs match ignoring case; "P1" and "p1" count as the same.
        /// </summary>
        internal static void EnsureSameDiscoveredProject(
            NorravikProjectReference discovered,
            NorravikProjectReference confirmed)
        {
            if (discovered == null || confirmed == null
                || string.IsNullOrWhiteSpace(discovered.ProjectId)
                || string.IsNullOrWhiteSpace(discovered.SectionId)
                || !string.Equals(discovered.ProjectId, confirmed.ProjectId, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(discovered.SectionId, confirmed.SectionId, StringComparison.OrdinalIgnoreCase))
                throw new NorravikBidException("ca", "YH_PROJECT_CONTEXT_CHANGED",
                    "The project or section changed after the uniquely bound CA certificate logged in.");
        }

        /// <summary>
        /// Enumerates again through Inventory and requires exactly one container with the same
        /// OptionId under ordinal comparison.
        /// </summary>
        public void RevalidateSelected(NorravikCaCertificate selected)
        {
            if (selected == null || string.IsNullOrWhiteSpace(selected.OptionId))
                throw new NorravikBidException("ca", "YH_CA_NOT_SELECTED", "没有可复核的余杭CA容器。");
            var matched = Inventory().Where(item => string.Equals(item.OptionId, selected.OptionId, StringComparison.Ordinal)).ToList();
            if (matched.Count != 1) throw new NorravikBidException("ca", "YH_CA_SELECTED_CONTAINER_MISSING", "项目绑定CA容器已拔出或枚举结果不唯一。");
            var current = matched[0];
            // The serial must be present on both sides and equal, company and org code must still
            // match, and the sign certificate must still be present; any difference throws
            // YH_CA_SELECTED_CONTAINER_CHANGED.
            if (string.IsNullOrWhiteSpace(selected.Serial) || string.IsNullOrWhiteSpace(current.Serial)
                || !string.Equals(current.Serial, selected.Serial, StringComparison.Ordinal)
                || !string.Equals(current.Company, selected.Company, StringComparison.Ordinal)
                || !string.Equals(current.OrgCode, selected.OrgCode, StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrWhiteSpace(current.SignCertificate))
                throw new NorravikBidException("ca", "YH_CA_SELECTED_CONTAINER_CHANGED", "项目绑定CA的证书、企业或统一信用代码已变化。");
            NorravikLogger.Info("Selected CA revalidated. option=" + NorravikLogger.MaskIdentifier(selected.OptionId) + ", serial=" + NorravikLogger.MaskIdentifier(selected.Serial));
        }

        /// <summary>
        /// Asks the signature endpoint whether this container may sign for blockId; anything other
        /// than code 200 throws, with the platform's message or msg appended.
        /// </summary>
        public void VerifySignatureEligibility(string blockId, NorravikCaCertificate certificate)
        {
            if (string.IsNullOrWhiteSpace(blockId)) throw new NorravikBidException("ca", "YH_CA_BLOCK_ID_MISSING", "缺少标段ID，不能执行正式签章资格复核。");
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.OptionId))
                throw new NorravikBidException("ca", "YH_CA_NOT_SELECTED", "缺少已通过项目绑定的CA容器。");
            var response = _postJson(SignatureUrl, new Dictionary<string, object> { {"blockId", blockId}, {"caNo", certificate == null ? "" : certificate.OptionId} });
            if (RequireBusinessCode(response) != "200")
                throw new NorravikBidException("ca", "YH_CA_SIGNATURE_REJECTED", "当前CA未通过正式签章资格复核：" + NorravikValues.First(NorravikValues.String(response, "message"), NorravikValues.String(response, "msg")));
            NorravikLogger.Info("CA signature eligibility verified. block_id=" + blockId + ", option=" + NorravikLogger.MaskIdentifier(certificate.OptionId));
        }

        /// <summary>
        /// Trims the code, so " 200 " is returned as "200"; a response without a non-blank code
        /// throws YH_CA_API_PROTOCOL_INVALID.
        /// </summary>
        private static string RequireBusinessCode(IDictionary<string, object> response)
        {
            var code = NorravikValues.String(response, "code").Trim();
            if (response == null || code.Length == 0)
                throw new NorravikBidException("ca", "YH_CA_API_PROTOCOL_INVALID",
                    "CA applicability endpoint did not return a JSON object with code.");
            return code;
        }

        /// <summary>
        /// Logs only the endpoint and the sorted payload key names, never the values, then POSTs
        /// UTF-8 JSON and returns the parsed object.
        /// </summary>
        private static IDictionary<string, object> PostJson(string url, IDictionary<string, object> payload)
        {
            // Values are intentionally omitted. A container serial or
            // project certificate number alone can identify a member firm.
            var stopwatch = Stopwatch.StartNew();
            var endpoint = new Uri(url);
            NorravikLogger.Info("CA HTTPS request started. endpoint=" + NorravikLogger.SafeEndpoint(endpoint)
                + ", payload_keys=" + (payload == null ? "-" : string.Join(",",
                    payload.Keys.OrderBy(key => key, StringComparer.OrdinalIgnoreCase))));
            try
            {
                // The OR adds TLS 1.2 to whatever protocols are already enabled without removing
                // any of them, and the change applies process-wide.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                // Response parsing allows at most 1024 * 1024 characters of JSON.
                var json = new JavaScriptSerializer { MaxJsonLength = 1024 * 1024 };
                var body = Encoding.UTF8.GetBytes(NorravikValues.Json(payload));
                var request = (HttpWebRequest)WebRequest.Create(NorravikEndpoints.Resolve(url));
                request.Method = "POST";
                AutoBidShared.Net.ChromeHttpProfile.Apply(request);
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json";
                // Both the connect and read/write timeouts are 20000 ms.
                request.Timeout = 20000; request.ReadWriteTimeout = 20000;
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                string text;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream ?? Stream.Null, Encoding.UTF8))
                    text = reader.ReadToEnd();
                // A body that parses to something other than an object becomes null here, so
                // RequireBusinessCode throws a NorravikBidException that the first catch passes
                // through unchanged.
                var parsed = json.DeserializeObject(text) as IDictionary<string, object>;
                var code = RequireBusinessCode(parsed);
                NorravikLogger.Info("CA HTTPS response received. endpoint=" + NorravikLogger.SafeEndpoint(endpoint)
                    + ", business_code=" + code + ", elapsed_ms=" + stopwatch.ElapsedMilliseconds);
                return parsed;
            }
            catch (NorravikBidException) { throw; }
            catch (WebException httpEx)
            {
                // A WebException carrying a response is reported with its HTTP status as
                // YH_CA_API_HTTP_FAILED; one without a response, such as a DNS or connection
                // failure, becomes YH_CA_API_TRANSPORT_FAILED.
                var errorResponse = httpEx.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    int status = (int)errorResponse.StatusCode;
                    errorResponse.Dispose();
                    NorravikLogger.Error("CA HTTPS request failed. endpoint=" + NorravikLogger.SafeEndpoint(endpoint)
                        + ", http_status=" + status + ", elapsed_ms=" + stopwatch.ElapsedMilliseconds, httpEx);
                    throw new NorravikBidException("ca", "YH_CA_API_HTTP_FAILED",
                        "CA applicability endpoint returned HTTP " + status + ".", httpEx);
                }
                NorravikLogger.Error("CA HTTPS transport failed. endpoint=" + NorravikLogger.SafeEndpoint(endpoint)
                    + ", elapsed_ms=" + stopwatch.ElapsedMilliseconds, httpEx);
                throw new NorravikBidException("ca", "YH_CA_API_TRANSPORT_FAILED",
                    "CA applicability endpoint connection failed.", httpEx);
            }
            catch (Exception ex)
            {
                // Remaining errors, such as malformed JSON, are reported as a protocol error.
                throw new NorravikBidException("ca", "YH_CA_API_PROTOCOL_INVALID", "CA适用性接口响应无法解析。", ex);
            }
        }

        /// <summary>
        /// Asks the CA center, in a single JSONP GET, which of the candidate OptionIds may log in,
        /// and returns the accepted IDs from its data array.
        /// </summary>
        private static IList<string> FilterPlatformLogin(IList<NorravikCaCertificate> candidates)
        {
            var callback = "autobid_yh_" + Guid.NewGuid().ToString("N");
            // IDs are de-duplicated ignoring case and joined with commas, so "A1", "a1" and "B2"
            // become "A1,B2" before escaping.
            var ids = string.Join(",", (candidates ?? new NorravikCaCertificate[0])
                .Where(item => item != null && !string.IsNullOrWhiteSpace(item.OptionId))
                .Select(item => item.OptionId)
                .Distinct(StringComparer.OrdinalIgnoreCase));
            // With no usable IDs nothing is requested; the empty result then makes SelectForLogin
            // throw YH_CA_LOGIN_BINDING_NONE.
            if (ids.Length == 0) return new string[0];
            var url = LoginFilterUrl + "?caNo=" + Uri.EscapeDataString(ids)
                      + "&systemCode=yh&callback=" + Uri.EscapeDataString(callback);
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var request = (HttpWebRequest)WebRequest.Create(NorravikEndpoints.Resolve(url));
                request.Method = "GET";
                AutoBidShared.Net.ChromeHttpProfile.Apply(request);
                request.Accept = "*/*";
                request.Referer = "https://xejy.norravik.gov.cn:18088/toplogin";
                request.Timeout = 20000; request.ReadWriteTimeout = 20000;
                string body;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream ?? Stream.Null, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // The whole body must be name({...}) with an optional trailing semicolon. For
                // example, autobid_yh_<guid>({"code":"200","data":["A1"]}); yields the callback
                // name in group 1 and the object in group 2.
                var match = Regex.Match(body ?? "", @"^\s*([A-Za-z_$][\w$]*)\s*\(\s*(\{[\s\S]*\})\s*\)\s*;?\s*$");
                // Either the random callback name that was sent or the literal "callback" is
                // accepted as the wrapper name.
                if (!match.Success || (!string.Equals(match.Groups[1].Value, callback, StringComparison.Ordinal)
                    && !string.Equals(match.Groups[1].Value, "callback", StringComparison.Ordinal)))
                    throw new InvalidDataException("余杭 CA 中心返回了无效 JSONP。");
                var parsed = new JavaScriptSerializer { MaxJsonLength = 1024 * 1024 }
                    .DeserializeObject(match.Groups[2].Value) as IDictionary<string, object>;
                // Unlike RequireBusinessCode, the code is not trimmed here, so only an exact "200"
                // passes.
                if (NorravikValues.String(parsed, "code") != "200")
                    throw new InvalidDataException("余杭 CA 中心拒绝登录证书筛选："
                                                   + NorravikValues.First(NorravikValues.String(parsed, "message"), NorravikValues.String(parsed, "msg")));
                // Data entries are converted to strings and blank entries are dropped.
                return NorravikValues.Array(parsed, "data")
                    .Select(value => Convert.ToString(value))
                    .Where(value => !string.IsNullOrWhiteSpace(value))
                    .ToList();
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex)
            {
                // Any failure, including an invalid JSONP wrapper or a rejection, becomes
                // YH_CA_LOGIN_FILTER_FAILED.
                throw new NorravikBidException("ca", "YH_CA_LOGIN_FILTER_FAILED", "余杭平台登录证书筛选失败。", ex);
            }
        }

    }

    /// <summary>
    /// Reads the stored PIN under CredentialName from the runtime data directory derived from
    /// baseDir.
    /// </summary>
    internal static class NorravikCaOptions
    {
        public const string CredentialName = "norravik_ca";

        /// <summary>
        /// Any failure in resolving the directory or loading the PIN is rethrown as
        /// YH_CA_PIN_LOAD_FAILED with the original message appended.
        /// </summary>
        public static string GetPin(string baseDir)
        {
            try { return new AutoBidShared.RegionalCaCredentialStore(AutoBidShared.RuntimePaths.GetDataDirectory(baseDir)).LoadPin(CredentialName); }
            catch (Exception ex)
            {
                throw new NorravikBidException("ca", "YH_CA_PIN_LOAD_FAILED", "读取yuhang_ca PIN失败：" + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Carries the stage and error code that identify which step failed; every failure in this file
    /// is raised with stage "ca".
    /// </summary>
    internal sealed class NorravikBidException : Exception
    {
        /// <summary>
        /// Blank arguments fall back to defaults, so a null stage becomes "norravik" and an empty
        /// code becomes "YH_UNKNOWN".
        /// </summary>
        public NorravikBidException(string stage, string code, string message) : base(message)
        {
            Stage = string.IsNullOrWhiteSpace(stage) ? "norravik" : stage;
            Code = string.IsNullOrWhiteSpace(code) ? "YH_UNKNOWN" : code;
        }

        public NorravikBidException(string stage, string code, string message, Exception inner) : base(message, inner)
        {
            Stage = string.IsNullOrWhiteSpace(stage) ? "norravik" : stage;
            Code = string.IsNullOrWhiteSpace(code) ? "YH_UNKNOWN" : code;
        }

        public string Stage { get; private set; }
        public string Code { get; private set; }
    }
}
