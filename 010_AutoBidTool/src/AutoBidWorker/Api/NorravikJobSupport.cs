/*
 * Reads task fields out of a loosely shaped Norravik job payload and builds the payloads, keys and
 * JSON results the job handlers share. Each getter tries several spellings and nesting levels (top
 * level, "project", "bid_data.project_info", "bid_data.company") and passes them in a fixed order
 * to NorravikValues.First. GetDeadline parses the end time and throws a schedule-stage
 * NorravikBidException when it is missing, so BasePayload fails the same way. Schedule stamps plan
 * metadata onto a child payload, serializes it and stores it through JobDatabase, turning plan
 * conflicts into IDEMPOTENCY_CONFLICT errors. Success and Failure render the result envelope that
 * a handler returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Norravik;

namespace AutoBidWorker.Api
{
    internal static class NorravikJobSupport
    {
        /// <summary>
        /// Source tag written into every child payload and every Success or Failure envelope built
        /// here.
        /// </summary>
        internal const string SourceType = "YHXEJY";

        internal static string GetSourceType(IDictionary<string, object> payload)
        {
            // Delegates to RegionalTaskDispatch; no fallback keys are tried here.
            return RegionalTaskDispatch.RequireSourceType(payload);
        }

        internal static string GetTaskId(IDictionary<string, object> payload)
        {
            return NorravikValues.String(payload, "task_id");
        }

        internal static string GetCompanyCode(IDictionary<string, object> payload)
        {
            return NorravikValues.String(payload, "company_code");
        }

        internal static string GetProjectNumber(IDictionary<string, object> payload)
        {
            // Missing sub-objects are still passed on to NorravikValues.String below, so the
            // nested lookups run even when "project" or "bid_data" is absent.
            IDictionary<string, object> project = NorravikValues.Dictionary(payload, "project");
            IDictionary<string, object> bidData = NorravikValues.Dictionary(payload, "bid_data");
            IDictionary<string, object> projectInfo = NorravikValues.Dictionary(bidData, "project_info");
            // Candidates go to NorravikValues.First in this order: four top-level spellings, then
            // the "project" object, then "bid_data.project_info".
            return NorravikValues.First(
                NorravikValues.String(payload, "transaction_code"),
                NorravikValues.String(payload, "source_project_id"),
                NorravikValues.String(payload, "project-code"),
                NorravikValues.String(payload, "project_code"),
                NorravikValues.String(project, "transaction_code"),
                NorravikValues.String(project, "source_project_id"),
                NorravikValues.String(projectInfo, "source_project_id"));
        }

        internal static string GetCompanyName(IDictionary<string, object> payload)
        {
            // Top-level keys are listed before the nested "bid_data.company" ones, including the
            // nested "name" key.
            IDictionary<string, object> company = Company(payload);
            return NorravikValues.First(
                NorravikValues.String(payload, "company_name"),
                NorravikValues.String(payload, "company-name"),
                NorravikValues.String(company, "company_name"),
                NorravikValues.String(company, "name"));
        }

        internal static string GetOrgCode(IDictionary<string, object> payload)
        {
            IDictionary<string, object> company = Company(payload);
            // The unified social credit code is listed before org_code at each level.
            return NorravikValues.First(
                NorravikValues.String(payload, "unified_social_credit_code"),
                NorravikValues.String(payload, "org_code"),
                NorravikValues.String(company, "unified_social_credit_code"),
                NorravikValues.String(company, "org_code"));
        }

        internal static DateTime GetDeadline(IDictionary<string, object> payload)
        {
            IDictionary<string, object> project = NorravikValues.Dictionary(payload, "project");
            IDictionary<string, object> bidData = NorravikValues.Dictionary(payload, "bid_data");
            IDictionary<string, object> projectInfo = NorravikValues.Dictionary(bidData, "project_info");
            // The top-level end_time and deadline keys come before the nested "project" and
            // "project_info" copies.
            string raw = NorravikValues.First(
                NorravikValues.String(payload, "end_time"),
                NorravikValues.String(payload, "deadline"),
                NorravikValues.String(project, "end_time"),
                NorravikValues.String(projectInfo, "end_time"));
            DateTime deadline;
            // A null or blank result from NorravikValues.First also lands here, because
            // TryParseDeadline returns false for whitespace.
            if (!TryParseDeadline(raw, out deadline))
            {
                throw new NorravikBidException(
                    "schedule",
                    "YH_END_TIME_INVALID",
                    "The Norravik task end_time is missing or invalid.");
            }
            return deadline;
        }

        /// <summary>
        /// Accepts a Unix epoch or a date string and returns local time; on failure result is
        /// DateTime.MinValue or whatever the last TryParse left.
        /// </summary>
        internal static bool TryParseDeadline(string raw, out DateTime result)
        {
            result = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(raw)) return false;
            long epoch;
            // Any string that parses as an integer takes the epoch path, so a purely numeric date
            // string never reaches DateTime.TryParse.
            if (long.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out epoch))
            {
                try
                {
                    DateTime utcEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Values of 100000000000 or more in magnitude count as milliseconds and
                    // smaller ones as seconds, so the 10-digit "1700000000" is read as seconds and
                    // the 13-digit "1700000000000" as milliseconds.
                    result = (Math.Abs(epoch) >= 100000000000L
                        ? utcEpoch.AddMilliseconds(epoch)
                        : utcEpoch.AddSeconds(epoch)).ToLocalTime();
                    return true;
                }
                catch (ArgumentOutOfRangeException) { return false; }
            }
            // Invariant culture is tried first, then the machine culture; strings without an
            // offset are taken as local time.
            return DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result)
                || DateTime.TryParse(raw, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out result);
        }

        /// <summary>
        /// Moves a requested run time into the window between now and the deadline, using local
        /// time on both sides.
        /// </summary>
        internal static DateTime NormalizeScheduleTime(DateTime requested, DateTime deadline, string step)
        {
            DateTime now = DateTime.Now;
            // Both a deadline that has already passed and a request later than the deadline are
            // rejected, so the returned time never exceeds the deadline.
            if (now >= deadline || requested > deadline)
            {
                throw new NorravikBidException(
                    "schedule",
                    "YH_DEADLINE_PASSED",
                    "Cannot schedule " + step + " after the deadline.");
            }
            // A time that is already due is pushed five seconds into the future: requested 10:00,
            // now 10:02, deadline 12:00 gives 10:02:05.
            return requested <= now ? now.AddSeconds(5) : requested;
        }

        /// <summary>
        /// Builds the shared fields of a child job payload; the nullable arguments are stored as ""
        /// so every key is always present.
        /// </summary>
        internal static Dictionary<string, object> BasePayload(
            IDictionary<string, object> source,
            string projectNumber,
            string projectName,
            string sectionId,
            string planRootId,
            string generationId,
            string generationVersion,
            string fileMd5,
            string parentJobId)
        {
            // Called first so an invalid end time throws before any other field is read.
            DateTime deadline = GetDeadline(source);
            string sectionCode = NorravikValues.First(
                NorravikValues.String(source, "section_code"),
                NorravikValues.String(source, "section-code"));
            // Keys are case-insensitive, and several values go under two names
            // (transaction_code/project-code, parent_job_id/parent_task_id) so readers of either
            // spelling find them.
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "source_type", SourceType },
                { "task_id", GetTaskId(source) },
                { "company_code", GetCompanyCode(source) },
                { "company_name", GetCompanyName(source) },
                { "unified_social_credit_code", GetOrgCode(source) },
                { "transaction_code", projectNumber ?? "" },
                { "project-code", projectNumber ?? "" },
                { "project-name", projectName ?? "" },
                { "section_code", sectionCode ?? "" },
                { "section_id", sectionId ?? "" },
                { "end_time", deadline.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) },
                { "plan_root_id", planRootId ?? "" },
                { "generation_id", generationId ?? "" },
                { "generation_version", generationVersion ?? "" },
                { "file_md5", fileMd5 ?? "" },
                { "parent_job_id", parentJobId ?? "" },
                { "parent_task_id", parentJobId ?? "" }
            };
        }

        /// <summary>
        /// Queues a child job and returns its id and effective run time. The caller's payload
        /// dictionary is changed in place.
        /// </summary>
        internal static ScheduledNorravikJob Schedule(
            string baseDir,
            string jobType,
            string plannedTask,
            DateTime requestedAt,
            IDictionary<string, object> payload,
            string parentJobId,
            string planRootId,
            string generationId,
            string businessFingerprint,
            string dependsOnId,
            bool companyOperation)
        {
            if (payload == null) throw new ArgumentNullException("payload");
            // Stamped before serialization so the stored JSON carries the scheduling and plan
            // fields.
            payload["source_type"] = SourceType;
            payload["task_type"] = jobType;
            payload["scheduled_step"] = plannedTask;
            payload["parent_job_id"] = parentJobId ?? "";
            payload["parent_task_id"] = parentJobId ?? "";
            payload["plan_root_id"] = planRootId ?? "";
            payload["depends_on_id"] = dependsOnId ?? "";
            payload["generation_id"] = generationId ?? "";
            payload["due_at"] = requestedAt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            // The same moment also as epoch milliseconds, computed in UTC.
            payload["due_at_epoch_ms"] = UnixMilliseconds(requestedAt);

            var metadata = new JobPlanMetadata
            {
                PlanRootId = planRootId ?? "",
                DependsOnId = dependsOnId ?? "",
                GenerationId = generationId ?? "",
                BusinessFingerprint = businessFingerprint ?? ""
            };
            // The key depends only on plan root and job type, so a second schedule of the same
            // type under one plan root shares the key.
            string dedupeKey = BuildDedupeKey(planRootId, jobType);
            string payloadJson = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(payload);
            string dataDirectory = RuntimePaths.GetDataDirectory(baseDir);
            try
            {
                if (companyOperation)
                {
                    // Company operations report their own scheduled time, which can differ from
                    // requestedAt.
                    CompanyOperationScheduleResult scheduled = JobDatabase.ScheduleCompanyOperation(
                        dataDirectory, jobType, plannedTask, payloadJson, requestedAt,
                        parentJobId ?? "", dedupeKey, metadata);
                    return new ScheduledNorravikJob(scheduled.JobId, scheduled.ScheduledAt);
                }
                string jobId = JobDatabase.Schedule(
                    dataDirectory, jobType, plannedTask, payloadJson, requestedAt,
                    parentJobId ?? "", dedupeKey, metadata);
                // The plain path returns only an id, so the stored record is looked up for its
                // ScheduledAt, falling back to requestedAt when no record with that id is found.
                JobRecord job = FindJob(dataDirectory, jobId);
                return new ScheduledNorravikJob(jobId, job == null ? requestedAt : job.ScheduledAt);
            }
            catch (JobPlanConflictException exception)
            {
                throw new NorravikBidException("schedule", "IDEMPOTENCY_CONFLICT", exception.Message, exception);
            }
        }

        /// <summary>
        /// Hashes project number, deadline, generation version and file MD5 into a 64-character
        /// lowercase SHA-256 hex string used to tell one business submission from another.
        /// </summary>
        internal static string BusinessFingerprint(string projectNumber, DateTime deadline, string generationVersion, string fileMd5)
        {
            // Normalized so trivial differences do not change the hash: the project number is
            // trimmed and uppercased, the MD5 is lowercased and the deadline is reduced to UTC
            // ticks, e.g. " ab1 " and "AB1" give the same fingerprint.
            string canonical = (projectNumber ?? "").Trim().ToUpperInvariant() + "|" +
                               deadline.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture) + "|" +
                               (generationVersion ?? "").Trim() + "|" + (fileMd5 ?? "").Trim().ToLowerInvariant();
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(canonical));
                var hex = new StringBuilder(bytes.Length * 2);
                foreach (byte value in bytes) hex.Append(value.ToString("x2", CultureInfo.InvariantCulture));
                return hex.ToString();
            }
        }

        internal static string BuildDedupeKey(string planRootId, string jobType)
        {
            // With no plan root the key is built from "none", e.g. planRootId null and jobType
            // "sign_in" give "norravik_plan:" + sanitized "none" + ":" + sanitized "sign_in".
            return "norravik_plan:" + Safe(planRootId) + ":" + Safe(jobType);
        }

        /// <summary>
        /// Serializes a success envelope with "error" set to null and "data" defaulting to an empty
        /// object.
        /// </summary>
        internal static string Success(string step, IDictionary<string, object> payload, string code, IDictionary<string, object> data)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var result = new Dictionary<string, object>();
            result.Add("step", step);
            result.Add("success", true);
            result.Add("source_type", SourceType);
            result.Add("task_id", GetTaskId(payload));
            result.Add("company_code", GetCompanyCode(payload));
            // The project code is derived again from the payload through the same fallback chain
            // as GetProjectNumber.
            result.Add("project_code", GetProjectNumber(payload));
            result.Add("project_name", NorravikValues.First(
                NorravikValues.String(payload, "project-name"),
                NorravikValues.String(payload, "project_name")));
            result.Add("timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            result.Add("code", code ?? "");
            result.Add("error", null);
            result.Add("data", data ?? new Dictionary<string, object>());
            return serializer.Serialize(result);
        }

        /// <summary>
        /// Same envelope shape as Success but without project_name or data; a null code becomes
        /// "YH_UNKNOWN" under "error".
        /// </summary>
        internal static string Failure(string step, IDictionary<string, object> payload, string stage, string code, string message)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var result = new Dictionary<string, object>();
            result.Add("step", step);
            result.Add("success", false);
            result.Add("source_type", SourceType);
            result.Add("task_id", GetTaskId(payload));
            result.Add("company_code", GetCompanyCode(payload));
            result.Add("project_code", GetProjectNumber(payload));
            result.Add("timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            result.Add("stage", stage ?? "");
            result.Add("error", code ?? "YH_UNKNOWN");
            result.Add("error_message", message ?? "");
            return serializer.Serialize(result);
        }

        internal static string ResolvePlanRoot(JobRecord job)
        {
            // Prefers the job's own plan root, then its parent id, then its id; a null job gives
            // "".
            return job == null ? "" : NorravikValues.First(job.PlanRootId, job.ParentId, job.Id);
        }

        internal static string ResolveGeneration(IDictionary<string, object> payload, JobRecord job)
        {
            // The payload's generation_id takes precedence over the one stored on the job record.
            return NorravikValues.First(NorravikValues.String(payload, "generation_id"), job == null ? "" : job.GenerationId);
        }

        private static IDictionary<string, object> Company(IDictionary<string, object> payload)
        {
            return NorravikValues.Dictionary(NorravikValues.Dictionary(payload, "bid_data"), "company");
        }

        private static long UnixMilliseconds(DateTime value)
        {
            // Unspecified or local kinds are converted as local time; the cast drops any
            // fractional millisecond.
            return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        private static string Safe(string value)
        {
            // Blank values become "none" before sanitizing, so dedupe keys never have empty
            // segments.
            return NorravikValues.SanitizeFileName(string.IsNullOrWhiteSpace(value) ? "none" : value);
        }

        /// <summary>
        /// Linear scan over every stored record with an ordinal id match; returns null when nothing
        /// matches.
        /// </summary>
        private static JobRecord FindJob(string dataDirectory, string jobId)
        {
            foreach (JobRecord candidate in JobDatabase.ReadAll(dataDirectory))
            {
                if (string.Equals(candidate.Id, jobId, StringComparison.Ordinal)) return candidate;
            }
            return null;
        }
    }

    /// <summary>
    /// Immutable result of Schedule; a null job id is stored as "".
    /// </summary>
    internal sealed class ScheduledNorravikJob
    {
        internal ScheduledNorravikJob(string jobId, DateTime scheduledAt)
        {
            JobId = jobId ?? "";
            ScheduledAt = scheduledAt;
        }

        internal string JobId { get; private set; }
        internal DateTime ScheduledAt { get; private set; }
    }
}
