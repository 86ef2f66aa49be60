/*
 * Validates a task-ready message and submits its payload as a job, returning Accepted, Retryable
 * or TerminalReject. The checks run in order: an exact topic match for the configured company, a
 * payload that is not blank after one BOM is stripped, a JSON object, then task_id, then a
 * company_code equal to the configured one. A problem with the message itself is terminal, and
 * once the message carries a task id, the rejection also writes a FAILED task status through
 * MqttTaskStatusOutbox. A submitter that throws or returns null gives a Retryable result.
 */
using System;
using System.Collections.Generic;
using AutoBidShared;

namespace AutoBidService
{
    internal sealed class MqttTaskDispatcher
    {
        private readonly string _baseDir;
        private readonly ServiceConfig _config;
        private readonly MqttTaskReadyJobSubmitter _submitter;

        public MqttTaskDispatcher(string baseDir, ServiceConfig config)
        {
            _baseDir = baseDir;
            _config = config;
            _submitter = new MqttTaskReadyJobSubmitter(baseDir);
        }

        public MqttDispatchResult Dispatch(MqttApplicationMessage message)
        {
            // A null message gives a Retryable result, not a terminal one.
            if (message == null)
            {
                return MqttDispatchResult.Retryable(
                    "MESSAGE_REQUIRED",
                    "MQTT application message is null.");
            }

            string topic = message.Topic ?? "";
            // Strips one leading U+FEFF so that the blank check and the JSON parser see only the
            // text.
            string payloadText = TrimBom(message.PayloadText);
            if (!IsTaskReadyTopic(topic))
            {
                // Whether a FAILED status is written depends on DiagnosticTaskId, which this
                // method sets only after task_id has been read.
                return TerminalReject(message, payloadText,
                    "UNSUPPORTED_TOPIC",
                    "MQTT topic is not supported.");
            }

            if (string.IsNullOrWhiteSpace(payloadText))
            {
                return TerminalReject(message, payloadText,
                    "EMPTY_PAYLOAD",
                    "MQTT task payload is empty.");
            }

            IDictionary<string, object> payload;
            try
            {
                // A parse exception and valid JSON that is not an object, such as an array or a
                // number, both end as null and are rejected as INVALID_JSON.
                payload = new System.Web.Script.Serialization.JavaScriptSerializer()
                    .DeserializeObject(payloadText) as IDictionary<string, object>;
            }
            catch (Exception)
            {
                payload = null;
            }

            if (payload == null)
            {
                return TerminalReject(message, payloadText,
                    "INVALID_JSON",
                    "MQTT task payload is not a valid JSON object.");
            }

            // Keys are matched case-insensitively and values are trimmed. For example, "Task_ID":
            // " 42 " gives "42".
            string taskId = GetString(payload, "task_id");
            if (taskId.Length == 0)
            {
                return TerminalReject(message, payloadText,
                    "TASK_ID_REQUIRED",
                    "MQTT task payload is missing task_id.");
            }
            // Set here so that TerminalReject and the diagnostic logs carry the task id from this
            // point on.
            message.DiagnosticTaskId = taskId;

            string payloadCompanyCode = GetString(payload, "company_code");
            if (payloadCompanyCode.Length == 0)
            {
                return TerminalReject(message, payloadText,
                    "COMPANY_CODE_REQUIRED",
                    "MQTT task payload is missing company_code.");
            }

            string authenticatedCompanyCode = (_config.MqttCompanyCode ?? "").Trim();
            // Ordinal comparison against the trimmed configured code, so "ab" and "AB" count as a
            // mismatch.
            if (!string.Equals(payloadCompanyCode, authenticatedCompanyCode, StringComparison.Ordinal))
            {
                return TerminalReject(message, payloadText,
                    "COMPANY_CODE_MISMATCH",
                    "Payload company_code does not match the authenticated client company.");
            }

            Logger.Info("MQTT_TASK_ACCEPT " + BuildDiagnosticContext(message));
            MqttTaskSubmissionResult result;
            try
            {
                // A submitter exception is retryable. The inner try keeps a failure while logging
                // from replacing that result.
                result = _submitter.Submit(payloadText);
            }
            catch (Exception ex)
            {
                try
                {
                    Logger.Error("MQTT_TASK_QUEUE_FAILED " + BuildDiagnosticContext(message), ex);
                }
                catch
                {
                }

                return MqttDispatchResult.Retryable("TASK_PERSIST_FAILED", ex.Message);
            }
            if (result == null)
            {
                return MqttDispatchResult.Retryable(
                    "TASK_PERSIST_RESULT_MISSING",
                    "Task persistence returned no result.");
            }

            // A failure reported by the submitter is terminal and uses the submitter's own error
            // code and message.
            if (!result.Success)
            {
                return TerminalReject(message, payloadText,
                    result.ErrorCode,
                    result.ErrorMessage);
            }

            // Guarded so that a logging error cannot turn an already queued task into a failure.
            try
            {
                Logger.Info("MQTT_TASK_QUEUED " + BuildDiagnosticContext(message) +
                    ", JobId=" + CompactForLog(result.JobId) +
                    ", Step=" + CompactForLog(result.Step));
            }
            catch
            {
            }

            return MqttDispatchResult.Accepted();
        }

