/*
 * Packages a bid response into a signed, encrypted container through a local CA signing service,
 * and gives access to project summary fields and framework services. FormalPackager.Release saves
 * the project, compresses its build directory with 7z and makes a session key from a GUID. It
 * encrypts that key with the chosen certificate through ESignBridge, AES-encrypts the archive with
 * it, writes an unsigned container, signs the container's MD5, writes the final file and reloads
 * it to verify the signature. Every ESignBridge action lists the certificates again and needs
 * exactly one match. After each CA step, Release checks that the subject still equals the bidder
 * and that the serial, UKey and credit code are unchanged. FrameworkBootstrap starts the PMS
 * bundles once and caches the context that FrameworkBootstrap.Get reads services from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using AutoBidShared;
using ServiceContract.drarolia;
using Public = ServiceContract.drarolia.Public;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// Every public action goes through Operate, which lists the certificate inventory again and
    /// filters it on each call, so no certificate handle is held between calls.
    /// </summary>
    internal static class ESignBridge
    {
        /// <summary>
        /// Local loopback endpoint; RequestJson's certificate callback relaxes validation only for
        /// loopback URIs such as this one.
        /// </summary>
        private const string LocalUrl = "https://localhost:7688/TGCtrlApi";
        /// <summary>
        /// Sent unchanged as serverName in every Call envelope.
        /// </summary>
        private const string Server = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";
        /// <summary>
        /// MaxJsonLength is raised to int.MaxValue so large certificate lists and base64 payloads
        /// deserialize without hitting the serializer's default length limit.
        /// </summary>
        private static readonly System.Web.Script.Serialization.JavaScriptSerializer Json = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        /// <summary>
        /// Filters on credit code, subject, and either the OAuth public-key set or the preferred
        /// serial; the result holds certificate metadata only, with Value left unset.
        /// </summary>
        public static ESignResult Select(string creditCode, string expectedSubject, string preferredSerial, string preferredPublicKeySha256, string oauthInventoryPublicKeySha256s)
        {
            return Operate("select", "", null, creditCode, expectedSubject, preferredSerial, null, null, preferredPublicKeySha256, oauthInventoryPublicKeySha256s);
        }
        /// <summary>
        /// Goes through OperateSelected, so encryption needs the re-listed certificate to match the
        /// selected serial and UKey serial.
        /// </summary>
        public static ESignResult Encrypt(string value, ESignResult selected) { return OperateSelected("encrypt", value, null, selected); }
        /// <summary>
        /// With every filter null, this succeeds only when exactly one certificate in the inventory
        /// has an RSA key and is within its validity period.
        /// </summary>
        public static ESignResult Decrypt(string value) { return Operate("decrypt", value, null, null, null, null, null, null, null, null); }
        public static ESignResult Decrypt(string value, string preferredSerial) { return Operate("decrypt", value, null, null, null, preferredSerial, null, null, null, null); }
        public static ESignResult Decrypt(string value, string preferredSerial, string preferredPublicKeySha256, string oauthInventoryPublicKeySha256s)
        { return Operate("decrypt", value, null, null, null, preferredSerial, null, null, preferredPublicKeySha256, oauthInventoryPublicKeySha256s); }
        /// <summary>
        /// An empty PIN is rejected before any service call is made.
        /// </summary>
        public static ESignResult Sign(string value, ESignResult selected, string pin)
        {
            if (string.IsNullOrEmpty(pin))
            {
                throw new InvalidOperationException("CA PIN 为空。");
            }
            try
            {
                return OperateSelected("sign", value, null, selected, pin);
            }
            finally
            {
                pin = null;
            }
        }
        /// <summary>
        /// Unfiltered verify; as with Decrypt, the inventory must reduce to a single valid RSA
        /// certificate.
        /// </summary>
        public static ESignResult Verify(string value, string signature) { return Operate("verify", value, signature, null, null, null, null, null, null, null); }
        public static ESignResult Verify(string value, string signature, ESignResult selected) { return OperateSelected("verify", value, signature, selected); }
        private static ESignResult OperateSelected(string action, string value, string signature, ESignResult selected)
        {
            return OperateSelected(action, value, signature, selected, null);
        }

        /// <summary>
        /// Passes selected.Serial as both preferred and expected serial plus the UKey serial; with
        /// no OAuth fingerprints the preferred serial check applies, so re-selection must land on
        /// the same certificate.
        /// </summary>
        private static ESignResult OperateSelected(string action, string value, string signature, ESignResult selected, string pin)
        {
            if (selected == null)
            {
                throw new ArgumentNullException(nameof(selected));
            }
            return Operate(action, value, signature, selected.CreditCode, selected.Subject, selected.Serial, selected.Serial, selected.UKeySerial, null, null, pin);
        }

        /// <summary>
        /// Selection always runs first, even for unknown actions; the matched certificate, not the
        /// caller's input, supplies the serial and certificates used by each action.
        /// </summary>
        private static ESignResult Operate(string action, string value, string signature, string creditCode, string expectedSubject, string preferredSerial, string expectedSerial, string expectedUKeySerial, string preferredPublicKeySha256, string oauthInventoryPublicKeySha256s, string pin = null)
        {
            IDictionary<string, object> selected = SelectCertificate(creditCode, expectedSubject, preferredSerial, expectedSerial, expectedUKeySerial, preferredPublicKeySha256, oauthInventoryPublicKeySha256s);
            ESignResult result = PublicResult(selected);
            // This serial comes from the matched inventory row and is sent as certSN for decrypt
            // and sign.
            string serial = Get(selected, "certSerial");
            if (action == "select")
            {
                return result;
            }
            if (action == "encrypt")
            {
                // Encrypts with encryptCertBase64, the encryption certificate, not the signing
                // one; a null value is encrypted as an empty string.
                result.Value = Convert.ToString(Call("PubKeyEncrypt", new Dictionary<string, object> { { "certB64", Get(selected, "encryptCertBase64") }, { "plainTextB64", Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? "")) } }), System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (action == "decrypt")
            {
                // The service returns base64 plaintext, decoded here as UTF-8; a non-base64 result
                // throws FormatException.
                object decrypted = Call("PriKeyDecrypt", new Dictionary<string, object> { { "certSN", serial }, { "cipherTextB64", value ?? "" } });
                result.Value = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(decrypted)));
            }
            else if (action == "sign")
            {
                // signType "65536" and an empty hashOid are also used by the verify branch, so
                // signatures made here are checked with the same parameters.
                IDictionary<string, object> signParameters = new Dictionary<string, object> { { "certSN", serial }, { "originalB64", Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? "")) }, { "signType", "65536" }, { "hashOid", "" } };
                // VerifyThenSign receives Call itself, so PIN verification and signing use the
                // same local service envelope.
                object signedResult = TgCtrlApiSignProtocol.VerifyThenSign(Call, serial, pin, signParameters);
                Logger.Info("CA PIN verified through TGCtrlApi immediately before SignData: cert_suffix=" + Suffix(serial));
                // SignData may return a dictionary or a JSON string; ObjectResult turns either
                // into a dictionary.
                IDictionary<string, object> signed = ObjectResult("SignData", signedResult);
                result.Value = Get(signed, "signValueB64");
            }
            else if (action == "verify")
            {
                // Verification uses certBase64, the signing certificate, matching the certificate
                // SignData used.
                IDictionary<string, object> verified = ObjectResult("VerifyData", Call("VerifyData", new Dictionary<string, object> { { "signCertB64", Get(selected, "certBase64") }, { "signType", "65536" }, { "originalB64", Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? "")) }, { "signValueB64", signature ?? "" }, { "hashOid", "" } }));
                // Call has already thrown on an outer error, so this inner errorCode decides the
                // result: true only for "0".
                result.BooleanValue = Get(verified, "errorCode") == "0";
            }
            else
            {
                throw new InvalidOperationException("Unsupported ESign action: " + action);
            }
            return result;
        }

        /// <summary>
        /// Filters the inventory in steps: credit code, then the OAuth fingerprint set or the
        /// preferred serial, then expected serial, UKey serial, RSA key and validity, then subject.
        /// Example: four rows, one with another credit code and one expired, leave two; if both
        /// share the expected subject the count is 2 and the method throws.
        /// </summary>
        private static IDictionary<string, object> SelectCertificate(string creditCode, string expectedSubject, string preferredSerial, string expectedSerial, string expectedUKeySerial, string preferredPublicKeySha256, string oauthInventoryPublicKeySha256s)
        {
            // The checkOwner object is nested inside filterCondition, which is sent as a JSON
            // string, not an object.
            var checkOwner = new Dictionary<string, object> { { "serverType", "Agent" }, { "ip", "tsign.tseal.cn" }, { "port", 9999 } };
            string filter = Json.Serialize(new Dictionary<string, object> { { "checkOwner", checkOwner } });
            // certData entries that are not JSON objects are dropped by Rows; a missing certData
            // yields an empty list.
            IList<IDictionary<string, object>> certificates = Rows(Value(ObjectResult("getCertList", Call("getCertList", new Dictionary<string, object> { { "filterCondition", filter } })), "certData"));
            int rawCount = certificates.Count;
            string credit = Normalize(creditCode);
            string preferred = CertificateSerialIdentity.Normalize(preferredSerial);
            string preferredPublicKey = CertificateSerialIdentity.NormalizeFingerprint(preferredPublicKeySha256);
            string expected = CertificateSerialIdentity.Normalize(expectedSerial);
            string expectedUkey = Normalize(expectedUKeySerial);
            // Comma-separated fingerprints are normalized and blanks dropped, so "a,,b" gives two
            // entries and null gives an empty set.
            var oauthInventoryPublicKeys = new HashSet<string>((oauthInventoryPublicKeySha256s ?? "").Split(',')
                .Select(CertificateSerialIdentity.NormalizeFingerprint).Where(value => value.Length > 0), StringComparer.Ordinal);
            for (int index = 0; index < certificates.Count; index++)
            {
                IDictionary<string, object> item = certificates[index];
                // Logs each candidate with the same predicates the filter uses, but only suffixes
                // of serials and key fingerprints, never full values.
                Logger.Info("Valtato headless CA candidate audit: index=" + index + ", credit_match=" + (credit.Length == 0 || Normalize(Get(item, "certSCCode")) == credit) + ", subject_match=" + (string.IsNullOrWhiteSpace(expectedSubject) || string.Equals(Get(item, "certSubjectCn").Trim(), expectedSubject.Trim(), StringComparison.Ordinal)) + ", web_serial_match=" + (preferred.Length == 0 || CertificateSerialIdentity.Matches(preferred, Get(item, "certSerial"), Get(item, "certBase64"))) + ", web_public_key_match=" + (preferredPublicKey.Length == 0 || CertificateSerialIdentity.PublicKeyMatches(preferredPublicKey, Get(item, "certBase64"))) + ", oauth_inventory_match=" + (oauthInventoryPublicKeys.Count == 0 || oauthInventoryPublicKeys.Contains(CertificateSerialIdentity.NormalizeFingerprint(CertificateSerialIdentity.PublicKeySha256(Get(item, "certBase64"))))) + ", original_pdf_p7_compatible=" + CertificateSerialIdentity.HasRsaPublicKey(Get(item, "certBase64")) + ", valid=" + CertificateTimeValid(item) + ", cert_suffix=" + Suffix(Get(item, "certSerial")) + ", ukey_suffix=" + Suffix(Get(item, "ukeySN")) + ", sign_pubkey_suffix=" + Suffix8(CertificateSerialIdentity.PublicKeySha256(Get(item, "certBase64"))) + ", encrypt_pubkey_suffix=" + Suffix8(CertificateSerialIdentity.PublicKeySha256(Get(item, "encryptCertBase64"))));
            }
            // A non-empty OAuth fingerprint set replaces the preferred-serial check rather than
            // adding to it; expected serial, UKey serial, RSA key and validity apply in either
            // case.
            certificates = certificates.Where(item => (credit.Length == 0 || Normalize(Get(item, "certSCCode")) == credit) && (oauthInventoryPublicKeys.Count > 0 ? oauthInventoryPublicKeys.Contains(CertificateSerialIdentity.NormalizeFingerprint(CertificateSerialIdentity.PublicKeySha256(Get(item, "certBase64")))) : (preferred.Length == 0 || CertificateSerialIdentity.Matches(preferred, Get(item, "certSerial"), Get(item, "certBase64")))) && (expected.Length == 0 || CertificateSerialIdentity.Matches(expected, Get(item, "certSerial"), Get(item, "certBase64"))) && (expectedUkey.Length == 0 || Normalize(Get(item, "ukeySN")) == expectedUkey) && CertificateSerialIdentity.HasRsaPublicKey(Get(item, "certBase64")) && CertificateTimeValid(item)).ToList();
            // Subject matching is exact and ordinal after trimming both sides, so case differences
            // exclude a certificate.
            if (!string.IsNullOrWhiteSpace(expectedSubject))
            {
                certificates = certificates.Where(item => string.Equals(Get(item, "certSubjectCn").Trim(), expectedSubject.Trim(), StringComparison.Ordinal)).ToList();
            }
            Logger.Info("Valtato original-client checkOwner certificate enumerated without UI: inventory=" + rawCount + ", matched=" + certificates.Count + ", web_serial_suffix=" + Suffix(preferredSerial) + ", web_public_key_suffix=" + Suffix8(preferredPublicKeySha256) + ", signing_serial_suffix=" + (certificates.Count == 1 ? Suffix(Get(certificates[0], "certSerial")) : "<none>"));
            // Zero matches and several matches both throw; no other certificate is tried.
            if (certificates.Count != 1)
            {
                throw new InvalidOperationException("滨江签章证书与 Web 登录证书、单位、社会信用代码或原客户端 checkOwner 结果不一致；禁止回退选择其他证书。");
            }
            return certificates[0];
        }

        public static ESignResult Verify(string value, string signature, string preferredSerial)
        { return Operate("verify", value, signature, null, null, preferredSerial, null, null, null, null); }

        /// <summary>
        /// param is itself a serialized JSON string inside the JSON envelope. Any errorCode other
        /// than "0" throws, 32004 with its own message, and the returned "result" may be an object,
        /// a string or null.
        /// </summary>
        private static object Call(string function, IDictionary<string, object> parameters)
        {
            IDictionary<string, object> response = RequestJson("POST", LocalUrl, Encoding.UTF8.GetBytes(Json.Serialize(new Dictionary<string, object> { { "serverName", Server }, { "funcName", function }, { "param", Json.Serialize(parameters) } })), true);
            if (Get(response, "errorCode") != "0")
            {
                string errorCode = Get(response, "errorCode");
                string errorMessage = Get(response, "errorMsg");
                if (errorCode == "32004")
                {
                    throw new InvalidOperationException("所选 CA 证书未开通或已失去天谷投标服务适用性（32004）：" + errorMessage);
                }
                throw new InvalidOperationException(function + " failed: " + errorCode + " " + errorMessage);
            }
            return Value(response, "result");
        }

        private static IDictionary<string, object> RequestJson(string method, string url, byte[] body, bool allowLocalCertificate)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // The profile is applied before Proxy and timeouts are set, so the lines below
            // override any of those it sets.
            AutoBidShared.Net.ChromeHttpProfile.Apply(request);
            // A null proxy sends the loopback request directly, bypassing any system proxy.
            request.Proxy = null;
            // 120000 ms is two minutes, applied both to getting the response and to stream reads
            // and writes.
            request.Timeout = 120000;
            request.ReadWriteTimeout = 120000;
            if (allowLocalCertificate)
            {
                // Accepts a certificate with no policy errors, or any certificate when the request
                // URI is loopback.
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri.IsLoopback;
            }
            if (body != null)
            {
                request.ContentType = "application/json";
                // ContentLength must be set before GetRequestStream opens the body stream.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream ?? Stream.Null, Encoding.UTF8))
                {
                    // A JSON array or scalar at the top level fails the cast and throws
                    // InvalidDataException.
                    return Json.DeserializeObject(reader.ReadToEnd()) as IDictionary<string, object> ?? throw new InvalidDataException("ESign service returned non-object JSON.");
                }
            }
            catch (WebException error)
            {
                // The error response is disposed and the failure wrapped without retrying, so an
                // encrypt or sign request is never sent twice.
                error.Response?.Dispose();
                throw new InvalidOperationException("ESign service request failed without retrying a write.", error);
            }
        }

        /// <summary>
        /// CAType is read from either key casing; missing or non-numeric values become 0.
        /// PublicKeySha256 is computed from certBase64.
        /// </summary>
        private static ESignResult PublicResult(IDictionary<string, object> certificate)
        {
            int caType;
            if (!int.TryParse(First(Get(certificate, "CAType"), Get(certificate, "caType")), out caType))
            {
                caType = 0;
            }
            return new ESignResult
            {
                Subject = Get(certificate, "certSubjectCn"),
                CreditCode = Get(certificate, "certSCCode"),
                Serial = Get(certificate, "certSerial"),
                UKeySerial = Get(certificate, "ukeySN"),
                ValidTo = Get(certificate, "certAfter"),
                ProviderName = First(Get(certificate, "ProviderName"), Get(certificate, "providerName")),
                PublicKeySha256 = CertificateSerialIdentity.PublicKeySha256(Get(certificate, "certBase64")),
                CAType = caType
            };
        }


        /// <summary>
        /// Accepts a dictionary as is, otherwise parses its string form; blank text and JSON that
        /// is not an object throw, each naming the function.
        /// </summary>
        private static IDictionary<string, object> ObjectResult(string function, object value)
        {
            var result = value as IDictionary<string, object>;
            if (result != null)
            {
                return result;
            }
            string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new InvalidDataException(function + " returned an empty result.");
            }
            result = Json.DeserializeObject(text) as IDictionary<string, object>;
            if (result == null)
            {
                throw new InvalidDataException(function + " returned invalid JSON.");
            }
            return result;
        }

        /// <summary>
        /// Strings are IEnumerable of characters, so they are excluded explicitly and return an
        /// empty list.
        /// </summary>
        private static IList<IDictionary<string, object>> Rows(object value)
        {
            var output = new List<IDictionary<string, object>>();
            var rows = value as IEnumerable;
            if (rows == null || value is string)
            {
                return output;
            }
            foreach (object row in rows)
            {
                var item = row as IDictionary<string, object>;
                if (item != null)
                {
                    output.Add(item);
                }
            }
            return output;
        }

        private static object Value(IDictionary<string, object> values, string key)
        {
            object output;
            return values != null && values.TryGetValue(key, out output) ? output : null;
        }

        /// <summary>
        /// A missing key or null value gives "", so callers compare strings without null checks.
        /// </summary>
        private static string Get(IDictionary<string, object> values, string key)
        {
            object value = Value(values, key);
            return value == null ? "" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool Bool(IDictionary<string, object> values, string key)
        {
            object value = Value(values, key);
            return value is bool ? (bool)value : string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string value) { return (value ?? "").Trim().ToUpperInvariant(); }

        /// <summary>
        /// Compares NotBefore and NotAfter with local DateTime.Now; a missing, non-base64 or
        /// unparseable certificate counts as invalid.
        /// </summary>
        private static bool CertificateTimeValid(IDictionary<string, object> certificate)
        {
            string encoded = Get(certificate, "certBase64");
            if (encoded.Length == 0)
            {
                return false;
            }
            try
            {
                using (var parsed = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(encoded)))
                {
                    return parsed.NotBefore <= DateTime.Now && parsed.NotAfter >= DateTime.Now;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Keeps the last six characters after trim and upper-casing: "ab12cd34ef" gives "CD34EF";
        /// shorter values are returned whole.
        /// </summary>
        private static string Suffix(string value)
        {
            value = Normalize(value);
            return value.Length > 6 ? value.Substring(value.Length - 6) : value;
        }

        /// <summary>
        /// Same as Suffix with eight characters, used for public-key fingerprints in logs.
        /// </summary>
        private static string Suffix8(string value)
        {
            value = Normalize(value);
            return value.Length > 8 ? value.Substring(value.Length - 8) : value;
        }
        /// <summary>
        /// Falls back to second only when first is null, empty or whitespace.
        /// </summary>
        private static string First(string first, string second) { return string.IsNullOrWhiteSpace(first) ? second : first; }
    }

    internal static class FieldWriter
    {
        /// <summary>
        /// Returns the first item whose token matches case-insensitively, scanning titles then
        /// groups in order; null when nothing matches or Summarys is null.
        /// </summary>
        public static string Get(Configuration config, string token)
        {
            if (config == null || config.Summarys == null)
            {
                return null;
            }
            foreach (SummaryTitle title in config.Summarys.SummaryTitleList)
            {
                foreach (SummaryItems items in title.SummaryItemList)
                {
                    SummaryItem item = items.SummaryItemList.FirstOrDefault(x => string.Equals(x.Token, token, StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike Get, updates every matching item in every group; returns true if at least one was
        /// changed.
        /// </summary>
        public static bool Set(Configuration config, string token, string value)
        {
            if (config == null)
            {
                return false;
            }
            bool changed = false;
            if (config.Summarys != null)
            {
                foreach (SummaryTitle title in config.Summarys.SummaryTitleList)
                {
                    foreach (SummaryItems items in title.SummaryItemList)
                    {
                        foreach (SummaryItem item in items.SummaryItemList.Where(x => string.Equals(x.Token, token, StringComparison.OrdinalIgnoreCase)))
                        {
                            item.Value = value;
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }
    }

    internal static class FormalPackager
    {
        /// <summary>
        /// Steps must run in this order: owner check, hash update and save, archive, PIN check, key
        /// encryption, container write, signing, final write, reload and verification. Returns
        /// false when the final file fails to reload or has a bad status, and throws on other
        /// failures.
        /// </summary>
        public static bool Release(ServiceContract.drarolia.tb.ITbDataContext context, string output, string expectedBidder, ESignResult selectedCertificate)
        {
            if (selectedCertificate == null) throw new ArgumentNullException(nameof(selectedCertificate));
            EnsureOwner(selectedCertificate.Subject, expectedBidder);
            // Hashes are refreshed and the context saved before CreateBuildArchive reads
            // context.BuildPath.
            ProjectPackager.UpdateAttachmentHashes(context);
            context.Save();
            string parent = Path.GetDirectoryName(Path.GetFullPath(output));
            if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
            // Each run uses its own GUID-named temp directory, deleted in the finally block
            // whether the run succeeds or fails.
            string temp = Path.Combine(DataRoot.Get(), "formal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            string archive = Path.Combine(temp, "build.7z");
            string encrypted = Path.Combine(temp, "encrypted.bin");
            string unsigned = Path.Combine(temp, "unsigned.response");
            try
            {
                CreateBuildArchive(context.BuildPath, archive);
                // The "B" format is a braced, hyphenated GUID; removing braces and hyphens leaves
                // 32 hex characters as the session key, while the braced form goes into token_v1.
                string guid = Guid.NewGuid().ToString("B");
                string rawKey = guid.Replace("{", "").Replace("}", "").Replace("-", "");
                // The PIN is checked before encryption, although Encrypt takes no PIN, so a bad
                // PIN stops the run before any CA output is used.
                VerifyPinWithoutWindow(selectedCertificate);
                ESignResult encryptedKey = ESignBridge.Encrypt(rawKey, selectedCertificate);
                EnsureOwner(encryptedKey.Subject, expectedBidder);
                EnsureSameCertificate(selectedCertificate, encryptedKey, "会话密钥加密");
                // Serial and validity go into a shared static dictionary, replacing values from an
                // earlier run.
                SetValidation(ServiceContract.drarolia.Consts.PmsConsts.CaSnToken, encryptedKey.Serial);
                SetValidation(ServiceContract.drarolia.Consts.PmsConsts.CaValidToken, encryptedKey.ValidTo);
                // FileStatus_v1 starts at 2 for the unsigned container and becomes 4 only once the
                // signature is set.
                var header = new Public.FileHeader
                {
                    FileStatus_v1 = 2,
                    token_v1 = Public.FileDoc.CodeBytes(guid, 39),
                    FileMajorVer_v1 = 1,
                    FileMinorVer_v1 = 0,
                    FileType_v1 = 4,
                    PrjGuid_v3 = Public.FileDoc.CodeBytes(context.Configuration.PrjGuid, 39),
                    PrjVersion_v3 = Public.FileDoc.CodeBytes(context.Configuration.Version, 11),
                    JM_Class_v2 = Public.FileDoc.CodeBytes("ESignCA", 21)
                };
                using (var writer = new Public.FileDoc())
                {
                    writer.FileHead = header;
                    writer.Bidder = expectedBidder;
                    writer.EncryptKey = encryptedKey.Value;
                    writer.SourceKey = rawKey;
                    if (string.IsNullOrWhiteSpace(writer.EncryptKey)) throw new InvalidDataException("CA 未返回加密后的会话密钥。");
                    // The encrypted body is written to the temp path, and rawKey is dropped only
                    // after encryption has finished.
                    if (!writer.EncryptFile(archive, encrypted)) throw new InvalidDataException("正式响应文件主体 AES 加密失败。");
                    rawKey = null;
                    // Signing takes two passes: the container is saved with empty SignData and
                    // read back to get FileMd5, and that MD5 string is what gets signed.
                    using (var source = new FileStream(encrypted, FileMode.Open, FileAccess.Read))
                    {
                        writer.DataStream = source;
                        writer.SignData = "";
                        if (!writer.SaveToFile(unsigned)) throw new InvalidDataException("未签名响应容器写入失败。");
                        Public.BidFileInfor info;
                        if (!writer.LoadFromFile(unsigned, out info) || info == null) throw new InvalidDataException("未签名响应容器回读失败。");
                        ESignResult signature = SignDataWithoutWindow(info.FileMd5, selectedCertificate);
                        EnsureOwner(signature.Subject, expectedBidder);
                        EnsureSameCertificate(selectedCertificate, signature, "响应文件签名");
                        if (string.IsNullOrWhiteSpace(signature.Value)) throw new InvalidDataException("CA 未返回响应文件签名值。");
                        writer.SignData = signature.Value;
                        header.FileStatus_v1 = 4;
                        writer.FileHead = header;
                        // Any existing output is deleted before the final container is written to
                        // that path.
                        if (File.Exists(output)) File.Delete(output);
                        if (!writer.SaveToFile(output)) throw new InvalidDataException("正式响应容器写入失败。");
                    }
                }
                // Verification reads the written file back from disk, so it checks the saved bytes
                // and not the in-memory writer.
                using (var verifier = new Public.FileDoc())
                {
                    Public.BidFileInfor info;
                    if (!verifier.LoadFromFile(output, out info) || info == null || info.FileStatus != Public.FileStatus.CS_FS_OK) return false;
                    ESignResult verified = ESignBridge.Verify(info.FileMd5, info.SignData, selectedCertificate);
                    EnsureOwner(verified.Subject, expectedBidder);
                    EnsureSameCertificate(selectedCertificate, verified, "响应文件验签");
                    return verified.BooleanValue;
                }
            }
            finally
            {
                // Cleanup errors are swallowed so they neither replace an exception in flight nor
                // change the return value.
                try { if (Directory.Exists(temp)) Directory.Delete(temp, true); } catch { }
            }
        }

        /// <summary>
        /// Requires an existing source directory and a 7z library next to the executable, 7z-32.dll
        /// when IntPtr.Size is 4. PMZip is tried first and counts only if it returns true and
        /// leaves a non-empty file; otherwise the partial file is deleted and SevenZipSharp
        /// compresses again.
        /// </summary>
        private static void CreateBuildArchive(string sourceDirectory, string archivePath)
        {
            string source = Path.GetFullPath(sourceDirectory ?? "");
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException("正式响应文件构建目录不存在：" + source);
            }
            string library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IntPtr.Size == 4 ? "7z-32.dll" : "7z.dll");
            if (!File.Exists(library))
            {
                throw new FileNotFoundException("正式响应文件压缩缺少 7z 本地库。", library);
            }
            if (File.Exists(archivePath)) File.Delete(archivePath);
            if (PMZip.PmZipUtils.Zip7Z(source, archivePath, "", 3) && File.Exists(archivePath) && new FileInfo(archivePath).Length > 0)
            {
                return;
            }
            Logger.Warn("PMZip.Zip7Z returned false; retrying synchronously: source_files=" + Directory.GetFiles(source, "*", SearchOption.AllDirectories).Length + ", library=" + library);
            if (File.Exists(archivePath)) File.Delete(archivePath);
            try
            {
                SevenZip.SevenZipBase.SetLibraryPath(library);
                new SevenZip.SevenZipCompressor { ArchiveFormat = SevenZip.OutArchiveFormat.SevenZip, CompressionLevel = SevenZip.CompressionLevel.Normal }.CompressDirectory(source, archivePath, "");
            }
            catch (Exception error)
            {
                throw new InvalidDataException("SevenZipSharp 同步压缩正式响应文件失败：" + error.Message, error);
            }
            if (!File.Exists(archivePath) || new FileInfo(archivePath).Length <= 0)
            {
                throw new InvalidDataException("SevenZipSharp 同步压缩未生成有效构建包。");
            }
            Logger.Info("SevenZipSharp synchronous fallback completed: bytes=" + new FileInfo(archivePath).Length);
        }

        /// <summary>
        /// Loads the stored PIN and verifies it against the certificate without prompting.
        /// </summary>
        private static void VerifyPinWithoutWindow(ESignResult certificate)
        {
            string pin = CaPinStore.Load();
            try { CaPinVerifier.Verify(certificate, pin); }
            finally { pin = null; }
        }

        /// <summary>
        /// Verifies and signs with the same loaded PIN, so a failed verification stops before Sign
        /// is called.
        /// </summary>
        private static ESignResult SignDataWithoutWindow(string value, ESignResult certificate)
        {
            string pin = CaPinStore.Load();
            try
            {
                CaPinVerifier.Verify(certificate, pin);
                return ESignBridge.Sign(value, certificate, pin);
            }
            finally
            {
                pin = null;
            }
        }

        /// <summary>
        /// Ordinal comparison after trimming, with null treated as "", so a null subject matches
        /// only a blank bidder.
        /// </summary>
        private static void EnsureOwner(string actual, string expected)
        {
            if (!string.Equals((actual ?? "").Trim(), (expected ?? "").Trim(), StringComparison.Ordinal))
            {
                throw new InvalidOperationException("CA 证书单位与响应人不一致。CA=" + actual + "，响应人=" + expected);
            }
        }
        /// <summary>
        /// Serial must match case-insensitively; UKey serials are compared only when both are
        /// non-blank; credit codes are always compared, so two blank codes pass.
        /// </summary>
        private static void EnsureSameCertificate(ESignResult selected, ESignResult current, string stage)
        {
            if (selected == null || current == null || !string.Equals((selected.Serial ?? "").Trim(), (current.Serial ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("CA 证书在" + stage + "阶段发生切换，已停止生成以防止错用证书。");
            }
            if (!string.IsNullOrWhiteSpace(selected.UKeySerial) && !string.IsNullOrWhiteSpace(current.UKeySerial) && !string.Equals(selected.UKeySerial.Trim(), current.UKeySerial.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("CA 锁在" + stage + "阶段发生切换，已停止生成。首次UKey=" + selected.UKeySerial + "，当前UKey=" + current.UKeySerial);
            }
            if (!string.Equals((selected.CreditCode ?? "").Trim(), (current.CreditCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("CA 证书统一社会信用代码在" + stage + "阶段发生变化。");
            }
        }

        /// <summary>
        /// Removes any existing key first so Add never throws on a duplicate; a null value is
        /// stored as "".
        /// </summary>
        private static void SetValidation(string key, string value)
        {
            if (ServiceContract.drarolia.Consts.PmsConsts.ValidationInfo.ContainsKey(key))
            {
                ServiceContract.drarolia.Consts.PmsConsts.ValidationInfo.Remove(key);
            }
            ServiceContract.drarolia.Consts.PmsConsts.ValidationInfo.Add(key, value ?? "");
        }
    }

    /// <summary>
    /// Start creates the framework once and caches its context; later calls return the same context
    /// without restarting the bundles.
    /// </summary>
    internal static class FrameworkBootstrap
    {
        private static PMSFramework.Core.IBundleContext _context;
        public static PMSFramework.Core.IBundleContext Start()
        {
            if (_context != null) return _context;
            var framework = new PMSFramework.Core.Root.FrameworkFactory().CreateFramework();
            _context = framework.GetBundleContext();
            // The bundles start in this order against the same context before it is returned.
            new PMSCAService.BundleActivator().Start(_context);
            new PMSZBService.BundleActivator().Start(_context);
            new IxraDor.BundleActivator().Start(_context);
            Logger.Info("PMS bundles started: PMSCAService, PMSZBService, IxraDor");
            return _context;
        }

        /// <summary>
        /// Returns null when no service reference is registered for T, instead of calling
        /// GetService.
        /// </summary>
        public static T Get<T>(PMSFramework.Core.IBundleContext context) where T : class
        {
            PMSFramework.Service.IServiceReference reference = context.GetServiceReference<T>();
            return reference == null ? null : context.GetService<T>(reference);
        }
    }
}
