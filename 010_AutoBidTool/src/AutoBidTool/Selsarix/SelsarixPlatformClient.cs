/*
 * Runs a bidder's session on a tendering web platform over HTTP: certificate login, project lookup
 * and registration, tender-document download, clarification checks, opening-room entry, chunked
 * response-file upload and deletion of a registered response. Every request goes through the
 * shared transport via Get, PostForm and BuildUri against BaseUrl and is checked by EnsureSuccess,
 * and most carry the CSRF token that Login captures, so Login must run first. Each operation
 * starts from SearchProject, which scrapes the project, section and announcement ids, then reads
 * the process page for the current node (ParseProcessState) and the linked nodes
 * (ParseProcessNodes). Pages are parsed with regular expressions over HTML, grid XML or JSON. Any
 * mismatch or non-unique match is thrown as a coded SelsarixException instead of being guessed
 * around, and files are written through temporary files that are then moved into place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace AutoBidTool.Selsarix
{
    /// <summary>
    /// Holds one login session. The transport is owned and disposed here, and the CSRF token and
    /// chosen certificate are mutable per-session state, so one instance should serve one
    /// sequential workflow.
    /// </summary>
    internal sealed class SelsarixPlatformClient : IDisposable
    {
        internal const string BaseUrl = "https://lxyg.lpqfpt.cn";
        /// <summary>
        /// 5,242,880 bytes is 5 × 1024 × 1024. A 12,582,912-byte file splits into chunks of
        /// 5,242,880, 5,242,880 and 2,097,152 bytes.
        /// </summary>
        private const int UploadChunkSize = 5242880;
        /// <summary>
        /// 512,000 bytes is 500 × 1024, the lower bound named in the size error message.
        /// </summary>
        private const long UploadMinimumBytes = 512000L;
        /// <summary>
        /// 524,288,000 bytes is 500 × 1024 × 1024, the upper bound named in the size error message.
        /// </summary>
        private const long UploadMaximumBytes = 524288000L;
        /// <summary>
        /// Shape of the announcement, project, section and node ids: exactly 32 hex characters in
        /// either case. Callers upper-case ids before they compare or store them.
        /// </summary>
        private static readonly Regex OpaqueId = new Regex("^[A-F0-9]{32}$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Keyed by process-page path. Index 0 is the node key used in code, index 1 is the display
        /// name and index 2 is the POST path that Advance calls to leave that node.
        /// ParseProcessNodes and ParseProcessState accept only these three paths, so any other
        /// current node is rejected.
        /// </summary>
        private static readonly IDictionary<string, string[]> Nodes = new Dictionary<string, string[]>(StringComparer.Ordinal) {
            { "/jy/zbgghzbwj/zbgghzbwjTbrView", new[] { "tender_documents", "招标公告和招标文件", "/lc/lczt/tbrSubmitDqcz" } },
            { "/jy/zbwjcqxg/tbrZbwjTyhzList", new[] { "clarifications", "招标文件澄清与修改", "/lc/lczt/tbrZbwjSubmitDqcz" } },
            { "/jy/tbwj/tbwjForm", new[] { "response_file", "投标文件", "/lc/lczt/tbrSubmitDqcz" } }
        };
        /// <summary>
        /// Every request is sent through this transport. Dispose releases it.
        /// </summary>
        private readonly ISelsarixHttpTransport _http;
        private readonly SelsarixCaClient _ca;
        /// <summary>
        /// The certificate PIN. It is checked locally in Login and never sent in a form.
        /// </summary>
        private readonly string _pin;
        /// <summary>
        /// Set by Login from the login page, then replaced by any newer token found on the index
        /// page or the upload form page. Every later request sends whatever value is current here.
        /// </summary>
        private string _csrf;
        /// <summary>
        /// Chosen by Login. DownloadTender returns it so callers know which certificate was used.
        /// </summary>
        private SelsarixCaCertificate _certificate;

        /// <summary>
        /// Convenience constructor that wires the browser-style transport to a CA client rooted at
        /// baseDir.
        /// </summary>
        internal SelsarixPlatformClient(string baseDir, string pin)
            : this(new SelsarixBrowserTransport(), new SelsarixCaClient(baseDir), pin)
        {
        }

        /// <summary>
        /// Test-friendly constructor. Transport and CA client are required, and a null PIN becomes
        /// the empty string.
        /// </summary>
        internal SelsarixPlatformClient(ISelsarixHttpTransport transport, SelsarixCaClient ca, string pin)
        {
            _http = transport ?? throw new ArgumentNullException("transport");
            _ca = ca ?? throw new ArgumentNullException("ca");
            _pin = pin ?? "";
        }

        /// <summary>
        /// Disposes only the transport. The CA client is not disposed here.
        /// </summary>
        public void Dispose() { _http.Dispose(); }

        /// <summary>
        /// Performs the full CA login and returns the certificate that was used. Order matters:
        /// pick exactly one approved certificate, verify its PIN, read the CSRF token, ask the
        /// platform whether that certificate may log in, submit, then confirm the session on
        /// /index.
        /// </summary>
        internal SelsarixCaCertificate Login(string company, string orgCode)
        {
            // Local certificates are matched to the bidding company and organisation code. With
            // none found, the method fails before any network call.
            var candidates = _ca.CompanyCandidates(company, orgCode);
            if (candidates.Count == 0)
            {
                throw new SelsarixException("login", "LP_LOGIN_CA_NOT_FOUND", "没有与竞标企业一致的临平登录 CA。");
            }
            // The CA center reports which candidate OptionIds may log in, and exactly one
            // candidate must be on that list.
            var allowed = PlatformAllowed(candidates);
            _certificate = SelectUniqueLoginCertificate(candidates, allowed);
            // The PIN is checked against the chosen certificate before the platform is contacted,
            // so a wrong PIN stops the login early.
            _ca.VerifyPin(_certificate, _pin);
            // Loaded as a browser navigation rather than an AJAX call because it is the first page
            // of the session.
            var loginPage = Get("/toplogin", null, "/", true);
            EnsureSuccess(loginPage, "LP_LOGIN_PAGE_FAILED", "读取临平登录页失败");
            // The token is looked for first as a JavaScript variable, then as a hidden input. With
            // neither present, login cannot continue.
            _csrf = JavaScriptString(loginPage.Text, "CSRFToken", false);
            if (_csrf.Length == 0) _csrf = InputValue(loginPage.Text, "CSRFToken");
            if (_csrf.Length == 0)
            {
                throw new SelsarixException("login", "LP_LOGIN_CSRF_MISSING", "临平登录页缺少 CSRFToken。");
            }
            // The eligibility check posts the certificate OptionId. The JSON must contain
            // data.canLogin set to true.
            var check = JsonObject(PostForm("/check/login", new Dictionary<string, string> { { "caNo", _certificate.OptionId }, { "systemCode", "lp" }, { "CSRFToken", _csrf } }, "/toplogin"), "LP_LOGIN_CHECK_INVALID", "临平登录资格响应无效");
            if (!SelsarixValues.Boolean(SelsarixValues.Dictionary(check, "data"), "canLogin"))
            {
                throw new SelsarixException("login", "LP_LOGIN_NOT_ALLOWED", "临平平台不允许当前 CA 登录。");
            }
            // The login response body must be the word success, optionally quoted, in any case.
            // Anything else means no session was created.
            var login = PostForm("/submitCAlogin", new Dictionary<string, string> {
                { "CAname", _certificate.OptionId }, { "CApassword", "password" }, { "CSRFToken", _csrf } }, "/toplogin");
            EnsureSuccess(login, "LP_LOGIN_SUBMIT_FAILED", "提交临平 CA 登录失败");
            if (!string.Equals((login.Text ?? "").Trim().Trim('"'), "success", StringComparison.OrdinalIgnoreCase))
            {
                throw new SelsarixException("login", "LP_LOGIN_REJECTED", "临平平台未建立登录会话。");
            }
            // Confirms that the session holds. If /index redirects to a path containing toplogin,
            // or still shows the login form action, the session was not saved.
            var index = Get("/index", null, "/toplogin", true);
            EnsureSuccess(index, "LP_LOGIN_SESSION_FAILED", "验证临平登录会话失败");
            if (index.FinalUri != null && index.FinalUri.AbsolutePath.IndexOf("toplogin", StringComparison.OrdinalIgnoreCase) >= 0 ||
                index.Text.IndexOf("submitCAlogin", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new SelsarixException("login", "LP_LOGIN_SESSION_FAILED", "临平平台未保存登录会话。");
            }
            // The index page may issue a fresh token. The old one is kept when none is found.
            var csrf = JavaScriptString(index.Text, "CSRFToken", false);
            if (csrf.Length > 0) _csrf = csrf;
            return _certificate;
        }

        /// <summary>
        /// Downloads the single tender file of a project into outputDirectory, then tries to move
        /// the process past the tender-documents node. It registers for the project first when the
        /// announcement offers only registration.
        /// </summary>
        internal SelsarixTenderDownload DownloadTender(string projectNumber, string outputDirectory)
        {
            var project = SearchProject(projectNumber);
            var participationChanged = false;
            // A project offering only registration is registered, then searched again so Action
            // reflects the new state. The second search must report enter_process.
            if (project.Action == "participate")
            {
                Participate(project);
                participationChanged = true;
                project = SearchProject(projectNumber);
            }
            if (project.Action != "enter_process")
            {
                throw new SelsarixException("tender", "LP_PROJECT_PROCESS_UNAVAILABLE", "当前临平项目流程不可进入。");
            }
            string tenderPath;
            // The process page must link the tender-view node for this project. Its node id
            // becomes djLczjdId on the view request.
            if (!ParseProcessNodes(ProcessPage(project), project.ProjectId).TryGetValue("/jy/zbgghzbwj/zbgghzbwjTbrView", out tenderPath))
            {
                throw new SelsarixException("tender", "LP_TENDER_NODE_UNAVAILABLE", "当前临平流程未开放招标文件节点。");
            }
            var tenderView = Get("/jy/zbgghzbwj/zbgghzbwjTbrView", new Dictionary<string, string> {
                { "djLczjdId", tenderPath }, { "zbxmId", project.ProjectId }, { "CSRFToken", _csrf } }, "/index", false).Text ?? "";
            // Captures a title ending in .zbwj, followed within 1500 characters by a downLoad call
            // with two 32-hex ids. Group 2 is the attachment id and group 3 is the section id.
            var attachment = Regex.Match(tenderView,
                "title=['\"]([^'\"]+\\.zbwj)['\"][\\s\\S]{0,1500}?downLoad\\(['\"]([A-F0-9]{32})['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]\\)",
                RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            // Exactly one attachment is required. A successful NextMatch means a second candidate
            // exists.
            if (!attachment.Success || attachment.NextMatch().Success)
            {
                throw new SelsarixException("tender", "LP_TENDER_FILE_NOT_UNIQUE", "临平招标文件附件不存在或不唯一。");
            }
            // GetFileName keeps only the last path segment of the page title before it is used as
            // a local name.
            var fileName = Path.GetFileName(attachment.Groups[1].Value);
            var attachmentId = attachment.Groups[2].Value.ToUpperInvariant();
            var sectionId = attachment.Groups[3].Value.ToUpperInvariant();
            // The section id inside the download call must be this project's section, so a file
            // belonging to another section is never saved.
            if (!string.Equals(sectionId, project.SectionId, StringComparison.OrdinalIgnoreCase))
            {
                throw new SelsarixException("tender", "LP_TENDER_SECTION_MISMATCH", "临平招标文件附件不属于当前标段。");
            }
            // The permission check sends the ids in the query and the token in the form body. It
            // passes on a boolean-like body or on a JSON object whose jg is true.
            var permission = PostForm("/jy/zbwj/downLoadZbwjPd", new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbgghzbwj/zbgghzbwjTbrView", new Dictionary<string, string> {
                { "bdId", sectionId }, { "fjId", attachmentId } });
            if (!JsonBoolean(permission.Text) && !SelsarixValues.Boolean(TryJsonObject(permission.Text), "jg"))
            {
                throw new SelsarixException("tender", "LP_TENDER_DOWNLOAD_DENIED", "临平平台不允许下载当前招标文件。");
            }
            // The platform must report that the attachment exists, as a boolean-like body, before
            // the download is attempted.
            var exists = Get("/upload/isCheckFileExit/" + attachmentId, new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbgghzbwj/zbgghzbwjTbrView", false);
            if (!JsonBoolean(exists.Text))
            {
                throw new SelsarixException("tender", "LP_TENDER_FILE_UNAVAILABLE", "临平招标文件不存在或不可用。");
            }
            var file = DownloadTenderBytes(attachmentId, sectionId, "/jy/zbgghzbwj/zbgghzbwjTbrView");
            // A valid tender file is a ZIP: at least 4 bytes starting with 0x50 0x4B ("PK"), and
            // not served as text/html, which would be an error or login page.
            if (file.Bytes == null || file.Bytes.Length < 4 || file.Bytes[0] != 0x50 || file.Bytes[1] != 0x4B || file.ContentType.IndexOf("text/html", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new SelsarixException("tender", "LP_TENDER_DOWNLOAD_INVALID", "临平下载接口未返回有效的 ZIP 招标文件。");
            }
            Directory.CreateDirectory(outputDirectory);
            // Adds the .zbwj extension when the page title lacks it, then makes the name safe for
            // the file system.
            if (!fileName.EndsWith(".zbwj", StringComparison.OrdinalIgnoreCase)) fileName += ".zbwj";
            var target = Path.Combine(outputDirectory, SelsarixValues.SafeFileName(fileName));
            // The bytes go to a uniquely named temporary file beside the target first, so an
            // interrupted write never leaves a truncated file under the final name.
            var temporaryTarget = target + ".tmp." + Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllBytes(temporaryTarget, file.Bytes);
                // The old target is deleted before the move, so an existing file is replaced
                // instead of making File.Move fail.
                if (File.Exists(target)) File.Delete(target);
                File.Move(temporaryTarget, target);
            }
            finally
            {
                // Removes the temporary file if the move did not happen. Cleanup errors are
                // swallowed so they cannot replace the original exception.
                try
                {
                    if (File.Exists(temporaryTarget)) File.Delete(temporaryTarget);
                }
                catch
                {
                }
            }
            // Advance returns false when the process had already moved past this node. That value
            // is reported as AdvancedToClarification.
            var advanced = Advance(project, "tender_documents");
            return new SelsarixTenderDownload { Project = project, Certificate = _certificate, FilePath = target, AttachmentId = attachmentId, ParticipationChanged = participationChanged, AdvancedToClarification = advanced };
        }

        /// <summary>
        /// Downloads the tender bytes with up to three attempts and no delay between them. A 2xx
        /// response is returned. Statuses 408, 429 and 500 or above, and transport exceptions, are
        /// retried. Any other status throws at once. Example: 503, 503, 200 returns the third
        /// response, while a 404 fails on the first attempt.
        /// </summary>
        private SelsarixHttpResponse DownloadTenderBytes(string attachmentId, string sectionId, string referer)
        {
            SelsarixHttpResponse last = null;
            Exception last_error = null;
            for (var attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    var spec = SelsarixBrowserTransport.Ajax("GET",
                        BuildUri("/upload/downloadZbwj", new Dictionary<string, string> { { "id", attachmentId }, { "bdId", sectionId } }),
                        BaseUrl, Absolute(referer), null, null);
                    // Asks for binary content and drops the AJAX marker header so the request
                    // looks like a plain file download.
                    spec.Headers["Accept"] = "application/octet-stream,*/*";
                    spec.Headers.Remove("X-Requested-With");
                    last = _http.Send(spec);
                    // Statuses in the 300s fall through to the non-retryable branch below, because
                    // only 408, 429 and 5xx are retried.
                    if (last.StatusCode >= 200 && last.StatusCode < 300) return last;
                    if (last.StatusCode != 408 && last.StatusCode != 429 && last.StatusCode < 500)
                    {
                        throw new SelsarixException("tender", "LP_TENDER_DOWNLOAD_HTTP_FAILED",
                            "临平招标文件下载返回 HTTP " + last.StatusCode + "，该状态不允许重试。");
                    }
                }
                catch (SelsarixException) { throw; }
                catch (Exception failure) { last_error = failure; }
                // Logs the attempt number and last status, which is 0 when no response was
                // received yet.
                SelsarixLogger.Warn("临平招标文件下载重试。attempt=" + attempt + "/3, status=" + (last == null ? 0 : last.StatusCode));
            }
            // The last transport exception, if any, is attached as the inner exception. It is null
            // when every failure was a retryable status.
            throw new SelsarixException("tender", "LP_TENDER_DOWNLOAD_RETRY_EXHAUSTED",
                "临平招标文件下载在三次可重试错误后仍未成功。", last_error);
        }

        /// <summary>
        /// Counts clarification entries of a project whose current node is response_file. The entry
        /// page's cqxgLx value, 1, 2 or 3, selects which list endpoint to post to. Any other value
        /// is rejected.
        /// </summary>
        internal SelsarixClarification CheckClarification(string projectNumber)
        {
            var project = SearchProject(projectNumber);
            var processPage = ProcessPage(project);
            var state = ParseProcessState(processPage, project.ProjectId);
            // The check applies only once the bidder is at the response-file node. Earlier or
            // later nodes throw.
            if (!string.Equals(state.NodeKey, "response_file", StringComparison.Ordinal))
            {
                throw new SelsarixException("clarification", "LP_WRONG_PROCESS_NODE",
                    "The scheduled clarification check requires the response-file node; current=" + state.NodeKey + ".");
            }
            string path;
            if (!ParseProcessNodes(processPage, project.ProjectId).TryGetValue("/jy/zbwjcqxg/tbrZbwjTyhzList", out path))
            {
                throw new SelsarixException("clarification", "LP_CLARIFICATION_NODE_UNAVAILABLE", "当前临平流程未开放澄清节点。");
            }
            var entry = Get("/jy/zbwjcqxg/tbrZbwjTyhzList", new Dictionary<string, string> { { "djLczjdId", path }, { "zbxmId", project.ProjectId }, { "CSRFToken", _csrf } }, "/index", false);
            var clarificationType = JavaScriptString(entry.Text, "cqxgLx", true);
            var payloadPath = clarificationType == "1" ? "/jy/zgyswjcqxg/tbrZgyswjTyhzDate" :
                clarificationType == "2" ? "/jy/zbwjcqxg/tbrZbwjTyhzDate" :
                clarificationType == "3" ? "/jy/zbhxrgscqxg/tbrZbhxrgsTyhzDate" : "";
            if (payloadPath.Length == 0)
            {
                throw new SelsarixException("clarification", "LP_CLARIFICATION_TYPE_UNSUPPORTED", "临平澄清类型不受支持。");
            }
            var response = PostForm(payloadPath, new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbwjcqxg/tbrZbwjTyhzList");
            // The JSON must be an object. ParseClarificationPayload then requires its cqxg and
            // tyhz HTML fields.
            var result = ParseClarificationPayload(JsonObject(response, "LP_CLARIFICATION_RESPONSE_INVALID", "临平澄清列表响应无效"));
            result.Project = project;
            result.Current = state;
            return result;
        }

        /// <summary>
        /// Reads only the cqxg HTML, but both cqxg and tyhz must be present as strings. Count is
        /// the number of table rows left with real text. FileNames are distinct names with a
        /// document or archive extension, and HasFile is also true when the HTML calls a
        /// download-style function. AdvancedToResponse is always false here.
        /// </summary>
        internal static SelsarixClarification ParseClarificationPayload(IDictionary<string, object> result)
        {
            object cqxg;
            object tyhz;
            if (result == null || !SelsarixValues.TryGet(result, "cqxg", out cqxg) ||
                !SelsarixValues.TryGet(result, "tyhz", out tyhz) || !(cqxg is string) || !(tyhz is string))
            {
                throw new SelsarixException("clarification", "LP_CLARIFICATION_RESPONSE_INVALID",
                    "The Selsarix clarification response omitted the cqxg or tyhz HTML field.");
            }

            var section = (string)cqxg;
            // Rows containing any of these placeholder texts are an empty-list notice, not a
            // clarification.
            var emptyMarkers = new[] { "无符合条件的信息", "暂无数据", "没有符合条件的信息" };
            // Each <tr> block is one candidate row. Rows tagged noDate are dropped before their
            // text is stripped.
            var rows = Regex.Matches(section, "<tr\\b[\\s\\S]*?</tr>", RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Where(match => match.Value.IndexOf("noDate", StringComparison.OrdinalIgnoreCase) < 0)
                .Select(match => StripHtml(match.Value))
                .Where(value => value.Length > 0 && !emptyMarkers.Any(marker => value.IndexOf(marker, StringComparison.Ordinal) >= 0))
                .ToArray();
            // File names are searched in the stripped text. Example: "说明.pdf 附件.PDF 说明.pdf" gives
            // two names, because duplicates are removed case-insensitively.
            var fileNames = Regex.Matches(StripHtml(section), @"[^\s<>""']+\.(?:pdf|docx?|xlsx?|zbwj|zip|rar)", RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(match => match.Value)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            var hasFile = fileNames.Length > 0 ||
                Regex.IsMatch(section, @"\b(?:xzxgfj|downloadfjFile|download)\s*\(", RegexOptions.IgnoreCase);
            return new SelsarixClarification
            {
                HasClarification = rows.Length > 0,
                HasFile = hasFile,
                Count = rows.Length,
                FileNames = fileNames,
                AdvancedToResponse = false
            };
        }

        /// <summary>
        /// Finds the project in the opening list and returns its entry URL. Two query fields are
        /// tried, and hits are merged by row id, so the same row found twice counts once. Exactly
        /// one row must match, and the platform must allow entry.
        /// </summary>
        internal SelsarixOpeningResult EnterOpening(string projectNumber)
        {
            var rows = new Dictionary<string, SelsarixOpeningResult>(StringComparer.OrdinalIgnoreCase);
            foreach (var field in new[] { "search_xmbh", "search_zbxmbh" })
            {
                var response = Get("/jy/zbxm/kkbxmData", new Dictionary<string, string> { { field, projectNumber }, { "CSRFToken", _csrf } }, "/jy/zbxm/kkbxmList", false);
                XDocument document;
                try { document = XDocument.Parse(response.Text); }
                catch (Exception failure) { throw new SelsarixException("opening", "LP_OPENING_LIST_INVALID", "临平开标列表响应无效。", failure); }
                foreach (var row in document.Descendants("row"))
                {
                    var cells = row.Elements("cell").Select(cell => StripHtml(cell.Value)).ToArray();
                    // Rows with fewer than 14 cells are skipped because cells up to index 12 are
                    // read.
                    if (cells.Length < 14) continue;
                    // Cells 2 and 4 must equal the number exactly, while cells 1 and 3 only have
                    // to contain it.
                    if (cells[2] != projectNumber && cells[4] != projectNumber && !cells[1].Contains(projectNumber) && !cells[3].Contains(projectNumber)) continue;
                    // A row without an id attribute is keyed by the empty string, so several such
                    // rows collapse into one entry.
                    var rowId = Convert.ToString(row.Attribute("id") == null ? "" : row.Attribute("id").Value).Trim();
                    rows[rowId] = new SelsarixOpeningResult { Matched = true, RowId = rowId, ProjectName = cells[1], ProjectNumber = cells[2], OpeningAt = cells[7], Status = cells[12] };
                }
            }
            // Zero rows and several rows give different error codes, so the caller can tell "not
            // found" from "ambiguous".
            if (rows.Count != 1) throw new SelsarixException("opening", rows.Count == 0 ? "LP_OPENING_PROJECT_NOT_FOUND" : "LP_OPENING_PROJECT_AMBIGUOUS", rows.Count == 0 ? "未找到临平开标项目。" : "临平开标项目匹配结果不唯一。");

            var result = rows.Values.Single();
            var data = JsonObject(PostForm("/jy/zbxm/kkbxmpd/" + result.RowId, new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbxm/kkbxmList"), "LP_OPENING_ENTRY_INVALID", "临平开标入口响应无效");
            // sfkjr must be true before the opening URL is read.
            if (!SelsarixValues.Boolean(data, "sfkjr")) throw new SelsarixException("opening", "LP_OPENING_ENTRY_DENIED", "临平平台不允许进入当前开标项目。");

            Uri uri;
            // The address is taken through SelsarixValues.First from kbbxmdz and kbxtdz, in that
            // order.
            var openingUrl = SelsarixValues.First(SelsarixValues.String(data, "kbbxmdz"), SelsarixValues.String(data, "kbxtdz"));
            // Only absolute http or https URLs are accepted. Relative paths or other schemes
            // throw.
            if (!Uri.TryCreate(openingUrl, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)) throw new SelsarixException("opening", "LP_OPENING_URL_INVALID", "临平开标入口不是可信 HTTP(S) 地址。");
            result.OpeningUrl = uri.AbsoluteUri;
            return result;
        }

        /// <summary>
        /// Registers the bidder for the project's section. The qualification check must return a
        /// boolean-like body, and the registration JSON must carry tags equal to "hytg".
        /// </summary>
        private void Participate(SelsarixProject project)
        {
            var qualification = PostForm("/jy/zbgg/sfyzz/" + project.SectionId, new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbgg/zbggBm/" + project.AnnouncementId);
            if (!JsonBoolean(qualification.Text))
            {
                throw new SelsarixException("participation", "LP_PARTICIPATION_QUALIFICATION_REJECTED", "企业资质不符合临平项目要求或尚未审核通过。");
            }
            var registration = JsonObject(PostForm("/jy/tbbm/bm/" + project.SectionId, new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbgg/zbggBm/" + project.AnnouncementId), "LP_PARTICIPATION_RESPONSE_INVALID", "临平报名响应无效");
            if (SelsarixValues.String(registration, "tags") != "hytg")
            {
                throw new SelsarixException("participation", "LP_PARTICIPATION_REJECTED", "临平平台未接受投标报名。");
            }
        }

        /// <summary>
        /// Resolves a project number to announcement, project and section ids and decides the next
        /// Action. Action is enter_process when a jrlc call names the project or section,
        /// participate when a bm call names the section, and unavailable otherwise.
        /// </summary>
        private SelsarixProject SearchProject(string projectNumber)
        {
            SelsarixValues.Require(projectNumber, "source_project_id");
            var response = Get("/jy/zbgg/zbggdata", new Dictionary<string, string> { { "search_gjz", projectNumber }, { "CSRFToken", _csrf } }, "/jy/zbgg/zbggList", false);
            XDocument document;
            try { document = XDocument.Parse(response.Text); } catch (Exception failure) { throw new SelsarixException("project", "LP_PROJECT_LIST_INVALID", "临平招标公告列表响应无效。", failure); }
            // Cell 4 must equal the project number exactly and cell 2 holds the name. The row id,
            // trimmed and upper-cased, is the announcement id.
            var projects = document.Descendants("row").Select(row => new { Row = row, Cells = row.Elements("cell").Select(cell => StripHtml(cell.Value)).ToArray() }).Where(item => item.Cells.Length >= 5 && item.Cells[4] == projectNumber).Select(item => new SelsarixProject { ProjectNumber = item.Cells[4], ProjectName = item.Cells[2], AnnouncementId = Convert.ToString(item.Row.Attribute("id") == null ? "" : item.Row.Attribute("id").Value).Trim().ToUpperInvariant() }).ToList();
            if (projects.Count == 0) throw new SelsarixException("project", "LP_PROJECT_NOT_FOUND", "未在临平招标公告中找到指定项目。");
            // One match with a non-32-hex id is also reported as ambiguous.
            if (projects.Count != 1 || !OpaqueId.IsMatch(projects[0].AnnouncementId)) throw new SelsarixException("project", "LP_PROJECT_AMBIGUOUS", "临平招标公告搜索结果不唯一。");

            var project = projects[0];
            var announcement = Get("/jy/zbgg/zbggBm/" + project.AnnouncementId, new Dictionary<string, string> { { "CSRFToken", _csrf } }, "/jy/zbgg/zbggList", false);
            // zbxmId is required. A missing variable throws a parse error.
            project.ProjectId = JavaScriptString(announcement.Text, "zbxmId", true).ToUpperInvariant();
            var sectionIds = new List<string>();
            // The section id is collected from the first argument of these calls, taking the text
            // before any '+'. Example: bm('ABC…+1') yields 'ABC…'. Values that are not 32 hex
            // characters or equal the project id are ignored, and duplicates are kept once.
            foreach (var function in new[] { "bm", "seeBd", "zjlht", "hflht", "jrlc" })
            {
                foreach (var args in CallArguments(announcement.Text, function))
                {
                    var value = args.Length == 0 ? "" : args[0].Split('+')[0].ToUpperInvariant();
                    if (OpaqueId.IsMatch(value) && value != project.ProjectId && !sectionIds.Contains(value)) sectionIds.Add(value);
                }
            }
            // Zero or several section ids stop the workflow, because every later request is scoped
            // to one section.
            if (sectionIds.Count != 1) throw new SelsarixException("project", "LP_SECTION_NOT_UNIQUE", "临平项目未暴露唯一标段。");
            project.SectionId = sectionIds[0];
            var entered = CallArguments(announcement.Text, "jrlc").Any(args => args.Length != 0 && (args[0].Split('+')[0].Equals(project.ProjectId, StringComparison.OrdinalIgnoreCase) || args[0].Split('+')[0].Equals(project.SectionId, StringComparison.OrdinalIgnoreCase)));
            var registered = CallArguments(announcement.Text, "bm").Any(args => args.Length != 0 && args[0].Split('+')[0].Equals(project.SectionId, StringComparison.OrdinalIgnoreCase));
            project.Participated = entered;
            project.Action = entered ? "enter_process" : registered ? "participate" : "unavailable";
            return project;
        }

        /// <summary>
        /// Loads the process page. Role is sent as js and is empty when unset. Every node-state
        /// check parses this page.
        /// </summary>
        private string ProcessPage(SelsarixProject project) { return Get("/lc/lczjd/getjylcProcess", new Dictionary<string, string> { { "zbxmId", project.ProjectId }, { "js", project.Role ?? "" }, { "CSRFToken", _csrf } }, "/index", false).Text; }

        /// <summary>
        /// Moves the process one step past expectedNode. Returns true when it advanced, false when
        /// the current node already lies one step further, and throws for any other node. Example:
        /// expected "tender_documents" with current "response_file" returns false without a
        /// request.
        /// </summary>
        private bool Advance(SelsarixProject project, string expectedNode)
        {
            var state = ParseProcessState(ProcessPage(project), project.ProjectId);
            if (state.NodeKey != expectedNode)
            {
                // "Lawful" is the node right after the expected one. For tender_documents,
                // response_file is also accepted because the process may already be two steps on.
                var lawful = expectedNode == "tender_documents" ? "clarifications" : "response_file";
                if (state.NodeKey == lawful || expectedNode == "tender_documents" && state.NodeKey == "response_file") return false;
                throw new SelsarixException("flow", "LP_WRONG_PROCESS_NODE", "临平流程节点与当前任务不匹配：" + state.NodeKey + "。");
            }
            // Posts to the advance path configured for the current node in Nodes.
            var next = PostForm(Nodes[state.Path][2], new Dictionary<string, string> { { "CSRFToken", _csrf } }, state.Path);
            var result = JsonObject(next, "LP_NEXT_STEP_RESPONSE_INVALID", "临平下一步响应无效");
            // An empty or missing reloadUrl means the platform refused to advance.
            if (SelsarixValues.String(result, "reloadUrl").Length == 0) throw new SelsarixException("flow", "LP_NEXT_STEP_REJECTED", "临平平台未接受流程下一步。");
            // The process page is read again. An unchanged node id means the advance did not take
            // effect even though the post returned.
            if (ParseProcessState(ProcessPage(project), project.ProjectId).NodeId == state.NodeId) throw new SelsarixException("flow", "LP_NEXT_STEP_NOT_CHANGED", "临平流程下一步后节点未变化。");
            return true;
        }

        /// <summary>
        /// Asks the CA center, as a JSONP request from the login page, which candidate certificates
        /// the platform accepts. Returns their OptionIds.
        /// </summary>
        internal IList<string> PlatformAllowed(IList<SelsarixCaCertificate> candidates)
        {
            var callback = "selsarix_ca_filter";
            var uri = PlatformFilterUri(candidates, callback);
            var spec = SelsarixBrowserTransport.Ajax("GET", uri, BaseUrl, "https://lxyg.lpqfpt.cn/toplogin", null, null);
            spec.Headers["Accept"] = "application/javascript, text/javascript, */*; q=0.01";
            // The JSONP call is sent without the AJAX marker header and with a script Accept type,
            // as a script tag would send it.
            spec.Headers.Remove("X-Requested-With");
            var response = _http.Send(spec);
            EnsureSuccess(response, "LP_LOGIN_CA_FILTER_HTTP_FAILED", "读取临平 CA 筛选接口失败");
            return ParsePlatformAllowed(response.Text, callback);
        }

        /// <summary>
        /// Builds the CA-filter URL. OptionIds are joined with commas, null candidates become empty
        /// entries, and the whole list is escaped. Example: ids A and B give caNo=A%2CB.
        /// </summary>
        internal static Uri PlatformFilterUri(IList<SelsarixCaCertificate> candidates, string callback)
        {
            var query = "?caNo=" + Uri.EscapeDataString(string.Join(",", (candidates ?? new SelsarixCaCertificate[0]).Select(item => item == null ? "" : item.OptionId))) +
                "&systemCode=lp&callback=" + Uri.EscapeDataString(callback ?? "");
            return new Uri("https://ca.zhaotx.cn/api/v1/ca-center/verify/ca" + query);
        }

        /// <summary>
        /// Unwraps a JSONP body of the form name({...}) or name({...}); where the name is either
        /// the given callback or the literal "callback". Then requires code "200" and a data array,
        /// and returns its non-blank entries as strings.
        /// </summary>
        internal static IList<string> ParsePlatformAllowed(string responseText, string callback)
        {
            var body = (responseText ?? "").Trim();
            var wrapper = Regex.Match(body, "^(?:" + callback + "|callback)\\s*\\(\\s*(\\{[\\s\\S]*\\})\\s*\\)\\s*;?$",
                RegexOptions.CultureInvariant);
            if (!wrapper.Success)
            {
                throw new SelsarixException("login", "LP_LOGIN_CA_FILTER_INVALID", "临平 CA 筛选接口响应无效。");
            }
            var result = TryJsonObject(wrapper.Groups[1].Value);
            if (SelsarixValues.String(result, "code") != "200")
            {
                throw new SelsarixException("login", "LP_LOGIN_CA_FILTER_REJECTED", "临平 CA 筛选接口拒绝请求。");
            }
            object data;
            // A string would also pass the IList-free checks below, so it is excluded explicitly.
            // data must be a real JSON array.
            if (!SelsarixValues.TryGet(result, "data", out data) || !(data is IList) || data is string)
            {
                throw new SelsarixException("login", "LP_LOGIN_CA_FILTER_INVALID", "临平 CA 筛选接口 data 不是数组。");
            }
            return SelsarixValues.Array(result, "data").Select(value => Convert.ToString(value)).Where(value => !string.IsNullOrWhiteSpace(value)).ToList();
        }

        /// <summary>
        /// Keeps only candidates whose OptionId is on the approved list, compared ordinally.
        /// Exactly one must remain, because with several the code refuses to pick one by
        /// enumeration order.
        /// </summary>
        internal static SelsarixCaCertificate SelectUniqueLoginCertificate(
            IList<SelsarixCaCertificate> candidates, IList<string> allowed)
        {
            var approved = new HashSet<string>(allowed ?? new string[0], StringComparer.Ordinal);
            var selected = (candidates ?? new SelsarixCaCertificate[0])
                .Where(item => item != null && approved.Contains(item.OptionId))
                .ToList();
            if (selected.Count == 0)
            {
                throw new SelsarixException("login", "LP_LOGIN_CA_REJECTED", "临平平台未批准当前插入的 CA 登录。");
            }
            if (selected.Count > 1)
            {
                throw new SelsarixException("login", "LP_LOGIN_CA_AMBIGUOUS", "临平平台批准了多个 CA，禁止按枚举顺序登录。");
            }
            return selected[0];
        }

        /// <summary>
        /// GET helper. navigation selects browser-navigation headers instead of AJAX ones, and
        /// accept, when given, overrides the Accept header. Statuses 200 to 399 pass EnsureSuccess,
        /// so a redirect response is returned, not thrown.
        /// </summary>
        private SelsarixHttpResponse Get(string path, IDictionary<string, string> query, string referer, bool navigation, string accept = null)
        {
            var uri = BuildUri(path, query);
            var spec = navigation ? SelsarixBrowserTransport.Navigation("GET", uri, Absolute(referer), null, null) :
                SelsarixBrowserTransport.Ajax("GET", uri, BaseUrl, Absolute(referer), null, null);
            if (!string.IsNullOrWhiteSpace(accept)) spec.Headers["Accept"] = accept;
            var response = _http.Send(spec); EnsureSuccess(response, "LP_HTTP_GET_FAILED", "临平页面请求失败"); return response;
        }

        /// <summary>
        /// POST helper. The form is URL-encoded as the body, and the optional query is appended to
        /// the URL. The same status rule as Get applies.
        /// </summary>
        private SelsarixHttpResponse PostForm(string path, IDictionary<string, string> form, string referer, IDictionary<string, string> query = null)
        {
            var spec = SelsarixBrowserTransport.Ajax("POST", BuildUri(path, query), BaseUrl, Absolute(referer), SelsarixBrowserTransport.Form(form), "application/x-www-form-urlencoded; charset=UTF-8");
            var response = _http.Send(spec); EnsureSuccess(response, "LP_HTTP_POST_FAILED", "临平接口请求失败"); return response;
        }
        /// <summary>
        /// Appends escaped key=value pairs in dictionary order, with no '?' when there are none.
        /// Example: "/x" with {a:"1 2"} gives BaseUrl + "/x?a=1%202". Null values become empty.
        /// </summary>
        private static Uri BuildUri(string path, IDictionary<string, string> query)
        {
            var pairs = (query ?? new Dictionary<string, string>()).Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? ""));
            return new Uri(BaseUrl + path + (string.Join("&", pairs).Length == 0 ? "" : "?" + string.Join("&", pairs)));
        }
        /// <summary>
        /// Referers starting with "http" are kept as given. Other paths are prefixed with BaseUrl.
        /// </summary>
        private static string Absolute(string path) { return path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : BaseUrl + path; }
        /// <summary>
        /// Throws for a null response or a status outside 200–399. The message carries the status,
        /// or 0 for a missing response.
        /// </summary>
        private static void EnsureSuccess(SelsarixHttpResponse response, string code, string message)
        {
            if (response == null || response.StatusCode < 200 || response.StatusCode >= 400) throw new SelsarixException("http", code, message + "，HTTP " + (response == null ? 0 : response.StatusCode) + "。");
        }
        /// <summary>
        /// Like TryJsonObject, but throws with the caller's code when the body is not a JSON
        /// object.
        /// </summary>
        private static IDictionary<string, object> JsonObject(SelsarixHttpResponse response, string code, string message)
        {
            var result = TryJsonObject(response == null ? "" : response.Text);
            if (result == null) throw new SelsarixException("http", code, message + "。");
            return result;
        }
        /// <summary>
        /// Returns null on a parse failure and for JSON that is not an object, such as an array or
        /// a bare true.
        /// </summary>
        private static IDictionary<string, object> TryJsonObject(string text)
        {
            try { return new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(text ?? "") as IDictionary<string, object>; }
            catch { return null; }
        }
        /// <summary>
        /// Trims whitespace and then double quotes. "1", "true" and "success" in any case count as
        /// true. Example: "\"TRUE\"" is true, while "0" or an empty body is false.
        /// </summary>
        private static bool JsonBoolean(string value) { value = (value ?? "").Trim().Trim('"'); return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "success", StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Reads the first name = 'value' or name = "value" assignment, with optional var, and
        /// returns it HTML-decoded and trimmed. The value cannot contain quotes. A missing variable
        /// returns "" unless required, in which case it throws.
        /// </summary>
        private static string JavaScriptString(string source, string name, bool required)
        {
            var match = Regex.Match(source ?? "", "\\b(?:var\\s+)?" + Regex.Escape(name) + "\\s*=\\s*['\"]([^'\"]*)['\"]", RegexOptions.IgnoreCase);
            if (!match.Success && required) throw new SelsarixException("parse", "LP_PAGE_CONTEXT_INVALID", "临平页面缺少变量：" + name + "。");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value).Trim() : "";
        }
        /// <summary>
        /// Matches an &lt;input&gt; whose name attribute comes before a non-empty value attribute.
        /// Other attribute orders return "".
        /// </summary>
        private static string InputValue(string source, string name)
        {
            var match = Regex.Match(source ?? "", "<input[^>]+name=['\"]" + Regex.Escape(name) + "['\"][^>]+value=['\"]([^'\"]+)", RegexOptions.IgnoreCase);
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value).Trim() : "";
        }
        /// <summary>
        /// Yields, for each call function(...) in the source, its quoted string arguments in order.
        /// Unquoted arguments are skipped. Example: bm('A', "B", 3) yields ["A","B"]. Arguments
        /// containing ')' end the match early.
        /// </summary>
        private static IEnumerable<string[]> CallArguments(string source, string function)
        {
            foreach (Match match in Regex.Matches(source ?? "", "\\b" + Regex.Escape(function) + "\\s*\\(([^)]*)\\)", RegexOptions.IgnoreCase))
                yield return Regex.Matches(match.Groups[1].Value, "['\"]([^'\"]*)['\"]").Cast<Match>().Select(item => item.Groups[1].Value).ToArray();
        }
        /// <summary>
        /// Maps each known node path to its node id from openlcjd(path, projectId, nodeId) links
        /// that belong to this project. Later links for the same path overwrite earlier ones, and
        /// node ids are upper-cased.
        /// </summary>
        private static IDictionary<string, string> ParseProcessNodes(string source, string projectId)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (Match match in Regex.Matches(source ?? "", "openlcjd\\(\\s*['\"]([^'\"]+)['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]", RegexOptions.IgnoreCase))
                if (match.Groups[2].Value.Equals(projectId, StringComparison.OrdinalIgnoreCase) && Nodes.ContainsKey(match.Groups[1].Value)) result[match.Groups[1].Value] = match.Groups[3].Value.ToUpperInvariant();
            return result;
        }
        /// <summary>
        /// Parses the current node from the process page's zbxmId, djLczjdId and currFwdz
        /// variables. It requires the page to belong to projectId, the node path to be known, and
        /// that node to be linked on the page with the same id.
        /// </summary>
        private static SelsarixProcessState ParseProcessState(string source, string projectId)
        {
            var detectedProject = JavaScriptString(source, "zbxmId", true).ToUpperInvariant();
            var nodeId = JavaScriptString(source, "djLczjdId", true).ToUpperInvariant();
            // currFwdz may carry a query string, and only the path before '?' is used as the Nodes
            // key.
            var path = JavaScriptString(source, "currFwdz", true).Split('?')[0];
            if (!detectedProject.Equals(projectId, StringComparison.OrdinalIgnoreCase) || !OpaqueId.IsMatch(nodeId) || !Nodes.ContainsKey(path))
                throw new SelsarixException("flow", "LP_PROCESS_CONTEXT_INVALID", "临平流程页不属于当前项目或节点不受支持。");
            string visibleId;
            if (!ParseProcessNodes(source, detectedProject).TryGetValue(path, out visibleId) || visibleId != nodeId)
                throw new SelsarixException("flow", "LP_PROCESS_NODE_NOT_VISIBLE", "临平当前流程节点未在项目页面中公开。");
            return new SelsarixProcessState { ProjectId = detectedProject, NodeId = nodeId, Path = path, NodeKey = Nodes[path][0], NodeName = Nodes[path][1] };
        }
        /// <summary>
        /// Replaces tags with spaces, decodes entities and collapses whitespace. Example:
        /// "&lt;td&gt;a&amp;amp;&lt;b&gt;b&lt;/b&gt;&lt;/td&gt;" becomes "a&amp; b".
        /// </summary>
        private static string StripHtml(string source) { return Regex.Replace(HttpUtility.HtmlDecode(Regex.Replace(source ?? "", "<[^>]+>", " ")), "\\s+", " ").Trim(); }

        /// <summary>
        /// Uploads and registers a response file. Steps: validate the file and contact, advance
        /// from clarifications if needed, check the deadline and extension, send the file in 5 MiB
        /// chunks that the server can skip, merge and version-check, register via createTbwj, then
        /// confirm on the reloaded grid that the new attachment is the only valid file before
        /// saving the receipt.
        /// </summary>
        internal SelsarixUploadResult UploadResponse(string projectNumber, string bidFile, string contact, string phone, string receiptDirectory)
        {
            bidFile = Path.GetFullPath(SelsarixValues.Require(bidFile, "bid-file"));
            if (!File.Exists(bidFile)) throw new SelsarixException("upload", "LP_BID_FILE_NOT_FOUND", "临平正式投标文件不存在。");
            var length = new FileInfo(bidFile).Length;
            // Both bounds are inclusive, so a file of exactly 512,000 bytes is accepted.
            if (length < UploadMinimumBytes || length > UploadMaximumBytes) throw new SelsarixException("upload", "LP_BID_FILE_SIZE_INVALID", "临平投标文件必须至少 500 KB 且不超过 500 MB。");
            // The contact is trimmed before measuring, so at most 6 characters remain after
            // trimming.
            if (string.IsNullOrWhiteSpace(contact) || contact.Trim().Length > 6) throw new SelsarixException("upload", "LP_CONTACT_INVALID", "临平投标联系人必填且不能超过 6 个字符。");
            // An 11-digit mobile number: a 1, then 3–9, then nine digits. Example: 13800000000
            // passes, 12800000000 fails.
            if (!Regex.IsMatch(phone ?? "", @"^1[3-9][0-9]{9}$")) throw new SelsarixException("upload", "LP_CONTACT_PHONE_INVALID", "临平联系方式必须是有效的 11 位手机号。");
            // The whole-file hash is the upload key (uniqueFileName/md5_val) shared by the chunk
            // check, chunk upload, merge and version check.
            var md5 = SelsarixValues.HashFile(bidFile, MD5.Create());
            var advancedToResponse = AdvanceToResponseFileIfNeeded(projectNumber);
            var context = ResponseContext(projectNumber);
            if (context.State.NodeKey != "response_file")
            {
                throw new SelsarixException("upload", "LP_WRONG_PROCESS_NODE", "临平上传任务要求处于投标文件节点。");
            }
            // Whether a valid response already exists decides the flag sent to the upload form. It
            // is evaluated again after upload, because the list may change meanwhile.
            var existing = SelectCurrentUpload(context);
            var replacingExisting = existing != null;
            // The deadline endpoint must answer msg "success". Its wjlx, when present, takes
            // precedence over the page's extension rule.
            var deadline = JsonObject(PostForm("/jy/tbwj/checkTbdjjzsj", new Dictionary<string, string> { { "bdId", context.Project.SectionId }, { "CSRFToken", _csrf } }, context.State.Path),
                "LP_UPLOAD_DEADLINE_RESPONSE_INVALID", "临平投标截止时间校验响应无效");
            if (SelsarixValues.String(deadline, "msg") != "success") throw new SelsarixException("upload", "LP_UPLOAD_DEADLINE_REJECTED", "临平平台拒绝当前时间上传投标文件。");
            var rule = SelsarixValues.First(SelsarixValues.String(deadline, "wjlx"), context.Extension);
            // Splits the rule on commas, semicolons, pipes or spaces and normalises each part.
            // Example: "*.PDF; zip" gives [".pdf", ".zip"]. An empty rule allows any extension.
            var allowed = Regex.Split(rule ?? "", "[,;|\\s]+").Where(value => value.Trim().Length > 0).Select(value => "." + value.Trim().TrimStart('*', '.').ToLowerInvariant()).ToArray();
            if (allowed.Length != 0 && !allowed.Contains(Path.GetExtension(bidFile).ToLowerInvariant())) throw new SelsarixException("upload", "LP_BID_FILE_EXTENSION_INVALID", "临平投标文件扩展名不符合当前项目要求。");

            // Ceiling division: 12,582,912 bytes gives (12,582,912 + 5,242,879) / 5,242,880 = 3
            // chunks. checked throws if the count overflowed int.
            var chunkCount = checked((int)((length + UploadChunkSize - 1L) / UploadChunkSize)); var uploaded = 0;
            // The same parameters feed the upload form request and the referer URL that later
            // chunk and merge calls send.
            var formParameters = new Dictionary<string, string>
            {
                {
                    "bdId",
                    context.Project.SectionId
                },
                {
                    "lx",
                    context.UploadType
                },
                {
                    "tcgs",
                    context.Layer
                },
                {
                    "fileNum",
                    context.FileLimit.ToString()
                },
                {
                    "wjlx",
                    rule ?? ""
                },
                {
                    "flag",
                    replacingExisting ? "true" : "false"
                }
            };
            // The upload form is loaded as a navigation. A token found on it replaces the session
            // token for every call that follows.
            var formPage = Get("/upload/tbwjUpload/", formParameters, context.State.Path, true);
            var formCsrfToken = JavaScriptString(formPage.Text, "CSRFToken", false);
            if (!string.IsNullOrWhiteSpace(formCsrfToken))
            {
                _csrf = formCsrfToken;
            }
            var formReferer = BuildUri("/upload/tbwjUpload/", formParameters).AbsoluteUri;
            using (var stream = File.OpenRead(bidFile))
            {
                for (var index = 0; index < chunkCount; index++)
                {
                    // Each chunk is the remaining bytes capped at 5 MiB, so only the last one can
                    // be shorter. The read loop fills it completely and throws if the file ends
                    // early.
                    var size = (int)Math.Min(UploadChunkSize, length - stream.Position); var chunk = new byte[size]; var offset = 0;
                    while (offset < size) { var read = stream.Read(chunk, offset, size - offset); if (read <= 0) throw new EndOfStreamException(); offset += read; }
                    // Chunk hash as lowercase hex without dashes, which the chunk check compares
                    // against.
                    string chunkMd5; using (var hasher = MD5.Create()) chunkMd5 = BitConverter.ToString(hasher.ComputeHash(chunk)).Replace("-", "").ToLowerInvariant();
                    var check = JsonObject(PostForm("/upload/checkFile", new Dictionary<string, string> { { "status", "chunkCheck" }, { "uniqueFileName", md5 }, { "chunkIndex", index.ToString() }, { "size", size.ToString() }, { "chunk_md5Mark", chunkMd5 }, { "CSRFToken", _csrf }, { "lx", context.UploadType }, { "sfqz", "0" } }, formReferer), "LP_UPLOAD_CHUNK_CHECK_INVALID", "临平上传分片检查响应无效");
                    // When state and msg are both true the server already holds this chunk, so it
                    // is skipped and not counted in uploaded.
                    if (SelsarixValues.Boolean(check, "state") && SelsarixValues.Boolean(check, "msg")) continue;
                    // Multipart fields describe the whole file: total size, whole-file hash and
                    // modification time in Unix milliseconds.
                    var form = new Dictionary<string, string> { { "CSRFToken", _csrf }, { "md5_val", md5 }, { "id", "WU_FILE_0" }, { "name", Path.GetFileName(bidFile) }, { "type", "application/octet-stream" }, { "lastModifiedDate", new DateTimeOffset(File.GetLastWriteTimeUtc(bidFile)).ToUnixTimeMilliseconds().ToString() }, { "size", length.ToString() } };
                    // chunks and chunk are sent only for multi-chunk uploads. A single-chunk
                    // upload omits them.
                    if (chunkCount > 1) { form["chunks"] = chunkCount.ToString(); form["chunk"] = index.ToString(); }
                    string boundary; var body = SelsarixBrowserTransport.Multipart(form, "file", Path.GetFileName(bidFile), "application/octet-stream", chunk, out boundary);
                    // The token is sent both in the query string and in the multipart form.
                    var spec = SelsarixBrowserTransport.Ajax("POST", new Uri("https://lxyg.lpqfpt.cn/upload/uploadFile?CSRFToken=" + Uri.EscapeDataString(_csrf)), BaseUrl, formReferer, body, boundary);
                    EnsureSuccess(_http.Send(spec), "LP_UPLOAD_CHUNK_FAILED", "临平投标文件分片上传失败"); uploaded++;
                }
            }
            // The merge sends chunks as the last chunk index. Example: 3 chunks send "2". The
            // result must have state true and a 32-hex id for the merged attachment.
            var merge = JsonObject(PostForm("/upload/checkFile", new Dictionary<string, string> { { "status", "chunksMerge" }, { "uniqueFileName", md5 }, { "name", Path.GetFileName(bidFile) }, { "chunks", (chunkCount - 1).ToString() }, { "CSRFToken", _csrf }, { "lx", context.UploadType }, { "sfqz", "0" } }, formReferer), "LP_UPLOAD_MERGE_INVALID", "临平上传合并响应无效");
            var attachmentId = SelsarixValues.String(merge, "id").ToUpperInvariant();
            if (!SelsarixValues.Boolean(merge, "state") || !Regex.IsMatch(attachmentId, "^[A-F0-9]{32}$")) throw new SelsarixException("upload", "LP_UPLOAD_MERGE_FAILED", "临平平台未正确合并投标文件分片。");
            // The platform must confirm, with a boolean-like body, that the file was built from
            // the latest tender document. Otherwise registration is not attempted.
            var version = Get("/upload/checkPMtbwjVersion", new Dictionary<string, string>
            {
                { "fileMd5", md5 },
                { "fileName", Path.GetFileName(bidFile) },
                { "bdId", context.Project.SectionId },
                { "CSRFToken", _csrf }
            }, formReferer, false);
            if (!JsonBoolean(version.Text))
            {
                throw new SelsarixException("upload", "LP_BID_VERSION_MISMATCH", "临平平台提示投标文件未采用最新招标文件制作，未执行登记。");
            }
            // The context is read again after the upload, so the retained-id list and the
            // replacement flag reflect the list as it is now.
            var freshContext = ResponseContext(projectNumber);
            var freshExisting = SelectCurrentUpload(freshContext);
            replacingExisting = freshExisting != null;
            // When replacing, the ids currently on the page plus the existing attachment id are
            // sent as sxfj.
            var retainedIds = replacingExisting ? ReplacementAttachmentIds(
                freshContext.CurrentFileIds, freshContext.SupersededFileIds, freshExisting.AttachmentId) : "";
            var saved = PostForm("/jy/tbwj/createTbwj", new Dictionary<string, string> { { "fjId", attachmentId }, { "bdId", context.Project.SectionId }, { "sxfj", retainedIds }, { "lxr", contact.Trim() }, { "lxdh", phone }, { "CSRFToken", _csrf } }, context.State.Path);
            // A body starting with '-' is a platform rejection code. Any other body is accepted
            // and then checked against the reloaded grid.
            var responseCode = (saved.Text ?? "").Trim().Trim('"');
            if (responseCode.StartsWith("-", StringComparison.Ordinal))
            {
                throw new SelsarixException("upload", "LP_RESPONSE_REGISTRATION_REJECTED",
                    "临平平台拒绝登记投标文件，平台代码：" + responseCode + "。");
            }
            var registeredContext = ResponseContext(projectNumber);
            // The reloaded grid must contain exactly one hzd receipt action for the new
            // attachment. Its first element is the record id.
            var receipt = SelectReceiptAction(registeredContext.GridHtml, attachmentId,
                "LP_UPLOAD_REGISTRATION_UNCONFIRMED", "临平投标文件登记后没有找到新附件的唯一回执。");
            try
            {
                // Validation failures are rethrown with the same code, and row counts are appended
                // to help diagnose the grid state.
                ValidateRegisteredUpload(registeredContext, attachmentId, freshExisting, Path.GetFileName(bidFile));
            }
            catch (SelsarixException failure)
            {
                throw new SelsarixException("upload", failure.Code, failure.Message +
                    " rows=" + registeredContext.ExistingRows + ", valid=" + registeredContext.DeleteTargets.Count(item => item.Status == "valid") +
                    ", invalid=" + registeredContext.DeleteTargets.Count(item => item.Status == "invalid") + ".", failure);
            }
            var registeredCurrent = SelectCurrentUpload(registeredContext);
            // The receipt's record id must belong to the row the grid shows as the current valid
            // file.
            if (!string.Equals(receipt[0], registeredCurrent.RecordId, StringComparison.OrdinalIgnoreCase))
            {
                throw new SelsarixException("upload", "LP_UPLOAD_REGISTRATION_UNCONFIRMED", "临平新附件的回执记录与页面有效文件不一致。");
            }
            // The receipt fields are read from the platform, then written as JSON under
            // receiptDirectory.
            var fields = ReceiptFields(registeredContext.Project, receipt[0], attachmentId);
            var receiptPath = SaveReceipt(registeredContext.Project, receipt[0], attachmentId, fields, receiptDirectory);
            return new SelsarixUploadResult { Registered = true, ReplacedExisting = replacingExisting, BidFile = bidFile,
                FileMd5 = md5, RecordId = receipt[0], AttachmentId = attachmentId, ReceiptPath = receiptPath,
                UploadedChunks = uploaded, ProjectId = registeredContext.Project.ProjectId,
                SectionId = registeredContext.Project.SectionId, AdvancedToResponseFile = advancedToResponse };
        }

        /// <summary>
        /// Used before an upload. Advances from clarifications to response_file when needed, then
        /// requires response_file. Returns whether an advance was made.
        /// </summary>
        private bool AdvanceToResponseFileIfNeeded(string projectNumber)
        {
            var project = SearchProject(projectNumber);
            var state = ParseProcessState(ProcessPage(project), project.ProjectId);
            var advanced = false;
            if (string.Equals(state.NodeKey, "clarifications", StringComparison.Ordinal))
            {
                advanced = Advance(project, "clarifications");
                state = ParseProcessState(ProcessPage(project), project.ProjectId);
            }
            if (!string.Equals(state.NodeKey, "response_file", StringComparison.Ordinal))
            {
                throw new SelsarixException("upload", "LP_WRONG_PROCESS_NODE",
                    "Response upload requires the response-file node; current=" + state.NodeKey + ".");
            }
            return advanced;
        }

        /// <summary>
        /// Builds the upload context from the response-file page and its grid. The state is filled
        /// in directly for the response-file node rather than parsed, and the grid supplies
        /// ExistingRows, DeleteTargets and GridHtml.
        /// </summary>
        private SelsarixUploadSpec ResponseContext(string projectNumber)
        {
            var project = SearchProject(projectNumber);
            string path;
            if (!ParseProcessNodes(ProcessPage(project), project.ProjectId).TryGetValue("/jy/tbwj/tbwjForm", out path)) throw new SelsarixException("upload", "LP_RESPONSE_NODE_UNAVAILABLE", "当前临平流程未开放投标文件节点。");
            var page = Get("/jy/tbwj/tbwjForm", new Dictionary<string, string> { { "djLczjdId", path }, { "zbxmId", project.ProjectId }, { "CSRFToken", _csrf } }, "/index", false);
            // Only uploadShow calls with exactly nine quoted arguments and upload type "23" count,
            // and exactly one is required.
            var uploads = CallArguments(page.Text, "uploadShow").Where(args => args.Length == 9 && args[3] == "23").ToList();
            if (uploads.Count != 1) throw new SelsarixException("upload", "LP_UPLOAD_ACTION_NOT_UNIQUE", "临平投标文件上传入口不存在或不唯一。");
            // The first two arguments must be the element ids "files_" and "sxfj_" followed by
            // this section id. These ids are later used to read the current and superseded file
            // lists.
            var upload = uploads[0]; if (!upload[0].Equals("files_" + project.SectionId, StringComparison.OrdinalIgnoreCase) || !upload[1].Equals("sxfj_" + project.SectionId, StringComparison.OrdinalIgnoreCase)) throw new SelsarixException("upload", "LP_UPLOAD_INPUT_CONTRACT_INVALID", "临平上传页面的附件输入标识与当前标段不一致。");
            // Argument 5 is the file limit and must be an integer. Arguments 6 and 7 must be this
            // section and project. The grid is then posted for the section.
            int fileLimit; if (!int.TryParse(upload[5], out fileLimit)) throw new SelsarixException("upload", "LP_UPLOAD_CONTRACT_INVALID", "临平上传文件数量限制无效。"); if (!upload[6].Equals(project.SectionId, StringComparison.OrdinalIgnoreCase) || !upload[7].Equals(project.ProjectId, StringComparison.OrdinalIgnoreCase)) throw new SelsarixException("upload", "LP_UPLOAD_CONTEXT_MISMATCH", "临平上传入口不属于当前项目或标段。"); var grid = PostForm("/jy/tbwj/tbwjGrid", new Dictionary<string, string> { { "bdId", project.SectionId }, { "CSRFToken", _csrf } }, "/jy/tbwj/tbwjForm");
            var spec = new SelsarixUploadSpec { Project = project }; spec.State = new SelsarixProcessState { ProjectId = project.ProjectId, NodeId = path, Path = "/jy/tbwj/tbwjForm", NodeKey = "response_file", NodeName = "投标文件" };
            // Arguments 3, 4 and 8 supply the upload type, layer and allowed extension. qyryId is
            // required on the page.
            spec.UploadType = upload[3]; spec.Layer = upload[4]; spec.FileLimit = fileLimit; spec.Extension = upload[8]; spec.BidderUserId = JavaScriptString(page.Text, "qyryId", true).ToUpperInvariant();
            spec.CurrentFileIds = InputValues(page.Text, upload[0]);
            spec.SupersededFileIds = InputValues(page.Text, upload[1]);
            // ExistingRows is first counted from opening <tr> tags, then overwritten by
            // ApplyResponseGrid with complete <tr>…</tr> blocks.
            spec.ExistingRows = Regex.Matches(grid.Text ?? "", "<tr\\b", RegexOptions.IgnoreCase).Count; spec.GridHtml = grid.Text ?? ""; ApplyResponseGrid(spec, grid.Text); return spec;
        }

        /// <summary>
        /// Deletes the currently valid response only when it matches the saved record and
        /// attachment ids. When nothing valid is listed it reports the file as already absent,
        /// unless the expected ids still appear in some row. After a failed request it re-reads the
        /// list and treats the file as deleted if it is gone.
        /// </summary>
        internal SelsarixResponseDeleteResult DeleteCurrentResponseFile(string projectNumber, string expectedRecordId, string expectedAttachmentId)
        {
            var context = ResponseContext(projectNumber);
            var target = SelectDeleteTarget(context, expectedRecordId, expectedAttachmentId);
            if (target == null)
            {
                // No valid row, yet a row still names the expected record or attachment, means the
                // file is listed but not current. That is treated as an earlier deletion that did
                // not take.
                if (context.DeleteTargets.Any(item => string.Equals(item.RecordId, expectedRecordId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(item.AttachmentId, expectedAttachmentId, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_NOT_APPLIED",
                        "The uploaded response is still listed after an earlier deletion attempt.");
                }
                // Nothing to delete: reported as unchanged and already absent, with counts from
                // the current list.
                return DeleteResult(context.Project, null, false, true, false, context);
            }
            // Deletion is allowed only while the deadline check answers msg "success", the same
            // check the upload uses.
            var availability = JsonObject(PostForm("/jy/tbwj/checkTbdjjzsj", new Dictionary<string, string>
            {
                { "bdId", target.SectionId }, { "CSRFToken", _csrf }
            }, context.State.Path), "LP_RESPONSE_DELETE_AVAILABILITY_INVALID",
                "The Selsarix response deletion availability response is invalid.");
            if (!string.Equals(SelsarixValues.String(availability, "msg"), "success", StringComparison.Ordinal))
            {
                throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_UNAVAILABLE",
                    "The platform does not currently allow deletion of the response file: " + SelsarixValues.String(availability, "msg"));
            }
            try
            {
                PostForm("/jy/tbwj/deleteTbwjfj/" + target.RecordId, new Dictionary<string, string>
                {
                    { "bdId", target.SectionId }, { "fjId", target.AttachmentId }, { "fjlx", target.FileType },
                    { "CSRFToken", _csrf }
                }, context.State.Path);
            }
            catch (Exception failure)
            {
                // The request failed, but the deletion may still have been applied, so the list is
                // re-read before deciding.
                var reconciled = ResponseContext(projectNumber);
                if (!HasCurrentResponse(reconciled, target.RecordId, target.AttachmentId))
                {
                    return DeleteResult(reconciled.Project, target, true, false, true, reconciled);
                }
                throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_REQUEST_FAILED",
                    "The response delete request failed and the uploaded response is still listed.", failure);
            }
            // A successful response is not taken on trust. The list is read again and must no
            // longer show the file as current.
            var updated = ResponseContext(projectNumber);
            if (HasCurrentResponse(updated, target.RecordId, target.AttachmentId))
            {
                throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_NOT_APPLIED",
                    "The delete request returned successfully, but the uploaded response is still listed.");
            }
            return DeleteResult(updated.Project, target, true, false, false, updated);
        }

        /// <summary>
        /// Turns grid HTML into delete targets. Each row's status comes from its text markers, and
        /// each deleteFj(section, record, attachment, type) call with valid ids and type "1" or "2"
        /// becomes one target. A row without such a call adds no target, which makes ExistingRows
        /// differ from DeleteTargets.Count so callers can detect it.
        /// </summary>
        internal static void ApplyResponseGrid(SelsarixUploadSpec spec, string source)
        {
            if (spec == null || spec.Project == null) throw new ArgumentNullException("spec");
            var rows = Regex.Matches(source ?? "", @"<tr\b[\s\S]*?</tr>", RegexOptions.IgnoreCase).Cast<Match>().ToArray();
            spec.ExistingRows = rows.Length;
            spec.DeleteTargets.Clear();
            foreach (var row in rows)
            {
                var text = HttpUtility.HtmlDecode(Regex.Replace(row.Value, "<[^>]+>", " ")) ?? "";
                text = Regex.Replace(text, "\\s+", " ").Trim();
                // The invalid marker is checked first. A row with neither marker is "unknown",
                // which later selections refuse.
                var status = text.Contains("失效") ? "invalid" : text.Contains("有效") ? "valid" : "unknown";
                foreach (var args in CallArguments(row.Value, "deleteFj"))
                {
                    // The first four arguments must be this section, a 32-hex record id and a
                    // 32-hex attachment id. Other calls are ignored.
                    if (args.Length < 4 || !string.Equals(args[0], spec.Project.SectionId, StringComparison.OrdinalIgnoreCase) ||
                        !Regex.IsMatch(args[1], "^[A-F0-9]{32}$", RegexOptions.IgnoreCase) ||
                        !Regex.IsMatch(args[2], "^[A-F0-9]{32}$", RegexOptions.IgnoreCase)) continue;
                    if (args[3] != "1" && args[3] != "2") continue;
                    var target = new SelsarixResponseDeleteTarget
                    {
                        SectionId = spec.Project.SectionId.ToUpperInvariant(), RecordId = args[1].ToUpperInvariant(),
                        AttachmentId = args[2].ToUpperInvariant(), FileType = args[3], Status = status
                    };
                    // Identical targets from repeated calls are added once, compared by record id,
                    // attachment id and file type.
                    if (!spec.DeleteTargets.Any(item => SameDeleteTarget(item, target))) spec.DeleteTargets.Add(target);
                }
            }
            spec.GridHtml = source ?? "";
        }

        /// <summary>
        /// Returns the single valid response row, or null when none is valid. Every row must have
        /// yielded a target with a known status. Example: two rows, one valid type "1" and one
        /// invalid, returns the valid one, while two valid rows throw.
        /// </summary>
        internal static SelsarixResponseDeleteTarget SelectCurrentUpload(SelsarixUploadSpec spec)
        {
            if (spec == null)
            {
                throw new ArgumentNullException("spec");
            }
            if (spec.ExistingRows != spec.DeleteTargets.Count || spec.DeleteTargets.Any(item => item.Status == "unknown"))
            {
                throw new SelsarixException("upload", "LP_EXISTING_RESPONSE_AMBIGUOUS", "临平投标文件列表的行、状态或操作参数不完整。");
            }
            var valid = spec.DeleteTargets.Where(item => item.Status == "valid").ToArray();
            if (valid.Length == 0)
            {
                return null;
            }
            if (valid.Length != 1 || valid[0].FileType != "1")
            {
                throw new SelsarixException("upload", "LP_EXISTING_RESPONSE_AMBIGUOUS",
                    "临平当前有效投标文件不是唯一一条 fjlx=1 记录。");
            }
            return valid[0];
        }

        /// <summary>
        /// Confirms a registration: the new attachment is the only valid file, the replaced
        /// attachment (if different) now appears as an invalid row, and the file name appears in
        /// the decoded grid HTML.
        /// </summary>
        internal static void ValidateRegisteredUpload(SelsarixUploadSpec spec, string attachmentId,
            SelsarixResponseDeleteTarget replaced, string fileName)
        {
            var current = SelectCurrentUpload(spec);
            if (current == null || !string.Equals(current.AttachmentId, attachmentId, StringComparison.OrdinalIgnoreCase))
            {
                throw new SelsarixException("upload", "LP_UPLOAD_REGISTRATION_UNCONFIRMED", "临平新附件没有成为页面中唯一有效的投标文件。");
            }
            if (replaced != null && !string.Equals(replaced.AttachmentId, attachmentId, StringComparison.OrdinalIgnoreCase) &&
                !spec.DeleteTargets.Any(item => item.Status == "invalid" &&
                    string.Equals(item.AttachmentId, replaced.AttachmentId, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SelsarixException("upload", "LP_UPLOAD_REPLACEMENT_UNCONFIRMED", "临平原有效投标文件没有变为失效历史记录。");
            }
            var visible = HttpUtility.HtmlDecode(spec.GridHtml ?? "");
            if (!string.IsNullOrWhiteSpace(fileName) && visible.IndexOf(fileName, StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new SelsarixException("upload", "LP_UPLOAD_FILE_NOT_LISTED", "临平登记返回成功，但投标文件名未显示在平台列表中。");
            }
        }

        /// <summary>
        /// Same row and status checks as SelectCurrentUpload, with deletion-specific codes. The
        /// single valid type "1" row must also match the expected record and attachment ids,
        /// compared trimmed and case-insensitively. Returns null when no row is valid.
        /// </summary>
        internal static SelsarixResponseDeleteTarget SelectDeleteTarget(SelsarixUploadSpec spec, string expectedRecordId, string expectedAttachmentId)
        {
            if (spec == null) throw new ArgumentNullException("spec");
            if (spec.ExistingRows != spec.DeleteTargets.Count) throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_AMBIGUOUS", "Response-file rows and validated delete actions do not match.");
            if (spec.DeleteTargets.Any(item => item.Status == "unknown")) throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_FILE_STATUS_UNKNOWN", "One or more response-file rows have no recognized valid or invalid status.");
            var valid = spec.DeleteTargets.Where(item => item.Status == "valid").ToArray();
            if (valid.Length == 0) return null;
            if (valid.Length != 1 || valid[0].FileType != "1") throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_AMBIGUOUS", "Expected exactly one valid response file with fjlx=1.");
            if (!string.Equals(valid[0].RecordId, (expectedRecordId ?? "").Trim(), StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(valid[0].AttachmentId, (expectedAttachmentId ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_ARTIFACT_MISMATCH", "The platform's current response does not match this generation's saved receipt.");
            return valid[0];
        }

        /// <summary>
        /// True when any row is valid, or when any row of any status names the record or
        /// attachment. So an invalid history row with the same id still counts as present.
        /// </summary>
        internal static bool HasCurrentResponse(SelsarixUploadSpec spec, string recordId, string attachmentId)
        { return spec != null && (spec.DeleteTargets.Any(item => item.Status == "valid") || spec.DeleteTargets.Any(item =>
            string.Equals(item.RecordId, recordId, StringComparison.OrdinalIgnoreCase) || string.Equals(item.AttachmentId, attachmentId, StringComparison.OrdinalIgnoreCase))); }
        private static bool SameDeleteTarget(SelsarixResponseDeleteTarget left, SelsarixResponseDeleteTarget right)
        { return left != null && right != null && string.Equals(left.RecordId, right.RecordId, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(left.AttachmentId, right.AttachmentId, StringComparison.OrdinalIgnoreCase) && string.Equals(left.FileType, right.FileType, StringComparison.Ordinal); }
        /// <summary>
        /// Null project, target or state fields become empty strings or zero counts.
        /// </summary>
        private static SelsarixResponseDeleteResult DeleteResult(SelsarixProject project, SelsarixResponseDeleteTarget target, bool changed, bool absent, bool reconciled, SelsarixUploadSpec state)
        { return new SelsarixResponseDeleteResult { ProjectNumber = project == null ? "" : project.ProjectNumber, ProjectName = project == null ? "" : project.ProjectName,
            ProjectId = project == null ? "" : project.ProjectId, SectionId = project == null ? "" : project.SectionId, Changed = changed, AlreadyAbsent = absent,
            ReconciledAfterDeleteResponseFailure = reconciled, RecordId = target == null ? "" : target.RecordId, AttachmentId = target == null ? "" : target.AttachmentId,
            PreservedInvalidFileCount = state == null ? 0 : state.DeleteTargets.Count(item => item.Status == "invalid"), RemainingListedRows = state == null ? 0 : state.ExistingRows }; }
        /// <summary>
        /// Reads the receipt page for a record. Keeps every non-disabled input with a name from the
        /// form with id myform, using "" for a missing value and letting later duplicate names win.
        /// Requires bd and fjId among them.
        /// </summary>
        private IDictionary<string, string> ReceiptFields(SelsarixProject project, string recordId, string attachmentId)
        {
            var receipt = Get("/jy/tbwj/hzd/" + recordId, new Dictionary<string, string> { { "fjId", attachmentId }, { "CSRFToken", _csrf } }, "/index", false).Text ?? "";
            var form = Regex.Match(receipt, @"<form\b[^>]*\bid=['""]myform['""][^>]*>([\s\S]*?)</form>", RegexOptions.IgnoreCase);
            if (!form.Success) throw new SelsarixException("receipt", "LP_RECEIPT_FORM_INVALID", "临平回执页面缺少有效表单。");
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match input in Regex.Matches(form.Groups[1].Value, @"<input\b[^>]*>", RegexOptions.IgnoreCase)) { if (Regex.IsMatch(input.Value, @"\bdisabled(?:\s|=|>)", RegexOptions.IgnoreCase)) continue; var name = Regex.Match(input.Value, @"\bname=['""]([^'""]+)", RegexOptions.IgnoreCase); if (!name.Success) continue; var value = Regex.Match(input.Value, @"\bvalue=['""]([^'""]*)", RegexOptions.IgnoreCase); values[HttpUtility.HtmlDecode(name.Groups[1].Value)] = HttpUtility.HtmlDecode(value.Success ? value.Groups[1].Value : ""); }
            if (!values.ContainsKey("bd") || !values.ContainsKey("fjId")) throw new SelsarixException("receipt", "LP_RECEIPT_FIELDS_MISSING", "临平回执页面缺少标段或附件字段。"); return values;
        }
        /// <summary>
        /// Writes the receipt as JSON named after the project number. If that file is missing, the
        /// newest file matching the name plus "-*.json" is overwritten instead. Token fields are
        /// removed, and the file is written as UTF-8 without a BOM, through a temporary file that
        /// then replaces or becomes the target.
        /// </summary>
        internal static string SaveReceipt(SelsarixProject project, string recordId, string attachmentId, IDictionary<string, string> fields, string directory)
        {
            Directory.CreateDirectory(directory); var baseName = SelsarixValues.SafeFileName(project.ProjectNumber) + "-投标文件回执单"; var target = Path.Combine(directory, baseName + ".json");
            if (!File.Exists(target)) { var fallback = Directory.GetFiles(directory, baseName + "-*.json").OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault(); if (!string.IsNullOrWhiteSpace(fallback)) target = fallback; }
            var cleanFields = new Dictionary<string, string>(fields, StringComparer.OrdinalIgnoreCase); cleanFields.Remove("CSRFToken"); cleanFields.Remove("REPEATToken");
            var value = new Dictionary<string, object> { { "source_type", "LPXEJY" }, { "project_number", project.ProjectNumber }, { "project_id", project.ProjectId }, { "section_id", project.SectionId }, { "record_id", recordId }, { "attachment_id", attachmentId }, { "fields", cleanFields } };
            var temporaryTarget = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(temporaryTarget, new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value) + Environment.NewLine, new UTF8Encoding(false));
                // File.Replace swaps the content of an existing target without keeping a backup.
                // File.Move is used when no target exists.
                if (File.Exists(target)) File.Replace(temporaryTarget, target, null); else File.Move(temporaryTarget, target);
            }
            finally { if (File.Exists(temporaryTarget)) File.Delete(temporaryTarget); }
            return target;
        }
        /// <summary>
        /// Builds the comma-separated sxfj list. Current ids, then superseded ids, trimmed and
        /// non-blank, with the existing attachment put first when it is absent. Example: current
        /// [A], superseded [B], existing C gives "C,A,B", and existing A gives "A,B". Duplicates
        /// are removed case-insensitively, keeping the first.
        /// </summary>
        internal static string ReplacementAttachmentIds(IEnumerable<string> currentFileIds, IEnumerable<string> supersededFileIds, string existingAttachmentId)
        {
            var result = (currentFileIds ?? Enumerable.Empty<string>()).Concat(supersededFileIds ?? Enumerable.Empty<string>()).Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value.Trim()).ToList();
            if (!result.Contains(existingAttachmentId, StringComparer.OrdinalIgnoreCase)) result.Insert(0, existingAttachmentId);
            return string.Join(",", result.Distinct(StringComparer.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns the one [recordId, attachmentId] receipt pair for the attachment. Zero or
        /// several matches throw with the caller's code, and the match count is appended.
        /// </summary>
        internal static string[] SelectReceiptAction(string source, string attachmentId, string errorCode, string errorMessage)
        {
            var matches = ReceiptActions(source).Where(item => string.Equals(item[1], attachmentId, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count != 1) throw new SelsarixException("receipt", errorCode, errorMessage + " matches=" + matches.Count + ".");
            return matches[0];
        }
        /// <summary>
        /// Collects hzd(record, attachment) calls whose first two arguments are both 32-hex ids.
        /// The ids are upper-cased and identical pairs are kept once.
        /// </summary>
        private static IList<string[]> ReceiptActions(string source) { return CallArguments(source, "hzd").Where(args => args.Length >= 2 && Regex.IsMatch(args[0], "^[A-F0-9]{32}$", RegexOptions.IgnoreCase) && Regex.IsMatch(args[1], "^[A-F0-9]{32}$", RegexOptions.IgnoreCase)).Select(args => new[] { args[0].ToUpperInvariant(), args[1].ToUpperInvariant() }).GroupBy(item => item[0] + ":" + item[1], StringComparer.OrdinalIgnoreCase).Select(group => group.First()).ToList(); }
        /// <summary>
        /// Lists each row's status with the same marker rule as ApplyResponseGrid, one entry per
        /// &lt;tr&gt; block in order.
        /// </summary>
        private static IList<string> GridStatuses(string source)
        {
            var result = new List<string>();
            foreach (Match row in Regex.Matches(source ?? "", @"<tr\b[\s\S]*?</tr>", RegexOptions.IgnoreCase))
            {
                var text = HttpUtility.HtmlDecode(Regex.Replace(row.Value, "<[^>]+>", " "));
                text = Regex.Replace(text, "\\s+", " ").Trim();
                result.Add(text.Contains("失效") ? "invalid" : text.Contains("有效") ? "valid" : "unknown");
            }
            return result;
        }
        /// <summary>
        /// Gathers the comma-separated values of every &lt;input&gt; whose id equals id exactly,
        /// case-sensitively. Entries are trimmed, upper-cased and de-duplicated across inputs.
        /// Example: "a, B,a" gives ["A","B"].
        /// </summary>
        private static string[] InputValues(string source, string id)
        {
            var result = new List<string>();
            foreach (Match input in Regex.Matches(source ?? "", @"<input\b[^>]*>", RegexOptions.IgnoreCase))
            {
                var inputId = Regex.Match(input.Value, @"\bid=['""]([^'""]+)", RegexOptions.IgnoreCase);
                if (!inputId.Success || inputId.Groups[1].Value != id) continue;
                var value = Regex.Match(input.Value, @"\bvalue=['""]([^'""]*)", RegexOptions.IgnoreCase);
                foreach (var item in HttpUtility.HtmlDecode(value.Success ? value.Groups[1].Value : "").Split(','))
                    if (item.Trim().Length > 0 && !result.Contains(item.Trim().ToUpperInvariant())) result.Add(item.Trim().ToUpperInvariant());
            }
            return result.ToArray();
        }
        /// <summary>
        /// Returns the first listed key whose value is not blank, trimmed, or "" when none has one.
        /// </summary>
        private static string First(IDictionary<string, string> values, params string[] keys)
        { string value; foreach (var key in keys) if (values.TryGetValue(key, out value) && !string.IsNullOrWhiteSpace(value)) return value.Trim(); return ""; }
    }
}
