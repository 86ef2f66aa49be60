using System;
using System.Collections.Generic;
using AutoBidShared;
using AutoBidTool.Norravik;

namespace AutoBidWorker.Api
{
    /// <summary>Norravik sign-in: logs in to the opening hall with the project-bound CA and finds the one opening project of this section today.</summary>
    internal sealed class NorravikOpeningJobHandler
    {
        private readonly string _baseDir;

        internal NorravikOpeningJobHandler(string baseDir)
        {
            _baseDir = baseDir;
            NorravikLogger.Init(baseDir);
        }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory)
        {
            try
            {
                string projectNumber = Required(NorravikJobSupport.GetProjectNumber(payload), "transaction_code");
                string companyName = Required(NorravikJobSupport.GetCompanyName(payload), "company_name");
                string orgCode = Required(NorravikJobSupport.GetOrgCode(payload), "unified_social_credit_code");
                string sectionId = Required(NorravikValues.String(payload, "section_id"), "section_id");
                string pin = Required(NorravikCaOptions.GetPin(_baseDir), "norravik_ca.Pin");
                NorravikOpeningSearchResult opening = new NorravikOpeningWorkflow(_baseDir).SearchUnique(
                    projectNumber, NorravikValues.String(payload, "section_code"), sectionId, companyName, orgCode, pin);
                var result = new Dictionary<string, object>
                {
                    { "opening_project_found", opening.Matched }, { "project_number", opening.ProjectNumber }, { "project_name", opening.ProjectName },
                    { "section_id", opening.SectionId }, { "opening_at", opening.OpeningAt }, { "status", opening.Status }, { "status_name", opening.StatusName }
                };
                Publish(payload, "signin", "SUCCEEDED", "YH_OPENING_PROJECT_FOUND", "已登录余杭开标大厅并唯一定位当日开标项目。");
                return NorravikJobSupport.Success("sign_in", payload, "YH_OPENING_PROJECT_FOUND", result);
            }
            catch (NorravikBidException ex) { return Fail(payload, ex); }
            catch (Exception ex) { return Fail(payload, new NorravikBidException("opening", "YH_OPENING_UNKNOWN", ex.Message, ex)); }
        }

        private string Fail(IDictionary<string, object> payload, NorravikBidException exception)
        {
            NorravikLogger.Error("Norravik job failed. type=sign_in, task_id=" + NorravikJobSupport.GetTaskId(payload) + ", stage=" + exception.Stage + ", code=" + exception.Code, exception);
            string deferred = NorravikValues.String(payload, "defer_failure_status");
            if (deferred != "1" && !string.Equals(deferred, "true", StringComparison.OrdinalIgnoreCase))
                Publish(payload, "signin", "FAILED", exception.Code, exception.Message);
            return NorravikJobSupport.Failure("sign_in", payload, exception.Stage, exception.Code, exception.Message);
        }

        private void Publish(IDictionary<string, object> payload, string step, string status, string code, string message)
        {
            string taskId = NorravikJobSupport.GetTaskId(payload), companyCode = NorravikJobSupport.GetCompanyCode(payload);
            if (!string.IsNullOrWhiteSpace(taskId) && !string.IsNullOrWhiteSpace(companyCode))
                MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, step, status, code, message);
        }

        private static string Required(string value, string field)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new NorravikBidException("validate", "YH_REQUIRED_FIELD_MISSING", "缺少必填字段：" + field);
            return value;
        }
    }
}
