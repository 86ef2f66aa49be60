/*
 * Queues MQTT task-status messages as JSON files in the data directory's mqtt_status/outbox folder
 * instead of publishing them. Each file holds an envelope with the topic and the payload, and the
 * payload is itself a JSON document stored as a JSON string. The JSON is built by hand with Quote
 * and JsonScalar. Write failures are logged as warnings and returned as false, never thrown.
 */
using System;
using System.IO;
using System.Text;

namespace AutoBidShared
{
    public static class MqttTaskStatusOutbox
    {
        public static void WriteTaskStatus(
            string baseDir,
            string taskId,
            string companyCode,
            string step,
            string status,
            string code,
            string message)
        {
            // Same as TryWriteTaskStatus with the success flag discarded.
            TryWriteTaskStatus(baseDir, taskId, companyCode, step, status, code, message);
        }

        public static bool TryWriteTaskStatus(
            string baseDir,
            string taskId,
            string companyCode,
            string step,
            string status,
            string code,
            string message)
        {
            // Code and message may be blank; Quote writes them as empty strings.
            if (string.IsNullOrWhiteSpace(baseDir) ||
                string.IsNullOrWhiteSpace(taskId) ||
                string.IsNullOrWhiteSpace(companyCode) ||
                string.IsNullOrWhiteSpace(step) ||
                string.IsNullOrWhiteSpace(status))
            {
                return false;
            }

            try
            {
                var outboxDir = RuntimePaths.GetDataPath(baseDir, "mqtt_status", "outbox");
                Directory.CreateDirectory(outboxDir);

                var topic = AutoBidShared.Constants.AutoBidConstants.MqttTopics.CompanyTaskStatus(companyCode, taskId);
                var payload =
                    "{" +
                    "\"task_id\":" + JsonScalar(taskId) + "," +
                    "\"company_code\":" + Quote(companyCode) + "," +
                    "\"timestamp\":" + UnixTimeMilliseconds().ToString() + "," +
                    "\"step\":" + Quote(step) + "," +
                    "\"result\":{" +
                    "\"status\":" + Quote(status) + "," +
                    "\"code\":" + Quote(code) + "," +
                    "\"msg\":" + Quote(message) +
                    "}" +
                    "}";
                // The payload is quoted a second time, so a consumer must parse the payload string
                // as JSON after reading the envelope.
                var envelope =
                    "{" +
                    "\"topic\":" + Quote(topic) + "," +
                    "\"payload\":" + Quote(payload) +
                    "}";
                // A UTC timestamp to the millisecond keeps files in creation order when sorted by
                // name, and the GUID keeps names unique within one millisecond.
                var fileName = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" +
                    Guid.NewGuid().ToString("N") + ".json";
                var tempPath = Path.Combine(outboxDir, fileName + ".tmp");
                var finalPath = Path.Combine(outboxDir, fileName);

                // Content goes to a .tmp name first and is renamed only once complete, so the
                // final .json name never appears with partial content.
                File.WriteAllText(tempPath, envelope, Encoding.UTF8);
                File.Move(tempPath, finalPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to write MQTT task status event: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Emits a bare number when the trimmed value parses as a long, so task id "42" becomes 42
        /// while "T-42" stays the quoted string "T-42".
        /// </summary>
        private static string JsonScalar(string value)
        {
            long numericValue;
            return long.TryParse((value ?? "").Trim(), out numericValue)
                ? numericValue.ToString()
                : Quote(value);
        }

        private static long UnixTimeMilliseconds()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        /// <summary>
        /// Backslashes are escaped first, so the backslashes added for quotes, CR, LF and tab are
        /// not doubled again.
        /// </summary>
        private static string Quote(string value)
        {
            value = value ?? "";
            return "\"" +
                value
                    .Replace("\\", "\\\\")
                    .Replace("\"", "\\\"")
                    .Replace("\r", "\\r")
                    .Replace("\n", "\\n")
                    .Replace("\t", "\\t") +
                "\"";
        }
    }
}
