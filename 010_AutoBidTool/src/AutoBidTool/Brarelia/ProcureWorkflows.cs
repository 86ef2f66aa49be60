/*
 * Automates two portal flows through one CA-authenticated session per workflow object: signing in
 * to a bid opening, and submitting a bid file. Sign-in logs in with the CA PIN and reads a token
 * from the entry page's response address. It exchanges that token with the separate bidweb API,
 * then finds the opening section, reads its status, marks the project and posts the contact
 * details. Submission logs in, finds an editable project, scrapes its form inputs, requires MD5
 * metadata and verifies the PIN. It then uploads the file in 5 MiB chunks and posts the form with
 * the attachment fields. Within each public call the steps run in a fixed order, and any failure
 * becomes a workflow exception carrying a code string such as PIN_ERROR or NETWORK_ERROR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// Drives the opening sign-in; the session is created once in the constructor, so repeated
    /// SignIn calls on one instance share it.
    /// </summary>
    internal sealed class BrareliaSignInWorkflow
    {
        private const string IndexUrl = "https://xsxejy.brarelia.gov.cn/xe/index";
        private const string BaseUrl = "https://xsxejy.brarelia.gov.cn/xe";
        /// <summary>
        /// Root for most bidweb API paths; the token exchange builds its full address separately.
        /// </summary>
        private const string BidwebApiUrl = "https://xsxejy.brarelia.gov.cn/bidweb/proxyapi";

        /// <summary>
        /// Every network step in SignIn goes through this session, and Login is its first use.
        /// </summary>
        private readonly BrareliaCaAuthenticatedSession _session;
        /// <summary>
        /// Used both to build JSON payloads and to parse replies; parsed objects come back as
        /// dictionaries and arrays as object[], which the helpers below cast.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public BrareliaSignInWorkflow(string baseDir)
        {
            _session = new BrareliaCaAuthenticatedSession(baseDir);
        }

        /// <summary>
        /// Each step throws SignInException with its own code when a reply's code is not "1". The
        /// catches below let those pass unchanged, turn WebException into NETWORK_ERROR and turn
        /// anything else, including malformed JSON, into UNKNOWN.
        /// </summary>
        public SignInResult SignIn(SignInRequest request)
        {
            Logger.Info("Mode: service sign-in.");
            var result = new SignInResult { ProjectCode = request.ProjectCode };
            try
            {
                // A null CaPin throws NullReferenceException here and surfaces as UNKNOWN through
                // the last catch.
                Login(request.CaPin.Trim());
                var token = EnterBidweb();
                // The returned reply is not used; the call matters only for its success check.
                BidwebTokenLogin(token);
                var userInfo = BidwebUserInfo();
                // Only the first page of 20 rows is fetched, so a match beyond it is not seen.
                var rawProjects = ListTodayOpeningProjects(request.ProjectCode);
                Logger.Info("Opening project query returned rows: " + (rawProjects == null ? 0 : rawProjects.Length) + ", ProjectCode=" + request.ProjectCode);
                var project = SelectOpeningProject(rawProjects, request.ProjectCode);
                if (project == null)
                {
                    throw new SignInException("OPENING_PROJECT_NOT_FOUND", "No opening project matched: " + request.ProjectCode);
                }
                // The section id keys every remaining bidweb call.
                var sectionId = GetString(project, "id");
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    throw new SignInException("UNKNOWN", "Opening project missing section id.");
                }
                // Prefers the section code, then the project code, then the requested code; a row
                // with an empty sectionCode and projectCode "P1" yields "P1".
                result.ProjectCode = FirstNonEmpty(GetString(project, "sectionCode"), GetString(project, "projectCode"), request.ProjectCode);
                result.ProjectName = FirstNonEmpty(GetString(project, "sectionName"), GetString(project, "projectName"));

                // The status is kept so it can be handed to error mapping if the final step fails.
                var status = BidwebGetStatus(sectionId);
                BidwebSignProject(sectionId);
                // With no userId, BidwebGetPresent returns an empty map, so the already-signed
                // check below passes and the flow continues.
                var present = BidwebGetPresent(sectionId, GetString(userInfo, "userId"));
                if (IsAlreadySigned(present))
                {
                    throw new SignInException("ALREADY_SIGNED", "Project is already signed.");
                }
                var response = BidwebSueSigned(sectionId, request.ContactName, request.ContactPhone);
                if (!IsCodeOne(response))
                {
                    // The whole reply is serialized so its text can be keyword-mapped to a code
                    // and included in the message.
                    var message = _serializer.Serialize(response);
                    throw new SignInException(MapBusinessError(message, status), "Sign-in failed: " + message);
                }

                result.Success = true;
                result.Error = null;
                return result;
            }
            catch (SignInException)
            {
                // Rethrown as is so the specific code chosen by the failing step survives the
                // broader catches.
                throw;
            }
            catch (WebException ex)
            {
                throw new SignInException("NETWORK_ERROR", ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new SignInException("UNKNOWN", ex.Message, ex);
            }
        }

        /// <summary>
        /// A PIN failure from the session maps to PIN_ERROR; any other session failure maps to
        /// LOGIN_FAILED.
        /// </summary>
        private void Login(string caPin)
        {
            try
            {
                _session.Login(caPin);
            }
            catch (BrareliaCaSessionException ex)
            {
                throw new SignInException(ex.Failure == BrareliaCaSessionFailure.Pin ? "PIN_ERROR" : "LOGIN_FAILED", ex.Message, ex);
            }
        }

        /// <summary>
        /// The token is read from the address the response reports, not from its body; a missing or
        /// blank token yields NOT_SUBMITTED.
        /// </summary>
        private string EnterBidweb()
        {
            var entry = _session.GetResponse(
                "https://xsxejy.brarelia.gov.cn/xe/bidopen_new/conformBid",
                BrareliaCaAuthenticatedSession.HtmlHeaders(IndexUrl));
            var responseUrl = entry.ResponseUri == null ? "" : entry.ResponseUri.ToString();
            var token = GetQueryValue(responseUrl, "token");
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new SignInException("NOT_SUBMITTED", "Bidweb entry did not return token: " + responseUrl);
            }
            return token;
        }

        /// <summary>
        /// Sends an empty form with the URL-encoded token in the query; any reply code other than
        /// "1" yields LOGIN_FAILED.
        /// </summary>
        private IDictionary<string, object> BidwebTokenLogin(string token)
        {
            var body = _session.PostForm(
                "https://xsxejy.brarelia.gov.cn/bidweb/proxyapi/oauth/tokenLogin?token=" + UrlEncode(token),
                new Dictionary<string, string>(),
                 BrareliaCaAuthenticatedSession.BidwebHeaders()).Text;
            var response = DeserializeDictionary(body);
            if (!IsCodeOne(response))
            {
                throw new SignInException("LOGIN_FAILED", "bidweb tokenLogin failed: " + body);
            }
            return response;
        }

        /// <summary>
        /// Returns the data object, or an empty map when data is absent; if data is not an object,
        /// the cast gives null, which GetString later treats as empty.
        /// </summary>
        private IDictionary<string, object> BidwebUserInfo()
        {
            var body = _session.Get(BidwebApiUrl + "/userinfo", BrareliaCaAuthenticatedSession.BidwebHeaders());
            var response = DeserializeDictionary(body);
            if (!IsCodeOne(response))
            {
                throw new SignInException("LOGIN_FAILED", "bidweb userinfo failed: " + body);
            }
            object data;
            return response.TryGetValue("data", out data) ? data as IDictionary<string, object> : new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns an empty array when data or rows is missing, and null when rows is not an array;
        /// SelectOpeningProject accepts both.
        /// </summary>
        private object[] ListTodayOpeningProjects(string projectCode)
        {
            var payload = new Dictionary<string, object>
            {
                { "page", 1 },
                { "rows", 20 },
                { "searchKey", projectCode ?? "" },
                { "filter", new Dictionary<string, object> { { "history", "" }, { "tradeRegionCode", "" } } }
            };
            var body = _session.PostJson(BidwebApiUrl + "/bid/section/page", _serializer.Serialize(payload), BrareliaCaAuthenticatedSession.BidwebHeaders("application/json;charset=UTF-8"));
            var response = DeserializeDictionary(body);
            if (!IsCodeOne(response))
            {
                throw new SignInException(MapBusinessError(body, null), "Opening project query failed: " + body);
            }
            object data;
            var dataMap = response.TryGetValue("data", out data) ? data as IDictionary<string, object> : null;
            object rows;
            return dataMap == null || !dataMap.TryGetValue("rows", out rows) ? new object[0] : rows as object[];
        }

        /// <summary>
        /// The first dictionary row whose sectionCode, projectCode or id equals the request exactly
        /// (ordinal, case-sensitive) wins. If none match and the reply held exactly one row, that
        /// row is used, so rows [A] with sectionCode "X" and request "Y" return A, while two
        /// unmatched rows return null. A null projectCode never matches, because GetString returns
        /// "" rather than null.
        /// </summary>
        private IDictionary<string, object> SelectOpeningProject(object[] rows, string projectCode)
        {
            if (rows == null || rows.Length == 0) return null;
            IDictionary<string, object> first = null;
            foreach (var raw in rows)
            {
                var project = raw as IDictionary<string, object>;
                if (project == null) continue;
                if (first == null) first = project;
                if (projectCode == GetString(project, "sectionCode") ||
                    projectCode == GetString(project, "projectCode") ||
                    projectCode == GetString(project, "id"))
                {
                    return project;
                }
            }
            // Length counts every entry, so a single non-dictionary row leaves first null and the
            // result is null.
            return rows.Length == 1 ? first : null;
        }

        private IDictionary<string, object> BidwebGetStatus(string sectionId)
        {
            var body = _session.Get(BidwebApiUrl + "/openBidInfo/getStatus/" + UrlEncode(sectionId), BrareliaCaAuthenticatedSession.BidwebHeaders());
            var response = DeserializeDictionary(body);
            if (!IsCodeOne(response))
            {
                throw new SignInException(MapBusinessError(body, null), "open bid status failed: " + body);
            }
            object data;
            return response.TryGetValue("data", out data) ? data as IDictionary<string, object> : new Dictionary<string, object>();
        }

        private IDictionary<string, object> BidwebSignProject(string sectionId)
        {
            var body = _session.PostForm(BidwebApiUrl + "/bid/section/signProject/" + UrlEncode(sectionId), new Dictionary<string, string>(), BrareliaCaAuthenticatedSession.BidwebHeaders()).Text;
            var response = DeserializeDictionary(body);
            if (!IsCodeOne(response))
            {
                throw new SignInException(MapBusinessError(body, null), "signProject failed: " + body);
            }
            return response;
        }

        /// <summary>
        /// Without a user id the lookup is skipped and an empty map is returned rather than calling
        /// the API.
        /// </summary>
        private IDictionary<string, object> BidwebGetPresent(string sectionId, string userId)
        {
            if (string.IsNullOrWhiteSpace(userId)) return new Dictionary<string, object>();
            var body = _session.Get(BidwebApiUrl + "/bid/present/getPresent/" + UrlEncode(sectionId) + "/" + UrlEncode(userId), BrareliaCaAuthenticatedSession.BidwebHeaders());
            var response = DeserializeDictionary(body);
            if (!IsCodeOne(response))
            {
                throw new SignInException(MapBusinessError(body, null), "getPresent failed: " + body);
            }
            object data;
            return response.TryGetValue("data", out data) ? data as IDictionary<string, object> : new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns the raw reply without checking its code; SignIn performs that check so it can
        /// pass the status to error mapping.
        /// </summary>
        private IDictionary<string, object> BidwebSueSigned(string sectionId, string contactName, string contactPhone)
        {
            var payload = new Dictionary<string, object>
            {
                { "sectionId", sectionId },
                { "linkman", contactName },
                { "linkPhone", contactPhone }
            };
            var body = _session.PostJson(BidwebApiUrl + "/bid/present/sueSigned", _serializer.Serialize(payload), BrareliaCaAuthenticatedSession.BidwebHeaders("application/json;charset=UTF-8"));
            return DeserializeDictionary(body);
        }

        /// <summary>
        /// A JSON array or scalar becomes UNKNOWN here; malformed text throws inside the serializer
        /// instead.
        /// </summary>
        private IDictionary<string, object> DeserializeDictionary(string json)
        {
            var dictionary = _serializer.DeserializeObject(json) as IDictionary<string, object>;
            if (dictionary == null)
            {
                throw new SignInException("UNKNOWN", "Expected JSON object: " + json);
            }
            return dictionary;
        }

        /// <summary>
        /// Null becomes an empty path segment or query value.
        /// </summary>
        private static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Matches the key case-insensitively and returns the first occurrence, unescaped; a key
        /// without '=' gives "". Any fragment is kept, so "?token=abc#x" gives "abc#x", and '+'
        /// stays as '+'.
        /// </summary>
        private static string GetQueryValue(string url, string key)
        {
            var index = url.IndexOf('?');
            if (index < 0) return "";
            var pairs = url.Substring(index + 1).Split('&');
            foreach (var pair in pairs)
            {
                var parts = pair.Split(new[] { '=' }, 2);
                if (string.Equals(parts[0], key, StringComparison.OrdinalIgnoreCase))
                {
                    return Uri.UnescapeDataString(parts.Length == 2 ? parts[1] : "");
                }
            }
            return "";
        }

        /// <summary>
        /// The code is compared as text, so numeric 1 and string "1" both pass; a null dictionary
        /// or a missing code fails.
        /// </summary>
        private static bool IsCodeOne(IDictionary<string, object> dictionary)
        {
            object code;
            return dictionary != null && dictionary.TryGetValue("code", out code) && string.Equals(Convert.ToString(code), "1", StringComparison.Ordinal);
        }

        /// <summary>
        /// signMark "1" or "true" in any case counts as signed; a missing value reads as "" and
        /// does not.
        /// </summary>
        private static bool IsAlreadySigned(IDictionary<string, object> present)
        {
            var signMark = GetString(present, "signMark");
            return string.Equals(signMark, "1", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(signMark, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Missing keys, null values and a null dictionary all yield "", so callers never receive
        /// null.
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// Whitespace-only values are skipped; if every value is blank, the result is "".
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value)) return value;
            }
            return "";
        }

        /// <summary>
        /// Searches the lowercased text and returns the first matching group in this order. A text
        /// containing both "already" and "not found" therefore maps to ALREADY_SIGNED, and a
        /// serialized reply that contains the word "status" anywhere maps to STATUS_CHANGED unless
        /// an earlier group matched.
        /// </summary>
        private static string MapBusinessError(string message, IDictionary<string, object> status)
        {
            var text = (message ?? "").ToLowerInvariant();
            if (text.Contains("pin") || text.Contains("verifypin")) return "PIN_ERROR";
            if (text.Contains("already") || text.Contains("已签到") || text.Contains("已签")) return "ALREADY_SIGNED";
            if (text.Contains("not submit") || text.Contains("未投标") || text.Contains("尚未投标")) return "NOT_SUBMITTED";
            if (text.Contains("not found") || text.Contains("未找到") || text.Contains("无数据")) return "OPENING_PROJECT_NOT_FOUND";
            if (text.Contains("not open") || text.Contains("未开始") || text.Contains("签到时间")) return "SIGN_IN_NOT_OPEN";
            if (text.Contains("流标") || text.Contains("status")) return "STATUS_CHANGED";
            return "UNKNOWN";
        }
    }

    /// <summary>
    /// Drives bid submission with its own session, created once per instance.
    /// </summary>
    internal sealed class BrareliaSubmitBidWorkflow
    {
        private const string BaseUrl = "https://xsxejy.brarelia.gov.cn/xe";
        /// <summary>
        /// 5 × 1024 × 1024 = 5,242,880 bytes per upload request.
        /// </summary>
        private const int ChunkSize = 5 * 1024 * 1024;

        private readonly BrareliaCaAuthenticatedSession _session;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        public BrareliaSubmitBidWorkflow(string baseDir)
        {
            _session = new BrareliaCaAuthenticatedSession(baseDir);
        }
        public SubmitBidResult Submit(SubmitBidRequest request)
        {
            Logger.Info("Mode: service submit-bid.");
            // The trimmed PIN is used for both the login and the later PIN verification.
            var caPin = request.CaPin.Trim();
            var result = new SubmitBidResult { ProjectCode = request.ProjectCode };

            try
            {
                Login(caPin);

                var project = SearchProject(request.ProjectCode);
                result.ProjectName = GetString(project, "projectName");
                result.ProjectCode = GetString(project, "projectCode");
                // canedit must be boolean true or the text "true" or "1"; any other value, or
                // none, stops the flow before anything is uploaded.
                if (!IsTrue(project, "canedit"))
                {
                    throw new SubmitBidException("ALREADY_SUBMITTED", "Project is not editable; it may already be submitted.");
                }

                // The scraped inputs become the base form that SaveOrUpdateBid extends.
                var bidForm = LoadBidForm(project);
                // Only the presence of at least one entry is checked; the entries themselves are
                // not read. A non-array reply gives null and fails the same way.
                var bidMd5 = GetProjectBidMd5(GetString(project, "projectId"));
                if (bidMd5 == null || bidMd5.Length == 0)
                {
                    throw new SubmitBidException("UNKNOWN", "Project did not return bid MD5 metadata for CA gate.");
                }

                // PIN verification runs after the form is loaded and before any bytes are
                // uploaded.
                SelectAndVerifyPin(caPin);

                Logger.Info("Submitting project: " + result.ProjectCode + " - " + result.ProjectName);
                var uploadInfo = UploadBidFile(request.BidFile);
                var saveResponse = SaveOrUpdateBid(bidForm, uploadInfo);
                // The reply counts as a success only when its success field is true or "1".
                if (!IsSuccessResponse(saveResponse))
                {
                    var message = _serializer.Serialize(saveResponse);
                    throw new SubmitBidException(MapBusinessError(message), "saveOrUpdate failed: " + message);
                }

                result.Success = true;
                result.Error = null;
                return result;
            }
            catch (SubmitBidException)
            {
                throw;
            }
            catch (WebException ex)
            {
                throw new SubmitBidException("NETWORK_ERROR", ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new SubmitBidException("UNKNOWN", ex.Message, ex);
            }
        }


        private void Login(string caPin)
        {
            try
            {
                _session.Login(caPin);
            }
            catch (BrareliaCaSessionException ex)
            {
                throw new SubmitBidException(ex.Failure == BrareliaCaSessionFailure.Pin ? "PIN_ERROR" : "LOGIN_FAILED", ex.Message, ex);
            }
        }

        /// <summary>
        /// Posts the code as the search term and returns the first row whose projectCode equals it
        /// ignoring case. A single-row result is accepted even without a match; no rows, or several
        /// rows without a match, give INVALID_REQUEST.
        /// </summary>
        private IDictionary<string, object> SearchProject(string projectCode)
        {
            var form = new Dictionary<string, string>();
            form["page"] = "1";
            form["rows"] = "20";
            form["q"] = projectCode;

            var body = _session.PostForm(BaseUrl + "/bidfinancing/searchSubmitFile", form, BrareliaCaAuthenticatedSession.AjaxPostHeaders(BaseUrl + "/bidfinancing/bidfinancinglist")).Text;
            var response = DeserializeDictionary(body);
            object rows;
            var rawRows = response.TryGetValue("rows", out rows) ? rows as object[] : null;
            if (rawRows == null || rawRows.Length == 0)
            {
                throw new SubmitBidException("INVALID_REQUEST", "No project found for project-code: " + projectCode);
            }

            IDictionary<string, object> first = null;
            foreach (var raw in rawRows)
            {
                var row = raw as IDictionary<string, object>;
                if (row == null) continue;
                if (first == null) first = row;
                if (string.Equals(GetString(row, "projectCode"), projectCode, StringComparison.OrdinalIgnoreCase))
                {
                    return row;
                }
            }

            if (rawRows.Length == 1 && first != null)
            {
                return first;
            }

            throw new SubmitBidException("INVALID_REQUEST", "No exact project matched: " + projectCode);
        }

        /// <summary>
        /// canedit is lowercased so a boolean true, which Convert.ToString renders as "True", is
        /// sent as "true".
        /// </summary>
        private IDictionary<string, string> LoadBidForm(IDictionary<string, object> project)
        {
            var id = GetString(project, "bidfinancingId");
            var projectId = GetString(project, "projectId");
            var canedit = GetString(project, "canedit").ToLowerInvariant();
            var url = BaseUrl + "/bidfinancing/bidfinancingForm?id=" + UrlEncode(id) + "&projectId=" + UrlEncode(projectId) + "&canedit=" + UrlEncode(canedit);
            var html = _session.Get(url, BrareliaCaAuthenticatedSession.HtmlHeaders(BaseUrl + "/bidfinancing/bidfinancinglist"));
            return ParseHiddenInputs(html);
        }

        /// <summary>
        /// Returns the parsed array, or null when the reply is not a JSON array.
        /// </summary>
        private object[] GetProjectBidMd5(string projectId)
        {
            var url = BaseUrl + "/projectfile/getMD5BidByProjectId?id=" + UrlEncode(projectId);
            var body = _session.Get(url, BrareliaCaAuthenticatedSession.AjaxHeaders(BaseUrl + "/bidfinancing/bidfinancingForm"));
            return _serializer.DeserializeObject(body) as object[];
        }

        /// <summary>
        /// A 12 MiB file gives ceil(12/5) = 3 chunks of 5, 5 and 2 MiB; an empty file still sends
        /// one zero-byte chunk. Every chunk carries the same random id, the block count and its
        /// zero-based index. Only the last reply is kept, and it must include filePath.
        /// </summary>
        private IDictionary<string, object> UploadBidFile(string bidFile)
        {
            var fileGuid = RandomUploadId();
            var length = new FileInfo(bidFile).Length;
            var chunks = Math.Max(1, (int)Math.Ceiling(length / (double)ChunkSize));

            IDictionary<string, object> response = null;
            using (var stream = File.OpenRead(bidFile))
            {
                for (var index = 0; index < chunks; index++)
                {
                    // The size comes from the bytes left after the stream position, capped at
                    // ChunkSize, and never goes below zero.
                    var count = (int)Math.Min(ChunkSize, length - stream.Position);
                    if (count <= 0) count = 0;
                    var buffer = new byte[count];
                    // A short read shrinks the buffer to what was read; the next chunk's size is
                    // then computed from the actual position, so the remaining bytes are not
                    // skipped.
                    var read = stream.Read(buffer, 0, buffer.Length);
                    if (read != buffer.Length)
                    {
                        Array.Resize(ref buffer, read);
                    }

                    var form = new Dictionary<string, string>();
                    form["fusername"] = "brarelia";
                    form["fname"] = Path.GetFileName(bidFile);
                    form["fblocks"] = chunks.ToString();
                    form["fhashcode"] = fileGuid;
                    form["fready"] = index.ToString();
                    var body = _session.PostMultipart(BaseUrl + "/mutil/upload2", form, "file1", Path.GetFileName(bidFile), buffer, BrareliaCaAuthenticatedSession.UploadHeaders(BaseUrl + "/bidfinancing/bidfinancingForm"));
                    response = DeserializeDictionary(body);
                }
            }

            if (response == null || String.IsNullOrWhiteSpace(GetString(response, "filePath")))
            {
                throw new SubmitBidException("NETWORK_ERROR", "Upload did not return filePath.");
            }

            // Copies the upload reply into the keys SaveOrUpdateBid reads; sizetext is stored as
            // filesizeText.
            return new Dictionary<string, object>
            {
                { "filename", Path.GetFileName(bidFile) },
                { "filePath", GetString(response, "filePath") },
                { "filesizeText", GetString(response, "sizetext") },
                { "uploadTime", GetString(response, "uploadTime") }
            };
        }

        private IDictionary<string, object> SaveOrUpdateBid(IDictionary<string, string> formValues, IDictionary<string, object> uploadInfo)
        {
            // Copying leaves the scraped dictionary untouched, but the copy uses the default
            // case-sensitive comparer, so the keys set below replace only exact-case matches.
            var form = new Dictionary<string, string>(formValues);
            form["historyid"] = "100";
            form["bidAttachments[0].name"] = GetString(uploadInfo, "filename");
            form["bidAttachments[0].filePath"] = GetString(uploadInfo, "filePath");
            form["bidAttachments[0].fileType"] = "55";
            form["bidAttachments[0].remark"] = GetString(uploadInfo, "filesizeText");
            form["bidAttachments[0].createDate"] = GetString(uploadInfo, "uploadTime");
            form["bidAttachments[0].updateDate"] = GetString(uploadInfo, "uploadTime");
            var body = _session.PostForm(BaseUrl + "/bidfinancing/saveOrUpdate", form, BrareliaCaAuthenticatedSession.AjaxPostHeaders(BaseUrl + "/bidfinancing/bidfinancingForm")).Text;
            return DeserializeDictionary(body);
        }
        private void SelectAndVerifyPin(string caPin)
        {
            try
            {
                _session.SelectAndVerifyPin(caPin);
            }
            catch (BrareliaCaSessionException ex)
            {
                throw new SubmitBidException(ex.Failure == BrareliaCaSessionFailure.Pin ? "PIN_ERROR" : "LOGIN_FAILED", ex.Message, ex);
            }
        }

        /// <summary>
        /// The lookbehind stops "name" from matching inside "data-name" or "x:name". Only quoted
        /// values are captured, with matching quotes, so an unquoted value returns "". The name is
        /// inserted into the pattern unescaped.
        /// </summary>
        private static string GetAttribute(string tag, string name)
        {
            var match = Regex.Match(tag, "(?<![\\w:-])" + name + "\\s*=\\s*([\"'])(.*?)\\1", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[2].Value : "";
        }

        /// <summary>
        /// Reads every input tag, not only hidden ones; checkboxes and radios are kept only when
        /// checked. The key is the name, falling back to the id; later duplicates overwrite earlier
        /// ones, and values are HTML-decoded.
        /// </summary>
        private static IDictionary<string, string> ParseHiddenInputs(string html)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var matches = Regex.Matches(html ?? "", "<input\\b[^>]*>", RegexOptions.IgnoreCase);
            foreach (Match match in matches)
            {
                var tag = match.Value;
                // The type value may be unquoted here, unlike in GetAttribute.
                if (Regex.IsMatch(tag, "\\stype\\s*=\\s*[\"']?(checkbox|radio)\\b", RegexOptions.IgnoreCase) &&
                    !Regex.IsMatch(tag, "\\schecked\\b", RegexOptions.IgnoreCase)) continue;
                var name = GetAttribute(tag, "name");
                if (String.IsNullOrEmpty(name)) name = GetAttribute(tag, "id");
                if (String.IsNullOrEmpty(name)) continue;
                result[name] = WebUtility.HtmlDecode(GetAttribute(tag, "value"));
            }
            return result;
        }

        private IDictionary<string, object> DeserializeDictionary(string json)
        {
            var dictionary = _serializer.DeserializeObject(json) as IDictionary<string, object>;
            if (dictionary == null)
            {
                throw new SubmitBidException("UNKNOWN", "Expected JSON object: " + json);
            }
            return dictionary;
        }

        private static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// "uid" plus 64 hex digits, cut to 32 characters, leaves "uid" followed by 29 random hex
        /// digits.
        /// </summary>
        private static string RandomUploadId()
        {
            return ("uid" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N")).Substring(0, 32);
        }

        private static bool IsSuccessResponse(IDictionary<string, object> response)
        {
            object success;
            return response.TryGetValue("success", out success) && IsTrueValue(success);
        }

        private static bool IsTrue(IDictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary.TryGetValue(key, out value) && IsTrueValue(value);
        }

        /// <summary>
        /// A bool is used directly; anything else is compared as text, so numeric 1, "1" and "TRUE"
        /// count as true, and null becomes "" and counts as false.
        /// </summary>
        private static bool IsTrueValue(object value)
        {
            if (value is bool) return (bool)value;
            var text = Convert.ToString(value);
            return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "1", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// Checks the lowercased text against three keyword groups in order; the first match wins,
        /// and anything else is UNKNOWN.
        /// </summary>
        private static string MapBusinessError(string message)
        {
            var text = (message ?? "").ToLowerInvariant();
            if (text.Contains("pin") || text.Contains("verifypin")) return "PIN_ERROR";
            if (text.Contains("already") || text.Contains("已提交") || text.Contains("not editable")) return "ALREADY_SUBMITTED";
            if (text.Contains("deadline") || text.Contains("截止")) return "DEADLINE_PASSED";
            return "UNKNOWN";
        }
    }
}
