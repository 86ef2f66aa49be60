/*
 * Downloads a project's tender package from the procurement site and checks whether a transaction
 * has clarification records, using one CA-authenticated session that is logged in with the
 * caller's PIN. A download tries a fixed package URL first, then scrapes the project file form
 * page for candidate links, then queries a set of guessed metadata endpoints built from project
 * ids on that page. Each candidate response is either saved as a file or, if it is text, scanned
 * again for further candidates. The instance keeps one set of visited URLs, which each download
 * clears at its start. The clarification check searches one or two project lists, resolves a
 * single project, and classifies its clarification HTML.
 */
using AutoBidShared;
using AutoBidShared.Concurrency;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// Holds one session and a visited-URL set across calls, so a single instance carries login
    /// state and crawl history from one operation to the next.
    /// </summary>
    internal sealed class BrareliaTenderFileDownloader
    {
        /// <summary>
        /// Root for every endpoint built here; relative links found in responses are resolved
        /// against the referer instead.
        /// </summary>
        private const string BaseUrl = "https://xsxejy.brarelia.gov.cn/xe";
        /// <summary>
        /// Serves two purposes: it is the marker that text, names and URLs must contain to count as
        /// tender content, and it is the extension given to saved tender files.
        /// </summary>
        private const string TenderExtension = ".招标文件";
        private readonly string _baseDir;
        private readonly BrareliaCaAuthenticatedSession _session;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();
        /// <summary>
        /// Ordinal comparison, so URLs differing only in case are requested separately, unlike the
        /// case-insensitive per-scan set in CollectCandidates.
        /// </summary>
        private readonly HashSet<string> _visitedUrls = new HashSet<string>(StringComparer.Ordinal);

        public BrareliaTenderFileDownloader(string baseDir)
        {
            _baseDir = baseDir;
            _session = new BrareliaCaAuthenticatedSession(baseDir);
            // Lifts the serializer's default length limit so that large search responses
            // deserialize instead of throwing.
            _serializer.MaxJsonLength = int.MaxValue;
        }

        /// <summary>
        /// Runs DownloadCore inside GlobalCaMutex.Execute with a label and the logger's Info and
        /// Warn callbacks, and returns the saved file path it produces.
        /// </summary>
        public string Download(string sourceProjectId, string outputDir, string caPin)
        {
            return GlobalCaMutex.Execute<string>("download tender package", Logger.Info, Logger.Warn, () => DownloadCore(sourceProjectId, outputDir, caPin));
        }
        /// <summary>
        /// Tries three sources in a fixed order and returns the first saved path: the direct
        /// package URL, links scraped from the project file form page, and then the guessed
        /// metadata endpoints. It throws if none of them yields a file.
        /// </summary>
        private string DownloadCore(string sourceProjectId, string outputDir, string caPin)
        {
            if (string.IsNullOrWhiteSpace(sourceProjectId)) throw new InvalidOperationException("source_project_id is required.");
            // A blank output directory falls back to the shared "downloads" data path. The
            // directory is created before the PIN check, so it exists even when the call then
            // fails for a missing PIN.
            outputDir = string.IsNullOrWhiteSpace(outputDir) ? RuntimePaths.GetDataPath(_baseDir, "downloads") : outputDir;
            System.IO.Directory.CreateDirectory(outputDir);
            if (string.IsNullOrWhiteSpace(caPin)) throw new InvalidOperationException("萧山签章锁 PIN 不能为空，无法下载交易文件。");
            // Clears URLs from any earlier download so this run can request them again; within the
            // run the set stops the recursive text scans from fetching the same URL twice.
            _visitedUrls.Clear();
            Login(caPin.Trim());
            // TryDownloadDirectPackage catches its own failures and returns an empty string, so a
            // failed direct attempt falls through to page scraping.
            string downloaded = TryDownloadDirectPackage(sourceProjectId, outputDir);
            if (!string.IsNullOrWhiteSpace(downloaded)) return downloaded;
            // The same form URL is used as the referer for the direct package request, and here as
            // the base for resolving relative links found on the page.
            string pageUrl = BaseUrl + "/projectfile/projectfileform?readOnly=true&id=" + UrlEncode(sourceProjectId);
            Logger.Info("Opening tender file page: " + pageUrl);
            BrareliaHttpResponse pageResponse = _session.GetResponse(pageUrl, BrareliaCaAuthenticatedSession.HtmlHeaders(BaseUrl + "/index"));
            string html = pageResponse.Text;
            // Unlike the metadata endpoints, which skip login pages, a login page here stops the
            // whole download, because both later steps depend on this page's content.
            if (BrareliaCaAuthenticatedSession.IsLoginPage(pageResponse, html)) throw new InvalidOperationException("交易文件页面要求使用萧山签章锁 PIN 登录。");
            downloaded = TryDownloadFromText(html, pageUrl, outputDir, sourceProjectId);
            if (!string.IsNullOrWhiteSpace(downloaded)) return downloaded;
            // Passes the page HTML so that project ids embedded in it add more endpoint sets
            // besides the one for sourceProjectId.
            downloaded = TryKnownMetadataEndpoints(sourceProjectId, html, pageUrl, outputDir);
            if (!string.IsNullOrWhiteSpace(downloaded)) return downloaded;
            throw new InvalidOperationException("Tender file download link was not found for source_project_id=" + sourceProjectId);
        }

        /// <summary>
        /// Validates the input, logs in, finds the single project matching the transaction code,
        /// and reports whether its clarification HTML holds records. Every failure surfaces as
        /// ClarificationCheckException with a code: INVALID_REQUEST, LOGIN_FAILED, HTTP_ERROR or
        /// INVALID_RESPONSE. Message is the Chinese yes or no that matches HasClarificationFile.
        /// </summary>
        internal ClarificationCheckResult CheckClarification(string transactionCode, string source, string caPin)
        {
            // A null code becomes empty and is then rejected, so whitespace-only codes also fail
            // as INVALID_REQUEST.
            string normalizedCode = (transactionCode ?? "").Trim();
            if (normalizedCode.Length == 0)
            {
                throw new ClarificationCheckException("INVALID_REQUEST", "Transaction code must not be empty.");
            }
            if (string.IsNullOrWhiteSpace(caPin))
            {
                throw new ClarificationCheckException("INVALID_REQUEST", "萧山签章锁 PIN 不能为空。");
            }
            string normalizedSource;
            try
            {
                // Normalize reports a bad source as ArgumentException, which is rewrapped so
                // callers only have to handle the one exception type.
                normalizedSource = ClarificationProjectSource.Normalize(source);
            }
            catch (ArgumentException exception)
            {
                throw new ClarificationCheckException("INVALID_REQUEST", exception.Message, exception);
            }
            try
            {
                // Any exception during login, including the InvalidOperationException produced by
                // Login, is reported as LOGIN_FAILED with the inner message appended.
                Login(caPin.Trim());
            }
            catch (Exception exception)
            {
                throw new ClarificationCheckException("LOGIN_FAILED", "CA login failed: " + exception.Message, exception);
            }
            // Exceptions thrown by the search and by the HTML fetch already carry their codes and
            // propagate unchanged.
            ClarificationProjectMatch project = SearchClarificationProject(normalizedCode, normalizedSource);
            string html = GetClarificationHtml(project.ProjectId);
            bool hasRecords;
            try
            {
                // Only InvalidOperationException from the classifier is mapped to
                // INVALID_RESPONSE; any other exception type propagates as is.
                hasRecords = ClarificationHtmlClassifier.HasRecords(html);
            }
            catch (InvalidOperationException exception)
            {
                throw new ClarificationCheckException("INVALID_RESPONSE", exception.Message, exception);
            }
            return new ClarificationCheckResult
            {
                Ok = true, Message = hasRecords ? "是" : "否", TransactionCode = normalizedCode,
                ProjectId = project.ProjectId, ProjectSource = normalizedSource,
                MatchedProjectSources = project.Sources, HasClarificationFile = hasRecords, Timestamp = DateTime.Now
            };
        }

        /// <summary>
        /// Posts the transaction code to each selected list's search endpoint, collects the
        /// dictionary rows from each JSON reply, and lets ClarificationProjectResolver choose the
        /// project. "all" queries my_tenders first and then unopened; a source matching neither
        /// name adds no query, and Resolve then receives empty lists.
        /// </summary>
        private ClarificationProjectMatch SearchClarificationProject(string transactionCode, string source)
        {
            List<string> sources = new List<string>();
            if (source == "all" || source == "my_tenders") sources.Add("my_tenders");
            if (source == "all" || source == "unopened") sources.Add("unopened");
            // Keys are compared case-insensitively, and each source writes its rows once, so a
            // source that appears in the list always has an entry, even one with no rows.
            Dictionary<string, IList<IDictionary<string, object>>> rowsBySource =
                new Dictionary<string, IList<IDictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
            foreach (string currentSource in sources)
            {
                string searchUrl = currentSource == "my_tenders"
                    ? BaseUrl + "/tenderproject/searchTenderproject"
                    : BaseUrl + "/bidfinancing/searchBidfinancing";
                string referer = currentSource == "my_tenders"
                    ? BaseUrl + "/tenderproject/mytenderlist"
                    : BaseUrl + "/bidfinancing/tenderlist";
                Dictionary<string, string> fields = new Dictionary<string, string>();
                // The search sends page 1 only, with the row count shown below; rows on later
                // pages are never requested.
                fields["q"] = transactionCode;
                fields["page"] = "1";
                fields["rows"] = "23";
                BrareliaHttpResponse response;
                try
                {
                    // Only WebException becomes HTTP_ERROR here; the message names the source and
                    // gives either the HTTP status number or the transport status.
                    response = _session.PostForm(searchUrl, fields,
                        BrareliaCaAuthenticatedSession.AjaxPostHeaders(referer));
                }
                catch (WebException exception)
                {
                    throw new ClarificationCheckException("HTTP_ERROR",
                        currentSource + " project search failed: " + DescribeWebException(exception), exception);
                }
                string text = response.Text;
                // A search that lands on the login page means the session is not accepted, so it
                // fails now rather than being parsed as JSON.
                if (BrareliaCaAuthenticatedSession.IsLoginPage(response, text))
                {
                    throw new ClarificationCheckException("INVALID_RESPONSE",
                        currentSource + " project search was redirected to the login page.");
                }
                IDictionary<string, object> payload;
                try
                {
                    // The as-cast gives null when the JSON is valid but is not an object, and the
                    // null check below reports that case as missing rows.
                    payload = _serializer.DeserializeObject(text) as IDictionary<string, object>;
                }
                catch (Exception exception)
                {
                    throw new ClarificationCheckException("INVALID_RESPONSE",
                        currentSource + " project search did not return JSON.", exception);
                }
                object rowsValue;
                System.Collections.IEnumerable rowsEnumerable;
                // A string is itself IEnumerable, so it is excluded explicitly. Otherwise
                // "rows":"x" would be iterated character by character instead of being rejected.
                if (payload == null || !payload.TryGetValue("rows", out rowsValue)
                    || (rowsEnumerable = rowsValue as System.Collections.IEnumerable) == null || rowsValue is string)
                {
                    throw new ClarificationCheckException("INVALID_RESPONSE",
                        currentSource + " project search response is missing rows.");
                }
                List<IDictionary<string, object>> rows = new List<IDictionary<string, object>>();
                // Items that are not JSON objects are skipped without an error, so a rows array of
                // numbers produces an empty list.
                foreach (object item in rowsEnumerable)
                {
                    IDictionary<string, object> row = item as IDictionary<string, object>;
                    if (row != null) rows.Add(row);
                }
                rowsBySource[currentSource] = rows;
            }
            return ClarificationProjectResolver.Resolve(transactionCode, sources, rowsBySource);
        }

        /// <summary>
        /// Fetches the clarification fragment for the project through the progress endpoint, with
        /// the project's tender form page as referer. The reply must not be a login page and must
        /// declare text/html, or INVALID_RESPONSE is thrown.
        /// </summary>
        private string GetClarificationHtml(string projectId)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["type"] = "2";
            fields["projectId"] = projectId;
            string referer = BaseUrl + "/tenderprogress/tenderform?projectId=" + UrlEncode(projectId);
            BrareliaHttpResponse response;
            try
            {
                response = _session.PostForm(BaseUrl + "/tenderprogress/getProjectInfoByType", fields,
                    BrareliaCaAuthenticatedSession.AjaxPostHeaders(referer));
            }
            catch (WebException exception)
            {
                throw new ClarificationCheckException("HTTP_ERROR",
                    "Clarification query failed: " + DescribeWebException(exception), exception);
            }
            string html = response.Text;
            if (BrareliaCaAuthenticatedSession.IsLoginPage(response, html))
            {
                throw new ClarificationCheckException("INVALID_RESPONSE",
                    "Clarification query was redirected to the login page.");
            }
            // A missing Content-Type counts as unexpected and is reported as "missing" rather than
            // as an empty value.
            if ((response.ContentType ?? "").IndexOf("text/html", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new ClarificationCheckException("INVALID_RESPONSE",
                    "Clarification query returned unexpected content type: " + (string.IsNullOrWhiteSpace(response.ContentType) ? "missing" : response.ContentType) + ".");
            }
            return html;
        }

        /// <summary>
        /// Gives the numeric HTTP status when the server answered, e.g. "HTTP 500"; otherwise it
        /// gives the transport status name, such as Timeout or NameResolutionFailure.
        /// </summary>
        private static string DescribeWebException(WebException exception)
        {
            HttpWebResponse response = exception.Response as HttpWebResponse;
            if (response != null) return "HTTP " + ((int)response.StatusCode);
            return exception.Status.ToString();
        }
        /// <summary>
        /// Requests the package endpoint for the project id and converts every exception into a
        /// warning and an empty result. Because the candidate has no file name, the file is kept
        /// only if the response's disposition or URL carries the tender marker.
        /// </summary>
        private string TryDownloadDirectPackage(string sourceProjectId, string outputDir)
        {
            string url = BaseUrl + "/projectfile/downloadTPBuyprojectfilePakge?id=" + UrlEncode(sourceProjectId);
            string referer = BaseUrl + "/projectfile/projectfileform?readOnly=true&id=" + UrlEncode(sourceProjectId);
            try
            {
                Logger.Info("Downloading tender package: " + url);
                return TryDownloadCandidate(new DownloadCandidate { Url = url, FileName = "" }, referer, outputDir, sourceProjectId);
            }
            catch (Exception exception)
            {
                Logger.Warn("Direct tender package download failed: " + url + " | " + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Builds nine endpoint URLs for each resolved id, in id order, and tries them one by one
        /// until one yields a file; e.g. two ids give at most 18 requests. Login-page replies are
        /// skipped silently and exceptions are logged, so one bad endpoint never stops the rest.
        /// </summary>
        private string TryKnownMetadataEndpoints(string sourceProjectId, string pageText, string referer, string outputDir)
        {
            List<string> endpoints = new List<string>();
            foreach (string projectFileId in ResolveProjectFileIds(sourceProjectId, pageText))
            {
                string encodedId = UrlEncode(projectFileId);
                endpoints.Add(BaseUrl + "/projectfile/getTPProjectfileById?id=" + encodedId + "&process=true");
                endpoints.Add(BaseUrl + "/projectfile/getTPProjectfileById?id=" + encodedId);
                endpoints.Add(BaseUrl + "/attachment/getAttachmentByCiteIdAndFileType?citeid=" + encodedId + "&fileType=2");
                endpoints.Add(BaseUrl + "/projectfile/getProjectFileByProjectId?id=" + encodedId);
                endpoints.Add(BaseUrl + "/projectfile/getProjectFileList?id=" + encodedId);
                endpoints.Add(BaseUrl + "/projectfile/getFileList?id=" + encodedId);
                endpoints.Add(BaseUrl + "/projectfile/list?id=" + encodedId);
                endpoints.Add(BaseUrl + "/projectfile/projectfilelist?id=" + encodedId);
                endpoints.Add(BaseUrl + "/projectfile/search?id=" + encodedId);
            }
            foreach (string endpoint in endpoints)
            {
                try
                {
                    Logger.Info("Trying tender metadata endpoint: " + endpoint);
                    BrareliaHttpResponse response = _session.GetResponse(endpoint, BrareliaCaAuthenticatedSession.AjaxHeaders(referer));
                    string text = response.Text;
                    // A login page here is treated as "not this endpoint", not as a failed
                    // session.
                    if (BrareliaCaAuthenticatedSession.IsLoginPage(response, text)) continue;
                    string downloaded = TryDownloadFromText(text, endpoint, outputDir, sourceProjectId);
                    if (!string.IsNullOrWhiteSpace(downloaded)) return downloaded;
                }
                catch (Exception exception)
                {
                    Logger.Warn("Tender metadata endpoint failed: " + endpoint + " | " + exception.Message);
                }
            }
            return "";
        }

        /// <summary>
        /// Scans text for candidates and tries them in discovery order, returning the first saved
        /// path. Together with TryDownloadCandidate this recurses through nested text responses,
        /// and it ends because each URL is requested only once per download.
        /// </summary>
        private string TryDownloadFromText(string text, string referer, string outputDir, string sourceProjectId)
        {
            List<DownloadCandidate> candidates = CollectCandidates(text, referer);
            Logger.Info("Tender download candidates: " + candidates.Count);
            foreach (DownloadCandidate candidate in candidates)
            {
                try
                {
                    string downloaded = TryDownloadCandidate(candidate, referer, outputDir, sourceProjectId);
                    if (!string.IsNullOrWhiteSpace(downloaded)) return downloaded;
                }
                catch (Exception exception)
                {
                    Logger.Warn("Tender download candidate failed: " + candidate.Url + " | " + exception.Message);
                }
            }
            return "";
        }

        /// <summary>
        /// Gathers candidate URLs from text in four passes, each deduplicated by normalized URL
        /// ignoring case: quoted link attributes, quoted absolute or site-path strings, filePath or
        /// downloadUrl style key-value pairs, and input tags named like filePath. The last two
        /// passes are gated on the 600 characters around the match, or on the value looking like a
        /// download, and they also add guessed download URLs for bare relative paths.
        /// </summary>
        private List<DownloadCandidate> CollectCandidates(string text, string referer)
        {
            List<DownloadCandidate> candidates = new List<DownloadCandidate>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(text)) return candidates;
            // Matches quoted values of href, src, data-url, data-href or url; the backreference
            // requires the closing quote to match the opening one.
            foreach (Match match in Regex.Matches(text, "(?:href|src|data-url|data-href|url)\\s*=\\s*([\"'])(?<value>.*?)\\1", RegexOptions.IgnoreCase))
            {
                string value = match.Groups["value"].Value;
                if (IsStaticAssetUrl(value)) continue;
                AddCandidate(candidates, seen, value, "", referer);
            }
            // Catches quoted strings in scripts or JSON that start with a scheme or a known site
            // path, even when no attribute name comes before them.
            foreach (Match match in Regex.Matches(text, "([\"'])(?<value>(?:https?://|/xe/|/mutil/|/projectfile/)[^\"']+)\\1", RegexOptions.IgnoreCase))
            {
                string value = match.Groups["value"].Value;
                if (IsStaticAssetUrl(value)) continue;
                AddCandidate(candidates, seen, value, "", referer);
            }
            // Finds pairs such as filePath: 'x' or downloadUrl="x"; here the value is HTML-decoded
            // before the checks so that entity-encoded paths compare correctly.
            foreach (Match match in Regex.Matches(text, "(?:filePath|filepath|path|downloadUrl|downloadurl|fileUrl|fileurl)\\s*[:=]\\s*([\"'])(?<value>.*?)\\1", RegexOptions.IgnoreCase))
            {
                string value = WebUtility.HtmlDecode(match.Groups["value"].Value);
                // The window spans up to 600 characters on each side of the match start, and it
                // supplies both the file name and the tender marker test.
                string context = ContextAround(text, match.Index, 600);
                string name = ResolveFileNameFromContext(context);
                if (LooksLikeTenderContext(context) || LooksLikeDownloadValue(value))
                {
                    AddCandidate(candidates, seen, value, name, referer);
                    AddMetadataCandidates(candidates, seen, value, name, referer);
                }
            }
            // Hidden inputs often hold the path in their value attribute, which the key-value pass
            // cannot see because attributes use quotes after "value", not after the id.
            foreach (Match match in Regex.Matches(text, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string tag = match.Value;
                string id = GetAttribute(tag, "id");
                string name = GetAttribute(tag, "name");
                // The id is used when present and the name only as a fallback, so an input with a
                // non-matching id is skipped even if its name contains filePath.
                string joined = FirstNonEmpty(id, name);
                if (joined.IndexOf("filePath", StringComparison.OrdinalIgnoreCase) >= 0 || joined.IndexOf("filepath", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string value = WebUtility.HtmlDecode(GetAttribute(tag, "value"));
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        string context = ContextAround(text, match.Index, 600);
                        string fileName = ResolveFileNameFromContext(context);
                        if (LooksLikeTenderContext(context) || LooksLikeDownloadValue(value))
                        {
                            AddCandidate(candidates, seen, value, fileName, referer);
                            AddMetadataCandidates(candidates, seen, value, fileName, referer);
                        }
                    }
                }
            }
            return candidates;
        }

        /// <summary>
        /// Turns a bare relative file path into seven guessed download URLs, each passed through
        /// AddCandidate with the same name. Absolute URLs and paths starting with "/" are left to
        /// the regular pass, since they already resolve to a concrete URL.
        /// </summary>
        private void AddMetadataCandidates(List<DownloadCandidate> candidates, HashSet<string> seen, string filePath, string fileName, string referer)
        {
            if (string.IsNullOrWhiteSpace(filePath) || IsHttpUrl(filePath) || filePath.StartsWith("/", StringComparison.Ordinal)) return;
            string encodedPath = UrlEncode(filePath);
            string encodedName = UrlEncode(fileName);
            string[] urls =
            {
                BaseUrl + "/mutil/download?filePath=" + encodedPath,
                BaseUrl + "/mutil/download?path=" + encodedPath,
                BaseUrl + "/mutil/download?filename=" + encodedName + "&filePath=" + encodedPath,
                BaseUrl + "/mutil/download2?filePath=" + encodedPath,
                BaseUrl + "/mutil/download2?path=" + encodedPath,
                BaseUrl + "/projectfile/download?filePath=" + encodedPath,
                BaseUrl + "/projectfile/downLoadFile?filePath=" + encodedPath
            };
            foreach (string url in urls)
            {
                AddCandidate(candidates, seen, url, fileName, referer);
            }
        }

        /// <summary>
        /// Filters a raw value and adds it as a normalized absolute URL if it is new. The steps, in
        /// order: drop empty values and javascript: links; drop static assets unless they carry the
        /// tender marker; require download-like text or the marker; drop form-page links that lack
        /// both "download" and the marker, so the scraped page is not queued again.
        /// </summary>
        private static void AddCandidate(List<DownloadCandidate> candidates, HashSet<string> seen, string value, string fileName, string referer)
        {
            value = WebUtility.HtmlDecode((value ?? "").Trim());
            if (value.Length == 0 || value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) return;
            if (IsStaticAssetUrl(value) && !LooksLikeTenderContext(value)) return;
            if (!LooksLikeDownloadValue(value) && !LooksLikeTenderContext(value)) return;
            if (value.IndexOf("projectfileform", StringComparison.OrdinalIgnoreCase) >= 0
                && value.IndexOf("download", StringComparison.OrdinalIgnoreCase) < 0
                && !LooksLikeTenderContext(value)) return;
            string url = NormalizeUrl(value, referer);
            // seen.Add returning false means an earlier pass produced the same URL ignoring case;
            // that earlier entry, and its file name, wins.
            if (url.Length == 0 || !seen.Add(url)) return;
            candidates.Add(new DownloadCandidate { Url = url, FileName = fileName });
        }

        /// <summary>
        /// Requests one candidate. A non-attachment text response is scanned for more candidates
        /// instead of being saved. A binary response is saved to outputDir only if it is non-empty,
        /// is not a static asset, and its disposition, name or URL carries the tender marker.
        /// Returns the saved path or an empty string; a login page reached through a text response
        /// throws.
        /// </summary>
        private string TryDownloadCandidate(DownloadCandidate candidate, string referer, string outputDir, string sourceProjectId)
        {
            if (IsStaticAssetUrl(candidate.Url) && !LooksLikeTenderContext(candidate.Url)) return "";
            // The URL is marked visited only after GetResponse returns, so a request that throws
            // is not recorded and the same URL may be tried again later.
            if (_visitedUrls.Contains(candidate.Url)) return "";
            BrareliaHttpResponse response = _session.GetResponse(candidate.Url, BrareliaCaAuthenticatedSession.DownloadHeaders(referer));
            _visitedUrls.Add(candidate.Url);
            string contentDisposition = response.ContentDisposition ?? "";
            string contentType = response.ContentType ?? "";
            bool isAttachment = contentDisposition.IndexOf("attachment", StringComparison.OrdinalIgnoreCase) >= 0;
            string dispositionName = ResolveContentDispositionFileName(contentDisposition);
            string urlName = UrlFileName(candidate.Url);
            string decodedUrlName = DecodeFileNameText(WebUtility.UrlDecode(candidate.Url));
            // The marker is checked in five places, including the whole URL percent-decoded and
            // the raw disposition header re-decoded, so a name that arrives in either encoding
            // still counts.
            bool looksTender = LooksLikeTenderContext(dispositionName) || LooksLikeTenderContext(candidate.FileName)
                || LooksLikeTenderContext(urlName) || LooksLikeTenderContext(decodedUrlName)
                || LooksLikeTenderContext(DecodeFileNameText(contentDisposition));
            // Names are preferred in this order: disposition header, scraped name, last URL
            // segment, and a generated "tender_<id>" name with the tender extension.
            string fileName = FirstNonEmpty(dispositionName, candidate.FileName, urlName, "tender_" + sourceProjectId + TenderExtension);
            // A name that carries the marker but ends in another extension has its last extension
            // replaced; e.g. a name ending in .zip keeps its stem and gets TenderExtension
            // instead.
            if (!fileName.EndsWith(TenderExtension, StringComparison.OrdinalIgnoreCase) && LooksLikeTenderContext(fileName))
                fileName = System.IO.Path.ChangeExtension(fileName, TenderExtension);
            // Names with no extension at all, such as a bare URL segment, get TenderExtension
            // appended, so the saved file always has one.
            if (System.IO.Path.GetExtension(fileName).Length == 0) fileName += TenderExtension;
            fileName = SanitizeFileName(fileName);
            // An attachment disposition forces the binary path even for HTML or JSON content
            // types, so an attached text file is saved and not scanned.
            if (!isAttachment && IsTextContent(contentType, response.Body))
            {
                string nested = DecodeText(response.Body);
                if (BrareliaCaAuthenticatedSession.IsLoginPage(response, nested)) throw new InvalidOperationException("Download candidate redirected to login.");
                return TryDownloadFromText(nested, candidate.Url, outputDir, sourceProjectId);
            }
            // This runs after the text branch, so an empty body with a text content type has
            // already returned through the empty scan and never reaches here.
            if (response.Body == null || response.Body.Length == 0) return "";
            if (IsStaticAssetFileName(fileName) || IsStaticAssetContent(contentType)) return "";
            if (!looksTender)
            {
                return "";
            }
            // An existing file of the same name in outputDir is overwritten.
            string path = System.IO.Path.Combine(outputDir, fileName);
            System.IO.File.WriteAllBytes(path, response.Body);
            if (!System.IO.File.Exists(path)) return "";
            Logger.Info("Tender file downloaded: " + path);
            return path;
        }

        /// <summary>
        /// Returns sourceProjectId first, then input values whose id (or name) mentions
        /// projectfileId or projectId, then digit-only values of projectfileId or projectId pairs
        /// in scripts. Order is kept and duplicates are dropped, so the caller's own id is always
        /// tried first.
        /// </summary>
        private static IEnumerable<string> ResolveProjectFileIds(string sourceProjectId, string pageText)
        {
            List<string> ids = new List<string>();
            AddId(ids, sourceProjectId);
            foreach (Match match in Regex.Matches(pageText ?? "", "<input\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string tag = match.Value;
                string name = FirstNonEmpty(GetAttribute(tag, "id"), GetAttribute(tag, "name"));
                if (name.IndexOf("projectfileId", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("projectId", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    AddId(ids, WebUtility.HtmlDecode(GetAttribute(tag, "value")));
                }
            }
            // Only all-digit values are taken from script pairs, while input values are taken as
            // they are after HTML decoding.
            foreach (Match match in Regex.Matches(pageText ?? "", "(?:projectfileId|projectId)\\s*[:=]\\s*([\"'])(?<value>\\d+)\\1", RegexOptions.IgnoreCase))
            {
                AddId(ids, match.Groups["value"].Value);
            }
            return ids;
        }

        /// <summary>
        /// Trims the value, skips empty ones, and skips any that match an existing entry ignoring
        /// case. It uses a linear scan, which keeps the order of first appearance.
        /// </summary>
        private static void AddId(List<string> ids, string value)
        {
            value = (value ?? "").Trim();
            if (value.Length == 0) return;
            foreach (string id in ids)
            {
                if (string.Equals(id, value, StringComparison.OrdinalIgnoreCase)) return;
            }
            ids.Add(value);
        }
        /// <summary>
        /// Turns only BrareliaCaSessionException into InvalidOperationException, keeping its
        /// message; other exceptions from the session propagate with their own type.
        /// </summary>
        private void Login(string caPin)
        {
            try { _session.Login(caPin); }
            catch (BrareliaCaSessionException recognizedException) { throw new InvalidOperationException(recognizedException.Message, recognizedException); }
        }

        /// <summary>
        /// A response counts as text when its content type names a text-like type. With no such
        /// type, it counts as text when the first byte is '&lt;', '{' or '['. An empty body with a
        /// non-text type is therefore never text.
        /// </summary>
        private static bool IsTextContent(string contentType, byte[] body)
        {
            contentType = contentType ?? "";
            if (contentType.IndexOf("text/", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("html", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("ecmascript", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("css", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (body == null || body.Length == 0) return false;
            byte first = body[0];
            return first == '<' || first == '{' || first == '[';
        }

        /// <summary>
        /// Always decodes as UTF-8, whatever charset the response declares; invalid byte sequences
        /// become replacement characters.
        /// </summary>
        private static string DecodeText(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return "";
            return new UTF8Encoding(false).GetString(bytes);
        }

        /// <summary>
        /// Prefers the RFC 5987 form filename*=UTF-8''..., percent-decoded; otherwise it takes the
        /// plain filename= value, quoted or not, URL-decoded. E.g. attachment;
        /// filename*=UTF-8''a%20b.pdf gives "a b.pdf". Both results then go through
        /// DecodeFileNameText.
        /// </summary>
        private static string ResolveContentDispositionFileName(string contentDisposition)
        {
            if (string.IsNullOrWhiteSpace(contentDisposition)) return "";
            Match utf8Match = Regex.Match(contentDisposition, "filename\\*=UTF-8''(?<value>[^;]+)", RegexOptions.IgnoreCase);
            if (utf8Match.Success) return DecodeFileNameText(Uri.UnescapeDataString(utf8Match.Groups["value"].Value.Trim('"')));
            Match match = Regex.Match(contentDisposition, "filename\\s*=\\s*\"?(?<value>[^\";]+)\"?", RegexOptions.IgnoreCase);
            return match.Success ? DecodeFileNameText(WebUtility.UrlDecode(match.Groups["value"].Value.Trim())) : "";
        }

        /// <summary>
        /// Repairs names whose GB18030 bytes were read one byte per character. The re-decoded form
        /// is used when it adds CJK characters the original lacked, or when only it ends in
        /// TenderExtension; otherwise the trimmed original is returned.
        /// </summary>
        private static string DecodeFileNameText(string value)
        {
            value = (value ?? "").Trim();
            if (value.Length == 0) return "";
            string decoded = DecodeLatin1AsGb18030(value);
            if (!string.IsNullOrWhiteSpace(decoded) && !ContainsCjk(value) && ContainsCjk(decoded)) return decoded;
            if (!value.EndsWith(TenderExtension, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(decoded)
                && decoded.EndsWith(TenderExtension, StringComparison.OrdinalIgnoreCase)) return decoded;
            return value;
        }

        /// <summary>
        /// Treats each character as one byte and decodes the bytes as GB18030. It returns an empty
        /// string if any character is above 255, which means the text is already real Unicode, or
        /// if the encoding is unavailable or decoding throws.
        /// </summary>
        private static string DecodeLatin1AsGb18030(string value)
        {
            try
            {
                byte[] bytes = new byte[value.Length];
                for (int index = 0; index < value.Length; index++)
                {
                    char current = value[index];
                    if (current > 255) return "";
                    bytes[index] = (byte)current;
                }
                return Encoding.GetEncoding("GB18030").GetString(bytes);
            }
            catch { return ""; }
        }

        /// <summary>
        /// Checks only the basic CJK Unified Ideographs block, U+4E00 to U+9FFF, so text with only
        /// extension-block or full-width characters counts as non-CJK.
        /// </summary>
        private static bool ContainsCjk(string value)
        {
            string text = value ?? "";
            for (int index = 0; index < text.Length; index++)
            {
                char current = text[index];
                if (current >= '\u4e00' && current <= '\u9fff') return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for fileName, filename, name and title pairs in that order and takes the first
        /// value that carries the tender marker. Failing that, it takes the run of text around the
        /// marker that contains no quotes or angle brackets, or returns an empty string.
        /// </summary>
        private static string ResolveFileNameFromContext(string context)
        {
            foreach (string key in new[] { "fileName", "filename", "name", "title" })
            {
                Match match = Regex.Match(context ?? "", key + "\\s*[:=]\\s*([\"'])(?<value>.*?)\\1", RegexOptions.IgnoreCase);
                if (match.Success && LooksLikeTenderContext(match.Groups["value"].Value)) return WebUtility.HtmlDecode(match.Groups["value"].Value);
            }
            Match textMatch = Regex.Match(context ?? "", "[^\"'<>]*" + Regex.Escape(TenderExtension) + "[^\"'<>]*", RegexOptions.IgnoreCase);
            return textMatch.Success ? WebUtility.HtmlDecode(textMatch.Value.Trim()) : "";
        }

        /// <summary>
        /// Clamps the window to the text. E.g. text length 2500, index 2400, radius 600 gives start
        /// 1800 and length min(700, 1200) = 700; index 100 gives start 0 and length 1200.
        /// </summary>
        private static string ContextAround(string text, int index, int radius)
        {
            int start = Math.Max(0, index - radius);
            int length = Math.Min(text.Length - start, radius * 2);
            return text.Substring(start, length);
        }

        /// <summary>
        /// Null is treated as empty and gives false; both marker checks are plain substring tests.
        /// </summary>
        private static bool LooksLikeTenderContext(string value)
        {
            value = value ?? "";
            return value.IndexOf(TenderExtension, StringComparison.OrdinalIgnoreCase) >= 0
                || value.IndexOf("电子招标文件", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True for values containing download, /down, /mutil/ or the tender marker. The
        /// percent-decoded value is also checked, so an URL-encoded marker in a query string still
        /// matches.
        /// </summary>
        private static bool LooksLikeDownloadValue(string value)
        {
            value = value ?? "";
            string lower = value.ToLowerInvariant();
            return lower.IndexOf("download", StringComparison.OrdinalIgnoreCase) >= 0
                || lower.IndexOf("/down", StringComparison.OrdinalIgnoreCase) >= 0
                || lower.IndexOf("downloadfile", StringComparison.OrdinalIgnoreCase) >= 0
                || lower.IndexOf("/mutil/", StringComparison.OrdinalIgnoreCase) >= 0
                || lower.IndexOf(TenderExtension, StringComparison.OrdinalIgnoreCase) >= 0
                || WebUtility.UrlDecode(value).IndexOf(TenderExtension, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Strips any query or fragment before checking the extension, e.g. ".../app.js?v=3" counts
        /// as a .js asset. Absolute URLs use their parsed path; if parsing fails, the raw value is
        /// checked instead.
        /// </summary>
        private static bool IsStaticAssetUrl(string value)
        {
            value = WebUtility.HtmlDecode(value ?? "").Trim();
            if (value.Length == 0) return false;
            try
            {
                string path = IsHttpUrl(value) ? new Uri(value).AbsolutePath : value;
                int queryIndex = path.IndexOfAny(new[] { '?', '#' });
                if (queryIndex >= 0) path = path.Substring(0, queryIndex);
                return IsStaticAssetFileName(path);
            }
            catch { return IsStaticAssetFileName(value); }
        }

        /// <summary>
        /// Checks only the last extension against a fixed list of script, style, image and font
        /// types; names with no extension are never assets.
        /// </summary>
        private static bool IsStaticAssetFileName(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName ?? "");
            if (string.IsNullOrWhiteSpace(extension)) return false;
            switch (extension.ToLowerInvariant())
            {
                case ".js":
                case ".css":
                case ".map":
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".bmp":
                case ".svg":
                case ".ico":
                case ".ttf":
                case ".eot":
                case ".woff":
                case ".woff2":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Catches responses whose type marks them as scripts, stylesheets, images or fonts even
        /// when the file name does not.
        /// </summary>
        private static bool IsStaticAssetContent(string contentType)
        {
            contentType = contentType ?? "";
            return contentType.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("ecmascript", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("text/css", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("image/", StringComparison.OrdinalIgnoreCase) >= 0
                || contentType.IndexOf("font/", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Absolute http(s) values are kept as they are, protocol-relative ones get https:, and
        /// anything else is resolved against the referer. E.g. "download?id=5" with a referer
        /// ending in /xe/projectfile/projectfileform gives .../xe/projectfile/download?id=5. A
        /// value that cannot be resolved becomes an empty string, which AddCandidate then drops.
        /// </summary>
        private static string NormalizeUrl(string value, string referer)
        {
            try
            {
                if (IsHttpUrl(value)) return value;
                if (value.StartsWith("//", StringComparison.Ordinal)) return "https:" + value;
                return new Uri(new Uri(string.IsNullOrWhiteSpace(referer) ? "https://xsxejy.brarelia.gov.cn/xe/" : referer), value).ToString();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Scheme check only, ignoring case; the caller must pass a non-null string.
        /// </summary>
        private static bool IsHttpUrl(string value)
        {
            return value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the decoded last path segment of an absolute URL, or an empty string when the
        /// URL cannot be parsed, e.g. for a relative value.
        /// </summary>
        private static string UrlFileName(string url)
        {
            try { return DecodeFileNameText(WebUtility.UrlDecode(System.IO.Path.GetFileName(new Uri(url).AbsolutePath))); }
            catch { return ""; }
        }

        /// <summary>
        /// Replaces each character that is not allowed in file names with an underscore, then
        /// trims. A blank input gets a fixed default tender name.
        /// </summary>
        private static string SanitizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "tender.招标文件";
            foreach (char invalid in System.IO.Path.GetInvalidFileNameChars()) value = value.Replace(invalid, '_');
            return value.Trim();
        }

        /// <summary>
        /// The lookbehind stops a request for "id" from matching data-id or xml:id, so for
        /// &lt;input data-id="9" id="7"&gt; it returns "7". The attribute name is inserted into the
        /// pattern unescaped, and only quoted values are found.
        /// </summary>
        private static string GetAttribute(string tag, string name)
        {
            Match match = Regex.Match(tag, "(?<![\\w:-])" + name + "\\s*=\\s*([\"'])(.*?)\\1", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[2].Value : "";
        }

        /// <summary>
        /// Throws InvalidOperationException, with the JSON text in its message, when the JSON is
        /// not an object.
        /// </summary>
        private IDictionary<string, object> DeserializeDictionary(string json)
        {
            IDictionary<string, object> result = _serializer.DeserializeObject(json) as IDictionary<string, object>;
            if (result == null) throw new InvalidOperationException("Expected JSON object: " + json);
            return result;
        }

        /// <summary>
        /// Percent-encodes with EscapeDataString; null encodes as an empty string.
        /// </summary>
        private static string UrlEncode(string value) { return Uri.EscapeDataString(value ?? ""); }
        /// <summary>
        /// Returns an empty string for a null dictionary, a missing key or a null value; anything
        /// else is converted with Convert.ToString.
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// Whitespace-only strings count as empty; returns an empty string if every value is blank.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (string value in values) if (!string.IsNullOrWhiteSpace(value)) return value;
            return "";
        }

        /// <summary>
        /// Url is always absolute once added through AddCandidate; FileName may be empty when no
        /// name was found nearby.
        /// </summary>
        private sealed class DownloadCandidate
        {
            public string Url, FileName;
        }
    }
}
