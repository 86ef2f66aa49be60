/*
 * Turns one JSON job document into a ProjectQueueItem for a project queue view and folds several
 * such items for the same project into one. ParseJson deserializes the text, CreateItem pulls each
 * display field out of the dictionary by trying lists of alternative key names (FindFirst and
 * TryFindValue search nested objects too), and BuildProjectKey gives the item a key that groups
 * records of one project. Merge then lets a caller combine records sharing a key: the target keeps
 * its own non-blank values and takes from the source only blanks, the earliest future planned
 * task, and the file path or content whose priority number is higher. Missing values are shown as
 * "-" and times are formatted as "yyyy-MM-dd HH:mm:ss".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace AutoBidShared
{
    public static class ProjectQueueReader
    {
        /// <summary>
        /// Returns null for blank input, for JSON whose root is not an object (an array or a bare
        /// value), or when anything in parsing or field extraction throws, so callers only need a
        /// null check. A blank sourceName becomes "job.json" and null status becomes "", because
        /// later steps read the file name for the step and job id and compare the status.
        /// </summary>
        public static ProjectQueueItem ParseJson(string json, string sourceName, string status)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var values = serializer.DeserializeObject(json) as IDictionary<string, object>;
                if (values == null)
                {
                    return null;
                }

                var item = CreateItem(values, string.IsNullOrWhiteSpace(sourceName) ? "job.json" : sourceName, status ?? "");
                // The key is computed after CreateItem because it depends on the fields already
                // filled in.
                item.ProjectKey = BuildProjectKey(item);
                return item;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Combines two records of one project in place on target; target's own non-blank values
        /// win except where FillMissing compares priorities or times.
        /// </summary>
        internal static void Merge(ProjectQueueItem target, ProjectQueueItem source)
        {
            FillMissing(target, source);
        }

        /// <summary>
        /// Each lookup tries its aliases in the listed order, so an earlier alias wins even if a
        /// later one sits earlier in the document; for example, with both "title" and
        /// "project_name" present, ProjectName comes from "project_name".
        /// </summary>
        private static ProjectQueueItem CreateItem(IDictionary<string, object> values, string file, string status)
        {
            var projectName = FindFirst(values, "project_name", "project-name", "projectName", "工程名称", "项目名称", "title");
            var transactionCode = FindFirst(values,
                "transaction_code",
                "transaction-code",
                "project_code",
                "project-code",
                "projectCode",
                "交易编号",
                "项目编号",
                "招标编号",
                "ZB_Prj_ProjectCode");
            var taskId = FindFirst(values, "task_id", "task-id", "taskId");
            var step = FindFirst(values, "step", "task_type", "taskType", "scheduled_step");
            if (string.IsNullOrWhiteSpace(step))
            {
                // With no step key, the step comes from the file name, e.g.
                // "abc123.submit_bid.json" gives "submit_bid".
                step = InferStepFromFileName(file);
            }
            var currentStep = step;
            string plannedTask;
            DateTime plannedTaskTime;
            // DateTime.Now is taken once here, so only times not earlier than this moment count as
            // planned tasks.
            FindPlannedTask(values, file, DateTime.Now, out plannedTask, out plannedTaskTime);
            var resultAlert = ResolveResultAlert(values);
            var clarificationStatus = ResolveClarificationStatus(values);
            var bidOpeningTime = FindFirst(values,
                "end_time",
                "end-time",
                "bid_opening_time",
                "bidOpeningTime",
                "开标时间",
                "递交截止时间");
            var jobId = FindFirst(values, "jobid", "job_id");
            // Without a jobid key the job id is the file name up to its first dot, e.g.
            // "abc123.submit_bid.json" gives "abc123".
            var sourceJobId = string.IsNullOrWhiteSpace(jobId) ? InferJobIdFromFile(file) : jobId;
            int filePathPriority;
            var filePath = ResolveJobDirectory(values, file, sourceJobId, out filePathPriority);
            // The first of these keys that holds a parseable time wins; if none does, the file's
            // last write time is used, and if the file is missing or unreadable UpdatedAt shows
            // "-" with UpdatedAtValue left at DateTime.MinValue.
            var updatedAt = ParseDateTime(FindFirst(values, "finished_at", "started_at", "created_at", "timestamp"));
            if (updatedAt == DateTime.MinValue)
            {
                try
                {
                    updatedAt = File.Exists(file) ? File.GetLastWriteTime(file) : DateTime.MinValue;
                }
                catch
                {
                    updatedAt = DateTime.MinValue;
                }
            }

            return new ProjectQueueItem
            {
                Status = status,
                ProjectName = projectName,
                TransactionCode = transactionCode,
                CurrentStep = currentStep,
                PlannedTask = string.IsNullOrWhiteSpace(plannedTask) ? "-" : plannedTask,
                PlannedTaskTime = plannedTaskTime == DateTime.MinValue ? "-" : plannedTaskTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ResultAlert = string.IsNullOrWhiteSpace(resultAlert) ? "-" : resultAlert,
                ClarificationStatus = string.IsNullOrWhiteSpace(clarificationStatus) ? "-" : clarificationStatus,
                BidOpeningTime = FormatDisplayDateTime(bidOpeningTime),
                TaskId = taskId,
                UpdatedAt = updatedAt == DateTime.MinValue ? "-" : updatedAt.ToString("yyyy-MM-dd HH:mm:ss"),
                UpdatedAtValue = updatedAt,
                PlannedTaskTimeValue = plannedTaskTime,
                SourceJobId = sourceJobId,
                FilePath = filePath,
                FilePathPriority = filePathPriority,
                BidgenContent = ResolveBidgenContent(values, file),
                BidgenContentPriority = IsTbFillData(file) ? 2 : (HasBidgenSource(values) ? 1 : 0)
            };
        }

        /// <summary>
        /// Chooses the job's directory and a priority for it: 2 for a recorded job_result_dir, an
        /// existing subdirectory named after the job id next to the file, or a file two levels
        /// under a "done" or "failed" folder; 1 for any other file's own folder. If the recorded
        /// path cannot be made absolute, the priority set before the try is overwritten by the
        /// later steps.
        /// </summary>
        private static string ResolveJobDirectory(IDictionary<string, object> values, string file, string jobId, out int priority)
        {
            priority = 0;
            var recordedDir = FindFirst(values, "job_result_dir");
            if (!string.IsNullOrWhiteSpace(recordedDir))
            {
                try
                {
                    priority = 2;
                    // Forward slashes are turned into the platform separator so a recorded path
                    // works on Windows.
                    return Path.GetFullPath(recordedDir.Replace('/', Path.DirectorySeparatorChar));
                }
                catch
                {
                }
            }

            var directory = Path.GetDirectoryName(file) ?? "";
            if (!string.IsNullOrWhiteSpace(jobId))
            {
                var candidate = Path.Combine(directory, jobId);
                if (Directory.Exists(candidate))
                {
                    priority = 2;
                    return Path.GetFullPath(candidate);
                }
            }

            if (IsInsideJobResultDirectory(file))
            {
                priority = 2;
            }
            else
            {
                priority = 1;
            }

            try
            {
                return Path.GetFullPath(directory);
            }
            catch
            {
                return directory;
            }
        }

        /// <summary>
        /// True when the file's grandparent directory is named "done" or "failed" (any case), e.g.
        /// ".../done/abc123/result.json"; false when the path has fewer than two parent levels.
        /// </summary>
        private static bool IsInsideJobResultDirectory(string file)
        {
            var parent = Directory.GetParent(file);
            var resultDir = parent == null ? null : parent.Parent;
            if (parent == null || resultDir == null)
            {
                return false;
            }

            return string.Equals(resultDir.Name, "done", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(resultDir.Name, "failed", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTbFillData(string file)
        {
            return string.Equals(Path.GetFileName(file), "tb_fill_data.json", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks only top-level keys and counts a key as present even when its value is null.
        /// </summary>
        private static bool HasBidgenSource(IDictionary<string, object> values)
        {
            object bidgenContent;
            object pdfData;
            object bidData;
            object project;
            return TryGetDirectValue(values, "bidgen_content", out bidgenContent) ||
                TryGetDirectValue(values, "pdf_data", out pdfData) ||
                TryGetDirectValue(values, "bid_data", out bidData) ||
                TryGetDirectValue(values, "project", out project);
        }

        /// <summary>
        /// Picks the content as JSON text in this order: the whole document for tb_fill_data.json,
        /// then bidgen_content, pdf_data, bid_data, and finally a dictionary of selected top-level
        /// keys; returns "" when none of these exist or all are null.
        /// </summary>
        private static string ResolveBidgenContent(IDictionary<string, object> values, string file)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            if (IsTbFillData(file))
            {
                return serializer.Serialize(values);
            }

            object bidgen;
            if (TryGetDirectValue(values, "bidgen_content", out bidgen))
            {
                var text = bidgen as string;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        // A string bidgen_content holding JSON is parsed and re-serialized so it
                        // is stored as compact JSON rather than as a quoted string; if it is not
                        // valid JSON the code below serializes the string itself as a JSON string
                        // literal.
                        return serializer.Serialize(serializer.DeserializeObject(text));
                    }
                    catch
                    {
                    }
                }

                if (bidgen != null)
                {
                    return serializer.Serialize(bidgen);
                }
            }

            if (TryGetDirectValue(values, "pdf_data", out bidgen) && bidgen != null)
            {
                return serializer.Serialize(bidgen);
            }

            if (TryGetDirectValue(values, "bid_data", out bidgen) && bidgen != null)
            {
                return serializer.Serialize(bidgen);
            }

            // Only keys present at the top level with non-null values are copied, under the key
            // spelling given here.
            var aggregate = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            CopyDirectValue(values, aggregate, "project");
            CopyDirectValue(values, aggregate, "company");
            CopyDirectValue(values, aggregate, "personnel");
            CopyDirectValue(values, aggregate, "data");
            CopyDirectValue(values, aggregate, "project_name");
            CopyDirectValue(values, aggregate, "project_code");
            CopyDirectValue(values, aggregate, "transaction_code");
            CopyDirectValue(values, aggregate, "end_time");
            CopyDirectValue(values, aggregate, "task_id");
            if (aggregate.Count > 0)
            {
                return serializer.Serialize(aggregate);
            }

            return "";
        }

        private static void CopyDirectValue(IDictionary<string, object> source, IDictionary<string, object> target, string key)
        {
            object value;
            if (TryGetDirectValue(source, key, out value) && value != null)
            {
                target[key] = value;
            }
        }

        /// <summary>
        /// Case-insensitive lookup on this level only; returns the first matching key in
        /// enumeration order and reports true even when its value is null.
        /// </summary>
        private static bool TryGetDirectValue(IDictionary<string, object> values, string key, out object value)
        {
            value = null;
            if (values == null)
            {
                return false;
            }

            foreach (var pair in values)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the file as UTF-8 and returns null when it is missing, unreadable, not JSON, or
        /// its root is not an object.
        /// </summary>
        private static IDictionary<string, object> TryReadDictionary(string file)
        {
            try
            {
                var json = File.ReadAllText(file, Encoding.UTF8);
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                return serializer.DeserializeObject(json) as IDictionary<string, object>;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Depth-first search: all aliases are tried on this level before any nested object is
        /// entered, and nested objects are searched in enumeration order. Arrays are not searched,
        /// and "" is returned when nothing non-blank is found.
        /// </summary>
        private static string FindFirst(IDictionary<string, object> values, params string[] aliases)
        {
            var direct = FindDirect(values, aliases);
            if (!string.IsNullOrWhiteSpace(direct))
            {
                return direct;
            }

            foreach (var pair in values)
            {
                var child = pair.Value as IDictionary<string, object>;
                if (child == null)
                {
                    continue;
                }

                var found = FindFirst(child, aliases);
                if (!string.IsNullOrWhiteSpace(found))
                {
                    return found;
                }
            }

            return "";
        }

        /// <summary>
        /// For each alias in turn, returns the first matching key (case-insensitive) whose value
        /// converts to non-blank text, trimmed; null or whitespace-only values are skipped so a
        /// later key or alias can still match.
        /// </summary>
        private static string FindDirect(IDictionary<string, object> values, string[] aliases)
        {
            if (values == null)
            {
                return "";
            }

            for (var i = 0; i < aliases.Length; i++)
            {
                foreach (var pair in values)
                {
                    if (!string.Equals(pair.Key, aliases[i], StringComparison.OrdinalIgnoreCase) || pair.Value == null)
                    {
                        continue;
                    }

                    var text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture).Trim();
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Copies simple fields only where target is blank; BidOpeningTime also counts "-" as blank
        /// because CreateItem writes "-" there. ProjectKey and Status are never changed here.
        /// </summary>
        private static void FillMissing(ProjectQueueItem target, ProjectQueueItem source)
        {
            if (target == null || source == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(target.ProjectName))
            {
                target.ProjectName = source.ProjectName;
            }
            if (string.IsNullOrWhiteSpace(target.TransactionCode))
            {
                target.TransactionCode = source.TransactionCode;
            }
            if (string.IsNullOrWhiteSpace(target.CurrentStep))
            {
                target.CurrentStep = source.CurrentStep;
            }
            MergePlannedTask(target, source);
            MergeResultAlert(target, source);
            MergeClarificationStatus(target, source);
            if (string.IsNullOrWhiteSpace(target.BidOpeningTime) || target.BidOpeningTime == "-")
            {
                target.BidOpeningTime = source.BidOpeningTime;
            }
            if (string.IsNullOrWhiteSpace(target.TaskId))
            {
                target.TaskId = source.TaskId;
            }
            // The path and its priority move together, and a tie keeps target's path, so a source
            // only wins with a strictly higher priority or when target has none.
            if (!string.IsNullOrWhiteSpace(source.FilePath) &&
                (string.IsNullOrWhiteSpace(target.FilePath) || source.FilePathPriority > target.FilePathPriority))
            {
                target.FilePath = source.FilePath;
                target.FilePathPriority = source.FilePathPriority;
            }
            if (!string.IsNullOrWhiteSpace(source.BidgenContent) &&
                (string.IsNullOrWhiteSpace(target.BidgenContent) || source.BidgenContentPriority > target.BidgenContentPriority))
            {
                target.BidgenContent = source.BidgenContent;
                target.BidgenContentPriority = source.BidgenContentPriority;
            }
        }

        /// <summary>
        /// Keeps the earliest planned task that is still in the future. A source time that is unset
        /// or already past is ignored, but target's own time is not rechecked against now, so a
        /// past target time is kept unless the source offers an earlier one.
        /// </summary>
        private static void MergePlannedTask(ProjectQueueItem target, ProjectQueueItem source)
        {
            if (source.PlannedTaskTimeValue == DateTime.MinValue || source.PlannedTaskTimeValue < DateTime.Now)
            {
                return;
            }

            if (target.PlannedTaskTimeValue == DateTime.MinValue || source.PlannedTaskTimeValue < target.PlannedTaskTimeValue)
            {
                target.PlannedTaskTimeValue = source.PlannedTaskTimeValue;
                target.PlannedTaskTime = source.PlannedTaskTime;
                target.PlannedTask = source.PlannedTask;
            }
        }

        private static void MergeResultAlert(ProjectQueueItem target, ProjectQueueItem source)
        {
            if (string.IsNullOrWhiteSpace(source.ResultAlert) || source.ResultAlert == "-")
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(target.ResultAlert) && target.ResultAlert != "-")
            {
                return;
            }

            // The alert is only copied between records of the same status (any case), or into a
            // target whose status is "failed".
            if (string.Equals(target.Status, source.Status, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(target.Status, "failed", StringComparison.OrdinalIgnoreCase))
            {
                target.ResultAlert = source.ResultAlert;
            }
        }

        private static void MergeClarificationStatus(ProjectQueueItem target, ProjectQueueItem source)
        {
            if (string.IsNullOrWhiteSpace(source.ClarificationStatus) || source.ClarificationStatus == "-")
            {
                return;
            }

            // "有" from the source always replaces target's value, while "无" only fills a blank or
            // "-", so a positive clarification flag from any record survives the merge.
            if (string.IsNullOrWhiteSpace(target.ClarificationStatus) ||
                target.ClarificationStatus == "-" ||
                source.ClarificationStatus == "有")
            {
                target.ClarificationStatus = source.ClarificationStatus;
            }
        }

        private static void FindPlannedTask(IDictionary<string, object> values, string file, DateTime now, out string plannedTask, out DateTime plannedTaskTime)
        {
            plannedTask = "";
            plannedTaskTime = DateTime.MinValue;
            CollectPlannedTasks(values, file, now, ref plannedTask, ref plannedTaskTime);
        }

        /// <summary>
        /// Walks every level of the document and keeps the earliest recognised schedule time that
        /// is at or after now. For example, clarification_scheduled_at in two hours and
        /// submit_scheduled_at in one hour give "submit" with the one-hour time; values that do not
        /// parse become DateTime.MinValue and fail the now test.
        /// </summary>
        private static void CollectPlannedTasks(IDictionary<string, object> values, string file, DateTime now, ref string plannedTask, ref DateTime plannedTaskTime)
        {
            if (values == null)
            {
                return;
            }

            foreach (var pair in values)
            {
                var taskName = PlannedTaskName(pair.Key, values, file);
                if (taskName.Length > 0 && pair.Value != null)
                {
                    var scheduledAt = ParseDateTime(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                    if (scheduledAt >= now && (plannedTaskTime == DateTime.MinValue || scheduledAt < plannedTaskTime))
                    {
                        plannedTaskTime = scheduledAt;
                        plannedTask = taskName;
                    }
                }

                var child = pair.Value as IDictionary<string, object>;
                if (child != null)
                {
                    // Nested objects are searched after their own key was checked, so a schedule
                    // key at any depth can be chosen.
                    CollectPlannedTasks(child, file, now, ref plannedTask, ref plannedTaskTime);
                }
            }
        }

        /// <summary>
        /// Maps a key to a task name, or "" when the key is not a schedule key. The three specific
        /// keys have fixed names; for due_at, execute_at and scheduled_at the name comes from a
        /// step key in the same object, then from the file name, with "submit_bid" and "sign_in"
        /// shortened to "submit" and "signin".
        /// </summary>
        private static string PlannedTaskName(string key, IDictionary<string, object> values, string file)
        {
            if (string.Equals(key, "clarification_scheduled_at", StringComparison.OrdinalIgnoreCase))
            {
                return "clarification_check";
            }
            if (string.Equals(key, "submit_scheduled_at", StringComparison.OrdinalIgnoreCase))
            {
                return "submit";
            }
            if (string.Equals(key, "signin_scheduled_at", StringComparison.OrdinalIgnoreCase))
            {
                return "signin";
            }

            if (!string.Equals(key, "due_at", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(key, "execute_at", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(key, "scheduled_at", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            var declaredStep = FindDirect(values, new[] { "scheduled_step", "planned_task", "task_type", "taskType" });
            if (!string.IsNullOrWhiteSpace(declaredStep))
            {
                return declaredStep;
            }

            var fileStep = InferStepFromFileName(file);
            if (string.Equals(fileStep, "submit_bid", StringComparison.OrdinalIgnoreCase))
            {
                return "submit";
            }
            if (string.Equals(fileStep, "sign_in", StringComparison.OrdinalIgnoreCase))
            {
                return "signin";
            }
            return fileStep;
        }

        private static string ResolveResultAlert(IDictionary<string, object> values)
        {
            // An "error" or "code" value wins unless it is the literal text "null" in any case;
            // only then are the message keys used.
            var code = FindFirst(values, "error", "code");
            if (!string.IsNullOrWhiteSpace(code) && !string.Equals(code, "null", StringComparison.OrdinalIgnoreCase))
            {
                return code;
            }

            var message = FindFirst(values, "error_message", "msg");
            // Messages longer than 60 characters are cut to 60 and an ellipsis added, e.g. a
            // 75-character message becomes 61 characters.
            if (message.Length > 60)
            {
                return message.Substring(0, 60) + "…";
            }
            return message;
        }

        /// <summary>
        /// Returns "" when neither key exists anywhere, so the display shows "-" rather than "无"
        /// for documents that say nothing about clarification.
        /// </summary>
        private static string ResolveClarificationStatus(IDictionary<string, object> values)
        {
            object value;
            if (!TryFindValue(values, out value, "hasclarification", "has_clarification_file"))
            {
                return "";
            }
            return IsTrueValue(value) ? "有" : "无";
        }

        /// <summary>
        /// Unlike FindFirst this returns the raw value and stops at the first matching key even if
        /// its value is null or empty; this level is searched fully before nested objects.
        /// </summary>
        private static bool TryFindValue(IDictionary<string, object> values, out object value, params string[] aliases)
        {
            value = null;
            if (values == null)
            {
                return false;
            }

            for (var i = 0; i < aliases.Length; i++)
            {
                foreach (var pair in values)
                {
                    if (string.Equals(pair.Key, aliases[i], StringComparison.OrdinalIgnoreCase))
                    {
                        value = pair.Value;
                        return true;
                    }
                }
            }

            foreach (var pair in values)
            {
                var child = pair.Value as IDictionary<string, object>;
                if (child != null && TryFindValue(child, out value, aliases))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for a boolean true or for the text "true" (any case) or "1" after trimming;
        /// everything else, including null, is false.
        /// </summary>
        private static bool IsTrueValue(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            var text = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1";
        }

        /// <summary>
        /// When the two statuses fall on different sides of the split between active states
        /// (running, pending, scheduled, priority 3 and up) and finished or unknown ones, the
        /// active one is newer; otherwise the later UpdatedAtValue wins, and a tie counts the
        /// candidate as newer.
        /// </summary>
        private static bool IsNewer(ProjectQueueItem candidate, ProjectQueueItem existing)
        {
            if (StatusPriority(candidate.Status) != StatusPriority(existing.Status))
            {
                var candidateStatusIsCurrentState = StatusPriority(candidate.Status) >= 3;
                var existingStatusIsCurrentState = StatusPriority(existing.Status) >= 3;
                if (candidateStatusIsCurrentState != existingStatusIsCurrentState)
                {
                    return candidateStatusIsCurrentState;
                }
            }
            return candidate.UpdatedAtValue >= existing.UpdatedAtValue;
        }

        /// <summary>
        /// Prefers the transaction code, then the task id, then the project name, then the job id;
        /// the prefix keeps equal text from different sources apart, e.g. code "A1" gives "code:A1"
        /// and task id "A1" gives "task:A1".
        /// </summary>
        private static string BuildProjectKey(ProjectQueueItem item)
        {
            if (!string.IsNullOrWhiteSpace(item.TransactionCode))
            {
                return "code:" + item.TransactionCode;
            }
            if (!string.IsNullOrWhiteSpace(item.TaskId))
            {
                return "task:" + item.TaskId;
            }
            if (!string.IsNullOrWhiteSpace(item.ProjectName))
            {
                return "name:" + item.ProjectName;
            }
            return "job:" + item.SourceJobId;
        }

        private static string InferJobIdFromFile(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file) ?? "";
            var dot = name.IndexOf('.');
            return dot >= 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// Returns the text after "task_" of the nearest ancestor folder whose name starts with it,
        /// e.g. ".../task_42/job.json" gives "42", or "" when none does.
        /// </summary>
        private static string InferTaskIdFromPath(string file)
        {
            for (var parent = Directory.GetParent(file); parent != null; parent = parent.Parent)
            {
                if (parent.Name.StartsWith("task_", StringComparison.OrdinalIgnoreCase))
                {
                    return parent.Name.Substring(5);
                }
            }
            return "";
        }

        /// <summary>
        /// For "mqtt_task_42_sign_in.json" this returns "42"; names without the prefix give "".
        /// </summary>
        private static string InferTaskIdFromFileName(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file) ?? "";
            const string prefix = "mqtt_task_";
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            var rest = name.Substring(prefix.Length);
            var underscore = rest.IndexOf('_');
            return underscore >= 0 ? rest.Substring(0, underscore) : rest;
        }

        /// <summary>
        /// Uses the text after the last dot of the extension-less name, e.g. "abc.submit_bid.json"
        /// gives "submit_bid". Otherwise a "mqtt_task_" name yields everything after the underscore
        /// that ends the id, e.g. "mqtt_task_42_sign_in.json" gives "sign_in"; other names give "".
        /// </summary>
        private static string InferStepFromFileName(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file) ?? "";
            var dot = name.LastIndexOf('.');
            if (dot >= 0 && dot < name.Length - 1)
            {
                return name.Substring(dot + 1);
            }

            const string prefix = "mqtt_task_";
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                var underscore = name.IndexOf('_', prefix.Length);
                if (underscore >= 0 && underscore < name.Length - 1)
                {
                    return name.Substring(underscore + 1);
                }
            }

            return "";
        }

        private static string NormalizeStatus(string directoryName)
        {
            return (directoryName ?? "").ToLowerInvariant();
        }

        /// <summary>
        /// Parseable times are reformatted; unparseable text is shown as it is and blank input as
        /// "-".
        /// </summary>
        internal static string FormatDisplayDateTime(string value)
        {
            var parsed = ParseDateTime(value);
            if (parsed != DateTime.MinValue)
            {
                return parsed.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return string.IsNullOrWhiteSpace(value) ? "-" : value;
        }

        /// <summary>
        /// Tries the current culture, then the invariant culture, then whole-number Unix time.
        /// Numbers inside the seconds range are used as they are and numbers inside a range 1000
        /// times larger are read as milliseconds, e.g. 1700000000000 becomes 1700000000 seconds;
        /// anything else, including null or blank input, gives DateTime.MinValue.
        /// </summary>
        private static DateTime ParseDateTime(string value)
        {
            DateTime parsed;
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out parsed) ||
                DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed))
            {
                return parsed;
            }

            long epochSeconds;
            if (!long.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out epochSeconds))
            {
                return DateTime.MinValue;
            }

            const long min = 946684800L;
            const long max = 7258118400L;
            long adjustedEpochSeconds;
            if (epochSeconds >= min && epochSeconds <= max)
            {
                adjustedEpochSeconds = epochSeconds;
            }
            else if (epochSeconds >= min * 1000 && epochSeconds <= max * 1000)
            {
                adjustedEpochSeconds = epochSeconds / 1000;
            }
            else
            {
                return DateTime.MinValue;
            }

            try
            {
                // The epoch result is converted from UTC to local time so it matches the
                // culture-parsed times, which carry no zone.
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(adjustedEpochSeconds).ToLocalTime();
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Sorts higher status priority first and, within one status, the most recently updated
        /// first.
        /// </summary>
        private static int CompareItems(ProjectQueueItem left, ProjectQueueItem right)
        {
            var statusOrder = StatusPriority(right.Status).CompareTo(StatusPriority(left.Status));
            if (statusOrder == 0)
            {
                return right.UpdatedAtValue.CompareTo(left.UpdatedAtValue);
            }
            return statusOrder;
        }

        /// <summary>
        /// Ranks running 5, pending 4, scheduled 3, failed 2, done 1 and any other status 0,
        /// comparing case-insensitively.
        /// </summary>
        private static int StatusPriority(string status)
        {
            if (string.Equals(status, "running", StringComparison.OrdinalIgnoreCase))
            {
                return 5;
            }
            if (string.Equals(status, "pending", StringComparison.OrdinalIgnoreCase))
            {
                return 4;
            }
            if (string.Equals(status, "scheduled", StringComparison.OrdinalIgnoreCase))
            {
                return 3;
            }
            if (string.Equals(status, "failed", StringComparison.OrdinalIgnoreCase))
            {
                return 2;
            }
            if (string.Equals(status, "done", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            return 0;
        }
    }
}
