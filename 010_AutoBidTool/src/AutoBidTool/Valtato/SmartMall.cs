using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;

namespace AutoBidTool.Valtato
{
    /// <summary>
    /// Runs the bidder side of an opening session: it picks and checks a signing certificate, signs
    /// the bidder in if the hall does not show it as signed in, and submits pre-decryption of the
    /// bidder's response file at most once per call. The login is done lazily by Connect and kept
    /// in _user for the life of the instance.
    /// </summary>
    internal sealed class ValtatoOpeningClient
    {
        private const string EntryUrl = "https://bhb.hhtz.gov.cn/bj-tradding/xe/bidopen_new/conformBid";
        private const string BaseUrl = "https://bhb.hhtz.gov.cn/bj-tradding/bidweb/";
        private const string ApiUrl = "https://bhb.hhtz.gov.cn/bj-tradding/bidweb/proxyapi/";
        private readonly ValtatoHttpSession _http;
        /// <summary>
        /// The serial may be empty, because null is turned into "" here. Both public-key
        /// fingerprints must be given, because Require is applied to them. All three values are
        /// passed unchanged to certificate selection on each call of SignInAndPredecrypt.
        /// </summary>
        private readonly string _expectedCertificateSerial;
        private readonly string _expectedCertificatePublicKeySha256;
        private readonly string _expectedCertificateInventoryPublicKeySha256s;
        /// <summary>
        /// Stays null until Connect has logged in and confirmed a bidder role. Connect uses a
        /// non-null value as its "already connected" guard, so each instance logs in only once.
        /// </summary>
        private IDictionary<string, object> _user;

        internal ValtatoOpeningClient(
            ValtatoHttpSession http,
            string expectedCertificateSerial,
            string expectedCertificatePublicKeySha256,
            string expectedCertificateInventoryPublicKeySha256s
        )
        {
            _http = http;
            _expectedCertificateSerial = expectedCertificateSerial ?? "";
            _expectedCertificatePublicKeySha256 = ValtatoValues.Require(expectedCertificatePublicKeySha256, "滨江 Web 登录证书公钥指纹");
            _expectedCertificateInventoryPublicKeySha256s = ValtatoValues.Require(expectedCertificateInventoryPublicKeySha256s, "滨江 OAuth 证书清单公钥指纹");
        }

