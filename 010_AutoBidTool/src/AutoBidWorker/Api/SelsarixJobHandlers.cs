/*
 * Handles the regional bid pipeline as a chain of scheduled jobs: bid generation, then upload,
 * then sign-in. SelsarixBidJobHandler checks the source type and deadline, generates the bid
 * files, and schedules a submit_bid job. SelsarixSubmitBidJobHandler checks the stored MD5, logs
 * in, uploads, and schedules a sign_in job that also carries the clarification flags. Each handler
 * reports progress through the shared base class, which writes MQTT task-status records to an
 * outbox, and each turns failures into a result string rather than an exception.
 * SelsarixJobSupport pulls values from payloads through fallback key lists, parses deadlines,
 * builds follow-up payloads and fingerprints, and stores scheduled jobs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Selsarix;

namespace AutoBidWorker.Api
{
    internal abstract class SelsarixJobHandlerBase
    {
        protected readonly string BaseDir;
        /// <summary>
        /// The constructor initialises SelsarixLogger with the base directory, so logging is set up
        /// before any Handle call.
        /// </summary>
        protected SelsarixJobHandlerBase(string baseDir) { BaseDir = baseDir; SelsarixLogger.Init(baseDir); }
        protected void Publish(IDictionary<string, object> payload, string step, string status, string code, string message)
        {
            // Clarification-check statuses are dropped whenever
            // ClarificationCheckJobHandler.ShouldSuppressStatus says so for this payload.
            if (string.Equals(step, "clarification_check", StringComparison.OrdinalIgnoreCase) && ClarificationCheckJobHandler.ShouldSuppressStatus(payload)) return;
            string task = SelsarixJobSupport.TaskId(payload); string company = SelsarixJobSupport.CompanyCode(payload);
            // A status record is written only when both the task id and the company code are
            // non-empty; otherwise it is skipped without error.
            if (task.Length > 0 && company.Length > 0) MqttTaskStatusOutbox.WriteTaskStatus(BaseDir, task, company, step, status, code, message);
        }
        /// <summary>
        /// Logs the failure, publishes a FAILED status unless that status is deferred, and returns
        /// the failure result string whether or not anything was published.
        /// </summary>
        protected string Fail(string taskType, string statusStep, IDictionary<string, object> payload, SelsarixException exception)
        {
            SelsarixLogger.Error("临平任务失败。type=" + taskType + ", task_id=" + SelsarixJobSupport.TaskId(payload) + ", stage=" + exception.Stage + ", code=" + exception.Code, exception);
            // Uses the same suppression rule as Publish, for clarification_check jobs.
            bool deferMqtt = string.Equals(taskType, "clarification_check", StringComparison.OrdinalIgnoreCase) && ClarificationCheckJobHandler.ShouldSuppressStatus(payload);
            string signinRetryDeferred = SelsarixValues.String(payload, "defer_failure_status");
            // A sign_in job whose defer_failure_status is "1" or "true" (any case) publishes no
            // FAILED status here; the submit handler sets this flag on every sign_in payload it
            // schedules.
            bool deferSignin = string.Equals(taskType, "sign_in", StringComparison.OrdinalIgnoreCase) && (signinRetryDeferred == "1" || string.Equals(signinRetryDeferred, "true", StringComparison.OrdinalIgnoreCase));
            if (!deferMqtt && !deferSignin) Publish(payload, statusStep, "FAILED", exception.Code, exception.Message);
            return SelsarixResult.Failure(taskType, payload, exception);
        }

        /// <summary>
        /// The field name is passed through so that a missing value can be reported by name.
        /// </summary>
        protected static string Required(string value, string field) { return SelsarixValues.Require(value, field); }
    }

    internal sealed class SelsarixBidJobHandler : SelsarixJobHandlerBase
    {
        internal SelsarixBidJobHandler(string baseDir) : base(baseDir) { }

        /// <summary>
        /// Returns a result string in all cases: a source-type dispatch error maps to
        /// LP_SOURCE_TYPE_INVALID, a SelsarixException keeps its code and picks its status step by
        /// stage, and any other exception becomes LP_GENERATION_UNKNOWN under bid_gen.
        /// </summary>
        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob)
        {
            // Resolved once, outside the try, so the follow-up payload, fingerprint and returned
            // data share one generation id; if neither the payload nor the job supplies one,
            // Generation makes a new GUID on each call.
            var generation = SelsarixJobSupport.Generation(payload, currentJob);
            try
            {
                // Only the source type LPXEJY is accepted.
                if (!string.Equals(RegionalTaskDispatch.RequireSourceType(payload), SelsarixJobSupport.SourceType, StringComparison.Ordinal))
                    throw new SelsarixException("validate", "LP_SOURCE_TYPE_INVALID", "当前任务不是临平地区任务。");
                DateTime deadline = SelsarixJobSupport.Deadline(payload);
                // The deadline is checked before any platform work; Normalize checks it again when
                // the submit job is scheduled.
                if (DateTime.Now >= deadline) throw new SelsarixException("validate", "LP_DEADLINE_PASSED", "临平项目已超过响应截止时间。");
                Publish(payload, "tpb", "RUNNING", "LP_TENDER_PREPARING", "正在登录临平平台并准备发包文件。");
                // The callback receives the participation flag, marks the tpb step SUCCEEDED with
                // a code chosen by that flag, and marks bid_gen RUNNING.
                SelsarixGenerationResult result = new SelsarixBidGenerator(BaseDir).Generate(payload, generation, participated =>
                {
                    Publish(payload, "tpb", "SUCCEEDED", participated ? "LP_PARTICIPATED_AND_DOWNLOADED" : "LP_TENDER_DOWNLOADED", "临平发包文件下载、ZIP/XML 校验及节点推进成功。");
                    Publish(payload, "bid_gen", "RUNNING", "LP_BID_GENERATING", "临平响应文件生成、签章和封包中。");
                });
                // The running assembly's version is recorded as the generation version.
                string plan = SelsarixJobSupport.PlanRoot(payload, currentJob), version = typeof(SelsarixBidJobHandler).Assembly.GetName().Version.ToString();
                // The parent is empty when there is no current job record.
                string parent = currentJob?.Id ?? "";
                var followUp = SelsarixJobSupport.FollowUpPayload(payload, result.ProjectNumber, result.ProjectName, result.SectionId, plan, generation, version, result.FormalMd5, result.FormalPath, "", "", parent);
                // bid_data is copied only if present, so the submit job can fall back to the
                // bid-opening contacts in it.
                if (SelsarixValues.TryGet(payload, "bid_data", out object bidData)) followUp["bid_data"] = bidData;
                followUp["contact_name"] = result.ContactName; followUp["contact_phone"] = result.ContactPhone;
                DateTime configured = TaskScheduleSettings.Load(BaseDir).ResolveSubmitTime(deadline);
                // Example: if the configured time is 09:30 and it is now 10:00:00 before the
                // deadline, the submit job is set for 10:00:05.
                DateTime submitAt = SelsarixJobSupport.Normalize(configured, deadline, "上传");
                string fingerprint = SelsarixJobSupport.Fingerprint(result.ProjectNumber, deadline, generation, result.FormalMd5);
                // The submit job depends on the current job, through the last argument.
                ScheduledSelsarixJob schedule = SelsarixJobSupport.Schedule(BaseDir, "submit_bid", "submit", submitAt, followUp, parent, plan, generation, fingerprint, parent);
                var data = BuildGenerationData(result, generation, plan, version, schedule);
                Publish(payload, "bid_gen", "SUCCEEDED", "LP_BID_GENERATED", "临平可编辑包、补救包和正式投标文件已生成，已安排上传。");
                return SelsarixResult.Success("gen_pdf_bid", payload, "LP_BID_GENERATED", data);
            }
            catch (RegionalDispatchException ex) { return Fail("gen_pdf_bid", "bid_gen", payload, new SelsarixException("validate", "LP_SOURCE_TYPE_INVALID", "临平任务 source_type 校验失败。", ex)); }
            catch (SelsarixException ex) { return Fail("gen_pdf_bid", FailureStatusStep(ex), payload, ex); }
            catch (Exception ex) { return Fail("gen_pdf_bid", "bid_gen", payload, new SelsarixException("generation", "LP_GENERATION_UNKNOWN", "临平投标文件生成发生未处理错误。", ex)); }
        }

        internal static string FailureStatusStep(SelsarixException exception)
        {
            // A null exception, or any stage other than tender_preparation, reports under bid_gen.
            return exception != null && string.Equals(exception.Stage, "tender_preparation", StringComparison.Ordinal)
                ? "tpb"
                : "bid_gen";
        }

        /// <summary>
        /// Builds the success data for the generation step; both arguments must be non-null.
        /// </summary>
        internal static Dictionary<string, object> BuildGenerationData(
            SelsarixGenerationResult result,
            string generation,
            string planRoot,
            string generationVersion,
            ScheduledSelsarixJob submit)
        {
            if (result == null) throw new ArgumentNullException("result");
            if (submit == null) throw new ArgumentNullException("submit");
            // The formal file is stored under the key bid-file, which the submit handler also
            // reads. platform_accepted is always false at this point.
            return new Dictionary<string, object>
            {
                {"project_name", result.ProjectName},
                {"project_number", result.ProjectNumber},
                {"section_id", result.SectionId},
                {"tender_file", result.TenderPath},
                {"editable_file", result.EditablePath},
                {"bid-file", result.FormalPath},
                {"rescue_file", result.RescuePath},
                {"validation_report", result.ValidationReportPath},
                {"file_md5", result.FormalMd5},
                {"quote_amount", result.Quote},
                {"quote_reused", result.QuoteReused},
                {"participation_changed", result.Participated},
                {"advanced_to_clarification", result.AdvancedToClarification},
                {"generation_id", generation},
                {"plan_root_id", planRoot},
                {"generation_version", generationVersion},
                {"submit_job_id", submit.JobId},
                {"submit_scheduled_at", submit.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss")},
                {"platform_accepted", false}
            };
        }
    }

    internal sealed class SelsarixSubmitBidJobHandler : SelsarixJobHandlerBase
    {
        internal SelsarixSubmitBidJobHandler(string baseDir) : base(baseDir) { }
        /// <summary>
        /// Every step inside the try can end in Fail under the submit status step; errors that are
        /// not SelsarixException become LP_SUBMIT_UNKNOWN.
        /// </summary>
        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory)
        {
            try
            {
                // The project number, company name, credit code and CA PIN are all required; each
                // missing one is reported by the field name given here.
                string project = Required(SelsarixJobSupport.ProjectNumber(payload), "transaction_code"), company = Required(SelsarixJobSupport.CompanyName(payload), "company_name"), org = Required(SelsarixJobSupport.OrgCode(payload), "unified_social_credit_code"), pin = Required(SelsarixJobSupport.Pin(BaseDir), "selsarix_ca.Pin");
                // The bid path is read from bid_file, falling back to bid-file.
                string bid = Required(SelsarixValues.First(SelsarixValues.String(payload, "bid_file"), SelsarixValues.String(payload, "bid-file")), "bid_file"), md5 = Required(SelsarixValues.String(payload, "file_md5"), "file_md5");
                if (!File.Exists(bid)) throw new SelsarixException("upload", "LP_BID_FILE_NOT_FOUND", "临平正式投标文件不存在。");
                // The file on disk is hashed again and compared, ignoring case, with the MD5
                // stored at generation time, so only the generated file is uploaded.
                string actual = SelsarixValues.HashFile(bid, MD5.Create()); if (!actual.Equals(md5, StringComparison.OrdinalIgnoreCase)) throw new SelsarixException("upload", "LP_BID_FILE_HASH_MISMATCH", "临平正式投标文件与生成任务保存的 MD5 不一致。");
                // Takes the first dictionary in bid_data.personnel.bid_opening_contacts, or an
                // empty dictionary if there is none.
                var opening = FirstDictionary(SelsarixValues.Array(SelsarixValues.Dictionary(SelsarixValues.Dictionary(payload, "bid_data"), "personnel"), "bid_opening_contacts"));
                // Values in the payload come first; after that the opening contact's name, and its
                // phone or mobile.
                string name = Required(SelsarixValues.First(SelsarixValues.String(payload, "contact_name"), SelsarixValues.String(opening, "name")), "bid_data.personnel.bid_opening_contacts[0].name"), phone = Required(SelsarixValues.First(SelsarixValues.String(payload, "contact_phone"), SelsarixValues.String(opening, "phone"), SelsarixValues.String(opening, "mobile")), "bid_data.personnel.bid_opening_contacts[0].phone");
                // Receipts go to receipt_directory if it is given, otherwise to
                // mqtt_tasks/task_<task id>/receipts under the data path.
                string plan = SelsarixJobSupport.PlanRoot(payload, currentJob), generation = SelsarixJobSupport.Generation(payload, currentJob), root = SelsarixValues.First(SelsarixValues.String(payload, "receipt_directory"), Path.Combine(RuntimePaths.GetDataPath(BaseDir, "mqtt_tasks", "task_" + SelsarixValues.SafeFileName(SelsarixJobSupport.TaskId(payload))), "receipts"));
                // Login must come before UploadResponse; the client is disposed even if either
                // call throws.
                SelsarixUploadResult upload; using (var client = new SelsarixPlatformClient(BaseDir, pin)) { client.Login(company, org); upload = client.UploadResponse(project, bid, name, phone, root); }
                // An upload counts as complete only if it is registered, has non-blank record and
                // attachment ids, and its receipt file exists.
                if (!upload.Registered || string.IsNullOrWhiteSpace(upload.RecordId) || string.IsNullOrWhiteSpace(upload.AttachmentId) || string.IsNullOrWhiteSpace(upload.ReceiptPath) || !File.Exists(upload.ReceiptPath))
                    throw new SelsarixException("upload", "LP_UPLOAD_INCOMPLETE", "Upload is incomplete because unique platform registration or receipt persistence is missing.");
                DateTime deadline = SelsarixJobSupport.Deadline(payload);
                TaskScheduleSettings settings = TaskScheduleSettings.Load(BaseDir);
                // The fingerprint uses the hash just computed, not the payload value.
                string fingerprint = SelsarixJobSupport.Fingerprint(project, deadline, generation, actual);
                // If no allowed sign-in time can be found, nothing is scheduled and the step
                // fails.
                if (!settings.TryResolveSignInTime(deadline, out DateTime signInAt))
                    throw new SelsarixException("schedule", "LP_SIGNIN_TIME_INVALID", "临平开标签到时间不在允许范围内。");
                signInAt = SelsarixJobSupport.Normalize(signInAt, deadline, "开标签到");
                var signInPayload = SelsarixJobSupport.FollowUpPayload(payload, project, SelsarixValues.String(payload, "project-name"), upload.SectionId, plan, generation, SelsarixValues.String(payload, "generation_version"), actual, bid, upload.AttachmentId, upload.ReceiptPath, currentJob?.Id ?? "");
                // defer_failure_status makes Fail skip the FAILED status for this sign_in job;
                // signin_attempt and clarification_attempt start at 1.
                signInPayload["record_id"] = upload.RecordId; signInPayload["signin_attempt"] = 1; signInPayload["defer_failure_status"] = true;
                signInPayload["clarification_before_signin"] = true; signInPayload["clarification_state"] = "pending"; signInPayload["clarification_attempt"] = 1;
                // The sign_in job has the current job as parent and no dependency.
                ScheduledSelsarixJob signIn = SelsarixJobSupport.Schedule(BaseDir, "sign_in", "signin", signInAt, signInPayload, currentJob?.Id ?? "", plan, generation, fingerprint, "");
                string code = upload.ReplacedExisting ? "LP_UPLOAD_REPLACED" : "LP_UPLOAD_REGISTERED";
                // The clarification and sign-in fields hold the same job id and time, because one
                // scheduled job runs the clarification check before sign-in.
                var data = new Dictionary<string, object> { { "file_md5", actual }, { "record_id", upload.RecordId }, { "attachment_id", upload.AttachmentId }, { "receipt_path", upload.ReceiptPath }, { "idempotent", false }, { "replaced_existing", upload.ReplacedExisting }, { "uploaded_chunks", upload.UploadedChunks }, { "advanced_to_response_file", upload.AdvancedToResponseFile }, { "clarification_job_id", signIn.JobId }, { "clarification_scheduled_at", signIn.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") }, { "sign_in_job_id", signIn.JobId }, { "sign_in_scheduled_at", signIn.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") }, { "sign_in_depends_on_id", "" }, { "clarification_before_signin", true }, { "receipt_saved", true } };
                Publish(payload, "submit", "SUCCEEDED", code, upload.ReplacedExisting ? "临平投标文件已覆盖上传并保存当前回执。" : "临平投标文件已登记并保存回执。"); SelsarixLogger.Info("临平任务完成。type=submit_bid, task_id=" + SelsarixJobSupport.TaskId(payload) + ", code=" + code + ", attachment=" + SelsarixLogger.Mask(upload.AttachmentId)); return SelsarixResult.Success("submit_bid", payload, code, data);
            }
            catch (SelsarixException ex) { return Fail("submit_bid", "submit", payload, ex); }
            catch (Exception ex) { return Fail("submit_bid", "submit", payload, new SelsarixException("upload", "LP_SUBMIT_UNKNOWN", "临平投标文件上传发生未处理错误。", ex)); }
        }

        /// <summary>
        /// Non-dictionary elements are skipped; if none is found, an empty dictionary keeps the
        /// later lookups working.
        /// </summary>
        private static IDictionary<string, object> FirstDictionary(IEnumerable<object> values) { foreach (object value in values) if (value is IDictionary<string, object> item) return item; return new Dictionary<string, object>(); }
    }

    /// <summary>
    /// Groups the record id, attachment id and receipt path of one uploaded response.
    /// </summary>
    internal sealed class SelsarixUploadedResponseIdentity { internal string RecordId; internal string AttachmentId; internal string ReceiptPath; }

    internal static class SelsarixJobSupport
    {
        /// <summary>
        /// Both the required source_type and the value stamped on every follow-up and scheduled
        /// payload.
        /// </summary>
        internal const string SourceType = "LPXEJY";
        internal static string TaskId(IDictionary<string, object> payload) { return SelsarixValues.String(payload, "task_id"); }
        internal static string CompanyCode(IDictionary<string, object> payload) { return SelsarixValues.String(payload, "company_code"); }
        /// <summary>
        /// Candidates in priority order: top-level transaction_code, source_project_id,
        /// project_code and project-code, then the same fields under project, then
        /// bid_data.project_info.source_project_id.
        /// </summary>
        internal static string ProjectNumber(IDictionary<string, object> payload) { var project = SelsarixValues.Dictionary(payload, "project"); var bidProject = SelsarixValues.Dictionary(SelsarixValues.Dictionary(payload, "bid_data"), "project_info"); return SelsarixValues.First(SelsarixValues.String(payload, "transaction_code"), SelsarixValues.String(payload, "source_project_id"), SelsarixValues.String(payload, "project_code"), SelsarixValues.String(payload, "project-code"), SelsarixValues.String(project, "transaction_code"), SelsarixValues.String(project, "source_project_id"), SelsarixValues.String(bidProject, "source_project_id")); }
        /// <summary>
        /// The top-level key comes first, then bid_data.company.
        /// </summary>
        internal static string CompanyName(IDictionary<string, object> payload) { var c = Company(payload); return SelsarixValues.First(SelsarixValues.String(payload, "company_name"), SelsarixValues.String(c, "company_name"), SelsarixValues.String(c, "name")); }
        internal static string OrgCode(IDictionary<string, object> payload) { var c = Company(payload); return SelsarixValues.First(SelsarixValues.String(payload, "unified_social_credit_code"), SelsarixValues.String(payload, "org_code"), SelsarixValues.String(c, "unified_social_credit_code"), SelsarixValues.String(c, "org_code")); }
        /// <summary>
        /// The PIN is loaded from the regional credential store under the data directory, using the
        /// key selsarix_ca.
        /// </summary>
        internal static string Pin(string baseDir) { return new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(baseDir)).LoadPin("selsarix_ca"); }
        internal static DateTime Deadline(IDictionary<string, object> payload)
        {
            var project = SelsarixValues.Dictionary(payload, "project");
            var bid = SelsarixValues.Dictionary(SelsarixValues.Dictionary(payload, "bid_data"), "project_info");
            // Candidates in order: end_time, deadline, project.end_time, then
            // bid_data.project_info.end_time.
            string raw = SelsarixValues.First(SelsarixValues.String(payload, "end_time"), SelsarixValues.String(payload, "deadline"), SelsarixValues.String(project, "end_time"), SelsarixValues.String(bid, "end_time"));
            // An integer is read as Unix time and converted to local time: a value of 100000000000
            // or more (absolute) counts as milliseconds, anything smaller as seconds, so
            // 1700000000 is seconds and 1700000000000 is milliseconds. An out-of-range value falls
            // through to text parsing.
            if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number)) { try { var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); return (Math.Abs(number) >= 100000000000L ? epoch.AddMilliseconds(number) : epoch.AddSeconds((double)number)).ToLocalTime(); } catch (ArgumentOutOfRangeException) { } }
            DateTime parsed;
            // Text is parsed first with the invariant culture, then with the current culture, and
            // treated as local time when it has no offset.
            if (DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed) || DateTime.TryParse(raw, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out parsed)) return parsed;
            throw new SelsarixException("schedule", "LP_END_TIME_INVALID", "临平任务缺少有效的响应截止时间。");
        }
        /// <summary>
        /// Throws once the deadline has passed; otherwise a requested time already in the past
        /// becomes five seconds from now.
        /// </summary>
        internal static DateTime Normalize(DateTime value, DateTime deadline, string step) { DateTime now = DateTime.Now; if (now >= deadline) throw new SelsarixException("schedule", "LP_DEADLINE_PASSED", "临平项目已超过响应截止时间，不能安排" + step + "任务。"); return value > now ? value : now.AddSeconds(5); }
        /// <summary>
        /// Calls Deadline on the source, so this throws LP_END_TIME_INVALID when the source has no
        /// usable deadline.
        /// </summary>
        internal static Dictionary<string, object> FollowUpPayload(IDictionary<string, object> source, string projectNumber, string projectName, string sectionId, string planRootId, string generationId, string generationVersion, string fileMd5, string bidFile, string attachmentId, string receiptPath, string parentJobId)
        {
            // Keys ignore case. end_time is rewritten in invariant ISO form so the next job's
            // Deadline can read it back, and parent_job_id and parent_task_id both hold the parent
            // id.
            var p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "source_type", SourceType }, { "task_id", TaskId(source) }, { "company_code", CompanyCode(source) }, { "company_name", CompanyName(source) }, { "unified_social_credit_code", OrgCode(source) }, { "transaction_code", projectNumber ?? "" }, { "project-name", projectName ?? "" }, { "section_id", sectionId ?? "" }, { "end_time", Deadline(source).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) }, { "plan_root_id", planRootId ?? "" }, { "generation_id", generationId ?? "" }, { "generation_version", generationVersion ?? "" }, { "file_md5", fileMd5 ?? "" }, { "bid_file", bidFile ?? "" }, { "attachment_id", attachmentId ?? "" }, { "receipt_path", receiptPath ?? "" }, { "parent_job_id", parentJobId ?? "" }, { "parent_task_id", parentJobId ?? "" } };
            return p;
        }
        internal static ScheduledSelsarixJob Schedule(string baseDir, string jobType, string plannedTask, DateTime requested, IDictionary<string, object> payload, string parentId, string planRoot, string generationId, string fingerprint, string dependsOnId)
        {
            // Writes into the caller's dictionary, so the caller's payload holds these fields
            // after the call.
            payload["source_type"] = SourceType; payload["task_type"] = jobType; payload["scheduled_step"] = plannedTask; payload["parent_job_id"] = parentId ?? ""; payload["parent_task_id"] = parentId ?? ""; payload["plan_root_id"] = planRoot ?? ""; payload["generation_id"] = generationId ?? ""; payload["depends_on_id"] = dependsOnId ?? "";
            payload["due_at"] = requested.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            // due_at keeps the local wall-clock time, while due_at_epoch_ms is the same moment in
            // UTC milliseconds since the Unix epoch.
            payload["due_at_epoch_ms"] = (long)(requested.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            // The length limit is lifted so large payloads such as bid_data can be serialized.
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var metadata = new JobPlanMetadata
            {
                PlanRootId = planRoot ?? "",
                DependsOnId = dependsOnId ?? "",
                GenerationId = generationId ?? "",
                BusinessFingerprint = fingerprint ?? ""
            };
            try
            {
                // The key passed here is built from the file-name-safe plan root and job type.
                CompanyOperationScheduleResult created = JobDatabase.ScheduleCompanyOperation(
                    RuntimePaths.GetDataDirectory(baseDir),
                    jobType,
                    plannedTask,
                    serializer.Serialize(payload),
                    requested,
                    parentId ?? "",
                    "selsarix_plan:" + SelsarixValues.SafeFileName(planRoot) + ":" + SelsarixValues.SafeFileName(jobType),
                    metadata);
                return new ScheduledSelsarixJob(created.JobId, created.ScheduledAt);
            }
            catch (JobPlanConflictException ex)
            {
                // A plan conflict is rethrown as LP_IDEMPOTENCY_CONFLICT in the schedule stage.
                throw new SelsarixException("schedule", "LP_IDEMPOTENCY_CONFLICT", "临平计划任务与已保存的生成版本冲突。", ex);
            }
        }
        /// <summary>
        /// The inputs are normalised before hashing: the project is trimmed and upper-cased, the
        /// deadline becomes UTC ticks, the generation is used as given, and the MD5 is trimmed and
        /// lower-cased. For example, " lp01 " and "LP01" give the same fingerprint. The result is
        /// 64 lower-case hex characters of SHA-256.
        /// </summary>
        internal static string Fingerprint(string projectNumber, DateTime deadline, string generation, string md5) { string value = (projectNumber ?? "").Trim().ToUpperInvariant() + "|" + deadline.ToUniversalTime().Ticks.ToString() + "|" + generation + "|" + (md5 ?? "").Trim().ToLowerInvariant(); using (SHA256 hash = SHA256.Create()) return BitConverter.ToString(hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value))).Replace("-", "").ToLowerInvariant(); }
        /// <summary>
        /// Candidates in order: payload plan_root_id, the job's PlanRootId, ParentId and Id, then
        /// the task id.
        /// </summary>
        internal static string PlanRoot(IDictionary<string, object> payload, JobRecord job) { return SelsarixValues.First(SelsarixValues.String(payload, "plan_root_id"), job == null ? "" : job.PlanRootId, job == null ? "" : job.ParentId, job == null ? "" : job.Id, TaskId(payload)); }
        /// <summary>
        /// Candidates in order: payload generation_id, the job's GenerationId, then its Id; a new
        /// 32-character GUID is the last fallback.
        /// </summary>
        internal static string Generation(IDictionary<string, object> payload, JobRecord job) { return SelsarixValues.First(SelsarixValues.String(payload, "generation_id"), job == null ? "" : job.GenerationId, job == null ? "" : job.Id, Guid.NewGuid().ToString("N")); }
        private static IDictionary<string, object> Company(IDictionary<string, object> payload) { return SelsarixValues.Dictionary(SelsarixValues.Dictionary(payload, "bid_data"), "company"); }
    }
    /// <summary>
    /// A null job id is stored as an empty string.
    /// </summary>
    internal sealed class ScheduledSelsarixJob { internal ScheduledSelsarixJob(string id, DateTime at) { JobId = id ?? ""; ScheduledAt = at; } internal string JobId { get; private set; } internal DateTime ScheduledAt { get; private set; } }
}
