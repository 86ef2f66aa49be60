/*
 * Uploads a bid response file to the trading platform in checked chunks, registers it as the
 * section's response, and can delete the current response again. Upload validates local inputs,
 * logs into the project, and makes sure the process is at the response-file node, advancing once
 * from clarifications if needed. It then reads the upload page and the response grid into a
 * NorravikUploadSpec, checks the deadline and extension, sends the chunks, merges them, and
 * confirms the version. After registering, it re-reads the grid and saves a receipt whose checksum
 * is compared with the local MD5. DeleteCurrentResponseFile uses the same grid parsing to choose
 * one valid row, deletes it, and re-reads the grid to confirm the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace AutoBidTool.Norravik
{
    internal sealed class NorravikUploadWorkflow
    {
        /// <summary>
        /// 5 MiB per chunk. With the 50 MiB ceiling below, a file needs at most 10 chunks.
        /// </summary>
        internal const int ChunkSize = 5 * 1024 * 1024;
        internal const int MaximumSize = 50 * 1024 * 1024;
        private readonly NorravikTradingWorkflow _trading;
        /// <summary>
        /// Builds its own trading workflow from baseDir. The internal overload takes an existing
        /// one.
        /// </summary>
        public NorravikUploadWorkflow(string baseDir) { _trading = new NorravikTradingWorkflow(baseDir); }
        internal NorravikUploadWorkflow(NorravikTradingWorkflow trading) { _trading = trading; }

        public NorravikUploadResult Upload(string projectNumber, string companyName, string orgCode, string pin, string bidFile, string contact, string phone, string receiptDirectory)
        {
            // All local checks run before LoginProject, so bad input never opens a platform
            // session.
            if (string.IsNullOrWhiteSpace(bidFile) || !File.Exists(bidFile)) throw new NorravikBidException("submit_bid", "YH_BID_FILE_NOT_FOUND", "The Norravik response file does not exist.");
            var file = new FileInfo(bidFile);
            if (!string.Equals(file.Extension, ".tbwj", StringComparison.OrdinalIgnoreCase)) throw new NorravikBidException("submit_bid", "YH_BID_FILE_TYPE_INVALID", "The Norravik response file must use the .tbwj suffix.");
            // Rejects zero-byte files, which would produce zero chunks, and files over
            // MaximumSize.
            if (file.Length <= 0 || file.Length > MaximumSize) throw new NorravikBidException("submit_bid", "YH_BID_FILE_SIZE_INVALID", "The response file must be non-empty and no larger than 50 MiB.");
            // The length limit applies to the trimmed contact, and the trimmed value is what gets
            // registered later.
            if (string.IsNullOrWhiteSpace(contact) || contact.Trim().Length > 6) throw new NorravikBidException("submit_bid", "YH_CONTACT_INVALID", "The contact is required and must not exceed 6 characters.");
            // Needs exactly 11 digits: a leading 1, then 3 to 9, then nine more digits. A null
            // phone is tested as an empty string and fails.
            if (!Regex.IsMatch(phone ?? "", @"^1[3-9][0-9]{9}$")) throw new NorravikBidException("submit_bid", "YH_PHONE_INVALID", "The contact phone must be a valid 11-digit mobile number.");

            using (var session = _trading.LoginProject(projectNumber, companyName, orgCode, pin))
            {
                var process = NorravikTradingProtocol.OpenProcess(session.Transport, session.Project, session.Csrf);
                var advanced = false;
                // Only a clarifications node is advanced, and only once. Any other node that is
                // not response_file fails at the next check.
                if (process.NodeKey == "clarifications")
                {
                    advanced = NorravikTradingProtocol.Advance(session.Transport, session.Project, session.Csrf, "clarifications");
                    process = NorravikTradingProtocol.OpenProcess(session.Transport, session.Project, session.Csrf);
                }
                if (process.NodeKey != "response_file") throw new NorravikBidException("submit_bid", "YH_WRONG_PROCESS_NODE", "Response upload requires the response-file node; current=" + process.NodeKey);
                var uploadPage = session.Transport.Get(process.Path, new Dictionary<string, string>{{"djLczjdId",process.NodeId},{"zbxmId",session.Project.ProjectId},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax("/index"));
                NorravikTradingProtocol.Ensure(uploadPage, "YH_RESPONSE_PAGE_FAILED");
                // ParseSpec also throws if the page's single upload action belongs to a different
                // section or project than the session.
                var spec = ParseSpec(uploadPage.Text, session.Project);
                var gridBefore = Grid(session, process);
                // The grid replaces the rows, current ids and delete targets taken from the page.
                // That way SelectReplacementTarget sees the live list and fails early if it is
                // ambiguous.
                ApplyGrid(spec, gridBefore.Text, session.Project.SectionId);
                var replacementTarget = SelectReplacementTarget(spec);
                var deadlinePre = session.Transport.PostForm("/jy/tbwj/checkTbdjjzsj", null, new Dictionary<string,string>{{"bdId",session.Project.SectionId},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax(process.Path));
                NorravikTradingProtocol.Ensure(deadlinePre, "YH_UPLOAD_DEADLINE_CHECK_FAILED");
                var deadline = NorravikTradingProtocol.Json(deadlinePre.Text);
                if (!string.Equals(NorravikValues.String(deadline, "msg"), "success", StringComparison.Ordinal)) throw new NorravikBidException("submit_bid", "YH_UPLOAD_UNAVAILABLE", "The platform does not currently allow response upload: " + NorravikValues.String(deadline, "msg"));
                // The allowed types come from the wjlx field of the deadline response, not from
                // the upload page.
                ValidateExtension(file.Extension, NorravikValues.String(deadline, "wjlx"));

                // The whole-file MD5 is the uniqueFileName for every chunk check, the merge, the
                // version check and the final receipt comparison.
                var md5 = Md5File(file.FullName);
                // Ceiling division. For example, a 12 MiB file gives (12 + 5 - 1) / 5 = 3 chunks
                // of 5, 5 and 2 MiB.
                var chunks = (int)((file.Length + ChunkSize - 1) / ChunkSize);
                int uploaded = 0;
                var mime = Mime(file.Extension);
                using (var stream = file.OpenRead())
                for (int index = 0; index < chunks; index++)
                {
                    // The last chunk takes whatever bytes remain, so only its length can be below
                    // ChunkSize.
                    var length = (int)Math.Min(ChunkSize, file.Length - stream.Position);
                    var bytes = new byte[length];
                    // A short read aborts the upload rather than sending a partial chunk under the
                    // full chunk's MD5.
                    if (stream.Read(bytes, 0, length) != length) throw new EndOfStreamException("Could not read the complete upload chunk.");
                    var chunkMd5 = Md5Bytes(bytes);
                    var check = new Dictionary<string,string>{{"status","chunkCheck"},{"uniqueFileName",md5},{"chunkIndex",index.ToString(CultureInfo.InvariantCulture)},{"size",length.ToString(CultureInfo.InvariantCulture)},{"chunk_md5Mark",chunkMd5},{"CSRFToken",session.Csrf},{"lx",spec.UploadType},{"sfqz","0"}};
                    var chunkCheck = session.Transport.PostForm("/upload/checkFile", null, check, NorravikTradingProtocol.Ajax("/upload/tbwjUpload/"));
                    NorravikTradingProtocol.Ensure(chunkCheck, "YH_CHUNK_CHECK_FAILED");
                    var state = NorravikTradingProtocol.Json(chunkCheck.Text);
                    // A chunk is skipped only when both state and msg are present and read as
                    // true. Skipped chunks are not counted in uploaded, so UploadedChunks reports
                    // only chunks actually sent.
                    if (NorravikValues.TryGet(state, "state", out var skip) && NorravikValues.TryGet(state, "msg", out var msg) && NorravikTradingProtocol.Bool(skip) && NorravikTradingProtocol.Bool(msg)) continue;
                    var fields = new Dictionary<string,string>{{"CSRFToken",session.Csrf},{"md5_val",md5},{"id","WU_FILE_0"},{"name",file.Name},{"type",mime},{"lastModifiedDate",EpochMilliseconds(file.LastWriteTimeUtc).ToString(CultureInfo.InvariantCulture)},{"size",file.Length.ToString(CultureInfo.InvariantCulture)}};
                    // The chunks and chunk fields are only sent for multi-chunk files. A
                    // single-chunk upload posts just the file fields.
                    if (chunks > 1) { fields["chunks"] = chunks.ToString(CultureInfo.InvariantCulture); fields["chunk"] = index.ToString(CultureInfo.InvariantCulture); }
                    NorravikTradingProtocol.Ensure(session.Transport.PostMultipart("/upload/uploadFile", new Dictionary<string,string>{{"CSRFToken",session.Csrf}}, fields, "file", file.Name, mime, bytes, new Dictionary<string,string>{{"Accept","application/json, text/javascript, */*; q=0.01"},{"X-Requested-With","XMLHttpRequest"},{"Origin","https://xejy.norravik.gov.cn:18088"},{"Referer","https://xejy.norravik.gov.cn:18088/upload/tbwjUpload/"},{"Sec-Fetch-Site","same-origin"},{"Sec-Fetch-Mode","cors"},{"Sec-Fetch-Dest","empty"}}), "YH_CHUNK_UPLOAD_FAILED");
                    uploaded++;
                }
                // The chunks field sends the count minus one, for example "2" for a 3-chunk file.
                var merge = session.Transport.PostForm("/upload/checkFile", null, new Dictionary<string,string>{{"status","chunksMerge"},{"uniqueFileName",md5},{"name",file.Name},{"chunks",(chunks - 1).ToString(CultureInfo.InvariantCulture)},{"CSRFToken",session.Csrf},{"lx",spec.UploadType},{"sfqz","0"}}, NorravikTradingProtocol.Ajax("/upload/tbwjUpload/"));
                NorravikTradingProtocol.Ensure(merge, "YH_CHUNK_MERGE_FAILED");
                var mergeJson = NorravikTradingProtocol.Json(merge.Text);
                // The merged id is upper-cased before being checked as 32 hex characters. It is
                // also the id later matched against the grid and used to filter receipts.
                var attachmentId = NorravikValues.String(mergeJson, "id").ToUpperInvariant();
                if (!NorravikValues.TryGet(mergeJson, "state", out var mergeState) || !NorravikTradingProtocol.Bool(mergeState) || !Regex.IsMatch(attachmentId, "^[A-F0-9]{32}$")) throw new NorravikBidException("submit_bid", "YH_CHUNK_MERGE_REJECTED", "The platform did not merge the uploaded chunks.");
                var version = session.Transport.Get("/upload/checkPMtbwjVersion", new Dictionary<string,string>{{"fileMd5",md5},{"fileName",file.Name},{"bdId",session.Project.SectionId},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax("/upload/tbwjUpload/"));
                NorravikTradingProtocol.Ensure(version, "YH_VERSION_CHECK_FAILED");
                // The body is trimmed and stripped of surrounding quotes, so both true and "true"
                // pass. Any other answer stops before createTbwj is called.
                if (!string.Equals((version.Text ?? "").Trim().Trim('"'), "true", StringComparison.OrdinalIgnoreCase)) throw new NorravikBidException("submit_bid", "YH_VERSION_MISMATCH", "The platform reports that this response was not built from the latest tender file; registration was not attempted.");

                // The spec is rebuilt from the original upload page, but ApplyGrid then overwrites
                // its rows, current ids and delete targets with the fresh grid. Only the
                // page-level fields and SupersededIds carry over.
                var postUploadSpec = ParseSpec(uploadPage.Text, session.Project);
                var postUploadGrid = Grid(session, process);
                ApplyGrid(postUploadSpec, postUploadGrid.Text, session.Project.SectionId);
                var replaced = SelectReplacementTarget(postUploadSpec);
                // sxfj lists every id currently in the grid plus the superseded ids from the page,
                // comma-joined and de-duplicated.
                var replacementIds = ReplacementAttachmentIds(postUploadSpec);
                var registeredPre = session.Transport.PostForm("/jy/tbwj/createTbwj", null, new Dictionary<string,string>{{"fjId",attachmentId},{"bdId",session.Project.SectionId},{"sxfj",replacementIds},{"lxr",contact.Trim()},{"lxdh",phone.Trim()},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax(process.Path));
                NorravikTradingProtocol.Ensure(registeredPre, "YH_RESPONSE_REGISTER_FAILED");
                var body = (registeredPre.Text ?? "").Trim().Trim('"');
                // Only these specific negative codes count as rejection. Any other body goes on to
                // the grid checks below, which decide whether registration really happened.
                if (Regex.IsMatch(body, @"^-(?:1|2|3|4|5|6|7|8|10|99)$")) throw new NorravikBidException("submit_bid", "YH_RESPONSE_REGISTER_REJECTED", "Response registration was rejected; server code=" + body);
                gridBefore = Grid(session, process);
                var registeredSpec = ParseSpec(uploadPage.Text, session.Project);
                ApplyGrid(registeredSpec, gridBefore.Text, session.Project.SectionId);
                // After registration, the new attachment must be the only valid fjlx=1 row. Any
                // replaced file must still be listed as invalid.
                ValidateRegisteredResponse(registeredSpec, attachmentId, replaced);
                // This is a plain substring search of the raw grid HTML for the local file name,
                // case-insensitive.
                if ((gridBefore.Text ?? "").IndexOf(file.Name, StringComparison.OrdinalIgnoreCase) < 0) throw new NorravikBidException("submit_bid", "YH_RESPONSE_NOT_LISTED", "Registration returned successfully, but the response file is not listed by the platform.");
                var receiptPath = SaveReceipt(session, process, gridBefore.Text, receiptDirectory, attachmentId);
                // required is false, so a receipt without a checksum is accepted, but a checksum
                // that differs from the file MD5 still fails.
                ValidateReceiptChecksum(receiptPath, md5, false);
                return Result(session.Project, file.FullName, md5, attachmentId, uploaded, receiptPath, false, replaced, advanced);
            }
        }
        /// <summary>
        /// Unlike Upload, this does not advance from clarifications. Any node other than
        /// response_file is an error.
        /// </summary>
        public NorravikResponseDeleteResult DeleteCurrentResponseFile(string projectNumber, string companyName, string orgCode, string pin, string expectedAttachmentId)
        {
            using (var session = _trading.LoginProject(projectNumber, companyName, orgCode, pin))
            {
                var process = NorravikTradingProtocol.OpenProcess(session.Transport, session.Project, session.Csrf);
                if (process.NodeKey != "response_file") throw new NorravikBidException("clarification_withdrawal", "YH_WRONG_PROCESS_NODE", "Response deletion requires the response-file node; current=" + process.NodeKey);
                var page = session.Transport.Get(process.Path, new Dictionary<string,string>{{"djLczjdId",process.NodeId},{"zbxmId",session.Project.ProjectId},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax("/index"));
                NorravikTradingProtocol.Ensure(page, "YH_RESPONSE_PAGE_FAILED");
                var spec = ParseSpec(page.Text, session.Project);
                ApplyGrid(spec, Grid(session, process).Text, session.Project.SectionId);
                // Returns null when no row is valid. Throws if rows are unmatched, have an unknown
                // status, or do not yield exactly one fjlx=1 file matching expectedAttachmentId.
                var target = SelectDeleteTarget(spec, expectedAttachmentId);
                // Nothing to delete, so it reports AlreadyAbsent without calling the deadline
                // check or the delete endpoint.
                if (target == null) return DeleteResult(session.Project, null, false, true, false, spec.DeleteTargets.Count(item => item.Status == "invalid"), spec.ExistingRows);
                var deadlinePre = session.Transport.PostForm("/jy/tbwj/checkTbdjjzsj", null, new Dictionary<string,string>{{"bdId",target.SectionId},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax(process.Path));
                NorravikTradingProtocol.Ensure(deadlinePre, "YH_RESPONSE_DELETE_AVAILABILITY_FAILED");
                var deadline = NorravikTradingProtocol.Json(deadlinePre.Text);
                if (!string.Equals(NorravikValues.String(deadline, "msg"), "success", StringComparison.Ordinal)) throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_UNAVAILABLE", "The platform does not currently allow deletion of the response file: " + NorravikValues.String(deadline, "msg"));
                try
                {
                    // The record id goes in the path. The section, attachment and file type from
                    // the parsed deleteFj call go in the form.
                    NorravikTradingProtocol.Ensure(session.Transport.PostForm("/jy/tbwj/deleteTbwjfj/" + target.RecordId, null, new Dictionary<string,string>{{"bdId",target.SectionId},{"fjId",target.AttachmentId},{"fjlx",target.FileType},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax(process.Path)), "YH_RESPONSE_DELETE_REQUEST_FAILED");
                }
                catch (Exception ex) when (ex is WebException || (ex is NorravikBidException bidException && string.Equals(bidException.Code, "YH_RESPONSE_DELETE_REQUEST_FAILED", StringComparison.Ordinal)))
                {
                    // A lost HTTP response is reconciled below, but only an observed
                    // successful-to-absent state may be reported as a deletion.
                    var reconciled = ParseSpec(page.Text, session.Project);
                    // The catch rethrows on any sign of a remaining response, and only reports a
                    // reconciled deletion when the fresh grid shows none.
                    ApplyGrid(reconciled, Grid(session, process).Text, session.Project.SectionId);
                    // The original exception is rethrown unchanged.
                    if (HasCurrentResponse(reconciled, target.AttachmentId)) throw;
                    return DeleteResult(session.Project, target, true, false, true, reconciled.DeleteTargets.Count(item => item.Status == "invalid"), reconciled.ExistingRows);
                }
                var postDelete = ParseSpec(page.Text, session.Project);
                ApplyGrid(postDelete, Grid(session, process).Text, session.Project.SectionId);
                // Even after a successful request, the deletion is confirmed against a fresh grid
                // before Changed is reported.
                if (HasCurrentResponse(postDelete, target.AttachmentId)) throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_NOT_APPLIED", "The delete request returned successfully, but a current response file is still listed.");
                return DeleteResult(session.Project, target, true, false, false, postDelete.DeleteTargets.Count(item => item.Status == "invalid"), postDelete.ExistingRows);
            }
        }
        /// <summary>
        /// Idempotent is always passed as false by Upload. ReplacedAttachmentId is empty when no
        /// valid file existed before the upload.
        /// </summary>
        private static NorravikUploadResult Result(NorravikProjectReference project, string file, string md5, string attachment, int chunks, string receipt, bool idempotent, NorravikResponseDeleteTarget replaced, bool advancedToResponse)
        { return new NorravikUploadResult{ProjectNumber=project.ProjectNumber,ProjectName=project.ProjectName,ProjectId=project.ProjectId,SectionId=project.SectionId,BidFile=file,FileMd5=md5,AttachmentId=attachment,UploadedChunks=chunks,Registered=true,ReceiptPath=receipt,Idempotent=idempotent,ReplacedExisting=replaced!=null,ReplacedAttachmentId=replaced==null?"":replaced.AttachmentId, AdvancedToResponseFile=advancedToResponse}; }
        /// <summary>
        /// Posts the section id and fails through Ensure, so every caller gets a checked grid
        /// response whose Text holds the grid HTML.
        /// </summary>
        private static NorravikHttpResponse Grid(NorravikProjectSession session, NorravikProcessState state)
        { var response = session.Transport.PostForm("/jy/tbwj/tbwjGrid", null, new Dictionary<string,string>{{"bdId",session.Project.SectionId},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax(state.Path)); NorravikTradingProtocol.Ensure(response, "YH_RESPONSE_GRID_FAILED"); return response; }
        /// <summary>
        /// Scans the page for uploadShow calls and keeps those with exactly nine quoted arguments
        /// whose fourth is "23". That action is then bound to the project. Argument list: 0 and 1
        /// are input ids, 2 is the tbody id prefix, 3 is the upload type, 4 is the layer, 5 is the
        /// file limit, 6 is the section and 7 is the project.
        /// </summary>
        internal static NorravikUploadSpec ParseSpec(string html, NorravikProjectReference project)
        {
            var matches = new List<string[]>();
            foreach (Match m in Regex.Matches(html ?? "", @"\buploadShow\(([^)]*)\)", RegexOptions.IgnoreCase))
            {
                // Only quoted arguments are collected, and an argument containing ")" cuts the
                // call short, so the count of nine would not be reached.
                var values = Regex.Matches(m.Groups[1].Value, @"['\""]([^'\""]*)['\""]").Cast<Match>().Select(item => item.Groups[1].Value).ToArray();
                // Requiring exactly nine arguments skips other calls to uploadShow that happen to
                // pass "23".
                if (values.Length == 9 && values[3] == "23") matches.Add(values);
            }
            // Zero or several matching actions both fail, so the page must offer exactly one
            // response-file upload action.
            if (matches.Count != 1) throw new NorravikBidException("submit_bid", "YH_UPLOAD_ACTION_AMBIGUOUS", "Expected one response-file upload action; found=" + matches.Count);
            var action = matches[0];
            if (!string.Equals(action[6], project.SectionId, StringComparison.OrdinalIgnoreCase) || !string.Equals(action[7], project.ProjectId, StringComparison.OrdinalIgnoreCase)) throw new NorravikBidException("submit_bid", "YH_UPLOAD_CONTEXT_MISMATCH", "The response upload page belongs to another project or section.");
            if (!int.TryParse(action[5], out var limit)) throw new NorravikBidException("submit_bid", "YH_UPLOAD_LIMIT_INVALID", "The upload page contains an invalid file limit.");
            var spec = new NorravikUploadSpec{UploadType=action[3],Layer=action[4],FileLimit=limit};
            spec.CurrentIds.AddRange(InputValues(html, action[0]));
            spec.SupersededIds.AddRange(InputValues(html, action[1]));
            // The tbody id is the prefix joined to the section by an underscore, for example
            // prefix "tb" with section "ABC" gives tb_ABC. The tbody's contents are matched up to
            // the first closing tag.
            var table = Regex.Match(html ?? "", "<tbody[^>]+id=['\"]" + Regex.Escape(action[2] + "_" + action[6]) + "['\"][^>]*>([\\s\\S]*?)</tbody>", RegexOptions.IgnoreCase);
            // ExistingRows is only set when that tbody is found.
            if (table.Success) spec.ExistingRows = Regex.Matches(table.Groups[1].Value, "<tr\\b", RegexOptions.IgnoreCase).Count;
            return spec;
        }
        /// <summary>
        /// Collects ids from every input whose id attribute matches, not just the first one. Each
        /// value is split on commas, and only 32-hex tokens are kept, upper-cased and
        /// de-duplicated.
        /// </summary>
        private static IEnumerable<string> InputValues(string html, string id)
        {
            var result = new List<string>();
            foreach (Match input in Regex.Matches(html ?? "", @"<input\b[^>]*>", RegexOptions.IgnoreCase))
            {
                if (!Regex.IsMatch(input.Value, @"\bid=['\""]" + Regex.Escape(id) + @"['\""]", RegexOptions.IgnoreCase)) continue;
                // The value is read up to the first quote of either kind, so a value holding a
                // quote character is truncated.
                var valueMatch = Regex.Match(input.Value, @"\bvalue=['\""]([^'\""]*)", RegexOptions.IgnoreCase);
                foreach (var value in (valueMatch.Success ? valueMatch.Groups[1].Value : "").Split(','))
                    if (Regex.IsMatch(value.Trim(), "^[A-Fa-f0-9]{32}$")) result.Add(value.Trim().ToUpperInvariant());
            }
            return result.Distinct(StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Rebuilds the row count, delete targets and current ids from the grid HTML. It keeps
        /// UploadType, Layer, FileLimit and SupersededIds from ParseSpec.
        /// </summary>
        internal static void ApplyGrid(NorravikUploadSpec spec, string html, string sectionId)
        {
            var source = html ?? "";
            // Every tr element anywhere in the grid counts as a row. The selection methods require
            // the row count to equal the number of validated delete actions, so each counted row
            // needs one.
            var rows = Regex.Matches(source, "<tr\\b[\\s\\S]*?</tr>", RegexOptions.IgnoreCase);
            spec.ExistingRows = rows.Count;
            spec.CurrentIds.Clear();
            spec.DeleteTargets.Clear();
            foreach (Match row in rows)
            {
                var cells = new HashSet<string>(StringComparer.Ordinal);
                foreach (Match cell in Regex.Matches(row.Value, @"<t[dh]\b[\s\S]*?</t[dh]>", RegexOptions.IgnoreCase))
                {
                    // Tags are replaced with spaces before entity decoding, and whitespace is
                    // collapsed. This lets a status cell match its marker text exactly.
                    var text = HttpUtility.HtmlDecode(Regex.Replace(cell.Value, "<[^>]+>", " ")) ?? "";
                    cells.Add(Regex.Replace(text, @"\s+", " ").Trim());
                }
                // Status needs a cell whose whole text equals a marker. The first marker (invalid)
                // is checked first and wins if both appear. A row with neither is unknown.
                var status = cells.Contains("失效") ? "invalid" : cells.Contains("有效") ? "valid" : "unknown";
                foreach (Match hrefMatch in Regex.Matches(row.Value, @"\bdeleteFj\s*\(([^)]*)\)", RegexOptions.IgnoreCase))
                {
                    var values = Regex.Matches(hrefMatch.Groups[1].Value, @"['\""]([^'\""]*)['\""]").Cast<Match>().Select(item => item.Groups[1].Value).ToArray();
                    // A delete action is kept only if its section matches, its record and
                    // attachment ids are 32 hex characters, and its file type is "1" or "2".
                    if (values.Length < 4 || !string.Equals(values[0], sectionId, StringComparison.OrdinalIgnoreCase) || !Regex.IsMatch(values[1], "^[A-F0-9]{32}$", RegexOptions.IgnoreCase) || !Regex.IsMatch(values[2], "^[A-F0-9]{32}$", RegexOptions.IgnoreCase) || values[3] != "1" && values[3] != "2") continue;
                    var target = new NorravikResponseDeleteTarget{SectionId=sectionId.ToUpperInvariant(),RecordId=values[1].ToUpperInvariant(),AttachmentId=values[2].ToUpperInvariant(),FileType=values[3],Status=status};
                    // Duplicate actions in the same row, with the same record, attachment and file
                    // type, are stored once.
                    if (!spec.DeleteTargets.Any(item => SameDeleteTarget(item, target))) spec.DeleteTargets.Add(target);
                    // Every parsed delete action adds its attachment to CurrentIds, whatever its
                    // status. So an id stays current while any listed row still carries it.
                    spec.CurrentIds.Add(target.AttachmentId);
                }
            }
            foreach (Match hzd in Regex.Matches(source, @"\bhzd\s*\(([^)]*)\)", RegexOptions.IgnoreCase))
            {
                // Only quoted 32-hex arguments are kept, so positions refer to the hex values
                // alone. The second such value is taken as an attachment id unless it equals the
                // section id.
                var values = Regex.Matches(hzd.Groups[1].Value, @"['\""]([A-F0-9]{32})['\""]", RegexOptions.IgnoreCase).Cast<Match>().Select(item => item.Groups[1].Value.ToUpperInvariant()).ToArray();
                if (values.Length >= 2 && !string.Equals(values[1], sectionId, StringComparison.OrdinalIgnoreCase)) spec.CurrentIds.Add(values[1]);
            }
            spec.CurrentIds = spec.CurrentIds.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Used before deletion. It returns null when nothing is valid, so the caller can report
        /// the file as already absent.
        /// </summary>
        internal static NorravikResponseDeleteTarget SelectDeleteTarget(NorravikUploadSpec spec, string expectedAttachmentId)
        {
            if (spec == null) throw new ArgumentNullException("spec");
            // Any row without exactly one validated action makes the counts differ, and the delete
            // is refused rather than guessed.
            if (spec.ExistingRows != spec.DeleteTargets.Count) throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_AMBIGUOUS", "Response-file rows and validated delete actions do not match.");
            if (spec.DeleteTargets.Any(item => item.Status == "unknown")) throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_FILE_STATUS_UNKNOWN", "One or more response-file rows have no recognized valid or invalid status.");
            var valid = spec.DeleteTargets.Where(item => item.Status == "valid").ToArray();
            if (valid.Length == 0) return null;
            // Exactly one valid row is allowed, and it must carry fjlx "1". Two valid rows, or a
            // single valid type-2 row, are rejected.
            if (valid.Length != 1 || valid[0].FileType != "1") throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_AMBIGUOUS", "Expected exactly one valid response file with fjlx=1.");
            var expected = (expectedAttachmentId ?? "").Trim().ToUpperInvariant();
            // An empty or blank expectedAttachmentId skips this comparison.
            if (expected.Length > 0 && !string.Equals(expected, valid[0].AttachmentId, StringComparison.OrdinalIgnoreCase)) throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_ARTIFACT_MISMATCH", "The platform's current response attachment does not match this generation's uploaded artifact.");
            return valid[0];
        }
        /// <summary>
        /// Same rules as SelectDeleteTarget, without the expected-id check and with submit_bid
        /// error codes. null means the upload is a first submission.
        /// </summary>
        internal static NorravikResponseDeleteTarget SelectReplacementTarget(NorravikUploadSpec spec)
        {
            if (spec == null) throw new ArgumentNullException("spec");
            if (spec.ExistingRows != spec.DeleteTargets.Count) throw new NorravikBidException("submit_bid", "YH_RESPONSE_REPLACEMENT_AMBIGUOUS", "Response-file rows and validated actions do not match.");
            if (spec.DeleteTargets.Any(item => item.Status == "unknown")) throw new NorravikBidException("submit_bid", "YH_RESPONSE_FILE_STATUS_UNKNOWN", "One or more response-file rows have no recognized valid or invalid status.");
            var valid = spec.DeleteTargets.Where(item => item.Status == "valid").ToArray();
            if (valid.Length == 0) return null;
            if (valid.Length != 1 || valid[0].FileType != "1") throw new NorravikBidException("submit_bid", "YH_RESPONSE_REPLACEMENT_AMBIGUOUS", "Expected exactly one valid response file with fjlx=1 before replacement.");
            return valid[0];
        }
        internal static string ReplacementAttachmentIds(NorravikUploadSpec spec)
        {
            if (spec == null) throw new ArgumentNullException("spec");
            // Ids that are not 32 hex characters, including null ones, are dropped. An empty
            // result yields an empty string.
            return string.Join(",", spec.CurrentIds.Concat(spec.SupersededIds).Where(item => Regex.IsMatch(item ?? "", "^[A-F0-9]{32}$", RegexOptions.IgnoreCase)).Select(item => item.ToUpperInvariant()).Distinct(StringComparer.OrdinalIgnoreCase));
        }
        internal static void ValidateRegisteredResponse(NorravikUploadSpec spec, string attachmentId, NorravikResponseDeleteTarget replaced)
        {
            if (spec == null) throw new ArgumentNullException("spec");
            // An unmatched or unknown-status row fails confirmation, just as it fails selection.
            if (spec.ExistingRows != spec.DeleteTargets.Count || spec.DeleteTargets.Any(item => item.Status == "unknown")) throw new NorravikBidException("submit_bid", "YH_RESPONSE_REGISTRATION_NOT_CONFIRMED", "The post-registration response-file state is ambiguous.");
            // Only fjlx=1 rows count here, so a valid fjlx=2 row does not break uniqueness.
            var valid = spec.DeleteTargets.Where(item => item.Status == "valid" && item.FileType == "1").ToArray();
            if (valid.Length != 1 || !string.Equals(valid[0].AttachmentId, attachmentId, StringComparison.OrdinalIgnoreCase)) throw new NorravikBidException("submit_bid", "YH_RESPONSE_REGISTRATION_NOT_CONFIRMED", "The newly uploaded attachment is not the unique valid response file.");
            // When a replacement happened, the old attachment must appear as an invalid row, not
            // simply disappear.
            if (replaced != null && !spec.DeleteTargets.Any(item => item.Status == "invalid" && string.Equals(item.AttachmentId, replaced.AttachmentId, StringComparison.OrdinalIgnoreCase))) throw new NorravikBidException("submit_bid", "YH_RESPONSE_REPLACEMENT_NOT_CONFIRMED", "The previous valid response file was not preserved as invalid history.");
        }
        /// <summary>
        /// Section and status are not compared, so two actions differing only in status are treated
        /// as the same target.
        /// </summary>
        private static bool SameDeleteTarget(NorravikResponseDeleteTarget left, NorravikResponseDeleteTarget right)
        { return left != null && right != null && string.Equals(left.RecordId, right.RecordId, StringComparison.OrdinalIgnoreCase) && string.Equals(left.AttachmentId, right.AttachmentId, StringComparison.OrdinalIgnoreCase) && string.Equals(left.FileType, right.FileType, StringComparison.Ordinal); }
        /// <summary>
        /// Any valid row at all counts as current, even one for a different attachment. So does the
        /// deleted id still appearing among CurrentIds.
        /// </summary>
        private static bool HasCurrentResponse(NorravikUploadSpec spec, string deletedAttachmentId)
        { return spec.DeleteTargets.Any(item => item.Status == "valid") || spec.CurrentIds.Any(item => string.Equals(item, deletedAttachmentId, StringComparison.OrdinalIgnoreCase)); }
        private static NorravikResponseDeleteResult DeleteResult(NorravikProjectReference project, NorravikResponseDeleteTarget target, bool changed, bool absent, bool reconciled, int invalidCount, int remainingRows)
        { return new NorravikResponseDeleteResult{ProjectNumber=project.ProjectNumber,ProjectName=project.ProjectName,ProjectId=project.ProjectId,SectionId=project.SectionId,Changed=changed,AlreadyAbsent=absent,ReconciledAfterDeleteResponseFailure=reconciled,RecordId=target==null?"":target.RecordId,AttachmentId=target==null?"":target.AttachmentId,PreservedInvalidFileCount=invalidCount,RemainingListedRows=remainingRows}; }
        /// <summary>
        /// Finds hzd calls in the grid. The first 32-hex argument is the record id and the second
        /// is the attachment id. Upload passes its attachment id, so only that file's receipt is
        /// taken.
        /// </summary>
        private static string SaveReceipt(NorravikProjectSession session, NorravikProcessState state, string gridHtml, string outputDirectory, string attachmentFilter)
        {
            var ids = new List<string[]>();
            foreach (Match m in Regex.Matches(gridHtml ?? "", @"\bhzd\s*\(([^)]*)\)", RegexOptions.IgnoreCase))
            {
                var vals = Regex.Matches(m.Groups[1].Value, @"['\""]([A-F0-9]{32})['\""]", RegexOptions.IgnoreCase).Cast<Match>().Select(item => item.Groups[1].Value.ToUpperInvariant()).ToArray();
                if (vals.Length >= 2)
                {
                    if (attachmentFilter.Length == 0 || vals[1] == attachmentFilter.ToUpperInvariant()) ids.Add(new[]{vals[0],vals[1]});
                }
            }
            // Zero or several candidates both fail, and the code tells the two cases apart.
            if (ids.Count != 1) throw new NorravikBidException("submit_bid", ids.Count == 0 ? "YH_RECEIPT_UNAVAILABLE" : "YH_RECEIPT_AMBIGUOUS", "The response receipt is unavailable or ambiguous; matches=" + ids.Count);
            var page = session.Transport.Get("/jy/tbwj/hzd/" + ids[0][0], new Dictionary<string,string>{{"fjId",ids[0][1]},{"CSRFToken",session.Csrf}}, NorravikTradingProtocol.Ajax(state.Path));
            NorravikTradingProtocol.Ensure(page, "YH_RECEIPT_PAGE_FAILED");
            var fields = FormFields(page.Text, "myform");
            // All four fields must be present on the receipt form before anything is written.
            foreach (var required in new[] { "bd", "fjId", "CSRFToken", "REPEATToken" }) if (!fields.ContainsKey(required)) throw new NorravikBidException("submit_bid", "YH_RECEIPT_INVALID", "Receipt page omitted field " + required + ".");
            // The two tokens are removed after the presence check, so the saved receipt holds only
            // the form data.
            fields.Remove("CSRFToken"); fields.Remove("REPEATToken");
            Directory.CreateDirectory(outputDirectory);
            // For example, project number P1 and attachment id 0123ABCD... give
            // P1-response-receipt-0123ABCD.json. A later receipt with the same prefix overwrites
            // the file.
            var path = Path.Combine(outputDirectory, NorravikValues.SanitizeFileName(session.Project.ProjectNumber) + "-response-receipt-" + ids[0][1].Substring(0, 8) + ".json");
            var document = new Dictionary<string,object>{{"project_number",session.Project.ProjectNumber},{"project_id",session.Project.ProjectId},{"section_id",session.Project.SectionId},{"record_id",ids[0][0]},{"attachment_id",ids[0][1]},{"receipt",fields}};
            // Written as UTF-8 without a byte-order mark. ValidateReceiptChecksum reads it back
            // from this path.
            File.WriteAllText(path, new JavaScriptSerializer().Serialize(document), new UTF8Encoding(false));
            return path;
        }
        private static IDictionary<string,string> FormFields(string html, string id)
        {
            // Matches the form by id and takes its contents up to the first closing form tag. Only
            // input elements inside are read.
            var form = Regex.Match(html ?? "", @"<form\b[^>]*\bid=['\""]" + Regex.Escape(id) + @"['\""][^>]*>([\s\S]*?)</form>", RegexOptions.IgnoreCase);
            if (!form.Success) throw new NorravikBidException("submit_bid", "YH_RECEIPT_FORM_MISSING", "The receipt page did not contain its form.");
            var result = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match input in Regex.Matches(form.Groups[1].Value, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
            {
                // Disabled inputs are left out. Among inputs sharing a name, the last one wins.
                if (Regex.IsMatch(input.Value, @"\bdisabled(?:\s|=|>)", RegexOptions.IgnoreCase)) continue;
                var name = Regex.Match(input.Value, @"\bname=['\""]([^'\""]+)", RegexOptions.IgnoreCase);
                if (!name.Success) continue;
                var value = Regex.Match(input.Value, @"\bvalue=['\""]([^'\""]*)", RegexOptions.IgnoreCase);
                // Names and values are entity-decoded. An input without a value attribute is
                // stored as an empty string.
                result[HttpUtility.HtmlDecode(name.Groups[1].Value)] = HttpUtility.HtmlDecode(value.Success ? value.Groups[1].Value : "");
            }
            return result;
        }
        /// <summary>
        /// Re-reads the saved JSON receipt and compares its wjjym field, with spaces removed,
        /// against the file MD5, case-insensitive. When required is true, a missing checksum also
        /// fails.
        /// </summary>
        internal static void ValidateReceiptChecksum(string receiptPath, string expectedMd5, bool required)
        {
            try
            {
                var document = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(receiptPath, Encoding.UTF8)) as IDictionary<string, object>;
                var receipt = NorravikValues.Dictionary(document, "receipt");
                var digest = NorravikValues.String(receipt, "wjjym").Replace(" ", "").Trim();
                if (required && digest.Length == 0) throw new NorravikBidException("submit_bid", "YH_RECEIPT_CHECKSUM_MISSING", "The existing platform response has no receipt checksum, so idempotent reuse cannot be proven.");
                if (digest.Length > 0 && !string.Equals(digest, expectedMd5, StringComparison.OrdinalIgnoreCase)) throw new NorravikBidException("submit_bid", "YH_RECEIPT_CHECKSUM_MISMATCH", "The receipt checksum does not match the local response file.");
            }
            catch (NorravikBidException) { throw; }
            catch (Exception exception) { throw new NorravikBidException("submit_bid", "YH_RECEIPT_READ_FAILED", "The saved receipt could not be re-read for verification.", exception); }
        }
        private static void ValidateExtension(string extension, string allowed)
        {
            var actual = (extension ?? "").TrimStart('.').ToLowerInvariant();
            // Splits on commas, semicolons or pipes and strips dots and case. For example
            // ".TBWJ;zip" gives tbwj and zip. Empty entries and "*" are dropped, and if nothing
            // remains, any extension is accepted.
            var accepted = Regex.Split(allowed ?? "", "[,;|]").Select(item => item.Trim().TrimStart('.').ToLowerInvariant()).Where(item => item.Length > 0 && item != "*").ToArray();
            if (accepted.Length > 0 && !accepted.Contains(actual)) throw new NorravikBidException("submit_bid", "YH_BID_FILE_TYPE_INVALID", "The response-file extension is not allowed by the platform.");
        }
        private static string Md5File(string path) { using (var md5 = MD5.Create()) using (var stream = File.OpenRead(path)) return Hex(md5.ComputeHash(stream)); }
        private static string Md5Bytes(byte[] value) { using (var md5 = MD5.Create()) return Hex(md5.ComputeHash(value)); }
        /// <summary>
        /// Produces lowercase hex, 32 characters for an MD5.
        /// </summary>
        private static string Hex(byte[] value) { return string.Concat(value.Select(item => item.ToString("x2", CultureInfo.InvariantCulture))); }
        /// <summary>
        /// Milliseconds since the Unix epoch, with the fraction dropped by the cast.
        /// </summary>
        private static long EpochMilliseconds(DateTime utc) { return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }
        private static string Mime(string extension)
        { return string.Equals(extension, ".tbwj", StringComparison.OrdinalIgnoreCase) ? "application/octet-stream" : "application/octet-stream"; }
    }
}
