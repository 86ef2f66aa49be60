/*
 * Runs a clarification check job and returns its result as JSON. It parses the body and reads the
 * source type. Three source type codes are handed to their own regional handlers; every other code
 * goes through the Brarelia workflow, using a transaction code, a source and a CA PIN taken from
 * the payload. When a clarification is detected, that fact is written into the running job's
 * payload and the project's bid plans are cancelled. A task status may then be written to the MQTT
 * outbox. AddDetectionMetadata and PersistCombinedDetection are static so that the regional
 * handlers can reuse them.
 */
using System;
using System.Collections.Generic;
using AutoBidShared;
using AutoBidTool.Brarelia;
using System.Web.Script.Serialization;

namespace AutoBidWorker.Api
{
    internal sealed class ClarificationCheckJobHandler
    {
        private readonly string _baseDir;

        public ClarificationCheckJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        /// <summary>
        /// The public entry has no job record and an empty project id. As a result,
        /// PersistCombinedDetection returns early and no bid plans are cancelled. The data
        /// directory is resolved from the base directory.
        /// </summary>
        public string Handle(string body)
        {
            return HandleCore(body, null, "", RuntimePaths.GetDataDirectory(_baseDir));
        }

        internal string Handle(string body, string projectId, string dataDirectory)
        {
            return HandleCore(body, null, projectId, dataDirectory);
        }

        /// <summary>
        /// The project id comes from the job record, and is empty when there is no job.
        /// </summary>
        internal string Handle(string body, JobRecord currentJob, string dataDirectory)
        {
            return HandleCore(body, currentJob, currentJob == null ? "" : currentJob.ProjectId, dataDirectory);
        }

        private string HandleCore(string body, JobRecord currentJob, string projectId, string dataDirectory)
        {
            IDictionary<string, object> payload;
            try
            {
                // An unparsable body returns failure JSON with a null payload and INVALID_REQUEST.
                // That JSON carries no detection flags.
                payload = RegionalTaskDispatch.Deserialize(body);
            }
            catch (Exception ex)
            {
                return RegionalTaskDispatch.BuildFailure("clarification_check", null, "INVALID_REQUEST", ex.Message);
            }

            string sourceType;
            // A missing or invalid source type fails with the code that RequireSourceType put on
            // its exception.
            try { sourceType = RegionalTaskDispatch.RequireSourceType(payload); }
            catch (RegionalDispatchException ex) { return RegionalTaskDispatch.BuildFailure("clarification_check", payload, ex.Code, ex.Message); }
            // The comparison is ordinal, so the code must match exactly, case included. Any other
            // code falls through to the Brarelia path below.
            if (string.Equals(sourceType, "YHXEJY", StringComparison.Ordinal))
            {
                return new NorravikClarificationJobHandler(_baseDir).Handle(payload, currentJob, dataDirectory);
            }
            if (string.Equals(sourceType, "BJXEJY", StringComparison.Ordinal))
            {
                return new ValtatoClarificationJobHandler(_baseDir).Handle(payload, currentJob, dataDirectory);
            }
            if (string.Equals(sourceType, "LPXEJY", StringComparison.Ordinal))
            {
                return new SelsarixClarificationJobHandler(_baseDir).Handle(payload, currentJob, dataDirectory);
            }
            // The key order sets precedence: the first non-blank value wins. GetString matches
            // keys case-insensitively, so "ProjectCode" also matches the last key. The result is
            // an empty string when no key is present.
            string transactionCode = FirstNonEmpty(
                GetString(payload, "transaction_code"),
                GetString(payload, "transaction-code"),
                GetString(payload, "project_code"),
                GetString(payload, "project-code"),
                GetString(payload, "projectCode"));
            // The source defaults to "all" when neither key holds a non-blank value.
            string source = FirstNonEmpty(
                GetString(payload, "source"),
                GetString(payload, "project_source"),
                "all");
            string caPin = FirstNonEmpty(
                GetString(payload, "ca_pin"),
                GetString(payload, "ca-pin"));
            // The configured Brarelia signing PIN is used only when the payload gives no PIN.
            if (string.IsNullOrWhiteSpace(caPin))
            {
                caPin = CaClientOptions.GetBrareliaSigningPin(_baseDir);
            }

            var workflow = new BrareliaClarificationWorkflow(_baseDir);
            ClarificationCheckResult result = workflow.Check(
                transactionCode,
                caPin,
                source);

            // A null or failed result counts as not completed, which forces detected to false.
            bool detectionCompleted = result != null && result.Ok;
            bool detected = detectionCompleted && result.HasClarificationFile;
            // Persisting runs before cancelling. If persisting throws, the cancel is skipped and
            // the catch below turns the result into a failure.
            try
            {
                PersistCombinedDetection(payload, currentJob, dataDirectory, detected);
                CancelProjectPlansIfClarificationFound(dataDirectory, projectId, result);
            }
            catch (Exception ex)
            {
                AutoBidShared.Logger.Error("Failed to cancel project bid plans after clarification was found. ProjectId=" + projectId, ex);
                result.Ok = false;
                result.Error = "CANCEL_SCHEDULED_JOBS_FAILED";
                result.Message = "Clarification was found, but scheduled bid tasks could not be cancelled: " + ex.Message;
            }
            // The status is written unless suppress_clarification_status is "1" or "true" (any
            // case).
            if (!ShouldSuppressStatus(payload))
            {
                PublishTaskStatus(payload, result);
            }

            // Example: Ok with a clarification file gives completed=true and detected=true. A
            // failed result gives false and false.
            return AddDetectionMetadata(ToJson(result), detectionCompleted, detected);
        }

