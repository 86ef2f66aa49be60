/*
 * Two job handlers move a bid from generation to submission, and a shared static helper class
 * supports both. The generation handler runs the generation workflow and then schedules one
 * "submit_bid" company operation. That operation's payload is a copy of the incoming one plus the
 * generated artifact details, keyed by plan root and generation id. The submit handler parses that
 * payload and checks the deadline and business fingerprint. It then either uploads through the
 * platform client and saves a state-1 checkpoint, or, when a checkpoint for the same plan root and
 * generation exists, re-reads the platform record instead of uploading again. Either way it then
 * schedules one combined sign-in job, and both handlers return JSON built by Success or Failure.
 */
using AutoBidTool.Valtato;
using AutoBidShared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace AutoBidWorker.Api
{
    /// <summary>
    /// Handles a generation job. It returns a JSON result string for both success and failure, so
    /// errors inside the try never escape to the caller.
    /// </summary>
    internal sealed class ValtatoBidJobHandler
    {
        /// <summary>
        /// Root directory used for the logger, the generation workflow, the data directory lookup
        /// and the status outbox.
        /// </summary>
        private readonly string _baseDir;
        internal ValtatoBidJobHandler(string baseDir) { _baseDir = baseDir; }

        /// <summary>
        /// Any exception inside the try becomes a Failure JSON string and a FAILED status publish.
        /// A ValtatoException keeps its own stage and code; any other exception is wrapped as stage
        /// "generation", code "BJ_UNKNOWN".
        /// </summary>
        internal string Handle(
            IDictionary<string, object> payload,
            JobRecord currentJob)
        {
            // Logger setup and this first log line run before the try, so an exception here
            // reaches the caller instead of being returned as a Failure result.
            ValtatoLogger.Init(_baseDir);
            ValtatoLogger.Info("Mode: service gen-pdf-bid. task_id=" +
                ValtatoJobSupport.TaskId(payload) + ", project_code=" +
                ValtatoJobSupport.ProjectCode(payload));
            try
            {
                // Generation runs before anything is scheduled, so a generation failure leaves no
                // submit job behind.
                ValtatoGenerationResult generated =
                    new ValtatoGenerationWorkflow(_baseDir).Generate(payload);
                // Candidates are listed in priority order: an explicit plan_root_id, the current
                // job's plan root, the current job's own id, and finally the generation id. A job
                // with no plan root therefore becomes the root of its own chain.
                string planRootId = ValtatoValues.First(new[] {
                    ValtatoValues.String(payload, "plan_root_id"),
                    currentJob == null ? "" : currentJob.PlanRootId,
                    currentJob == null ? "" : currentJob.Id,
                    generated.GenerationId });
                // The submit handler recomputes this fingerprint from the same three values and
                // rejects the job with BJ_RECOVERY_CONFLICT if the stored value differs.
                string fingerprint = ValtatoJobSupport.Fingerprint(
                    generated.ProjectCode, generated.GenerationId, generated.ArtifactSha256);

                // Copies every incoming field so the submit job still has bid_data, company and
                // deadline data for its own parsing. The case-insensitive comparer lets the
                // assignments below replace existing keys whatever their case. If the incoming
                // dictionary holds two keys that differ only by case, this constructor throws
                // ArgumentException, which ends in the BJ_UNKNOWN branch.
                Dictionary<string, object> submitPayload = new Dictionary<string, object>(
                    payload,
                    StringComparer.OrdinalIgnoreCase);
                submitPayload["source_type"] = ValtatoJobSupport.SourceType;
                submitPayload["task_type"] = "submit_bid";
                submitPayload["source_project_id"] = generated.ProjectCode;
                submitPayload["project_name"] = generated.ProjectName;
                // Stored under the hyphenated key, which the submit handler's Parse checks before
                // "bid_file".
                submitPayload["bid-file"] = generated.BidFile;
                submitPayload["artifact_sha256"] = generated.ArtifactSha256;
                submitPayload["response_price"] = generated.ResponsePrice;
                submitPayload["duration"] = generated.Duration;
                submitPayload["plan_root_id"] = planRootId;
                submitPayload["generation_id"] = generated.GenerationId;
                // Passing DateTime.Now as the requested time means it is no later than the check
                // inside EffectiveTime, so the submit job normally lands about five seconds from
                // now. If the deadline has already passed, this throws BJ_DEADLINE_PASSED even
                // though generation has already finished.
                DateTime requested = ValtatoJobSupport.EffectiveTime(
                    DateTime.Now,
                    ValtatoJobSupport.Deadline(payload),
                    "submit_bid");
                // The current job becomes the parent, and the dedupe identity combines plan root
                // and generation id. The metadata carries the fingerprint that the submit handler
                // compares against.
                CompanyOperationScheduleResult submit = JobDatabase.ScheduleCompanyOperation(
                    RuntimePaths.GetDataDirectory(_baseDir),
                    "submit_bid",
                    "submit",
                    ValtatoJobSupport.Json(submitPayload),
                    requested,
                    currentJob == null ? "" : currentJob.Id,
                    "valtato_submit:" + planRootId + ":" + generated.GenerationId,
                    new JobPlanMetadata
                    {
                        PlanRootId = planRootId,
                        GenerationId = generated.GenerationId,
                        BusinessFingerprint = fingerprint
                    });
                // Runs only after scheduling succeeded. Publish silently does nothing when task_id
                // or company_code is empty.
                ValtatoJobSupport.Publish(_baseDir, payload, "bid_gen", "SUCCEEDED",
                    "BJ_GENERATED", "滨江响应文件已生成，仅创建即时提交任务。");
                ValtatoLogger.Info("Valtato generation completed. project_code=" +
                    generated.ProjectCode + ", artifact_sha256=" +
                    generated.ArtifactSha256 + ", submit_job_id=" + submit.JobId);
                // The bid file is returned under both "bid_file" and "bid-file". Clarification and
                // sign-in flags are false here because only the submit handler schedules those
                // follow-ups.
                return ValtatoJobSupport.Success("gen_pdf_bid", payload,
                    "BJ_GENERATED", new Dictionary<string, object>
                {
                    { "project_code", generated.ProjectCode },
                    { "project_name", generated.ProjectName },
                    { "bid_file", generated.BidFile },
                    { "bid-file", generated.BidFile },
                    { "artifact_sha256", generated.ArtifactSha256 },
                    { "tender_sha256", generated.TenderSha256 },
                    { "response_price", generated.ResponsePrice },
                    { "duration", generated.Duration },
                    { "pdf_path", generated.PdfPath },
                    { "generation_id", generated.GenerationId },
                    { "plan_root_id", planRootId },
                    { "submit_job_id", submit.JobId },
                    { "submit_scheduled_at", submit.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "clarification_scheduled", false },
                    { "sign_in_scheduled", false }
                });
            }
            catch (ValtatoException error)
            {
                // Known failures keep the stage and code they were raised with, both in the log
                // and in the published status.
                ValtatoLogger.Error("Valtato generation failed. stage=" + error.Stage +
                    ", code=" + error.Code + ", message=" + error.Message, error);
                ValtatoJobSupport.Publish(_baseDir, payload, "bid_gen", "FAILED",
                    error.Code, error.Message);
                return ValtatoJobSupport.Failure("gen_pdf_bid", payload, error);
            }
            catch (Exception error)
            {
                ValtatoLogger.Error("Valtato generation failed with unknown error.", error);
                // Unknown errors are normalised to stage "generation" and code "BJ_UNKNOWN",
                // keeping the original exception as the inner exception for the log.
                ValtatoException unknown = new ValtatoException("generation",
                    "BJ_UNKNOWN", error.Message, error);
                ValtatoJobSupport.Publish(_baseDir, payload, "bid_gen", "FAILED",
                    unknown.Code, unknown.Message);
                return ValtatoJobSupport.Failure("gen_pdf_bid", payload, unknown);
            }
        }
    }

    /// <summary>
    /// Shared helpers for both handlers: payload lookups with fallback keys, deadline parsing and
    /// scheduling times, the business fingerprint, JSON result envelopes, status publishing and
    /// follow-up payload construction.
    /// </summary>
    internal static class ValtatoJobSupport
    {
        /// <summary>
        /// Written into every result envelope and every payload scheduled from here, including the
        /// submit and sign-in payloads.
        /// </summary>
        internal const string SourceType = "BJXEJY";

        internal static string TaskId(IDictionary<string, object> payload)
        { return ValtatoValues.String(payload, "task_id"); }
        internal static string CompanyCode(IDictionary<string, object> payload)
        { return ValtatoValues.String(payload, "company_code"); }
        /// <summary>
        /// Tries the top-level key spellings first, then the nested "project" object, and last
        /// bid_data.project_info.
        /// </summary>
        internal static string ProjectCode(IDictionary<string, object> payload)
        {
            IDictionary<string, object> project = ValtatoValues.Dictionary(payload, "project");
            IDictionary<string, object> bidData = ValtatoValues.Dictionary(payload, "bid_data");
            IDictionary<string, object> bidProject = ValtatoValues.Dictionary(bidData, "project_info");
            return ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "source_project_id"),
                ValtatoValues.String(payload, "projectCode"),
                ValtatoValues.String(payload, "project_code"),
                ValtatoValues.String(payload, "project-code"),
                ValtatoValues.String(payload, "transaction_code"),
                ValtatoValues.String(project, "source_project_id"),
                ValtatoValues.String(project, "projectCode"),
                ValtatoValues.String(bidProject, "source_project_id") });
        }
        /// <summary>
        /// Reads the nested bid_data.company object, which backs the fallback lookups for company
        /// name and credit code.
        /// </summary>
        internal static IDictionary<string, object> Company(
            IDictionary<string, object> payload)
        {
            IDictionary<string, object> bidData = ValtatoValues.Dictionary(payload, "bid_data");
            return ValtatoValues.Dictionary(bidData, "company");
        }
        internal static string CompanyName(IDictionary<string, object> payload)
        {
            IDictionary<string, object> company = Company(payload);
            return ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "company_name"),
                ValtatoValues.String(company, "company_name") });
        }
        /// <summary>
        /// Top-level unified_social_credit_code comes first, then top-level org_code, then the
        /// nested company value.
        /// </summary>
        internal static string CreditCode(IDictionary<string, object> payload)
        {
            IDictionary<string, object> company = Company(payload);
            return ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "unified_social_credit_code"),
                ValtatoValues.String(payload, "org_code"),
                ValtatoValues.String(company, "unified_social_credit_code") });
        }
        /// <summary>
        /// Uses the first entry of bid_data.personnel.bid_opening_contacts. The submit handler's
        /// Parse requires both its name and its phone.
        /// </summary>
        internal static IDictionary<string, object> OpeningContact(
            IDictionary<string, object> payload)
        {
            IDictionary<string, object> bidData = ValtatoValues.Dictionary(payload, "bid_data");
            IDictionary<string, object> personnel = ValtatoValues.Dictionary(bidData, "personnel");
            return ValtatoValues.FirstArrayDictionary(personnel, "bid_opening_contacts");
        }
        internal static string ContactName(IDictionary<string, object> payload)
        { return ValtatoValues.String(OpeningContact(payload), "name"); }
        internal static string ContactPhone(IDictionary<string, object> payload)
        { return ValtatoValues.String(OpeningContact(payload), "phone"); }
        /// <summary>
        /// Accepts either an epoch number or a date-time string, looked up from the top-level,
        /// project and project_info keys in that order. It always returns local time, so callers
        /// can compare the result directly with DateTime.Now.
        /// </summary>
        internal static DateTime Deadline(IDictionary<string, object> payload)
        {
            IDictionary<string, object> project = ValtatoValues.Dictionary(payload, "project");
            IDictionary<string, object> bidData = ValtatoValues.Dictionary(payload, "bid_data");
            IDictionary<string, object> info = ValtatoValues.Dictionary(bidData, "project_info");
            string value = ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "end_time"),
                ValtatoValues.String(payload, "deadline"),
                ValtatoValues.String(project, "end_time"),
                ValtatoValues.String(info, "end_time") });
            long epoch;
            if (long.TryParse(value, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out epoch))
            {
                DateTime utcEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                try
                {
                    // Numbers with a magnitude of at least 100000000000 are treated as
                    // milliseconds, smaller ones as seconds. For example, 1700000000 (ten digits)
                    // goes through AddSeconds, while 1700000000000 (thirteen digits) goes through
                    // AddMilliseconds.
                    DateTime result = Math.Abs(epoch) >= 100000000000L
                        ? utcEpoch.AddMilliseconds(epoch)
                        : utcEpoch.AddSeconds(epoch);
                    return result.ToLocalTime();
                }
                // Invariant-culture integer parsing accepts very large decimal
                // tokens. Those are not valid epoch values, so fall through to
                // the datetime parser instead of rejecting a payload that may
                // contain either representation.
                catch (ArgumentOutOfRangeException) { }
            }
            DateTime parsed;
            // Tries invariant culture first, then the current culture, treating strings without an
            // offset as local. An empty or unparsable value fails both attempts and throws
            // BJ_INVALID_REQUEST.
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal, out parsed) &&
                !DateTime.TryParse(value, CultureInfo.CurrentCulture,
                    DateTimeStyles.AssumeLocal, out parsed))
            {
                throw new ValtatoException("schedule", "BJ_INVALID_REQUEST",
                    "The Valtato task end_time is missing or invalid.");
            }
            return parsed;
        }
        /// <summary>
        /// Throws BJ_DEADLINE_PASSED once the deadline is reached. Otherwise it keeps a future
        /// requested time or replaces a past one with now plus five seconds. Example: requested
        /// 10:00, now 10:02, deadline 11:00 gives 10:02:05.
        /// </summary>
        internal static DateTime EffectiveTime(DateTime requested, DateTime deadline,
            string step)
        {
            if (DateTime.Now >= deadline)
            {
                throw new ValtatoException("schedule", "BJ_DEADLINE_PASSED",
                    "Cannot schedule " + step + " after the deadline.");
            }
            return requested > DateTime.Now ? requested : DateTime.Now.AddSeconds(5);
        }
        internal static string Fingerprint(string projectCode, string generationId,
            string artifactSha256)
        {
            // Normalises before hashing so that spacing and hash letter case do not change the
            // result. For example, " ab1 ", "g" and "ABC" become "AB1|g|abc". Null parts become
            // empty strings.
            string value = (projectCode ?? "").Trim().ToUpperInvariant() + "|" +
                (generationId ?? "").Trim() + "|" +
                (artifactSha256 ?? "").Trim().ToLowerInvariant();
            using (SHA256 sha = SHA256.Create())
            {
                // The SHA-256 of the UTF-8 text is written as 64 lowercase hex characters, two per
                // byte.
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                StringBuilder result = new StringBuilder(bytes.Length * 2);
                foreach (byte item in bytes)
                    result.Append(item.ToString("x2", CultureInfo.InvariantCulture));
                return result.ToString();
            }
        }
        internal static string Json(object value)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Raised to int.MaxValue so large payloads do not hit JavaScriptSerializer's default
            // length limit during serialisation.
            serializer.MaxJsonLength = int.MaxValue;
            return serializer.Serialize(value);
        }
        /// <summary>
        /// Success envelope: "error" is null and "error_message" is empty. The timestamp is local
        /// time without an offset, and a null data dictionary becomes an empty object.
        /// </summary>
        internal static string Success(string step, IDictionary<string, object> payload,
            string code, IDictionary<string, object> data)
        {
            return Json(new Dictionary<string, object>
            {
                { "step", step }, { "success", true },
                { "source_type", SourceType },
                { "task_id", TaskId(payload) },
                { "company_code", CompanyCode(payload) },
                { "project_code", ProjectCode(payload) },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") },
                { "code", code ?? "" }, { "error", null },
                { "error_message", "" },
                { "data", data ?? new Dictionary<string, object>() }
            });
        }
        /// <summary>
        /// Failure envelope: it has no "data" key, and the error code is written under "error",
        /// falling back to "BJ_UNKNOWN" when the exception carries none.
        /// </summary>
        internal static string Failure(string step, IDictionary<string, object> payload,
            ValtatoException error)
        {
            return Json(new Dictionary<string, object>
            {
                { "step", step }, { "success", false },
                { "source_type", SourceType },
                { "task_id", TaskId(payload) },
                { "company_code", CompanyCode(payload) },
                { "project_code", ProjectCode(payload) },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") },
                { "stage", error.Stage ?? "" },
                { "error", error.Code ?? "BJ_UNKNOWN" },
                { "error_message", error.Message ?? "" }
            });
        }
        /// <summary>
        /// A status is written only when both task id and company code are non-empty. Otherwise
        /// nothing is published and no error is raised.
        /// </summary>
        internal static void Publish(string baseDir, IDictionary<string, object> payload,
            string step, string status, string code, string message)
        {
            string taskId = TaskId(payload);
            string company = CompanyCode(payload);
            if (taskId.Length > 0 && company.Length > 0)
                MqttTaskStatusOutbox.WriteTaskStatus(baseDir, taskId, company,
                    step, status, code, message);
        }
        /// <summary>
        /// Builds a new payload rather than copying the source, carrying over only identity,
        /// company, bid_data and plan fields. Deadline(source) runs here, so a missing or invalid
        /// end_time throws BJ_INVALID_REQUEST during follow-up scheduling.
        /// </summary>
        internal static Dictionary<string, object> FollowUpPayload(
            IDictionary<string, object> source, string type, string projectCode,
            string projectName, string planRootId, string generationId, string bidfinancingId,
            string artifactSha256, string parentJobId)
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "source_type", SourceType },
                { "task_type", type },
                { "task_id", TaskId(source) },
                { "company_code", CompanyCode(source) },
                { "company_name", CompanyName(source) },
                { "unified_social_credit_code", CreditCode(source) },
                { "source_project_id", projectCode },
                { "bid_data", ValtatoValues.Dictionary(source, "bid_data") },
                { "projectCode", projectCode },
                { "project_name", projectName ?? "" },
                { "end_time", Deadline(source).ToString("yyyy-MM-ddTHH:mm:ss") },
                { "plan_root_id", planRootId },
                { "generation_id", generationId },
                { "bidfinancingId", bidfinancingId },
                { "artifact_sha256", artifactSha256 },
                { "parent_job_id", parentJobId ?? "" }
            };
        }
    }

    /// <summary>
    /// Handles a submit job. On a first run it uploads the bid; on a later run for the same plan
    /// root and generation it recovers from a saved checkpoint. Every failure is returned as a JSON
    /// result string rather than thrown.
    /// </summary>
    internal sealed class ValtatoSubmitBidJobHandler
    {
        private readonly string _baseDir;
        internal ValtatoSubmitBidJobHandler(string baseDir) { _baseDir = baseDir; }

        /// <summary>
        /// The order of steps is: parse, deadline check, fingerprint check, identity binding,
        /// checkpoint lookup, upload or recovery, follow-up scheduling, and finally publish and
        /// return. Any step that throws ends in Failure with a FAILED publish.
        /// </summary>
        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob,
            string dataDirectory)
        {
            ValtatoLogger.Init(_baseDir);
            ValtatoLogger.Info("Mode: service submit-bid. project_code=" +
                ValtatoJobSupport.ProjectCode(payload));
            try
            {
                // Deadline parsing inside Parse throws BJ_INVALID_REQUEST before the platform is
                // contacted.
                ValtatoSubmitRequest request = Parse(payload, currentJob);
                // Checked before any upload, so an expired task never reaches the platform.
                if (DateTime.Now >= request.Deadline)
                {
                    throw new ValtatoException("deadline", "BJ_DEADLINE_PASSED",
                        "The Valtato response deadline has passed; no upload was attempted.");
                }
                string jobId = currentJob == null ? "" : currentJob.Id;
                string fingerprint = ValtatoJobSupport.Fingerprint(request.ProjectCode,
                    request.GenerationId, request.ExpectedSha256);
                // The check applies only when the job carries a non-blank fingerprint. Jobs
                // scheduled without plan metadata skip it.
                if (currentJob != null && !string.IsNullOrWhiteSpace(currentJob.BusinessFingerprint) &&
                    !string.Equals(currentJob.BusinessFingerprint, fingerprint, StringComparison.Ordinal))
                {
                    throw new ValtatoException("recovery", "BJ_RECOVERY_CONFLICT",
                        "The scheduled submit fingerprint differs from the generated artifact.");
                }
                // The identity is bound before the checkpoint lookup, so both the upload path and
                // the recovery path use a client bound to this company.
                IValtatoPlatformClient platform = ValtatoRuntime.CreatePlatformClient(_baseDir);
                platform.BindIdentity(request.CompanyName, request.CreditCode);
                // The checkpoint for this plan root and generation decides the path: none means
                // upload, an existing one means verify and recover without uploading.
                ValtatoSubmissionCheckpoint checkpoint =
                    JobDatabase.GetValtatoSubmissionCheckpoint(dataDirectory,
                    request.PlanRootId, request.GenerationId);
                ValtatoSubmitPlatformResult result;
                if (checkpoint == null)
                {
                    ValtatoLogger.Info("Submit preflight started. project_code=" +
                        request.ProjectCode + ", artifact_sha256=" + request.ExpectedSha256);
                    // Package validation runs before any platform call that lists options or
                    // submits.
                    ValtatoRuntime.PackageValidator(_baseDir, request);
                    ValtatoLogger.Info("Submit preflight completed. project_code=" +
                        request.ProjectCode);
                    IList<ValtatoQualificationOption> options =
                        platform.GetQualificationOptions(request.ProjectCode);
                    // Logs the options as "certificate=level" pairs joined by " | ", skipping null
                    // entries.
                    List<string> optionParts = new List<string>();
                    foreach (ValtatoQualificationOption item in options)
                    {
                        if (item == null) continue;
                        optionParts.Add((item.CertificateName ?? "").Trim() + "=" +
                            (item.QualificationLevel ?? "").Trim());
                    }
                    ValtatoLogger.Info("Web qualification options returned. project_code=" +
                        request.ProjectCode + ", count=" + optionParts.Count +
                        ", options=" + string.Join(" | ", optionParts.ToArray()));
                    // Collects the distinct trimmed, non-blank project names across all options.
                    HashSet<string> platformProjects = new HashSet<string>(StringComparer.Ordinal);
                    foreach (ValtatoQualificationOption item in options)
                    {
                        if (item != null && !string.IsNullOrWhiteSpace(item.ProjectName))
                            platformProjects.Add(item.ProjectName.Trim());
                    }
                    // Requires exactly one distinct name, and it must equal the trimmed request
                    // name in an ordinal comparison. Names "A","A" give the set {"A"} and pass if
                    // the request is "A". Names "A","B" give two entries and no names give zero,
                    // and both throw BJ_PROJECT_MISMATCH.
                    if (platformProjects.Count != 1 ||
                        !platformProjects.Contains((request.ProjectName ?? "").Trim()))
                    {
                        throw new ValtatoException("project", "BJ_PROJECT_MISMATCH",
                            "The Web project name does not exactly match the tender response artifact.");
                    }
                    // Maps the requested certificate names onto the options the platform offered.
                    // The chosen list is passed to Submit.
                    IList<string> selectedQualifications = ValtatoQualificationResolver.Resolve(
                        request.CertificateNames, options);
                    ValtatoLogger.Info("Qualification resolution completed. project_code=" +
                        request.ProjectCode + ", selected_count=" +
                        selectedQualifications.Count);
                    result = platform.Submit(request, selectedQualifications);
                    // The checkpoint is saved only after this verification passes. A failed
                    // verification leaves no checkpoint, so a retry takes the upload path again.
                    RequireVerifiedSubmission(result, request);
                    ValtatoLogger.Info("Platform state 1 verified. project_code=" +
                        request.ProjectCode + ", bidfinancing_id=" +
                        ValtatoLogger.MaskIdentifier(result.BidfinancingId));
                    // Once this state-1 checkpoint exists, any retry takes the recovery branch.
                    // That is why a later follow-up scheduling failure reports that retrying will
                    // not upload again.
                    JobDatabase.SaveValtatoSubmissionCheckpoint(dataDirectory,
                        new ValtatoSubmissionCheckpoint
                        {
                            PlanRootId = request.PlanRootId,
                            GenerationId = request.GenerationId,
                            BidfinancingId = result.BidfinancingId,
                            ProjectCode = request.ProjectCode,
                            ArtifactSha256 = request.ExpectedSha256,
                            State = 1
                        });
                }
                else
                {
                    ValtatoLogger.Info("Submit recovery checkpoint found; upload will not repeat. project_code=" +
                        request.ProjectCode + ", bidfinancing_id=" +
                        ValtatoLogger.MaskIdentifier(checkpoint.BidfinancingId));
                    // The saved checkpoint must match the project code exactly and the artifact
                    // hash ignoring case.
                    if (!string.Equals(checkpoint.ProjectCode, request.ProjectCode,
                        StringComparison.Ordinal) ||
                        !string.Equals(checkpoint.ArtifactSha256, request.ExpectedSha256,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ValtatoException("recovery", "BJ_RECOVERY_CONFLICT",
                            "The saved state-1 checkpoint does not belong to this project artifact.");
                    }
                    // Re-reads the submission from the platform by the saved bidfinancing id
                    // instead of trusting the local checkpoint.
                    ValtatoSubmissionRecord latest = platform.GetSubmission(
                        request.ProjectCode, checkpoint.BidfinancingId);
                    // The platform record must exist, be in state 1 and carry the same id and
                    // project code. Its hash is compared only when the platform returns one, so a
                    // blank platform hash is accepted.
                    if (latest == null || latest.State != 1 ||
                        !string.Equals(latest.BidfinancingId, checkpoint.BidfinancingId,
                        StringComparison.Ordinal) ||
                        !string.Equals(latest.ProjectCode, request.ProjectCode,
                        StringComparison.Ordinal) ||
                        (!string.IsNullOrWhiteSpace(latest.ArtifactSha256) &&
                         !string.Equals(latest.ArtifactSha256, request.ExpectedSha256,
                         StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new ValtatoException("recovery", "BJ_RECOVERY_CONFLICT",
                            "The platform state-1 record cannot be proven to match the saved artifact; upload was not repeated.");
                    }
                    // A result is built with every verification flag set, so the code after this
                    // point runs the same for recovery and fresh upload. The project name comes
                    // from the request, and the hash from the platform record, which may be blank.
                    result = new ValtatoSubmitPlatformResult
                    {
                        SavedState2 = true,
                        SubmittedState1 = true,
                        VerifiedState1 = true,
                        BidfinancingId = latest.BidfinancingId,
                        ProjectName = request.ProjectName,
                        ArtifactSha256 = latest.ArtifactSha256,
                        Recovered = true
                    };
                }
                ValtatoFollowUpScheduleResult followUps;
                // Any error here, including a ValtatoException from the sign-in time checks, is
                // rewrapped as BJ_FOLLOWUP_SCHEDULE_FAILED. The original code survives only as the
                // inner exception.
                try
                {
                    followUps = ScheduleFollowUps(payload, request, result, fingerprint,
                        jobId, dataDirectory);
                }
                catch (Exception error)
            {
                throw new ValtatoException("schedule", "BJ_FOLLOWUP_SCHEDULE_FAILED",
                        "Platform state 1 was verified, but combined sign-in scheduling failed. " +
                        "Retry will not upload again.", error);
                }
                // The success code tells recovery apart from a fresh upload, in both the published
                // status and the returned JSON.
                ValtatoJobSupport.Publish(_baseDir, payload, "submit", "SUCCEEDED",
                    result.Recovered ? "BJ_SUBMIT_RECOVERED" : "BJ_SUBMIT_SUCCEEDED",
                    "滨江响应文件状态 1 已复查，澄清检查与签到组合任务已创建。");
                ValtatoLogger.Info("Valtato submit completed. project_code=" +
                    request.ProjectCode + ", recovered=" + result.Recovered +
                    ", follow_ups_reused=" + followUps.Reused);
                // The clarification and sign-in job ids are the same combined job, and state is
                // always reported as 1 on success.
                return ValtatoJobSupport.Success("submit_bid", payload,
                    result.Recovered ? "BJ_SUBMIT_RECOVERED" : "BJ_SUBMIT_SUCCEEDED",
                    new Dictionary<string, object>
                    {
                        { "bidfinancingId", result.BidfinancingId },
                        { "state", 1 },
                        { "artifact_sha256", request.ExpectedSha256 },
                        { "recovered", result.Recovered },
                        { "clarification_job_id", followUps.ClarificationJobId },
                        { "sign_in_job_id", followUps.SignInJobId },
                        { "sign_in_depends_on_id", "" },
                        { "clarification_before_signin", true },
                        { "follow_ups_reused", followUps.Reused }
                    });
            }
            catch (ValtatoException error)
            {
                // Known failures keep their stage and code in the log, the published status and
                // the Failure envelope.
                ValtatoLogger.Error("Valtato submit failed. stage=" + error.Stage +
                    ", code=" + error.Code + ", message=" + error.Message, error);
                ValtatoJobSupport.Publish(_baseDir, payload, "submit", "FAILED",
                    error.Code, error.Message);
                return ValtatoJobSupport.Failure("submit_bid", payload, error);
            }
            catch (Exception error)
            {
                ValtatoLogger.Error("Valtato submit failed with unknown error.", error);
                // Unknown errors are normalised to stage "submit", code "BJ_UNKNOWN".
                ValtatoException unknown = new ValtatoException("submit",
                    "BJ_UNKNOWN", error.Message, error);
                ValtatoJobSupport.Publish(_baseDir, payload, "submit", "FAILED",
                    unknown.Code, unknown.Message);
                return ValtatoJobSupport.Failure("submit_bid", payload, unknown);
            }
        }

        /// <summary>
        /// Schedules one combined job that covers the clarification check and sign-in, and reports
        /// whether a job with the same dedupe key already existed.
        /// </summary>
        private ValtatoFollowUpScheduleResult ScheduleFollowUps(
            IDictionary<string, object> payload, ValtatoSubmitRequest request,
            ValtatoSubmitPlatformResult platform, string fingerprint, string parentJobId,
            string dataDirectory)
        {
            DateTime signInAt;
            // The configured sign-in time is resolved against the project deadline. If it cannot
            // be resolved, this throws BJ_SIGN_IN_TIME_INVALID.
            if (!TaskScheduleSettings.Load(_baseDir).TryResolveSignInTime(
                request.Deadline, out signInAt))
                throw new ValtatoException("schedule", "BJ_SIGN_IN_TIME_INVALID",
                    "The configured sign-in time is outside the project deadline.");
            // A resolved time already in the past becomes now plus five seconds. A deadline that
            // has passed throws BJ_DEADLINE_PASSED.
            DateTime requestedSignInAt = ValtatoJobSupport.EffectiveTime(
                signInAt, request.Deadline, "sign_in");
            Dictionary<string, object> signPayload = ValtatoJobSupport.FollowUpPayload(
                payload, "sign_in", request.ProjectCode, platform.ProjectName,
                request.PlanRootId, request.GenerationId, platform.BidfinancingId,
                request.ExpectedSha256, parentJobId);
            // Attempt counters start at 1 and clarification starts as "pending" for the combined
            // job.
            signPayload["signin_attempt"] = 1;
            signPayload["defer_failure_status"] = true;
            signPayload["clarification_before_signin"] = true;
            signPayload["clarification_state"] = "pending";
            signPayload["clarification_attempt"] = 1;
            // Including the bidfinancing id means a different platform submission under the same
            // plan root and generation gets a different identity.
            string signIdentity = "valtato_plan:" + request.PlanRootId.Trim() + ":" +
                request.GenerationId.Trim() + ":" + platform.BidfinancingId.Trim() + ":sign_in";
            bool alreadyExists = false;
            // Scans every stored job only to set the Reused flag. The scheduling call below runs
            // whether or not a match was found.
            foreach (JobRecord job in JobDatabase.ReadAll(dataDirectory))
            {
                if (string.Equals(job.DedupeKey, signIdentity, StringComparison.Ordinal))
                {
                    alreadyExists = true;
                    break;
                }
            }
            CompanyOperationScheduleResult combined =
                JobDatabase.ScheduleCompanyOperation(
                dataDirectory, "sign_in", "signin",
                ValtatoJobSupport.Json(signPayload), requestedSignInAt, parentJobId,
                signIdentity, new JobPlanMetadata
                {
                    PlanRootId = request.PlanRootId,
                    GenerationId = request.GenerationId,
                    BusinessFingerprint = fingerprint,
                    DependsOnId = ""
                });
            // Both follow-up fields point at the same combined job id and scheduled time.
            return new ValtatoFollowUpScheduleResult
            {
                ClarificationJobId = combined.JobId, SignInJobId = combined.JobId,
                ClarificationAt = combined.ScheduledAt, SignInAt = combined.ScheduledAt,
                Reused = alreadyExists };
        }

        /// <summary>
        /// The checks run in platform order: state 2 saved, state-1 write, state-1 re-read with a
        /// non-blank id, then a hash match ignoring case. Each failure carries its own stage and
        /// code, and a null result counts as BJ_SAVE_FAILED.
        /// </summary>
        private static void RequireVerifiedSubmission(
            ValtatoSubmitPlatformResult result, ValtatoSubmitRequest request)
        {
            if (result == null || !result.SavedState2)
                throw new ValtatoException("save", "BJ_SAVE_FAILED",
                    "The platform did not confirm state 2.");
            if (!result.SubmittedState1)
                throw new ValtatoException("submit", "BJ_SUBMIT_FAILED",
                    "The platform did not confirm the state-1 write.");
            if (!result.VerifiedState1 || string.IsNullOrWhiteSpace(result.BidfinancingId))
                throw new ValtatoException("verify", "BJ_SUBMIT_VERIFY_FAILED",
                    "The same bidfinancingId was not re-read in state 1.");
            // A missing platform hash fails this comparison against the non-empty expected hash,
            // so a fresh upload must return the artifact hash.
            if (!string.Equals(result.ArtifactSha256, request.ExpectedSha256,
                StringComparison.OrdinalIgnoreCase))
                throw new ValtatoException("verify", "BJ_SUBMIT_VERIFY_FAILED",
                    "The verified platform record does not prove the current artifact fingerprint.");
        }

        /// <summary>
        /// Required values are read with fallback keys. The hash is lowercased so later
        /// case-sensitive comparisons and the fingerprint see one form. The bid file path is made
        /// absolute against the current directory.
        /// </summary>
        private static ValtatoSubmitRequest Parse(IDictionary<string, object> payload,
            JobRecord job)
        {
            string bidFile = ValtatoValues.Require(ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "bid-file"),
                ValtatoValues.String(payload, "bid_file") }), "bid_file");
            string sha = ValtatoValues.Require(ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "artifact_sha256"),
                ValtatoValues.String(payload, "file_sha256") }), "artifact_sha256")
                .ToLowerInvariant();
            string projectCode = ValtatoValues.Require(
                ValtatoJobSupport.ProjectCode(payload), "source_project_id/projectCode");
            string planRootId = ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "plan_root_id"),
                job == null ? "" : job.PlanRootId, job == null ? "" : job.Id });
            string generationId = ValtatoValues.First(new[] {
                ValtatoValues.String(payload, "generation_id"),
                job == null ? "" : job.GenerationId });
            // With no generation id in the payload or the job, a new 32-character hex GUID is
            // used. The plan root then falls back to it when it is also empty.
            if (generationId.Length == 0)
            {
                generationId = Guid.NewGuid().ToString("N");
            }
            if (planRootId.Length == 0) planRootId = generationId;
            return new ValtatoSubmitRequest
            {
                Payload = payload, ProjectCode = projectCode,
                ProjectName = ValtatoValues.First(new[] {
                    ValtatoValues.String(payload, "project_name"),
                    ValtatoValues.String(payload, "project-name") }),
                BidFile = Path.GetFullPath(bidFile), ExpectedSha256 = sha,
                CompanyName = ValtatoValues.Require(ValtatoJobSupport.CompanyName(payload),
                    "bid_data.company.company_name"),
                CreditCode = ValtatoValues.Require(ValtatoJobSupport.CreditCode(payload),
                    "bid_data.company.unified_social_credit_code"),
                Contact = ValtatoValues.Require(ValtatoJobSupport.ContactName(payload),
                    "bid_data.personnel.bid_opening_contacts[0].name"),
                Phone = ValtatoValues.Require(ValtatoJobSupport.ContactPhone(payload),
                    "bid_data.personnel.bid_opening_contacts[0].phone"),
                ResponsePrice = ValtatoValues.InvariantDecimal(ValtatoValues.Require(
                    ValtatoValues.String(payload, "response_price"), "response_price"),
                    "response_price"),
                Duration = ValtatoValues.Require(ValtatoValues.String(payload, "duration"),
                    "duration"),
                CertificateNames = ValtatoValues.CertificateNames(payload),
                PlanRootId = planRootId, GenerationId = generationId,
                Deadline = ValtatoJobSupport.Deadline(payload)
            };
        }
    }
}
