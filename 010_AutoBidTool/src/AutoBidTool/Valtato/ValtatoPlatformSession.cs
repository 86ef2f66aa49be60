/*
 * Signs a company into the government OAuth portal with a certificate held by the local signing
 * client, then carries that login through to the trading site so one cookie session is
 * authenticated everywhere. The constructor runs the whole sequence in order. It reads the local
 * certificate inventory and keeps exactly one certificate that matches issuer, company and credit
 * code. It then loads the OAuth login page, gets an auth-code challenge, has the local client sign
 * it with the PIN, and posts the signed form. Finally it trades the SSO ticket for application and
 * trading tokens. Every request shares one ValtatoHttpSession, which is exposed through Http for
 * later clients and is disposed together with this object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace AutoBidTool.Valtato
{
    /// <summary>
    /// Fully logged in once the constructor returns; any failure in selection or login throws a
    /// ValtatoException from the constructor instead.
    /// </summary>
    internal sealed class ValtatoPlatformSession : IDisposable
    {
        private const string LoginUrl = "https://oauth.zjzwfw.gov.cn/login.jsp";
        private const string AuthCodeUrl = "https://oauth.zjzwfw.gov.cn/user/authcode";
        // Login constants from the program's app settings (ValtatoAppId, ValtatoTradingAppKey); the placeholders stay the defaults.
        private static readonly string AppId = System.Configuration.ConfigurationManager.AppSettings["ValtatoAppId"] ?? "APP_ID_PLACEHOLDER";
        private const string AppUrl = "https://bhb.hhtz.gov.cn/bhb-company-pc/index.html";
        private const string AppSsoUrl = "https://portal.zjzwfw.gov.cn/uc/sso/login";
        private const string ApiUrl = "https://bhb.hhtz.gov.cn/bj_bhb_com_api";
        private static readonly string TradingAppKey = System.Configuration.ConfigurationManager.AppSettings["ValtatoTradingAppKey"] ?? "TRADING_APP_KEY_PLACEHOLDER";
        private const string TradingLoginUrl = "https://bhb.hhtz.gov.cn/bj-tradding/xe/loginForGB";
        private const string TradingIndexUrl = "https://bhb.hhtz.gov.cn/bj-tradding/xe/index";
        private const string LocalSignUrl = "https://localhost:9819/lps";
        private const string LocalApiUrl = "https://localhost:9819/HxApi";
        /// <summary>
        /// Issuer names are matched exactly (ordinal). A certificate from any other issuer is never
        /// selected, though its public key still counts toward the inventory list.
        /// </summary>
        private static readonly HashSet<string> IssuerFilter = new HashSet<string>(
            new[] { "ZJCA", "ZJCA OCA1", "ZJCA OCA2", "CEGN SM2 Class 2 CA", "HNCA" },
            StringComparer.Ordinal);

        private readonly ValtatoCertificateCandidate _selectedCertificate;
        private readonly ValtatoHttpSession _http = new ValtatoHttpSession();
        /// <summary>
        /// Holds an empty string until SelectCertificate runs. After that it is the comma-joined,
        /// ordinally sorted, distinct public-key hashes of every parsed inventory certificate,
        /// whether or not it matched.
        /// </summary>
        private string _certificateInventoryPublicKeySha256s = "";

        internal ValtatoPlatformSession(string companyName, string creditCode, string pin)
        {
            CompanyName = ValtatoValues.Require(companyName, "company_name");
            CreditCode = ValtatoValues.Require(creditCode, "unified_social_credit_code").ToUpperInvariant();
            ValtatoLogger.Info("Valtato CA login started. company=" + CompanyName
                                                                      + ", credit_code=" + ValtatoLogger.MaskIdentifier(CreditCode));
            // Selection must come before Login because Login and SignChallenge read
            // _selectedCertificate.
            _selectedCertificate = SelectCertificate();
            Login(ValtatoValues.Require(pin, "valtato_ca PIN"));
            ValtatoLogger.Info("Valtato CA login completed. company=" + CompanyName);
        }

        internal string CompanyName { get; private set; }
        internal string CreditCode { get; private set; }
        internal ValtatoHttpSession Http { get { return _http; } }
        internal string SelectedCertificateSerial { get { return _selectedCertificate.Serial; } }
        internal string SelectedCertificatePublicKeySha256 { get { return _selectedCertificate.PublicKeySha256; } }
        internal string CertificateInventoryPublicKeySha256s { get { return _certificateInventoryPublicKeySha256s; } }

        private void Login(string pin)
        {
            // An already-authenticated cookie session gets redirected off the OAuth host. In that
            // case only the trading bridge is refreshed, and the PIN is never sent.
            ValtatoHttpResponse loginPage = _http.Get(LoginUrl, null,
                Headers("Accept", "text/html,*/*;q=0.8"), 60000);
            if (!string.Equals(loginPage.Uri.Host, "oauth.zjzwfw.gov.cn", StringComparison.OrdinalIgnoreCase))
            {
                ValtatoLogger.Info("Existing authenticated OAuth session detected; refreshing trading session.");
                BridgeTrading();
                return;
            }

            // Key is the form action, which is resolved against LoginUrl below; Value holds the
            // page's form fields that are posted back.
            KeyValuePair<string, IDictionary<string, string>> form = ValtatoHtmlForms.ParseCertificateForm(loginPage.Text);
            // This auth code is the exact text the certificate signs, so each login attempt signs
            // a freshly issued value.
            string challenge = Challenge();
            ValtatoCertificateCandidate selectedCertificate = _selectedCertificate;
            ValtatoLogger.Info("Valtato OAuth certificate selected. serial=" + ValtatoLogger.MaskIdentifier(selectedCertificate.Serial)
                                                                              + ", public_key_suffix=" + Suffix(selectedCertificate.PublicKeySha256));
            KeyValuePair<string, string> signature = SignChallenge(challenge, pin, selectedCertificate);
            // Clears only this local reference; strings are immutable, so the caller's PIN string
            // is unaffected.
            pin = null;

            // Copies the page's fields and then overwrites any same-named entries with the
            // signature values. The signature's Key is the signing certificate and its Value is
            // the signature.
            Dictionary<string, string> fields = new Dictionary<string, string>(form.Value, StringComparer.Ordinal)
            {
                ["signData"] = signature.Value,
                ["signCert"] = signature.Key,
                ["keyType"] = "2",
                ["signType"] = "jsonp",
                ["deviceId"] = DeviceId()
            };
            Uri postUri = new Uri(new Uri(LoginUrl), form.Key);
            ValtatoHttpResponse response = _http.PostForm(postUri.AbsoluteUri, fields,
                Headers("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8",
                    "Origin", "https://oauth.zjzwfw.gov.cn",
                    "Referer", LoginUrl), 60000);
            // The post may land on an OAuth page that forwards by meta refresh. It is followed
            // only when it points to an https host within the OAuth domain.
            string refresh = ValtatoHtmlForms.MetaRefresh(response.Text, response.Uri);
            if (string.Equals(response.Uri.Host, "oauth.zjzwfw.gov.cn", StringComparison.OrdinalIgnoreCase)
                && refresh.Length > 0)
            {
                if (!TrustedGovernmentHost(new Uri(refresh)))
                    throw LoginError("OAuth meta refresh targeted an untrusted host.");
                response = _http.Get(refresh, null,
                    Headers("Accept", "text/html,*/*;q=0.8",
                        "Referer", response.Uri.AbsoluteUri), 60000);
            }

            // The second GET runs only while still on the OAuth host. If a fresh login-page
            // request also stays there, no session cookie was granted and login fails.
            if (string.Equals(response.Uri.Host, "oauth.zjzwfw.gov.cn", StringComparison.OrdinalIgnoreCase)
                && string.Equals(_http.Get(LoginUrl, null,
                        Headers("Accept", "text/html,*/*;q=0.8"), 60000).Uri.Host,
                    "oauth.zjzwfw.gov.cn", StringComparison.OrdinalIgnoreCase))
                throw LoginError("Certificate login did not establish an authenticated OAuth session.");

            BridgeTrading();
        }

        private string Challenge()
        {
            // Posts a millisecond timestamp as _t with AJAX-style headers, and expects JSON
            // carrying a non-empty authCode.
            IDictionary<string, object> body = ValtatoJson.Object(_http.PostForm(AuthCodeUrl,
                Form("_t", UnixMilliseconds().ToString(CultureInfo.InvariantCulture)),
                Headers("Accept", "application/json, text/javascript, */*; q=0.01",
                    "Origin", "https://oauth.zjzwfw.gov.cn",
                    "Referer", LoginUrl,
                    "X-Requested-With", "XMLHttpRequest"), 60000).Text, "OAuth authcode endpoint");
            string authCode = ValtatoJson.String(body, "authCode");
            if (authCode.Length == 0)
                throw LoginError("OAuth authcode response did not contain authCode.");
            return authCode;
        }

        private ValtatoCertificateCandidate SelectCertificate()
        {
            // Asks the local client on localhost for GetCertList, allowing up to 180000 ms; any
            // retcode other than "0" aborts.
            IDictionary<string, object> inventoryResponse = ValtatoJson.Object(_http.PostJson(LocalApiUrl,
                new Dictionary<string, object> { { "funcName", "GetCertList" }, { "param", new Dictionary<string, object>() } }, null, 180000).Text,
                "Local certificate inventory");
            if (ValtatoJson.String(inventoryResponse, "retcode") != "0")
                throw LoginError("Local certificate inventory failed.");

            List<ValtatoCertificateCandidate> matches = new List<ValtatoCertificateCandidate>();
            HashSet<string> publicKeys = new HashSet<string>(StringComparer.Ordinal);
            bool loggedInventoryShape = false;
            foreach (IDictionary<string, object> rawCertificate in ValtatoJson.Rows(ValtatoJson.Value(inventoryResponse, "retvalue")))
            {
                // Logs only the sorted field names of the first row, so the inventory's shape is
                // recorded without its contents.
                if (!loggedInventoryShape)
                {
                    ValtatoLogger.Info("Valtato OAuth certificate inventory fields=" + string.Join(",",
                        rawCertificate.Keys.OrderBy(value => value, StringComparer.Ordinal).ToArray()));
                    loggedInventoryShape = true;
                }
                string signCertificate = ValtatoJson.String(rawCertificate, "signCertBase64");
                // Rows without a signing certificate are skipped entirely and do not contribute a
                // public key.
                if (signCertificate.Length == 0)
                    continue;
                ValtatoCertificateCandidate candidate = ValtatoCertificateCandidate.Parse(signCertificate);
                if (!string.IsNullOrWhiteSpace(candidate.PublicKeySha256))
                    publicKeys.Add(candidate.PublicKeySha256);
                bool issuerMatches = IssuerFilter.Contains(candidate.IssuerName);
                bool companyMatches = string.Equals(candidate.Organization, CompanyName, StringComparison.Ordinal);
                bool creditMatches = string.Equals(candidate.CreditCode, CreditCode, StringComparison.OrdinalIgnoreCase);
                // Validity is checked inclusively against local time, so a certificate is accepted
                // on its exact NotBefore and NotAfter instants.
                bool currentlyValid = candidate.NotBefore <= DateTime.Now && candidate.NotAfter >= DateTime.Now;
                ValtatoLogger.Info("Valtato OAuth certificate identity: serial_suffix=" + Suffix(candidate.Serial)
                    + ", issuer_match=" + issuerMatches.ToString()
                    + ", company_match=" + companyMatches.ToString()
                    + ", credit_match=" + creditMatches.ToString()
                    + ", valid=" + currentlyValid.ToString()
                    + ", sign_pubkey_suffix=" + Suffix(AutoBidShared.CertificateSerialIdentity.PublicKeySha256(signCertificate))
                    + ", encrypt_pubkey_suffix=" + Suffix(AutoBidShared.CertificateSerialIdentity.PublicKeySha256(ValtatoJson.String(rawCertificate, "encCertBase64"))));
                if (issuerMatches && companyMatches && creditMatches && currentlyValid)
                    matches.Add(candidate);
            }
            _certificateInventoryPublicKeySha256s = string.Join(",", publicKeys.OrderBy(value => value, StringComparer.Ordinal).ToArray());
            // Zero matches and two or more matches both fail, with the count in the message. For
            // example, two valid certificates for the same company throw "found 2".
            if (matches.Count != 1)
                throw LoginError("Expected exactly one Valtato signing certificate matching issuer, company and credit code; found " + matches.Count.ToString(CultureInfo.InvariantCulture) + ".");
            ValtatoLogger.Info("Valtato OAuth certificate inventory filtered. matched_count=1");
            return matches[0];
        }

        /// <summary>
        /// Trims values for logging to their last 8 characters and treats null as empty. For
        /// example, "ABCDEF123456" becomes "EF123456", and a 5-character value is returned
        /// unchanged.
        /// </summary>
        private static string Suffix(string value)
        {
            value = value ?? "";
            return value.Length <= 8 ? value : value.Substring(value.Length - 8);
        }

        private KeyValuePair<string, string> SignChallenge(string challenge, string pin, ValtatoCertificateCandidate certificate)
        {
            // A random 16-hex-character callback name, so ParseJsonp can insist the reply is
            // wrapped in exactly this function.
            string callback = "ValtatoCertificate_" + Guid.NewGuid().ToString("N").Substring(0, 16);
            Dictionary<string, string> query = new Dictionary<string, string>
            {
                { "method", "26" }, { "iflag", "1" }, { "clientId", "ezt" },
                { "signcontent", challenge }, { "password", pin }, { "itype", "3" },
                { "name", certificate.Serial.PadLeft(24, '0') },
                { "callback", callback },
                { "_", UnixMilliseconds().ToString(CultureInfo.InvariantCulture) }
            };
            ValtatoHttpResponse response;
            try
            {
                // The PIN travels in this query to the local client. The finally block blanks it
                // in the dictionary whether the call succeeds or throws.
                response = _http.Get(LocalSignUrl, query, null, 180000);
            }
            finally
            {
                query["password"] = "";
                pin = null;
            }
            IDictionary<string, object> payload = ParseJsonp(response.Text, callback);
            if (ValtatoJson.String(payload, "retcode") != "0")
                throw LoginError("Local certificate login failed.");
            // Expects retvalue shaped as "label:cert,label:signature": the certificate runs up to
            // the first comma, and the signature takes the rest, including any colons. For
            // example, "a:CERT,b:SIG" yields cert "CERT" and sign "SIG".
            Match match = Regex.Match(ValtatoJson.String(payload, "retvalue"),
                @"^[^:]+:(?<cert>[^,]+),[^:]+:(?<sign>.+)$");
            if (!match.Success)
                throw LoginError("Local certificate client returned an invalid signature result.");
            string signCertificate = match.Groups["cert"].Value.Trim();
            // The returned certificate's parsed serial must equal the selected one exactly. The
            // comparison uses the unpadded Serial from Parse, not the padded request value.
            if (!string.Equals(ValtatoCertificateCandidate.Parse(signCertificate).Serial,
                    certificate.Serial, StringComparison.Ordinal))
                throw LoginError("Local certificate client signed with a certificate other than the selected one.");
            // Key is the certificate and Value is the signature, which Login posts as signCert and
            // signData.
            return new KeyValuePair<string, string>(signCertificate, match.Groups["sign"].Value.Trim());
        }

        /// <summary>
        /// Each step depends on cookies set by the previous one, in this order: SSO ticket, token
        /// login, login result, trading token, trading login, then a check of the trading index
        /// page.
        /// </summary>
        private void BridgeTrading()
        {
            ValtatoHttpResponse sso = _http.Get(AppSsoUrl,
                new Dictionary<string, string> { { "appId", AppId }, { "userType", "legal" }, { "sp", AppUrl } },
                Headers("Referer", AppUrl), 60000);
            // The SSO redirect chain must finish on an https OAuth-domain host, and the ticketId
            // is read from that final URL's query.
            if (!TrustedGovernmentHost(sso.Uri))
                throw LoginError("Valtato application SSO ended on an untrusted host.");
            string ticket = HttpUtility.ParseQueryString(sso.Uri.Query)["ticketId"] ?? "";
            if (ticket.Length == 0)
                throw LoginError("Valtato application SSO did not return ticketId.");

            IDictionary<string, object> loginBody = CheckedStatus(_http.PostJson(
                ApiUrl + "/pc/zlb/v2/login/loginByToken",
                new Dictionary<string, object>
                {
                    { "ticket", ticket }, { "registerSource", null }, { "registerDeviceType", null }, { "appId", AppId }
                },
                Headers("Origin", "https://bhb.hhtz.gov.cn", "Referer", AppUrl), 60000),
                "application token login");
            IDictionary<string, object> loginData = ValtatoJson.Dictionary(ValtatoJson.Value(loginBody, "data"));
            string userType = ValtatoJson.String(loginData, "userType");
            // When the token login reports a userType, it is copied into a cookie for the
            // application host; an empty value adds no cookie.
            if (userType.Length > 0)
                _http.Cookies.Add(new Cookie("userType", userType, "/", "bhb.hhtz.gov.cn"));
            CheckedStatus(_http.PostEmpty(ApiUrl + "/pc/zlb/v2/login/getloginresult",
                Headers("Origin", "https://bhb.hhtz.gov.cn", "Referer", AppUrl), 60000),
                "application login result");

            IDictionary<string, object> tokenBody = CheckedStatus(_http.PostJson(
                ApiUrl + "/third/user/getauthtoken", new Dictionary<string, object> { { "appKey", TradingAppKey } },
                Headers("Origin", "https://bhb.hhtz.gov.cn", "Referer", AppUrl), 60000),
                "trading token exchange");
            // The trading token is the whole data field rendered as a string; a missing field
            // yields an empty string and fails.
            string tradingToken = Convert.ToString(ValtatoJson.Value(tokenBody, "data"), CultureInfo.InvariantCulture) ?? "";
            if (tradingToken.Length == 0)
                throw LoginError("Valtato trading token exchange returned an empty token.");
            // This response is not inspected; whether the trading login worked is judged by the
            // index request that follows.
            _http.Get(TradingLoginUrl,
                new Dictionary<string, string> { { "thirdToken", tradingToken } },
                Headers("Referer", "https://bhb.hhtz.gov.cn/ybt/"), 60000);
            ValtatoHttpResponse verified = _http.Get(TradingIndexUrl, null,
                Headers("Referer", AppUrl), 60000);
            // A failed trading login shows up as a redirect away from the index, so the final host
            // and the exact path must both match.
            if (!string.Equals(verified.Uri.Host, "bhb.hhtz.gov.cn", StringComparison.OrdinalIgnoreCase)
                || !string.Equals(verified.Uri.AbsolutePath, "/bj-tradding/xe/index", StringComparison.Ordinal))
                throw LoginError("Valtato trading session was not established.");
            ValtatoLogger.Info("Valtato trading session established.");
        }

        /// <summary>
        /// A missing status is accepted; only a present status that renders as something other than
        /// "200" fails. For example, 200 passes, 401 throws, and a body with no status passes.
        /// </summary>
        private static IDictionary<string, object> CheckedStatus(ValtatoHttpResponse response, string label)
        {
            IDictionary<string, object> body = ValtatoJson.Object(response.Text, "Valtato " + label);
            object status = ValtatoJson.Value(body, "status");
            if (status != null && Convert.ToString(status, CultureInfo.InvariantCulture) != "200")
                throw LoginError("Valtato " + label + " failed.");
            return body;
        }

        /// <summary>
        /// Singleline lets the payload span lines, and the greedy group runs to the last closing
        /// parenthesis. For example, "cb({...});" yields "{...}", while a different callback name
        /// fails.
        /// </summary>
        private static IDictionary<string, object> ParseJsonp(string text, string callback)
        {
            Match match = Regex.Match(text ?? "",
                "^\\s*" + Regex.Escape(callback) + @"\s*\((.*)\)\s*;?\s*$", RegexOptions.Singleline);
            if (!match.Success)
                throw LoginError("Local certificate client returned an invalid JSONP envelope.");
            return ValtatoJson.Object(match.Groups[1].Value, "Local certificate client");
        }

        /// <summary>
        /// Requires https and a host that is either exactly the OAuth domain or ends with "." plus
        /// that domain. For example, a host like "xzjzwfw.gov.cn" is rejected.
        /// </summary>
        private static bool TrustedGovernmentHost(Uri uri)
        {
            return uri != null && string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase)
                && (string.Equals(uri.Host, "zjzwfw.gov.cn", StringComparison.OrdinalIgnoreCase)
                    || uri.Host.EndsWith(".zjzwfw.gov.cn", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds a new 32-character identifier on every login: each of 32 random bytes picks one
        /// character of the 62-character alphabet by remainder.
        /// </summary>
        private static string DeviceId()
        {
            byte[] entropy = new byte[32];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                generator.GetBytes(entropy);
            StringBuilder builder = new StringBuilder(32);
            const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            foreach (byte value in entropy)
                builder.Append(Alphabet[value % Alphabet.Length]);
            return builder.ToString();
        }

        /// <summary>
        /// Reads arguments as name/value pairs, with keys compared case-insensitively and later
        /// duplicates overwriting earlier ones. An odd trailing argument is dropped, so
        /// Headers("Accept", "x", "Referer") holds only Accept.
        /// </summary>
        internal static IDictionary<string, string> Headers(params string[] values)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int index = 0; index + 1 < values.Length; index += 2)
                headers[values[index]] = values[index + 1];
            return headers;
        }

        /// <summary>
        /// Same pairing as Headers, but lazy and order-preserving, and duplicate names are kept as
        /// separate fields.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> Form(params string[] values)
        {
            for (int index = 0; index + 1 < values.Length; index += 2)
                yield return new KeyValuePair<string, string>(values[index], values[index + 1]);
        }

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC; the cast truncates any fractional millisecond.
        /// </summary>
        internal static long UnixMilliseconds()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// Every login failure shares the same stage and code, so only the message tells them
        /// apart. The exception is returned, so callers write throw themselves.
        /// </summary>
        internal static ValtatoException LoginError(string message)
        {
            return new ValtatoException("login", "BJ_LIVE_CLIENT_UNAVAILABLE", message);
        }

        /// <summary>
        /// Any ValtatoAnnouncementClient built on Http uses this same session object.
        /// </summary>
        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
