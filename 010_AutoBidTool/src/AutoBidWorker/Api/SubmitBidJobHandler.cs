/*
 * Runs a submit_bid job: it parses the body, requires a source type, and sends the parsed payload
 * to one of three regional handlers by exact source type, returning their result unchanged. Any
 * other type runs the Brarelia submit workflow, turns its result or error into fixed-shape JSON,
 * and first publishes a submit task status. Parse and source-type failures return submit_bid
 * failure JSON before any dispatch.
 */
using System;
using System.Collections.Generic;
using AutoBidShared;
using AutoBidTool.Brarelia;

namespace AutoBidWorker.Api
{
    internal sealed class SubmitBidJobHandler
    {
        private readonly string _baseDir;

        public SubmitBidJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        /// <summary>
        /// No job record is passed, so regional handlers receive null for it. Only the data
        /// directory is derived from the base directory.
        /// </summary>
        public string Handle(string body)
        {
            return Handle(body, null, RuntimePaths.GetDataDirectory(_baseDir));
        }

        internal string Handle(string body, JobRecord currentJob, string dataDirectory)
        {
            IDictionary<string, object> dispatchPayload;
            try
            {
                dispatchPayload = RegionalTaskDispatch.Deserialize(body);
            }
            catch (Exception ex)
            {
                return RegionalTaskDispatch.BuildFailure("submit_bid", null, "INVALID_REQUEST", ex.Message);
            }

            string sourceType;
            try
            {
                sourceType = RegionalTaskDispatch.RequireSourceType(dispatchPayload);
            }
            catch (RegionalDispatchException ex)
            {
                return RegionalTaskDispatch.BuildFailure("submit_bid", dispatchPayload, ex.Code, ex.Message);
            }

            // The match is case-sensitive, so a type with different casing falls through to the
            // Brarelia workflow below.
            if (string.Equals(sourceType, "YHXEJY", StringComparison.Ordinal))
            {
                return new NorravikSubmitBidJobHandler(_baseDir).Handle(dispatchPayload, currentJob, dataDirectory);
            }

            if (string.Equals(sourceType, "BJXEJY", StringComparison.Ordinal))
            {
                return new ValtatoSubmitBidJobHandler(_baseDir).Handle(dispatchPayload, currentJob, dataDirectory);
            }

            if (string.Equals(sourceType, "LPXEJY", StringComparison.Ordinal))
            {
                return new SelsarixSubmitBidJobHandler(_baseDir).Handle(dispatchPayload, currentJob, dataDirectory);
            }

            // The result starts as a failure, so an exception thrown before Submit returns still
            // reports a failure.
            SubmitBidResult result = new SubmitBidResult { Success = false };
            try
            {
                AutoBidTool.Brarelia.Logger.Init(_baseDir);
                SubmitBidRequest request = ParseRequest(body);
                // A blank CaPin is filled from the configured signing PIN before Validate runs, so
                // Validate sees the filled value.
                if (string.IsNullOrWhiteSpace(request.CaPin))
                {
                    request.CaPin = CaClientOptions.GetBrareliaSigningPin(_baseDir);
                }
                request.Validate();

                BrareliaSubmitBidWorkflow workflow = new BrareliaSubmitBidWorkflow(_baseDir);
                result = workflow.Submit(request);
            }
            catch (SubmitBidException ex)
            {
                // The project code is read again from the raw body, because parsing the request
                // may have been the step that failed.
                result.ProjectCode = TryProjectCode(body);
                result.Error = ex.Code;
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("submit_bid failed. Code=" + ex.Code + ", Message=" + ex.Message, ex);
            }
            catch (Exception ex)
            {
                result.ProjectCode = TryProjectCode(body);
                // Any other exception is reported as UNKNOWN, carrying its message.
                result.Error = "UNKNOWN";
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("submit_bid failed with unknown error.", ex);
            }

            // The status is published before the JSON is returned, for success and failure alike.
            PublishTaskStatus(body, result);
            return ToJson(result);
        }

        /// <summary>
        /// A blank body or non-object JSON, such as an array, becomes INVALID_JSON. A
        /// SubmitBidException from FromDictionary is rethrown as it is so its code survives, and
        /// any other error is wrapped.
        /// </summary>
        private static SubmitBidRequest ParseRequest(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                throw new SubmitBidException("INVALID_JSON", "Request body is empty.");
            }

            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer =
                    new System.Web.Script.Serialization.JavaScriptSerializer();
                IDictionary<string, object> root = serializer.DeserializeObject(body) as IDictionary<string, object>;
                if (root == null)
                {
                    throw new SubmitBidException("INVALID_JSON", "JSON body must be an object.");
                }
                return SubmitBidRequest.FromDictionary(root);
            }
            catch (SubmitBidException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SubmitBidException("INVALID_JSON", "Invalid JSON body.", ex);
            }
        }

        /// <summary>
        /// Makes a best-effort lookup of "project-code" through TryGetValue rather than the
        /// case-insensitive GetString. Any failure gives an empty string.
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
        private static string ToJson(SubmitBidResult result)
        {
            string error = result.Success ? "null" : Quote(string.IsNullOrWhiteSpace(result.Error) ? "UNKNOWN" : result.Error);
            return "{" +
                "\"step\":\"submit_bid\"," +
                "\"success\":" + (result.Success ? "true" : "false") + "," +
                "\"project_code\":" + Quote(result.ProjectCode) + "," +
                "\"project_name\":" + Quote(result.ProjectName) + "," +
                "\"timestamp\":" + Quote(result.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss")) + "," +
                "\"error\":" + error + "," +
                "\"error_message\":" + Quote(result.Success ? "" : result.ErrorMessage) +
                "}";
        }

        /// <summary>
        /// There is no defer_failure_status check here: every result publishes under the submit
        /// step, provided task_id and company_code are both non-blank.
        /// </summary>
        private void PublishTaskStatus(string body, SubmitBidResult result)
        {
            IDictionary<string, object> payload = TryDeserializeObject(body);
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
                ? "SUBMIT_SUCCEEDED"
                : FirstNonEmpty(result.Error, "UNKNOWN");
            string message = result.Success
                ? "投标文件投递成功"
                : FirstNonEmpty(result.ErrorMessage, "Submit bid failed.");
            MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, "submit", status, code, message);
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
        /// Scans the keys case-insensitively, and the first match wins. A null dictionary, a
        /// missing key or a null value gives an empty string.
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
        /// Whitespace-only strings are skipped, and with no usable value the result is an empty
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