        /// <summary>
        /// The order matters. The certificate is selected and its PIN checked before any hall
        /// request, so a wrong PIN fails without touching the session. Sign-in is then confirmed by
        /// a fresh status query before pre-decryption is tried. The result reports whether decode
        /// was submitted by this call, so callers can tell a fresh submission from one already
        /// queued or finished.
        /// </summary>
        internal ValtatoOpeningResult SignInAndPredecrypt(
            string projectCode,
            string companyName,
            string creditCode,
            string pin,
            string contact,
            string phone
        )
        {
            ValtatoLogger.Info("Opening workflow started. project_code=" + projectCode);
            ValtatoOpeningCertificateBridge signer = new ValtatoOpeningCertificateBridge(_http);
            IDictionary<string, object> certificate = signer.Select(
                companyName, creditCode, _expectedCertificateSerial,
                _expectedCertificatePublicKeySha256, _expectedCertificateInventoryPublicKeySha256s
            );
            ValtatoLogger.Info("Opening certificate selected. serial=" + ValtatoLogger.MaskIdentifier(ValtatoJson.String(certificate, "certSerial")));
            signer.VerifyPin(certificate, pin);
            ValtatoLogger.Info("Opening certificate PIN verified.");
            ValtatoOpeningStatus status = Preview(projectCode);
            // A SignMark of 1 means the hall already lists this bidder as signed in. Any other
            // value, including the 0 default for a missing field, goes through the sign-in path.
            if (status.SignMark != 1)
            {
                // The trimmed contact must be 1 to 19 characters long. For example, "  Li  "
                // passes as "Li", while a 20-character name is rejected.
                if (string.IsNullOrWhiteSpace(contact) || contact.Trim().Length >= 20)
                {
                    throw Error("Opening contact is required and must be shorter than 20 characters.");
                }
                // The pattern is anchored, so the phone must be exactly 11 digits starting with 1.
                // Surrounding spaces already fail this check, and a null phone is tested as "".
                if (!System.Text.RegularExpressions.Regex.IsMatch(phone ?? "", @"^1\d{10}$"))
                {
                    throw Error("Opening contact phone is invalid.");
                }
                // A null body makes Post send an empty POST without a JSON content type. This
                // project-entry call comes before the sign-in form itself.
                Post("bid/section/signProject/" + status.SectionId, "opening project entry", null);
                Post("bid/present/sueSigned", "opening sign-in", new Dictionary<string, object>
                {
                    { "sectionId", status.SectionId },
                    { "linkman", contact.Trim() },
                    { "linkPhone", phone.Trim() }
                });
                // The audit record is best effort: TryAudit ignores a ValtatoException, so a
                // failed audit does not stop sign-in.
                TryAudit(status.SectionId, "签到", ValtatoJson.String(certificate, "certSerial"));
                // Status is queried again, so sign-in counts as done only when the hall itself
                // reports SignMark 1, not when the POST merely succeeds.
                status = Preview(projectCode);
                if (status.SignMark != 1)
                {
                    throw Error("Opening sign-in was not confirmed by status query.");
                }
                ValtatoLogger.Info("Opening sign-in confirmed. project_code=" + projectCode);
            }

            if (status.SectionCategory != "1")
            {
                throw Error("Pre-decryption is only available for sectionCategory 1.");
            }
            if (status.ResponseFileId.Length == 0)
            {
                throw Error("Opening hall returned no response file for this bidder.");
            }
            // Decrypt state 2 means the file is already pre-decrypted, so nothing is submitted and
            // DecodeSubmitted is false.
            if (status.DecryptState == 2)
            {
                ValtatoLogger.Info("Opening response was already pre-decrypted. project_code=" + projectCode);
                return new ValtatoOpeningResult
                {
                    SignedIn = true,
                    Decrypted = true,
                    DecodeSubmitted = false,
                    State = "2"
                };
            }
            // State 1 is treated as already queued. The code only polls and does not submit decode
            // again, which avoids a second submission for the same file.
            if (status.DecryptState == 1)
            {
                return Result(Poll(projectCode, DateTime.UtcNow.AddSeconds(120)), false);
            }
            // Only states 0 and 3 lead to a new submission. Any other value is refused instead of
            // being guessed at.
            if (status.DecryptState != 0 && status.DecryptState != 3)
            {
                throw Error("Response file cannot be pre-decrypted from state " + status.DecryptState.ToString() + ".");
            }
            // The encrypted key is fetched per response file. A missing data object becomes an
            // empty dictionary, so the key lookup reads an absent field and does not fail on null.
            IDictionary<string, object> key = ValtatoJson.Dictionary(Get(
                "bid/file/getSecretKey/" + status.ResponseFileId,
                "opening encrypted-key query"
            )) ?? new Dictionary<string, object>();
            // The certificate, together with the PIN, decrypts the platform's encrypted key. The
            // result is sent back to the hall as decodeKey.
            string decodeKey = signer.Decrypt(certificate, ValtatoJson.String(key, "encryptKey"), pin);
            Post("openBidInfo/decode", "opening pre-decryption enqueue", new Dictionary<string, object>
            {
                { "id", status.ResponseFileId },
                { "sectionId", status.SectionId },
                { "decodeKey", decodeKey }
            });
            TryAudit(status.SectionId, "解密", ValtatoJson.String(certificate, "certSerial"));
            ValtatoLogger.Info("Opening pre-decryption submitted once. project_code=" + projectCode);
            // The queue call comes after the decode request. Polling then waits up to 120 seconds
            // for state 2 or 3.
            Get("openBidInfo/queenUp/" + status.SectionId + "/" + status.ResponseFileId, "opening decrypt queue");
            return Result(Poll(projectCode, DateTime.UtcNow.AddSeconds(120)), true);
        }

