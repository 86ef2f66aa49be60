/*
 * Runs a Selsarix clarification-check job. It logs in and checks the project for clarification
 * records or attachments. When one is found, it proves the payload's uploaded-response identity
 * against the saved receipt and deletes that response file while the platform session is still
 * open. Only after that does it persist the detection and cancel the planned follow-up jobs of the
 * same plan root and generation. When nothing is found, it only persists the detection and reports
 * success. Every outcome, including failures, goes through
 * ClarificationCheckJobHandler.AddDetectionMetadata. The two local flags tell that method how far
 * detection got before any error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using AutoBidTool.Selsarix;
using AutoBidShared;

namespace AutoBidWorker.Api {
    internal sealed class SelsarixClarificationJobHandler : SelsarixJobHandlerBase {
        internal SelsarixClarificationJobHandler(string baseDir) : base(baseDir) { }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory) {
            // Both flags stay false if the failure happens before the platform check completes.
            // After that point they carry the real detection result into the catch blocks.
            bool detectionCompleted = false;
            bool detectionConfirmed = false;
            try {
                string projectNumber = Required(SelsarixJobSupport.ProjectNumber(payload), "transaction_code");
                string companyName = Required(SelsarixJobSupport.CompanyName(payload), "company_name");
                string orgCode = Required(SelsarixJobSupport.OrgCode(payload), "unified_social_credit_code");
                string pin = Required(SelsarixJobSupport.Pin(BaseDir), "selsarix_ca.Pin");
                SelsarixClarification clarification;
                SelsarixResponseDeleteResult deleted = null;
                SelsarixUploadedResponseIdentity expectedIdentity = null;
                string generationPlanRootId = SelsarixJobSupport.PlanRoot(payload, currentJob);
                string generationId = SelsarixJobSupport.Generation(payload, currentJob);
                using (SelsarixPlatformClient platform = new SelsarixPlatformClient(BaseDir, pin)) {
                    platform.Login(companyName, orgCode);
                    clarification = platform.CheckClarification(projectNumber);
                    if (clarification.HasClarification || clarification.HasFile) {
                        // This check comes before identity resolution and deletion. A detected
                        // clarification with no current job, plan root or generation therefore
                        // never deletes anything.
                        if (currentJob == null || string.IsNullOrWhiteSpace(generationPlanRootId) || string.IsNullOrWhiteSpace(generationId))
                            throw new SelsarixException("clarification_withdrawal", "LP_FOLLOW_UP_CANCEL_SCOPE_MISSING", "The clarification task has no precise current job, plan_root_id, or generation_id cancellation scope.");
                        // When the clarification has no project, the section id is "". The
                        // receipt's section_id must then also be empty to match.
                        expectedIdentity = ResolveExpectedResponseIdentity(payload, projectNumber, clarification.Project == null ? "" : clarification.Project.SectionId);
                        // The deletion runs inside the using block because it needs the logged-in
                        // session. The IDs passed are the payload IDs already checked against the
                        // receipt.
                        deleted = platform.DeleteCurrentResponseFile(projectNumber, expectedIdentity.RecordId, expectedIdentity.AttachmentId);
                    }
                }
                bool detected = (clarification.HasClarification || clarification.HasFile);
                // The flags are set before persistence and cancellation. A failure in either step
                // is then reported as a completed detection, with confirmation equal to detected.
                detectionCompleted = true;
                detectionConfirmed = detected;
                // The detection is persisted in both outcomes, before the result is built and
                // before any cancellation.
                ClarificationCheckJobHandler.PersistCombinedDetection(payload, currentJob, dataDirectory, detectionConfirmed);
                IDictionary<string, object> result = new Dictionary<string, object> {
                    { "has_clarification", clarification.HasClarification }, { "has_clarification_file", clarification.HasFile }, { "clarification_count", clarification.Count },
                    { "filenames", clarification.FileNames ?? new string[0] }, { "current_node", clarification.Current == null ? "" : clarification.Current.NodeKey }, { "flow_advanced", false }
                };
                if (detected) {
                    PlanFollowUpCancellationResult cancellation;
                    try {
                        cancellation = JobDatabase.CancelPlanFollowUpJobs(
                            dataDirectory,
                            currentJob.Id,
                            generationPlanRootId,
                            generationId,
                            "LP_CLARIFICATION_RESPONSE_DELETED",
                            "Cancelled because a Selsarix clarification record or attachment was found and this generation's uploaded response was deleted.");
                    } catch (Exception ex) {
                        // By this point the platform response is already gone. This failure
                        // therefore means the response was deleted while follow-up jobs may still
                        // be pending.
                        throw new SelsarixException("clarification_withdrawal", "LP_FOLLOW_UP_CANCEL_FAILED", "The platform response was deleted, but cancellation of subsequent planned tasks failed.", ex);
                    }
                    // A running or completed follow-up job still fails the handler, even though
                    // the deletion and any other cancellations have already happened.
                    if (cancellation.UnsafeCount > 0)
                        throw new SelsarixException("clarification_withdrawal", "LP_FOLLOW_UP_CANCEL_TOO_LATE", "The platform response was deleted, but a subsequent task is already running or completed.");
                    // deleted and expectedIdentity were assigned in the same detected branch
                    // above. The map records both the expected IDs and the IDs the platform
                    // reported as deleted, so the two can be compared.
                    result["withdrawal"] = new Dictionary<string, object> {
                        { "required", true }, { "attempted", true }, { "completed", true }, { "implementation", "selsarix_delete_response_file" },
                        { "plan_root_id", generationPlanRootId }, { "generation_id", generationId }, { "transaction_code", projectNumber },
                        { "section_id", deleted.SectionId ?? "" }, { "bid_md5", SelsarixValues.String(payload, "file_md5") },
                        { "expected_record_id", expectedIdentity.RecordId }, { "expected_attachment_id", expectedIdentity.AttachmentId },
                        { "deleted_record_id", deleted.RecordId ?? "" }, { "deleted_attachment_id", deleted.AttachmentId ?? "" },
                        { "changed", deleted.Changed }, { "already_absent", deleted.AlreadyAbsent },
                        { "reconciled_after_delete_response_failure", deleted.ReconciledAfterDeleteResponseFailure },
                        { "preserved_invalid_file_count", deleted.PreservedInvalidFileCount },
                        { "remaining_listed_rows", deleted.RemainingListedRows }, { "receipt_path", expectedIdentity.ReceiptPath }
                    };
                    result["follow_up_cancelled"] = true;
                    result["cancelled_follow_up_ids"] = cancellation.CancelledJobIds;
                    result["already_cancelled_follow_up_ids"] = cancellation.AlreadyCancelledJobIds;
                    result["project_state"] = "RESPONSE_DELETED_REGENERATION_REQUIRED";
                    Publish(payload, "clarification_check", "SUCCEEDED", "LP_CLARIFICATION_FOUND_RESPONSE_DELETED", "发现临平澄清记录或附件；已删除本次上传的唯一有效响应文件并取消同一生成版本后续任务。");
                    // The two trues mark the detection as completed and confirmed.
                    return ClarificationCheckJobHandler.AddDetectionMetadata(
                        SelsarixResult.Success("clarification_check", payload, "LP_CLARIFICATION_FOUND_RESPONSE_DELETED", result),
                        true, true);
                }
                // On the not-found path nothing is deleted or cancelled.
                Publish(payload, "clarification_check", "SUCCEEDED", "LP_CLARIFICATION_NOT_FOUND", "未发现临平澄清记录或附件，已解除本次签到依赖。");
                return ClarificationCheckJobHandler.AddDetectionMetadata(
                    SelsarixResult.Success("clarification_check", payload, "LP_CLARIFICATION_NOT_FOUND", result),
                    true, false);
            } catch (SelsarixException ex) {
                // A failure reports whatever detection state had been reached. For example, a
                // cancellation failure gives true, true.
                return ClarificationCheckJobHandler.AddDetectionMetadata(Fail("clarification_check", "clarification_check", payload, ex),
                    detectionCompleted, detectionConfirmed);
            } catch (Exception ex) {
                // Any unexpected exception is wrapped as LP_CLARIFICATION_UNKNOWN so the caller
                // gets the same failure shape.
                return ClarificationCheckJobHandler.AddDetectionMetadata(Fail("clarification_check", "clarification_check", payload, new SelsarixException("clarification", "LP_CLARIFICATION_UNKNOWN", "临平澄清检查发生未处理错误。", ex)),
                    detectionCompleted, detectionConfirmed);
            }
        }

        /// <summary>
        /// The payload's record and attachment IDs are validated first. The receipt file must then
        /// exist and parse, and five of its fields must match before an identity is returned.
        /// </summary>
        internal static SelsarixUploadedResponseIdentity ResolveExpectedResponseIdentity(IDictionary<string, object> payload, string projectNumber, string sectionId) {
            string recordId = RequiredOpaqueId(SelsarixValues.String(payload, "record_id"), "record_id");
            string attachmentId = RequiredOpaqueId(SelsarixValues.String(payload, "attachment_id"), "attachment_id");
            string receiptPath = SelsarixValues.String(payload, "receipt_path");
            if (string.IsNullOrWhiteSpace(receiptPath) || !File.Exists(receiptPath))
                throw new SelsarixException("clarification_withdrawal", "LP_RECEIPT_REQUIRED", "The saved response receipt is required before clarification withdrawal.");
            try {
                IDictionary<string, object> receipt = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(File.ReadAllText(receiptPath, Encoding.UTF8)) as IDictionary<string, object>;
                if (receipt == null) throw new InvalidDataException("Receipt JSON is not an object.");
                string receiptRecordId = RequiredOpaqueId(SelsarixValues.String(receipt, "record_id"), "receipt.record_id");
                string receiptAttachmentId = RequiredOpaqueId(SelsarixValues.String(receipt, "attachment_id"), "receipt.attachment_id");
                // The source type must match exactly, case included. Project and section are
                // compared ignoring case. Both pairs of IDs are already upper-cased, so the
                // case-insensitive comparison on them is equal to an exact one.
                if (!String.Equals(SelsarixValues.String(receipt, "source_type"), "LPXEJY", StringComparison.Ordinal) ||
                    !String.Equals(SelsarixValues.String(receipt, "project_number"), projectNumber, StringComparison.OrdinalIgnoreCase) ||
                    !String.Equals(SelsarixValues.String(receipt, "section_id"), sectionId, StringComparison.OrdinalIgnoreCase) ||
                    !String.Equals(receiptRecordId, recordId, StringComparison.OrdinalIgnoreCase) ||
                    !String.Equals(receiptAttachmentId, attachmentId, StringComparison.OrdinalIgnoreCase))
                    throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_ARTIFACT_MISMATCH", "The clarification payload and saved receipt do not identify the same Selsarix response file.");
                return new SelsarixUploadedResponseIdentity { RecordId = recordId, AttachmentId = attachmentId, ReceiptPath = receiptPath };
            } catch (SelsarixException) {
                throw;
            } catch (Exception ex) {
                throw new SelsarixException("clarification_withdrawal", "LP_RECEIPT_READ_FAILED", "The saved Selsarix response receipt could not be read before deletion.", ex);
            }
        }

        private static string RequiredOpaqueId(string value, string field) {
            // A null value becomes "". The value is trimmed and upper-cased, then must be exactly
            // 32 hex characters. A lowercase 32-hex ID becomes upper case and passes. A
            // 36-character hyphenated GUID or a 31-character value fails.
            string normalized = (value ?? "").Trim().ToUpperInvariant();
            if (!Regex.IsMatch(normalized, "^[A-F0-9]{32}$"))
                throw new SelsarixException("clarification_withdrawal", "LP_RESPONSE_DELETE_ARTIFACT_INVALID", "The clarification task contains an invalid uploaded response identity: " + field + ".");
            return normalized;
        }
    }
}
