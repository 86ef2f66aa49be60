/*
 * Uses the logged-in HTTP session to query the public announcement API and fetch a tender's
 * transaction file. HasClarification runs a type-3 announcement search. Download resolves an
 * announcement ID through a type-2 search unless the code is already numeric, reads the detail,
 * and picks its single transaction-file attachment. If three attempts fail, Download falls back to
 * the trading site's notice interface using the objectId from the last detail it read. Both paths
 * check the final download host and path and a PMS marker before writing the file atomically
 * through a temporary file. Calls to the dataflow API carry headers built by
 * ValtatoRequestSigning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace AutoBidTool.Valtato
{
    internal sealed class ValtatoAnnouncementClient
    {
        private const string BaseUrl = "https://bhb.hhtz.gov.cn/ybt/";
        private const string ApiUrl = BaseUrl + "api/dataflow";
        /// <summary>
        /// The session is shared with ValtatoPlatformSession and is never disposed here.
        /// </summary>
        private readonly ValtatoHttpSession _http;

        internal ValtatoAnnouncementClient(ValtatoHttpSession http)
        {
            _http = http;
        }

        /// <summary>
        /// Reads only the first page of up to 10 rows and keeps rows whose projectCode matches
        /// exactly.
        /// </summary>
        internal bool HasClarification(string projectCode)
        {
            IDictionary<string, object> response = Search(projectCode, 3);
            IList<IDictionary<string, object>> matches = ValtatoJson.Rows(ValtatoJson.Value(response, "records"))
                .Where(row => string.Equals(ValtatoJson.String(row, "projectCode"), projectCode, StringComparison.Ordinal))
                .ToList();
            int announced = ValtatoJson.Integer(response, "total", 0);
            // The reported total must cover the exact matches, and a positive total needs at least
            // one exact row. For example, total 2 with one match returns true, total 1 with none
            // throws, and total 0 with none returns false.
            if (announced < matches.Count || (announced > 0 && matches.Count == 0))
                throw new ValtatoException("clarification", "BJ_CLARIFICATION_FAILED",
                    "Clarification search did not return an exact projectCode result.");
            return announced > 0;
        }

        /// <summary>
        /// Returns targetPath once a file has been written; every earlier failure is retried or
        /// falls through to the legacy path.
        /// </summary>
        internal string Download(string projectCode, string targetPath)
        {
            Exception modernFailure = null;
            IDictionary<string, object> detail = null;
            string announcementId = "";
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    announcementId = ResolveAnnouncementId(projectCode);
                    detail = Detail(announcementId);
                    KeyValuePair<string, string> attachment = TransactionAttachment(detail);
                    DownloadBytes(attachment.Key, targetPath, "/ybt/oss/", BaseUrl);
                    return targetPath;
                }
                catch (Exception exception)
                {
                    // An ArgumentException comes from the output-path check in DownloadBytes and
                    // cannot succeed on retry, so it escapes immediately.
                    if (exception is ArgumentException)
                        throw;
                    modernFailure = exception;
                    // Waits 500 ms after the first failure and 1000 ms after the second, with no
                    // wait after the last.
                    if (attempt < 3) Thread.Sleep(500 * attempt);
                }
            }

            // detail is only reassigned on success, so this is the most recently read detail. A
            // non-numeric objectId ends the call with the modern failure attached.
            string noticeId = ValtatoJson.String(detail, "objectId");
            if (!Regex.IsMatch(noticeId, "^\\d+$"))
                throw new ValtatoException("download", "BJ_UNKNOWN",
                    "Public transaction-file interface failed before a legacy notice ID was available.", modernFailure);

            Exception lastFailure = null;
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    string attachmentId = ValtatoJson.String(LegacyAttachment(noticeId), "id");
                    // The legacy site must first confirm through candown that the attachment may
                    // be downloaded; a response without success true counts as a failed attempt.
                    ValtatoHttpResponse gate = _http.Get(
                        "https://bhb.hhtz.gov.cn/bj-tradding/xe/attachment/buyprojectnotice/candown",
                        new Dictionary<string, string> { { "id", attachmentId } },
                        ValtatoPlatformSession.Headers(
                            "Referer", "https://bhb.hhtz.gov.cn/bj-tradding/xe/notice/viewNotice",
                            "X-Requested-With", "XMLHttpRequest"), 60000);
                    if (!ValtatoJson.Boolean(ValtatoJson.Object(gate.Text, "Legacy download gate"), "success"))
                        throw new InvalidDataException("Legacy download gate rejected the transaction file.");
                    string download = "https://bhb.hhtz.gov.cn/bj-tradding/xe/attachment/download?id="
                                      + HttpUtility.UrlEncode(attachmentId);
                    DownloadBytes(download, targetPath, "/bj-tradding/pmint/downfile/", "https://bhb.hhtz.gov.cn/bj-tradding/xe/notice/viewNotice");
                    return targetPath;
                }
                catch (Exception exception)
                {
                    lastFailure = exception;
                    if (attempt < 3) Thread.Sleep(500 * attempt);
                }
            }
            // Carries the last legacy failure, or the modern one if no legacy attempt recorded an
            // exception.
            throw new ValtatoException("download", "BJ_UNKNOWN",
                "Both Valtato transaction-file interfaces failed after three attempts.", lastFailure ?? modernFailure);
        }

        private string ResolveAnnouncementId(string projectCode)
        {
            // An all-digit projectCode is taken as the announcement ID itself and skips the
            // search.
            if (Regex.IsMatch(projectCode, "^\\d+$")) return projectCode;
            List<IDictionary<string, object>> matches = ValtatoJson.Rows(ValtatoJson.Value(Search(projectCode, 2), "records"))
                .Where(row => string.Equals(ValtatoJson.String(row, "projectCode"), projectCode, StringComparison.Ordinal))
                .ToList();
            // Needs exactly one exact-code row on the first page, and its id must be all digits.
            if (matches.Count != 1)
                throw new InvalidDataException("Expected exactly one Valtato announcement for projectCode.");
            string result = ValtatoJson.String(matches[0], "id");
            if (!Regex.IsMatch(result, "^\\d+$"))
                throw new InvalidDataException("Announcement search returned an invalid ID.");
            return result;
        }

        private IDictionary<string, object> Search(string projectCode, int type)
        {
            // Paging values appear both in the signed parameters and in the URL query, so the two
            // must stay identical.
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "current", 1 }, { "size", 10 } };
            Dictionary<string, object> body = new Dictionary<string, object> { { "subjectType", 1 }, { "projectCode", projectCode }, { "type", type } };
            IDictionary<string, string> headers = SignedHeaders(parameters, body);
            headers["Content-Type"] = "application/json;charset=UTF-8";
            ValtatoHttpResponse response = _http.PostJson(ApiUrl + "/official_website/trading_announcement/page?current=1&size=10",
                body, headers, 30000);
            // A null from ValtatoJson.Dictionary becomes an empty dictionary, which
            // HasClarification reads as total 0 with no rows.
            return ValtatoJson.Dictionary(Result(response, "announcement search")) ?? new Dictionary<string, object>();
        }

        private IDictionary<string, object> Detail(string id)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "id", id } };
            ValtatoHttpResponse response = _http.Get(ApiUrl + "/official_website/trading_announcement/getById",
                new Dictionary<string, string> { { "id", id } }, SignedHeaders(parameters, null), 30000);
            return ValtatoJson.Dictionary(Result(response, "announcement detail")) ?? new Dictionary<string, object>();
        }

        private static KeyValuePair<string, string> TransactionAttachment(IDictionary<string, object> detail)
        {
            // otherFile may arrive as a JSON array or as a string containing JSON; strings are
            // parsed first.
            object value = ValtatoJson.Value(detail, "otherFile");
            if (value is string) value = ValtatoJson.Parse((string)value);
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            foreach (IDictionary<string, object> item in ValtatoJson.Rows(value))
            {
                string name = ValtatoJson.String(item, "fileName");
                string url = ValtatoJson.String(item, "fileUrl");
                // A relative fileUrl is resolved against BaseUrl, so "oss/a.交易文件" becomes a path
                // under /ybt/oss/.
                Uri uri = new Uri(new Uri(BaseUrl), url);
                if (name.EndsWith(".交易文件", StringComparison.Ordinal)
                    && Uri.UnescapeDataString(uri.AbsolutePath).EndsWith(".交易文件", StringComparison.Ordinal))
                {
                    // A file that qualifies by name but points off-host or outside /ybt/oss/ fails
                    // the whole call rather than being skipped.
                    if (!string.Equals(uri.Host, "bhb.hhtz.gov.cn", StringComparison.OrdinalIgnoreCase)
                        || !uri.AbsolutePath.StartsWith("/ybt/oss/", StringComparison.Ordinal))
                        throw new InvalidDataException("Transaction-file URL left the trusted YBT path.");
                    result.Add(new KeyValuePair<string, string>(uri.AbsoluteUri, name));
                }
            }
            // Zero qualifying attachments and several qualifying attachments both fail.
            if (result.Count != 1) throw new InvalidDataException("Expected exactly one .交易文件 attachment.");
            return result[0];
        }

        private IDictionary<string, object> LegacyAttachment(string noticeId)
        {
            string referer = "https://bhb.hhtz.gov.cn/bj-tradding/xe/notice/viewNotice?buyprojectnoticeId=" + noticeId;
            // Walks the notice JSON to attachmentMap and then to its "5" entry; a missing level
            // ends as a null context and is rejected below.
            IDictionary<string, object> context = ValtatoJson.Dictionary(ValtatoJson.Value(
                ValtatoJson.Dictionary(ValtatoJson.Value(
                    ValtatoJson.Object(_http.Get("https://bhb.hhtz.gov.cn/bj-tradding/xe/notice/selectBybuyprojectnoticeId",
                        new Dictionary<string, string> { { "buyprojectnoticeId", noticeId }, { "_", ValtatoPlatformSession.UnixMilliseconds().ToString(CultureInfo.InvariantCulture) } },
                        ValtatoPlatformSession.Headers("Accept", "application/json, text/javascript, */*; q=0.01",
                            "Referer", referer, "X-Requested-With", "XMLHttpRequest"), 60000).Text, "Legacy notice"), "attachmentMap")), "5"));
            if (context == null || ValtatoJson.String(context, "fileType") != "5"
                || !ValtatoJson.String(context, "name").EndsWith(".交易文件", StringComparison.Ordinal)
                || !ValtatoJson.String(context, "filePath").EndsWith(".交易文件", StringComparison.Ordinal))
                throw new InvalidDataException("Legacy notice has no valid type-5 transaction file.");
            return context;
        }

        private void DownloadBytes(string url, string targetPath, string trustedPath, string referer)
        {
            // The output path must end with the transaction-file suffix, compared ignoring case.
            // This is the only ArgumentException that Download rethrows.
            if (!targetPath.EndsWith(".交易文件", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Valtato transaction output must end with .交易文件.", nameof(targetPath));
            ValtatoHttpResponse response = _http.Get(url, null,
                ValtatoPlatformSession.Headers("Referer", referer), 240000);
            // The host and path prefix are checked on the final URL after any redirects, not the
            // requested one.
            if (!string.Equals(response.Uri.Host, "bhb.hhtz.gov.cn", StringComparison.OrdinalIgnoreCase)
                || !response.Uri.AbsolutePath.StartsWith(trustedPath, StringComparison.Ordinal))
                throw new InvalidDataException("Transaction-file download left its trusted path.");
            byte[] marker = Encoding.ASCII.GetBytes("%PMS-4.0%");
            // The body must start with the 9 ASCII bytes "%PMS-4.0%" and be longer than them, so a
            // body of exactly those 9 bytes is rejected.
            if (response.Body == null || response.Body.Length <= marker.Length
                || !response.Body.Take(marker.Length).SequenceEqual(marker))
                throw new InvalidDataException("Downloaded content is not a PMS 4.0 transaction file.");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath)));
            // A unique .part name keeps concurrent downloads to the same target from sharing a
            // temporary file.
            string temporaryPath = targetPath + "." + Guid.NewGuid().ToString("N") + ".part";
            try
            {
                File.WriteAllBytes(temporaryPath, response.Body);
                // The old target is removed only after the new bytes are fully written, since
                // File.Move fails if the destination exists.
                if (File.Exists(targetPath)) File.Delete(targetPath);
                File.Move(temporaryPath, targetPath);
            }
            finally
            {
                try
                {
                    // Removes a leftover temporary file after a failed write or move; errors
                    // during this cleanup are swallowed so the original exception surfaces.
                    if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
                }
                catch
                {
                }
            }
        }

        private IDictionary<string, string> SignedHeaders(IDictionary<string, object> parameters, object body)
        {
            // Uses a new GUID and current timestamp on each call, so headers are built fresh for
            // every request.
            IDictionary<string, string> result = ValtatoRequestSigning.Headers(parameters, body,
                Guid.NewGuid().ToString(), ValtatoPlatformSession.UnixMilliseconds());
            result["Referer"] = BaseUrl;
            return result;
        }

        private static object Result(ValtatoHttpResponse response, string label)
        {
            IDictionary<string, object> body = ValtatoJson.Object(response.Text, label);
            // Any code other than "200" fails, with the message built from errorMessage and
            // message through ValtatoValues.First. On success only the result field is returned.
            if (ValtatoJson.String(body, "code") != "200")
                throw new InvalidDataException(label + " failed: " + ValtatoValues.First(
                    ValtatoJson.String(body, "errorMessage"), ValtatoJson.String(body, "message")));
            return ValtatoJson.Value(body, "result");
        }
    }
}
