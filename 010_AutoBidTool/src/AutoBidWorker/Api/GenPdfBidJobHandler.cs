/*
 * Runs the default "gen_pdf_bid" MQTT task: it parses the JSON body, hands three source-type codes
 * to their own regional handlers, and otherwise drives a fixed chain of steps. The tpb step gets a
 * tender file, retrying up to four times. The payload and the tender summary are then turned into
 * a TaskPlan, which builds a PDF through GenPdfJobHandler and a bid file through GenBidJobHandler.
 * Submit and sign-in jobs are then scheduled in JobDatabase. Each step writes its outcome to
 * MqttTaskStatusOutbox, and the call returns a JSON success or failure document. The TaskPlan
 * carries the ids, the errors and both sub-requests from step to step, so its fields must be
 * filled before the step that reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Brarelia;

namespace AutoBidWorker.Api
{
    /// <summary>
    /// Builds a new serializer per instance and holds no other per-task state, so one instance can
    /// take many Handle calls in turn.
    /// </summary>
    internal sealed class GenPdfBidJobHandler
    {
        /// <summary>
        /// Counts retries after the first attempt, so the tpb step runs at most four times in all.
        /// </summary>
        private const int MaxTpbRetryCount = 3;
        private readonly string _baseDir;
        private readonly JavaScriptSerializer _serializer;

        /// <summary>
        /// The base directory is passed to every sub-handler, settings loader and path helper, so
        /// all runtime files resolve against the same root.
        /// </summary>
        public GenPdfBidJobHandler(string baseDir)
        {
            _baseDir = baseDir;
            _serializer = new JavaScriptSerializer();
            // Raised to int.MaxValue because the PDF data dictionary and the embedded sub-results
            // can exceed the serializer's default length limit.
            _serializer.MaxJsonLength = int.MaxValue;
        }

        /// <summary>
        /// Public entry for callers without a job record, which is forwarded as null.
        /// </summary>
        public string Handle(string body)
        {
            return Handle(body, null);
        }

        /// <summary>
        /// Every exit returns a JSON string rather than throwing. Parse and source-type errors
        /// return early without publishing a task status, because no plan exists yet. Later
        /// failures publish a FAILED status before they return.
        /// </summary>
        internal string Handle(string body, JobRecord currentJob)
        {
            IDictionary<string, object> taskPayload;
            string taskSourceType;
            try
            {
                // A body that fails to parse has no payload, so null is passed to the failure
                // builder in place of the task fields.
                taskPayload = RegionalTaskDispatch.Deserialize(body);
            }
            catch (Exception ex)
            {
                return RegionalTaskDispatch.BuildFailure("gen_pdf_bid", null, "INVALID_REQUEST", ex.Message);
            }

            try
            {
                taskSourceType = RegionalTaskDispatch.RequireSourceType(taskPayload);
            }
            catch (RegionalDispatchException ex)
            {
                return RegionalTaskDispatch.BuildFailure("gen_pdf_bid", taskPayload, ex.Code, ex.Message);
            }

            // These three codes are matched exactly and case-sensitively. Each goes whole to its
            // own regional handler together with the current job, and any other code falls through
            // to the default flow below.
            if (string.Equals(taskSourceType, "YHXEJY", StringComparison.Ordinal))
            {
                return new NorravikBidJobHandler(_baseDir).Handle(taskPayload, currentJob);
            }
            if (string.Equals(taskSourceType, "BJXEJY", StringComparison.Ordinal))
            {
                return new ValtatoBidJobHandler(_baseDir).Handle(taskPayload, currentJob);
            }
            if (string.Equals(taskSourceType, "LPXEJY", StringComparison.Ordinal))
            {
                return new SelsarixBidJobHandler(_baseDir).Handle(taskPayload, currentJob);
            }

            // plan is what the returned JSON reports. statusPlan is what status messages are
            // written against, and lastStatusStep names the step blamed if an unexpected exception
            // reaches the outer catch.
            TaskPlan plan = null;
            TaskPlan statusPlan = null;
            string lastStatusStep = "tpb";
            try
            {
                // Both initializers run on every call, before any tpb or plan work.
                AutoBidTool.Brarelia.Logger.Init(_baseDir);
                AutoBidTool.Brarelia.AssemblyResolver.Init(_baseDir);

                // A minimal plan holding only the ids, so that tpb failures can still publish a
                // status for the right task.
                statusPlan = BuildStatusPlan(taskPayload);
                TpbResult tpbResult = ExecuteTpbWithRetry(taskPayload, statusPlan);
                // Prefers the plan built inside the tpb attempt, then the status plan, then an
                // empty plan, so BuildFailureJson never receives null.
                plan = tpbResult.Plan ?? statusPlan ?? new TaskPlan();
                statusPlan = plan;
                if (!tpbResult.Success)
                {
                    return BuildFailureJson(plan, tpbResult.Stage, tpbResult.Error, tpbResult.ErrorMessage, null, null);
                }

                // Set before BuildPlan, so an exception while the full plan is being built is
                // reported under "bid_gen" and not "tpb".
                lastStatusStep = "bid_gen";
                // The full plan is built from scratch. Only the tender file path carries over from
                // the tpb result.
                plan = BuildPlan(taskPayload, tpbResult.TenderFile);
                statusPlan = plan;
                // Missing fields are checked before PreflightError. A payload with both problems
                // is reported as stage "validate" with REQUIRED_FIELD_MISSING.
                if (plan.MissingFields.Count > 0)
                {
                    PublishTaskStatus(
                        plan,
                        "bid_gen",
                        "FAILED",
                        "REQUIRED_FIELD_MISSING",
                        "MQTT task payload is missing required fields.");
                    return BuildFailureJson(plan, "validate", "REQUIRED_FIELD_MISSING", "MQTT task payload is missing required fields.", null, null);
                }
                if (!string.IsNullOrWhiteSpace(plan.PreflightError))
                {
                    PublishTaskStatus(plan, "bid_gen", "FAILED", plan.PreflightError, plan.PreflightErrorMessage);
                    return BuildFailureJson(plan, "prepare_bid_gen", plan.PreflightError, plan.PreflightErrorMessage, null, null);
                }

                // The request dictionary is serialized back to JSON because the sub-handler takes
                // a JSON body. Its JSON reply is inspected only through IsSuccessResult and the
                // GetResult helpers.
                string genPdfResult = new GenPdfJobHandler(_baseDir).Handle(_serializer.Serialize(plan.GenPdfRequest));
                if (!IsSuccessResult(genPdfResult))
                {
                    // When the sub-result carries no error code or message, fixed defaults are
                    // used, so the status and the returned JSON always have a code.
                    string error = FirstNonEmpty(GetResultString(genPdfResult, "error"), "GEN_PDF_FAILED");
                    string errorMessage = FirstNonEmpty(GetResultString(genPdfResult, "error_message"), "PDF generation failed.");
                    PublishTaskStatus(plan, "bid_gen", "FAILED", error, errorMessage);
                    return BuildFailureJson(plan, "gen_pdf", error, errorMessage, genPdfResult, null);
                }

                // The PDF path is read from the sub-result's "data" object and must exist on disk
                // before the bid step can use it.
                string pdfFile = GetResultDataString(genPdfResult, "pdf_file");
                if (string.IsNullOrWhiteSpace(pdfFile) || !File.Exists(pdfFile))
                {
                    string errorMessage = "Generated PDF file was not found: " + pdfFile;
                    PublishTaskStatus(plan, "bid_gen", "FAILED", "PDF_NOT_FOUND", errorMessage);
                    return BuildFailureJson(plan, "gen_pdf", "PDF_NOT_FOUND", errorMessage, genPdfResult, null);
                }

                // Replaces the empty placeholder set in BuildPlan; the bid request cannot name the
                // PDF until the PDF has been generated.
                plan.GenBidRequest["bid-pdf"] = pdfFile;
                string genBidResult = new GenBidJobHandler(_baseDir).Handle(_serializer.Serialize(plan.GenBidRequest));
                if (!IsSuccessResult(genBidResult))
                {
                    string error = FirstNonEmpty(GetResultString(genBidResult, "error"), "GEN_BID_FAILED");
                    string errorMessage = FirstNonEmpty(GetResultString(genBidResult, "error_message"), "Bid file generation failed.");
                    PublishTaskStatus(plan, "bid_gen", "FAILED", error, errorMessage);
                    return BuildFailureJson(plan, "gen_bid", error, errorMessage, genPdfResult, genBidResult);
                }

                // Scheduling runs only after both files exist. Its failure still fails the whole
                // task, and the failure JSON embeds both successful sub-results.
                try
                {
                    ScheduleFollowUpJobs(plan, genBidResult);
                }
                catch (Exception scheduleEx)
                {
                    PublishTaskStatus(plan, "bid_gen", "FAILED", "SCHEDULE_TASK_FAILED", scheduleEx.Message);
                    return BuildFailureJson(plan, "schedule_follow_up", "SCHEDULE_TASK_FAILED", scheduleEx.Message, genPdfResult, genBidResult);
                }

                PublishTaskStatus(plan, "bid_gen", "SUCCEEDED", "BID_GEN_SUCCEEDED", "生成投标文件成功");
                return BuildSuccessJson(plan, genPdfResult, genBidResult);
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the guarded steps, including errors from
                // BuildPlan that are not ZbArchiveExtractionException. If the exception came
                // before the plan was assigned, plan is still null here.
                AutoBidShared.Logger.Error("gen_pdf_bid failed with unknown error.", ex);
                if (plan == null)
                {
                    plan = new TaskPlan();
                }
                // Prefers statusPlan so the status keeps the task id. If both plans are null, the
                // fresh empty plan is used and the status goes out with empty task and company
                // codes.
                PublishTaskStatus(statusPlan ?? plan, lastStatusStep, "FAILED", "UNKNOWN", ex.Message);
                return BuildFailureJson(plan, "unknown", "UNKNOWN", ex.Message, null, null);
            }
        }

        /// <summary>
        /// Reads every field the PDF and bid steps need from the payload, records missing fields
        /// and the first preflight error, and fills both sub-requests. Errors are recorded on the
        /// plan rather than thrown; Handle checks MissingFields and then PreflightError after this
        /// returns.
        /// </summary>
        private TaskPlan BuildPlan(IDictionary<string, object> root, string tenderFile)
        {
            TaskPlan plan = new TaskPlan();
            plan.TaskId = GetString(root, "task_id");
            plan.CompanyCode = GetString(root, "company_code");
            plan.SourceType = RegionalTaskDispatch.RequireSourceType(root);

            IDictionary<string, object> project = GetDictionary(root, "project");
            IDictionary<string, object> bidData = GetDictionary(root, "bid_data");
            IDictionary<string, object> projectInfo = GetDictionary(bidData, "project_info");
            IDictionary<string, object> company = GetDictionary(bidData, "company");
            IDictionary<string, object> personnelInfo = GetDictionary(bidData, "personnel");
            IDictionary<string, object> firstPerson = ResolveProjectManager(personnelInfo);
            // Computed before template resolution because the template cache and the signed PDF
            // path both live under this folder.
            string outputDir = ResolveOutputDir(root, bidData, plan.TaskId);

            TemplateReference templateReference = ResolveTemplate(projectInfo, outputDir);
            string projectTitle = ResolveProjectTitle(root, project);
            string bidderName = GetString(company, "company_name");
            string bidderCreditCode = GetString(company, "unified_social_credit_code");
            string legalRep = GetString(company, "legal_rep");
            string managerName = GetString(firstPerson, "name");
            string managerIdNo = ResolveProjectManagerIdNo(firstPerson);
            string sourceProjectId = ResolveSourceProjectId(root, project, bidData);
            string construction_duration = FirstNonEmpty(GetString(projectInfo, "construction_duration"), GetString(bidData, "construction_duration"));
            string qualification_requirement = FirstNonEmpty(GetString(projectInfo, "quality_requirement"), GetString(bidData, "quality_requirement"));
            string endTimeValue = FirstNonEmpty(GetString(root, "end_time"), GetString(project, "end_time"), GetString(projectInfo, "end_time"));
            IDictionary<string, object> contact = FirstDictionary(GetArray(personnelInfo, "bid_opening_contacts"));
            string contactName = GetString(contact, "name");
            string contactPhone = GetString(contact, "phone");
            // caPin only feeds plan.CaPin. caProvider, loaded from the credential store under
            // "brarelia_signing_ca", is both the value checked as required and the value sent as
            // "ca-pin".
            string caPin = CaClientOptions.GetBrareliaSigningPin(_baseDir);
            string caProvider = new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(_baseDir)).LoadPin("brarelia_signing_ca");

            // Each blank value adds its payload path to MissingFields in this order, and that
            // order is the order reported in "missing_fields".
            AddMissingIfEmpty(plan, plan.CompanyCode, "company_code");
            AddMissingIfEmpty(plan, templateReference.InputValue, "bid_data.project_info.template.bid_format_path");
            AddMissingIfEmpty(plan, bidderName, "bid_data.company.company_name");
            AddMissingIfEmpty(plan, bidderCreditCode, "bid_data.company.unified_social_credit_code");
            AddMissingIfEmpty(plan, sourceProjectId, "bid_data.project_info.source_project_id");
            AddMissingIfEmpty(plan, endTimeValue, "end_time");
            AddMissingIfEmpty(plan, contactName, "bid_data.personnel.bid_opening_contacts[0].name");
            AddMissingIfEmpty(plan, contactPhone, "bid_data.personnel.bid_opening_contacts[0].phone");
            AddMissingIfEmpty(plan, caProvider, "brarelia_signing_ca.Pin");
            plan.ContactName = contactName;
            plan.ContactPhone = contactPhone;
            plan.CaPin = caPin;

            // A blank end time was already recorded as missing above. Only a present but
            // unparsable value sets END_TIME_INVALID.
            if (!string.IsNullOrWhiteSpace(endTimeValue))
            {
                DateTime parsedEndTime;
                if (TryParseEndTime(endTimeValue, out parsedEndTime))
                {
                    plan.EndTime = parsedEndTime;
                }
                else
                {
                    plan.PreflightError = "END_TIME_INVALID";
                    plan.PreflightErrorMessage = "end_time is invalid: " + endTimeValue;
                }
            }

            // Template and tender-file errors are recorded only when nothing earlier failed, so
            // the first detected problem is the one reported.
            if (plan.MissingFields.Count == 0 && string.IsNullOrWhiteSpace(plan.PreflightError))
            {
                if (!string.IsNullOrWhiteSpace(templateReference.Error))
                {
                    // An empty bid_format_path gives a TemplateReference with an empty Error. That
                    // case was already recorded as a missing field and does not reach this branch
                    // as a preflight error.
                    plan.PreflightError = templateReference.Error;
                    plan.PreflightErrorMessage = templateReference.ErrorMessage;
                }
                else if (string.IsNullOrWhiteSpace(tenderFile) || !File.Exists(tenderFile))
                {
                    plan.PreflightError = "TENDER_FILE_UNAVAILABLE";
                    plan.PreflightErrorMessage = "Tender file is unavailable after tpb step. source_project_id=" + sourceProjectId;
                }
            }

            IDictionary<string, string> zbSummary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Extraction runs whenever the tender file exists, even after earlier errors. An
            // extraction failure sets ZB_EXTRACT_FAILED whatever PreflightError held before.
            if (!string.IsNullOrWhiteSpace(tenderFile) && File.Exists(tenderFile))
            {
                try
                {
                    zbSummary = ExtractZbSummaryData(tenderFile, outputDir);
                }
                catch (ZbArchiveExtractionException ex)
                {
                    plan.PreflightError = "ZB_EXTRACT_FAILED";
                    plan.PreflightErrorMessage = ex.Message;
                }
                // Both values come from the extracted summary. After a failed extraction the
                // summary is empty and both stay "".
                plan.ProjectName = ResolveZbProjectName(zbSummary);
                plan.ProjectCode = ResolveZbProjectCode(zbSummary);

                // The project name is checked before the code, so a summary lacking both reports
                // ZB_PROJECT_NAME_UNAVAILABLE. No later check in this method overwrites that.
                if (plan.MissingFields.Count == 0 && string.IsNullOrWhiteSpace(plan.PreflightError) && string.IsNullOrWhiteSpace(plan.ProjectName))
                {
                    plan.PreflightError = "ZB_PROJECT_NAME_UNAVAILABLE";
                    plan.PreflightErrorMessage = "ZB_Prj_ProjectName was not found in downloaded tender file. source_project_id=" + sourceProjectId;
                }
                else if (plan.MissingFields.Count == 0 && string.IsNullOrWhiteSpace(plan.PreflightError) && string.IsNullOrWhiteSpace(plan.ProjectCode))
                {
                    plan.PreflightError = "ZB_PROJECT_CODE_UNAVAILABLE";
                    plan.PreflightErrorMessage = "ZB_Prj_ProjectCode was not found in downloaded tender file. source_project_id=" + sourceProjectId;
                }
            }
            string effectiveProjectName = plan.ProjectName;
            // The name falls back from project name to source project id to task id and is then
            // sanitized. For example, a blank name with source id "P-1" gives "P-1_signed.pdf"
            // under the output folder.
            string outputBaseName = SanitizeFileName(FirstNonEmpty(effectiveProjectName, sourceProjectId, plan.TaskId));
            string finalSignedPdfPath = Path.Combine(outputDir, outputBaseName + "_signed.pdf");

            // Layers the PDF fields: fixed aliases first, then explicit "data"/"pdf_data" blocks
            // from root, bid_data and project_info (later blocks overwrite earlier ones), then
            // non-blank summary values, and finally date defaults only for keys still absent.
            IDictionary<string, object> pdfData = BuildPdfData(root, project, projectInfo, bidData, company, firstPerson);
            MergeExplicitData(pdfData, root);
            MergeExplicitData(pdfData, bidData);
            MergeExplicitData(pdfData, projectInfo);
            MergeZbSummaryData(pdfData, zbSummary);
            AddDateDefaults(pdfData);

            // "template-file" is set only when the template download succeeded. On template errors
            // Handle stops at the preflight check before this request is used.
            if (!string.IsNullOrWhiteSpace(templateReference.Value))
            {
                plan.GenPdfRequest["template-file"] = templateReference.Value;
            }
            plan.GenPdfRequest["out-dir"] = outputDir;
            plan.GenPdfRequest["project-name"] = effectiveProjectName;
            plan.GenPdfRequest["data"] = pdfData;

            plan.GenBidRequest["zb-file"] = tenderFile;
            // Placeholder only; Handle fills in the real PDF path after generation succeeds.
            plan.GenBidRequest["bid-pdf"] = "";
            plan.GenBidRequest["bidder"] = bidderName;
            // The certificate filter prefers the credit code and falls back to the bidder name
            // when the code is blank.
            plan.GenBidRequest["sign-cert-filter"] = FirstNonEmpty(bidderCreditCode, bidderName);
            plan.GenBidRequest["sign-credit-code"] = bidderCreditCode;
            // Several spellings of the certificate and ukey serial keys are accepted, tried in the
            // listed order.
            plan.GenBidRequest["sign-cert-serial"] = FirstNonEmpty(GetString(company, "cert_serial"), GetString(company, "certSerial"), GetString(company, "certificate_serial"));
            plan.GenBidRequest["sign-ukey-serial"] = FirstNonEmpty(GetString(company, "ukey_serial"), GetString(company, "ukeySN"), GetString(company, "ukey_sn"));
            plan.GenBidRequest["TB_Prj_Manager"] = managerName;
            plan.GenBidRequest["TB_Prj_Manager_IdNo"] = managerIdNo;
            plan.GenBidRequest["TB_Prj_BidderDate"] = construction_duration;
            plan.GenBidRequest["TB_Prj_Zlmb"] = qualification_requirement;
            // Falls back from agent_id to the legal representative and finally to a fixed text, so
            // this value is never empty.
            plan.GenBidRequest["TB_Prj_AgentID"] = FirstNonEmpty(GetString(bidData, "agent_id"), legalRep, "法人");
            // Editors and reviewers are looked up first in the personnel block and then in the
            // company block; each takes the name of the first dictionary entry in the array.
            plan.GenBidRequest["TB_Prj_Bzr"] = FirstNonEmpty(ResolveFirstEmployeeName(personnelInfo, "editors"), ResolveFirstEmployeeName(company, "editors"));
            plan.GenBidRequest["TB_Prj_Fhr"] = FirstNonEmpty(ResolveFirstEmployeeName(personnelInfo, "reviewers"), ResolveFirstEmployeeName(company, "reviewers"));
            // Uses the compile date from project_info, then the two bid_data keys, then today's
            // local date as yyyy-MM-dd.
            plan.GenBidRequest["TB_Prj_BzDate"] = FirstNonEmpty(GetString(projectInfo, "compile_date"), GetString(bidData, "compile_date"), GetString(bidData, "bz_date"), DateTime.Now.ToString("yyyy-MM-dd"));
            // Both hyphen and underscore spellings are read from the root, with "tg-v5-api" as the
            // default engine.
            plan.GenBidRequest["sign-engine"] = FirstNonEmpty(GetString(root, "sign-engine"), GetString(root, "sign_engine"), "tg-v5-api");
            plan.GenBidRequest["ca-pin"] = caProvider;
            plan.GenBidRequest["signed-pdf-out"] = finalSignedPdfPath;
            plan.GenBidRequest["out-dir"] = outputDir;
            plan.GenBidRequest["sign-rule"] = ResolveSignRules(root, bidData);

            plan.TenderFile = tenderFile;
            return plan;
        }

        /// <summary>
        /// Carries only the fields PublishTaskStatus and the failure JSON read, so status can be
        /// reported before any other parsing succeeds.
        /// </summary>
        private static TaskPlan BuildStatusPlan(IDictionary<string, object> root)
        {
            return new TaskPlan
            {
                TaskId = GetString(root, "task_id"),
                CompanyCode = GetString(root, "company_code"),
                SourceType = RegionalTaskDispatch.RequireSourceType(root)
            };
        }

        /// <summary>
        /// Builds the plan for the tpb step and, when its requirements are met, obtains the tender
        /// file. A direct tender reference in the payload removes the need for a source project id
        /// and a signing PIN, because no download by id is made.
        /// </summary>
        private TaskPlan BuildTpbPlan(IDictionary<string, object> root)
        {
            TaskPlan plan = new TaskPlan();
            plan.TaskId = GetString(root, "task_id");
            plan.CompanyCode = GetString(root, "company_code");
            plan.SourceType = RegionalTaskDispatch.RequireSourceType(root);

            IDictionary<string, object> project = GetDictionary(root, "project");
            IDictionary<string, object> bidData = GetDictionary(root, "bid_data");
            string outputDir = ResolveOutputDir(root, bidData, plan.TaskId);
            string sourceProjectId = ResolveSourceProjectId(root, project, bidData);

            string caPin = CaClientOptions.GetBrareliaSigningPin(_baseDir);
            bool hasDirectTenderFile = !string.IsNullOrWhiteSpace(ResolveTenderFileReference(root, project, bidData));
            AddMissingIfEmpty(plan, plan.CompanyCode, "company_code");
            if (!hasDirectTenderFile)
            {
                AddMissingIfEmpty(plan, sourceProjectId, "bid_data.project_info.source_project_id");
                AddMissingIfEmpty(plan, caPin, "brarelia_signing_ca.Pin");
            }
            // The tender file is fetched only when nothing is missing. A path that is blank or not
            // on disk afterwards becomes the retryable TENDER_FILE_UNAVAILABLE error.
            if (plan.MissingFields.Count == 0)
            {
                string tenderFile = ResolveTenderFile(root, project, bidData, outputDir, caPin, sourceProjectId);
                if (string.IsNullOrWhiteSpace(tenderFile) || !File.Exists(tenderFile))
                {
                    plan.PreflightError = "TENDER_FILE_UNAVAILABLE";
                    plan.PreflightErrorMessage = "Tender file download failed. source_project_id=" + sourceProjectId;
                }
                else
                {
                    plan.TenderFile = tenderFile;
                }
            }

            return plan;
        }

        /// <summary>
        /// Publishes one tpb status per call, on the final outcome, and never one per attempt.
        /// Trace: attempts 1 to 3 that fail retryably log a warning and loop with no pause. Attempt
        /// 4 satisfies attempt &gt; 3 and publishes FAILED. A non-retryable failure stops at once.
        /// </summary>
        private TpbResult ExecuteTpbWithRetry(IDictionary<string, object> root, TaskPlan statusPlan)
        {
            TpbResult lastResult = null;
            for (int attempt = 1; attempt <= MaxTpbRetryCount + 1; attempt++)
            {
                TpbResult result = ExecuteTpbOnce(root, statusPlan);
                lastResult = result;
                if (result.Success)
                {
                    PublishTaskStatus(result.Plan, "tpb", "SUCCEEDED", "TPB_SUCCEEDED", "下载招标文件成功");
                    return result;
                }

                if (!result.Retryable || attempt > MaxTpbRetryCount)
                {
                    PublishTaskStatus(result.Plan, "tpb", "FAILED", result.Error, result.ErrorMessage);
                    return result;
                }

                AutoBidShared.Logger.Warn("Tender file download failed, retrying " + attempt + "/" + MaxTpbRetryCount + ": " + result.ErrorMessage);
            }

            return lastResult ?? TpbResult.Failed(statusPlan, "download_zb", "UNKNOWN", "Tender file download failed.", true);
        }

        /// <summary>
        /// Turns one tpb attempt into a result. Missing fields are not retryable, because the same
        /// payload would fail again. Download errors and exceptions are retryable.
        /// </summary>
        private TpbResult ExecuteTpbOnce(IDictionary<string, object> root, TaskPlan statusPlan)
        {
            TaskPlan plan = statusPlan;
            try
            {
                plan = BuildTpbPlan(root);
                if (plan.MissingFields.Count > 0)
                {
                    return TpbResult.Failed(plan, "validate", "REQUIRED_FIELD_MISSING", "MQTT task payload is missing required fields.", false);
                }
                if (!string.IsNullOrWhiteSpace(plan.PreflightError))
                {
                    return TpbResult.Failed(plan, "download_zb", plan.PreflightError, plan.PreflightErrorMessage, true);
                }
                return TpbResult.Succeeded(plan, plan.TenderFile);
            }
            catch (Exception ex)
            {
                // If BuildTpbPlan threw, plan still holds the status plan assigned above, so the
                // failure keeps the task ids.
                return TpbResult.Failed(plan ?? statusPlan, "download_zb", "UNKNOWN", ex.Message, true);
            }
        }

        /// <summary>
        /// Writes a status row through MqttTaskStatusOutbox keyed by the plan's task and company
        /// codes; a null plan writes nothing.
        /// </summary>
        private void PublishTaskStatus(TaskPlan plan, string step, string status, string code, string message)
        {
            if (plan == null)
            {
                return;
            }

            MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, plan.TaskId, plan.CompanyCode, step, status, code, message);
        }

        /// <summary>
        /// Builds the flat dictionary of template fields. Each value is stored under several keys,
        /// mostly Chinese labels plus an English key, so templates using any of those names find
        /// it. Missing source blocks give "" values rather than absent keys.
        /// </summary>
        internal IDictionary<string, object> BuildPdfData(IDictionary<string, object> root, IDictionary<string, object> project, IDictionary<string, object> projectInfo, IDictionary<string, object> bidData, IDictionary<string, object> company, IDictionary<string, object> firstPerson)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            IDictionary<string, object> builder = GetDictionary(firstPerson, "builder_certificate");
            IDictionary<string, object> safety = GetDictionary(firstPerson, "safety_production_certificate");
            IDictionary<string, object> social = GetDictionary(firstPerson, "social_security_proof");
            IDictionary<string, object> license = GetDictionary(company, "business_license");
            IDictionary<string, object> safetyLicense = GetDictionary(company, "safety_production_license");
            IDictionary<string, object> qualification = FirstDictionary(GetArray(company, "construction_qualifications"));

            string projectTitle = ResolveProjectTitle(root, project);
            string bidderName = GetString(company, "company_name");
            string legalRep = GetString(company, "legal_rep");
            string managerName = GetString(firstPerson, "name");
            string construction_duration = FirstNonEmpty(GetString(projectInfo, "construction_duration"), GetString(bidData, "construction_duration"));
            string qualification_requirement = FirstNonEmpty(GetString(projectInfo, "quality_requirement"), GetString(bidData, "quality_requirement"));
            string deposit_required = FirstNonEmpty(GetString(projectInfo, "deposit_required"), GetString(bidData, "deposit_required"));
            string registration_requirement = FirstNonEmpty(GetString(projectInfo, "registration_requirement"), GetString(bidData, "registration_requirement"));
            string sourceProjectId = ResolveSourceProjectId(root, project, bidData);
            // End time is normalized through FormatDateTimeValue, so epoch values appear as local
            // "yyyy-MM-dd HH:mm:ss" text in the PDF.
            string end_time = FormatDateTimeValue(FirstNonEmpty(GetString(root, "end_time"), GetString(project, "end_time"), GetString(projectInfo, "end_time")));
            string trade_type = FirstNonEmpty(GetString(root, "trade_type"), GetString(project, "trade_type"), GetString(projectInfo, "trade_type"), GetString(bidData, "trade_type"));
            string detail_url = FirstNonEmpty(GetString(root, "detail_url"), GetString(project, "detail_url"), GetString(projectInfo, "detail_url"));
            string source_type = FirstNonEmpty(GetString(root, "source_type"), GetString(project, "source_type"), GetString(projectInfo, "source_type"), GetString(bidData, "source_type"));

            AddAliases(data, projectTitle, "工程名称", "招标工程名称", "项目名称", "project_name");
            AddAliases(data, sourceProjectId, "project_id", "source_project_id");
            AddAliases(data, bidderName, "投标人", "投标人名称", "响应人", "响应人名称", "company_name");
            AddAliases(data, legalRep, "法定代表人", "法人代表", "legal_rep");
            AddAliases(data, GetString(company, "unified_social_credit_code"), "统一社会信用代码", "unified_social_credit_code");
            AddAliases(data, construction_duration, "施工总工期", "工期", "工期（日历天）", "construction_duration");
            AddAliases(data, qualification_requirement, "施工质量要求", "质量要求", "质量目标", "quality_requirement");
            AddAliases(data, registration_requirement, "注册地要求", "registration_requirement");
            AddAliases(data, FirstNonEmpty(GetString(projectInfo, "planned_start_date"), GetString(bidData, "planned_start_date")), "计划开工时间", "计划开工日期", "planned_start_date");
            AddAliases(data, FirstNonEmpty(GetString(projectInfo, "planned_end_date"), GetString(bidData, "planned_end_date")), "计划完工时间", "计划完工日期", "planned_end_date");
            // Deposit flags such as "1" or "false" are turned into fixed text by FormatDeposit;
            // other values pass through unchanged.
            AddAliases(data, FormatDeposit(deposit_required), "投标保证金", "deposit_required");
            AddAliases(data, managerName, "项目负责人姓名", "拟派项目负责人姓名", "project_manager");
            AddAliases(data, GetString(builder, "certificate_no"), "注册证书编号", "builder_certificate_no");
            AddAliases(data, GetString(builder, "cert_name"), "证书专业类别", "builder_certificate_name");
            AddAliases(data, GetString(builder, "grade"), "证书等级", "builder_certificate_grade");
            AddAliases(data, GetString(builder, "oss_path"), "拟派项目负责人的建造师注册证书");
            AddAliases(data, GetString(safety, "oss_path"), "拟派项目负责人的安全生产考核合格证书");
            AddAliases(data, GetString(social, "oss_path"), "拟派项目负责人的社保证明");
            AddAliases(data, GetString(license, "oss_path"), "投标人的营业执照");
            data["投标人的资质证书"] = GetString(qualification, "qualification_oss_path");
            AddAliases(data, GetString(safetyLicense, "oss_path"), "投标人的安全生产许可证");
            AddAliases(data, GetString(qualification, "dynamic_verification_oss_path"), "资质动态核查证明", "资质动态核查");
            // Adds the other-documents list and text before the end-time and source aliases; no
            // key written there is written again by those aliases.
            AddOtherRequiredDocuments(data, projectInfo, bidData);
            AddAliases(data, end_time, "递交截止时间", "end_time");
            AddAliases(data, trade_type, "交易类型", "trade_type");
            AddAliases(data, detail_url, "公告URL", "detail_url");
            AddAliases(data, source_type, "来源网站", "source_type");
            AddAliases(data, GetString(root, "task_id"), "task_id");
            return data;
        }

        /// <summary>
        /// Prefers the project_info array and uses the bid_data array only when the first is empty.
        /// The four Chinese label keys get the array itself, or fixed text when no documents are
        /// listed, so a template field is never left blank.
        /// </summary>
        private static void AddOtherRequiredDocuments(IDictionary<string, object> data, IDictionary<string, object> projectInfo, IDictionary<string, object> bidData)
        {
            object[] innerValue = GetArray(projectInfo, "other_required_documents");
            if (innerValue.Length == 0)
            {
                innerValue = GetArray(bidData, "other_required_documents");
            }
            object outerValue = innerValue.Length > 0 ? (object)innerValue : "不需要";

            data["other_required_documents"] = innerValue;
            data["other_required_documents_text"] = FirstNonEmpty(
                GetString(projectInfo, "other_required_documents_text"),
                GetString(bidData, "other_required_documents_text"));

            data["投标人提交或投标人认为需要提交的其它资料"] = outerValue;
            data["投标人提交或投标人认为需要提交的其他资料"] = outerValue;
            data["招标文件要求投标人提交或投标人认为需要提交的其它资料"] = outerValue;
            data["招标文件要求投标人提交或投标人认为需要提交的其他资料"] = outerValue;
        }

        /// <summary>
        /// Returns an empty case-insensitive summary when there is no tender file. Otherwise it
        /// delegates to ZbSummaryExtractor, whose ZbArchiveExtractionException BuildPlan catches;
        /// other exceptions propagate to Handle.
        /// </summary>
        private IDictionary<string, string> ExtractZbSummaryData(string tenderFile, string outputDir)
        {
            if (string.IsNullOrWhiteSpace(tenderFile) || !File.Exists(tenderFile))
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            return new ZbSummaryExtractor(_baseDir).Extract(tenderFile, outputDir);
        }

        /// <summary>
        /// Tries "ZB_Prj_ProjectName", then the Chinese label key, then "project_name", taking the
        /// first non-blank value and returning "" when none is found.
        /// </summary>
        private static string ResolveZbProjectName(IDictionary<string, string> zbSummary)
        {
            if (zbSummary == null)
            {
                return "";
            }
            string normalizedName;
            if (zbSummary.TryGetValue("ZB_Prj_ProjectName", out normalizedName) && !string.IsNullOrWhiteSpace(normalizedName))
            {
                return normalizedName;
            }
            string value;
            if (zbSummary.TryGetValue("招标工程名称", out value) && !string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            if (zbSummary.TryGetValue("project_name", out value) && !string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return "";
        }

        /// <summary>
        /// Tries "ZB_Prj_ProjectCode", then "project_code", then the Chinese label key, taking the
        /// first non-blank value.
        /// </summary>
        private static string ResolveZbProjectCode(IDictionary<string, string> zbSummary)
        {
            if (zbSummary == null)
            {
                return "";
            }
            string normalizedCode;
            if (zbSummary.TryGetValue("ZB_Prj_ProjectCode", out normalizedCode) && !string.IsNullOrWhiteSpace(normalizedCode))
            {
                return normalizedCode;
            }
            string value;
            if (zbSummary.TryGetValue("project_code", out value) && !string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            if (zbSummary.TryGetValue("项目编号", out value) && !string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return "";
        }

        /// <summary>
        /// Schedules the submit job and then the sign-in job from the bid result, and stamps their
        /// effective times on the plan for BuildSuccessJson. Every failure throws, and Handle turns
        /// it into SCHEDULE_TASK_FAILED. If the sign-in step throws, the submit job has already
        /// been written.
        /// </summary>
        private void ScheduleFollowUpJobs(TaskPlan plan, string genBidResult)
        {
            // Forward slashes are converted to the platform separator before the existence check,
            // so the path written into the payload is in local form.
            string bidFile = GetResultDataString(genBidResult, "bid-file").Replace('/', Path.DirectorySeparatorChar);
            if (string.IsNullOrWhiteSpace(bidFile) || !File.Exists(bidFile))
            {
                throw new InvalidOperationException("Generated bid file was not found for scheduled submit: " + bidFile);
            }
            if (string.IsNullOrWhiteSpace(plan.ProjectCode))
            {
                throw new InvalidOperationException("project_code is required for scheduled submit/signin.");
            }

            TaskScheduleSettings scheduleSettings = TaskScheduleSettings.Load(_baseDir);
            // The submit time comes from the configured settings relative to the project end time,
            // then passes through NormalizeScheduleTime, which rejects a passed deadline and moves
            // past times to just after now.
            DateTime submitTime = NormalizeScheduleTime(
                scheduleSettings.ResolveSubmitTime(plan.EndTime),
                plan.EndTime,
                "submit");
            DateTime signInTime;
            // The sign-in time must fit the configured window, whose bounds the message states, or
            // scheduling aborts before any job is written.
            if (!scheduleSettings.TryResolveSignInTime(plan.EndTime, out signInTime))
            {
                throw new InvalidOperationException(
                    "Configured sign-in time must be between 00:30 and the project sign-in deadline. " +
                    "Configured=" + TaskScheduleSettings.FormatTime(scheduleSettings.SignInTimeMinutes) + ", " +
                    "Deadline=" + FormatDateTime(plan.EndTime));
            }
            signInTime = NormalizeScheduleTime(signInTime, plan.EndTime, "signin");
            // The payload is case-insensitive, and it carries the end time as text so the submit
            // job can check it against the deadline.
            Dictionary<string, object> submitPayload = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            submitPayload["task_id"] = plan.TaskId;
            submitPayload["company_code"] = plan.CompanyCode;
            submitPayload["source_type"] = plan.SourceType;
            submitPayload["project-code"] = plan.ProjectCode;
            submitPayload["project-name"] = plan.ProjectName;
            submitPayload["bid-file"] = bidFile;
            submitPayload["end_time"] = FormatDateTime(plan.EndTime);
            DateTime submitScheduledAt = WriteScheduledJob(plan, "submit", ".submit_bid.json", submitTime, submitPayload);

            Dictionary<string, object> signInPayload = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            signInPayload["task_id"] = plan.TaskId;
            signInPayload["company_code"] = plan.CompanyCode;
            signInPayload["source_type"] = plan.SourceType;
            signInPayload["project-code"] = plan.ProjectCode;
            // The project code is sent under both "project-code" and "transaction_code".
            signInPayload["transaction_code"] = plan.ProjectCode;
            signInPayload["project-name"] = plan.ProjectName;
            signInPayload["source"] = "all";
            signInPayload["contact-name"] = plan.ContactName;
            signInPayload["contact-phone"] = plan.ContactPhone;
            signInPayload["end_time"] = FormatDateTime(plan.EndTime);
            // These attempt counters, the deferral flag and the pending clarification state travel
            // in the sign-in payload as its starting values.
            signInPayload["signin_attempt"] = 1;
            signInPayload["defer_failure_status"] = true;
            signInPayload["clarification_before_signin"] = true;
            signInPayload["clarification_state"] = "pending";
            signInPayload["clarification_attempt"] = 1;
            DateTime signInScheduledAt = WriteScheduledJob(plan, "signin", ".sign_in.json", signInTime, signInPayload);

            plan.SubmitScheduledAt = submitScheduledAt;
            plan.SignInScheduledAt = signInScheduledAt;
            // The clarification time is reported as the sign-in time, matching the
            // clarification_before_signin flag in the same payload.
            plan.ClarificationScheduledAt = signInScheduledAt;
        }

        /// <summary>
        /// Adds the scheduling fields to the payload in place, picks a job type from the step, and
        /// stores the job. Returns the time actually used, which for submit and sign-in is the
        /// ScheduledAt reported by ScheduleCompanyOperation and may differ from dueAt.
        /// </summary>
        private DateTime WriteScheduledJob(TaskPlan plan, string step, string suffix, DateTime dueAt, IDictionary<string, object> payload)
        {
            payload["scheduled_step"] = step;
            payload["due_at"] = FormatDateTime(dueAt);
            payload["due_at_epoch_ms"] = UnixTimeMilliseconds(dueAt);
            // A blank task id is replaced by a fresh GUID. The resulting key then differs on every
            // call, while a real task id gives the same key for the same step.
            string baseName = SanitizeFileName(string.IsNullOrWhiteSpace(plan.TaskId) ? Guid.NewGuid().ToString("N") : plan.TaskId);
            // "submit" maps to submit_bid and "signin" to sign_in. Any other step becomes
            // clarification_check, is scheduled through JobDatabase.Schedule, and keeps its
            // requested time.
            string jobType = string.Equals(step, "submit", StringComparison.OrdinalIgnoreCase)
                ? "submit_bid"
                : (string.Equals(step, "signin", StringComparison.OrdinalIgnoreCase) ? "sign_in" : "clarification_check");
            DateTime effectiveDueAt = dueAt;
            if (string.Equals(jobType, "submit_bid", StringComparison.OrdinalIgnoreCase)
                || string.Equals(jobType, "sign_in", StringComparison.OrdinalIgnoreCase))
            {
                effectiveDueAt = JobDatabase.ScheduleCompanyOperation(
                    RuntimePaths.GetDataDirectory(_baseDir),
                    jobType,
                    step,
                    _serializer.Serialize(payload),
                    dueAt,
                    "",
                    "mqtt_task:" + baseName + ":" + step).ScheduledAt;
            }
            else
            {
                JobDatabase.Schedule(
                    RuntimePaths.GetDataDirectory(_baseDir),
                    jobType,
                    step,
                    _serializer.Serialize(payload),
                    dueAt,
                    "",
                    "mqtt_task:" + baseName + ":" + step);
            }

            AutoBidShared.Logger.Info(
                "Scheduled MQTT follow-up job. Step=" + step + ", TaskId=" + plan.TaskId + ", RequestedAt=" + FormatDateTime(dueAt) + ", EffectiveAt=" + FormatDateTime(effectiveDueAt));
            return effectiveDueAt;
        }

        /// <summary>
        /// Throws when the deadline has already passed. Otherwise a future due time is kept and a
        /// past one becomes now plus five seconds. Example: end 10:00, now 09:00 and due 08:30 give
        /// 09:00:05; due 09:30 stays 09:30.
        /// </summary>
        private static DateTime NormalizeScheduleTime(DateTime dueAt, DateTime endTime, string step)
        {
            DateTime now = DateTime.Now;
            if (now >= endTime)
            {
                throw new InvalidOperationException("Cannot schedule " + step + " because the project deadline has passed: " + FormatDateTime(endTime));
            }
            if (dueAt > now)
            {
                return dueAt;
            }
            return now.AddSeconds(5);
        }

        /// <summary>
        /// Accepts an integer epoch or date text. A non-blank value that neither parses nor
        /// converts returns false, and endTime stays DateTime.MinValue.
        /// </summary>
        private static bool TryParseEndTime(string value, out DateTime endTime)
        {
            endTime = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            long epoch;
            if (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out epoch))
            {
                try
                {
                    DateTime utcBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Integers above this threshold count as milliseconds and all others as
                    // seconds. For example, 1700000000 is read as seconds and 1700000000000 as
                    // milliseconds. Either way the UTC instant is converted to local time.
                    if (epoch > 946684800000)
                    {
                        endTime = utcBase.AddMilliseconds(epoch).ToLocalTime();
                    }
                    else
                    {
                        endTime = utcBase.AddSeconds(epoch).ToLocalTime();
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            DateTime parsed;
            // Tries the current culture first and then the invariant culture, reading text without
            // a zone as local time.
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out parsed)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed))
            {
                endTime = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wall-clock text with no zone suffix, used in payloads, logs and the success JSON.
        /// </summary>
        private static string FormatDateTime(DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// ToUniversalTime treats Local and Unspecified values as local time before subtracting the
        /// Unix epoch, so the local times passed in here become true UTC milliseconds.
        /// </summary>
        private static long UnixTimeMilliseconds(DateTime value)
        {
            return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        /// <summary>
        /// Copies only non-blank summary values, so an empty extracted field never wipes a value
        /// supplied by the payload.
        /// </summary>
        private static void MergeZbSummaryData(IDictionary<string, object> data, IDictionary<string, string> zbSummary)
        {
            if (zbSummary == null)
            {
                return;
            }

            foreach (KeyValuePair<string, string> pair in zbSummary)
            {
                if (!string.IsNullOrWhiteSpace(pair.Value))
                {
                    data[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Reads the clock once so every default shares the same instant. AddDefault skips keys the
        /// payload or summary already set, so these never override supplied dates.
        /// </summary>
        private static void AddDateDefaults(IDictionary<string, object> data)
        {
            DateTime now = DateTime.Now;
            string date = now.ToString("yyyy-MM-dd");
            string dateTime = now.ToString("yyyy-MM-dd HH:mm:ss");

            AddDefault(data, "年", now.Year.ToString(CultureInfo.InvariantCulture));
            AddDefault(data, "月", now.Month.ToString(CultureInfo.InvariantCulture));
            AddDefault(data, "日", now.Day.ToString(CultureInfo.InvariantCulture));
            AddDefault(data, "日期", date);
            AddDefault(data, "当前日期", date);
            AddDefault(data, "编制日期", date);
            AddDefault(data, "编制时间", date);
            AddDefault(data, "当前时间", dateTime);
        }

        private static void AddDefault(IDictionary<string, object> data, string key, string value)
        {
            if (data.ContainsKey(key))
            {
                return;
            }
            data[key] = value;
        }

        /// <summary>
        /// Resolves the tender file in order: no explicit reference means a Brarelia download by
        /// source project id using the PIN; an HTTP URL is downloaded; a rooted path is returned
        /// unchecked; a relative path is tried runtime-relative and then against the process
        /// current directory. Download failures return "".
        /// </summary>
        private string ResolveTenderFile(IDictionary<string, object> root, IDictionary<string, object> project, IDictionary<string, object> bidData, string outputDir, string caPin, string sourceProjectId)
        {
            string explicitPath = ResolveTenderFileReference(root, project, bidData);
            if (string.IsNullOrWhiteSpace(explicitPath))
            {
                if (string.IsNullOrWhiteSpace(sourceProjectId))
                {
                    return "";
                }
                if (string.IsNullOrWhiteSpace(caPin))
                {
                    return "";
                }
                try
                {
                    return new BrareliaTenderFileDownloader(_baseDir).Download(sourceProjectId, outputDir, caPin);
                }
                catch (Exception ex)
                {
                    AutoBidShared.Logger.Error("Failed to download tender file by source_project_id: " + sourceProjectId, ex);
                    return "";
                }
            }

            if (IsHttpUrl(explicitPath))
            {
                return DownloadTenderFile(explicitPath, outputDir);
            }

            if (Path.IsPathRooted(explicitPath))
            {
                return explicitPath;
            }

            string runtimePath = RuntimePaths.ResolveRuntimeRelativePath(_baseDir, explicitPath);
            if (File.Exists(runtimePath))
            {
                return runtimePath;
            }

            // Reached when the runtime-relative candidate does not exist; the caller's File.Exists
            // check decides whether this path is usable.
            return Path.GetFullPath(explicitPath);
        }

        /// <summary>
        /// Searches root, then project, then project_info, then bid_data, trying several hyphen and
        /// underscore spellings in each. The first non-blank value wins, whether it is a path or a
        /// URL.
        /// </summary>
        private static string ResolveTenderFileReference(IDictionary<string, object> root, IDictionary<string, object> project, IDictionary<string, object> bidData)
        {
            IDictionary<string, object> projectInfo = GetDictionary(bidData, "project_info");
            return FirstNonEmpty(
                GetString(root, "zb-file"), GetString(root, "zb_file"), GetString(root, "tender-file"),
                GetString(root, "tender_file"), GetString(root, "tender_file_path"),
                GetString(root, "zb-file-url"), GetString(root, "zb_file_url"), GetString(root, "tender_file_url"),
                GetString(project, "zb-file"), GetString(project, "zb_file"), GetString(project, "tender_file"),
                GetString(project, "tender_file_path"), GetString(project, "zb-file-url"), GetString(project, "zb_file_url"),
                GetString(project, "tender_file_url"),
                GetString(projectInfo, "zb-file"), GetString(projectInfo, "zb_file"), GetString(projectInfo, "tender_file"),
                GetString(projectInfo, "tender_file_path"), GetString(projectInfo, "zb-file-url"), GetString(projectInfo, "zb_file_url"),
                GetString(projectInfo, "tender_file_url"),
                GetString(bidData, "zb-file"), GetString(bidData, "zb_file"), GetString(bidData, "tender_file"),
                GetString(bidData, "tender_file_path"), GetString(bidData, "zb-file-url"), GetString(bidData, "zb_file_url"),
                GetString(bidData, "tender_file_url"));
        }

        /// <summary>
        /// The source project id is taken from the first non-blank of root, project, project_info
        /// and bid_data.
        /// </summary>
        private static string ResolveSourceProjectId(IDictionary<string, object> root, IDictionary<string, object> project, IDictionary<string, object> bidData)
        {
            IDictionary<string, object> projectInfo = GetDictionary(bidData, "project_info");
            return FirstNonEmpty(
                GetString(root, "source_project_id"),
                GetString(project, "source_project_id"),
                GetString(projectInfo, "source_project_id"),
                GetString(bidData, "source_project_id"));
        }

        private static string ResolveProjectManagerIdNo(IDictionary<string, object> firstPerson)
        {
            return GetString(firstPerson, "id_card_no");
        }

        private string DownloadTenderFile(string url, string outputDir)
        {
            try
            {
                Directory.CreateDirectory(outputDir);
                string extension = Path.GetExtension(url.Split('?')[0]);
                if (string.IsNullOrWhiteSpace(extension))
                {
                    extension = ".招标文件";
                }
                string localPath = Path.Combine(outputDir, "tender_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, localPath);
                }
                return localPath;
            }
            catch (Exception ex)
            {
                AutoBidShared.Logger.Error("Failed to download tender file: " + url, ex);
                return "";
            }
        }

        /// <summary>
        /// Only HTTP or HTTPS template URLs are accepted. A blank path gives an error result with
        /// empty codes, which BuildPlan records as a missing field; other paths and failed
        /// downloads give PDF_TEMPLATE_UNAVAILABLE.
        /// </summary>
        private TemplateReference ResolveTemplate(IDictionary<string, object> projectInfo, string outputDir)
        {
            IDictionary<string, object> template = GetDictionary(projectInfo, "template");
            string value = GetString(template, "bid_format_path");
            if (string.IsNullOrWhiteSpace(value))
            {
                return TemplateReference.ErrorResult("", "", "");
            }

            if (IsHttpUrl(value))
            {
                string downloaded = DownloadTemplateFile(value, outputDir);
                if (!string.IsNullOrWhiteSpace(downloaded))
                {
                    return TemplateReference.File(value, downloaded);
                }
                return TemplateReference.ErrorResult(value, "PDF_TEMPLATE_UNAVAILABLE", "PDF template download failed or response was not a valid .docx file. bid_format_path=" + value);
            }

            return TemplateReference.ErrorResult(value, "PDF_TEMPLATE_UNAVAILABLE", "PDF template must be provided as an HTTP/HTTPS bid_format_path URL.");
        }

        /// <summary>
        /// Downloads into a template_cache folder under the output folder. The URL's file name is
        /// kept when it ends in .docx, otherwise a timestamped .docx name is used. A downloaded
        /// file that fails the signature check is deleted, with delete errors ignored, and "" is
        /// returned.
        /// </summary>
        private string DownloadTemplateFile(string url, string outputDir)
        {
            try
            {
                string cacheDir = Path.Combine(outputDir, "template_cache");
                Directory.CreateDirectory(cacheDir);
                string fileName = UrlFileName(url);
                if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                {
                    fileName = "template_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".docx";
                }

                string localPath = Path.Combine(cacheDir, SanitizeFileName(fileName));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, localPath);
                }
                if (!IsLikelyDocxFile(localPath))
                {
                    try
                    {
                        File.Delete(localPath);
                    }
                    catch
                    {
                    }
                    AutoBidShared.Logger.Error("Downloaded PDF template is not a valid .docx file: " + url, null);
                    return "";
                }
                return localPath;
            }
            catch (Exception ex)
            {
                AutoBidShared.Logger.Error("Failed to download PDF template: " + url, ex);
                return "";
            }
        }

        /// <summary>
        /// A .docx file is a ZIP package, so this checks that the file has at least four bytes and
        /// begins with the ZIP "PK" signature. Any I/O error counts as not a docx.
        /// </summary>
        private static bool IsLikelyDocxFile(string path)
        {
            try
            {
                if (!File.Exists(path) || new FileInfo(path).Length < 4)
                {
                    return false;
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    return stream.ReadByte() == (int)'P' && stream.ReadByte() == (int)'K';
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first sign-rule value found under root or bid_data, in either spelling,
        /// unchanged and of any JSON type; otherwise two default company and legal-representative
        /// rules.
        /// </summary>
        private static object ResolveSignRules(IDictionary<string, object> root, IDictionary<string, object> bidData)
        {
            object value;
            if (TryGetValue(root, "sign-rule", out value) || TryGetValue(root, "sign_rule", out value) || TryGetValue(bidData, "sign-rule", out value) || TryGetValue(bidData, "sign_rule", out value))
            {
                return value;
            }
            return new string[] { "company:盖单位电子公章", "legal:盖法定代表人电子印章" };
        }

        /// <summary>
        /// A configured folder is used as given when rooted and resolved against the runtime root
        /// when relative. Otherwise the task id, or a timestamp when it is blank, names a folder
        /// under the data path's mqtt_tasks directory.
        /// </summary>
        private string ResolveOutputDir(IDictionary<string, object> root, IDictionary<string, object> bidData, string taskId)
        {
            string configured = FirstNonEmpty(
                GetString(root, "out-dir"), GetString(root, "out_dir"), GetString(root, "output_dir"),
                GetString(bidData, "out-dir"), GetString(bidData, "out_dir"), GetString(bidData, "output_dir"));
            if (!string.IsNullOrWhiteSpace(configured))
            {
                return Path.IsPathRooted(configured) ? configured : RuntimePaths.ResolveRuntimeRelativePath(_baseDir, configured);
            }

            string safeTaskId = SanitizeFileName(string.IsNullOrWhiteSpace(taskId) ? DateTime.Now.ToString("yyyyMMddHHmmssfff") : taskId);
            return RuntimePaths.GetDataPath(_baseDir, "mqtt_tasks", "task_" + safeTaskId);
        }

        /// <summary>
        /// Collects the file paths from both sub-results and the scheduled times; times still at
        /// DateTime.MinValue are written as "". Both sub-results are embedded parsed, or as raw
        /// text if they are not valid JSON.
        /// </summary>
        private string BuildSuccessJson(TaskPlan plan, string genPdfResult, string genBidResult)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["step"] = "gen_pdf_bid";
            result["success"] = true;
            result["task_id"] = plan.TaskId;
            result["company_code"] = plan.CompanyCode;
            result["source_type"] = plan.SourceType;
            // The project code is read only from the bid result, while the name falls back to the
            // PDF result.
            result["project_code"] = GetResultString(genBidResult, "project_code");
            result["project_name"] = FirstNonEmpty(GetResultString(genBidResult, "project_name"), GetResultString(genPdfResult, "project_name"));
            result["timestamp"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            result["error"] = null;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["tender_file"] = plan.TenderFile;
            data["json_file"] = GetResultDataString(genPdfResult, "json_file");
            data["docx_file"] = GetResultDataString(genPdfResult, "docx_file");
            data["pdf_file"] = GetResultDataString(genPdfResult, "pdf_file");
            data["signed_pdf"] = GetResultDataString(genBidResult, "signed_pdf");
            data["bid-file"] = GetResultDataString(genBidResult, "bid-file");
            data["clarification_scheduled_at"] = plan.ClarificationScheduledAt == DateTime.MinValue ? "" : FormatDateTime(plan.ClarificationScheduledAt);
            data["submit_scheduled_at"] = plan.SubmitScheduledAt == DateTime.MinValue ? "" : FormatDateTime(plan.SubmitScheduledAt);
            data["signin_scheduled_at"] = plan.SignInScheduledAt == DateTime.MinValue ? "" : FormatDateTime(plan.SignInScheduledAt);
            result["data"] = data;
            result["gen_pdf_result"] = TryDeserializeObject(genPdfResult);
            result["gen_bid_result"] = TryDeserializeObject(genBidResult);
            return _serializer.Serialize(result);
        }

        /// <summary>
        /// Reports the failing stage, code, message and missing fields. Sub-results are embedded
        /// only when the failing path passed them in, which lets callers see how far the chain got.
        /// </summary>
        private string BuildFailureJson(TaskPlan plan, string stage, string error, string errorMessage, string genPdfResult, string genBidResult)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["step"] = "gen_pdf_bid";
            result["success"] = false;
            result["task_id"] = plan.TaskId;
            result["company_code"] = plan.CompanyCode;
            result["source_type"] = plan.SourceType;
            result["stage"] = stage;
            result["timestamp"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            result["error"] = error;
            result["error_message"] = errorMessage ?? "";
            result["missing_fields"] = plan.MissingFields.ToArray();
            if (!string.IsNullOrWhiteSpace(genPdfResult))
            {
                result["gen_pdf_result"] = TryDeserializeObject(genPdfResult);
            }
            if (!string.IsNullOrWhiteSpace(genBidResult))
            {
                result["gen_bid_result"] = TryDeserializeObject(genBidResult);
            }
            return _serializer.Serialize(result);
        }

        /// <summary>
        /// Throws when the body parses to anything other than a JSON object, such as an array or a
        /// bare string.
        /// </summary>
        private IDictionary<string, object> DeserializeObject(string body)
        {
            IDictionary<string, object> root = _serializer.DeserializeObject(body) as IDictionary<string, object>;
            if (root == null)
            {
                throw new InvalidOperationException("MQTT task payload must be a JSON object.");
            }
            return root;
        }

        /// <summary>
        /// Returns the parsed value, or the original string when it is not valid JSON, so the
        /// embedded sub-result is never lost.
        /// </summary>
        private object TryDeserializeObject(string json)
        {
            try
            {
                return _serializer.DeserializeObject(json);
            }
            catch
            {
                return json;
            }
        }

        /// <summary>
        /// Succeeds only when "success" is a JSON boolean true. A string "true", a missing key or
        /// unparsable text all count as failure.
        /// </summary>
        private static bool IsSuccessResult(string result)
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                IDictionary<string, object> root = serializer.DeserializeObject(result) as IDictionary<string, object>;
                object value;
                return root != null && root.TryGetValue("success", out value) && value is bool && (bool)value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a top-level field of a sub-result; unparsable text or a missing key gives "".
        /// </summary>
        private static string GetResultString(string result, string key)
        {
            IDictionary<string, object> root = DeserializeResult(result);
            return GetString(root, key);
        }

        /// <summary>
        /// Reads a field from the sub-result's nested "data" object and gives "" when either level
        /// is missing.
        /// </summary>
        private static string GetResultDataString(string result, string key)
        {
            IDictionary<string, object> root = DeserializeResult(result);
            IDictionary<string, object> data = GetDictionary(root, "data");
            return GetString(data, key);
        }

        /// <summary>
        /// Returns null both for invalid JSON and for JSON that is not an object; the GetString and
        /// GetDictionary helpers treat null as empty.
        /// </summary>
        private static IDictionary<string, object> DeserializeResult(string result)
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                return serializer.DeserializeObject(result) as IDictionary<string, object>;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the key is absent or null, or when the value is not a JSON object.
        /// </summary>
        private static IDictionary<string, object> GetDictionary(IDictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary == null || !TryGetValue(dictionary, key, out value) || value == null)
            {
                return null;
            }
            return value as IDictionary<string, object>;
        }

        /// <summary>
        /// Accepts object[], which JavaScriptSerializer produces for JSON arrays, or an ArrayList.
        /// Anything else, including a single object, gives an empty array rather than null, so
        /// callers can read Length directly.
        /// </summary>
        private static object[] GetArray(IDictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary == null || !TryGetValue(dictionary, key, out value) || value == null)
            {
                return new object[0];
            }
            object[] array = value as object[];
            if (array != null)
            {
                return array;
            }
            ArrayList list = value as ArrayList;
            return list == null ? new object[0] : list.ToArray();
        }

        private static IDictionary<string, object> ResolveProjectManager(IDictionary<string, object> personnelInfo)
        {
            return GetDictionary(personnelInfo, "project_manager");
        }

        /// <summary>
        /// Skips elements that are not objects and returns the first one that is, or null for an
        /// empty or object-free array.
        /// </summary>
        private static IDictionary<string, object> FirstDictionary(object[] values)
        {
            foreach (object value in values)
            {
                IDictionary<string, object> dictionary = value as IDictionary<string, object>;
                if (dictionary != null)
                {
                    return dictionary;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the name of the first object in the array under key, or "" when there is none.
        /// </summary>
        private static string ResolveFirstEmployeeName(IDictionary<string, object> company, string key)
        {
            IDictionary<string, object> person = FirstDictionary(GetArray(company, key));
            return GetString(person, "name");
        }

        /// <summary>
        /// Prefers a title over project-name keys, searching root then project for the title.
        /// </summary>
        private static string ResolveProjectTitle(IDictionary<string, object> root, IDictionary<string, object> project)
        {
            return FirstNonEmpty(GetString(root, "title"), GetString(project, "title"), GetString(root, "project-name"), GetString(root, "project_name"));
        }

        /// <summary>
        /// Copies a "data" object from the source, or a "pdf_data" object when "data" is absent,
        /// overwriting existing keys, so explicit payload values beat the generated aliases.
        /// </summary>
        private static void MergeExplicitData(IDictionary<string, object> data, IDictionary<string, object> source)
        {
            IDictionary<string, object> explicitData = GetDictionary(source, "data");
            if (explicitData == null)
            {
                explicitData = GetDictionary(source, "pdf_data");
            }
            if (explicitData == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> pair in explicitData)
            {
                data[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Writes the same value under every key, overwriting earlier entries and turning null into
        /// "".
        /// </summary>
        private static void AddAliases(IDictionary<string, object> data, string value, params string[] keys)
        {
            foreach (string key in keys)
            {
                data[key] = value ?? "";
            }
        }

        /// <summary>
        /// Whitespace-only values count as empty, so "  " is reported as missing.
        /// </summary>
        private static void AddMissingIfEmpty(TaskPlan plan, string value, string fieldName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                plan.MissingFields.Add(fieldName);
            }
        }

        /// <summary>
        /// Non-string values are converted with the invariant culture, so a JSON number 12.5
        /// becomes "12.5" on any system locale.
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary == null || !TryGetValue(dictionary, key, out value) || value == null)
            {
                return "";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks keys up with a linear scan that ignores case, because the serializer's
        /// dictionaries compare keys exactly. If keys differ only in case, the first one in
        /// enumeration order wins.
        /// </summary>
        private static bool TryGetValue(IDictionary<string, object> dictionary, string key, out object value)
        {
            if (dictionary != null)
            {
                foreach (KeyValuePair<string, object> pair in dictionary)
                {
                    if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = pair.Value;
                        return true;
                    }
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Returns the first value that is not null or whitespace, untrimmed, or "" when all are
        /// blank.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
            return "";
        }

        /// <summary>
        /// "1" or "true" becomes the "需要" text and "0" or "false" the "不需要" text, ignoring case;
        /// any other value, including "", is returned unchanged.
        /// </summary>
        private static string FormatDeposit(string value)
        {
            if (string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
            {
                return "需要";
            }
            if (string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
            {
                return "不需要";
            }
            return value;
        }

        /// <summary>
        /// Formats an integer only when it lies in one of two open windows, the seconds range or
        /// the same range in milliseconds. For example, "1700000000" becomes local "yyyy-MM-dd
        /// HH:mm:ss" text, while "12345" or a date string is returned unchanged.
        /// </summary>
        private static string FormatDateTimeValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            long epoch;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out epoch)
                && ((epoch > 946684800L && epoch < 4102444800L) || (epoch > 946684800000L && epoch < 4102444800000L)))
            {
                try
                {
                    DateTime utcBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime localTime = epoch > 946684800000L ? utcBase.AddMilliseconds(epoch) : utcBase.AddSeconds(epoch);
                    localTime = localTime.ToLocalTime();
                    return localTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch
                {
                    return value;
                }
            }
            return value;
        }

        private static bool IsHttpUrl(string value)
        {
            return value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private static string UrlFileName(string url)
        {
            try
            {
                return Uri.UnescapeDataString(Path.GetFileName(new Uri(url).AbsolutePath));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Replaces every character the platform forbids in file names with '_' and trims the
        /// result. Blank input gives "unnamed", so the result is never empty.
        /// </summary>
        private static string SanitizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "unnamed";
            }
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(invalid, '_');
            }
            return value.Trim();
        }

        /// <summary>
        /// Mutable state passed from plan building to the sub-handlers, the scheduling step and the
        /// result JSON. String fields start as "" and dates as DateTime.MinValue, which the success
        /// JSON reads as not scheduled.
        /// </summary>
        private sealed class TaskPlan
        {
            public string TaskId = "";
            public string CompanyCode = "";
            public string SourceType = "";
            public string TenderFile = "";
            public string ProjectCode = "";
            public string ProjectName = "";
            public string ContactName = "";
            public string ContactPhone = "";
            public string CaPin = "";
            public DateTime EndTime = DateTime.MinValue;
            public DateTime ClarificationScheduledAt = DateTime.MinValue;
            public DateTime SubmitScheduledAt = DateTime.MinValue;
            public DateTime SignInScheduledAt = DateTime.MinValue;
            /// <summary>
            /// The first preflight problem code and its message; Handle reads them only after
            /// MissingFields is empty.
            /// </summary>
            public string PreflightError = "";
            public string PreflightErrorMessage = "";
            public readonly List<string> MissingFields = new List<string>();
            /// <summary>
            /// Both request dictionaries ignore key case. Handle serializes them as JSON bodies for
            /// the PDF and bid sub-handlers.
            /// </summary>
            public readonly IDictionary<string, object> GenPdfRequest = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly IDictionary<string, object> GenBidRequest = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Outcome of one tpb attempt. Retryable tells ExecuteTpbWithRetry whether another attempt
        /// may help, and Plan is the plan to report status against.
        /// </summary>
        private sealed class TpbResult
        {
            public bool Success;
            public bool Retryable;
            public TaskPlan Plan;
            public string Stage = "";
            public string Error = "";
            public string ErrorMessage = "";
            public string TenderFile = "";

            public static TpbResult Succeeded(TaskPlan plan, string tenderFile)
            {
                return new TpbResult
                {
                    Success = true,
                    Retryable = false,
                    Plan = plan,
                    TenderFile = tenderFile ?? ""
                };
            }

            /// <summary>
            /// Blank stage and error values are normalized to "download_zb" and "UNKNOWN", so a
            /// published status always has a code.
            /// </summary>
            public static TpbResult Failed(TaskPlan plan, string stage, string error, string errorMessage, bool retryable)
            {
                return new TpbResult
                {
                    Success = false,
                    Retryable = retryable,
                    Plan = plan,
                    Stage = string.IsNullOrWhiteSpace(stage) ? "download_zb" : stage,
                    Error = string.IsNullOrWhiteSpace(error) ? "UNKNOWN" : error,
                    ErrorMessage = errorMessage ?? ""
                };
            }
        }

        /// <summary>
        /// Result of template resolution. InputValue keeps the raw bid_format_path for the
        /// missing-field check, and Value holds the local file only when the download succeeded.
        /// Error is "" unless a download or scheme problem occurred.
        /// </summary>
        private sealed class TemplateReference
        {
            public readonly string InputValue;
            public readonly string Value;
            public readonly string Error;
            public readonly string ErrorMessage;

            private TemplateReference(string inputValue, string value, string error, string errorMessage)
            {
                InputValue = inputValue ?? "";
                Value = value ?? "";
                Error = error ?? "";
                ErrorMessage = errorMessage ?? "";
            }

            public static TemplateReference File(string inputValue, string value)
            {
                return new TemplateReference(inputValue, value, "", "");
            }

            public static TemplateReference ErrorResult(string inputValue, string error, string errorMessage)
            {
                return new TemplateReference(inputValue, "", error, errorMessage);
            }
        }
    }
}