        private MqttDispatchResult TerminalReject(
            MqttApplicationMessage message,
            string body,
            string errorCode,
            string errorMessage)
        {
            // A status is written only for a non-empty task id. Its step comes from
            // ResolveStatusStep applied to the raw body.
            string taskId = message == null ? "" : (message.DiagnosticTaskId ?? "").Trim();
            bool errorStatusRecorded = false;
            if (taskId.Length > 0)
            {
                errorStatusRecorded = MqttTaskStatusOutbox.TryWriteTaskStatus(
                    _baseDir,
                    taskId,
                    (_config.MqttCompanyCode ?? "").Trim(),
                    MqttTaskReadyJobSubmitter.ResolveStatusStep(body),
                    "FAILED",
                    errorCode,
                    errorMessage);
            }

            Logger.Warn("MQTT_TASK_REJECT " + BuildDiagnosticContext(message) +
                ", Reason=" + CompactForLog(errorCode) +
                ", Detail=" + CompactForLog(errorMessage) +
                ", ErrorStatusRecorded=" + errorStatusRecorded.ToString().ToLowerInvariant());
            // The rejection is returned whether or not the status write succeeded; that outcome
            // only appears in the log.
            return MqttDispatchResult.TerminalReject(errorCode, errorMessage);
        }

        private static string BuildDiagnosticContext(MqttApplicationMessage message)
        {
            if (message == null)
            {
                return "ConnectionId=0, Topic=, TaskId=, PacketId=0";
            }
            string taskId = message.DiagnosticTaskId;
            if (string.IsNullOrWhiteSpace(taskId))
            {
                // When the diagnostic fields are not yet set, the task id and hash are computed
                // from the raw payload.
                taskId = MqttTcpClient.ExtractTaskId(message.Payload);
            }

            string payloadHash = message.DiagnosticPayloadHash;
            if (string.IsNullOrWhiteSpace(payloadHash))
            {
                payloadHash = MqttTcpClient.ComputePayloadHash(message.Payload);
            }

            return "ConnectionId=" + message.ConnectionId +
                ", Topic=" + CompactForLog(message.Topic) +
                ", TaskId=" + CompactForLog(taskId) +
                ", PacketId=" + message.PacketIdentifier +
                ", Qos=" + message.QualityOfServiceLevel +
                ", Dup=" + message.Duplicate.ToString().ToLowerInvariant() +
                ", Retain=" + message.Retain.ToString().ToLowerInvariant() +
                ", PayloadHash=" + CompactForLog(payloadHash);
        }
        private bool IsTaskReadyTopic(string topic)
        {
            string expected = AutoBidShared.Constants.AutoBidConstants.MqttTopics.CompanyTaskReady(_config.MqttCompanyCode);
            return string.Equals(topic ?? "", expected, StringComparison.Ordinal);
        }

        private static string CompactForLog(string value)
        {
            string result = (value ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            // Truncates the text to 500 characters and appends "...".
            return result.Length <= 500 ? result : result.Substring(0, 500) + "...";
        }
        private static string GetString(IDictionary<string, object> payload, string key)
        {
            if (payload != null)
            {
                foreach (var item in payload)
                {
                    if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        // When several keys differ only by case, the first one in enumeration
                        // order wins.
                        return item.Value == null ? "" : Convert.ToString(item.Value).Trim();
                    }
                }
            }
            return "";
        }

        private static string TrimBom(string value)
        {
            // Null or empty input is returned unchanged, so a null payload later fails the blank
            // check as EMPTY_PAYLOAD.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value[0] != '\uFEFF')
            {
                return value;
            }

            return value.Substring(1);
        }
    }
}