        /// <summary>
        /// Builds one status snapshot. The section comes from the project search (which also
        /// ensures login), then the program detail, the bidder's presence record and the
        /// response-file record are read. Missing objects fall back to empty dictionaries, so
        /// SignMark and DecryptState default to 0 and the string fields come from
        /// ValtatoJson.String on absent keys.
        /// </summary>
        internal ValtatoOpeningStatus Preview(string projectCode)
        {
            string sectionId = ValtatoJson.String(Project(projectCode), "id");
            if (sectionId.Length == 0)
            {
                throw Error("Opening project has no section ID.");
            }
            IDictionary<string, object> detail = ValtatoJson.Dictionary(Get(
                "bid/section/program/" + sectionId,
                "opening project detail"
            )) ?? new Dictionary<string, object>();
            IDictionary<string, object> present = Present(sectionId);
            IDictionary<string, object> file = ValtatoJson.Dictionary(Get(
                "bid/file/openFile/" + sectionId,
                "opening response-file query"
            )) ?? new Dictionary<string, object>();
            return new ValtatoOpeningStatus
            {
                SectionId = sectionId,
                SectionCategory = ValtatoJson.String(detail, "sectionCategory"),
                SignMark = ValtatoJson.Integer(present, "signMark", 0),
                ResponseFileId = ValtatoJson.String(file, "id"),
                DecryptState = ValtatoJson.Integer(file, "isdecrypt", 0)
            };
        }

        /// <summary>
        /// Searches only the first page of up to 100 rows. Exactly one row must match projectCode,
        /// so both zero matches and several matches throw, with the count in the message.
        /// </summary>
        private IDictionary<string, object> Project(string projectCode)
        {
            Connect();
            IDictionary<string, object> page = ValtatoJson.Dictionary(Post(
                "bid/section/page",
                "opening project search",
                new Dictionary<string, object>
                {
                    { "page", 1 },
                    { "rows", 100 },
                    { "searchKey", projectCode },
                    { "filter", new Dictionary<string, object>
                    {
                        { "history", "" },
                        { "tradeRegionCode", "" }
                    } }
                }
            )) ?? new Dictionary<string, object>();
            IList<IDictionary<string, object>> matches = ValtatoJson.Rows(ValtatoJson.Value(page, "rows"))
                .Where(row => MatchesProject(row, projectCode)).ToList();
            if (matches.Count != 1)
            {
                throw Error("Expected exactly one opening project matching projectCode; found " + matches.Count.ToString() + ".");
            }
            return matches[0];
        }

        private void Connect()
        {
            if (_user != null)
            {
                return;
            }
            // The entry request is expected to be redirected to the bidder site root with a token
            // in its query string. The final Uri of the response is checked rather than the
            // requested URL.
            ValtatoHttpResponse entry = _http.Get(EntryUrl, null, ValtatoPlatformSession.Headers(
                "Referer", "https://bhb.hhtz.gov.cn/bj-tradding/xe/index"
            ), 60000);
            if (!string.Equals(entry.Uri.Host, "bhb.hhtz.gov.cn", StringComparison.OrdinalIgnoreCase)
                || entry.Uri.AbsolutePath != "/bj-tradding/bidweb/")
            {
                throw Error("Opening entry did not reach the bidder site.");
            }
            string token = HttpUtility.ParseQueryString(entry.Uri.Query)["token"] ?? "";
            if (token.Length == 0)
            {
                throw Error("Opening entry did not issue a token.");
            }
            // The token from the redirect is exchanged for a session. Data checks the response
            // envelope, so a rejected token throws here before the user query runs.
            Data(_http.PostEmpty(
                ApiUrl + "oauth/tokenLogin?token=" + HttpUtility.UrlEncode(token),
                Headers(false),
                60000
            ), "opening token login");
            _user = ValtatoJson.Dictionary(Get("userinfo", "opening user query"));
            if (_user == null)
            {
                throw Error("Opening user query returned no user.");
            }
            ValtatoValues.First(
                ValtatoJson.String(_user, "roles"),
                ValtatoJson.String(_user, "roleCodes"),
                ValtatoJson.String(_user, "role")
            );
            List<string> roles = new List<string>();
            // Roles are read from "roles", then "roleCodes", then "role", taking the first that is
            // present. Strings are IEnumerable too, so they are excluded here and added whole. For
            // example, ["B","C"] yields B and C, and "B" yields B, but "B,C" yields the single
            // entry "B,C" and fails the check.
            object raw = ValtatoJson.Value(_user, "roles") ?? ValtatoJson.Value(_user, "roleCodes") ?? ValtatoJson.Value(_user, "role");
            System.Collections.IEnumerable rawRoles = raw as System.Collections.IEnumerable;
            if (rawRoles != null && !(raw is string))
            {
                foreach (object item in rawRoles) roles.Add(Convert.ToString(item));
            }
            else if (raw != null)
            {
                roles.Add(Convert.ToString(raw));
            }
            // Only an account whose roles include exactly "B" may go on. Any other account stops
            // with an error.
            if (!roles.Contains("B")) throw Error("Opening session is not a bidder account.");
        }

