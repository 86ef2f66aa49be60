/*
 * Finds CA certificates and checks their PIN and their eligibility for a project.
 * SelsarixTgCtrlCaBridge sends JSON commands to a local HTTPS service and maps its certificate
 * list into records tagged "B1". SelsarixCaClient tries that bridge first and falls back to a
 * helper process that reports certificates tagged "B". It then narrows the certificates by company
 * and org code and asks a remote API, one candidate at a time, whether each is bound to a given
 * block. Revalidate and VerifySignatureEligibility query afresh on every call rather than caching.
 * Failures are raised as SelsarixException with "LP_" codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace AutoBidTool.Selsarix
{
    internal sealed class SelsarixTgCtrlCaBridge
    {
        internal const string Url = "https://127.0.0.1:7688/TGCtrlApi";
        internal const string Server = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";
        private readonly Func<string, IDictionary<string, object>, object> _call;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        internal SelsarixTgCtrlCaBridge() : this(null) { }

        /// <summary>
        /// A supplied delegate replaces the HTTP round trip; with null, the instance's own Call
        /// method is used.
        /// </summary>
        internal SelsarixTgCtrlCaBridge(Func<string, IDictionary<string, object>, object> call)
        {
            _call = call ?? Call;
        }

        /// <summary>
        /// A root that is not an object throws LP_CA_B1_PROTOCOL_INVALID. Rows in "certData" that
        /// are not objects are dropped. The serial serves as both OptionId and Serial, so rows with
        /// an empty serial are dropped too. Company prefers the subject CN over O, and OrgCode
        /// prefers the SC code over the ID number.
        /// </summary>
        internal IList<SelsarixCaCertificate> Inventory()
        {
            var root = _call("getCertList", CertificateListParameters()) as IDictionary<string, object>;
            if (root == null) throw new SelsarixException("ca", "LP_CA_B1_PROTOCOL_INVALID", "临平 B1 CA 枚举结果不是有效对象。");
            return SelsarixValues.Array(root, "certData")
                .Select(SelsarixValues.AsDictionary)
                .Where(row => row != null)
                .Select(row =>
                {
                    string serial = CleanText(SelsarixValues.String(row, "certSerial"));
                    return new SelsarixCaCertificate
                    {
                        OptionId = serial,
                        Serial = serial,
                        Company = CleanText(SelsarixValues.First(SelsarixValues.String(row, "certSubjectCn"), SelsarixValues.String(row, "certSubjectO"))),
                        OrgCode = CleanOrgCode(SelsarixValues.First(SelsarixValues.String(row, "certSCCode"), SelsarixValues.String(row, "certIDNum"))),
                        ValidTo = CleanText(SelsarixValues.String(row, "certAfter")),
                        SignCertificate = CleanText(SelsarixValues.String(row, "certBase64")),
                        ExchangeCertificate = CleanText(SelsarixValues.String(row, "encryptCertBase64")),
                        ExchangeSerial = CleanText(SelsarixValues.String(row, "encCertConName")),
                        CaType = "B1"
                    };
                })
                .Where(item => item.OptionId.Length > 0)
                .ToList();
        }

        /// <summary>
        /// The call's result is ignored. A wrong PIN surfaces only through Call's errorCode check,
        /// which throws LP_CA_B1_CALL_REJECTED.
        /// </summary>
        internal void VerifyPin(SelsarixCaCertificate certificate, string pin)
        {
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.Serial)) throw new SelsarixException("ca", "LP_CA_NOT_SELECTED", "尚未选择临平 B1 CA 证书。");
            if (string.IsNullOrWhiteSpace(pin)) throw new SelsarixException("ca", "LP_CA_PIN_MISSING", "尚未配置临平 CA 锁 PIN。");
            _call("VerifyPin", new Dictionary<string, object> { { "certSN", certificate.Serial }, { "pin", pin } });
        }

        /// <summary>
        /// The parameters are serialized into a JSON string that is nested inside the outer object,
        /// so the request body is JSON-encoded twice. Null parameters are sent as "{}".
        /// </summary>
        internal static IDictionary<string, object> RequestPayload(string function, IDictionary<string, object> parameters)
        {
            return new Dictionary<string, object>
            {
                { "serverName", Server },
                { "funcName", function },
                { "param", new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(parameters ?? new Dictionary<string, object>()) }
            };
        }

        internal static IDictionary<string, object> CertificateListParameters()
        {
            return new Dictionary<string, object>
            {
                { "algorithmType", 2 },
                { "isCheckValid", 1 }
            };
        }

        private object Call(string function, IDictionary<string, object> parameters)
        {
            var payload = RequestPayload(function, parameters);
            byte[] requestBody = new UTF8Encoding(false).GetBytes(_serializer.Serialize(payload));
            // Codes thrown inside this block pass through unchanged. Any other failure, such as a
            // connection error, a timeout or unparsable text, becomes LP_CA_B1_CALL_FAILED and
            // keeps the original exception as its inner exception.
            try
            {
                string responseText = SelsarixLocalTlsHttp.PostJson(Url, Encoding.UTF8.GetString(requestBody), 15000);
                var root = _serializer.DeserializeObject(responseText) as IDictionary<string, object>;
                if (root == null) throw new SelsarixException("ca", "LP_CA_B1_PROTOCOL_INVALID", "临平 B1 CA 服务响应无法解析。");
                // Both "0" and "0.0" count as success; a missing errorCode reads as "" and is
                // treated as a rejection.
                string errorCode = SelsarixValues.String(root, "errorCode");
                if (errorCode != "0" && errorCode != "0.0") throw new SelsarixException("ca", "LP_CA_B1_CALL_REJECTED", "临平 B1 CA 服务拒绝 " + function + " 调用：" + SelsarixValues.String(root, "errorMsg") + "。");
                object result;
                SelsarixValues.TryGet(root, "result", out result);
                // A string result that starts with '{' or '[' after leading whitespace is parsed
                // again as JSON. Other strings and non-string values are returned as they are. A
                // JSON-looking string that fails to parse throws LP_CA_B1_PROTOCOL_INVALID.
                var text = result as string;
                if (text != null && (text.TrimStart().StartsWith("{") || text.TrimStart().StartsWith("[")))
                {
                    try { return _serializer.DeserializeObject(text); }
                    catch (Exception exception) { throw new SelsarixException("ca", "LP_CA_B1_PROTOCOL_INVALID", "临平 B1 CA 服务 result 无法解析。", exception); }
                }
                return result;
            }
            catch (SelsarixException) { throw; }
            catch (Exception exception) { throw new SelsarixException("ca", "LP_CA_B1_CALL_FAILED", "连接本机临平 B1 CA 服务执行 " + function + " 失败。", exception); }
        }

        /// <summary>
        /// Removes control characters anywhere in the text, not only at the ends, then trims.
        /// </summary>
        private static string CleanText(string value)
        {
            return new string((value ?? "").Where(character => !char.IsControl(character)).ToArray()).Trim();
        }

        /// <summary>
        /// Upper-cases the text and keeps the first run of 18 digits or capitals. For example, "ID:
        /// 91330100abcdefgh12" gives "91330100ABCDEFGH12", because "ID" is too short to match. With
        /// no such run, the whole cleaned upper-case text is kept.
        /// </summary>
        private static string CleanOrgCode(string value)
        {
            string normalized = CleanText(value).ToUpperInvariant();
            Match match = Regex.Match(normalized, "[0-9A-Z]{18}");
            return match.Success ? match.Value : normalized;
        }
    }

    internal sealed class SelsarixCaClient
    {
        internal const string CaFilterUrl = "https://ca.zhaotx.cn/api/v1/ca-center/verify/ca";
        internal const string BindingUrl = "https://ca.zhaotx.cn/api/v1/ca-center/verify/binding/project";
        internal const string SignatureUrl = "https://ca.zhaotx.cn/api/v1/ca-center/verify/signature";
        private readonly string _baseDir;
        private readonly Func<IList<SelsarixCaCertificate>> _inventory;
        private readonly Func<string, IDictionary<string, object>, IDictionary<string, object>> _postJson;
        private readonly SelsarixTgCtrlCaBridge _b1;

        internal SelsarixCaClient(string baseDir) : this(baseDir, null, null, null) { }
        internal SelsarixCaClient(string baseDir, Func<IList<SelsarixCaCertificate>> inventory, Func<string, IDictionary<string, object>, IDictionary<string, object>> postJson) : this(baseDir, inventory, postJson, null) { }
        /// <summary>
        /// A null inventory delegate makes Inventory use the B1-then-legacy path. A null postJson
        /// uses the private PostJson, and a null bridge is replaced by a default one.
        /// </summary>
        internal SelsarixCaClient(string baseDir, Func<IList<SelsarixCaCertificate>> inventory, Func<string, IDictionary<string, object>, IDictionary<string, object>> postJson, SelsarixTgCtrlCaBridge b1)
        {
            _baseDir = baseDir;
            _inventory = inventory;
            _postJson = postJson ?? PostJson;
            _b1 = b1 ?? new SelsarixTgCtrlCaBridge();
        }

        /// <summary>
        /// Even an injected inventory must be non-empty, or LP_CA_INVENTORY_EMPTY is thrown. A
        /// timeout is logged and mapped to LP_CA_INVENTORY_TIMEOUT, whose message depends on
        /// whether the helper process was terminated. Any other non-Selsarix error becomes
        /// LP_CA_INVENTORY_FAILED.
        /// </summary>
        internal IList<SelsarixCaCertificate> Inventory()
        {
            try
            {
                if (_inventory != null) return RequireInventory(_inventory());
                return ResolveInventory(_b1.Inventory, LegacyInventory);
            }
            catch (SelsarixException) { throw; }
            catch (SelsarixProcessTimeoutException exception)
            {
                SelsarixLogger.Error("临平 CA 枚举超时。", exception);
                string suffix = exception.Terminated ? "已终止卡住的本机 CA 辅助进程。" : "但无法确认本机 CA 辅助进程已经终止。";
                throw new SelsarixException("ca", "LP_CA_INVENTORY_TIMEOUT", "临平 CA 枚举超时，" + suffix, exception);
            }
            catch (Exception exception)
            {
                SelsarixLogger.Error("临平 CA 枚举失败。", exception);
                throw new SelsarixException("ca", "LP_CA_INVENTORY_FAILED", "枚举临平 CA 容器失败。", exception);
            }
        }

        internal void VerifyPin(SelsarixCaCertificate certificate, string pin)
        {
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.OptionId)) throw new SelsarixException("ca", "LP_CA_NOT_SELECTED", "尚未选择临平 CA 容器。");
            if (string.IsNullOrWhiteSpace(pin)) throw new SelsarixException("ca", "LP_CA_PIN_MISSING", "尚未配置临平 CA 锁 PIN。");
            // B1 certificates are checked through the local service. Any SelsarixException from
            // it, whether a rejection or a connection failure, is reported as LP_CA_PIN_INVALID.
            if (string.Equals(certificate.CaType, "B1", StringComparison.OrdinalIgnoreCase))
            {
                try { _b1.VerifyPin(certificate, pin); }
                catch (SelsarixException exception)
                {
                    SelsarixLogger.Error("临平 B1 CA PIN 本机校验失败。", exception);
                    throw new SelsarixException("ca", "LP_CA_PIN_INVALID", "临平 B1 CA PIN 本机校验失败。", exception);
                }
                return;
            }
            string host = Path.Combine(_baseDir, "AutoBidTgComHost.exe");
            string dll = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale", "天印签章PDF版", "TGSOFSignApi.dll");
            // The PIN reaches the helper process through an environment variable with a random
            // name per call, so only that name appears in the argument string.
            string pinName = "AUTOBID_TG_PIN_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            try
            {
                string output = SelsarixProcessRunner.Run(host, "verify-pin --sof-dll " + SelsarixProcessRunner.Quote(dll) + " --account " + SelsarixProcessRunner.Quote(certificate.OptionId) + " --pin-env " + SelsarixProcessRunner.Quote(pinName), _baseDir, 90000, new Dictionary<string, string> { { pinName, pin } }) ?? "";
                // Success requires "CA_PIN_OK" somewhere in the output. Missing output, a missing
                // marker or any process error all become LP_CA_PIN_INVALID.
                if (output.IndexOf("CA_PIN_OK", StringComparison.Ordinal) < 0) throw new InvalidDataException("local CA host did not confirm PIN verification");
            }
            catch (Exception exception)
            {
                SelsarixLogger.Error("临平 CA PIN 本机校验失败。", exception);
                throw new SelsarixException("ca", "LP_CA_PIN_INVALID", "临平 CA PIN 本机校验失败。", exception);
            }
        }

        /// <summary>
        /// A non-empty B1 list wins. If B1 throws a SelsarixException, a warning is logged and the
        /// legacy list is tried. A non-empty legacy list is returned. If legacy is also empty and
        /// B1 had failed, LP_CA_INVENTORY_FAILED is thrown with the B1 error as its inner
        /// exception; otherwise LP_CA_INVENTORY_EMPTY is thrown. For example, B1 returning an empty
        /// list and legacy returning two items yields those two. Exceptions of other types from
        /// either delegate propagate.
        /// </summary>
        internal static IList<SelsarixCaCertificate> ResolveInventory(Func<IList<SelsarixCaCertificate>> b1Inventory, Func<IList<SelsarixCaCertificate>> legacyInventory)
        {
            SelsarixException tgFailure = null;
            IList<SelsarixCaCertificate> b1 = null;
            try { b1 = b1Inventory == null ? null : b1Inventory(); }
            catch (SelsarixException exception) { tgFailure = exception; SelsarixLogger.Warn("临平 B1 CA 枚举失败，尝试旧 B 驱动兼容路径。code=" + exception.Code); }
            if (b1 != null && b1.Count > 0) return b1;
            var legacy = legacyInventory == null ? null : legacyInventory();
            if (legacy != null && legacy.Count > 0) return legacy;
            if (tgFailure != null) throw new SelsarixException("ca", "LP_CA_INVENTORY_FAILED", "临平 B1 CA 枚举失败，旧 B 驱动也未检测到证书。", tgFailure);
            return RequireInventory(legacy);
        }

        private IList<SelsarixCaCertificate> LegacyInventory()
        {
            string host = Path.Combine(_baseDir, "AutoBidTgComHost.exe");
            string dll = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale", "天印签章PDF版", "TGSOFSignApi.dll");
            // The helper's last non-empty output line is read as Base64 of UTF-8 JSON. Splitting
            // on both '\r' and '\n' leaves empty pieces between them, which the length check
            // skips.
            string encoded = SelsarixProcessRunner.Run(host, "inventory --sof-dll " + SelsarixProcessRunner.Quote(dll), _baseDir, 90000, null).Split('\r', '\n').LastOrDefault(line => line.Length > 0);
            object parsed = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(encoded ?? "")));
            object[] rows = parsed as object[];
            // The JSON may be an array or a single object; anything else gives an empty list.
            // Entries are not filtered here, and CompanyCandidates drops incomplete ones later.
            if (rows == null) { var single = parsed as IDictionary<string, object>; rows = single == null ? new object[0] : new object[] { single }; }
            return rows.Select(SelsarixValues.AsDictionary).Where(row => row != null).Select(row => new SelsarixCaCertificate
            {
                OptionId = SelsarixValues.String(row, "option_id"),
                Serial = SelsarixValues.String(row, "serial"),
                ExchangeSerial = SelsarixValues.String(row, "exchange_serial"),
                Company = SelsarixValues.String(row, "company"),
                OrgCode = SelsarixValues.String(row, "org_code"),
                ValidTo = SelsarixValues.String(row, "valid_to"),
                SignCertificate = SelsarixValues.String(row, "sign_cert"),
                ExchangeCertificate = SelsarixValues.String(row, "exchange_cert"),
                CaType = "B"
            }).ToList();
        }

        /// <summary>
        /// Company must match exactly, while org code ignores case. Entries without an OptionId,
        /// Serial or signing certificate are skipped. Sorting by OptionId makes the result
        /// independent of enumeration order.
        /// </summary>
        internal IList<SelsarixCaCertificate> CompanyCandidates(string company, string orgCode)
        {
            return Inventory().Where(item => item != null && item.OptionId.Length > 0 && item.Serial.Length > 0 && item.SignCertificate.Length > 0 && string.Equals(item.Company, company, StringComparison.Ordinal) && string.Equals(item.OrgCode, orgCode, StringComparison.OrdinalIgnoreCase)).OrderBy(item => item.OptionId, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Each candidate is checked separately against the binding API, and only those answering
        /// "200" are accepted. Exactly one must pass; for example, if three candidates are checked
        /// and two pass, LP_CA_PROJECT_BINDING_AMBIGUOUS is thrown. Other codes just exclude the
        /// candidate, but a response without a code throws through BusinessCode.
        /// </summary>
        internal SelsarixCaCertificate SelectForProject(string company, string orgCode, string blockId)
        {
            if (string.IsNullOrWhiteSpace(blockId)) throw new SelsarixException("ca", "LP_CA_BLOCK_ID_MISSING", "缺少临平标段 ID，不能筛选项目绑定 CA。");
            var candidates = CompanyCandidates(company, orgCode);
            if (candidates.Count == 0) throw new SelsarixException("ca", "LP_CA_NOT_FOUND", "未检测到与竞标企业一致的临平 CA 证书。");
            var accepted = new List<SelsarixCaCertificate>();
            foreach (var candidate in candidates)
            {
                if (BusinessCode(_postJson(BindingUrl, new Dictionary<string, object> { { "blockId", blockId }, { "systemCode", "lp" }, { "caNo", candidate.OptionId } })) == "200") accepted.Add(candidate);
            }
            if (accepted.Count == 0) throw new SelsarixException("ca", "LP_CA_PROJECT_BINDING_NONE", "没有临平 CA 通过当前标段绑定校验。");
            if (accepted.Count > 1) throw new SelsarixException("ca", "LP_CA_PROJECT_BINDING_AMBIGUOUS", "当前标段有多个临平 CA 通过绑定校验，禁止按枚举顺序选择。");
            return accepted[0];
        }

        internal void Revalidate(SelsarixCaCertificate selected)
        {
            // Re-enumerates and counts entries matching all four identifying fields. Zero matches
            // means the certificate was removed or changed, and two or more means it is no longer
            // unique; both throw. A null selection is compared against empty strings.
            var current = Inventory().Where(item => item != null && string.Equals(item.OptionId, selected == null ? "" : selected.OptionId, StringComparison.Ordinal) && string.Equals(item.Serial, selected == null ? "" : selected.Serial, StringComparison.Ordinal) && string.Equals(item.Company, selected == null ? "" : selected.Company, StringComparison.Ordinal) && string.Equals(item.OrgCode, selected == null ? "" : selected.OrgCode, StringComparison.OrdinalIgnoreCase)).ToList();
            if (current.Count != 1) throw new SelsarixException("ca", "LP_CA_SELECTED_CONTAINER_CHANGED", "项目绑定的临平 CA 已拔出、变化或不再唯一。");
        }

        internal void VerifySignatureEligibility(string blockId, SelsarixCaCertificate certificate)
        {
            // Any business code other than "200" is a rejection; a null certificate is sent with
            // an empty caNo.
            if (BusinessCode(_postJson(SignatureUrl, new Dictionary<string, object> { { "blockId", blockId }, { "caNo", certificate == null ? "" : certificate.OptionId } })) != "200") throw new SelsarixException("ca", "LP_CA_SIGNATURE_REJECTED", "当前临平 CA 未通过正式签章资格复核。");
        }

        private static IList<SelsarixCaCertificate> RequireInventory(IList<SelsarixCaCertificate> values)
        {
            if (values == null || values.Count == 0) throw new SelsarixException("ca", "LP_CA_INVENTORY_EMPTY", "未检测到临平 CA 容器。");
            return values;
        }

        /// <summary>
        /// Reads "code" as trimmed text, so a numeric 200 also reads "200". A null response, an
        /// absent code or a blank code throws LP_CA_API_PROTOCOL_INVALID.
        /// </summary>
        private static string BusinessCode(IDictionary<string, object> response) { string code = SelsarixValues.String(response, "code"); if (code.Length == 0) throw new SelsarixException("ca", "LP_CA_API_PROTOCOL_INVALID", "临平 CA 接口未返回业务状态码。"); return code; }

        private static IDictionary<string, object> PostJson(string url, IDictionary<string, object> payload)
        {
            byte[] body = new UTF8Encoding(false).GetBytes(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(payload));
            Uri target = new Uri(url);
            using (var browser = new SelsarixBrowserTransport())
            {
                SelsarixRequestSpec request = SelsarixBrowserTransport.Ajax("POST", target, "https://lxyg.lpqfpt.cn", "https://lxyg.lpqfpt.cn/toplogin", body, "application/json; charset=UTF-8");
                request.Headers["Accept"] = "application/json, text/plain, */*";
                SelsarixHttpResponse response = browser.Send(request);
                // Only 2xx statuses go on to parsing; any other status throws
                // LP_CA_API_HTTP_FAILED with the status number in the message.
                if (response.StatusCode < 200 || response.StatusCode >= 300) throw new SelsarixException("ca", "LP_CA_API_HTTP_FAILED", "临平 CA 接口返回 HTTP " + response.StatusCode.ToString() + "。");
                // Responses longer than 1048576 characters, or ones that are not a JSON object,
                // fail here and become LP_CA_API_PROTOCOL_INVALID. BusinessCode runs before
                // returning, so callers always receive a response that has a code.
                try { var result = new JavaScriptSerializer { MaxJsonLength = 1048576 }.DeserializeObject(response.Text) as IDictionary<string, object>; BusinessCode(result); return result; }
                catch (SelsarixException) { throw; }
                catch (Exception exception) { throw new SelsarixException("ca", "LP_CA_API_PROTOCOL_INVALID", "临平 CA 接口响应无法解析。", exception); }
            }
        }
    }
}
