/*
 * Drives a certificate device service on the local machine through one HTTPS endpoint. Each
 * operation is a POST carrying a server identifier, a function name and the parameters as a JSON
 * string. Select fetches the certificate list and requires exactly one entry to match the company,
 * the credit code and an allowed public-key fingerprint. Decrypt verifies the PIN on that
 * certificate, has the device decrypt a Base64 key and returns the result as UTF-8 text. Failures
 * are raised as ValtatoException with the "opening" stage and one shared code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AutoBidShared;

namespace AutoBidTool.Valtato
{
    internal sealed class ValtatoOpeningStatus
    {
        internal string SectionId;
        internal string SectionCategory;
        internal string ResponseFileId;
        internal int SignMark;
        internal int DecryptState;
    }

    /// <summary>Local HTTPS bridge to the opening certificate device.</summary>
    internal sealed class ValtatoOpeningCertificateBridge
    {
        private const string Url = "https://localhost:7688/TGCtrlApi";
        private const string Server = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";
        private readonly ValtatoHttpSession _http;

        internal ValtatoOpeningCertificateBridge(ValtatoHttpSession http)
        {
            _http = http;
        }

        internal IDictionary<string, object> Select(string companyName, string creditCode, string expectedSerial, string expectedPublicKeySha256, string expectedInventoryPublicKeySha256s)
        {
            // The fingerprints arrive as one comma-separated string; each piece is normalized and
            // empty results are dropped, so "a,,b" yields at most two entries.
            var expectedInventoryKeys = new HashSet<string>((expectedInventoryPublicKeySha256s ?? string.Empty).Split(',').Select(CertificateSerialIdentity.NormalizeFingerprint).Where(value => value.Length > 0), StringComparer.Ordinal);
            if (expectedInventoryKeys.Count == 0) throw Error("滨江 OAuth 证书清单公钥指纹为空，无法绑定签章实体锁。");
            IDictionary<string, object> owner = new Dictionary<string, object> { { "serverType", "Agent" }, { "ip", "tsign.tseal.cn" }, { "port", 9999 } };
            // The owner filter is serialized into filterCondition here, and then the whole
            // parameter set is serialized again in Call.
            object response = Call("getCertList", new Dictionary<string, object> { { "filterCondition", ValtatoJson.Serialize(new Dictionary<string, object> { { "checkOwner", owner } }) } });
            var result = ValtatoJson.Dictionary(response);
            // The list may arrive bare or inside certData, and certData may itself be a JSON array
            // string that must be parsed before rows can be read.
            object certificates = result == null ? response : ValtatoJson.Value(result, "certData");
            if (certificates is string && ((string)certificates).TrimStart().StartsWith("[")) certificates = ValtatoJson.Parse((string)certificates);
            // An entry matches only if all four hold. Its organisation, or else its common name,
            // must equal the trimmed company name exactly. Its credit code, read from the first of
            // several field names that has a value, must match case-insensitively. The SHA-256 of
            // its public key must be in the expected set. Its serial must be non-empty.
            var matches = ValtatoJson.Rows(certificates).Where(item => string.Equals(ValtatoValues.First(ValtatoJson.String(item, "certSubjectO"), ValtatoJson.String(item, "certSubjectCn")), companyName.Trim(), StringComparison.Ordinal) && string.Equals(ValtatoValues.First(ValtatoJson.String(item, "creditCode"), ValtatoJson.String(item, "certCreditCode"), ValtatoJson.String(item, "socialCreditCode"), ValtatoJson.String(item, "orgCode"), ValtatoJson.String(item, "certSCCode")), creditCode.Trim(), StringComparison.OrdinalIgnoreCase) && expectedInventoryKeys.Contains(CertificateSerialIdentity.NormalizeFingerprint(CertificateSerialIdentity.PublicKeySha256(ValtatoJson.String(item, "certBase64")))) && ValtatoJson.String(item, "certSerial").Length > 0).ToList();
            // Zero matches and several matches both fail, so no other certificate is ever picked
            // in their place.
            if (matches.Count != 1) throw Error("滨江开标证书与 Web 登录证书、单位、社会信用代码或原客户端 checkOwner 结果不一致；禁止回退选择其他证书。");
            return matches[0];
        }

        internal void VerifyPin(IDictionary<string, object> certificate, string pin)
        {
            // The device identifies the certificate only by its serial.
            object result = Call("VerifyPin", new Dictionary<string, object> { { "certSN", ValtatoJson.String(certificate, "certSerial") }, { "pin", pin } });
            var values = ValtatoJson.Dictionary(result);
            // A dictionary reply passes when its code is missing, "0" or "None". For a
            // non-dictionary reply, only a bare false fails.
            if (values != null)
            {
                string code = ValtatoValues.First(ValtatoJson.String(values, "errorCode"), ValtatoJson.String(values, "code"), "0");
                if (code != "0" && code.Length > 0 && code != "None") throw Error("Opening certificate PIN verification failed.");
            }
            else if (result is bool && !(bool)result)
            {
                throw Error("Opening certificate PIN verification failed.");
            }
        }

        internal string Decrypt(IDictionary<string, object> certificate, string encryptedKey, string pin)
        {
            if (string.IsNullOrWhiteSpace(encryptedKey)) throw Error("Opening hall returned an empty encrypted key.");
            // The PIN is checked on every call, so a wrong PIN stops the process before any
            // decryption request is sent.
            VerifyPin(certificate, pin);
            object response = Call("PriKeyDecrypt", new Dictionary<string, object> { { "cipherTextB64", encryptedKey } });
            var values = ValtatoJson.Dictionary(response);
            // A dictionary reply gives the first of data, plainTextB64 and result; any other reply
            // is converted to text as a whole.
            string plain = values == null ? Convert.ToString(response, CultureInfo.InvariantCulture) : ValtatoValues.First(ValtatoJson.String(values, "data"), ValtatoJson.String(values, "plainTextB64"), ValtatoJson.String(values, "result"));
            if (string.IsNullOrWhiteSpace(plain)) throw Error("Opening private-key decryption returned no data.");
            try
            {
                plain = plain.Trim();
                // Restores missing Base64 padding: length 10 gets (4 - 10 % 4) % 4 = 2 '='
                // characters, and length 12 gets none.
                plain = plain.PadRight(plain.Length + (4 - plain.Length % 4) % 4, '=');
                // Bad Base64 becomes a ValtatoException that keeps the original error as its inner
                // exception.
                return Encoding.UTF8.GetString(Convert.FromBase64String(plain));
            }
            catch (Exception exception) { throw new ValtatoException("opening", "BJ_SIGN_IN_FAILED", "Opening certificate returned invalid Base64 plaintext.", exception); }
        }

        private object Call(string function, IDictionary<string, object> parameters)
        {
            var body = new Dictionary<string, object> { { "serverName", Server }, { "funcName", function }, { "param", ValtatoJson.Serialize(parameters) } };
            var response = _http.PostJson(Url, body, ValtatoPlatformSession.Headers("Accept", "application/json, text/javascript, */*; q=0.01", "Origin", "https://bhb.hhtz.gov.cn", "Referer", "https://bhb.hhtz.gov.cn/bj-tradding/bidweb/"), 60000);
            var values = ValtatoJson.Object(response.Text, "Opening certificate service");
            // Any envelope errorCode other than the string "0" raises an error that carries the
            // service's errorMsg.
            if (ValtatoJson.String(values, "errorCode") != "0") throw Error("Opening certificate service failed: " + ValtatoJson.String(values, "errorMsg"));
            object result = ValtatoJson.Value(values, "result");
            var text = result as string;
            // A result string that looks like a JSON object or array is parsed, so callers get
            // structured data in either case.
            if (text != null && (text.TrimStart().StartsWith("{") || text.TrimStart().StartsWith("["))) return ValtatoJson.Parse(text);
            return result;
        }

        private static ValtatoException Error(string message)
        {
            return new ValtatoException("opening", "BJ_SIGN_IN_FAILED", message);
        }
    }
}
