/*
 * Runs one bid-generation job from a parsed JSON request and returns the outcome as a JSON string.
 * Handle first checks required fields and the deadline. It then moves through a "tpb" stage
 * (tender download and parsing) and a "bid_gen" stage (manager selection, document generation, PDF
 * signing, packaging and scheduling a later submit_bid job). The local stage variable records the
 * current stage so that unexpected exceptions are reported against it. Progress goes to the task
 * status outbox through Publish, and caught errors return the Failure JSON, which carries a
 * missing_fields array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Norravik;

namespace AutoBidWorker.Api
{
    internal sealed class NorravikBidJobHandler
    {
        private readonly string _baseDir;
        /// <summary>
        /// MaxJsonLength is raised to int.MaxValue so that large results, such as long placeholder
        /// lists, are not rejected by the serializer's default length limit.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        internal NorravikBidJobHandler(string baseDir)
        {
            _baseDir = baseDir;
            // The logger is set up here, before Handle writes any log lines.
            NorravikLogger.Init(baseDir);
        }

        internal string Handle(IDictionary<string, object> root, JobRecord currentJob)
        {
            // taskId and companyCode are read before the try so that both catch blocks can log and
            // publish with them; an exception thrown by these two calls is not caught here.
            var taskId = NorravikJobSupport.GetTaskId(root);
            var companyCode = NorravikJobSupport.GetCompanyCode(root);
            // Starts as "validate" and is reassigned to "tpb" and then "bid_gen"; the generic
            // catch reports whatever value it holds at the moment of failure.
            var stage = "validate";
            NorravikLogger.Info("Norravik job started. type=gen_pdf_bid, job_id=" + (currentJob == null ? "-" : currentJob.Id) + ", task_id=" + taskId);
            try
            {
                NorravikJobSupport.GetSourceType(root);
                // The local Dictionary helper substitutes an empty dictionary for missing
                // sections, so absent data surfaces as empty values in the missing list instead of
                // as an exception.
                var bidData = Dictionary(root, "bid_data");
                var company = Dictionary(bidData, "company");
                var personnel = Dictionary(bidData, "personnel");
                var projectInfo = Dictionary(bidData, "project_info");
                Dictionary(root, "project");
                var companyName = NorravikJobSupport.GetCompanyName(root);
                var organizationCode = NorravikJobSupport.GetOrgCode(root);
                var sourceProjectId = NorravikJobSupport.GetProjectNumber(root);
                // Candidates are given in priority order: project_info.bid_format_path, then
                // project_info.template.bid_format_path.
                var templateText = NorravikValues.First(
                    NorravikValues.String(projectInfo, "bid_format_path"),
                    NorravikValues.String(Dictionary(projectInfo, "template"), "bid_format_path"));
                var pin = NorravikCaOptions.GetPin(_baseDir);
                // Takes the first entry that converts to a dictionary, skipping null entries, and
                // falls back to an empty dictionary so that name and phone come back empty and get
                // reported. The phone falls back to the mobile field.
                var contact = NorravikValues.Array(personnel, "bid_opening_contacts").Select(NorravikValues.AsDictionary).FirstOrDefault(item => item != null) ?? new Dictionary<string, object>();
                var contactName = NorravikValues.String(contact, "name");
                var contactPhone = NorravikValues.First(NorravikValues.String(contact, "phone"), NorravikValues.String(contact, "mobile"));
                // Every required field is checked before returning, so one failure response lists
                // all missing fields rather than only the first.
                var missing = new List<string>();
                Required(missing, taskId, "task_id");
                Required(missing, companyCode, "company_code");
                Required(missing, companyName, "bid_data.company.company_name");
                Required(missing, organizationCode, "bid_data.company.unified_social_credit_code");
                Required(missing, sourceProjectId, "bid_data.project_info.source_project_id");
                Required(missing, templateText, "bid_data.project_info.template.bid_format_path");
                Required(missing, pin, "norravik_ca.Pin");
                Required(missing, contactName, "bid_data.personnel.bid_opening_contacts[0].name");
                Required(missing, contactPhone, "bid_data.personnel.bid_opening_contacts[0].phone");
                var businessLicense = NorravikValues.Dictionary(company, "business_license");
                // The licence counts as missing both when the section is absent and when no
                // document URL can be derived from it.
                if (businessLicense == null || string.IsNullOrWhiteSpace(NorravikMaterialBuilder.DocumentUrl(businessLicense)))
                {
                    missing.Add("bid_data.company.business_license.oss_path");
                }
                if (missing.Count > 0)
                {
                    // This return does not call Publish, so a missing-field failure writes nothing
                    // to the status outbox.
                    return Failure(root, "validate", "YH_REQUIRED_FIELD_MISSING", "余杭任务缺少必填字段。", missing);
                }
                // The deadline is checked only after field validation, so missing fields take
                // precedence. It is compared with local DateTime.Now, and a deadline equal to now
                // already counts as passed.
                var deadline = NorravikJobSupport.GetDeadline(root);
                if (DateTime.Now >= deadline)
                {
                    throw new NorravikBidException("validate", "YH_DEADLINE_PASSED", "The Norravik response deadline has passed.");
                }
                // The directory is created before any download writes into it; CreateDirectory
                // does nothing if it already exists.
                var outputDirectory = ResolveOutputDirectory(root, bidData, taskId);
                Directory.CreateDirectory(outputDirectory);
                NorravikLogger.Info("Generation validated. task_id=" + taskId + ", project=" + sourceProjectId + ", deadline=" + deadline.ToString("yyyy-MM-dd HH:mm:ss") + ", output=" + outputDirectory);

                // Precedence: the job's PlanRootId, then the job Id, then the request's
                // plan_root_id, then taskId. With no current job, the empty strings fall through
                // to the request values.
                var planRootId = NorravikValues.First(
                    currentJob == null ? "" : currentJob.PlanRootId,
                    currentJob == null ? "" : currentJob.Id,
                    NorravikValues.String(root, "plan_root_id"),
                    taskId);
                // Empty when there is no current job; it is passed both to the payload and twice
                // to Schedule.
                var planStageId = currentJob == null ? "" : currentJob.Id;
                // Precedence: the request's generation_id, the job's GenerationId, the job Id, and
                // finally a new GUID in "N" format (32 hex digits, no hyphens). Reruns that supply
                // none of these therefore get a different id each time.
                var generationId = NorravikValues.First(NorravikValues.String(root, "generation_id"), currentJob == null ? "" : currentJob.GenerationId, currentJob == null ? "" : currentJob.Id, Guid.NewGuid().ToString("N"));
                // The assembly version feeds the fingerprint and the payload, so a build with a
                // new version yields a different fingerprint for the same project.
                var generationVersion = typeof(NorravikBidJobHandler).Assembly.GetName().Version.ToString();

                stage = "tpb";
                NorravikLogger.Info("Tender preparation started. task_id=" + taskId + ", project=" + sourceProjectId);
                Publish(taskId, companyCode, stage, "RUNNING", "YH_TENDER_PREPARING", "余杭CA登录、资格校验、参与及发包文件下载中");
                var tender = new NorravikTenderFileDownloader(_baseDir).Download(sourceProjectId, outputDirectory, companyName, organizationCode);
                var tenderInfo = NorravikTenderInfoExtractor.Extract(tender.FilePath);
                // BlockId is required because manager selection, the CA eligibility check and
                // packaging all take it. This exception carries stage "tender", while the local
                // stage is "tpb".
                if (string.IsNullOrWhiteSpace(tenderInfo.BlockId))
                {
                    throw new NorravikBidException("tender", "YH_CA_BLOCK_ID_MISSING", "The downloaded .zbwj does not contain bdId/blockId.");
                }
                NorravikLogger.Info("Tender preparation completed. task_id=" + taskId + ", project=" + sourceProjectId + ", section_id=" + tenderInfo.BlockId + ", participated=" + tender.ParticipationChanged.ToString().ToLowerInvariant() + ", file=" + Path.GetFileName(tender.FilePath));
                // The success code distinguishes whether participation had to change or the file
                // was only downloaded.
                Publish(taskId, companyCode, stage, "SUCCEEDED", tender.ParticipationChanged ? "YH_PARTICIPATED_AND_DOWNLOADED" : "YH_TENDER_DOWNLOADED", "余杭发包文件下载、ZIP/XML校验及节点推进成功");

                stage = "bid_gen";
                // Personnel are checked against the tender requirements before a manager is
                // chosen.
                NorravikTenderInfoExtractor.ValidateRequiredPersonnel(tenderInfo, personnel);
                Publish(taskId, companyCode, stage, "RUNNING", "YH_MANAGER_SELECT", "筛选材料完整且接口可选的项目负责人");
                var selectedManager = new NorravikManagerSelector().Select(companyName, organizationCode, tenderInfo.BlockId, personnel);
                NorravikLogger.Info("Project manager selected. task_id=" + taskId + ", manager_id=" + NorravikLogger.MaskIdentifier(selectedManager.IdNumber) + ", api_id=" + NorravikLogger.MaskIdentifier(selectedManager.ApiId));
                NorravikTemplateRenderResult templateResult;
                // Generate returns the document list and also fills templateResult through the out
                // parameter; both are used in the log line and in the result.
                var documents = new NorravikDocumentGenerator(_baseDir).Generate(outputDirectory, templateText, tenderInfo, companyName, company, selectedManager, personnel, projectInfo, out templateResult);
                NorravikLogger.Info("Documents generated. task_id=" + taskId + ", count=" + documents.Count + ", filled_placeholders=" + templateResult.FilledPlaceholders.Count + ", removed_placeholders=" + templateResult.RemovedPlaceholders.Count);

                var caClient = new NorravikCaClient(_baseDir);
                NorravikLogger.Info("CA signature eligibility check started. task_id=" + taskId + ", option=" + NorravikLogger.MaskIdentifier(tender.Certificate == null ? "" : tender.Certificate.OptionId));
                // The certificate is revalidated and its eligibility for this BlockId is checked
                // before any signing, so a certificate problem stops the job before SignAll runs.
                caClient.RevalidateSelected(tender.Certificate);
                caClient.VerifySignatureEligibility(tenderInfo.BlockId, tender.Certificate);
                NorravikLogger.Info("PDF signing started. task_id=" + taskId + ", files=" + documents.Count);
                // Every generated PDF is signed with the tender certificate and the configured
                // PIN; the watermark is built from the current UTC time.
                new NorravikPdfSigner(_baseDir).SignAll(documents.Select(item => item.PdfPath).ToList(), tender.Certificate, pin, SignatureWatermark(DateTimeOffset.UtcNow));
                NorravikLogger.Info("PDF signing completed. task_id=" + taskId + ", files=" + documents.Count);
                var package = new NorravikPackageBuilder(_baseDir).Build(tender.FilePath, outputDirectory, tenderInfo, companyName, organizationCode, selectedManager, tender.Certificate, documents);
                // The MD5 of the formal package goes into the fingerprint and the submit payload;
                // only its first 8 characters are logged.
                var fileMd5 = NorravikValues.HashFile(package.FormalPath, System.Security.Cryptography.MD5.Create());
                NorravikLogger.Info("Norravik packages built. task_id=" + taskId + ", formal=" + Path.GetFileName(package.FormalPath) + ", editable=" + Path.GetFileName(package.EditablePath) + ", rescue=" + Path.GetFileName(package.RescuePath) + ", md5_prefix=" + (fileMd5.Length > 8 ? fileMd5.Substring(0, 8) : fileMd5));
                // The same project, deadline, version and package hash produce the same
                // fingerprint, while any change to the package bytes changes it.
                var businessFingerprint = NorravikJobSupport.BusinessFingerprint(sourceProjectId, deadline, generationVersion, fileMd5);
                var submitPayload = NorravikJobSupport.BasePayload(root, sourceProjectId, tenderInfo.ProjectName, tenderInfo.BlockId, planRootId, generationId, generationVersion, fileMd5, planStageId);
                submitPayload["section_code"] = tenderInfo.SectionCode;
                submitPayload["bid-file"] = package.FormalPath;
                submitPayload["contact-name"] = contactName;
                submitPayload["contact-phone"] = contactPhone;
                // Certificate fields become empty strings when the download returned no
                // certificate.
                submitPayload["certificate_option_id"] = tender.Certificate == null ? "" : tender.Certificate.OptionId;
                submitPayload["certificate_serial"] = tender.Certificate == null ? "" : tender.Certificate.Serial;
                // Passes the current time as the requested submit time and lets
                // NormalizeScheduleTime adjust it against the deadline.
                var submitAt = ImmediateSubmitTime(deadline, DateTime.Now);
                // Schedules the submit_bid job; the JobId and ScheduledAt it returns are echoed in
                // the log and in the result.
                var submitSchedule = NorravikJobSupport.Schedule(_baseDir, "submit_bid", "submit", submitAt, submitPayload, planStageId, planRootId, generationId, businessFingerprint, planStageId, true);
                Publish(taskId, companyCode, stage, "SUCCEEDED", "YH_BID_GEN_SUCCEEDED", "余杭响应文件生成、签章和三类打包成功");
                NorravikLogger.Info("Norravik job completed. type=gen_pdf_bid, task_id=" + taskId + ", submit_job_id=" + submitSchedule.JobId + ", submit_at=" + submitSchedule.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss"));
                // The timestamp is local time with no offset. platform_accepted is false because
                // this job only generates the files and schedules submission. The manager's
                // id_number is masked with MaskId, while api_id is returned unmasked.
                return _serializer.Serialize(new Dictionary<string, object>
                {
                    { "step", "gen_pdf_bid" }, { "success", true }, { "source_type", "YHXEJY" }, { "task_id", taskId }, { "company_code", companyCode },
                    { "project_code", sourceProjectId }, { "project_name", tenderInfo.ProjectName }, { "timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") }, { "error", null },
                    { "data", new Dictionary<string, object>
                    {
                        { "tender_file", tender.FilePath }, { "editable_file", package.EditablePath }, { "bid-file", package.FormalPath },
                        { "rescue_file", package.RescuePath }, { "validation_report", package.ValidationReportPath }, { "file_md5", fileMd5 },
                        { "participation_changed", tender.ParticipationChanged }, { "section_id", tenderInfo.BlockId }, { "plan_root_id", planRootId },
                        { "generation_id", generationId }, { "generation_version", generationVersion }, { "submit_job_id", submitSchedule.JobId },
                        { "submit_scheduled_at", submitSchedule.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") }, { "removed_placeholders", templateResult.RemovedPlaceholders.ToArray() },
                        { "filled_placeholders", templateResult.FilledPlaceholders.ToArray() },
                        { "selected_manager", new Dictionary<string, object> { { "name", selectedManager.Name }, { "id_number", MaskId(selectedManager.IdNumber) }, { "api_id", selectedManager.ApiId } } },
                        { "platform_accepted", false }
                    } }
                });
            }
            catch (NorravikBidException exception)
            {
                // The log and response use the exception's own Stage, but Publish uses the local
                // stage. For example, a missing BlockId publishes step "tpb" while the response
                // says stage "tender".
                NorravikLogger.Error("Norravik job failed. type=gen_pdf_bid, task_id=" + taskId + ", stage=" + exception.Stage + ", code=" + exception.Code, exception);
                Publish(taskId, companyCode, stage, "FAILED", exception.Code, exception.Message);
                return Failure(root, exception.Stage, exception.Code, exception.Message, null);
            }
            catch (Exception exception)
            {
                // Any other exception is reported with code YH_UNKNOWN against the current local
                // stage and is also written to the shared Logger.
                NorravikLogger.Error("Norravik job failed. type=gen_pdf_bid, task_id=" + taskId + ", stage=" + stage + ", code=YH_UNKNOWN", exception);
                Logger.Error("Norravik gen_pdf_bid failed.", exception);
                Publish(taskId, companyCode, stage, "FAILED", "YH_UNKNOWN", exception.Message);
                return Failure(root, stage, "YH_UNKNOWN", exception.Message, null);
            }
        }

        /// <summary>
        /// Keys are tried in order: out-dir, out_dir and output_dir on the root, then out_dir and
        /// output_dir in bid_data. Rooted paths are used as given, and relative ones are resolved
        /// under the runtime base. With none set, taskId "42" maps to mqtt_tasks/task_42 under the
        /// data path.
        /// </summary>
        private string ResolveOutputDirectory(IDictionary<string, object> root, IDictionary<string, object> bidData, string taskId)
        {
            var requested = NorravikValues.First(
                NorravikValues.String(root, "out-dir"),
                NorravikValues.String(root, "out_dir"),
                NorravikValues.String(root, "output_dir"),
                NorravikValues.String(bidData, "out_dir"),
                NorravikValues.String(bidData, "output_dir"));
            if (!string.IsNullOrWhiteSpace(requested))
            {
                return Path.IsPathRooted(requested) ? requested : RuntimePaths.ResolveRuntimeRelativePath(_baseDir, requested);
            }
            return RuntimePaths.GetDataPath(_baseDir, "mqtt_tasks", "task_" + NorravikValues.SanitizeFileName(taskId));
        }

        private void Publish(string taskId, string companyCode, string step, string status, string code, string message)
        {
            // Status is skipped silently when either id is blank, so such a job still runs but
            // writes no outbox entries.
            if (string.IsNullOrWhiteSpace(taskId) || string.IsNullOrWhiteSpace(companyCode)) return;
            MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, step, status, code, message);
        }

        private string Failure(IDictionary<string, object> root, string stage, string code, string message, IList<string> missing)
        {
            // The shared failure JSON is parsed back into a dictionary so missing_fields can be
            // added; the cast requires the top-level JSON to be an object. A null list becomes an
            // empty array.
            var payload = (IDictionary<string, object>)_serializer.DeserializeObject(NorravikJobSupport.Failure("gen_pdf_bid", root, stage, code, message));
            payload["missing_fields"] = missing == null ? new string[0] : missing.ToArray();
            return _serializer.Serialize(payload);
        }

        private static IDictionary<string, object> Dictionary(IDictionary<string, object> values, string key)
        {
            // The fallback dictionary ignores key case.
            return NorravikValues.Dictionary(values, key) ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        private static void Required(ICollection<string> missing, string value, string field)
        {
            // Null, empty or whitespace-only values all count as missing.
            if (string.IsNullOrWhiteSpace(value)) missing.Add(field);
        }

        private static string MaskId(string value)
        {
            value = value ?? "";
            // Values longer than 8 characters keep the first and last 4, so an 18-character id
            // becomes 4 characters, 10 asterisks and 4 characters. Shorter values become all
            // asterisks, and null becomes an empty string.
            return value.Length > 8 ? value.Substring(0, 4) + new string('*', value.Length - 8) + value.Substring(value.Length - 4) : new string('*', value.Length);
        }

        internal static DateTime ImmediateSubmitTime(DateTime deadline, DateTime now)
        {
            // Internal static so the schedule rule can be called with an explicit clock.
            return NorravikJobSupport.NormalizeScheduleTime(now, deadline, "submit_bid");
        }

        internal static string SignatureWatermark(DateTimeOffset timestamp)
        {
            // Ticks are 100-nanosecond units, so dividing the ticks since the Unix epoch by
            // 10,000,000 gives seconds. Using decimal keeps the fraction exact, and "0.#######"
            // with the invariant culture prints up to seven places without trailing zeros: 1.5
            // seconds after the epoch gives "1.5", and whole seconds print with no decimal point.
            var seconds = (decimal)(timestamp.UtcDateTime.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000000m;
            return seconds.ToString("0.#######", global::System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
