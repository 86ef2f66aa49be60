using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Norravik;

namespace AutoBidWorker.Api
{
    /// <summary>
    /// Norravik clarification check (also the first part of the combined sign-in): looks for clarification records or
    /// files at the response-file node; when found, deletes this generation's uploaded response (the one its saved
    /// receipt names) and cancels the generation's follow-up jobs.
    /// </summary>
    internal sealed class NorravikClarificationJobHandler
    {
        private readonly string _baseDir;

        internal NorravikClarificationJobHandler(string baseDir)
        {
            _baseDir = baseDir;
            NorravikLogger.Init(baseDir);
        }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory)
        {
            bool detectionCompleted = false;
            bool detected = false;
            try
            {
                string projectNumber = Required(NorravikJobSupport.GetProjectNumber(payload), "transaction_code");
                string companyName = Required(NorravikJobSupport.GetCompanyName(payload), "company_name");
                string orgCode = Required(NorravikJobSupport.GetOrgCode(payload), "unified_social_credit_code");
                string pin = Required(NorravikCaOptions.GetPin(_baseDir), "norravik_ca.Pin");
                string planRoot = NorravikValues.First(NorravikValues.String(payload, "plan_root_id"), NorravikJobSupport.ResolvePlanRoot(currentJob));
                string generationId = NorravikJobSupport.ResolveGeneration(payload, currentJob);

                NorravikClarificationResult clarification = new NorravikTradingWorkflow(_baseDir).CheckClarification(projectNumber, companyName, orgCode, pin);
                detected = clarification.HasClarification || clarification.HasClarificationFile;
                detectionCompleted = true;
                var result = new Dictionary<string, object>
                {
                    { "has_clarification", clarification.HasClarification }, { "has_clarification_file", clarification.HasClarificationFile },
                    { "clarification_count", clarification.ClarificationCount }, { "filenames", clarification.FileNames ?? new string[0] },
                    { "current_node", clarification.CurrentNode ?? "" }, { "flow_advanced", clarification.Advanced }, { "section_id", clarification.SectionId ?? "" }
                };
                if (!detected)
                {
                    Publish(payload, "clarification_check", "SUCCEEDED", "YH_CLARIFICATION_NOT_FOUND", "未发现余杭澄清记录或附件。");
                    return ClarificationCheckJobHandler.AddDetectionMetadata(NorravikJobSupport.Success("clarification_check", payload, "YH_CLARIFICATION_NOT_FOUND", result), true, false);
                }

                ClarificationCheckJobHandler.PersistCombinedDetection(payload, currentJob, dataDirectory, true);
                if (currentJob == null || string.IsNullOrWhiteSpace(planRoot) || string.IsNullOrWhiteSpace(generationId))
                    throw new NorravikBidException("clarification_withdrawal", "YH_FOLLOW_UP_CANCEL_SCOPE_MISSING", "The clarification task has no precise current job, plan_root_id, or generation_id cancellation scope.");
                string attachmentId = ExpectedAttachment(payload, projectNumber, clarification.SectionId);
                NorravikResponseDeleteResult deleted = new NorravikUploadWorkflow(_baseDir).DeleteCurrentResponseFile(projectNumber, companyName, orgCode, pin, attachmentId);
                PlanFollowUpCancellationResult cancellation;
                try
                {
                    cancellation = JobDatabase.CancelPlanFollowUpJobs(dataDirectory, currentJob.Id, planRoot, generationId, "YH_CLARIFICATION_RESPONSE_DELETED",
                        "Cancelled because a Norravik clarification record or attachment was found and this generation's uploaded response was deleted.");
                }
                catch (Exception ex)
                {
                    throw new NorravikBidException("clarification_withdrawal", "YH_FOLLOW_UP_CANCEL_FAILED", "The platform response was deleted, but cancellation of subsequent planned tasks failed.", ex);
                }
                if (cancellation.UnsafeCount > 0)
                    throw new NorravikBidException("clarification_withdrawal", "YH_FOLLOW_UP_CANCEL_TOO_LATE", "The platform response was deleted, but a subsequent task is already running or completed.");
                result["withdrawal"] = new Dictionary<string, object>
                {
                    { "required", true }, { "attempted", true }, { "completed", true }, { "implementation", "norravik_delete_response_file" },
                    { "plan_root_id", planRoot }, { "generation_id", generationId }, { "transaction_code", projectNumber },
                    { "section_id", deleted.SectionId ?? "" }, { "expected_attachment_id", attachmentId },
                    { "deleted_record_id", deleted.RecordId ?? "" }, { "deleted_attachment_id", deleted.AttachmentId ?? "" },
                    { "changed", deleted.Changed }, { "already_absent", deleted.AlreadyAbsent },
                    { "reconciled_after_delete_response_failure", deleted.ReconciledAfterDeleteResponseFailure },
                    { "preserved_invalid_file_count", deleted.PreservedInvalidFileCount }, { "remaining_listed_rows", deleted.RemainingListedRows }
                };
                result["follow_up_cancelled"] = true;
                result["cancelled_follow_up_ids"] = cancellation.CancelledJobIds;
                result["already_cancelled_follow_up_ids"] = cancellation.AlreadyCancelledJobIds;
                result["project_state"] = "RESPONSE_DELETED_REGENERATION_REQUIRED";
                Publish(payload, "clarification_check", "SUCCEEDED", "YH_CLARIFICATION_FOUND_RESPONSE_DELETED", "发现余杭澄清记录或附件；已删除本次上传的响应文件并取消同一生成版本后续任务。");
                return ClarificationCheckJobHandler.AddDetectionMetadata(NorravikJobSupport.Success("clarification_check", payload, "YH_CLARIFICATION_FOUND_RESPONSE_DELETED", result), true, true);
            }
            catch (NorravikBidException ex)
            {
                return ClarificationCheckJobHandler.AddDetectionMetadata(Fail(payload, ex), detectionCompleted, detected);
            }
            catch (Exception ex)
            {
                return ClarificationCheckJobHandler.AddDetectionMetadata(Fail(payload, new NorravikBidException("clarification_check", "YH_CLARIFICATION_UNKNOWN", ex.Message, ex)), detectionCompleted, detected);
            }
        }