        /// <summary>
        /// Reads the bidder's sign-in record for a section. Connect runs first, so _user is set.
        /// The user id comes from "userId", or from "id" when that is empty.
        /// </summary>
        private IDictionary<string, object> Present(string sectionId)
        {
            Connect();
            string userId = ValtatoValues.First(
                ValtatoJson.String(_user, "userId"),
                ValtatoJson.String(_user, "id")
            );
            if (userId.Length == 0) throw Error("Opening user has no userId.");
            return ValtatoJson.Dictionary(Get(
                "bid/present/getPresent/" + sectionId + "/" + userId,
                "opening sign-in status"
            )) ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Re-reads the full status every 1.5 seconds. It stops on state 2 (done) or 3, and Result
        /// turns 3 into a failure. On timeout it throws TimeoutException rather than
        /// ValtatoException, and the message tells the caller to recheck status instead of
        /// resubmitting.
        /// </summary>
        private ValtatoOpeningStatus Poll(string projectCode, DateTime deadline)
        {
            while (true)
            {
                ValtatoOpeningStatus status = Preview(projectCode);
                if (status.DecryptState == 2 || status.DecryptState == 3) return status;
                if (DateTime.UtcNow >= deadline)
                {
                    throw new TimeoutException("Pre-decryption is still queued; status must be rechecked without submitting decode again.");
                }
                Thread.Sleep(1500);
            }
        }

        /// <summary>
        /// Only state 2 counts as success. SignedIn reflects the SignMark seen in the last polled
        /// status.
        /// </summary>
        private static ValtatoOpeningResult Result(ValtatoOpeningStatus status, bool submitted)
        {
            if (status.DecryptState != 2) throw Error("Pre-decryption failed.");
            return new ValtatoOpeningResult
            {
                SignedIn = status.SignMark == 1,
                Decrypted = true,
                DecodeSubmitted = submitted,
                State = status.DecryptState.ToString(CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Writes an operation record with the certificate serial. Only ValtatoException is
        /// swallowed, so other exception types still propagate to the caller.
        /// </summary>
        private void TryAudit(string sectionId, string operation, string serial)
        {
            try
            {
                Post("opt/record/save", "opening audit", new Dictionary<string, object>
                {
                    { "sectionId", sectionId },
                    { "optInfo", operation },
                    { "caCode", serial }
                });
            }
            catch (ValtatoException)
            {
            }
        }

        /// <summary>
        /// Every API call uses the proxy API prefix, browser-style headers and a 60-second timeout.
        /// The result is the envelope's data field after Data has checked it.
        /// </summary>
        private object Get(string path, string label)
        {
            return Data(_http.Get(ApiUrl + path, null, Headers(false), 60000), label);
        }

        /// <summary>
        /// A null body sends an empty POST. Otherwise the body is sent as JSON, with the JSON
        /// content type added by Headers(true).
        /// </summary>
        private object Post(string path, string label, IDictionary<string, object> body)
        {
            return Data(body == null
                ? _http.PostEmpty(ApiUrl + path, Headers(false), 60000)
                : _http.PostJson(ApiUrl + path, body, Headers(true), 60000), label);
        }

        /// <summary>
        /// The final response URI must still be on the expected host under the proxy API path, so a
        /// redirect elsewhere (for example after the session expires) fails instead of being
        /// parsed. A success envelope has code "1". The returned data field may itself be null.
        /// </summary>
        private static object Data(ValtatoHttpResponse response, string label)
        {
            if (!string.Equals(response.Uri.Host, "bhb.hhtz.gov.cn", StringComparison.OrdinalIgnoreCase)
                || !response.Uri.AbsolutePath.StartsWith("/bj-tradding/bidweb/proxyapi/", StringComparison.Ordinal))
            {
                throw Error("Opening request left the trusted API path.");
            }
            IDictionary<string, object> envelope = ValtatoJson.Object(response.Text, label);
            if (ValtatoJson.String(envelope, "code") != "1")
            {
                throw Error(label + " failed: " + ValtatoJson.String(envelope, "msg"));
            }
            return ValtatoJson.Value(envelope, "data");
        }

        /// <summary>
        /// These headers imitate an XMLHttpRequest from the bidder site. The JSON content type is
        /// added only when a body is sent.
        /// </summary>
        private static IDictionary<string, string> Headers(bool json)
        {
            IDictionary<string, string> result = ValtatoPlatformSession.Headers(
                "Accept", "application/json, text/plain, */*",
                "X-Requested-With", "XMLHttpRequest",
                "Origin", "https://bhb.hhtz.gov.cn",
                "Referer", BaseUrl
            );
            if (json) result["Content-Type"] = "application/json;charset=UTF-8";
            return result;
        }

        /// <summary>
        /// Checks the row and also its nested "res" object. Project codes must match exactly, while
        /// section codes may also extend the code with a dash. For example, projectCode "P1"
        /// matches sectionCode "P1-2" but not "P10".
        /// </summary>
        private static bool MatchesProject(IDictionary<string, object> row, string projectCode)
        {
            IDictionary<string, object>[] sources = { row, ValtatoJson.Dictionary(ValtatoJson.Value(row, "res")) ?? new Dictionary<string, object>() };
            foreach (IDictionary<string, object> source in sources)
            {
                if (new[] { "projectCode", "tradeProjectCode" }.Any(key => ValtatoJson.String(source, key) == projectCode))
                {
                    return true;
                }
                foreach (string key in new[] { "sectionCode", "tradeSectionCode" })
                {
                    string value = ValtatoJson.String(source, key);
                    if (value == projectCode || value.StartsWith(projectCode + "-", StringComparison.Ordinal)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every opening failure raised through this helper carries the same stage and code, and
        /// only the message tells them apart.
        /// </summary>
        private static ValtatoException Error(string message)
        {
            return new ValtatoException("opening", "BJ_SIGN_IN_FAILED", message);
        }
    }

    /// <summary>
    /// Turns a DOCX into a PDF by trying conversion backends in a fixed order. Each output is
    /// accepted only after structural checks, a producer check for the Aspose backend, and optional
    /// checks that expected captioned images are present.
    /// </summary>
    internal static class ValtatoPdfConverter
    {
        /// <summary>
        /// The key is what RunBackend receives to choose the backend. The value is the name used in
        /// logs, failure messages and the return value.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] ConversionBackends =
        {
            new KeyValuePair<string, string>("word", "Word.Application"),
            new KeyValuePair<string, string>("kwps", "Kwps.Application"),
            new KeyValuePair<string, string>("wps", "Wps.Application"),
            new KeyValuePair<string, string>("aspose", "Aspose.Words")
        };

        internal static string Convert(string baseDir, string docxPath, string pdfPath, IList<string> expectedImageNames)
        {
            return Convert(baseDir, docxPath, pdfPath, expectedImageNames, RunBackend);
        }

        /// <summary>
        /// convertOnce is the actual conversion step, so tests can inject one. The public overload
        /// passes RunBackend.
        /// </summary>
        internal static string Convert(
            string baseDir,
            string docxPath,
            string pdfPath,
            IList<string> expectedImageNames,
            Action<string, string, string, string> convertOnce
        )
        {
            if (string.IsNullOrWhiteSpace(docxPath) || !System.IO.File.Exists(docxPath))
            {
                throw new ValtatoException("convert", "BJ_PDF_CONVERT_FAILED", "Valtato DOCX input does not exist: " + (docxPath ?? string.Empty));
            }
            if (convertOnce == null) throw new ArgumentNullException("convertOnce");

            List<string> failures = new List<string>();
            ValtatoException missingImageFailure = null;
            // Stays true only while every failure so far carries the missing-image code. This
            // decides which error code is raised once every backend has failed.
            bool onlyBackendHealthFailures = true;
            foreach (KeyValuePair<string, string> backend in ConversionBackends)
            {
                try
                {
                    // Any earlier output is deleted before each attempt, so validation can never
                    // accept a file left by a previous backend.
                    if (System.IO.File.Exists(pdfPath)) System.IO.File.Delete(pdfPath);
                    ValtatoLogger.Info("Original-client PDF conversion attempt started. backend=" + backend.Value);
                    convertOnce(baseDir, backend.Key, docxPath, pdfPath);
                    ValidateConverted(pdfPath);
                    if (string.Equals(backend.Key, "aspose", StringComparison.Ordinal))
                    {
                        ValidateAsposeProducerRemoved(pdfPath);
                    }
                    ValidateExpectedImages(pdfPath, expectedImageNames);
                    ValtatoLogger.Info("Original-client PDF conversion attempt completed. backend=" + backend.Value + ", bytes=" + new System.IO.FileInfo(pdfPath).Length.ToString());
                    // The first backend whose output passes every check wins, and its display name
                    // is returned. Later backends are not tried.
                    return backend.Value;
                }
                catch (Exception error)
                {
                    ValtatoException expectedImageFailure = error as ValtatoException;
                    if (expectedImageFailure == null || !string.Equals(expectedImageFailure.Code, "BJ_PDF_EXPECTED_IMAGE_MISSING", StringComparison.Ordinal))
                    {
                        onlyBackendHealthFailures = false;
                    }
                    else
                    {
                        missingImageFailure = expectedImageFailure;
                    }
                    failures.Add(backend.Value + ": " + SafeMessage(error));
                    ValtatoLogger.Warn("Original-client PDF conversion attempt failed. backend=" + backend.Value + ", reason=" + SafeMessage(error));
                    // A failed attempt's output is removed so the next backend starts from no
                    // file. Errors from this cleanup are ignored.
                    try { if (System.IO.File.Exists(pdfPath)) System.IO.File.Delete(pdfPath); } catch { }
                }
            }
            string joined = string.Join(" | ", failures.ToArray());
            string message = "滨江 PDF 转换链全部失败（Word.Application -> Kwps.Application -> Wps.Application -> Aspose.Words）。已禁用所有在线转换回退，不会向外部站点上传投标文档。";
            if (joined.Length > 0) message += " " + joined;
            // For example, if all four backends produce PDFs that lack an expected image, the
            // missing-image code is raised with the last such failure as inner exception. If even
            // one backend fails in another way, the general conversion-failed code is used.
            if (onlyBackendHealthFailures && missingImageFailure != null)
            {
                throw new ValtatoException(
                    "convert",
                    "BJ_PDF_EXPECTED_IMAGE_MISSING",
                    message,
                    missingImageFailure
                );
            }
            throw new ValtatoException("convert", "BJ_PDF_CONVERT_FAILED", message);
        }

        /// <summary>
        /// A PDF is accepted only if it is at least 100 bytes, starts with "%PDF-", and opens in
        /// iTextSharp with at least one page.
        /// </summary>
        internal static void ValidateConverted(string path)
        {
            if (!System.IO.File.Exists(path) || new System.IO.FileInfo(path).Length < 100)
            {
                throw new ValtatoException("convert", "BJ_PDF_CONVERT_FAILED", "The original-client conversion backend did not generate a non-empty Valtato PDF.");
            }
            byte[] header = new byte[5];
            using (System.IO.FileStream stream = System.IO.File.OpenRead(path)) stream.Read(header, 0, header.Length);
            if (!string.Equals(Encoding.ASCII.GetString(header), "%PDF-", StringComparison.Ordinal))
            {
                throw new ValtatoException("convert", "BJ_PDF_CONVERT_FAILED", "The original-client conversion backend output is missing the PDF header.");
            }
            try
            {
                using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(path))
                {
                    if (reader.NumberOfPages < 1)
                    {
                        throw new ValtatoException("convert", "BJ_PDF_CONVERT_FAILED", "The original-client conversion backend output has no PDF pages.");
                    }
                }
            }
            catch (ValtatoException)
            {
                throw;
            }
            catch (Exception error)
            {
                throw new ValtatoException("convert", "BJ_PDF_CONVERT_FAILED", "The original-client conversion backend output cannot be read as a PDF.", error);
            }
        }

        /// <summary>
        /// The Aspose backend runs in process. The others run through the host executable with
        /// absolute paths and a timeout of 240000 ms (4 minutes).
        /// </summary>
        private static void RunBackend(string baseDir, string backend, string source, string output)
        {
            if (string.Equals(backend, "aspose", StringComparison.Ordinal))
            {
                ConvertWithAspose(source, output);
                return;
            }
            string arguments = "convert --backend " + ValtatoProcessRunner.Quote(backend) + " --source " + ValtatoProcessRunner.Quote(System.IO.Path.GetFullPath(source)) + " --output " + ValtatoProcessRunner.Quote(System.IO.Path.GetFullPath(output));
            ValtatoProcessRunner.Run(ValtatoHostPath.Resolve(baseDir), arguments, baseDir, 240000, null);
        }

        /// <summary>
        /// Saves with Aspose, then blanks the Producer field and checks that the Aspose name is
        /// gone. The earlier delete keeps stale output from surviving a failed save.
        /// </summary>
        internal static void ConvertWithAspose(string source, string output)
        {
            if (System.IO.File.Exists(output)) System.IO.File.Delete(output);
            new Aspose.Words.Document(source).Save(output, Aspose.Words.SaveFormat.Pdf);
            RemoveAsposeProducer(output);
            ValidateAsposeProducerRemoved(output);
        }

        /// <summary>
        /// Writes the edited PDF to a uniquely named sibling file and then copies it over the
        /// source. The reader cannot write to the file it is reading, so the stamper output has to
        /// go to a separate file. Producer is blanked both in the trailer Info dictionary and
        /// through MoreInfo.
        /// </summary>
        internal static void RemoveAsposeProducer(string path)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            string replacement = fullPath + ".producer-" + Guid.NewGuid().ToString("N") + ".pdf";
            try
            {
                iTextSharp.text.pdf.PdfReader reader = null;
                iTextSharp.text.pdf.PdfStamper stamper = null;
                try
                {
                    reader = new iTextSharp.text.pdf.PdfReader(fullPath);
                    iTextSharp.text.pdf.PdfDictionary info = reader.Trailer.GetAsDict(iTextSharp.text.pdf.PdfName.Info);
                    if (info == null)
                    {
                        info = new iTextSharp.text.pdf.PdfDictionary();
                        reader.Trailer.Put(iTextSharp.text.pdf.PdfName.Info, info);
                    }
                    info.Put(iTextSharp.text.pdf.PdfName.Producer, new iTextSharp.text.pdf.PdfString(string.Empty, "UnicodeBig"));
                    stamper = new iTextSharp.text.pdf.PdfStamper(reader, new System.IO.FileStream(replacement, System.IO.FileMode.Create));
                    stamper.MoreInfo = new System.util.NullValueDictionary<string, string> { { "Producer", string.Empty } };
                }
                finally
                {
                    // The stamper is closed before the reader because it finishes writing from the
                    // reader's data. Both are closed before the copy, so the source is no longer
                    // held open.
                    if (stamper != null) stamper.Close();
                    if (reader != null) reader.Close();
                }
                System.IO.File.Copy(replacement, fullPath, true);
            }
            finally
            {
                // The temporary file is deleted even if stamping or copying throws. Errors from
                // this cleanup are ignored.
                try { if (System.IO.File.Exists(replacement)) System.IO.File.Delete(replacement); } catch { }
            }
        }

        /// <summary>
        /// A missing Info dictionary or Producer entry counts as removed. Otherwise any Producer
        /// value containing "Aspose.Words", in any letter case, is rejected.
        /// </summary>
        internal static void ValidateAsposeProducerRemoved(string path)
        {
            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(path))
            {
                string producer = reader.Info != null && reader.Info.ContainsKey("Producer")
                    ? reader.Info["Producer"] ?? string.Empty
                    : string.Empty;
                if (producer.IndexOf("Aspose.Words", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    throw new ValtatoException("convert", "BJ_PDF_CONVERTER_DRIFT", "Aspose fallback PDF Producer still contains the Aspose name or version: " + System.Text.RegularExpressions.Regex.Replace(producer, @"\s+", " ").Trim());
                }
            }
        }

        /// <summary>
        /// Collapses whitespace and caps the message at 600 characters so that failure lists and
        /// log lines stay on one line and bounded.
        /// </summary>
        private static string SafeMessage(Exception exception)
        {
            string value = exception == null ? "unknown failure" : exception.Message;
            value = System.Text.RegularExpressions.Regex.Replace(value ?? "unknown failure", @"\s+", " ").Trim();
            return value.Length <= 600 ? value : value.Substring(0, 600);
        }

        /// <summary>
        /// Captions are matched in order. Each caption must appear, with whitespace ignored, on a
        /// page that also holds an image, and the search for the next caption starts after that
        /// page. For example, if caption A is found with an image on page 3, caption B is searched
        /// only from page 4, so a B that appears only on page 2 counts as not found.
        /// </summary>
        internal static void ValidateExpectedImages(string path, IList<string> expectedImageNames)
        {
            if (expectedImageNames == null || expectedImageNames.Count == 0) return;
            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(path))
            {
                // The arrays have one extra slot so they can be indexed by 1-based page numbers
                // directly. Slot 0 is never used.
                string[] pageText = new string[reader.NumberOfPages + 1];
                bool[] pageContainsImage = new bool[reader.NumberOfPages + 1];
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    pageText[page] = Compact(iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, page));
                    pageContainsImage[page] = PageContainsImage(reader, page);
                }
                int searchFrom = 1;
                foreach (string expected in expectedImageNames)
                {
                    string compact = Compact(expected);
                    int foundPage = 0;
                    List<int> textMatches = new List<int>();
                    for (int page = searchFrom; page <= reader.NumberOfPages; page++)
                    {
                        // A caption that is empty after compaction never matches, so it always
                        // fails with "caption was not found".
                        if (compact.Length > 0 && pageText[page].IndexOf(compact, StringComparison.Ordinal) >= 0)
                        {
                            textMatches.Add(page);
                            // Pages where the caption appears without an image are collected for
                            // the error message. The first page with both the caption and an image
                            // ends the search.
                            if (pageContainsImage[page]) { foundPage = page; break; }
                        }
                    }
                    if (foundPage == 0)
                    {
                        if (textMatches.Count == 0)
                        {
                            throw MissingImage(expected, "caption was not found in converted PDF");
                        }
                        throw MissingImage(expected, "caption was found on page(s) " + string.Join(", ", textMatches.ConvertAll(page => page.ToString()).ToArray()) + " but none contains a raster image");
                    }
                    searchFrom = foundPage + 1;
                }
            }
        }

        private static ValtatoException MissingImage(string expected, string detail)
        {
            return new ValtatoException(
                "convert", "BJ_PDF_EXPECTED_IMAGE_MISSING",
                "Converted Valtato PDF is missing expected image content: " + expected + " (" + detail + ")."
            );
        }

        private static string Compact(string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, @"\s+", string.Empty);
        }

        /// <summary>
        /// A page counts as having an image if its resources list an image XObject, directly or
        /// inside forms, or if its content stream contains the BI operator that starts an inline
        /// image.
        /// </summary>
        private static bool PageContainsImage(iTextSharp.text.pdf.PdfReader reader, int page)
        {
            iTextSharp.text.pdf.PdfDictionary pageDictionary = reader.GetPageN(page);
            if (ContainsImage(pageDictionary == null ? null : pageDictionary.GetAsDict(iTextSharp.text.pdf.PdfName.Resources), 0))
            {
                return true;
            }
            byte[] content = reader.GetPageContent(page);
            // The content is decoded as ASCII only to look for BI as a whole token between
            // whitespace or at the ends, so operands such as "BIG" do not match.
            return System.Text.RegularExpressions.Regex.IsMatch(
                System.Text.Encoding.ASCII.GetString(content ?? new byte[0]),
                @"(^|\s)BI(\s|$)",
                System.Text.RegularExpressions.RegexOptions.CultureInvariant
            );
        }

        /// <summary>
        /// Follows form XObjects into their own resources, because images are often nested inside
        /// forms. Recursion stops past depth 8, so at most nine levels are checked and cyclic forms
        /// cannot recurse without end.
        /// </summary>
        private static bool ContainsImage(iTextSharp.text.pdf.PdfDictionary resources, int depth)
        {
            if (resources == null || depth > 8) return false;
            iTextSharp.text.pdf.PdfDictionary objects = resources.GetAsDict(iTextSharp.text.pdf.PdfName.Xobject);
            if (objects == null) return false;
            foreach (iTextSharp.text.pdf.PdfName name in objects.Keys)
            {
                iTextSharp.text.pdf.PdfDictionary value = iTextSharp.text.pdf.PdfReader.GetPdfObject(objects.Get(name)) as iTextSharp.text.pdf.PdfDictionary;
                if (value == null) continue;
                iTextSharp.text.pdf.PdfName subtype = value.GetAsName(iTextSharp.text.pdf.PdfName.Subtype);
                if (iTextSharp.text.pdf.PdfName.Image.Equals(subtype)) return true;
                if (iTextSharp.text.pdf.PdfName.Form.Equals(subtype) && ContainsImage(value.GetAsDict(iTextSharp.text.pdf.PdfName.Resources), depth + 1)) return true;
            }
            return false;
        }
    }
}
