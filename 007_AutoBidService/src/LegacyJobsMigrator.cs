/*
 * Moves a folder-based legacy job queue, kept in a "jobs" folder under the data directory, into
 * the job database and then deletes that folder. MigrateAndRemove first checks the folder layout
 * and reads per-job retry counts, parses every status folder's JSON files into JobRecords, and
 * checks that each artifact folder and retry file matches a parsed job. It then links scheduled
 * jobs to generation parents, orders the records, copies artifacts through verified staging
 * folders, and imports each record with its payload. After reconciling and validating the import,
 * it deletes the legacy folder; any exception thrown earlier leaves that folder in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidService
{
    internal static class LegacyJobsMigrator
    {
        /// <summary>
        /// Status folders in scan order. ValidateRoot also accepts a "retry" folder beside these,
        /// and BuildRecord imports jobs from "running" as "pending".
        /// </summary>
        private static readonly string[] StatusDirectories = new[] { "pending", "running", "scheduled", "done", "failed" };

        /// <summary>
        /// Returns how many jobs were imported, or 0 when there is no jobs folder. The database is
        /// initialized before that check, so it is prepared even when nothing is migrated.
        /// </summary>
        public static int MigrateAndRemove(string baseDirectory)
        {
            string dataDir = RuntimePaths.GetDataDirectory(baseDirectory);
            JobDatabase.Initialize(dataDir);
            string jobsDir = Path.Combine(dataDir, "jobs");
            if (!Directory.Exists(jobsDir)) return 0;
            // Layout checks run before any file is parsed, so an unknown file or folder aborts the
            // migration before anything is imported.
            ValidateRoot(jobsDir);
            Dictionary<string, int> retries = ReadRetries(jobsDir);
            List<JobRecord> imported = new List<JobRecord>();
            // Maps a source job id (case-insensitive) to its artifact folder. If two JSON files
            // share a source id, the later one in scan order wins.
            Dictionary<string, string> directories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<JobRecord, string> sourceIds = new Dictionary<JobRecord, string>();
            foreach (string status in StatusDirectories)
            {
                string directory = Path.Combine(jobsDir, status);
                if (!Directory.Exists(directory)) continue;
                foreach (string file in Directory.GetFiles(directory, "*.json", SearchOption.TopDirectoryOnly))
                {
                    string json = File.ReadAllText(file, Encoding.UTF8);
                    IDictionary<string, object> values = Deserialize(json, file);
                    string sourceJobId;
                    JobRecord record = BuildRecord(file, status, json, values, retries, out sourceJobId);
                    imported.Add(record);
                    sourceIds[record] = sourceJobId;
                    // An artifact folder sits beside the JSON file and is named after the source
                    // job id, e.g. jobs/done/A1.json pairs with jobs/done/A1.
                    string sourceArtifact = Path.Combine(Path.GetDirectoryName(file), sourceJobId);
                    if (Directory.Exists(sourceArtifact)) directories[sourceJobId] = sourceArtifact;
                }
            }
            ValidateArtifactDirectories(jobsDir, sourceIds.Values);
            HashSet<string> artifactJobIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string id in sourceIds.Values) artifactJobIds.Add(id);
            // Every retry file must name a job parsed above; a count with no matching job aborts
            // the migration.
            foreach (string id in retries.Keys)
            {
                if (!artifactJobIds.Contains(id)) throw new InvalidDataException("Orphan legacy retry record: " + id);
            }
            // Parent links are set before sorting because CompareMigrationOrder puts records
            // without a ParentId first.
            LinkScheduledParents(imported);
            imported.Sort(CompareMigrationOrder);
            Dictionary<string, string> payloads = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (JobRecord record in imported)
            {
                // The payload comes from tb_fill_data.json in the artifact folder; if that is
                // absent or empty, it comes from the file named by json_file in the result.
                string payload = "";
                string sourceDirectory;
                string sourceJobId = sourceIds[record];
                if (directories.TryGetValue(sourceJobId, out sourceDirectory))
                {
                    string primaryPayload = Path.Combine(sourceDirectory, "tb_fill_data.json");
                    if (File.Exists(primaryPayload)) payload = File.ReadAllText(primaryPayload, Encoding.UTF8);
                    // CopyLegacyArtifacts returns "" when the folder holds only .json files, so
                    // ArtifactPath can stay empty even when an artifact folder exists.
                    record.ArtifactPath = CopyLegacyArtifacts(dataDir, record.Id, sourceDirectory);
                }
                else if (record.CurrentStepStatus == "done")
                {
                    // Done jobs without an artifact folder take their artifacts from the file
                    // paths listed in their legacy JSON.
                    record.ArtifactPath = CopyResultArtifacts(dataDir, record.Id, record.ResultJson);
                }
                if (payload.Length == 0) payload = ReadBidgenFromResult(record.ResultJson);
                // Payloads are kept under the new record Id so ValidateLegacyImport can compare
                // them with what was stored.
                payloads[record.Id] = payload;
                JobDatabase.ImportLegacy(dataDir, record, payload);
            }
            List<string> migratedJobIds = new List<string>();
            foreach (JobRecord record in imported) migratedJobIds.Add(record.Id);
            JobDatabase.ReconcileLegacyProjects(dataDir, migratedJobIds);
            JobDatabase.ValidateLegacyImport(dataDir, imported, payloads);
            // Safety check before the recursive delete: the path must resolve to dataDir/jobs and
            // the folder itself must be named "jobs".
            string expectedJobsPath = Path.GetFullPath(Path.Combine(dataDir, "jobs"));
            if (!String.Equals(Path.GetFullPath(jobsDir), expectedJobsPath, StringComparison.OrdinalIgnoreCase)
                || !String.Equals(new DirectoryInfo(jobsDir).Name, "jobs", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Refusing to remove an unexpected legacy jobs path: " + jobsDir);
            }
            // Deletes the retry folder and the legacy artifact folders along with the queue files.
            // Their contents were copied into the artifacts folder above.
            Directory.Delete(jobsDir, true);
            Logger.Info("Legacy jobs migration completed. Imported=" + imported.Count + ", Removed=" + jobsDir);
            return imported.Count;
        }

        /// <summary>
        /// Builds one JobRecord from a legacy JSON file and returns, through sourceJobId, the id
        /// that retry files and artifact folders are keyed on. The type comes from step, task_type
        /// or scheduled_step, with nested objects searched too, or else from the file name suffix.
        /// The aliases "submit" and "signin" are normalized. An unsupported type or a missing id
        /// throws.
        /// </summary>
        private static JobRecord BuildRecord(string file, string directoryStatus, string json, IDictionary<string, object> values,
            IDictionary<string, int> retries, out string sourceJobId)
        {
            string type = First(values, "step", "task_type", "scheduled_step");
            if (type.Length == 0) type = InferJobType(file);
            if (type == "submit") type = "submit_bid";
            if (type == "signin") type = "sign_in";
            if (!IsSupported(type)) throw new InvalidDataException("Unsupported legacy job type in " + file + ": " + type);
            sourceJobId = First(values, "jobid", "job_id");
            // Falls back to the file name with a ".type" suffix removed, e.g. "A1.gen_bid.json"
            // gives "A1". A name without that suffix is used whole.
            if (sourceJobId.Length == 0) sourceJobId = InferJobId(file, type);
            if (sourceJobId.Length == 0) throw new InvalidDataException("Legacy job has no job id: " + file);
            // A job found in "running" is imported as pending; every other folder name becomes the
            // status as is.
            string status = directoryStatus == "running" ? "pending" : directoryStatus;
            string taskId = First(values, "task_id", "taskId");
            if (taskId.Length == 0) taskId = InferTaskId(file);
            // Dates that are missing or cannot be parsed become DateTime.MinValue. Only created
            // falls back to the file's creation time, and updated always comes from the file's
            // last write time.
            DateTime dueAt = Date(First(values, "due_at", "scheduled_at"));
            DateTime created = Date(First(values, "created_at"));
            DateTime started = Date(First(values, "started_at"));
            DateTime finished = Date(First(values, "finished_at", "timestamp"));
            if (created == DateTime.MinValue) created = File.GetCreationTime(file);
            DateTime updated = File.GetLastWriteTime(file);
            int retryCount;
            // The count is taken from a top-level retry_count or retryCount first, then from
            // retry/<id>.txt, and is otherwise 0. Negative values are clamped to 0.
            if (!Int32.TryParse(Direct(values, "retry_count", "retryCount"), NumberStyles.Integer, CultureInfo.InvariantCulture, out retryCount)
                && !retries.TryGetValue(sourceJobId, out retryCount))
            {
                retryCount = 0;
            }
            retryCount = Math.Max(0, retryCount);
            // plannedTask is the raw scheduled_step, so a scheduled step "submit" stays "submit"
            // here even though type was normalized to "submit_bid".
            string plannedTask = directoryStatus == "scheduled" ? First(values, "scheduled_step") : "";
            // A dedupe key is set only for scheduled jobs that have both values, e.g. task "T7"
            // with step "sign_in" gives "mqtt_task:T7:sign_in".
            string dedupe = directoryStatus == "scheduled" && taskId.Length > 0 && plannedTask.Length > 0
                ? "mqtt_task:" + taskId + ":" + plannedTask
                : "";
            // Only done and failed jobs keep the whole legacy JSON as ResultJson.
            bool complete = directoryStatus == "done" || directoryStatus == "failed";
            // MaxRetries is 3 for gen_bid and sign_in, 0 for submit_bid, and 1 for every other
            // supported type.
            return new JobRecord
            {
                Id = LegacyJobId(sourceJobId, created),
                TaskId = taskId,
                JobType = type,
                PlannedTask = plannedTask,
                CurrentStepStatus = status,
                PayloadJson = json,
                ResultJson = complete ? json : "",
                ScheduledAt = dueAt,
                CreatedAt = created,
                StartedAt = started,
                FinishedAt = finished,
                UpdatedAt = updated,
                RetryCount = retryCount,
                MaxRetries = type == "gen_bid" || type == "sign_in" ? 3 : (type == "submit_bid" ? 0 : 1),
                DedupeKey = dedupe,
                ErrorCode = Direct(values, "error"),
                ErrorMessage = Direct(values, "error_message")
            };
        }

        /// <summary>
        /// For each scheduled record that has a TaskId and no ParentId, picks as parent the
        /// generation-type record with the same TaskId (case-insensitive) and the latest
        /// MigrationTime. A time tie goes to the larger Id. Scheduled records with no matching
        /// generation record stay unlinked.
        /// </summary>
        private static void LinkScheduledParents(IList<JobRecord> records)
        {
            foreach (JobRecord child in records)
            {
                if (!String.Equals(child.CurrentStepStatus, "scheduled", StringComparison.OrdinalIgnoreCase)
                    || String.IsNullOrWhiteSpace(child.TaskId)
                    || !String.IsNullOrWhiteSpace(child.ParentId))
                {
                    continue;
                }
                JobRecord parent = null;
                foreach (JobRecord candidate in records)
                {
                    if (String.Equals(candidate.TaskId, child.TaskId, StringComparison.OrdinalIgnoreCase) && IsGeneration(candidate.JobType))
                    {
                        if (parent == null || CompareRecordTime(candidate, parent) > 0) parent = candidate;
                    }
                }
                if (parent != null) child.ParentId = parent.Id;
            }
        }

        /// <summary>
        /// Sort order: records without a ParentId come first (false sorts before true), then by
        /// ascending MigrationTime, then by Id.
        /// </summary>
        private static int CompareMigrationOrder(JobRecord left, JobRecord right)
        {
            int parentOrder = (!String.IsNullOrWhiteSpace(left.ParentId)).CompareTo(!String.IsNullOrWhiteSpace(right.ParentId));
            if (parentOrder != 0) return parentOrder;
            int timeOrder = MigrationTime(left).CompareTo(MigrationTime(right));
            if (timeOrder == 0) return String.Compare(left.Id, right.Id, StringComparison.OrdinalIgnoreCase);
            return timeOrder;
        }

        /// <summary>
        /// Positive when left is later; LinkScheduledParents uses this to keep the most recent
        /// candidate.
        /// </summary>
        private static int CompareRecordTime(JobRecord left, JobRecord right)
        {
            int byTime = MigrationTime(left).CompareTo(MigrationTime(right));
            return byTime == 0 ? String.Compare(left.Id, right.Id, StringComparison.OrdinalIgnoreCase) : byTime;
        }

        /// <summary>
        /// Uses the first of FinishedAt, UpdatedAt and CreatedAt that is not DateTime.MinValue.
        /// </summary>
        private static DateTime MigrationTime(JobRecord record)
        {
            if (record.FinishedAt != DateTime.MinValue) return record.FinishedAt;
            if (record.UpdatedAt != DateTime.MinValue) return record.UpdatedAt;
            return record.CreatedAt;
        }

        private static bool IsGeneration(string jobType)
        {
            return String.Equals(jobType, "gen_bid", StringComparison.OrdinalIgnoreCase)
                || String.Equals(jobType, "gen_pdf_bid", StringComparison.OrdinalIgnoreCase)
                || String.Equals(jobType, "gen_pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the folder's top-level files, except .json files, into artifacts/&lt;sanitized
        /// id&gt;.staging and checks each copy's length and SHA-256. It then swaps the staging
        /// folder into the target, so the target is replaced only after every file is verified.
        /// Returns "" and creates nothing when there is nothing to copy.
        /// </summary>
        private static string CopyLegacyArtifacts(string dataDirectory, string jobId, string sourceDirectory)
        {
            string[] files = Directory.GetFiles(sourceDirectory, "*", SearchOption.TopDirectoryOnly);
            List<string> source = new List<string>();
            foreach (string file in files)
            {
                if (!String.Equals(Path.GetExtension(file), ".json", StringComparison.OrdinalIgnoreCase)) source.Add(file);
            }
            if (source.Count == 0) return "";
            string artifactRoot = Path.Combine(dataDirectory, "artifacts");
            string target = Path.Combine(artifactRoot, Sanitize(jobId));
            string staging = target + ".staging";
            Directory.CreateDirectory(artifactRoot);
            // Clears a leftover staging folder so files from it cannot be moved into the target.
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            Directory.CreateDirectory(staging);
            foreach (string sourceFile in source)
            {
                string destination = Path.Combine(staging, Path.GetFileName(sourceFile));
                File.Copy(sourceFile, destination, true);
                if (new FileInfo(sourceFile).Length != new FileInfo(destination).Length || !SameHash(sourceFile, destination))
                {
                    throw new IOException("Artifact verification failed: " + sourceFile);
                }
            }
            if (Directory.Exists(target)) Directory.Delete(target, true);
            Directory.Move(staging, target);
            return target;
        }

        /// <summary>
        /// Same staging copy for the files named by docx_file, pdf_file, signed_pdf and bid-file in
        /// the result JSON, with nested objects searched. A result that cannot be parsed, or is not
        /// an object, gives "". A listed path that does not exist throws. Forward slashes become
        /// the platform separator.
        /// </summary>
        private static string CopyResultArtifacts(string dataDirectory, string jobId, string resultJson)
        {
            IDictionary<string, object> result;
            try
            {
                result = new JavaScriptSerializer().DeserializeObject(resultJson) as IDictionary<string, object>;
            }
            catch
            {
                return "";
            }
            if (result == null) return "";
            List<string> source = new List<string>();
            foreach (string key in new[] { "docx_file", "pdf_file", "signed_pdf", "bid-file" })
            {
                string path = First(result, key).Replace('/', Path.DirectorySeparatorChar);
                if (path.Length == 0) continue;
                if (!File.Exists(path)) throw new FileNotFoundException("Legacy result artifact does not exist: " + key, path);
                source.Add(path);
            }
            if (source.Count == 0) return "";
            string artifactRoot = Path.Combine(dataDirectory, "artifacts");
            string target = Path.Combine(artifactRoot, Sanitize(jobId));
            string staging = target + ".staging";
            Directory.CreateDirectory(artifactRoot);
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            Directory.CreateDirectory(staging);
            foreach (string sourceFile in source)
            {
                string destination = Path.Combine(staging, Path.GetFileName(sourceFile));
                File.Copy(sourceFile, destination, true);
                if (new FileInfo(sourceFile).Length != new FileInfo(destination).Length || !SameHash(sourceFile, destination))
                {
                    throw new IOException("Artifact verification failed: " + sourceFile);
                }
            }
            if (Directory.Exists(target)) Directory.Delete(target, true);
            Directory.Move(staging, target);
            return target;
        }

        /// <summary>
        /// The root may hold only the five status folders plus "retry", and no files. The status
        /// folders may hold only .json files at their top level. Subfolders are allowed there
        /// because they are artifact folders. The retry folder's files are checked in ReadRetries.
        /// </summary>
        private static void ValidateRoot(string jobsDirectory)
        {
            HashSet<string> directories = new HashSet<string>(StatusDirectories, StringComparer.OrdinalIgnoreCase) { "retry" };
            foreach (string directory in Directory.GetDirectories(jobsDirectory, "*", SearchOption.TopDirectoryOnly))
            {
                if (!directories.Contains(Path.GetFileName(directory))) throw new InvalidDataException("Unknown legacy jobs directory: " + directory);
            }
            foreach (string file in Directory.GetFiles(jobsDirectory, "*", SearchOption.TopDirectoryOnly)) throw new InvalidDataException("Unknown file in legacy jobs root: " + file);
            foreach (string status in StatusDirectories)
            {
                string directory = Path.Combine(jobsDirectory, status);
                if (!Directory.Exists(directory)) continue;
                foreach (string file in Directory.GetFiles(directory, "*", SearchOption.TopDirectoryOnly))
                {
                    if (!String.Equals(Path.GetExtension(file), ".json", StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("Unknown legacy queue file: " + file);
                }
            }
        }

        /// <summary>
        /// Only done and failed folders are checked for artifact folders without a job.
        /// </summary>
        private static void ValidateArtifactDirectories(string jobsDirectory, ICollection<string> sourceIds)
        {
            HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string id in sourceIds) ids.Add(id);
            foreach (string status in new[] { "done", "failed" })
            {
                string directory = Path.Combine(jobsDirectory, status);
                if (!Directory.Exists(directory)) continue;
                foreach (string artifact in Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly))
                {
                    if (!ids.Contains(Path.GetFileName(artifact))) throw new InvalidDataException("Orphan legacy artifact directory: " + artifact);
                }
            }
        }

        /// <summary>
        /// The id is "JOB_", the creation time as yyyyMMddHHmmssfff (17 digits), "_", and the first
        /// three bytes of the source id's SHA-256 as six uppercase hex characters.
        /// </summary>
        private static string LegacyJobId(string sourceJobId, DateTime createdAt)
        {
            byte[] hash;
            using (SHA256 sha = SHA256.Create()) hash = sha.ComputeHash(Encoding.UTF8.GetBytes(sourceJobId ?? ""));
            return "JOB_" + createdAt.ToString("yyyyMMddHHmmssfff") + "_" + BitConverter.ToString(hash, 0, 3).Replace("-", "");
        }

        /// <summary>
        /// Each retry/&lt;sourceId&gt;.txt file holds one integer. A file with another extension,
        /// or text that cannot be parsed, throws. Negative values are clamped to 0.
        /// </summary>
        private static Dictionary<string, int> ReadRetries(string jobsDirectory)
        {
            Dictionary<string, int> retries = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string directory = Path.Combine(jobsDirectory, "retry");
            if (!Directory.Exists(directory)) return retries;
            foreach (string file in Directory.GetFiles(directory, "*", SearchOption.TopDirectoryOnly))
            {
                if (!String.Equals(Path.GetExtension(file), ".txt", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Unknown retry file: " + file);
                int value;
                if (!Int32.TryParse(File.ReadAllText(file, Encoding.UTF8).Trim(), out value))
                    throw new InvalidDataException("Invalid retry count: " + file);
                retries[Path.GetFileNameWithoutExtension(file)] = Math.Max(0, value);
            }
            return retries;
        }

        private static IDictionary<string, object> Deserialize(string json, string file)
        {
            try
            {
                // MaxJsonLength is raised so large legacy files are not rejected for their size.
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                IDictionary<string, object> values = serializer.DeserializeObject(json) as IDictionary<string, object>;
                if (values == null) throw new InvalidDataException("JSON root is not an object: " + file);
                return values;
            }
            catch (Exception ex)
            {
                // Every failure, including the non-object error thrown just above, is wrapped in
                // an InvalidDataException that names the file.
                throw new InvalidDataException("Invalid legacy JSON: " + file, ex);
            }
        }

        /// <summary>
        /// Tries the keys in priority order, case-insensitively, skipping null values. Only when no
        /// key matches at this level does it search nested objects depth-first, in enumeration
        /// order. Arrays are not searched. A matching key with an empty string returns "" at once,
        /// so later keys are not tried. Numbers are converted with the invariant culture, e.g. 3
        /// becomes "3".
        /// </summary>
        private static string First(IDictionary<string, object> values, params string[] keys)
        {
            if (values == null) return "";
            foreach (string key in keys)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (!String.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) || pair.Value == null) continue;
                    return Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                }
            }
            foreach (KeyValuePair<string, object> pair in values)
            {
                IDictionary<string, object> nested = pair.Value as IDictionary<string, object>;
                string nestedValue = nested == null ? "" : First(nested, keys);
                if (nestedValue.Length > 0) return nestedValue;
            }
            return "";
        }

        /// <summary>
        /// Matches a ".type" or "_type" ending, e.g. "A1_sign_in" gives "sign_in". The "submit" and
        /// "signin" aliases are not inferred here.
        /// </summary>
        private static string InferJobType(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            foreach (string type in new[] { "clarification_check", "gen_pdf_bid", "submit_bid", "sign_in", "gen_pdf", "gen_bid" })
            {
                if (name.EndsWith("." + type, StringComparison.OrdinalIgnoreCase) || name.EndsWith("_" + type, StringComparison.OrdinalIgnoreCase)) return type;
            }
            return "";
        }

        /// <summary>
        /// Removes only a ".type" suffix, so "A1_sign_in" keeps its whole name as the id.
        /// </summary>
        private static string InferJobId(string file, string type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            string suffix = "." + type;
            return name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - suffix.Length) : name;
        }

        /// <summary>
        /// Reads the text between "mqtt_task_" and "_submit", or else "_signin", e.g.
        /// "mqtt_task_T7_submit_bid" gives "T7". Returns "" if the prefix is missing, if neither
        /// marker is found, or if the marker comes right after the prefix.
        /// </summary>
        private static string InferTaskId(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (!name.StartsWith("mqtt_task_", StringComparison.OrdinalIgnoreCase)) return "";
            int submit = name.IndexOf("_submit", "mqtt_task_".Length, StringComparison.OrdinalIgnoreCase);
            if (submit < 0) submit = name.IndexOf("_signin", "mqtt_task_".Length, StringComparison.OrdinalIgnoreCase);
            if (submit <= "mqtt_task_".Length) return "";
            return name.Substring("mqtt_task_".Length, submit - "mqtt_task_".Length);
        }

        private static bool IsSupported(string value)
        {
            foreach (string type in new[] { "gen_bid", "gen_pdf_bid", "gen_pdf", "submit_bid", "sign_in", "clarification_check" })
            {
                if (String.Equals(value, type, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        private static DateTime Date(string value)
        {
            DateTime parsed;
            // Parses with the current culture. Empty text or text that cannot be parsed gives
            // MinValue, which callers treat as missing.
            return DateTime.TryParse(value, out parsed) ? parsed : DateTime.MinValue;
        }

        /// <summary>
        /// Replaces characters that are not allowed in file names with '_', so the id can be used
        /// as a folder name.
        /// </summary>
        private static string Sanitize(string value)
        {
            foreach (char character in Path.GetInvalidFileNameChars()) value = value.Replace(character, '_');
            return value;
        }

        /// <summary>
        /// Like First, but looks only at the top level, never at nested objects.
        /// </summary>
        private static string Direct(IDictionary<string, object> values, params string[] keys)
        {
            if (values == null) return "";
            foreach (string key in keys)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (String.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) && pair.Value != null)
                        return Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                }
            }
            return "";
        }

        /// <summary>
        /// Compares the SHA-256 digests of both files; the hash object is reused, one file after
        /// the other.
        /// </summary>
        private static bool SameHash(string left, string right)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream leftStream = File.OpenRead(left))
            using (FileStream rightStream = File.OpenRead(right))
            {
                return Convert.ToBase64String(sha.ComputeHash(leftStream)) == Convert.ToBase64String(sha.ComputeHash(rightStream));
            }
        }

        /// <summary>
        /// Returns the text of the file named by json_file in the result. Returns "" for an empty
        /// result, a missing key, a missing file or JSON that cannot be parsed. An invalid path, IO
        /// errors and access errors are rethrown, so they abort the migration.
        /// </summary>
        private static string ReadBidgenFromResult(string resultJson)
        {
            if (String.IsNullOrWhiteSpace(resultJson)) return "";
            try
            {
                string path = First(new JavaScriptSerializer().DeserializeObject(resultJson) as IDictionary<string, object>, "json_file")
                    .Replace('/', Path.DirectorySeparatorChar);
                if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) throw new IOException("Legacy result json_file path is invalid: " + path);
                return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
            }
            catch (IOException)
            {
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch
            {
                return "";
            }
        }
    }
}
