/*
 * Runs a submit_bid job: it checks the required payload fields, uploads the bid file through
 * NorravikUploadWorkflow and queues a follow-up sign-in job on the same plan. After the upload it
 * insists on a registered upload with a saved receipt and compares the file MD5 and business
 * fingerprint with what the payload and current job expect. Each failure inside Handle becomes a
 * NorravikBidException, which Failure logs, publishes as a FAILED status and returns as a JSON
 * failure envelope. On success a SUCCEEDED status goes to the MQTT outbox and a success envelope
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using AutoBidShared;
using AutoBidTool.Norravik;

namespace AutoBidWorker.Api
{
    /// <summary>
    /// Each instance is bound to one base directory used for config, logging, data and the status
    /// outbox.
    /// </summary>
    internal sealed class NorravikSubmitBidJobHandler
    {
        private readonly string _baseDir;

        internal NorravikSubmitBidJobHandler(string baseDir)
        {
            _baseDir = baseDir;
            // Logging is set up when the handler is constructed, so a handler created without this
            // call would log before the logger has a base directory.
            NorravikLogger.Init(baseDir);
        }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory)
        {
            try
            {
                // Each Required call throws a validate-stage error naming the first missing field,
                // so later checks do not run; returned values are trimmed.
                string projectNumber = Required(NorravikJobSupport.GetProjectNumber(payload), "transaction_code");
                string companyName = Required(NorravikJobSupport.GetCompanyName(payload), "company_name");
                string orgCode = Required(NorravikJobSupport.GetOrgCode(payload), "unified_social_credit_code");
                // The certificate PIN comes from local CA options under the base directory, not
                // from the payload.
                string certificatePin = Required(NorravikCaOptions.GetPin(_baseDir), "norravik_ca.Pin");
                string bidFile = Required(NorravikValues.First(
                    NorravikValues.String(payload, "bid-file"),
                    NorravikValues.String(payload, "bid_file")), "bid-file");
                string contactName = Required(NorravikValues.First(
                    NorravikValues.String(payload, "contact-name"),
                    NorravikValues.String(payload, "contact_name")), "contact-name");
                string contactPhone = Required(NorravikValues.First(
                    NorravikValues.String(payload, "contact-phone"),
                    NorravikValues.String(payload, "contact_phone")), "contact-phone");
                // Read after validation, so a bad end time fails in the schedule stage only once
                // the other fields are present.
                DateTime deadline = NorravikJobSupport.GetDeadline(payload);

                NorravikLogger.Info(
                    "Norravik job started. type=submit_bid, job_id=" +
                    (currentJob == null ? "-" : currentJob.Id) +
                    ", task_id=" + NorravikJobSupport.GetTaskId(payload) +
                    ", project=" + projectNumber + ", file=" + Path.GetFileName(bidFile));

                // Receipts go into a "receipts" folder beside the bid file, e.g. a bid at
                // C:\bids\a.zip gives C:\bids\receipts; the data directory is used only when the
                // bid path has no parent folder.
                string receiptDirectory = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(bidFile)) ?? RuntimePaths.GetDataDirectory(_baseDir), "receipts");
                var workflow = new NorravikUploadWorkflow(_baseDir);
                NorravikUploadResult upload = workflow.Upload(
                    projectNumber, companyName, orgCode, certificatePin, bidFile,
                    contactName, contactPhone, receiptDirectory);
                // The upload result alone is not enough; the receipt file must also exist on disk.
                if (!upload.Registered || string.IsNullOrWhiteSpace(upload.ReceiptPath) || !File.Exists(upload.ReceiptPath))
                {
                    throw new NorravikBidException("submit_bid", "YH_UPLOAD_INCOMPLETE", "Upload is incomplete because platform registration or receipt persistence is missing.");
                }

                // The upload's own MD5 is preferred; the local file is hashed as an argument
                // either way and is used when the upload reports none.
                string uploadedMd5 = NorravikValues.First(upload.FileMd5, NorravikValues.HashFile(bidFile, MD5.Create()));
                string expectedMd5 = NorravikValues.String(payload, "file_md5");
                // Checked only when the payload carries a file_md5, compared case-insensitively.
                if (!string.IsNullOrWhiteSpace(expectedMd5) && !string.Equals(expectedMd5, uploadedMd5, StringComparison.OrdinalIgnoreCase))
                {
                    throw new NorravikBidException("submit_bid", "YH_BID_HASH_MISMATCH", "The uploaded response file does not match the generated artifact MD5.");
                }

                // Plan root comes from the payload first, then from the current job's plan root,
                // parent or id.
                string planRoot = NorravikValues.First(
                    NorravikValues.String(payload, "plan_root_id"), NorravikJobSupport.ResolvePlanRoot(currentJob));
                string generationId = NorravikJobSupport.ResolveGeneration(payload, currentJob);
                if (string.IsNullOrWhiteSpace(generationId))
                {
                    // With no generation id anywhere, one is made from the job id, or from the
                    // project number when there is no current job.
                    generationId = "legacy_" + NorravikValues.SanitizeFileName(currentJob == null ? projectNumber : currentJob.Id);
                }
                // Resolved after generationId because, with no current job, the plan root falls
                // back to it.
                if (string.IsNullOrWhiteSpace(planRoot)) planRoot = currentJob == null ? generationId : currentJob.Id;
                // The submit job becomes the parent of the sign-in job; without a current job
                // there is no parent.
                string parentSignIn = currentJob == null ? "" : currentJob.Id;
                string generationVersion = NorravikValues.First(
                    NorravikValues.String(payload, "generation_version"), "legacy-compatible");
                // Built from the uploaded MD5, not the expected one, so it reflects what was
                // actually registered.
                string fingerprint = NorravikJobSupport.BusinessFingerprint(
                    projectNumber, deadline, generationVersion, uploadedMd5);
                // A job scheduled with a fingerprint must match the uploaded artifact; jobs
                // without one skip the check.
                if (currentJob != null && !string.IsNullOrWhiteSpace(currentJob.BusinessFingerprint) &&
                    !string.Equals(currentJob.BusinessFingerprint, fingerprint, StringComparison.Ordinal))
                {
                    throw new NorravikBidException(
                        "submit_bid",
                        "IDEMPOTENCY_CONFLICT",
                        "The scheduled submit fingerprint differs from the uploaded business artifact.");
                }

                DateTime signInAt;
                // The configured sign-in time is resolved relative to the deadline and rejected
                // when it falls outside it.
                if (!TaskScheduleSettings.Load(_baseDir).TryResolveSignInTime(deadline, out signInAt))
                {
                    throw new NorravikBidException(
                        "schedule",
                        "YH_SIGNIN_TIME_INVALID",
                        "The configured SignInTime is outside the project deadline.");
                }
                // Can still throw YH_DEADLINE_PASSED, and a time already due is moved five seconds
                // ahead.
                signInAt = NorravikJobSupport.NormalizeScheduleTime(signInAt, deadline, "sign_in");

                // The child payload keeps the task, company and deadline fields and adds the
                // project name and section from the upload.
                var childPayload = NorravikJobSupport.BasePayload(
                    payload, projectNumber, upload.ProjectName, upload.SectionId,
                    planRoot, generationId, generationVersion, uploadedMd5, parentSignIn);
                childPayload["bid-file"] = bidFile;
                childPayload["attachment_id"] = upload.AttachmentId ?? "";
                childPayload["receipt_path"] = upload.ReceiptPath;
                childPayload["signin_attempt"] = 1;
                // These flags are carried into the sign-in job's payload: deferred failure status,
                // a pending clarification step before sign-in and first attempt counters.
                childPayload["defer_failure_status"] = true;
                childPayload["clarification_before_signin"] = true;
                childPayload["clarification_state"] = "pending";
                childPayload["clarification_attempt"] = 1;
                // Queued as a company operation with no dependency; Schedule also writes the plan
                // fields into childPayload.
                ScheduledNorravikJob signIn = NorravikJobSupport.Schedule(
                    _baseDir, "sign_in", "signin", signInAt, childPayload,
                    parentSignIn, planRoot, generationId, fingerprint, "", true);
                // Clarification and sign-in fields both report the same scheduled job, since one
                // job covers both.
                var resultData = new Dictionary<string, object>()
                {
                    { "registered", true }, { "idempotent", upload.Idempotent }, { "bid_file", upload.BidFile },
                    { "replaced_existing", upload.ReplacedExisting },
                    { "replaced_attachment_id", upload.ReplacedAttachmentId },
                    { "file_md5", uploadedMd5 }, { "attachment_id", upload.AttachmentId }, { "uploaded_chunks", upload.UploadedChunks }, { "receipt_path", upload.ReceiptPath },
                    { "advanced_to_response_file", upload.AdvancedToResponseFile }, { "section_id", upload.SectionId },
                    { "plan_root_id", planRoot }, { "generation_id", generationId },
                    { "clarification_job_id", signIn.JobId },
                    { "clarification_scheduled_at", signIn.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "sign_in_job_id", signIn.JobId },
                    { "sign_in_scheduled_at", signIn.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "sign_in_depends_on_id", "" },
                    { "clarification_before_signin", true }, { "receipt_saved", true }
                };
                // A reused receipt takes precedence over a replacement when both flags are set.
                string resultCode = upload.Idempotent
                    ? "YH_UPLOAD_RECEIPT_REUSED"
                    : (upload.ReplacedExisting ? "YH_UPLOAD_REPLACED" : "YH_UPLOAD_REGISTERED");
                // The status message differs only by whether an existing response file was
                // replaced.
                PublishStatus(
                    payload, "submit", "SUCCEEDED", resultCode,
                    upload.ReplacedExisting ? "余杭响应文件已替换登记且回执已保存。" : "余杭响应文件已登记且回执已保存。");
                NorravikLogger.Info(
                    "Norravik job completed. type=submit_bid, task_id=" + NorravikJobSupport.GetTaskId(payload) +
                    ", registered=true, idempotent=" + upload.Idempotent.ToString().ToLowerInvariant() +
                    ", replaced_existing=" + upload.ReplacedExisting.ToString().ToLowerInvariant() +
                    ", chunks=" + upload.UploadedChunks + ", receipt=" + Path.GetFileName(upload.ReceiptPath));
                return NorravikJobSupport.Success("submit_bid", payload, resultCode, resultData);
            }
            catch (NorravikBidException exception)
            {
                // Known errors keep their own stage and code.
                return Failure(payload, "submit", exception);
            }
            catch (Exception exception)
            {
                // Any other exception is reported as YH_SUBMIT_UNKNOWN with stage submit_bid and
                // keeps the original as inner exception.
                return Failure(payload, "submit", new NorravikBidException("submit_bid", "YH_SUBMIT_UNKNOWN", exception.Message, exception));
            }
        }

        /// <summary>
        /// Logs, publishes FAILED under the given status step and returns the JSON failure envelope
        /// for the exception.
        /// </summary>
        private string Failure(IDictionary<string, object> payload, string statusStep, NorravikBidException exception)
        {
            NorravikLogger.Error(
                "Norravik job failed. type=submit_bid, task_id=" + NorravikJobSupport.GetTaskId(payload) +
                ", stage=" + exception.Stage + ", code=" + exception.Code, exception);
            PublishStatus(payload, statusStep, "FAILED", exception.Code, exception.Message);
            return NorravikJobSupport.Failure("submit_bid", payload, exception.Stage, exception.Code, exception.Message);
        }

        private void PublishStatus(IDictionary<string, object> payload, string step, string status, string code, string message)
        {
            string taskId = NorravikJobSupport.GetTaskId(payload);
            string companyCode = NorravikJobSupport.GetCompanyCode(payload);
            // Status is written only when both task id and company code are present; otherwise it
            // is skipped without error.
            if (!string.IsNullOrWhiteSpace(taskId) && !string.IsNullOrWhiteSpace(companyCode))
            {
                MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, step, status, code, message);
            }
        }

        /// <summary>
        /// Rejects null, empty or whitespace values and returns the rest trimmed.
        /// </summary>
        private static string Required(string value, string field)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new NorravikBidException("validate", "YH_REQUIRED_FIELD_MISSING", "Missing required field: " + field);
            return value.Trim();
        }
    }
}