        /// <summary>The attachment this generation uploaded: the payload's attachment_id, confirmed by the saved receipt.</summary>
        internal static string ExpectedAttachment(IDictionary<string, object> payload, string projectNumber, string sectionId)
        {
            string attachmentId = NorravikValues.String(payload, "attachment_id").ToUpperInvariant();
            string receiptPath = NorravikValues.String(payload, "receipt_path");
            if (!Regex.IsMatch(attachmentId, "^[A-F0-9]{32}$"))
                throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_ARTIFACT_INVALID", "The clarification task contains no valid uploaded attachment_id.");
            if (string.IsNullOrWhiteSpace(receiptPath) || !File.Exists(receiptPath))
                throw new NorravikBidException("clarification_withdrawal", "YH_RECEIPT_REQUIRED", "The saved response receipt is required before clarification withdrawal.");
            IDictionary<string, object> receipt;
            try { receipt = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(File.ReadAllText(receiptPath, Encoding.UTF8)) as IDictionary<string, object>; }
            catch (Exception ex) { throw new NorravikBidException("clarification_withdrawal", "YH_RECEIPT_READ_FAILED", "The saved Norravik response receipt could not be read before deletion.", ex); }
            if (receipt == null
                || !string.Equals(NorravikValues.String(receipt, "project_number"), projectNumber, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(NorravikValues.String(receipt, "section_id"), sectionId ?? "", StringComparison.OrdinalIgnoreCase)
                || !string.Equals(NorravikValues.String(receipt, "attachment_id"), attachmentId, StringComparison.OrdinalIgnoreCase))
                throw new NorravikBidException("clarification_withdrawal", "YH_RESPONSE_DELETE_ARTIFACT_MISMATCH", "The clarification payload and saved receipt do not identify the same Norravik response file.");
            return attachmentId;
        }

        private string Fail(IDictionary<string, object> payload, NorravikBidException exception)
        {
            NorravikLogger.Error("Norravik job failed. type=clarification_check, task_id=" + NorravikJobSupport.GetTaskId(payload) + ", stage=" + exception.Stage + ", code=" + exception.Code, exception);
            Publish(payload, "clarification_check", "FAILED", exception.Code, exception.Message);
            return NorravikJobSupport.Failure("clarification_check", payload, exception.Stage, exception.Code, exception.Message);
        }

        private void Publish(IDictionary<string, object> payload, string step, string status, string code, string message)
        {
            if (ClarificationCheckJobHandler.ShouldSuppressStatus(payload)) return;
            string taskId = NorravikJobSupport.GetTaskId(payload), companyCode = NorravikJobSupport.GetCompanyCode(payload);
            if (!string.IsNullOrWhiteSpace(taskId) && !string.IsNullOrWhiteSpace(companyCode))
                MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, step, status, code, message);
        }

        private static string Required(string value, string field)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new NorravikBidException("validate", "YH_REQUIRED_FIELD_MISSING", "缺少必填字段：" + field);
            return value;
        }
    }
}
