/*
 * Runs a sign_in job: it parses the JSON body, requires a source type, and then either signs in
 * directly or first runs a clarification check whose outcome decides whether sign-in goes ahead.
 * Sign-in goes to one of three regional handlers by exact source type, or otherwise to the
 * Brarelia workflow, whose result becomes JSON and a published task status. The combined path
 * keeps its progress in the payload fields clarification_state and clarification_attempt, writes
 * them back to the job, and publishes clarification_check statuses. A failed check either returns
 * a retry-required result with the attempt raised, or records a skip and signs in anyway.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AutoBidShared;
using AutoBidTool.Brarelia;

namespace AutoBidWorker.Api
{
    internal sealed class SignInJobHandler
    {
        /// <summary>
        /// These codes are returned in results or published as clarification_check status codes.
        /// The retry-required code marks a combined run that stopped so that the check can be tried
        /// again.
        /// </summary>
        internal const string ClarificationRetryRequiredCode = "CLARIFICATION_CHECK_RETRY_REQUIRED";
        internal const string ClarificationRetryScheduledCode = "CLARIFICATION_CHECK_RETRY_SCHEDULED";
        internal const string ClarificationSkippedAfterRetriesCode = "CLARIFICATION_CHECK_SKIPPED_AFTER_RETRIES";
        internal const string ClarificationSkippedForDeadlineCode = "CLARIFICATION_CHECK_SKIPPED_FOR_DEADLINE";
        internal const string ClarificationDeadlineInvalidCode = "CLARIFICATION_CHECK_DEADLINE_INVALID";
        internal const string ClarificationCleanupInterruptedCode = "CLARIFICATION_CLEANUP_INTERRUPTED";
        /// <summary>
        /// This is the cap on clarification attempts, counting the first one. The retry message
        /// text has its own literal 3, so the two must change together.
        /// </summary>
        private const int MaxClarificationAttempts = 3;
        private readonly string _baseDir;
        /// <summary>
        /// Test hook: when set, it receives the serialized clarification payload in place of a real
        /// ClarificationCheckJobHandler and must return that handler's JSON result.
        /// </summary>
        internal Func<string, string> ClarificationExecutorForTests;
        /// <summary>
        /// Test hook: when set, it receives the sign-in body and its return value is used as the
        /// sign-in result. This skips regional dispatch, the Brarelia workflow and sign-in status
        /// publishing.
        /// </summary>
        internal Func<string, string> SignInExecutorForTests;

        public SignInJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        /// <summary>
        /// This entry point passes no job record, so payload changes are never written to the job
        /// database. Only the data directory is taken from the base directory.
        /// </summary>
        public string Handle(string body)
        {
            return Handle(body, null, RuntimePaths.GetDataDirectory(_baseDir));
        }

        /// <summary>
        /// Failures before dispatch come back as sign_in failure JSON, not as exceptions. The
        /// clarification_before_signin flag is read through GetBoolean, so only "true" (in any
        /// case, including a JSON true) or "1" selects the combined path.
        /// </summary>
        internal string Handle(string body, JobRecord currentJob, string dataDirectory)
        {
            IDictionary<string, object> payload;
            try
            {
                payload = RegionalTaskDispatch.Deserialize(body);
            }
            catch (Exception ex)
            {
                return RegionalTaskDispatch.BuildFailure("sign_in", null, "INVALID_REQUEST", ex.Message);
            }

            string sourceType;
            try
            {
                sourceType = RegionalTaskDispatch.RequireSourceType(payload);
            }
            catch (RegionalDispatchException ex)
            {
                return RegionalTaskDispatch.BuildFailure("sign_in", payload, ex.Code, ex.Message);
            }

            if (GetBoolean(payload, "clarification_before_signin"))
            {
                return HandleCombined(payload, sourceType, currentJob, dataDirectory);
            }
            return HandleSignInOnly(payload, body, sourceType, currentJob, dataDirectory);
        }

        private string HandleCombined(
            IDictionary<string, object> payload,
            string sourceType,
            JobRecord currentJob,
            string dataDirectory)
        {
            // A missing or blank state counts as pending. Only found and pending do work here. Any
            // other value, such as not_found or skipped_after_failures from an earlier run, goes
            // straight to sign-in below.
            string state = FirstNonEmpty(GetString(payload, "clarification_state"), "pending");
            // A found state on entry means an earlier run already recorded a clarification for
            // this payload. Sign-in stays blocked, and the stored defer_failure_status flag is
            // cleared before the failure is reported.
            if (string.Equals(state, "found", StringComparison.OrdinalIgnoreCase))
            {
                payload["defer_failure_status"] = false;
                PersistPayload(payload, currentJob, dataDirectory);
                PublishClarification(
                    payload,
                    "FAILED",
                    ClarificationCleanupInterruptedCode,
                    "任务恢复时发现澄清清理未确认完成，已阻止签到，请人工复核响应文件状态。");
                return Serialize(new Dictionary<string, object>
                {
                    { "step", "sign_in" },
                    { "success", false },
                    { "error", ClarificationCleanupInterruptedCode },
                    { "error_message", "Clarification cleanup completion was not confirmed before recovery." },
                    { "hasclarification", true },
                    { "sign_in_skipped", true },
                    { "clarification_state", "found" },
                });
            }

            if (string.Equals(state, "pending", StringComparison.OrdinalIgnoreCase))
            {
                // A missing value, a non-numeric value or a value below 1 all become 1; for
                // example, "0" or "-2" gives attempt 1.
                int attempt = Math.Max(1, GetInteger(payload, "clarification_attempt", 1));
                // The check runs on a case-insensitive copy of the payload, so the suppress flag
                // set next never reaches the stored payload.
                Dictionary<string, object> standaloneClarificationPayload =
                    new Dictionary<string, object>(
                        payload,
                        StringComparer.OrdinalIgnoreCase);
                standaloneClarificationPayload["suppress_clarification_status"] = true;
                string standaloneClarificationJson = new System.Web.Script.Serialization.JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Serialize(standaloneClarificationPayload);
                // A reply that is not a JSON object gives null here. GetBoolean then reads every
                // flag as false, so the run is handled as a failed check.
                IDictionary<string, object> clarificationResult = TryDeserializeObject(
                    ClarificationExecutorForTests == null
                        ? new ClarificationCheckJobHandler(_baseDir).Handle(
                            standaloneClarificationJson,
                            currentJob,
                            dataDirectory)
                        : ClarificationExecutorForTests(standaloneClarificationJson));
                bool success = GetBoolean(clarificationResult, "success");
                bool detectionCompleted = GetBoolean(clarificationResult, "clarification_detection_completed");
                // A detection counts only when the result also reports detection as completed. The
                // state is persisted as found before anything is published, so any later run of
                // this payload takes the blocking branch at the top.
                if (detectionCompleted && GetBoolean(clarificationResult, "clarification_detected"))
                {
                    payload["clarification_state"] = "found";
                    payload["clarification_attempt"] = attempt;
                    payload["defer_failure_status"] = false;
                    PersistPayload(payload, currentJob, dataDirectory);
                    string foundCode = FirstNonEmpty(
                        GetString(clarificationResult, "code"),
                        RegionalClarificationCode(sourceType, found: true));
                    // A successful result with a detection means cleanup finished. The result then
                    // reports success true with sign-in skipped.
                    if (success)
                    {
                        PublishClarification(
                            payload,
                            "SUCCEEDED",
                            foundCode,
                            "发现澄清文件，已完成当前地区清理并跳过签到。");
                        return BuildClarificationFoundResult(
                            payload, sourceType, attempt, foundCode, clarificationResult);
                    }

                    // This is a detection without success. The clarification handler's own error
                    // fields are reused, and its result is relabeled as a sign_in step and
                    // returned.
                    string cleanupCode = FirstNonEmpty(
                        GetString(clarificationResult, "error"),
                        "CLARIFICATION_CLEANUP_FAILED");
                    string cleanupMessage = FirstNonEmpty(
                        GetString(clarificationResult, "error_message"),
                        "已发现澄清文件，但响应文件清理或后续任务取消失败；签到已阻止。");
                    PublishClarification(
                        payload,
                        "FAILED",
                        cleanupCode,
                        cleanupMessage);
                    clarificationResult["step"] = "sign_in";
                    clarificationResult["hasclarification"] = true;
                    clarificationResult["sign_in_skipped"] = true;
                    clarificationResult["clarification_state"] = "found";
                    return Serialize(clarificationResult);
                }
                // The check completed and found nothing, so not_found is recorded and published,
                // and control falls through to sign-in below.
                if (success && detectionCompleted)
                {
                    payload["clarification_state"] = "not_found";
                    payload["clarification_attempt"] = attempt;
                    PersistPayload(payload, currentJob, dataDirectory);
                    PublishClarification(
                        payload,
                        "SUCCEEDED",
                        FirstNonEmpty(
                            GetString(clarificationResult, "code"),
                            RegionalClarificationCode(sourceType, found: false)),
                        "未发现澄清文件，继续执行签到。");
                }
                else
                {
                    // The check failed or did not complete. The next attempt time is now plus 10
                    // minutes, the same interval the retry message quotes.
                    DateTime endTime;
                    DateTime now = DateTime.Now;
                    DateTime nextAttemptTime = now.AddMinutes(10);
                    // Without a parseable end_time the retry decision cannot be made, so sign-in
                    // is blocked outright and no retry is offered.
                    if (!TryGetDateTime(payload, "end_time", out endTime))
                    {
                        payload["defer_failure_status"] = false;
                        PersistPayload(payload, currentJob, dataDirectory);
                        PublishClarification(
                            payload,
                            "FAILED",
                            ClarificationDeadlineInvalidCode,
                            "组合签到任务缺少有效截止时间，已阻止签到。");
                        return Serialize(new Dictionary<string, object>
                        {
                            { "step", "sign_in" },
                            { "success", false },
                            { "error", ClarificationDeadlineInvalidCode },
                            { "error_message", "Combined sign-in requires a valid end_time." },
                        });
                    }
                    // A retry needs 5 seconds of margin after the next attempt. Example: now 09:00
                    // and end_time 09:20 gives 09:10:05 < 09:20, so attempt 1 or 2 retries; with
                    // end_time 09:10:04 the test fails and the run skips for the deadline.
                    bool canRetryBeforeDeadline = nextAttemptTime.AddSeconds(5) < endTime;
                    if (attempt < MaxClarificationAttempts && canRetryBeforeDeadline)
                    {
                        // The raised attempt goes only to the in-memory job payload through
                        // SetPayload; the database row is not updated on this path. Nothing here
                        // waits or schedules anything; the caller gets a retry-required result.
                        payload["clarification_attempt"] = attempt + 1;
                        payload["clarification_state"] = "pending";
                        payload["clarification_last_error"] = FirstNonEmpty(
                            GetString(clarificationResult, "error"),
                            "CLARIFICATION_CHECK_FAILED");
                        payload["clarification_last_error_message"] = GetString(clarificationResult, "error_message");
                        SetPayload(currentJob, payload);
                        PublishClarification(
                            payload,
                            "RUNNING",
                            ClarificationRetryScheduledCode,
                            "澄清文件检查失败，将在 10 分钟后进行第 " + (attempt + 1) + "/3 次尝试。");
                        return BuildClarificationRetryResult(payload, attempt, clarificationResult);
                    }

                    // A failure on attempt 3 gives the after-retries code, and an earlier attempt
                    // stopped by the deadline gives the deadline code. In both cases the skip is
                    // persisted and sign-in still runs.
                    string skipCode = attempt >= MaxClarificationAttempts
                        ? ClarificationSkippedAfterRetriesCode
                        : ClarificationSkippedForDeadlineCode;
                    payload["clarification_state"] = "skipped_after_failures";
                    payload["clarification_attempt"] = attempt;
                    payload["clarification_skip_code"] = skipCode;
                    payload["clarification_last_error"] = FirstNonEmpty(
                        GetString(clarificationResult, "error"),
                        "CLARIFICATION_CHECK_FAILED");
                    payload["clarification_last_error_message"] = GetString(clarificationResult, "error_message");
                    PersistPayload(payload, currentJob, dataDirectory);
                    PublishClarification(
                        payload,
                        "FAILED",
                        skipCode,
                        skipCode == ClarificationSkippedAfterRetriesCode
                            ? "澄清文件检查连续失败 3 次，已跳过检查并继续签到。"
                            : "下一次澄清检查将达到或超过截止时间，已提前跳过并继续签到。");
                }
            }

            // Sign-in receives the payload with the clarification fields updated above, not the
            // original body. As a result, status publishing reads the current flags.
            string normalizedPayloadJson = new System.Web.Script.Serialization.JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            }.Serialize(payload);
            string result = HandleSignInOnly(payload, normalizedPayloadJson, sourceType, currentJob, dataDirectory);
            // The combined metadata is added even when the sign-in result comes from the test hook
            // or from a regional handler.
            return AddCombinedMetadata(result, payload);
        }

        private string HandleSignInOnly(
            IDictionary<string, object> payload,
            string body,
            string sourceType,
            JobRecord currentJob,
            string dataDirectory)
        {
            if (SignInExecutorForTests != null)
            {
                return SignInExecutorForTests(body);
            }

            // Source types are matched case-sensitively. These three hand the already parsed
            // payload to their own handlers and return the result unchanged; this method publishes
            // no status for them.
            if (string.Equals(sourceType, "YHXEJY", StringComparison.Ordinal))
            {
                return new NorravikOpeningJobHandler(_baseDir).Handle(payload, currentJob, dataDirectory);
            }
            if (string.Equals(sourceType, "BJXEJY", StringComparison.Ordinal))
            {
                return new ValtatoOpeningJobHandler(_baseDir).Handle(payload, currentJob, dataDirectory);
            }
            if (string.Equals(sourceType, "LPXEJY", StringComparison.Ordinal))
            {
                return new SelsarixOpeningJobHandler(_baseDir).Handle(payload, currentJob, dataDirectory);
            }

            // The result starts as a failure, so an exception thrown before the workflow returns
            // still yields a failed result.
            SignInResult result = new SignInResult { Success = false };
            try
            {
                AutoBidTool.Brarelia.Logger.Init(_baseDir);
                SignInRequest request = ParseRequest(body);
                // A blank CaPin is filled from the configured signing PIN before Validate runs, so
                // validation sees the filled value.
                if (string.IsNullOrWhiteSpace(request.CaPin))
                {
                    request.CaPin = CaClientOptions.GetBrareliaSigningPin(_baseDir);
                }
                request.Validate();

                BrareliaSignInWorkflow workflow = new BrareliaSignInWorkflow(_baseDir);
                result = workflow.SignIn(request);
            }
            catch (SignInException ex)
            {
                // The project code is read again from the raw body because the request itself may
                // never have parsed.
                result.ProjectCode = TryProjectCode(body);
                result.Error = ex.Code;
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("sign_in failed. Code=" + ex.Code + ", Message=" + ex.Message, ex);
            }
            catch (Exception ex)
            {
                result.ProjectCode = TryProjectCode(body);
                // Any other exception is reported as UNKNOWN, carrying its message.
                result.Error = "UNKNOWN";
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("sign_in failed with unknown error.", ex);
            }

            // The status is published before the JSON is returned, for success and failure alike.
            PublishTaskStatus(body, result);
            return ToJson(result);
        }

        /// <summary>
        /// This always updates the job's in-memory payload. The database write also needs a job
        /// with a non-blank id and a non-blank data directory.
        /// </summary>
        private void PersistPayload(
            IDictionary<string, object> payload,
            JobRecord currentJob,
            string dataDirectory)
        {
            string payloadJson = SetPayload(currentJob, payload);
            if (currentJob != null &&
                !string.IsNullOrWhiteSpace(currentJob.Id) &&
                !string.IsNullOrWhiteSpace(dataDirectory))
            {
                JobDatabase.UpdateRunningPayload(dataDirectory, currentJob.Id, payloadJson);
            }
        }

        /// <summary>
        /// The payload is serialized once, stored on the job when there is one, and the JSON is
        /// returned either way so the caller can reuse it.
        /// </summary>
        private static string SetPayload(JobRecord currentJob, IDictionary<string, object> payload)
        {
            string payloadJson = new System.Web.Script.Serialization.JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            }.Serialize(payload);
            if (currentJob != null)
            {
                currentJob.PayloadJson = payloadJson;
            }
            return payloadJson;
        }

        /// <summary>
        /// Statuses are published under the clarification_check step. When task_id or company_code
        /// is blank, the status is silently dropped.
        /// </summary>
        private void PublishClarification(
            IDictionary<string, object> payload,
            string status,
            string code,
            string message)
        {
            string taskId = GetString(payload, "task_id");
            string companyCode = GetString(payload, "company_code");
            if (string.IsNullOrWhiteSpace(taskId) || string.IsNullOrWhiteSpace(companyCode))
            {
                return;
            }
            MqttTaskStatusOutbox.WriteTaskStatus(
                _baseDir,
                taskId,
                companyCode,
                "clarification_check",
                status,
                code,
                message);
        }

        /// <summary>
        /// This is the result for a check that will be retried: success false with the
        /// retry-required code, reporting the attempt that just failed rather than the next one.
        /// </summary>
        private static string BuildClarificationRetryResult(
            IDictionary<string, object> payload,
            int attempt,
            IDictionary<string, object> clarificationResult)
        {
            return Serialize(new Dictionary<string, object>
            {
                { "step", "sign_in" },
                { "success", false },
                { "error", ClarificationRetryRequiredCode },
                { "error_message", "Clarification check failed and was scheduled for retry." },
                { "clarification_attempt", attempt },
                { "clarification_error", GetString(clarificationResult, "error") },
                { "clarification_error_message", GetString(clarificationResult, "error_message") },
                { "task_id", GetString(payload, "task_id") },
                { "company_code", GetString(payload, "company_code") },
            });
        }

        /// <summary>
        /// The result reports success true even though sign-in was skipped. project_code takes the
        /// first non-blank value of four payload keys, and the raw clarification result is nested,
        /// or an empty object when it is null.
        /// </summary>
        private static string BuildClarificationFoundResult(
            IDictionary<string, object> payload,
            string sourceType,
            int attempt,
            string code,
            IDictionary<string, object> clarificationResult)
        {
            Dictionary<string, object> response = new Dictionary<string, object>();
            response.Add("step", "sign_in");
            response.Add("success", true);
            response.Add("source_type", sourceType);
            response.Add("task_id", GetString(payload, "task_id"));
            response.Add("company_code", GetString(payload, "company_code"));
            response.Add("project_code", FirstNonEmpty(
                GetString(payload, "transaction_code"),
                GetString(payload, "project-code"),
                GetString(payload, "projectCode"),
                GetString(payload, "source_project_id")));
            response.Add("timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            response.Add("code", code);
            response.Add("error", null);
            response.Add("hasclarification", true);
            response.Add("sign_in_skipped", true);
            response.Add("clarification_attempts", attempt);
            response.Add("clarification_result", clarificationResult ?? new Dictionary<string, object>());
            return Serialize(response);
        }

        /// <summary>
        /// Adds clarification fields to a sign-in result, and returns a non-object result
        /// unchanged. hasclarification is set to false only for not_found; for skipped states it
        /// keeps whatever value the sign-in result had.
        /// </summary>
        private static string AddCombinedMetadata(string json, IDictionary<string, object> payload)
        {
            IDictionary<string, object> response = TryDeserializeObject(json);
            if (response == null)
            {
                return json;
            }
            string state = GetString(payload, "clarification_state");
            if (string.Equals(state, "not_found", StringComparison.OrdinalIgnoreCase))
            {
                response["hasclarification"] = false;
            }
            response["sign_in_skipped"] = false;
            response["clarification_state"] = state;
            response["clarification_attempts"] = GetInteger(payload, "clarification_attempt", 1);
            return Serialize(response);
        }

        /// <summary>
        /// Supplies the default found and not-found codes per source type, used when the
        /// clarification result carries no code of its own. Unknown source types get the generic
        /// codes.
        /// </summary>
        private static string RegionalClarificationCode(string sourceType, bool found)
        {
            if (string.Equals(sourceType, "YHXEJY", StringComparison.Ordinal))
            {
                return found
                    ? "CLARIFICATION_FOUND_RESPONSE_DELETED"
                    : "CLARIFICATION_NOT_FOUND";
            }
            if (string.Equals(sourceType, "BJXEJY", StringComparison.Ordinal))
            {
                return found ? "BJ_CLARIFICATION_WITHDRAWN" : "BJ_CLARIFICATION_NOT_FOUND";
            }
            if (string.Equals(sourceType, "LPXEJY", StringComparison.Ordinal))
            {
                return found
                    ? "LP_CLARIFICATION_FOUND_RESPONSE_DELETED"
                    : "LP_CLARIFICATION_NOT_FOUND";
            }
            return found ? "CLARIFICATION_FOUND" : "CLARIFICATION_NOT_FOUND";
        }

        private static string Serialize(object value)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            }.Serialize(value);
        }

        /// <summary>
        /// A blank body or non-object JSON, such as an array, becomes INVALID_JSON. A
        /// SignInException from FromDictionary is rethrown as it is so its code survives, and any
        /// other parse error is wrapped.
        /// </summary>
        private static SignInRequest ParseRequest(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                throw new SignInException("INVALID_JSON", "Request body is empty.");
            }

            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer =
                    new System.Web.Script.Serialization.JavaScriptSerializer();
                IDictionary<string, object> root = serializer.DeserializeObject(body) as IDictionary<string, object>;
                if (root == null)
                {
                    throw new SignInException("INVALID_JSON", "JSON body must be an object.");
                }
                return SignInRequest.FromDictionary(root);
            }
            catch (SignInException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SignInException("INVALID_JSON", "Invalid JSON body.", ex);
            }
        }

        /// <summary>
        /// Makes a best-effort lookup of "project-code" through TryGetValue, not through
        /// GetString's case-insensitive scan. Any failure returns an empty string.
        /// </summary>
        private static string TryProjectCode(string body)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer =
                    new System.Web.Script.Serialization.JavaScriptSerializer();
                IDictionary<string, object> root = serializer.DeserializeObject(body) as IDictionary<string, object>;
                object value;
                if (root != null && root.TryGetValue("project-code", out value) && value != null)
                {
                    return Convert.ToString(value);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// The JSON is built by hand with a fixed key order. On success, error is a JSON null and
        /// error_message is empty; on failure, a blank Error becomes "UNKNOWN".
        /// </summary>
        private static string ToJson(SignInResult result)
        {
            string error = result.Success ? "null" : Quote(string.IsNullOrWhiteSpace(result.Error) ? "UNKNOWN" : result.Error);
            return "{" +
                "\"step\":\"sign_in\"," +
                "\"success\":" + (result.Success ? "true" : "false") + "," +
                "\"project_code\":" + Quote(result.ProjectCode) + "," +
                "\"project_name\":" + Quote(result.ProjectName) + "," +
                "\"timestamp\":" + Quote(result.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss")) + "," +
                "\"error\":" + error + "," +
                "\"error_message\":" + Quote(result.Success ? "" : result.ErrorMessage) +
                "}";
        }

        /// <summary>
        /// A failure is held back when the body sets defer_failure_status, while a success always
        /// publishes. A missing task_id or company_code drops the status under the signin step.
        /// </summary>
        private void PublishTaskStatus(string body, SignInResult result)
        {
            IDictionary<string, object> payload = TryDeserializeObject(body);
            if (!result.Success && GetBoolean(payload, "defer_failure_status"))
            {
                return;
            }
            string taskId = GetString(payload, "task_id");
            string companyCode = GetString(payload, "company_code");
            if (string.IsNullOrWhiteSpace(taskId) || string.IsNullOrWhiteSpace(companyCode))
            {
                return;
            }

            string status = result.Success
                ? "SUCCEEDED"
                : "FAILED";
            string code = result.Success
                ? "SIGNIN_SUCCEEDED"
                : FirstNonEmpty(result.Error, "UNKNOWN");
            string message = result.Success
                ? "签到成功"
                : FirstNonEmpty(result.ErrorMessage, "Sign-in failed.");
            MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, "signin", status, code, message);
        }

        /// <summary>
        /// Convert.ToString turns a JSON true into "True", so the case-insensitive compare accepts
        /// it. "1" also counts; everything else, including a missing key, is false.
        /// </summary>
        private static bool GetBoolean(IDictionary<string, object> dictionary, string key)
        {
            string value = GetString(dictionary, key);
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        /// <summary>
        /// Parses an integer in the invariant culture. Missing, non-integer or out-of-range text
        /// returns the fallback; for example, "2" gives 2 but "2.0" gives the fallback.
        /// </summary>
        private static int GetInteger(
            IDictionary<string, object> dictionary,
            string key,
            int fallback)
        {
            int parsed;
            return int.TryParse(
                GetString(dictionary, key),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out parsed)
                ? parsed
                : fallback;
        }

        /// <summary>
        /// Tries the invariant culture first and then the current culture. AssumeLocal treats a
        /// value without an offset as local time, matching the DateTime.Now it is compared with.
        /// Blank text fails both attempts.
        /// </summary>
        private static bool TryGetDateTime(
            IDictionary<string, object> dictionary,
            string key,
            out DateTime value)
        {
            value = DateTime.MinValue;
            string text = GetString(dictionary, key);
            return DateTime.TryParse(
                       text,
                       CultureInfo.InvariantCulture,
                       DateTimeStyles.AssumeLocal,
                       out value)
                || DateTime.TryParse(
                    text,
                    CultureInfo.CurrentCulture,
                    DateTimeStyles.AssumeLocal,
                    out value);
        }

        private static IDictionary<string, object> TryDeserializeObject(string body)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer =
                    new System.Web.Script.Serialization.JavaScriptSerializer();
                return serializer.DeserializeObject(body) as IDictionary<string, object>;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Scans the keys linearly and case-insensitively, and the first matching key wins. A
        /// missing key, a null value and a null dictionary all give an empty string.
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            if (dictionary == null)
            {
                return "";
            }
            foreach (KeyValuePair<string, object> pair in dictionary)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    object value = pair.Value;
                    return value == null ? "" : Convert.ToString(value);
                }
            }
            return "";
        }

        /// <summary>
        /// Whitespace-only strings count as empty, and with no usable value the result is an empty
        /// string.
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
        /// Backslash is escaped first so the later escapes are not doubled, then quotes, CR and LF
        /// are escaped. A null value becomes an empty JSON string.
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null)
            {
                value = "";
            }
            return "\"" + value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n") + "\"";
        }
    }
}
