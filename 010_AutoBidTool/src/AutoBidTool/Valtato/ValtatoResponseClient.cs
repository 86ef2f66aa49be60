/*
 * Drives a project's response record on one trading web platform: it previews the bid section and
 * its qualifications, uploads and submits a response file, reads back a submission, and withdraws
 * one. Every call goes through the shared HTTP session under one base path with a Referer header.
 * Validate checks each reply's URI before its JSON object is read. Submit runs in a fixed order:
 * pick the single record or candidate section, load the bid detail and qualifications, upload in
 * chunks, run the tender check, fill a form fetched from the platform, check the blacklist, save
 * as state 2 and re-read, then save as state 1 and re-read. Withdraw saves state 4, and state 3
 * blocks any overwrite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AutoBidTool.Valtato
{
    internal sealed class ValtatoResponseClient
    {
        /// <summary>
        /// Prefix for every relative path and referer passed to Get, Post and AjaxHeaders. Validate
        /// requires replies to stay under the same host and path.
        /// </summary>
        private const string BaseUrl = "https://bhb.hhtz.gov.cn/bj-tradding/xe/";
        /// <summary>
        /// 10 MiB per upload chunk. For example, a 25 MiB file is sent as 3 blocks of 10, 10 and 5
        /// MiB.
        /// </summary>
        private const int ChunkSize = 10 * 1024 * 1024;
        private readonly ValtatoHttpSession _http;

        internal ValtatoResponseClient(ValtatoHttpSession http) { _http = http; }

        /// <summary>
        /// Accepts zero or one existing response record. With one, its bidfinancingId and state are
        /// reported. With none, exactly one candidate section must match, and the ID stays empty
        /// and the state stays null.
        /// </summary>
        internal ValtatoResponsePreview Preview(string projectCode)
        {
            var records = ResponseRecords(projectCode);
            // A search that returns several exact matches is treated as ambiguous rather than
            // picking one.
            if (records.Count > 1) throw Error("Multiple response records matched the project code.");
            IDictionary<string, object> bid;
            string currentId = "";
            int? currentState = null;
            if (records.Count == 1)
            {
                bid = records[0];
                currentId = ValtatoJson.String(bid, "bidfinancingId");
                currentState = NullableInteger(bid, "state");
            }
            else
            {
                bid = Unique(CandidateRows(projectCode), "eligible bid section");
            }
            string bidId = ValtatoJson.String(bid, "bidId");
            if (bidId.Length == 0) throw Error("Selected response row has no bid ID.");
            var detail = BidDetail(bidId);
            // Candidate names in priority order. An empty result is rejected just below.
            string projectName = ValtatoValues.First(
                ValtatoJson.String(detail, "projectName"),
                ValtatoJson.String(detail, "buyprojectName"),
                ValtatoJson.String(detail, "sectionName"));
            if (projectName.Length == 0) throw Error("Selected bid detail has no project name.");
            return new ValtatoResponsePreview
            {
                ProjectCode = projectCode.Trim(),
                ProjectName = projectName,
                BidId = bidId,
                BidfinancingId = currentId,
                SectionNum = ValtatoJson.String(bid, "sectionNum"),
                State = currentState,
                Qualifications = QualificationOptions(bidId, projectName)
            };
        }

        /// <summary>
        /// Validates the requested qualification codes against the platform's list before uploading
        /// anything. The draft save (state 2) must be confirmed by a fresh listing before the final
        /// save (state 1) is attempted.
        /// </summary>
        internal ValtatoSubmitPlatformResult Submit(ValtatoSubmitRequest request, IList<string>
            qualificationCodes)
        {
            ValtatoLogger.Info("Response submit workflow started. project_code=" +
                request.ProjectCode);
            var records = ResponseRecords(request.ProjectCode);
            if (records.Count > 1) throw Error("Multiple response records matched the project code.");
            IDictionary<string, object> currentRecord = records.Count == 1 ? records[0] : null;
            // With no existing record, the prior state is taken as 0, which
            // CanOverwriteExistingState accepts.
            int priorState = currentRecord == null ? 0 :
                ValtatoJson.Integer(currentRecord, "state");
            if (!CanOverwriteExistingState(priorState))
            {
                throw Error("Response record is no longer editable.");
            }
            // Only state 1 is logged as an overwrite. Other editable states proceed silently.
            if (priorState == 1)
            {
                ValtatoLogger.Info("Existing submitted response will be overwritten. project_code=" +
                    request.ProjectCode + ", bidfinancing_id=" +
                    ValtatoLogger.MaskIdentifier(ValtatoJson.String(currentRecord, "bidfinancingId")));
            }
            // An existing record is reused so the save edits it. Otherwise exactly one eligible
            // candidate section is required.
            var bid = currentRecord ?? Unique(CandidateRows(request.ProjectCode),
                "eligible bid section");
            string bidId = ValtatoJson.String(bid, "bidId");
            // Empty when the row came from the candidate list. FormValues then opens a blank form
            // and the save creates a new record.
            string recordId = ValtatoJson.String(bid, "bidfinancingId");
            var detail = BidDetail(bidId);
            if (!ExactProjectRow(detail, request.ProjectCode))
                throw Error("Bid detail did not match the requested project code.");
            var qualificationOptions = QualificationOptions(bidId, request.ProjectName);
            var allowedCodes = new HashSet<string>(qualificationOptions.Select(item =>
                item.QualificationLevel), StringComparer.Ordinal);
            // Blank codes are dropped, then codes are trimmed and duplicates removed. For example,
            // [" A1", "A1", ""] becomes ["A1"]. An empty result, or any code missing from the
            // bid's qualification levels, fails.
            IList<string> submittedCodes = qualificationCodes
                .Where(code => !string.IsNullOrWhiteSpace(code)).Select(code => code.Trim())
                .Distinct(StringComparer.Ordinal).ToList();
            if (submittedCodes.Count == 0 || submittedCodes.Any(code => !allowedCodes.Contains(code)))
                throw new ValtatoException("qualification", "BJ_QUALIFICATION_CODE_INVALID",
                    "A selected qualification code is unavailable for this bid.");

            // FileInfo.Length throws if the file does not exist, so a missing file fails before
            // any upload starts.
            ValtatoLogger.Info("Response upload started. project_code=" + request.ProjectCode +
                ", bytes=" + new FileInfo(request.BidFile).Length);
            var upload = Upload(request.BidFile);
            ValtatoLogger.Info("Response upload completed. project_code=" + request.ProjectCode);
            ValtatoLogger.Info("tenderCheck started. project_code=" + request.ProjectCode);
            // Must follow Upload, because the check runs against the server-side path returned by
            // the final chunk.
            TenderCheck(ValtatoJson.String(upload, "filePath"), bidId);
            ValtatoLogger.Info("tenderCheck completed without warnings. project_code=" +
                request.ProjectCode);
            // Starts from the field set ValtatoHtmlForms parses out of the platform's form page,
            // then overwrites only the keys set below.
            var form = FormValues(recordId);
            PopulateBid(form, detail);
            // Distinct non-blank entity names joined with "、". For example, entities A, B and A
            // give "A、B".
            string supplierName = string.Join("、", qualificationOptions.Select(item => item.EntityName)
                .Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.Ordinal));
            Set(form, "supplierName", supplierName);
            Set(form, "supplierIdname", supplierName);
            Set(form, "linkMan", request.Contact.Trim());
            Set(form, "linkPhone", request.Phone.Trim());
            Set(form, "qualificationcodes", submittedCodes);
            Set(form, "attachments[0].name", Path.GetFileName(request.BidFile));
            Set(form, "attachments[0].filePath", ValtatoJson.String(upload, "filePath"));
            Set(form, "attachments[0].fileType", "55");
            Set(form, "attachments[0].remark", ValtatoJson.String(upload, "sizetext"));
            string uploadTime = ValtatoJson.String(upload, "uploadTime");
            Set(form, "attachments[0].createDate", uploadTime);
            Set(form, "attachments[0].updateDate", uploadTime);
            // The first save writes state 2. The second save below switches the same record to
            // state 1.
            Set(form, "state", "2");
            Set(form, "historyid", "-1");
            // Runs before each save. A positive check throws and stops the workflow before
            // anything is saved.
            BlacklistCheck(bidId);
            var saved = Save(form);
            string savedId = ValtatoJson.String(saved, "bidfinancingId");
            // A save reply with no state is tolerated. Only a present state other than 2 fails.
            if (ValtatoJson.Value(saved, "state") != null &&
                ValtatoJson.Integer(saved, "state") != 2)
                throw new ValtatoException("save", "BJ_SAVE_FAILED", "Draft save returned an unexpected state.");
            // Re-reads the listing, which must now hold exactly one record for the project.
            var verified = Unique(ResponseRecords(request.ProjectCode), "response record after save");
            // Prefers the ID from the listing and falls back to the ID known before saving, which
            // matters when a new record was created.
            recordId = ValtatoValues.First(ValtatoJson.String(verified, "bidfinancingId"), recordId);
            // Fails if no ID is known, if the listed state is not 2, or if the save reply named a
            // different ID.
            if (recordId.Length == 0 || ValtatoJson.Integer(verified, "state") != 2 ||
                (savedId.Length > 0 && !string.Equals(savedId, recordId, StringComparison.Ordinal)))
                throw new ValtatoException("save", "BJ_SAVE_FAILED", "Response file was not verified in state 2.");
            ValtatoLogger.Info("Response state 2 verified. project_code=" + request.ProjectCode +
                ", bidfinancing_id=" + ValtatoLogger.MaskIdentifier(recordId));

            // Reloads the form by record ID, so the final save edits the verified record and
            // changes only state and historyid.
            var submitForm = FormValues(recordId);
            Set(submitForm, "state", "1");
            Set(submitForm, "historyid", "100");
            BlacklistCheck(bidId);
            var submitted = Save(submitForm);
            if (ValtatoJson.Value(submitted, "state") != null &&
                ValtatoJson.Integer(submitted, "state") != 1)
                throw new ValtatoException("submit", "BJ_SUBMIT_FAILED", "Submit save returned an unexpected state.");
            var submittedRecord = Unique(ResponseRecords(request.ProjectCode), "response record after submit");
            // A failed recheck does not throw. It is only logged and reported through
            // VerifiedState1.
            bool verifiedState1 = string.Equals(ValtatoJson.String(submittedRecord, "bidfinancingId"),
                recordId, StringComparison.Ordinal) &&
                ValtatoJson.Integer(submittedRecord, "state") == 1;
            ValtatoLogger.Info("Response state 1 recheck completed. project_code=" + request.ProjectCode +
                ", bidfinancing_id=" + ValtatoLogger.MaskIdentifier(recordId) +
                ", verified=" + verifiedState1);
            return new ValtatoSubmitPlatformResult
            {
                SavedState2 = true, SubmittedState1 = true, VerifiedState1 = verifiedState1,
                BidfinancingId = recordId, ProjectName = request.ProjectName,
                ArtifactSha256 = request.ExpectedSha256
            };
        }

        /// <summary>
        /// Only state 3 blocks. States 0 (no record), 1, 2 and 4 may be overwritten.
        /// </summary>
        internal static bool CanOverwriteExistingState(int state)
        {
            return state != 3;
        }

        /// <summary>
        /// Returns null when no record exists or its ID differs from expectedId. The hash is left
        /// empty because it is not known here.
        /// </summary>
        internal ValtatoSubmissionRecord GetSubmission(string projectCode, string expectedId)
        {
            var records = ResponseRecords(projectCode);
            if (records.Count > 1) throw Error("Multiple response records matched the project code.");
            if (records.Count == 0) return null;
            string currentId = ValtatoJson.String(records[0], "bidfinancingId");
            if (!string.Equals(currentId, expectedId, StringComparison.Ordinal)) return null;
            return new ValtatoSubmissionRecord
            {
                ProjectCode = projectCode, BidfinancingId = currentId,
                State = ValtatoJson.Integer(records[0], "state"), ArtifactSha256 = ""
            };
        }

        /// <summary>
        /// Requires the single listed record to be in state 1 with exactly the expected ID, then
        /// saves it as state 4. The returned record reflects a fresh listing rather than the save
        /// reply.
        /// </summary>
        internal ValtatoSubmissionRecord Withdraw(string projectCode, string expectedId,
            string artifactSha256)
        {
            ValtatoLogger.Info("Exact response withdrawal started. project_code=" + projectCode +
                ", bidfinancing_id=" + ValtatoLogger.MaskIdentifier(expectedId));
            var current = Unique(ResponseRecords(projectCode), "submitted response record");
            string currentId = ValtatoJson.String(current, "bidfinancingId");
            if (ValtatoJson.Integer(current, "state") != 1 || !string.Equals(currentId, expectedId, StringComparison.Ordinal))
                throw new ValtatoException("withdraw", "BJ_CLARIFICATION_FAILED",
                    "The submitted record does not match this generation's bidfinancingId.");
            var values = FormValues(currentId);
            Set(values, "state", "4");
            Set(values, "historyid", "-1");
            var response = Save(values);
            // As with the other saves, a missing state in the reply passes and only a different
            // state fails.
            if (ValtatoJson.Value(response, "state") != null && ValtatoJson.Integer(response, "state") != 4)
                throw new ValtatoException("withdraw", "BJ_CLARIFICATION_FAILED",
                    "Withdraw returned an unexpected state.");
            var updated = Unique(ResponseRecords(projectCode), "response record after withdraw");
            ValtatoLogger.Info("Exact response withdrawal recheck completed. project_code=" +
                projectCode + ", state=" + ValtatoJson.Integer(updated, "state"));
            return new ValtatoSubmissionRecord
            {
                ProjectCode = projectCode,
                BidfinancingId = ValtatoJson.String(updated, "bidfinancingId"),
                State = ValtatoJson.Integer(updated, "state"), ArtifactSha256 = artifactSha256
            };
        }

        /// <summary>
        /// Searches candidate sections by project code and keeps only exact matches. Only the first
        /// 100 rows of page 1 are considered.
        /// </summary>
        private IList<IDictionary<string, object>> CandidateRows(string projectCode)
        {
            var body = Get("bidfinancing/chooseTPBidFromTPBidfinancing", new Dictionary<string, string>
                { { "type", "1" }, { "page", "1" }, { "rows", "100" }, { "q", projectCode } },
                "bidfinancing/bidfinancingForm?type=1");
            return ValtatoJson.Rows(ValtatoJson.Value(Json(body), "rows"))
                .Where(row => ExactProjectRow(row, projectCode)).ToList();
        }

        /// <summary>
        /// Lists existing response records by project code, limited to the first 100 rows and
        /// filtered by ExactProjectRow.
        /// </summary>
        private IList<IDictionary<string, object>> ResponseRecords(string projectCode)
        {
            var body = Post("bidfinancing/searchBidfinancing", ValtatoPlatformSession.Form("type", "1",
                "q", projectCode, "page", "1", "rows", "100"), "bidfinancing/bidfinancingList?type=1");
            return ValtatoJson.Rows(ValtatoJson.Value(Json(body), "rows"))
                .Where(row => ExactProjectRow(row, projectCode)).ToList();
        }

        /// <summary>
        /// The detail must echo the requested bidId, so a reply for another bid is rejected.
        /// </summary>
        private IDictionary<string, object> BidDetail(string bidId)
        {
            var detail = Json(Post("bid/getBidByBidId", ValtatoPlatformSession.Form("bidid", bidId),
                "bidfinancing/bidfinancingForm?type=1"));
            if (ValtatoJson.String(detail, "bidId") != bidId)
                throw Error("Bid detail did not match the selected bid.");
            return detail;
        }

        /// <summary>
        /// Flattens each entity's qualification list into one option per qualification, tagged with
        /// the entity name and the given project name. A missing success flag is tolerated and only
        /// an explicit false fails.
        /// </summary>
        private IList<ValtatoQualificationOption> QualificationOptions(string bidId, string projectName)
        {
            var body = Post("bidfinancing/getQualificationListByBidId",
                ValtatoPlatformSession.Form("bidId", bidId), "bidfinancing/bidfinancingForm?type=1");
            var parsed = Json(body);
            if (ValtatoJson.Value(parsed, "success") != null && !ValtatoJson.Boolean(parsed, "success"))
                throw Error(ValtatoValues.First(ValtatoJson.String(parsed, "msg"), "Qualification query failed."));
            var result = new List<ValtatoQualificationOption>();
            foreach (var entity in ValtatoJson.Rows(ValtatoJson.Value(parsed, "data")))
            {
                string entityName = ValtatoJson.String(entity, "entName");
                foreach (var qualification in ValtatoJson.Rows(ValtatoJson.Value(entity, "qulifications")))
                {
                    result.Add(new ValtatoQualificationOption
                    {
                        CertificateName = ValtatoJson.String(qualification, "certificateName"),
                        QualificationLevel = ValtatoJson.String(qualification, "qualificationLevel"),
                        ProjectName = projectName, EntityName = entityName
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The file must have the required extension and be non-empty. All chunks share one
        /// fhashcode and carry a zero-based fready index with the total block count. Every chunk
        /// reply must report fsuccess "1", and the last reply, which must carry filePath, is
        /// returned.
        /// </summary>
        private IDictionary<string, object> Upload(string filePath)
        {
            if (!filePath.EndsWith(".响应文件", StringComparison.OrdinalIgnoreCase))
                throw Error("Response file must end with .响应文件.");
            long size = new FileInfo(filePath).Length;
            if (size <= 0) throw Error("Response file is empty.");
            // Ceiling division. A 10 MiB file gives 1 block and 10 MiB plus 1 byte gives 2.
            // checked throws OverflowException if the count exceeds int.
            int blocks = checked((int)((size + ChunkSize - 1) / ChunkSize));
            // "uid" plus 32 hex digits, cut to 32 characters, so 29 hex digits remain.
            string guid = ("uid" + Guid.NewGuid().ToString("N")).Substring(0, 32);
            IDictionary<string, object> last = null;
            using (var source = File.OpenRead(filePath))
            {
                for (int block = 0; block < blocks; block++)
                {
                    ValtatoLogger.Info("Response chunk upload started. block=" + (block + 1) +
                        "/" + blocks);
                    // The last block takes only the remaining bytes, because the stream position
                    // advances by exactly count each pass.
                    int count = (int)Math.Min(ChunkSize, size - source.Position);
                    var chunk = new byte[count]; int read = 0;
                    // Stream.Read may return fewer bytes than asked, so it loops until the chunk
                    // is full. A zero read means the file shrank during upload.
                    while (read < count) { int n = source.Read(chunk, read, count - read); if (n <= 0) throw new EndOfStreamException("Response file ended during chunk upload."); read += n; }
                    // Each chunk gets a 180-second timeout instead of the 60 seconds used by Get
                    // and Post.
                    var body = _http.PostMultipart("https://bhb.hhtz.gov.cn/bj-tradding/xe/mutil/upload",
                        ValtatoPlatformSession.Form("fusername", "示例用户", "fname", Path.GetFileName(filePath),
                            "fblocks", blocks.ToString(CultureInfo.InvariantCulture), "fhashcode", guid,
                            "fready", block.ToString(CultureInfo.InvariantCulture)),
                        "file1", Path.GetFileName(filePath), chunk,
                        AjaxHeaders("bidfinancing/bidfinancingForm?type=1"), 180000);
                    last = Json(body);
                    if (ValtatoJson.String(last, "fsuccess") != "1") throw Error("Response-file chunk upload failed.");
                    ValtatoLogger.Info("Response chunk upload completed. block=" + (block + 1) +
                        "/" + blocks);
                }
            }
            if (last == null || ValtatoJson.String(last, "filePath").Length == 0)
                throw Error("Final response-file chunk returned no server path.");
            return last;
        }

        /// <summary>
        /// Any non-null item in data counts as a warning and fails, and this is checked before the
        /// success flag. Both an empty list and a missing data value pass.
        /// </summary>
        private void TenderCheck(string filePath, string bidId)
        {
            var body = Post("bidfinancing/tenderCheck", ValtatoPlatformSession.Form(
                "filePath", filePath, "bidId", bidId), "bidfinancing/bidfinancingForm?type=1");
            var parsed = Json(body);
            ValtatoJson.Rows(ValtatoJson.Value(parsed, "data"));
            var data = ValtatoJson.Value(parsed, "data");
            var warnings = new List<string>();
            // A string is excluded even though it implements IEnumerable, so a text value is not
            // split into characters.
            if (data is System.Collections.IEnumerable && !(data is string))
                warnings.AddRange(((System.Collections.IEnumerable)data).Cast<object>()
                    .Where(item => item != null).Select(item => Convert.ToString(item)));
            if (warnings.Count > 0) throw new ValtatoException("tender_check", "BJ_TENDER_WARNING",
                "Response-file tender check returned warnings: " + string.Join(" | ", warnings));
            if (ValtatoJson.Value(parsed, "success") != null && !ValtatoJson.Boolean(parsed, "success"))
                throw Error(ValtatoValues.First(ValtatoJson.String(parsed, "msg"), "Response-file tender check failed."));
        }

        /// <summary>
        /// Only a true success flag stops the workflow. Any other value lets the save proceed.
        /// </summary>
        private void BlacklistCheck(string bidId)
        {
            var body = Post("blackListAlert/submitIRSList", ValtatoPlatformSession.Form("projectId", bidId),
                "bidfinancing/bidfinancingForm?type=1");
            if (ValtatoJson.Boolean(Json(body), "success"))
                throw Error("Enterprise blacklist check requires manual review.");
        }

        /// <summary>
        /// Without a record ID this fetches a blank form. With one it adds id and canedit=true to
        /// open that record for editing.
        /// </summary>
        private IDictionary<string, IList<string>> FormValues(string recordId)
        {
            var query = new Dictionary<string, string> { { "type", "1" } };
            if (!string.IsNullOrWhiteSpace(recordId)) { query["id"] = recordId; query["canedit"] = "true"; }
            return ValtatoHtmlForms.ParseResponseForm(Get("bidfinancing/bidfinancingForm", query,
                "bidfinancing/bidfinancingList?type=1").Text);
        }

        /// <summary>
        /// Each key is sent once per value, so multi-valued fields become repeated pairs and null
        /// values are sent as "". A missing data object becomes an empty dictionary, so callers see
        /// a null state and skip their state check.
        /// </summary>
        private IDictionary<string, object> Save(IDictionary<string, IList<string>> values)
        {
            var form = new List<KeyValuePair<string, string>>();
            foreach (var pair in values) foreach (string value in pair.Value)
                form.Add(new KeyValuePair<string, string>(pair.Key, value ?? ""));
            var parsed = Json(Post("bidfinancing/saveOrUpdate", form, "bidfinancing/bidfinancingForm?type=1"));
            if (ValtatoJson.Value(parsed, "success") != null && !ValtatoJson.Boolean(parsed, "success"))
                throw Error(ValtatoValues.First(ValtatoJson.String(parsed, "msg"), "Response form save failed."));
            return ValtatoJson.Dictionary(ValtatoJson.Value(parsed, "data")) ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Copies bid-detail fields into the form. bidopenTime fills bidfileSubmitTime, an empty
        /// supplierFormulaw becomes "无", and riskControlPrice comes from the nested notice object.
        /// </summary>
        private static void PopulateBid(IDictionary<string, IList<string>> values, IDictionary<string, object> bid)
        {
            var notice = ValtatoJson.Dictionary(ValtatoJson.Value(bid, "notice"));
            Set(values, "bidId", ValtatoJson.String(bid, "bidId"));
            Set(values, "sectionName", ValtatoJson.String(bid, "sectionName"));
            Set(values, "sectionNum", ValtatoJson.String(bid, "sectionNum"));
            Set(values, "subjectType", ValtatoJson.String(bid, "subjectType"));
            Set(values, "bidfileSubmitTime", ValtatoJson.String(bid, "bidopenTime"));
            Set(values, "supplierFormulaw", ValtatoValues.First(ValtatoJson.String(bid, "supplierFormulaw"), "无"));
            Set(values, "depositAmount", ValtatoJson.String(bid, "depositAmount"));
            Set(values, "riskControlPrice", ValtatoJson.String(notice, "riskControlPrice"));
            Set(values, "bondType", ValtatoJson.String(bid, "bondType"));
        }

        /// <summary>
        /// Page loads send only a Referer and use a 60-second timeout. Unlike Post, they carry no
        /// XMLHttpRequest header.
        /// </summary>
        private ValtatoHttpResponse Get(string path, IDictionary<string, string> parameters, string referer)
        {
            var response = _http.Get(BaseUrl + path, parameters,
                ValtatoPlatformSession.Headers("Referer", BaseUrl + referer), 60000);
            Validate(response); return response;
        }

        private ValtatoHttpResponse Post(string path, IEnumerable<KeyValuePair<string, string>> form, string referer)
        {
            var response = _http.PostForm(BaseUrl + path, form, AjaxHeaders(referer), 60000);
            Validate(response); return response;
        }

        private static IDictionary<string, string> AjaxHeaders(string referer)
        { return ValtatoPlatformSession.Headers("Referer", BaseUrl + referer, "X-Requested-With", "XMLHttpRequest"); }

        /// <summary>
        /// The host is compared case-insensitively and the path prefix case-sensitively. A reply
        /// outside either one throws before its body is used.
        /// </summary>
        private static void Validate(ValtatoHttpResponse response)
        {
            if (!string.Equals(response.Uri.Host, "bhb.hhtz.gov.cn", StringComparison.OrdinalIgnoreCase) ||
                !response.Uri.AbsolutePath.StartsWith("/bj-tradding/xe/", StringComparison.Ordinal))
                throw Error("Trading request left the trusted Valtato path.");
        }

        /// <summary>
        /// Any reply that does not parse to a JSON object, such as an array or a bare value,
        /// throws.
        /// </summary>
        private static IDictionary<string, object> Json(ValtatoHttpResponse response)
        {
            return ValtatoJson.Dictionary(ValtatoJson.Parse(response.Text)) ??
                throw Error("Response-file endpoint returned a non-object result.");
        }

        /// <summary>
        /// A row matches on an exact projectCode or buyprojectCode, or on a sectionNum equal to the
        /// code or beginning with the code plus "-". For example, "P1" matches "P1-2" but not
        /// "P10".
        /// </summary>
        private static bool ExactProjectRow(IDictionary<string, object> row, string projectCode)
        {
            if (new[] { "projectCode", "buyprojectCode" }.Any(key =>
                string.Equals(ValtatoJson.String(row, key), projectCode, StringComparison.Ordinal)))
                return true;
            string section = ValtatoJson.String(row, "sectionNum");
            return section == projectCode || section.StartsWith(projectCode + "-", StringComparison.Ordinal);
        }

        /// <summary>
        /// Throws on zero rows as well as several, and the message reports the count found.
        /// </summary>
        private static IDictionary<string, object> Unique(IList<IDictionary<string, object>> rows, string description)
        {
            if (rows.Count != 1) throw Error("Expected exactly one " + description + "; found " + rows.Count + ".");
            return rows[0];
        }

        /// <summary>
        /// Distinguishes an absent key (null) from a present value, which ValtatoJson.Integer alone
        /// would not.
        /// </summary>
        private static int? NullableInteger(IDictionary<string, object> row, string key)
        {
            return ValtatoJson.Value(row, key) == null ? (int?)null : ValtatoJson.Integer(row, key);
        }

        /// <summary>
        /// Replaces any existing values for the key with exactly one value, and null becomes "".
        /// </summary>
        private static void Set(IDictionary<string, IList<string>> values, string key, string value)
        { values[key] = new List<string> { value ?? "" }; }

        /// <summary>
        /// Replaces the key's values with the given list, mapping each null item to "".
        /// </summary>
        private static void Set(IDictionary<string, IList<string>> values, string key, IEnumerable<string> items)
        { values[key] = items.Select(item => item ?? "").ToList(); }

        /// <summary>
        /// The generic platform error used wherever no more specific stage or code is thrown.
        /// </summary>
        private static ValtatoException Error(string message)
        { return new ValtatoException("platform", "BJ_UNKNOWN", message); }
    }
}
