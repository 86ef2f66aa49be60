using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidService
{
    internal sealed class MqttTaskSubmissionResult
    {
        public bool Success;
        public string ErrorCode;
        public string ErrorMessage;
        public string JobId;
        public string Step;

        public static MqttTaskSubmissionResult Queued(string jobId, string step)
        {
            return new MqttTaskSubmissionResult { Success = true, ErrorCode = "", ErrorMessage = "", JobId = jobId, Step = step };
        }

        public static MqttTaskSubmissionResult Rejected(string step, string errorCode, string errorMessage)
        {
            return new MqttTaskSubmissionResult { Success = false, ErrorCode = errorCode, ErrorMessage = errorMessage, JobId = "", Step = step };
        }
    }

    /// <summary>
    /// Turns an accepted task-ready message into a job row of autobid.db, in the
    /// form the worker's handlers read: job type from step/task_type (a new task
    /// without a step is a gen_pdf_bid, whose handler plans the submit / sign-in /
    /// clarification follow-ups), source_type checked against the enabled regions,
    /// end_time checked, and company operations put through the company gate.
    /// </summary>
    internal sealed class MqttTaskReadyJobSubmitter
    {
        private readonly string _baseDir;

        public MqttTaskReadyJobSubmitter(string baseDir)
        {
            _baseDir = baseDir;
        }

        public MqttTaskSubmissionResult Submit(string payloadText)
        {
            IDictionary<string, object> payload = Parse(payloadText);
            string statusStep = ResolveStatusStep(payloadText);
            if (payload == null)
            {
                return MqttTaskSubmissionResult.Rejected(statusStep, "INVALID_JSON", "MQTT task payload is not a valid JSON object.");
            }

            string taskId = GetString(payload, "task_id");
            string jobType = ResolveJobType(payload);
            if (jobType.Length == 0)
            {
                return MqttTaskSubmissionResult.Rejected(statusStep, "UNSUPPORTED_STEP",
                    "MQTT task step is not supported: " + RawStep(payload));
            }

            string dataDirectory = RuntimePaths.GetDataDirectory(_baseDir);
            if (IsRegionalJob(jobType))
            {
                string sourceType = ReadSourceType(payload);
                if (sourceType.Length == 0)
                {
                    return MqttTaskSubmissionResult.Rejected(statusStep, "SOURCE_TYPE_REQUIRED", "MQTT task payload is missing source_type.");
                }
                if (!RegionalCaSettingsManager.IsKnown(sourceType))
                {
                    return MqttTaskSubmissionResult.Rejected(statusStep, "SOURCE_TYPE_UNSUPPORTED", "Unsupported source_type: " + sourceType);
                }
                string reason;
                if (!new RegionalCaSettingsManager(dataDirectory).CanProcess(sourceType, out reason))
                {
                    return MqttTaskSubmissionResult.Rejected(statusStep, "REGION_DISABLED", reason);
                }
            }

            DateTime now = DateTime.Now;
            string endTimeText = FirstNonEmpty(GetString(payload, "end_time"),
                GetString(GetDictionary(payload, "project"), "end_time"),
                GetString(GetDictionary(GetDictionary(payload, "bid_data"), "project_info"), "end_time"));
            if (endTimeText.Length > 0)
            {
                DateTime endTime;
                if (!TryParseTime(endTimeText, out endTime))
                {
                    return MqttTaskSubmissionResult.Rejected(statusStep, "END_TIME_INVALID", "end_time is invalid: " + endTimeText);
                }
                if (endTime <= now)
                {
                    return MqttTaskSubmissionResult.Rejected(statusStep, "END_TIME_PASSED",
                        "The project deadline has passed: " + endTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                }
            }

            DateTime dueAt = now;
            DateTime requestedDue;
            if (TryParseTime(GetString(payload, "due_at"), out requestedDue) && requestedDue > now)
            {
                dueAt = requestedDue;
            }

            // Follow-ups share the key the worker gives the ones it plans: mqtt_task:<task_id>:<planned step>.
            string plannedTask = IsFollowUp(jobType) ? statusStep : "";
            string dedupeKey = "mqtt_task:" + taskId + ":" + (plannedTask.Length > 0 ? plannedTask : jobType);
            string body = payloadText.Trim().TrimStart('\uFEFF');
            string jobId;
            if (JobDatabase.RequiresCompanyOperationGate(jobType, body))
            {
                jobId = JobDatabase.ScheduleCompanyOperation(dataDirectory, jobType, plannedTask, body, dueAt, "", dedupeKey).JobId;
            }
            else
            {
                jobId = JobDatabase.Schedule(dataDirectory, jobType, plannedTask, body, dueAt, "", dedupeKey);
            }
            return MqttTaskSubmissionResult.Queued(jobId, statusStep);
        }

        /// <summary>The step name a task status for this message carries.</summary>
        public static string ResolveStatusStep(string payloadText)
        {
            IDictionary<string, object> payload = Parse(payloadText);
            string jobType = ResolveJobType(payload);
            switch (jobType)
            {
                case "gen_pdf_bid": return "bid_gen";
                case "submit_bid": return "submit";
                case "sign_in": return "signin";
                case "": break;
                default: return jobType;
            }
            string raw = RawStep(payload);
            return raw.Length == 0 ? "bid_gen" : raw;
        }

        internal static string ResolveJobType(IDictionary<string, object> payload)
        {
            string step = RawStep(payload).ToLowerInvariant();
            switch (step)
            {
                case "":
                case "gen_pdf_bid":
                    return "gen_pdf_bid";
                case "submit":
                case "submit_bid":
                    return "submit_bid";
                case "signin":
                case "sign_in":
                    return "sign_in";
                case "clarification_check":
                case "gen_bid":
                case "gen_pdf":
                    return step;
                default:
                    return "";
            }
        }

        private static string RawStep(IDictionary<string, object> payload)
        {
            return FirstNonEmpty(GetString(payload, "step"), GetString(payload, "task_type"), GetString(payload, "taskType"));
        }

        private static bool IsRegionalJob(string jobType)
        {
            return jobType == "gen_pdf_bid" || jobType == "clarification_check" || jobType == "submit_bid" || jobType == "sign_in";
        }

        private static bool IsFollowUp(string jobType)
        {
            return jobType == "clarification_check" || jobType == "submit_bid" || jobType == "sign_in";
        }

        private static string ReadSourceType(IDictionary<string, object> payload)
        {
            IDictionary<string, object> project = GetDictionary(payload, "project");
            IDictionary<string, object> bidData = GetDictionary(payload, "bid_data");
            return FirstNonEmpty(GetString(payload, "source_type"), GetString(payload, "sourceType"),
                GetString(project, "source_type"), GetString(project, "sourceType"),
                GetString(bidData, "source_type"), GetString(GetDictionary(bidData, "project_info"), "source_type"))
                .ToUpperInvariant();
        }

        private static bool TryParseTime(string value, out DateTime result)
        {
            result = DateTime.MinValue;
            value = (value ?? "").Trim();
            if (value.Length == 0)
            {
                return false;
            }

            long epoch;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out epoch))
            {
                if (epoch <= 0 || epoch > 253402300799999L)
                {
                    return false;
                }
                DateTime utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                result = (epoch > 946684800000L ? utc.AddMilliseconds(epoch) : utc.AddSeconds(epoch)).ToLocalTime();
                return true;
            }

            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result);
        }

        private static IDictionary<string, object> Parse(string payloadText)
        {
            string text = (payloadText ?? "").Trim().TrimStart('\uFEFF');
            if (text.Length == 0)
            {
                return null;
            }
            try
            {
                return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(text) as IDictionary<string, object>;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IDictionary<string, object> GetDictionary(IDictionary<string, object> values, string key)
        {
            if (values != null)
            {
                foreach (var item in values)
                {
                    if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Value as IDictionary<string, object>;
                    }
                }
            }
            return null;
        }

        private static string GetString(IDictionary<string, object> values, string key)
        {
            if (values != null)
            {
                foreach (var item in values)
                {
                    if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Value == null || item.Value is IDictionary<string, object>
                            ? "" : Convert.ToString(item.Value, CultureInfo.InvariantCulture).Trim();
                    }
                }
            }
            return "";
        }

        private static string FirstNonEmpty(params string[] values)
        {
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            }
            return "";
        }
    }
}
