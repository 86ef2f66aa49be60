/*
 * Downloads a project's tender file (.zbwj) from the tendering platform with a company CA
 * certificate, joining the project first when its page shows no entry into the process. Download
 * chooses certificates through NorravikCaClient and works in phases. Each phase opens a fresh
 * transport from the factory, runs Login and then Search, and checks that the project found
 * matches the one first discovered. The project reference returned by Search is the only state
 * carried between phases. DownloadFile scrapes the process and view pages for ids, checks
 * permission and existence, fetches the bytes with bounded retries, and writes them through a
 * temporary file. Before each write step the CSRF token is read again from /toplogin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace AutoBidTool.Norravik
{
    /// <summary>
    /// Logs in with a CA certificate, resolves a project by its exact number, joins it if needed
    /// and saves its tender file. The parsing and retry helpers are static and take their inputs as
    /// arguments, so they hold no state between calls.
    /// </summary>
    internal sealed class NorravikTenderFileDownloader
    {
        /// <summary>
        /// Used only to build absolute Origin and Referer header values. Every request path handed
        /// to the transport is relative.
        /// </summary>
        private const string BaseUrl = "https://xejy.norravik.gov.cn:18088";
        private readonly NorravikCaClient _ca;
        /// <summary>
        /// Called once per phase of Download. Each phase disposes its transport, so every call must
        /// return a new instance.
        /// </summary>
        private readonly Func<INorravikHttpTransport> _transportFactory;
        /// <summary>
        /// Passed to VerifyPin and DiscoverProject. A null pin is stored as an empty string.
        /// </summary>
        private readonly string _pin;

        /// <summary>
        /// Builds the CA client from baseDir, reads the PIN from the options under the same
        /// directory, and creates a new web-request transport on each factory call.
        /// </summary>
        public NorravikTenderFileDownloader(string baseDir)
            : this(new NorravikCaClient(baseDir), delegate { return new NorravikWebRequestTransport(); }, NorravikCaOptions.GetPin(baseDir))
        {
        }

        /// <summary>
        /// Lets callers inject the CA client and transport factory. Both are required. The PIN
        /// defaults to empty.
        /// </summary>
        internal NorravikTenderFileDownloader(NorravikCaClient ca, Func<INorravikHttpTransport> transportFactory, string pin = "")
        {
            if (ca == null) throw new ArgumentNullException("ca");
            if (transportFactory == null) throw new ArgumentNullException("transportFactory");
            _ca = ca;
            _transportFactory = transportFactory;
            _pin = pin ?? "";
        }

        /// <summary>
        /// Runs up to three login phases. The first is discovery. The second joins the project, and
        /// only if it is not yet joined. The third downloads the file and then advances the trading
        /// flow. Between phases the search result is compared with the discovered one, so that a
        /// different project cannot slip in. The result reports whether this call changed
        /// participation.
        /// </summary>
        public NorravikTenderDownloadResult Download(string projectNumber, string outputDirectory, string companyName, string orgCode)
        {
            // Only certificates matching both companyName and orgCode are kept. An empty list
            // stops the run before any network call is made.
            var certificates = NorravikCaClient.FilterCompleteCompanyCertificates(_ca.Inventory(), companyName, orgCode);
            if (certificates.Count == 0) throw new NorravikBidException("tpb", "YH_CA_NOT_FOUND", "没有与MQTT企业一致的余杭CA证书可用于登录。");
            var loginCert = _ca.SelectForLogin(companyName, orgCode, certificates);
            // Holds only the login certificate. Later selection steps therefore see a single
            // candidate.
            IList<NorravikCaCertificate> candidates = new[] { loginCert };
            // The delegate logs in and searches on its own transport, which is disposed as soon as
            // the search returns.
            var discovered = NorravikCaClient.DiscoverProject(candidates, _pin, _ca.VerifyPin, candidate =>
            {
                using (var transport = _transportFactory())
                {
                    Login(transport, candidate);
                    return Search(transport, projectNumber);
                }
            });

            bool participationChanged = false;
            // Joining is a write on the platform, so the certificate is revalidated and its PIN
            // verified before the login that leads to Participate.
            if (!discovered.Participated)
            {
                var participationCert = RequireUniqueParticipationCertificate(candidates);
                _ca.RevalidateSelected(participationCert);
                _ca.VerifyPin(participationCert, _pin);
                using (var transport = _transportFactory())
                {
                    Login(transport, participationCert);
                    var fresh = Search(transport, projectNumber);
                    NorravikCaClient.EnsureSameDiscoveredProject(discovered, fresh);
                    // The project may have been joined since discovery. Participate then runs only
                    // if the fresh search still shows it as not joined.
                    if (!fresh.Participated)
                    {
                        Participate(transport, fresh);
                        participationChanged = true;
                        // A successful Participate is trusted only once a new search shows the
                        // project as joined.
                        fresh = Search(transport, projectNumber);
                        NorravikCaClient.EnsureSameDiscoveredProject(discovered, fresh);
                        if (!fresh.Participated)
                            throw new NorravikBidException("tpb", "YH_PARTICIPATION_NOT_CONFIRMED", "参与接口成功后项目仍未显示为已参与。");
                    }
                    discovered = fresh;
                }
            }

            // Selection uses the section id of the discovered project, which is the joined one
            // whenever joining happened above.
            var selected = _ca.SelectForProject(companyName, orgCode, discovered.SectionId, candidates);
            using (var transport = _transportFactory())
            {
                _ca.RevalidateSelected(selected);
                _ca.VerifyPin(selected, _pin);
                Login(transport, selected);
                var project = Search(transport, projectNumber);
                NorravikCaClient.EnsureSameDiscoveredProject(discovered, project);
                if (!project.Participated) throw new NorravikBidException("tpb", "YH_PROJECT_NOT_PARTICIPATED", "项目绑定校验成功，但所选项目没有已参与流程入口。");
                // The file is checked twice. The extractor parses it inside DownloadFile before
                // the move, and its block id is compared with the project's section id here.
                var path = DownloadFile(transport, project, outputDirectory);
                var info = NorravikTenderInfoExtractor.Extract(path);
                if (!string.Equals(info.BlockId, project.SectionId, StringComparison.OrdinalIgnoreCase))
                    throw new NorravikBidException("tpb", "YH_TENDER_BLOCK_MISMATCH", "下载发包文件的标段ID与所选项目不一致。");
                // Advancing to tender_documents comes after the file is saved and its block id
                // checked, so a mismatch stops the run before the flow moves on.
                var csrf = NorravikTradingProtocol.CurrentCsrf(transport);
                NorravikTradingProtocol.Advance(transport, project, csrf, "tender_documents");
                return new NorravikTenderDownloadResult { FilePath = path, ParticipationChanged = participationChanged, Project = project, Certificate = selected };
            }
        }

        /// <summary>
        /// Returns the single non-null candidate. Nulls are dropped, and a null list counts as
        /// empty. No certificates, or more than one, throws instead of picking one, because joining
        /// writes to the platform.
        /// </summary>
        internal static NorravikCaCertificate RequireUniqueParticipationCertificate(IList<NorravikCaCertificate> candidates)
        {
            var choices = (candidates ?? new NorravikCaCertificate[0]).Where(item => item != null).ToList();
            if (choices.Count == 0) throw new NorravikBidException("tpb", "YH_CA_NOT_FOUND", "没有可用于报名参与的完整同企业余杭 CA 证书。");
            if (choices.Count != 1)
                throw new NorravikBidException("tpb", "YH_CA_PARTICIPATION_CERTIFICATE_AMBIGUOUS", "项目尚未参与，但存在多张同企业余杭 CA 证书；报名是写操作，禁止按枚举首项选择证书。");
            return choices[0];
        }

        /// <summary>
        /// Loads /login and then /toplogin, and takes the CSRF token from /toplogin. It posts the
        /// login check and the CA login with that same token. The check must return a data object
        /// whose canLogin reads as true. The submit body, once whitespace and surrounding quotes
        /// are trimmed, must equal success in any case, so "\"Success\"" passes.
        /// </summary>
        internal static void Login(INorravikHttpTransport transport, NorravikCaCertificate certificate)
        {
            EnsureSuccess(transport.Get("/login", null, Headers("text/html,*/*;q=0.8", "")), "YH_LOGIN_PAGE_FAILED");
            var topLogin = transport.Get("/toplogin", null, Headers("text/html,*/*;q=0.8", BaseUrl + "/login"));
            EnsureSuccess(topLogin, "YH_LOGIN_PAGE_FAILED");
            string csrf = ParseCsrf(topLogin.Text);
            var check = transport.PostForm("/check/login", null, new Dictionary<string, string>
            {
                { "caNo", certificate.OptionId }, { "systemCode", "yh" }, { "CSRFToken", csrf }
            }, AjaxHeaders("/toplogin"));
            EnsureSuccess(check, "YH_CA_LOGIN_CHECK_FAILED");
            // Deserialize throws InvalidDataException when the reply is not a JSON object. That
            // exception leaves Login unwrapped.
            var checkValues = NorravikValues.Dictionary(Deserialize(check.Text), "data");
            object canLogin;
            if (checkValues == null || !NorravikValues.TryGet(checkValues, "canLogin", out canLogin) || !ToBool(canLogin))
                throw new NorravikBidException("tpb", "YH_CA_LOGIN_REJECTED", "余杭平台不允许当前CA登录。");
            var submit = transport.PostForm("/submitCAlogin", null, new Dictionary<string, string>
            {
                { "CAname", certificate.OptionId }, { "CApassword", "password" }, { "CSRFToken", csrf }
            }, AjaxHeaders("/toplogin"));
            EnsureSuccess(submit, "YH_CA_LOGIN_FAILED");
            if (!string.Equals(submit.Text.Trim().Trim('"'), "success", StringComparison.OrdinalIgnoreCase))
                throw new NorravikBidException("tpb", "YH_CA_LOGIN_FAILED", "余杭CA登录未返回success。");
        }
        /// <summary>
        /// Reads a fresh CSRF token, searches by number and requires exactly one exact match. It
        /// then loads the announcement page, whose scripts supply the project id, section id and
        /// participation state.
        /// </summary>
        internal static NorravikProjectReference Search(INorravikHttpTransport transport, string projectNumber)
        {
            var csrf = ParseCsrf(transport.Get("/toplogin", null, Headers("text/html,*/*;q=0.8", BaseUrl + "/index")).Text);
            var response = transport.Get("/jy/zbgg/zbggdata", new Dictionary<string, string> { { "search_gjz", projectNumber }, { "CSRFToken", csrf } }, AjaxHeaders("/index"));
            EnsureSuccess(response, "YH_PROJECT_SEARCH_FAILED");
            var project = ParseSearch(response.Text, projectNumber);
            // The announcement id comes from the row's id attribute and is escaped because it is
            // placed in the path.
            var detail = transport.Get("/jy/zbgg/zbggBm/" + Uri.EscapeDataString(project.AnnouncementId), new Dictionary<string, string> { { "CSRFToken", csrf } }, AjaxHeaders("/index"));
            EnsureSuccess(detail, "YH_PROJECT_PAGE_FAILED");
            ParseProjectPage(project, detail.Text);
            return project;
        }

        /// <summary>
        /// Posts the qualification check and then the join request, both for the project's section
        /// and both with one token. The check must answer true or 1 in any case. The join reply
        /// must be a JSON object whose tags equals hytg. Rejections quote at most 300 characters of
        /// the reply.
        /// </summary>
        private static void Participate(INorravikHttpTransport transport, NorravikProjectReference project)
        {
            var csrf = CurrentCsrf(transport);
            var qualification = transport.PostForm("/jy/zbgg/sfyzz/" + project.SectionId, null, new Dictionary<string, string> { { "CSRFToken", csrf } }, AjaxHeaders("/jy/zbgg/zbggBm/" + project.AnnouncementId));
            EnsureSuccess(qualification, "YH_QUALIFICATION_CHECK_FAILED");
            string q = qualification.Text.Trim().ToLowerInvariant();
            if (q != "true" && q != "1") throw new NorravikBidException("tpb", "YH_QUALIFICATION_REJECTED", "企业资格校验未通过：" + Short(qualification.Text));
            var participate = transport.PostForm("/jy/tbbm/bm/" + project.SectionId, null, new Dictionary<string, string> { { "CSRFToken", csrf } }, AjaxHeaders("/jy/zbgg/zbggBm/" + project.AnnouncementId));
            EnsureSuccess(participate, "YH_PARTICIPATION_FAILED");
            var values = Deserialize(participate.Text);
            if (NorravikValues.String(values, "tags") != "hytg")
                throw new NorravikBidException("tpb", "YH_PARTICIPATION_REJECTED", "余杭参与接口未返回hytg：" + Short(participate.Text));
        }

        /// <summary>
        /// Returns the saved file's path. If a file with the same name and identical content
        /// already exists, that file is returned without writing. Different content under the same
        /// name throws rather than overwriting.
        /// </summary>
        private static string DownloadFile(INorravikHttpTransport transport, NorravikProjectReference project, string outputDirectory)
        {
            var csrf = CurrentCsrf(transport);
            var process = transport.Get("/lc/lczjd/getjylcProcess", new Dictionary<string, string> { { "zbxmId", project.ProjectId }, { "CSRFToken", csrf } }, AjaxHeaders("/index"));
            EnsureSuccess(process, "YH_PROCESS_PAGE_FAILED");
            // Regex.Match takes the first openlcjd call that carries this path, this project id
            // and a 32-hex node id. The node id becomes djLczjdId for the view request.
            var match = Regex.Match(process.Text ?? "", "openlcjd\\(['\"](/jy/zbgghzbwj/zbgghzbwjTbrView)['\"]\\s*,\\s*['\"]" + Regex.Escape(project.ProjectId) + "['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]\\)", RegexOptions.IgnoreCase);
            if (!match.Success) throw new NorravikBidException("tpb", "YH_TENDER_NODE_MISSING", "交易流程中没有唯一发包文件节点。");
            var view = transport.Get(match.Groups[1].Value, new Dictionary<string, string> { { "djLczjdId", match.Groups[2].Value }, { "zbxmId", project.ProjectId }, { "CSRFToken", csrf } }, AjaxHeaders("/index"));
            EnsureSuccess(view, "YH_TENDER_VIEW_FAILED");
            // Finds a .zbwj title followed within 1500 characters by a downLoad call with two
            // 32-hex ids. The first id is the attachment and the second must be the project's
            // section. Anything other than exactly one such block throws.
            var matches = Regex.Matches(view.Text ?? "", "title=['\"]([^'\"]+\\.zbwj)['\"][\\s\\S]{0,1500}?downLoad\\(['\"]([A-F0-9]{32})['\"]\\s*,\\s*['\"]([A-F0-9]{32})['\"]\\)", RegexOptions.IgnoreCase);
            if (matches.Count != 1) throw new NorravikBidException("tpb", "YH_TENDER_ATTACHMENT_AMBIGUOUS", "发包文件附件不是唯一的.zbwj。");
            string declaredName = matches[0].Groups[1].Value;
            string attachmentId = matches[0].Groups[2].Value.ToUpperInvariant();
            if (!string.Equals(matches[0].Groups[3].Value.ToUpperInvariant(), project.SectionId, StringComparison.OrdinalIgnoreCase))
                throw new NorravikBidException("tpb", "YH_TENDER_ATTACHMENT_MISMATCH", "发包文件附件标段ID与项目不一致。");

            // Here the section and attachment ids go in the argument that is null in the other
            // posts, and the form carries only the token.
            var permission = transport.PostForm("/jy/zbwj/downLoadZbwjPd", new Dictionary<string, string>
            {
                { "bdId", project.SectionId }, { "fjId", attachmentId }
            }, new Dictionary<string, string> { { "CSRFToken", csrf } }, AjaxHeaders("/index"));
            EnsureSuccess(permission, "YH_TENDER_PERMISSION_FAILED");
            bool granted = IsSuccessText(permission.Text);
            // A plain success answer already grants access. Otherwise a JSON jg value reading as
            // true grants it. Any failure while parsing is swallowed, so a non-JSON reply just
            // leaves granted as it was.
            try { granted = granted || ToBool(GetObject(Deserialize(permission.Text), "jg")); } catch { }
            if (!granted) throw new NorravikBidException("tpb", "YH_TENDER_PERMISSION_REJECTED", "平台拒绝下载发包文件。");

            var exists = transport.Get("/upload/isCheckFileExit/" + attachmentId, new Dictionary<string, string> { { "CSRFToken", csrf } }, AjaxHeaders("/index"));
            EnsureSuccess(exists, "YH_TENDER_EXISTENCE_FAILED");
            if (!IsSuccessText(exists.Text)) throw new NorravikBidException("tpb", "YH_TENDER_NOT_AVAILABLE", "平台报告发包文件不存在。");
            // Only the file fetch is retried, with at most three reads. It sends no CSRF token and
            // asks for binary content.
            var download = GetWithBoundedRetry(() => transport.Get("/upload/downloadZbwj", new Dictionary<string, string>
            {
                { "id", attachmentId }, { "bdId", project.SectionId }
            }, Headers("application/octet-stream,*/*", BaseUrl + "/index")), Thread.Sleep);
            EnsureSuccess(download, "YH_TENDER_DOWNLOAD_FAILED");
            // An HTML content type or an empty body means the server answered with a page instead
            // of the file.
            if ((download.ContentType ?? "").IndexOf("text/html", StringComparison.OrdinalIgnoreCase) >= 0 || download.Bytes == null || download.Bytes.Length == 0)
                throw new NorravikBidException("tpb", "YH_TENDER_DOWNLOAD_INVALID", "发包文件下载接口未返回二进制内容。");
            string name = ContentDispositionFileName(download.ContentDisposition);
            // Path.GetFileName drops any directory part, so a header name of ../x.zbwj becomes
            // x.zbwj. The title from the view page is used when the header gives no name.
            name = Path.GetFileName(string.IsNullOrWhiteSpace(name) ? declaredName : name);
            // For example, a name of tender becomes tender.zbwj.
            if (!name.EndsWith(".zbwj", StringComparison.OrdinalIgnoreCase)) name += ".zbwj";
            Directory.CreateDirectory(outputDirectory);
            string target = Path.Combine(outputDirectory, name);
            if (File.Exists(target))
            {
                // Compares SHA-256 hashes of the existing file and the downloaded bytes. Reading
                // the existing file is retried while another process holds it.
                string existingHash = SharingRetry(() => NorravikValues.HashFile(target, SHA256.Create()), Thread.Sleep);
                string downloadHash = NorravikValues.HashBytes(download.Bytes, SHA256.Create());
                if (!string.Equals(existingHash, downloadHash, StringComparison.OrdinalIgnoreCase))
                    throw new NorravikBidException("tpb", "YH_TENDER_EXISTING_DIFFERENT", "下载目录已存在同名但内容不同的发包文件，拒绝覆盖。");
                return target;
            }
            // The GUID in N format adds 32 hex digits with no hyphens, so concurrent downloads of
            // the same name use different temporary files.
            string temporary = target + ".tmp." + Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllBytes(temporary, download.Bytes);
                // Parsing the temporary copy first means a file the extractor cannot read never
                // reaches the target name.
                NorravikTenderInfoExtractor.Extract(temporary);
                SharingRetry(() => { File.Move(temporary, target); return true; }, Thread.Sleep);
            }
            finally { try { if (File.Exists(temporary)) File.Delete(temporary); } catch { } }
            return target;
        }

        /// <summary>
        /// Makes up to three reads, waiting 150 ms and then 500 ms between them. Example: 503, 503,
        /// 200 waits 150 and 500 and returns the 200. Three 503s return the third 503 for the
        /// caller to reject. A null response counts as status 0 and is returned at once. Only
        /// WebExceptions with a transient status are retried, and other exceptions propagate
        /// immediately. A null wait falls back to Thread.Sleep.
        /// </summary>
        internal static NorravikHttpResponse GetWithBoundedRetry(Func<NorravikHttpResponse> read, Action<int> wait)
        {
            if (read == null) throw new ArgumentNullException("read");
            if (wait == null) wait = Thread.Sleep;
            int[] delays = { 150, 500 };
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    var response = read();
                    // On the last attempt the response is returned whatever its status.
                    if (attempt >= delays.Length || !IsTransientStatus(response == null ? 0 : response.StatusCode)) return response;
                }
                catch (System.Net.WebException exception)
                {
                    if (attempt >= delays.Length || !IsTransientReadFailure(exception)) throw;
                }
                wait(delays[attempt]);
            }
        }

        /// <summary>
        /// Runs the operation up to three times, waiting 100 ms and then 350 ms, but only for
        /// IOExceptions that IsSharingViolation accepts. Any other exception, or a third failure,
        /// is rethrown.
        /// </summary>
        internal static T SharingRetry<T>(Func<T> operation, Action<int> wait)
        {
            if (operation == null) throw new ArgumentNullException("operation");
            if (wait == null) wait = Thread.Sleep;
            int[] delays = { 100, 350 };
            for (int attempt = 0; ; attempt++)
            {
                try { return operation(); }
                catch (IOException exception)
                {
                    if (attempt >= delays.Length || !IsSharingViolation(exception)) throw;
                    wait(delays[attempt]);
                }
            }
        }

        private static bool IsTransientStatus(int status)
        {
            // Request timeout, too many requests and the 500, 502, 503 and 504 server errors count
            // as transient.
            return status == 408 || status == 429 || status == 500 || status == 502 || status == 503 || status == 504;
        }

        /// <summary>
        /// Failures to resolve names, connect, send, receive or keep a connection, plus timeouts,
        /// are retried. Protocol, trust and other statuses are not.
        /// </summary>
        private static bool IsTransientReadFailure(System.Net.WebException exception)
        {
            switch (exception.Status)
            {
                case System.Net.WebExceptionStatus.NameResolutionFailure:
                case System.Net.WebExceptionStatus.ConnectFailure:
                case System.Net.WebExceptionStatus.ReceiveFailure:
                case System.Net.WebExceptionStatus.SendFailure:
                case System.Net.WebExceptionStatus.ConnectionClosed:
                case System.Net.WebExceptionStatus.KeepAliveFailure:
                case System.Net.WebExceptionStatus.Timeout:
                case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
                    return true;
                default: return false;
            }
        }

        private static bool IsSharingViolation(IOException exception)
        {
            // Only the low 16 bits of the HResult are compared. For example, 0x80070020 masks to
            // 32.
            int code = exception.HResult & 0xFFFF;
            return code == 32 || code == 33;
        }

        /// <summary>
        /// Tries three patterns in order: a script variable, an input with name before value, and
        /// an input with value before name. The first match wins. Null or unmatched HTML throws
        /// YH_CSRF_MISSING.
        /// </summary>
        internal static string ParseCsrf(string html)
        {
            foreach (var pattern in new[] { "\\bvar\\s+CSRFToken\\s*=\\s*['\"]([^'\"]+)", "name=['\"]CSRFToken['\"][^>]*value=['\"]([^'\"]+)", "value=['\"]([^'\"]+)['\"][^>]*name=['\"]CSRFToken['\"]" })
            {
                var match = Regex.Match(html ?? "", pattern, RegexOptions.IgnoreCase);
                if (match.Success) return match.Groups[1].Value;
            }
            throw new NorravikBidException("tpb", "YH_CSRF_MISSING", "余杭登录页没有CSRFToken。");
        }

        /// <summary>
        /// Cells are trimmed, and a row counts only if its fifth cell equals wanted exactly and
        /// case-sensitively. The third cell gives the name. Malformed XML is wrapped as
        /// YH_PROJECT_SEARCH_INVALID. Zero matches, several matches, or a match without an id
        /// attribute each throw.
        /// </summary>
        internal static NorravikProjectReference ParseSearch(string xml, string wanted)
        {
            XDocument document;
            try { document = XDocument.Parse(xml); }
            catch (Exception exception) { throw new NorravikBidException("tpb", "YH_PROJECT_SEARCH_INVALID", "项目搜索未返回有效XML。", exception); }
            var results = new List<NorravikProjectReference>();
            foreach (var row in document.Descendants("row"))
            {
                var cells = row.Elements("cell").Select(cell => cell.Value.Trim()).ToArray();
                if (cells.Length < 5 || cells[4] != wanted) continue;
                results.Add(new NorravikProjectReference
                {
                    ProjectNumber = cells[4], ProjectName = cells[2], AnnouncementId = (string)row.Attribute("id") ?? ""
                });
            }
            if (results.Count == 0) throw new NorravikBidException("tpb", "YH_PROJECT_NOT_FOUND", "余杭项目未找到精确交易编号：" + wanted);
            if (results.Count > 1) throw new NorravikBidException("tpb", "YH_PROJECT_AMBIGUOUS", "余杭项目交易编号精确匹配多条：" + wanted);
            if (string.IsNullOrWhiteSpace(results[0].AnnouncementId)) throw new NorravikBidException("tpb", "YH_PROJECT_ID_MISSING", "余杭项目搜索结果缺少公告ID：" + wanted);
            return results[0];
        }

        /// <summary>
        /// Needs a zbxmId script variable and exactly one distinct seeBd section id. Repeats of the
        /// same id collapse after uppercasing. The page counts as joined when it has a jrlc call
        /// for the project id. Otherwise it must have a bm call for the section, or it throws.
        /// </summary>
        internal static void ParseProjectPage(NorravikProjectReference project, string html)
        {
            var projectIdMatch = Regex.Match(html ?? "", "\\bvar\\s+zbxmId\\s*=\\s*['\"]([A-F0-9]{32})", RegexOptions.IgnoreCase);
            var sectionIds = Regex.Matches(html ?? "", "seeBd\\(['\"]([A-F0-9]{32})", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(match => match.Groups[1].Value.ToUpperInvariant()).Distinct().ToArray();
            if (!projectIdMatch.Success || sectionIds.Length != 1) throw new NorravikBidException("tpb", "YH_PROJECT_PAGE_INVALID", "项目页面没有唯一项目ID和标段ID。");
            project.ProjectId = projectIdMatch.Groups[1].Value.ToUpperInvariant();
            project.SectionId = sectionIds[0];
            project.Participated = Regex.IsMatch(html ?? "", "jrlc\\(['\"]" + Regex.Escape(project.ProjectId) + "['\"]\\)", RegexOptions.IgnoreCase);
            // The word boundary stops longer function names that end in bm from counting as the
            // join entry.
            if (!project.Participated && !Regex.IsMatch(html ?? "", "\\bbm\\(['\"]" + Regex.Escape(project.SectionId), RegexOptions.IgnoreCase))
                throw new NorravikBidException("tpb", "YH_PROJECT_ACTION_MISSING", "项目页面既没有参与入口也没有进入流程入口。");
        }
        /// <summary>
        /// Every write step calls this first so it posts the token from the current /toplogin page.
        /// </summary>
        private static string CurrentCsrf(INorravikHttpTransport transport)
        {
            return ParseCsrf(transport.Get("/toplogin", null, Headers("text/html,*/*;q=0.8", BaseUrl + "/index")).Text);
        }
        /// <summary>
        /// A text/html Accept gets navigation headers, with Sec-Fetch-Site set to none when there
        /// is no referer and to same-origin otherwise. Any other Accept gets CORS fetch headers. An
        /// empty referer adds no Referer header.
        /// </summary>
        private static IDictionary<string, string> Headers(string accept, string referer)
        {
            var headers = new Dictionary<string, string> { { "Accept", accept } };
            if (!string.IsNullOrWhiteSpace(referer)) headers["Referer"] = referer;
            if ((accept ?? "").IndexOf("text/html", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                AutoBidShared.Net.ChromeHttpProfile.AddNavigationHeaders(headers);
                // Set after AddNavigationHeaders so this value replaces any Sec-Fetch-Site that
                // call added.
                headers["Sec-Fetch-Site"] = string.IsNullOrWhiteSpace(referer) ? "none" : "same-origin";
            }
            else AutoBidShared.Net.ChromeHttpProfile.AddCorsFetchHeaders(headers);
            return headers;
        }

        /// <summary>
        /// The referer is a path joined to BaseUrl. The Origin, Accept and X-Requested-With values
        /// are the same for every AJAX call.
        /// </summary>
        private static IDictionary<string, string> AjaxHeaders(string referer)
        {
            var stableHeaders = new Dictionary<string, string>
            {
                { "Accept", "application/json, text/javascript, */*; q=0.01" }, { "X-Requested-With", "XMLHttpRequest" },
                { "Origin", BaseUrl }, { "Referer", BaseUrl + referer }
            };
            AutoBidShared.Net.ChromeHttpProfile.AddCorsFetchHeaders(stableHeaders);
            return stableHeaders;
        }

        /// <summary>
        /// Statuses 200 to 399 pass, so a 302 does not throw. A null response is reported with
        /// status 0.
        /// </summary>
        private static void EnsureSuccess(NorravikHttpResponse response, string code)
        {
            if (response == null || response.StatusCode < 200 || response.StatusCode >= 400)
                throw new NorravikBidException("tpb", code, "余杭HTTP请求失败，状态码=" + (response == null ? 0 : response.StatusCode));
        }
        private static IDictionary<string, object> Deserialize(string json)
        {
            // Lifting MaxJsonLength allows replies beyond the serializer's default size limit.
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var values = serializer.DeserializeObject(json) as IDictionary<string, object>;
            if (values == null) throw new InvalidDataException("响应不是JSON对象。");
            return values;
        }
        /// <summary>
        /// Returns null when the dictionary is null or the key is absent.
        /// </summary>
        private static object GetObject(IDictionary<string, object> values, string key) { object value; return values != null && NorravikValues.TryGet(values, key, out value) ? value : null; }
        /// <summary>
        /// A bool is used as is. Other values become trimmed strings, so the int 1 and "TRUE" are
        /// true, while "yes" and null are false.
        /// </summary>
        private static bool ToBool(object value)
        {
            if (value is bool) return (bool)value;
            string s = value == null ? "" : Convert.ToString(value).Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Trims whitespace, then quotes, then lowercases. For example, "\"SUCCESS\"" counts as
        /// success.
        /// </summary>
        private static bool IsSuccessText(string value) { var s = (value ?? "").Trim().Trim('"').ToLowerInvariant(); return s == "true" || s == "1" || s == "success"; }

        /// <summary>
        /// Prefers the filename*=UTF-8'' form, then a plain filename= with optional quotes. Both
        /// are URL-decoded, so filename*=UTF-8''a%20b.zbwj gives "a b.zbwj". Returns an empty
        /// string when neither is present.
        /// </summary>
        private static string ContentDispositionFileName(string value)
        {
            var encoded = Regex.Match(value ?? "", "filename\\*=UTF-8''([^;]+)", RegexOptions.IgnoreCase);
            if (encoded.Success) return HttpUtility.UrlDecode(encoded.Groups[1].Value);
            var simple = Regex.Match(value ?? "", "filename=['\"]?([^;\"']+)", RegexOptions.IgnoreCase);
            return simple.Success ? HttpUtility.UrlDecode(simple.Groups[1].Value.Trim()) : "";
        }
        /// <summary>
        /// Turns line breaks into spaces and keeps at most 300 characters for error messages.
        /// </summary>
        private static string Short(string value) { var s = (value ?? "").Replace("\r", " ").Replace("\n", " ").Trim(); return s.Length <= 300 ? s : s.Substring(0, 300); }
    }

    /// <summary>
    /// One entry of NorravikTenderInfo.Documents.
    /// </summary>
    internal sealed class NorravikTenderDocument
    {
        public string Name;
        public string ItemType;
        public string TypeCode;
        public bool Required;
    }

    /// <summary>
    /// Result of NorravikTenderInfoExtractor.Extract. Download reads only BlockId from it, and
    /// compares it with the project's section id.
    /// </summary>
    internal sealed class NorravikTenderInfo
    {
        public string IssuerName;
        public string ProjectName;
        public string SectionName;
        public string SectionCode;
        public string BlockId;
        public string TenderTypeCode;
        public bool IsUnifiedQuote;
        public string QuoteFieldType;
        public string Quote;
        public string QuoteUnit;
        public string Duration;
        public string Quality;
        public string QuoteSource;
        public string DurationSource;
        public string QualitySource;
        public string PackageInitializedUnixSeconds;
        public bool UsesLegacyTemplates;
        /// <summary>
        /// The keys of both dictionaries are compared without regard to case.
        /// </summary>
        public IDictionary<string, string> Section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public IDictionary<string, string> Project = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public IList<IDictionary<string, string>> ProcurementParameters = new List<IDictionary<string, string>>();
        public IList<NorravikTenderDocument> Documents = new List<NorravikTenderDocument>();
    }
}
