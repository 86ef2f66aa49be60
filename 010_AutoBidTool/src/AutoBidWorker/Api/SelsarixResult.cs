using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using AutoBidTool.Selsarix;

namespace AutoBidWorker.Api
{
    /// <summary>The result JSON of a Selsarix job, in the form JobWorker and the other regions' handlers return.</summary>
    internal static class SelsarixResult
    {
        internal static string Success(string step, IDictionary<string, object> payload, string code, IDictionary<string, object> data)
        {
            Dictionary<string, object> result = Common(step, true, payload);
            result.Add("code", code ?? "");
            result.Add("error", null);
            result.Add("data", data ?? new Dictionary<string, object>());
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(result);
        }

        internal static string Failure(string step, IDictionary<string, object> payload, SelsarixException exception)
        {
            Dictionary<string, object> result = Common(step, false, payload);
            result.Add("stage", exception.Stage ?? "");
            result.Add("error", exception.Code ?? "LP_UNKNOWN");
            result.Add("error_message", exception.Message ?? "");
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(result);
        }

        private static Dictionary<string, object> Common(string step, bool success, IDictionary<string, object> payload)
        {
            var result = new Dictionary<string, object>();
            result.Add("step", step);
            result.Add("success", success);
            result.Add("source_type", SelsarixJobSupport.SourceType);
            result.Add("task_id", SelsarixJobSupport.TaskId(payload));
            result.Add("company_code", SelsarixJobSupport.CompanyCode(payload));
            result.Add("project_code", SelsarixJobSupport.ProjectNumber(payload));
            result.Add("timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            return result;
        }
    }
}