        /// <summary>
        /// Returns the number of bid plans cancelled, with reason code CLARIFICATION_FOUND. It
        /// returns 0 without touching the database when the result is null, not Ok, has no
        /// clarification file, or the project id is blank.
        /// </summary>
        internal static int CancelProjectPlansIfClarificationFound(string dataDirectory, string projectId, ClarificationCheckResult result)
        {
            if (result == null || !result.Ok || !result.HasClarificationFile || string.IsNullOrWhiteSpace(projectId))
            {
                return 0;
            }

            int cancelled = JobDatabase.CancelProjectBidPlans(
                dataDirectory,
                projectId,
                "CLARIFICATION_FOUND",
                "Cancelled because a clarification file was found for the project.");
            AutoBidShared.Logger.Info("Clarification found; cancelled project bid plans. ProjectId=" + projectId + ", Count=" + cancelled);
            return cancelled;
        }

        /// <summary>
        /// Nothing is written unless both task_id and company_code are present. The reason is
        /// CLARIFICATION_FOUND or CLARIFICATION_NOT_FOUND on success, and result.Error on failure.
        /// </summary>
        private void PublishTaskStatus(IDictionary<string, object> payload, ClarificationCheckResult result)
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
                result.Ok ? "SUCCEEDED" : "FAILED",
                result.Ok
                    ? (result.HasClarificationFile ? "CLARIFICATION_FOUND" : "CLARIFICATION_NOT_FOUND")
                    : result.Error,
                result.Message);
        }

        /// <summary>
        /// On failure, hasclarification is false and the error falls back to "UNKNOWN" when blank;
        /// the result block is added only on success. The timestamp has no time zone offset.
        /// </summary>
        internal static string ToJson(ClarificationCheckResult result)
        {
            var serializer = new JavaScriptSerializer();
            var data = new Dictionary<string, object>();
            data["step"] = "clarification_check";
            data["success"] = result.Ok;
            data["hasclarification"] = result.Ok && result.HasClarificationFile;
            data["timestamp"] = result.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss");
            data["error"] = result.Ok ? null : (string.IsNullOrWhiteSpace(result.Error) ? "UNKNOWN" : result.Error);

            if (result.Ok)
            {
                data["result"] = BuildResultData(result);
            }

            return serializer.Serialize(data);
        }

        /// <summary>
        /// Re-parses the JSON and adds two flags. Detected is reported true only when completed is
        /// also true. JSON that is not an object, or that fails to parse, is returned unchanged.
        /// MaxJsonLength is raised so that large bodies pass the serializer's length limit.
        /// </summary>
        internal static string AddDetectionMetadata(string json, bool completed, bool detected)
        {
            try
            {
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var value = serializer.DeserializeObject(json) as IDictionary<string, object>;
                if (value == null)
                {
                    return json;
                }
                value["clarification_detection_completed"] = completed;
                value["clarification_detected"] = completed && detected;
                return serializer.Serialize(value);
            }
            catch
            {
                return json;
            }
        }

        /// <summary>
        /// Only "1" or a case-insensitive "true" suppresses the status; any other value, or a
        /// missing key, does not.
        /// </summary>
        internal static bool ShouldSuppressStatus(IDictionary<string, object> payload)
        {
            string value = GetString(payload, "suppress_clarification_status");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Acts only when a clarification was detected, the job has an id, a data directory is
        /// given, and the job payload has clarification_before_signin set true. It marks the state
        /// as found, sets defer_failure_status to false (the key ValtatoOpeningJobHandler.Deferred
        /// reads), and stamps the local time. The payload is updated both in memory and in the
        /// database. Any failure, including a payload that is not valid JSON, is rethrown as
        /// InvalidOperationException.
        /// </summary>
        internal static void PersistCombinedDetection(
            IDictionary<string, object> payload,
            JobRecord currentJob,
            string dataDirectory,
            bool detected)
        {
            if (!detected || currentJob == null || string.IsNullOrWhiteSpace(currentJob.Id)
                || string.IsNullOrWhiteSpace(dataDirectory))
            {
                return;
            }
            try
            {
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var value = serializer.DeserializeObject(currentJob.PayloadJson) as IDictionary<string, object>;
                if (value == null || !IsTrueValue(value, "clarification_before_signin"))
                {
                    return;
                }
                value["clarification_state"] = "found";
                value["defer_failure_status"] = false;
                value["clarification_detected_at"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                string updatedPayload = serializer.Serialize(value);
                currentJob.PayloadJson = updatedPayload;
                JobDatabase.UpdateRunningPayload(dataDirectory, currentJob.Id, updatedPayload);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Clarification was detected, but the combined sign-in block state could not be persisted.",
                    ex);
            }
        }

        private static bool IsTrueValue(IDictionary<string, object> payload, string key)
        {
            string value = GetString(payload, key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static IDictionary<string, object> BuildResultData(ClarificationCheckResult result)
        {
            var data = new Dictionary<string, object>();
            data["transaction_code"] = result.TransactionCode ?? "";
            data["project_id"] = result.ProjectId ?? "";
            data["project_source"] = result.ProjectSource ?? "all";
            data["matched_project_sources"] = result.MatchedProjectSources;
            data["has_clarification_file"] = result.HasClarificationFile;
            return data;
        }

        /// <summary>
        /// Does a linear, case-insensitive key search and returns the first match. A missing key or
        /// null value gives "". Values are converted and trimmed, so a JSON true becomes "True";
        /// that is why the callers compare "true" ignoring case.
        /// </summary>
        private static string GetString(IDictionary<string, object> values, string key)
        {
            if (values == null)
            {
                return "";
            }
            foreach (KeyValuePair<string, object> item in values)
            {
                if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Value == null ? "" : Convert.ToString(item.Value).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the first non-blank value, trimmed, or "" when every value is blank.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }
            return "";
        }
    }
}
