using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Web.Script.Serialization;

namespace AutoBidShared {
    /// <summary>
    /// The class holds no in-memory state: each public method opens its own connection, does its
    /// work inside one transaction where it needs to, and disposes the connection before returning,
    /// so the database rows are the only state shared between calls and processes.
    /// </summary>
    public static class JobDatabase {
        /// <summary>
        /// Spacing, in minutes, between starts inside one company/source/job-type group; for
        /// example an operation completed at 09:00 makes the group's next allowed start 09:10, and
        /// reflow gives the following queued jobs 09:10, 09:20 and so on.
        /// </summary>
        public const int CompanyOperationIntervalMinutes = 10;
        /// <summary>
        /// Stands in for the company when a payload has no company_code, so all such jobs of one
        /// source type and job type share a single gate group and are spaced against each other.
        /// </summary>
        private const string LegacyCompanyKey = "__LEGACY__";
        /// <summary>
        /// Column list shared by ReadAll, SelectOne, SelectOneForSource and RefreshProject; ReadJob
        /// reads every one of these names from the record, so a column added to ReadJob must also
        /// be added here or the lookup by name fails.
        /// </summary>
        private const string JobColumns = "id,project_id,task_id,parent_id,plan_root_id,depends_on_id,generation_id,"
            + "business_fingerprint,dedupe_key,job_type,source_type,planned_task,current_step_status,payload_json,result_json,"
            + "scheduled_at,next_attempt_at,created_at,started_at,finished_at,updated_at,"
            + "retry_count,max_retries,lease_owner,lease_until,artifact_retry_count,artifact_path,error_code,error_message";

        /// <summary>
        /// Records that a submission for one plan root and generation reached verified state 1,
        /// after validation and Initialize; inside one transaction it compares any stored
        /// checkpoint and refuses a different record id, project code or artifact hash, otherwise
        /// it writes or rewrites the row so ScheduleValtatoFollowUpsAtomically can later require
        /// it.
        /// </summary>
        public static void SaveValtatoSubmissionCheckpoint(string dataDirectory, ValtatoSubmissionCheckpoint checkpoint) {
            ValidateCheckpoint(checkpoint);
            Initialize(dataDirectory);
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                EnsureValtatoSchema(connection, transaction);
                var existing = ReadValtatoCheckpoint(connection, transaction, checkpoint.PlanRootId, checkpoint.GenerationId);
                // Incoming values are trimmed before comparing because the stored row was trimmed
                // when written; the hash is compared case-insensitively because it is stored
                // lowercased while callers may pass uppercase hex, so an identical resubmission
                // passes and only the updated_at time changes.
                if (existing != null && (!string.Equals(existing.BidfinancingId, checkpoint.BidfinancingId.Trim(), StringComparison.Ordinal)
                        || !string.Equals(existing.ProjectCode, checkpoint.ProjectCode.Trim(), StringComparison.Ordinal)
                        || !string.Equals(existing.ArtifactSha256, checkpoint.ArtifactSha256.Trim(), StringComparison.OrdinalIgnoreCase))) {
                    // Throwing before Commit lets the using block dispose the transaction, so
                    // nothing from this call is written and the earlier checkpoint stays as it
                    // was.
                    throw new InvalidOperationException("Valtato submission checkpoint conflicts with the verified platform record.");
                }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // INSERT OR REPLACE works on the (plan_root_id, generation_id) primary key, so
                    // a repeat save that passed the conflict check above replaces the row with the
                    // same values and a fresh updated_at.
                    command.CommandText = "INSERT OR REPLACE INTO valtato_submission_checkpoint\r\n"
                        + "(plan_root_id,generation_id,bidfinancing_id,project_code,artifact_sha256,state,updated_at)\r\n"
                        + "VALUES(@root,@generation,@record,@project,@hash,@state,@now);";
                    command.Parameters.AddWithValue("@root", checkpoint.PlanRootId.Trim());
                    command.Parameters.AddWithValue("@generation", checkpoint.GenerationId.Trim());
                    command.Parameters.AddWithValue("@record", checkpoint.BidfinancingId.Trim());
                    command.Parameters.AddWithValue("@project", checkpoint.ProjectCode.Trim());
                    // Lowercased so that the stored hash has one form regardless of how the caller
                    // cased it, which keeps the case-insensitive comparison above consistent with
                    // the stored text.
                    command.Parameters.AddWithValue("@hash", checkpoint.ArtifactSha256.Trim().ToLowerInvariant());
                    command.Parameters.AddWithValue("@state", checkpoint.State);
                    command.Parameters.AddWithValue("@now", NowText());
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns the stored checkpoint for a plan root and generation, or null when none exists;
        /// it runs Initialize and may create the checkpoint table, which is why even this read
        /// commits its transaction.
        /// </summary>
        public static ValtatoSubmissionCheckpoint GetValtatoSubmissionCheckpoint(string dataDirectory, string planRootId, string generationId) {
            Initialize(dataDirectory);
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                EnsureValtatoSchema(connection, transaction);
                var checkpoint = ReadValtatoCheckpoint(connection, transaction, planRootId, generationId);
                transaction.Commit();
                return checkpoint;
            }
        }

        /// <summary>
        /// Creates the clarification_check and sign_in follow-up jobs for a checkpointed plan in
        /// one serializable transaction, so either both rows exist afterwards or neither does.
        /// Dedupe keys built from the plan root, generation and record id make a repeated call find
        /// the existing rows instead of adding new ones, and Reused reports that case. The sign_in
        /// job depends on the clarification job, so TryClaimNext promotes it only after the
        /// clarification job is done.
        /// </summary>
        public static ValtatoFollowUpScheduleResult ScheduleValtatoFollowUpsAtomically(string dataDirectory, ValtatoFollowUpScheduleRequest request) {
            ValidateFollowUpRequest(request);
            Initialize(dataDirectory);
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory)))
            using (SQLiteTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable)) {
                EnsureValtatoSchema(connection, transaction);
                var checkpoint = ReadValtatoCheckpoint(connection, transaction, request.PlanRootId, request.GenerationId);
                // The request must name the same record id as the verified checkpoint; a missing
                // checkpoint or a different state rejects the whole request before any job row is
                // written.
                if (checkpoint == null || checkpoint.State != 1 || !string.Equals(checkpoint.BidfinancingId, request.BidfinancingId.Trim(), StringComparison.Ordinal)) {
                    throw new InvalidOperationException("Verified Valtato platform state 1 checkpoint is required before scheduling follow-ups.");
                }
                // Example key: plan root R1, generation G1 and record B1 give
                // "valtato_plan:R1:G1:B1:clarification_check", and the sign-in key differs only in
                // its last segment, so each plan generation can hold one job of each kind.
                string clarificationKey = ValtatoDedupe(request, "clarification_check");
                string signInKey = ValtatoDedupe(request, "sign_in");
                string clarificationId;
                // The clarification job is inserted first because its persisted id, which on a
                // repeated call is the earlier row's id, becomes the sign_in job's depends_on_id;
                // the clarification job itself is passed an empty dependency.
                bool clarificationInserted = InsertValtatoScheduledJob(connection, transaction, "clarification_check", "clarification_check",
                    request.ClarificationPayloadJson, request.ClarificationAt, request.ParentJobId, clarificationKey,
                    request.PlanRootId, "", request.GenerationId, request.BusinessFingerprint, out clarificationId);
                string signInId;
                // Passing clarificationId as dependsOnId ties the two rows together, and
                // TryClaimNext's dependency test keeps the sign_in job scheduled until that row
                // reaches done.
                bool signInInserted = InsertValtatoScheduledJob(connection, transaction, "sign_in", "signin", request.SignInPayloadJson,
                    request.SignInAt, request.ParentJobId, signInKey, request.PlanRootId, clarificationId,
                    request.GenerationId, request.BusinessFingerprint, out signInId);
                // Only a newly inserted sign_in job is entered into the company queue and
                // reflowed; on a repeat call the existing queue row and its computed slot stay as
                // they were.
                if (signInInserted) {
                    // The company identity comes from the sign_in payload's company_code and
                    // source fields, with SignInAt as the requested time when the payload has no
                    // requested_due_at.
                    var identity = ReadIdentity(request.SignInPayloadJson, "sign_in", request.SignInAt);
                    RegisterCompanyOperation(connection, transaction, signInId, identity, request.SignInAt);
                    // Reflowing right away can move the new sign_in job's scheduled_at later than
                    // SignInAt when other operations of the same company group are queued ahead of
                    // it; the returned SignInAt still echoes the request, not the stored time.
                    ReflowCompanyOperationGroup(connection, transaction, identity.CompanyKey, identity.SourceType, identity.JobType, DateTime.Now);
                }
                transaction.Commit();
                return new ValtatoFollowUpScheduleResult {
                    ClarificationJobId = clarificationId,
                    SignInJobId = signInId,
                    ClarificationAt = request.ClarificationAt,
                    SignInAt = request.SignInAt,
                    Reused = !clarificationInserted && !signInInserted
                };
            }
        }

        /// <summary>
        /// Inserts one follow-up job keyed by its dedupe key and reports whether a new row was
        /// written; persistedId always receives the id stored under that key, new or earlier.
        /// Before returning it checks that the stored row's plan fields agree with the request,
        /// which throws JobPlanConflictException when a same-key row belongs to a different plan
        /// root, dependency, generation or fingerprint.
        /// </summary>
        private static bool InsertValtatoScheduledJob(SQLiteConnection connection, SQLiteTransaction transaction,
                string jobType, string plannedTask, string payloadJson, DateTime scheduledAt, string parentId,
                string dedupeKey, string planRootId, string dependsOnId, string generationId, string fingerprint,
                out string persistedId) {
            string jobId = NewJobRowId();
            // The payload is parsed into a ProjectQueueItem only to find or create the owning
            // project; the second argument is a file-style name built from the new id and job
            // type.
            ProjectQueueItem item = ProjectQueueReader.ParseJson(payloadJson, jobId + "." + jobType + ".json",
                "scheduled") ?? new ProjectQueueItem();
            // A "-" task id counts as missing for Missing and Null, so the job is stored with a
            // NULL task_id and EnsureProject falls back to a key built from the transaction code
            // or the new job id.
            if (string.IsNullOrWhiteSpace(item.TaskId)) item.TaskId = "-";
            // Passing false means an existing project's bidgen_content is not overwritten by this
            // payload.
            string projectId = EnsureProject(connection, transaction, item, jobId, false);
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                // INSERT OR IGNORE turns a clash on the unique dedupe_key (or the id) into a no-op
                // instead of an error, which is how repeated scheduling becomes idempotent; new
                // rows start scheduled with zero retries.
                command.CommandText = "INSERT OR IGNORE INTO job\r\n"
                    + "(id,project_id,task_id,parent_id,plan_root_id,depends_on_id,generation_id,business_fingerprint,\r\n"
                    + " dedupe_key,job_type,source_type,planned_task,current_step_status,payload_json,scheduled_at,created_at,updated_at,\r\n"
                    + " retry_count,max_retries,artifact_retry_count)\r\n"
                    + "VALUES(@id,@project,@task,@parent,@root,@depends,@generation,@fingerprint,@dedupe,@type,@source,@planned,\r\n"
                    + " 'scheduled',@payload,@scheduled,@now,@now,0,@max,0);";
                command.Parameters.AddWithValue("@id", jobId);
                command.Parameters.AddWithValue("@project", projectId);
                command.Parameters.AddWithValue("@task", Null(item.TaskId));
                command.Parameters.AddWithValue("@parent", Null(parentId));
                command.Parameters.AddWithValue("@root", planRootId);
                command.Parameters.AddWithValue("@depends", Null(dependsOnId));
                command.Parameters.AddWithValue("@generation", generationId);
                command.Parameters.AddWithValue("@fingerprint", fingerprint);
                command.Parameters.AddWithValue("@dedupe", dedupeKey);
                command.Parameters.AddWithValue("@type", jobType);
                command.Parameters.AddWithValue("@source", Null(ReadOperationSourceType(payloadJson)));
                command.Parameters.AddWithValue("@planned", plannedTask);
                command.Parameters.AddWithValue("@payload", payloadJson);
                // The fixed yyyy-MM-dd HH:mm:ss text is what the SQL comparisons against NowText
                // elsewhere rely on, since these times are compared as strings.
                command.Parameters.AddWithValue("@scheduled", scheduledAt.ToString("yyyy-MM-dd HH:mm:ss"));
                command.Parameters.AddWithValue("@now", NowText());
                command.Parameters.AddWithValue("@max", DefaultMaxRetries(jobType));
                // ExecuteNonQuery returns 1 for a new row and 0 when the insert was ignored
                // because the key already existed.
                bool inserted = command.ExecuteNonQuery() == 1;
                using (SQLiteCommand read = connection.CreateCommand()) {
                    read.Transaction = transaction;
                    // Reading back by dedupe key returns whichever row owns the key, so on a
                    // repeat call persistedId is the earlier job rather than the unused new id.
                    read.CommandText = "SELECT id FROM job WHERE dedupe_key=@dedupe LIMIT 1;";
                    read.Parameters.AddWithValue("@dedupe", dedupeKey);
                    persistedId = Text(read.ExecuteScalar());
                }
                // A blank id here means no row carries the key, which cannot follow from a
                // successful insert; throwing rolls back the whole follow-up transaction.
                if (string.IsNullOrWhiteSpace(persistedId)) throw new InvalidOperationException("Valtato follow-up job was not persisted.");
                // Plan fields are compared only where both the stored row and the request have a
                // non-missing value, so an earlier row with blank plan fields is accepted.
                ValidatePlanMetadata(connection, transaction, persistedId, new JobPlanMetadata {
                    PlanRootId = planRootId,
                    DependsOnId = dependsOnId,
                    GenerationId = generationId,
                    BusinessFingerprint = fingerprint
                });
                return inserted;
            }
        }

        /// <summary>
        /// Builds the dedupe key from trimmed request fields so stray whitespace in a retried
        /// request still maps to the same job.
        /// </summary>
        private static string ValtatoDedupe(ValtatoFollowUpScheduleRequest request, string jobType) {
            return "valtato_plan:" + request.PlanRootId.Trim() + ":" + request.GenerationId.Trim() + ":"
                + request.BidfinancingId.Trim() + ":" + jobType;
        }

        /// <summary>
        /// Creates the checkpoint table inside the caller's transaction if it does not exist; the
        /// composite primary key allows one checkpoint per plan root and generation.
        /// </summary>
        private static void EnsureValtatoSchema(SQLiteConnection connection, SQLiteTransaction transaction) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "CREATE TABLE IF NOT EXISTS valtato_submission_checkpoint(\r\n"
                    + "plan_root_id TEXT NOT NULL,generation_id TEXT NOT NULL,bidfinancing_id TEXT NOT NULL,\r\n"
                    + "project_code TEXT NOT NULL,artifact_sha256 TEXT NOT NULL,state INTEGER NOT NULL,updated_at TEXT NOT NULL,\r\n"
                    + "PRIMARY KEY(plan_root_id,generation_id));";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns null when no row matches; null keys become empty strings so a missing argument
        /// looks up "" instead of failing.
        /// </summary>
        private static ValtatoSubmissionCheckpoint ReadValtatoCheckpoint(SQLiteConnection connection, SQLiteTransaction transaction,
                string planRootId, string generationId) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT plan_root_id,generation_id,bidfinancing_id,project_code,\r\n"
                    + "artifact_sha256,state,updated_at FROM valtato_submission_checkpoint\r\n"
                    + "WHERE plan_root_id=@root AND generation_id=@generation;";
                command.Parameters.AddWithValue("@root", (planRootId ?? "").Trim());
                command.Parameters.AddWithValue("@generation", (generationId ?? "").Trim());
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read()) return null;
                    return new ValtatoSubmissionCheckpoint {
                        PlanRootId = Text(reader[0]),
                        GenerationId = Text(reader[1]),
                        BidfinancingId = Text(reader[2]),
                        ProjectCode = Text(reader[3]),
                        ArtifactSha256 = Text(reader[4]),
                        State = Convert.ToInt32(reader[5]),
                        UpdatedAt = Date(Text(reader[6]))
                    };
                }
            }
        }

        /// <summary>
        /// Rejects a checkpoint before any database work; every identifying field must be non-blank
        /// and only state 1 may be stored, which is what ScheduleValtatoFollowUpsAtomically later
        /// insists on.
        /// </summary>
        private static void ValidateCheckpoint(ValtatoSubmissionCheckpoint checkpoint) {
            if (checkpoint == null) throw new ArgumentNullException("checkpoint");
            if (string.IsNullOrWhiteSpace(checkpoint.PlanRootId)) throw new ArgumentException("PlanRootId is required.");
            if (string.IsNullOrWhiteSpace(checkpoint.GenerationId)) throw new ArgumentException("GenerationId is required.");
            if (string.IsNullOrWhiteSpace(checkpoint.BidfinancingId)) throw new ArgumentException("BidfinancingId is required.");
            if (string.IsNullOrWhiteSpace(checkpoint.ProjectCode)) throw new ArgumentException("ProjectCode is required.");
            if (string.IsNullOrWhiteSpace(checkpoint.ArtifactSha256)) throw new ArgumentException("ArtifactSha256 is required.");
            if (checkpoint.State != 1) throw new ArgumentException("Only verified platform state 1 may be checkpointed.");
        }

        /// <summary>
        /// Every key and both payloads must be non-blank, and DateTime.MinValue is treated as an
        /// unset time; the parent job id is optional and passes through as NULL when blank.
        /// </summary>
        private static void ValidateFollowUpRequest(ValtatoFollowUpScheduleRequest request) {
            if (request == null) throw new ArgumentNullException("request");
            if (string.IsNullOrWhiteSpace(request.PlanRootId)) throw new ArgumentException("PlanRootId is required.");
            if (string.IsNullOrWhiteSpace(request.GenerationId)) throw new ArgumentException("GenerationId is required.");
            if (string.IsNullOrWhiteSpace(request.BidfinancingId)) throw new ArgumentException("BidfinancingId is required.");
            if (string.IsNullOrWhiteSpace(request.BusinessFingerprint)) throw new ArgumentException("BusinessFingerprint is required.");
            if (string.IsNullOrWhiteSpace(request.ClarificationPayloadJson)) throw new ArgumentException("ClarificationPayloadJson is required.");
            if (string.IsNullOrWhiteSpace(request.SignInPayloadJson)) throw new ArgumentException("SignInPayloadJson is required.");
            if (request.ClarificationAt == DateTime.MinValue) throw new ArgumentException("ClarificationAt is required.");
            if (request.SignInAt == DateTime.MinValue) throw new ArgumentException("SignInAt is required.");
        }

        /// <summary>
        /// Schedules a gated operation and returns both the requested time and the time the queue
        /// actually assigned. The payload is stamped with requested_due_at and due_at, the row is
        /// inserted through Insert, and the callback, which runs inside Insert's transaction,
        /// registers the job in company_operation_queue, reflows its group and reads back the
        /// resulting scheduled_at. Example: the group's last slot starts 09:00 and the request is
        /// for 09:05, so reflow assigns 09:10 and ScheduledAt reports 09:10.
        /// </summary>
        public static CompanyOperationScheduleResult ScheduleCompanyOperation(string dataDirectory, string jobType, string plannedTask,
                string payloadJson, DateTime requestedAt, string parentId, string dedupeKey) {
            // Only job types that RequiresCompanyOperationGate accepts for this payload may use
            // the gate; anything else is rejected before any database work.
            if (!RequiresCompanyOperationGate(jobType, payloadJson)) {
                throw new ArgumentException(
                    "Company operation must be submit_bid, sign_in, a supported regional gen_pdf_bid, or Selsarix clarification_check.",
                    "jobType");
            }
            // Initial stamp: requested and due both equal requestedAt, no deadline conflict, and
            // no queue_earliest_at key; reflow later rewrites these fields with the computed slot.
            string requestPayload = SetSchedulePayload(payloadJson, requestedAt, requestedAt, false, DateTime.MinValue);
            // Captured by the callback below and overwritten with the stored scheduled_at once the
            // reflow has run.
            DateTime effectiveAt = requestedAt;
            string id = Insert(dataDirectory, NewJobRowId(), jobType, plannedTask, requestPayload, requestedAt,
                parentId, dedupeKey, delegate(SQLiteConnection connection, SQLiteTransaction transaction, string persistedId) {
                    CompanyOperationIdentity persistedIdentity = ReadIdentity(requestPayload, jobType, requestedAt);
                    RegisterCompanyOperation(connection, transaction, persistedId, persistedIdentity, requestedAt);
                    ReflowCompanyOperationGroup(connection, transaction, persistedIdentity.CompanyKey, persistedIdentity.SourceType,
                        persistedIdentity.JobType, DateTime.Now);
                    // Read after the reflow so the result reflects the job's position in the queue
                    // rather than the raw request.
                    effectiveAt = ReadScheduledAt(connection, transaction, persistedId);
                });
            return new CompanyOperationScheduleResult {
                JobId = id,
                RequestedAt = requestedAt,
                ScheduledAt = effectiveAt == DateTime.MinValue ? requestedAt : effectiveAt
            };
        }

        /// <summary>
        /// Decides in one serializable transaction whether a job may start its gated operation now.
        /// A job without a queue row that is not gated (or not found) is let through. Otherwise the
        /// group's gate row is read: a different active job with a live lease blocks the caller for
        /// at least two seconds, an active job that is no longer running is cleared and pushes the
        /// gate out one interval, and a gate time still in the future blocks; only when none of
        /// these apply is this job recorded as active and Acquired returned.
        /// </summary>
        public static CompanyOperationStartResult TryStartCompanyOperation(string dataDirectory, string jobId, DateTime now) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable)) {
                QueueEntry entry = EnsureCompanyOperationEntry(connection, transaction, jobId, now);
                // Acquired without a gate; the company, source and job type fields of the result
                // stay unset in this case.
                if (entry == null) { transaction.Commit(); return new CompanyOperationStartResult { Acquired = true }; }
                EnsureGateRow(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, now);
                string activeJobId; DateTime gateNext;
                ReadGate(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, out activeJobId, out gateNext);
                // When the recorded active job is this same job, the call falls through to the
                // time check, so a worker repeating its own start is not blocked by itself.
                if (!string.IsNullOrWhiteSpace(activeJobId) && !string.Equals(activeJobId, jobId, StringComparison.OrdinalIgnoreCase)) {
                    if (IsRunningWithLiveLease(connection, transaction, activeJobId, now)) {
                        // Two seconds is the retry delay while another job holds the gate; the
                        // gate time is only ever raised here, never lowered.
                        DateTime retryAt = now.AddSeconds(2);
                        SetGateNextAllowedAt(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType,
                            gateNext > retryAt ? gateNext : retryAt, false, activeJobId, now);
                        transaction.Commit();
                        return Blocked(entry, gateNext > retryAt ? gateNext : retryAt);
                    }
                    // The recorded active job is no longer running with a live lease, so it is
                    // treated as finished now: the gate is cleared and the next start is pushed to
                    // at least now plus one interval.
                    DateTime orphanAt = now.AddMinutes(CompanyOperationIntervalMinutes);
                    gateNext = gateNext > orphanAt ? gateNext : orphanAt;
                    // After this the gate time is always later than now, so the check below blocks
                    // the caller and the job waits for the pushed time.
                    SetGateNextAllowedAt(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, gateNext, true, null, now);
                }
                // A fresh gate row has NULL next_allowed_at, read as MinValue, which never blocks.
                if (gateNext != DateTime.MinValue && now < gateNext) { transaction.Commit(); return Blocked(entry, gateNext); }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // Marks this job as the group's active operation; next_allowed_at is left
                    // unchanged here and is moved forward only when the operation completes, is
                    // rescheduled or is recovered.
                    command.CommandText = "UPDATE company_operation_gate_v2 SET active_job_id=@job,active_started_at=@now,updated_at=@now\r\n"
                        + "WHERE company_key=@company AND source_type=@source AND job_type=@type;";
                    command.Parameters.AddWithValue("@job", jobId); command.Parameters.AddWithValue("@now", DateText(now));
                    command.Parameters.AddWithValue("@company", entry.CompanyKey); command.Parameters.AddWithValue("@source", entry.SourceType);
                    command.Parameters.AddWithValue("@type", entry.JobType); command.ExecuteNonQuery();
                }
                transaction.Commit();
                return new CompanyOperationStartResult {
                    Acquired = true,
                    CompanyKey = entry.CompanyKey,
                    JobType = entry.JobType,
                    SourceType = entry.SourceType,
                    NextAllowedAt = now
                };
            }
        }

        /// <summary>
        /// Puts a running gated job back to scheduled no earlier than notBefore and reflows its
        /// group. The gate time is raised to notBefore only if it is earlier, and the recorded
        /// active job is kept. A job without a queue row is left untouched and the transaction
        /// commits empty.
        /// </summary>
        public static void DeferCompanyOperation(string dataDirectory, string jobId, DateTime notBefore) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory)))
            using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                QueueEntry entry = ReadQueueEntry(connection, transaction, jobId);
                if (entry != null) {
                    EnsureGateRow(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, notBefore);
                    DateTime currentGateNext; string currentActive;
                    ReadGate(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, out currentActive, out currentGateNext);
                    // Passing currentActive with clearActive false keeps whichever job the gate
                    // currently records as active.
                    if (currentGateNext < notBefore) SetGateNextAllowedAt(connection, transaction, entry.CompanyKey, entry.SourceType,
                            entry.JobType, notBefore, false, currentActive, DateTime.Now);
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        // Only a job still marked running is moved back; a job that already
                        // finished or was cancelled keeps its status and only the gate changes.
                        command.CommandText = "UPDATE job SET current_step_status='scheduled',scheduled_at=@due,\r\n"
                            + "lease_owner=NULL,lease_until=NULL,updated_at=@now WHERE id=@id AND current_step_status='running';";
                        command.Parameters.AddWithValue("@due", DateText(notBefore)); command.Parameters.AddWithValue("@now", NowText());
                        command.Parameters.AddWithValue("@id", jobId); command.ExecuteNonQuery();
                    }
                    // Reflow recomputes scheduled_at from the queue; because the gate time is now
                    // at least notBefore, the job's new slot is at or after notBefore unless its
                    // deadline forces an immediate conflict slot.
                    ReflowCompanyOperationGroup(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, DateTime.Now);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Releases the gate after a gated operation finishes and returns the next allowed start,
        /// completedAt plus one interval, for example 14:03 gives 14:13. The reflow uses
        /// completedAt as its current time, so queued jobs of the group are laid out from that next
        /// allowed start. Returns DateTime.MinValue when the job has no queue row.
        /// </summary>
        public static DateTime CompleteCompanyOperation(string dataDirectory, string jobId, DateTime completedAt) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory)))
            using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                QueueEntry entry = ReadQueueEntry(connection, transaction, jobId);
                if (entry == null) { transaction.Commit(); return DateTime.MinValue; }
                DateTime nextAllowed = completedAt.AddMinutes(CompanyOperationIntervalMinutes);
                EnsureGateRow(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, completedAt);
                // clearActive true empties active_job_id and active_started_at, so the next
                // TryStartCompanyOperation sees no holder and is limited only by the time.
                SetGateNextAllowedAt(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, nextAllowed, true, null, completedAt);
                ReflowCompanyOperationGroup(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, completedAt);
                transaction.Commit();
                return nextAllowed;
            }
        }

        /// <summary>
        /// Retries a gated job later: the job goes back to scheduled with the new payload, retry
        /// count and no lease, its queue row gets the new requested time while keeping its
        /// deadline, and the gate is released with its next start one interval after completedAt
        /// before the group is reflowed. A job that is not gated is handed to Reschedule instead.
        /// </summary>
        public static void RescheduleCompanyOperation(string dataDirectory, string jobId, string payloadJson, DateTime requestedAt, int retryCount, DateTime completedAt) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory)))
            using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                QueueEntry entry = EnsureCompanyOperationEntry(connection, transaction, jobId, requestedAt);
                // This transaction is committed before calling Reschedule because Reschedule opens
                // its own connection and transaction; nothing was written here when entry is null.
                if (entry == null) { transaction.Commit(); Reschedule(dataDirectory, jobId, payloadJson, requestedAt, retryCount); return; }
                // The payload is restamped with requestedAt as both requested and due time; the
                // reflow below replaces due_at with the slot the queue assigns.
                string payload = SetSchedulePayload(payloadJson, requestedAt, requestedAt, false, DateTime.MinValue);
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status='scheduled',payload_json=@payload,scheduled_at=@due,\r\n"
                        + "next_attempt_at=NULL,retry_count=@retry,lease_owner=NULL,lease_until=NULL,updated_at=@now WHERE id=@id;\r\n"
                        + "UPDATE company_operation_queue SET requested_at=@due,deadline_at=@deadline,updated_at=@now WHERE job_id=@id;";
                    command.Parameters.AddWithValue("@payload", payload); command.Parameters.AddWithValue("@due", DateText(requestedAt));
                    // The deadline comes from the existing queue row, so a retry keeps the
                    // deadline that decides when a conflict slot is used.
                    command.Parameters.AddWithValue("@deadline", entry.DeadlineAt == DateTime.MinValue ? (object)DBNull.Value : DateText(entry.DeadlineAt));
                    command.Parameters.AddWithValue("@retry", retryCount); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId);
                    command.ExecuteNonQuery();
                }
                DateTime nextAllowed = completedAt.AddMinutes(CompanyOperationIntervalMinutes);
                EnsureGateRow(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, completedAt);
                SetGateNextAllowedAt(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, nextAllowed, true, null, completedAt);
                ReflowCompanyOperationGroup(connection, transaction, entry.CompanyKey, entry.SourceType, entry.JobType, completedAt);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Creates the company queue and gate tables if absent, adds source_type to a queue table
        /// created without it, and builds the index that matches the group filter used by reflow
        /// and gate lookups.
        /// </summary>
        private static void EnsureCompanyOperationSchema(SQLiteConnection connection) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "CREATE TABLE IF NOT EXISTS company_operation_queue (\r\n"
                    + "job_id TEXT NOT NULL PRIMARY KEY,company_key TEXT NOT NULL,source_type TEXT,job_type TEXT NOT NULL,requested_at TEXT NOT NULL,\r\n"
                    + "effective_at TEXT,deadline_at TEXT,created_at TEXT NOT NULL,updated_at TEXT NOT NULL);\r\n"
                    + "CREATE TABLE IF NOT EXISTS company_operation_gate (\r\n"
                    + "company_key TEXT NOT NULL,job_type TEXT NOT NULL,active_job_id TEXT,active_started_at TEXT,next_allowed_at TEXT,updated_at TEXT NOT NULL,\r\n"
                    + "PRIMARY KEY(company_key,job_type));\r\n"
                    + "CREATE TABLE IF NOT EXISTS company_operation_gate_v2 (\r\n"
                    + "company_key TEXT NOT NULL,source_type TEXT NOT NULL,job_type TEXT NOT NULL,active_job_id TEXT,active_started_at TEXT,next_allowed_at TEXT,updated_at TEXT NOT NULL,\r\n"
                    + "PRIMARY KEY(company_key,source_type,job_type));";
                command.ExecuteNonQuery();
            }
            // CREATE TABLE IF NOT EXISTS leaves an existing table unchanged, so the column has to
            // be added separately for tables that lack it.
            EnsureColumn(connection, "company_operation_queue", "source_type", "TEXT");
            using (SQLiteCommand command = connection.CreateCommand()) {
                // Replaces the index named ix_company_operation_queue_group with one that includes
                // source_type, matching the (company, source, job type) grouping the queries
                // filter on.
                command.CommandText =
                    "DROP INDEX IF EXISTS ix_company_operation_queue_group;\r\n"
                    + "CREATE INDEX IF NOT EXISTS ix_company_operation_queue_group_v2\r\n"
                    + "ON company_operation_queue(company_key,source_type,job_type,requested_at,created_at);";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs during every Initialize: it fills blank queue source types, gives each gated job
        /// that has no queue row one, and then rebuilds every group's gate. Candidate rows are
        /// collected first and written afterwards, so no reader is open on the connection while the
        /// inserts run.
        /// </summary>
        private static void BackfillCompanyOperations(SQLiteConnection connection) {
            BackfillCompanyOperationSources(connection);
            List<QueueEntry> entries = new List<QueueEntry>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "SELECT j.id,j.job_type,j.payload_json,j.scheduled_at,j.created_at,j.finished_at,j.current_step_status,j.project_id\r\n"
                    + "FROM job j LEFT JOIN company_operation_queue q ON q.job_id=j.id\r\n"
                    + "WHERE j.job_type IN ('gen_pdf_bid','submit_bid','sign_in','clarification_check') AND q.job_id IS NULL;";
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) {
                    DateTime scheduled = Date(Text(reader["scheduled_at"])); DateTime created = Date(Text(reader["created_at"]));
                    string payload = Text(reader["payload_json"]);
                    string rawJobType = Text(reader["job_type"]);
                    if (RequiresCompanyOperationGate(rawJobType, payload)) {
                        CompanyOperationIdentity identity = ReadIdentity(payload, rawJobType,
                            scheduled == DateTime.MinValue ? created : scheduled);
                        entries.Add(new QueueEntry {
                            JobId = Text(reader["id"]), CompanyKey = identity.CompanyKey, SourceType = identity.SourceType,
                            JobType = identity.JobType, RequestedAt = identity.RequestedAt, DeadlineAt = identity.DeadlineAt,
                            EffectiveAt = scheduled, CreatedAt = created, FinishedAt = Date(Text(reader["finished_at"])),
                            Status = Text(reader["current_step_status"]), ProjectId = Text(reader["project_id"]), PayloadJson = payload
                        });
                    }
                }
            }
            // A transaction is opened only when there is something to insert, so the inserts
            // commit together.
            if (entries.Count > 0) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                foreach (var entry in entries) InsertQueueEntry(connection, transaction, entry);
                transaction.Commit();
            }
            // Runs even when no rows were added so existing groups are reflowed on each
            // Initialize.
            RebuildCompanyOperationGates(connection);
        }

        /// <summary>
        /// Copies job.source_type into queue rows whose source_type is NULL or blank, using '' when
        /// the job has none; gate and reflow queries match on source_type equal to the given value
        /// or '', so a NULL here would drop the row from its group.
        /// </summary>
        private static void BackfillCompanyOperationSources(SQLiteConnection connection) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText =
                    "UPDATE company_operation_queue\r\n"
                    + "SET source_type=COALESCE((SELECT source_type FROM job WHERE job.id=company_operation_queue.job_id),'')\r\n"
                    + "WHERE source_type IS NULL OR TRIM(source_type)='';";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Ensures a gate row for every group present in the queue, raises its next allowed start
        /// to one interval after the group's latest finished job, and reflows the group. It reflows
        /// every group on each Initialize, so its work grows with the number of groups.
        /// </summary>
        private static void RebuildCompanyOperationGates(SQLiteConnection connection) {
            List<QueueEntry> groups = new List<QueueEntry>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                // MAX over the fixed-format text dates picks the latest time; NULL finished_at
                // values are ignored, and a group with none yields NULL, which Date turns into
                // MinValue.
                command.CommandText = "SELECT q.company_key,q.source_type,q.job_type,MAX(j.finished_at)\r\n"
                    + "FROM company_operation_queue q JOIN job j ON j.id=q.job_id\r\n"
                    + "GROUP BY q.company_key,q.source_type,q.job_type;";
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) groups.Add(new QueueEntry {
                    CompanyKey = Text(reader[0]), SourceType = Text(reader[1]),
                    JobType = Text(reader[2]), FinishedAt = Date(Text(reader[3]))
                });
            }
            // No groups means nothing to rebuild and no transaction is opened.
            if (groups.Count == 0) return;
            using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                foreach (var group in groups) {
                    EnsureGateRow(connection, transaction, group.CompanyKey, group.SourceType, group.JobType, DateTime.Now);
                    // A group that never finished a job keeps whatever gate time it already had.
                    if (group.FinishedAt != DateTime.MinValue)
                        SeedGateFromHistory(connection, transaction, group.CompanyKey, group.SourceType, group.JobType, group.FinishedAt);
                    ReflowCompanyOperationGroup(connection, transaction, group.CompanyKey, group.SourceType, group.JobType, DateTime.Now);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Called by RecoverExpired inside its transaction after lease-expired jobs have been moved
        /// out of running: any gate whose recorded active job is missing or no longer running is
        /// cleared, its next start is set to one interval after now, and its group is reflowed.
        /// </summary>
        private static void RecoverCompanyOperationGates(SQLiteConnection connection, SQLiteTransaction transaction, string nowText) {
            DateTime now = Date(nowText);
            List<QueueEntry> orphaned = new List<QueueEntry>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT g.company_key,g.source_type,g.job_type FROM company_operation_gate_v2 g\r\n"
                    + "LEFT JOIN job j ON j.id=g.active_job_id\r\n"
                    + "WHERE g.active_job_id IS NOT NULL AND (j.id IS NULL OR j.current_step_status<>'running');";
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) orphaned.Add(new QueueEntry {
                    CompanyKey = Text(reader[0]), SourceType = Text(reader[1]), JobType = Text(reader[2])
                });
            }
            foreach (var group in orphaned) {
                // Example: recovery at 11:20 sets next allowed to 11:30, so the first queued job
                // of that group is given 11:30 or its own later requested time.
                DateTime nextAllowed = now.AddMinutes(CompanyOperationIntervalMinutes);
                SetGateNextAllowedAt(connection, transaction, group.CompanyKey, group.SourceType, group.JobType, nextAllowed, true, null, now);
                ReflowCompanyOperationGroup(connection, transaction, group.CompanyKey, group.SourceType, group.JobType, now);
            }
        }

        /// <summary>
        /// Reflows every company group that has a queue row for any job of the project, whatever
        /// that job's status; cancellation paths use it so the remaining jobs in those groups can
        /// take the freed slots.
        /// </summary>
        private static void ReflowCompanyOperationsForProject(SQLiteConnection connection, SQLiteTransaction transaction, string projectId, DateTime now) {
            List<QueueEntry> groups = new List<QueueEntry>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT DISTINCT q.company_key,q.source_type,q.job_type FROM company_operation_queue q\r\n"
                    + "JOIN job j ON j.id=q.job_id WHERE j.project_id=@project;";
                command.Parameters.AddWithValue("@project", projectId);
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) groups.Add(new QueueEntry {
                    CompanyKey = Text(reader[0]), SourceType = Text(reader[1]), JobType = Text(reader[2])
                });
            }
            foreach (var group in groups) ReflowCompanyOperationGroup(connection, transaction, group.CompanyKey, group.SourceType, group.JobType, now);
        }

        /// <summary>
        /// Adds the job to company_operation_queue and then overwrites its identity, requested time
        /// and deadline; the insert is ignored when a row for the job already exists, for example
        /// after a dedupe hit, and the update still applies the new values while effective_at and
        /// created_at keep their first values.
        /// </summary>
        private static void RegisterCompanyOperation(SQLiteConnection connection, SQLiteTransaction transaction, string jobId,
            CompanyOperationIdentity identity, DateTime requestedAt) {
            QueueEntry entry = new QueueEntry {
                JobId = jobId, CompanyKey = identity.CompanyKey, SourceType = identity.SourceType,
                JobType = identity.JobType, RequestedAt = requestedAt,
                EffectiveAt = requestedAt, DeadlineAt = identity.DeadlineAt, CreatedAt = DateTime.Now
            };
            InsertQueueEntry(connection, transaction, entry);
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "UPDATE company_operation_queue SET company_key=@company,source_type=@source,job_type=@type,requested_at=@requested,\r\n"
                    + "deadline_at=@deadline,updated_at=@now WHERE job_id=@id;";
                command.Parameters.AddWithValue("@company", entry.CompanyKey); command.Parameters.AddWithValue("@source", entry.SourceType); command.Parameters.AddWithValue("@type", entry.JobType);
                command.Parameters.AddWithValue("@requested", DateText(requestedAt));
                command.Parameters.AddWithValue("@deadline", entry.DeadlineAt == DateTime.MinValue ? (object)DBNull.Value : DateText(entry.DeadlineAt));
                command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId); command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a queue row unless one exists for the job id, which is the primary key. MinValue
        /// effective and deadline times are stored as NULL, while requested and created times go
        /// through DateText, which turns MinValue into the current time.
        /// </summary>
        private static void InsertQueueEntry(SQLiteConnection connection, SQLiteTransaction transaction, QueueEntry entry) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "INSERT OR IGNORE INTO company_operation_queue\r\n"
                    + " (job_id,company_key,source_type,job_type,requested_at,effective_at,deadline_at,created_at,updated_at)\r\n"
                    + "VALUES(@id,@company,@source,@type,@requested,@effective,@deadline,@created,@now);";
                command.Parameters.AddWithValue("@id", entry.JobId); command.Parameters.AddWithValue("@company", entry.CompanyKey); command.Parameters.AddWithValue("@source", entry.SourceType ?? ""); command.Parameters.AddWithValue("@type", entry.JobType);
                command.Parameters.AddWithValue("@requested", DateText(entry.RequestedAt));
                command.Parameters.AddWithValue("@effective", entry.EffectiveAt == DateTime.MinValue ? (object)DBNull.Value : DateText(entry.EffectiveAt));
                command.Parameters.AddWithValue("@deadline", entry.DeadlineAt == DateTime.MinValue ? (object)DBNull.Value : DateText(entry.DeadlineAt));
                command.Parameters.AddWithValue("@created", DateText(entry.CreatedAt)); command.Parameters.AddWithValue("@now", NowText());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Recomputes scheduled_at for every waiting job of one company group. Jobs are ordered by
        /// deadline, then requested time, creation time and id. A running job occupies one interval
        /// from its start, and each waiting job gets the later of its requested time and the end of
        /// the previous slot. A job whose slot would reach its deadline is due now instead and
        /// takes no slot. Example: gate 10:00, now 09:50; B requested 09:40 with deadline 10:05
        /// gets 10:00, A requested 09:55 gets 10:10, and C with deadline 10:15 would get 10:20, so
        /// it is due at 09:50.
        /// </summary>
        private static void ReflowCompanyOperationGroup(SQLiteConnection connection, SQLiteTransaction transaction,
                string companyKey, string sourceType, string jobType, DateTime now) {
            string activeJobId; DateTime nextAllowedAt;
            ReadGate(connection, transaction, companyKey, sourceType, jobType, out activeJobId, out nextAllowedAt);
            // A gate time already in the past imposes nothing, so the chain then starts from each
            // job's requested time.
            DateTime lastStart = nextAllowedAt > now ? nextAllowedAt : DateTime.MinValue;
            List<QueueEntry> queueEntries = new List<QueueEntry>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT q.job_id,q.company_key,q.source_type,q.job_type,q.requested_at,q.effective_at,q.deadline_at,q.created_at,\r\n"
                    + "j.current_step_status,j.started_at,j.project_id,j.payload_json\r\n"
                    + "FROM company_operation_queue q JOIN job j ON j.id=q.job_id\r\n"
                    + "WHERE q.company_key=@company AND q.source_type=@source AND q.job_type=@type\r\n"
                    + "AND j.current_step_status IN ('scheduled','pending','running');";
                command.Parameters.AddWithValue("@company", companyKey); command.Parameters.AddWithValue("@source", sourceType ?? ""); command.Parameters.AddWithValue("@type", jobType);
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) queueEntries.Add(new QueueEntry {
                    JobId = Text(reader["job_id"]), CompanyKey = Text(reader["company_key"]), SourceType = Text(reader["source_type"]), JobType = Text(reader["job_type"]),
                    RequestedAt = Date(Text(reader["requested_at"])), EffectiveAt = Date(Text(reader["effective_at"])),
                    DeadlineAt = Date(Text(reader["deadline_at"])), CreatedAt = Date(Text(reader["created_at"])),
                    Status = Text(reader["current_step_status"]), StartedAt = Date(Text(reader["started_at"])),
                    ProjectId = Text(reader["project_id"]), PayloadJson = Text(reader["payload_json"])
                });
            }
            // CompareQueueEntries puts entries with deadlines first, earliest deadline first, so
            // the most urgent jobs get the earliest slots.
            queueEntries.Sort(CompareQueueEntries);
            HashSet<string> affectedProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (QueueEntry entry in queueEntries) {
                if (string.Equals(entry.Status, "running", StringComparison.OrdinalIgnoreCase)) {
                    // A running job without started_at is treated as starting now, so it still
                    // blocks one interval.
                    DateTime started = entry.StartedAt == DateTime.MinValue ? now : entry.StartedAt;
                    DateTime completion = started.AddMinutes(CompanyOperationIntervalMinutes);
                    // The chain start is raised, never lowered, by running jobs, so the
                    // latest-ending running job wins.
                    if (lastStart == DateTime.MinValue || lastStart < completion) lastStart = completion;
                }
            }
            foreach (QueueEntry entry in queueEntries) {
                if (string.Equals(entry.Status, "running", StringComparison.OrdinalIgnoreCase)) continue;
                // A missing requested time counts as now, so such a job is placed in the first
                // free slot.
                DateTime requested = entry.RequestedAt == DateTime.MinValue ? now : entry.RequestedAt;
                DateTime earliest = lastStart == DateTime.MinValue || requested > lastStart ? requested : lastStart;
                // The conflict test uses >=, so a slot landing exactly on the deadline also counts
                // as too late.
                bool conflict = entry.DeadlineAt != DateTime.MinValue && earliest >= entry.DeadlineAt;
                DateTime due = conflict ? now : earliest;
                // The payload records the request, the assigned due time, the conflict flag and
                // the unclamped earliest slot, so the worker can see why a job was placed where it
                // was.
                string newPayload = SetSchedulePayload(entry.PayloadJson, requested, due, conflict, earliest);
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET payload_json=@payload,scheduled_at=@scheduled,\r\n"
                        + "current_step_status=CASE WHEN current_step_status='pending' AND @scheduled>@now THEN 'scheduled' ELSE current_step_status END,\r\n"
                        + "updated_at=@now WHERE id=@id;\r\n"
                        + "UPDATE company_operation_queue SET effective_at=@effective,updated_at=@now WHERE job_id=@id;";
                    command.Parameters.AddWithValue("@payload", newPayload); command.Parameters.AddWithValue("@scheduled", DateText(due));
                    // effective_at stores the computed earliest slot even for a conflict job whose
                    // scheduled_at was set to now.
                    command.Parameters.AddWithValue("@effective", DateText(earliest)); command.Parameters.AddWithValue("@now", DateText(now));
                    command.Parameters.AddWithValue("@id", entry.JobId); command.ExecuteNonQuery();
                }
                affectedProjects.Add(entry.ProjectId);
                // Only a placed job consumes a slot; a conflict job runs now and the following
                // jobs keep the chain position it would have taken.
                if (!conflict) lastStart = earliest.AddMinutes(CompanyOperationIntervalMinutes);
            }
            // Each project whose job was rescheduled is reprojected once, after all slots are
            // written.
            foreach (string projectId in affectedProjects) RefreshProject(connection, transaction, projectId, null);
        }

        /// <summary>
        /// Returns the job's queue row, creating it from the job row when the job is gated but was
        /// never registered. Returns null when the job does not exist or is not gated, which
        /// TryStartCompanyOperation and RescheduleCompanyOperation read as "no gate applies".
        /// </summary>
        private static QueueEntry EnsureCompanyOperationEntry(SQLiteConnection connection, SQLiteTransaction transaction, string jobId, DateTime fallbackRequestedAt) {
            QueueEntry existing = ReadQueueEntry(connection, transaction, jobId);
            if (existing != null) return existing;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT job_type,payload_json,scheduled_at,created_at,project_id FROM job WHERE id=@id;";
                command.Parameters.AddWithValue("@id", jobId);
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read()) return null;
                    string jobType = Text(reader["job_type"]);
                    string payload = Text(reader["payload_json"]);
                    if (!RequiresCompanyOperationGate(jobType, payload)) return null;
                    DateTime scheduled = Date(Text(reader["scheduled_at"]));
                    // A job without scheduled_at uses the caller's time, which then also serves as
                    // the requested time unless the payload carries requested_due_at.
                    if (scheduled == DateTime.MinValue) scheduled = fallbackRequestedAt;
                    CompanyOperationIdentity identity = ReadIdentity(payload, jobType, scheduled);
                    QueueEntry entry = new QueueEntry {
                        JobId = jobId, CompanyKey = identity.CompanyKey, SourceType = identity.SourceType,
                        JobType = identity.JobType, RequestedAt = identity.RequestedAt, EffectiveAt = scheduled, DeadlineAt = identity.DeadlineAt,
                        CreatedAt = Date(Text(reader["created_at"])), ProjectId = Text(reader["project_id"]), PayloadJson = payload
                    };
                    InsertQueueEntry(connection, transaction, entry);
                    return entry;
                }
            }
        }

        /// <summary>
        /// Reads a job's queue row joined to its job; returns null when either row is missing, so a
        /// queue row left for a deleted job is treated as absent.
        /// </summary>
        private static QueueEntry ReadQueueEntry(SQLiteConnection connection, SQLiteTransaction transaction, string jobId) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT q.job_id,q.company_key,q.source_type,q.job_type,q.requested_at,q.effective_at,q.deadline_at,q.created_at,\r\n"
                    + "j.project_id,j.payload_json,j.current_step_status FROM company_operation_queue q JOIN job j ON j.id=q.job_id WHERE q.job_id=@id;";
                command.Parameters.AddWithValue("@id", jobId);
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read()) return null;
                    return new QueueEntry {
                        JobId = Text(reader["job_id"]), CompanyKey = Text(reader["company_key"]), SourceType = Text(reader["source_type"]),
                        JobType = Text(reader["job_type"]), RequestedAt = Date(Text(reader["requested_at"])), EffectiveAt = Date(Text(reader["effective_at"])),
                        DeadlineAt = Date(Text(reader["deadline_at"])), CreatedAt = Date(Text(reader["created_at"])), ProjectId = Text(reader["project_id"]),
                        PayloadJson = Text(reader["payload_json"]), Status = Text(reader["current_step_status"])
                    };
                }
            }
        }

        /// <summary>
        /// Creates the group's gate row when absent with NULL active job and next time, which
        /// ReadGate returns as an empty id and MinValue; an existing row is left untouched.
        /// </summary>
        private static void EnsureGateRow(SQLiteConnection connection, SQLiteTransaction transaction, string companyKey, string sourceType, string jobType, DateTime now) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "INSERT OR IGNORE INTO company_operation_gate_v2(company_key,source_type,job_type,updated_at)\r\n"
                    + "VALUES(@company,@source,@type,@now);";
                command.Parameters.AddWithValue("@company", companyKey); command.Parameters.AddWithValue("@source", sourceType ?? ""); command.Parameters.AddWithValue("@type", jobType);
                command.Parameters.AddWithValue("@now", DateText(now));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Raises a gate's next allowed start to one interval after a historical finish time, but
        /// only when that is later than the stored time; the active job is written back unchanged.
        /// </summary>
        private static void SeedGateFromHistory(SQLiteConnection connection, SQLiteTransaction transaction, string companyKey, string sourceType, string jobType, DateTime finishedAt) {
            EnsureGateRow(connection, transaction, companyKey, sourceType, jobType, finishedAt);
            string activeJobId; DateTime currentNext;
            ReadGate(connection, transaction, companyKey, sourceType, jobType, out activeJobId, out currentNext);
            DateTime derived = finishedAt.AddMinutes(CompanyOperationIntervalMinutes);
            // Example: last finish 08:55 and stored next time 08:50 give 09:05; a stored 09:30
            // stays.
            if (derived > currentNext) SetGateNextAllowedAt(connection, transaction, companyKey, sourceType, jobType, derived, false, activeJobId, finishedAt);
        }

        /// <summary>
        /// Returns an empty active id and MinValue when the gate row is missing or its columns are
        /// NULL, so callers can treat both the same way.
        /// </summary>
        private static void ReadGate(SQLiteConnection connection, SQLiteTransaction transaction, string companyKey, string sourceType, string jobType,
                out string activeJobId, out DateTime nextAllowedAt) {
            activeJobId = ""; nextAllowedAt = DateTime.MinValue;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT active_job_id,next_allowed_at FROM company_operation_gate_v2\r\n"
                    + "WHERE company_key=@company AND source_type=@source AND job_type=@type;";
                command.Parameters.AddWithValue("@company", companyKey); command.Parameters.AddWithValue("@source", sourceType ?? ""); command.Parameters.AddWithValue("@type", jobType);
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read()) return;
                    activeJobId = Text(reader["active_job_id"]); nextAllowedAt = Date(Text(reader["next_allowed_at"]));
                }
            }
        }

        /// <summary>
        /// Overwrites next_allowed_at unconditionally; callers take the maximum themselves when the
        /// time must not move back. With clearActive the active job and its start time are emptied,
        /// otherwise the active job is set to activeJobId, stored as NULL when blank, and
        /// active_started_at is kept.
        /// </summary>
        private static void SetGateNextAllowedAt(SQLiteConnection connection, SQLiteTransaction transaction, string companyKey, string sourceType, string jobType,
                DateTime nextAllowedAt, bool clearActive, string activeJobId, DateTime now) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "UPDATE company_operation_gate_v2 SET next_allowed_at=@next,\r\n"
                    + "active_job_id=CASE WHEN @clear=1 THEN NULL ELSE @active END,\r\n"
                    + "active_started_at=CASE WHEN @clear=1 THEN NULL ELSE active_started_at END,updated_at=@now\r\n"
                    + "WHERE company_key=@company AND source_type=@source AND job_type=@type;";
                command.Parameters.AddWithValue("@next", DateText(nextAllowedAt)); command.Parameters.AddWithValue("@clear", clearActive ? 1 : 0);
                command.Parameters.AddWithValue("@active", string.IsNullOrWhiteSpace(activeJobId) ? (object)DBNull.Value : activeJobId);
                command.Parameters.AddWithValue("@now", DateText(now)); command.Parameters.AddWithValue("@company", companyKey);
                command.Parameters.AddWithValue("@source", sourceType ?? ""); command.Parameters.AddWithValue("@type", jobType); command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A job counts as holding the gate only while it is running; a NULL lease_until is read as
        /// MinValue and treated as a lease that has not expired.
        /// </summary>
        private static bool IsRunningWithLiveLease(SQLiteConnection connection, SQLiteTransaction transaction, string jobId, DateTime now) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT current_step_status,lease_until FROM job WHERE id=@id;";
                command.Parameters.AddWithValue("@id", jobId);
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read() || !string.Equals(Text(reader[0]), "running", StringComparison.OrdinalIgnoreCase)) return false;
                    DateTime leaseUntil = Date(Text(reader[1])); return leaseUntil == DateTime.MinValue || leaseUntil > now;
                }
            }
        }

        /// <summary>
        /// Reads scheduled_at inside the caller's transaction, so it sees rows written earlier in
        /// the same transaction, such as the reflow in the scheduling callbacks.
        /// </summary>
        private static DateTime ReadScheduledAt(SQLiteConnection connection, SQLiteTransaction transaction, string jobId) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT scheduled_at FROM job WHERE id=@id;";
                command.Parameters.AddWithValue("@id", jobId); return Date(Text(command.ExecuteScalar()));
            }
        }

        /// <summary>
        /// Builds a refusal result that carries the gate time the caller should wait for and the
        /// group the job belongs to.
        /// </summary>
        private static CompanyOperationStartResult Blocked(QueueEntry entry, DateTime nextAllowedAt) {
            return new CompanyOperationStartResult {
                Acquired = false,
                NextAllowedAt = nextAllowedAt,
                CompanyKey = entry.CompanyKey,
                JobType = entry.JobType,
                SourceType = entry.SourceType
            };
        }

        /// <summary>
        /// Derives the gate group and timing from a payload: company_code uppercased (or the shared
        /// key when blank), the recognised source type, the lowercased job type, requested_due_at
        /// or the fallback as the requested time, and end_time as the deadline, which is MinValue
        /// when absent.
        /// </summary>
        private static CompanyOperationIdentity ReadIdentity(string payloadJson, string jobType, DateTime fallbackRequestedAt) {
            IDictionary<string, object> payload = DeserializePayload(payloadJson);
            DateTime requestedAt = ReadDate(payload, "requested_due_at");
            if (requestedAt == DateTime.MinValue) requestedAt = fallbackRequestedAt;
            return new CompanyOperationIdentity {
                CompanyKey = NormalizeCompanyKey(ReadString(payload, "company_code")), SourceType = ReadOperationSourceType(payloadJson),
                JobType = NormalizeJobType(jobType), RequestedAt = requestedAt,
                DeadlineAt = ReadDate(payload, "end_time")
            };
        }

        /// <summary>
        /// Rewrites the scheduling fields inside a job payload and returns it serialized.
        /// due_at_epoch_ms carries the due time as Unix milliseconds; queue_earliest_at is removed
        /// when no earliest time is given, so a direct scheduling call clears a value a previous
        /// reflow wrote. Other payload keys are kept.
        /// </summary>
        private static string SetSchedulePayload(string payloadJson, DateTime requestedAt, DateTime scheduledAt, bool deadlineConflict, DateTime queueEarliestAt) {
            // A payload that is not a JSON object gives null from DeserializePayload and is
            // replaced by an empty dictionary, so only the scheduling fields remain in that case.
            IDictionary<string, object> payload = DeserializePayload(payloadJson) ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            payload["requested_due_at"] = DateText(requestedAt);
            payload["due_at"] = DateText(scheduledAt);
            payload["due_at_epoch_ms"] = UnixMilliseconds(scheduledAt);
            payload["queue_deadline_conflict"] = deadlineConflict;
            if (queueEarliestAt == DateTime.MinValue) payload.Remove("queue_earliest_at");
            else payload["queue_earliest_at"] = DateText(queueEarliestAt);
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(payload);
        }

        /// <summary>
        /// Returns the payload as a dictionary; null input is read as an empty object, malformed
        /// JSON gives an empty dictionary, and valid JSON that is not an object, such as an array,
        /// gives null through the as cast.
        /// </summary>
        private static IDictionary<string, object> DeserializePayload(string payloadJson) {
            try {
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                return serializer.DeserializeObject(payloadJson ?? "{}") as IDictionary<string, object>;
            } catch {
                return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Finds the first key matching case-insensitively with a non-null value and returns it as
        /// trimmed invariant-culture text; a missing key, a null value or a null dictionary gives
        /// "".
        /// </summary>
        private static string ReadString(IDictionary<string, object> values, string key) {
            if (values != null) foreach (var pair in values) if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) && pair.Value != null)
                        return Convert.ToString(pair.Value, CultureInfo.InvariantCulture).Trim();
            return "";
        }

        /// <summary>
        /// Accepts either an integer Unix time or date text. Integers at or below the threshold are
        /// read as seconds and larger ones as milliseconds, so a 10-digit value is seconds and a
        /// 13-digit value is milliseconds; the result is converted to local time. Text is parsed
        /// with the current culture, then the invariant culture, assuming local time; anything else
        /// yields MinValue.
        /// </summary>
        private static DateTime ReadDate(IDictionary<string, object> values, string key) {
            string raw = ReadString(values, key);
            long epoch;
            if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out epoch)) {
                try {
                    var utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    var date = epoch > 946684800000L ? utc.AddMilliseconds(epoch) : utc.AddSeconds(epoch);
                    return date.ToLocalTime();
                } catch { return DateTime.MinValue; }
            }
            DateTime local;
            if (DateTime.TryParse(raw, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out local)) return local;
            return DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out local) ? local : DateTime.MinValue;
        }

        /// <summary>
        /// ToUniversalTime treats Local and Unspecified values as local time, which matches the
        /// local times used everywhere else here.
        /// </summary>
        private static long UnixMilliseconds(DateTime value) {
            return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// Example: " abc1 " becomes "ABC1", so company codes differing only in case or padding
        /// share one gate group.
        /// </summary>
        private static string NormalizeCompanyKey(string companyCode) {
            return string.IsNullOrWhiteSpace(companyCode) ? LegacyCompanyKey : companyCode.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Lowercased and trimmed so queue rows group "Sign_In" and "sign_in" together.
        /// </summary>
        private static string NormalizeJobType(string jobType) {
            return (jobType ?? "").Trim().ToLowerInvariant();
        }

        /// <summary>
        /// submit_bid and sign_in are always gated; clarification_check is gated only for the
        /// "LPXEJY" source type and gen_pdf_bid only for one of the recognised source types; every
        /// other job type is not gated. Job type matching ignores case.
        /// </summary>
        public static bool RequiresCompanyOperationGate(string jobType, string payloadJson) {
            string sourceType = ReadOperationSourceType(payloadJson);
            if (string.Equals(jobType, "submit_bid", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(jobType, "sign_in", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(jobType, "clarification_check", StringComparison.OrdinalIgnoreCase))
                return string.Equals(sourceType, "LPXEJY", StringComparison.Ordinal);
            if (!string.Equals(jobType, "gen_pdf_bid", StringComparison.OrdinalIgnoreCase)) return false;
            return sourceType.Length > 0;
        }

        /// <summary>
        /// Looks for a source type in six places in fixed order (top-level source_type and
        /// sourceType, then inside project, then bid_data and bid_data.project_info) and normalizes
        /// the first non-blank value. An unrecognised first value gives "" even when a later place
        /// holds a recognised one.
        /// </summary>
        internal static string ReadOperationSourceType(string payloadJson) {
            IDictionary<string, object> payload = DeserializePayload(payloadJson);
            return NormalizeRegionalSourceType(FirstNonEmpty(
                ReadString(payload, "source_type"), ReadString(payload, "sourceType"),
                ReadString(ReadDictionary(payload, "project"), "source_type"),
                ReadString(ReadDictionary(payload, "project"), "sourceType"),
                ReadString(ReadDictionary(payload, "bid_data"), "source_type"),
                ReadString(ReadDictionary(ReadDictionary(payload, "bid_data"), "project_info"), "source_type")));
        }

        /// <summary>
        /// Uppercases and accepts only the four listed codes; any other value, including null,
        /// becomes "", which the rest of the class reads as "no regional source".
        /// </summary>
        internal static string NormalizeRegionalSourceType(string sourceType) {
            string normalized = (sourceType ?? "").Trim().ToUpperInvariant();
            return normalized == "XSXEJY" || normalized == "YHXEJY"
                || normalized == "BJXEJY" || normalized == "LPXEJY" ? normalized : "";
        }

        /// <summary>
        /// Returns a nested object for a key matched case-insensitively, or null when the key is
        /// missing or its value is not an object, which ReadString then treats as empty.
        /// </summary>
        private static IDictionary<string, object> ReadDictionary(IDictionary<string, object> values, string key) {
            if (values != null) foreach (var pair in values) if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                        return pair.Value as IDictionary<string, object>;
            return null;
        }

        /// <summary>
        /// Returns the first argument that is not null or whitespace, trimmed, or "" when there is
        /// none.
        /// </summary>
        private static string FirstNonEmpty(params string[] values) {
            foreach (string value in values) if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            return "";
        }

        /// <summary>
        /// Orders by deadline with entries lacking one treated as latest, then requested time,
        /// creation time and job id, so the order is total and repeated reflows of the same rows
        /// assign the same slots.
        /// </summary>
        private static int CompareQueueEntries(QueueEntry left, QueueEntry right) {
            DateTime leftDeadline = left.DeadlineAt == DateTime.MinValue ? DateTime.MaxValue : left.DeadlineAt;
            DateTime rightDeadline = right.DeadlineAt == DateTime.MinValue ? DateTime.MaxValue : right.DeadlineAt;
            int result = leftDeadline.CompareTo(rightDeadline); if (result != 0) return result;
            result = left.RequestedAt.CompareTo(right.RequestedAt); if (result != 0) return result;
            result = left.CreatedAt.CompareTo(right.CreatedAt); if (result != 0) return result;
            return string.Compare(left.JobId, right.JobId, StringComparison.OrdinalIgnoreCase);
        }

        private static string GroupKey(string company, string source, string type) {
            return company + "\n" + source + "\n" + type;
        }

        private static void SplitGroupKey(string value, out string company, out string source, out string type) {
            int first = value.IndexOf('\n');
            int second = first < 0 ? -1 : value.IndexOf('\n', first + 1);
            company = first < 0 ? value : value.Substring(0, first);
            source = first < 0 || second < 0 ? "" : value.Substring(first + 1, second - first - 1);
            type = second < 0 ? "" : value.Substring(second + 1);
        }

        public static void Initialize(string dataDirectory) {
            string databasePath = ProjectDatabase.GetDatabasePath(dataDirectory);
            Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
            using (SQLiteConnection connection = Open(databasePath)) {
                Configure(connection);
                EnsureSchema(connection);
                BackfillJobSourceTypes(connection);
                BackfillCompanyOperations(connection);
            }
        }

        /// <summary>
        /// Adds a job that is pending at once, with no planned task, parent, dedupe key or plan
        /// metadata.
        /// </summary>
        public static string Enqueue(string dataDirectory, string jobType, string payloadJson) {
            return Enqueue(dataDirectory, jobType, payloadJson, null);
        }

        /// <summary>
        /// scheduledAt MinValue is what makes Insert store the job as pending with a NULL
        /// scheduled_at.
        /// </summary>
        public static string Enqueue(string dataDirectory, string jobType, string payloadJson, JobPlanMetadata metadata) {
            return Insert(dataDirectory, NewJobRowId(), jobType, "", payloadJson, DateTime.MinValue, "", "", metadata);
        }

        /// <summary>
        /// Adds or updates a future job; a non-blank dedupe key lets a later call with the same key
        /// move the existing scheduled row instead of adding another.
        /// </summary>
        public static string Schedule(string dataDirectory, string jobType, string plannedTask, string payloadJson,
            DateTime scheduledAt, string parentId, string dedupeKey) {
            return Schedule(dataDirectory, jobType, plannedTask, payloadJson, scheduledAt, parentId, dedupeKey, null);
        }

        public static string Schedule(string dataDirectory, string jobType, string plannedTask, string payloadJson,
            DateTime scheduledAt, string parentId, string dedupeKey, JobPlanMetadata metadata) {
            return Insert(dataDirectory, NewJobRowId(), jobType, plannedTask, payloadJson,
                scheduledAt, parentId, dedupeKey, metadata);
        }

        /// <summary>
        /// Same as the other ScheduleCompanyOperation overload but with plan metadata. With
        /// metadata, Insert runs the registration callback only when a new row was written, so a
        /// dedupe hit returns the existing job without touching its queue row. The stored
        /// scheduled_at is read again on a fresh connection after the commit, so the result
        /// reflects the persisted row in both cases.
        /// </summary>
        public static CompanyOperationScheduleResult ScheduleCompanyOperation(string dataDirectory, string jobType, string plannedTask,
                string payloadJson, DateTime requestedAt, string parentId, string dedupeKey, JobPlanMetadata metadata) {
            if (!RequiresCompanyOperationGate(jobType, payloadJson)) {
                throw new ArgumentException(
                    "Company operation must be submit_bid, sign_in, a supported regional gen_pdf_bid, or Selsarix clarification_check.",
                    "jobType");
            }
            string requestPayload = SetSchedulePayload(payloadJson, requestedAt, requestedAt, false, DateTime.MinValue);
            DateTime effectiveAt = requestedAt;
            string id = Insert(dataDirectory, NewJobRowId(), jobType, plannedTask, requestPayload, requestedAt,
                parentId, dedupeKey, metadata, delegate(SQLiteConnection connection, SQLiteTransaction transaction, string persistedId) {
                    CompanyOperationIdentity persistedIdentity = ReadIdentity(requestPayload, jobType, requestedAt);
                    RegisterCompanyOperation(connection, transaction, persistedId, persistedIdentity, requestedAt);
                    ReflowCompanyOperationGroup(connection, transaction, persistedIdentity.CompanyKey, persistedIdentity.SourceType,
                        persistedIdentity.JobType, DateTime.Now);
                    effectiveAt = ReadScheduledAt(connection, transaction, persistedId);
                });
            DateTime inserted = ReadScheduledAt(dataDirectory, id);
            // The time read after commit replaces the callback's value only when it could be read.
            if (inserted != DateTime.MinValue) effectiveAt = inserted;
            return new CompanyOperationScheduleResult {
                JobId = id,
                RequestedAt = requestedAt,
                ScheduledAt = effectiveAt == DateTime.MinValue ? requestedAt : effectiveAt
            };
        }

        /// <summary>
        /// Reads scheduled_at on its own connection, outside any transaction, so it sees only
        /// committed data; a null id looks up "".
        /// </summary>
        private static DateTime ReadScheduledAt(string dataDirectory, string jobId) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "SELECT scheduled_at FROM job WHERE id=@id;"; command.Parameters.AddWithValue("@id", jobId ?? "");
                return Date(Text(command.ExecuteScalar()));
            }
        }

        /// <summary>
        /// Writes one record from a prior job store into the job table under its own id. The row is
        /// inserted if missing and then updated with the same values, so importing a record twice
        /// leaves the second import's values in place. The project comes from the result JSON when
        /// present, otherwise the payload, and the supplied bidgen content is applied through
        /// RefreshProject.
        /// </summary>
        public static void ImportLegacy(string dataDirectory, JobRecord record, string bidgenContent) {
            if (record == null) throw new ArgumentNullException("record");
            // A record without an id gets a fresh one, and that id is written back into the
            // caller's record.
            if (string.IsNullOrWhiteSpace(record.Id)) record.Id = NewJobRowId();
            Initialize(dataDirectory);
            ProjectQueueItem item = ProjectQueueReader.ParseJson(string.IsNullOrWhiteSpace(record.ResultJson) ? record.PayloadJson : record.ResultJson,
                record.Id + "." + record.JobType + ".json", record.CurrentStepStatus) ?? new ProjectQueueItem();
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                // false keeps an existing project's bidgen_content here; the content passed by the
                // caller is applied at the end through RefreshProject.
                string projectId = EnsureProject(connection, transaction, item, record.Id, false);
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "INSERT OR IGNORE INTO job\r\n (id,project_id,task_id,parent_id,plan_root_id,depends_on_id,generation_id,business_fingerprint,dedupe_key,job_type,source_type,planned_task,current_step_status,payload_json,result_json,\r\n"
                        + "  scheduled_at,next_attempt_at,created_at,started_at,finished_at,updated_at,retry_count,max_retries,artifact_path,artifact_retry_count,error_code,error_message)\r\n"
                        + "VALUES(@id,@project,@task,@parent,@plan_root,@depends_on,@generation,@fingerprint,@dedupe,@type,@source_type,@planned,@status,@payload,@result,@scheduled,NULL,@created,@started,@finished,@updated,@retry,@max,@artifact,@artifact_retry,@error,@message);";
                    // Each command needs its own parameter collection, so the same parameters are
                    // added again for the update below.
                    AddLegacyParameters(command, record, projectId, item); command.ExecuteNonQuery();
                }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET project_id=@project,task_id=@task,parent_id=@parent,\r\n"
                        + "plan_root_id=@plan_root,depends_on_id=@depends_on,generation_id=@generation,business_fingerprint=@fingerprint,\r\n"
                        + " job_type=@type,source_type=@source_type,planned_task=@planned,\r\n"
                        + "current_step_status=@status,payload_json=@payload,result_json=@result,scheduled_at=@scheduled,\r\n"
                        + "created_at=@created,started_at=@started,finished_at=@finished,updated_at=@updated,retry_count=@retry,max_retries=@max,\r\n"
                        + "artifact_path=@artifact,artifact_retry_count=@artifact_retry,error_code=@error,error_message=@message WHERE id=@id;";
                    AddLegacyParameters(command, record, projectId, item); command.ExecuteNonQuery();
                }
                // Reprojects the project from all its jobs and stores bidgenContent when it is
                // non-blank.
                RefreshProject(connection, transaction, projectId, bidgenContent);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Reports whether exactly one job row has this id; returns false without opening anything
        /// when the database file does not exist.
        /// </summary>
        public static bool ContainsJob(string dataDirectory, string jobId) {
            string databasePath = ProjectDatabase.GetDatabasePath(dataDirectory);
            if (!File.Exists(databasePath)) return false;
            using (SQLiteConnection connection = Open(databasePath)) using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "SELECT COUNT(1) FROM job WHERE id=@id;";
                command.Parameters.AddWithValue("@id", jobId ?? "");
                return Convert.ToInt32(command.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// Merges projects that own the given jobs, have no transaction code and have a name into
        /// the single other project that has a transaction code and exactly the same name. Jobs
        /// move to the target, the target's NULL columns are filled from the source, and the source
        /// project is deleted. A name matching two or more target projects throws, rolling back
        /// every merge of this call; the return value counts merged projects.
        /// </summary>
        public static int ReconcileLegacyProjects(string dataDirectory, ICollection<string> legacyJobIds) {
            if (legacyJobIds == null) throw new ArgumentNullException("legacyJobIds");
            string databasePath = ProjectDatabase.GetDatabasePath(dataDirectory);
            int reconciled = 0;
            using (SQLiteConnection connection = Open(databasePath)) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                HashSet<string> sourceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string jobId in legacyJobIds) using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "SELECT project_id FROM job WHERE id=@id;"; command.Parameters.AddWithValue("@id", jobId);
                    // Jobs whose project_id is blank or "-" are ignored, as are ids with no job
                    // row.
                    string projectId = Text(command.ExecuteScalar()); if (!Missing(projectId)) sourceIds.Add(projectId);
                }
                List<KeyValuePair<string, string>> sourceProjects = new List<KeyValuePair<string, string>>();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "SELECT project_id,project_name FROM project\r\n"
                        + "WHERE (transaction_code IS NULL OR TRIM(transaction_code)='') AND project_name IS NOT NULL AND TRIM(project_name)<>'';";
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) sourceProjects.Add(new KeyValuePair<string, string>(Text(reader[0]), Text(reader[1])));
                }
                foreach (var source in sourceProjects) {
                    // Only projects owning one of the given jobs are merged; other unnamed or
                    // codeless projects are left alone.
                    if (!sourceIds.Contains(source.Key)) continue;
                    List<string> matches = new List<string>();
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        command.CommandText = "SELECT project_id FROM project WHERE project_id<>@source\r\n"
                            + "AND transaction_code IS NOT NULL AND TRIM(transaction_code)<>'' AND project_name=@name COLLATE BINARY;";
                        command.Parameters.AddWithValue("@source", source.Key); command.Parameters.AddWithValue("@name", source.Value);
                        using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) matches.Add(Text(reader[0]));
                    }
                    if (matches.Count > 1) throw new InvalidDataException("Ambiguous legacy project name; jobs were retained for manual review: " + source.Value);
                    if (matches.Count == 0) continue;
                    string target = matches[0];
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        // Jobs are moved before the source row is deleted, and the target is
                        // updated first because its COALESCE subqueries read the source row; only
                        // NULL target columns take the source's values.
                        command.CommandText = "UPDATE job SET project_id=@owner WHERE project_id=@source;\r\n"
                            + "UPDATE project SET\r\ntask_id=COALESCE(task_id,(SELECT task_id FROM project WHERE project_id=@source)),\r\n"
                            + "project_name=COALESCE(project_name,(SELECT project_name FROM project WHERE project_id=@source)),\r\n"
                            + "result_alert=COALESCE(result_alert,(SELECT result_alert FROM project WHERE project_id=@source)),\r\n"
                            + "clarification_status=COALESCE(clarification_status,(SELECT clarification_status FROM project WHERE project_id=@source)),\r\n"
                            + "bid_opening_time=COALESCE(bid_opening_time,(SELECT bid_opening_time FROM project WHERE project_id=@source)),\r\n"
                            + "file_path=COALESCE(file_path,(SELECT file_path FROM project WHERE project_id=@source)),\r\n"
                            + "bidgen_content=COALESCE(bidgen_content,(SELECT bidgen_content FROM project WHERE project_id=@source)) WHERE project_id=@owner;\r\n"
                            + "DELETE FROM project WHERE project_id=@source;";
                        command.Parameters.AddWithValue("@owner", target); command.Parameters.AddWithValue("@source", source.Key);
                        command.ExecuteNonQuery();
                    }
                    RefreshProject(connection, transaction, target, null);
                    reconciled++;
                }
                transaction.Commit();
            }
            return reconciled;
        }

        /// <summary>
        /// Checks a completed import against the records it was meant to produce and throws
        /// InvalidDataException at the first mismatch. It requires unique expected ids, one stored
        /// job per id with matching fields, a passing SQLite integrity and foreign key check, each
        /// project's file_path agreeing with its newest artifact, and each project's bidgen_content
        /// equal to the content of its latest expected record that supplied one.
        /// </summary>
        public static void ValidateLegacyImport(string dataDirectory, IList<JobRecord> expectedRecords, IDictionary<string, string> bidgenByJobId) {
            if (expectedRecords == null) throw new ArgumentNullException("expectedRecords");
            HashSet<string> expectedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (JobRecord expected in expectedRecords) if (!expectedIds.Add(expected.Id))
                    throw new InvalidDataException("Duplicate legacy job id after conversion: " + expected.Id);
            Dictionary<string, JobRecord> actual = new Dictionary<string, JobRecord>(StringComparer.OrdinalIgnoreCase);
            // ReadAll loads every job in the database; only those whose id is expected are kept,
            // so extra jobs do not cause a mismatch.
            foreach (JobRecord record in ReadAll(dataDirectory)) if (expectedIds.Contains(record.Id)) actual[record.Id] = record;
            if (actual.Count != expectedIds.Count) throw new InvalidDataException("Legacy job verification count mismatch. Expected="
                    + expectedIds.Count + ", actual=" + actual.Count);
            Dictionary<string, JobRecord> latestMigrated = new Dictionary<string, JobRecord>(StringComparer.OrdinalIgnoreCase);
            foreach (JobRecord expected in expectedRecords) {
                JobRecord record; if (!actual.TryGetValue(expected.Id, out record))
                    throw new InvalidDataException("Missing migrated legacy job: " + expected.Id);
                ValidateLegacyJob(expected, record);
                string bidgen;
                if (bidgenByJobId != null && bidgenByJobId.TryGetValue(expected.Id, out bidgen) && !string.IsNullOrWhiteSpace(bidgen)) {
                    // Among records that carry bidgen content, the latest by finish, update or
                    // creation time (then id) decides which content the project must hold.
                    JobRecord current; if (!latestMigrated.TryGetValue(record.ProjectId, out current) || CompareLegacyTime(expected, current) > 0)
                        latestMigrated[record.ProjectId] = expected;
                }
            }
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) {
                using (SQLiteCommand command = connection.CreateCommand()) {
                    // integrity_check returns the single row "ok" when no problem is found, so any
                    // other text fails the check.
                    command.CommandText = "PRAGMA integrity_check;";
                    if (!string.Equals(Text(command.ExecuteScalar()), "ok", StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("SQLite integrity_check failed after legacy migration.");
                }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.CommandText = "PRAGMA foreign_key_check;";
                    // foreign_key_check returns one row per violation, so any row at all fails the
                    // check.
                    using (SQLiteDataReader reader = command.ExecuteReader()) if (reader.Read())
                            throw new InvalidDataException("SQLite foreign_key_check failed after legacy migration.");
                }
                HashSet<string> projectIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (JobRecord record in actual.Values) projectIds.Add(record.ProjectId);
                foreach (string projectId in projectIds) {
                    string filePath; string bidgenContent;
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.CommandText = "SELECT file_path,bidgen_content FROM project WHERE project_id=@id;";
                        command.Parameters.AddWithValue("@id", projectId);
                        using (SQLiteDataReader reader = command.ExecuteReader()) {
                            if (!reader.Read()) throw new InvalidDataException("Migrated job references a missing project: " + projectId);
                            filePath = Text(reader[0]); bidgenContent = Text(reader[1]);
                        }
                    }
                    string artifactPath;
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.CommandText = "SELECT artifact_path FROM job WHERE project_id=@project\r\n"
                            + "AND job_type IN ('gen_bid','gen_pdf_bid','gen_pdf') AND artifact_path IS NOT NULL AND TRIM(artifact_path)<>''\r\n"
                            + "ORDER BY finished_at DESC,updated_at DESC,id DESC LIMIT 1;";
                        command.Parameters.AddWithValue("@project", projectId);
                        artifactPath = Text(command.ExecuteScalar());
                    }
                    // A project without a generation artifact skips this check; with one,
                    // file_path must point at the same full path, compared case-insensitively.
                    if (!Missing(artifactPath) && !SamePath(filePath, artifactPath))
                        throw new InvalidDataException("Legacy project artifact path verification failed: " + projectId);
                    JobRecord expectedLatest;
                    if (latestMigrated.TryGetValue(projectId, out expectedLatest)) {
                        // Only reached for records that had non-blank content in the dictionary,
                        // so the indexer finds the key.
                        string expectedBidgen = bidgenByJobId[expectedLatest.Id] ?? "";
                        if (!string.Equals(bidgenContent, expectedBidgen, StringComparison.Ordinal))
                            throw new InvalidDataException("Legacy project bidgen_content verification failed: " + projectId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every job ordered by id, or an empty list when the database file does not exist;
        /// it does not call Initialize.
        /// </summary>
        public static IList<JobRecord> ReadAll(string dataDirectory) {
            List<JobRecord> records = new List<JobRecord>();
            string databasePath = ProjectDatabase.GetDatabasePath(dataDirectory);
            if (!File.Exists(databasePath)) return records;
            using (SQLiteConnection connection = Open(databasePath)) using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "SELECT " + JobColumns + " FROM job ORDER BY id;";
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) records.Add(ReadJob(reader));
            }
            return records;
        }

        /// <summary>
        /// Claims the next due job of any source type; null means no source filter.
        /// </summary>
        public static JobRecord TryClaimNext(string dataDirectory, string workerId, TimeSpan leaseDuration) {
            return TryClaimNext(dataDirectory, workerId, leaseDuration, null, false);
        }

        /// <summary>
        /// Claims only jobs of one recognised regional source type; the type is normalized first,
        /// so lowercase input works.
        /// </summary>
        public static JobRecord TryClaimNextForSource(string dataDirectory, string workerId, TimeSpan leaseDuration, string sourceType) {
            string normalized = NormalizeRegionalSourceType(sourceType);
            if (normalized.Length == 0) throw new ArgumentException("A supported regional source type is required.", "sourceType");
            return TryClaimNext(dataDirectory, workerId, leaseDuration, normalized, false);
        }

        /// <summary>
        /// Claims only jobs whose source type is blank or not one of the recognised regional codes,
        /// so these workers and the per-source workers take disjoint jobs.
        /// </summary>
        public static JobRecord TryClaimNextUnscoped(string dataDirectory, string workerId, TimeSpan leaseDuration) {
            return TryClaimNext(dataDirectory, workerId, leaseDuration, "", true);
        }

        /// <summary>
        /// Claims one job in a serializable transaction. It first cancels waiting jobs whose plan
        /// dependency failed or was cancelled and reflows those projects, then promotes every due
        /// scheduled job whose dependency is done to pending, whatever the source filter. It then
        /// takes the oldest pending job (by created_at, then id) whose dependency is done and marks
        /// it running with a lease; null means nothing was claimable.
        /// </summary>
        private static JobRecord TryClaimNext(string dataDirectory, string workerId, TimeSpan leaseDuration,
                string sourceType, bool unscopedOnly) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable)) {
                // Captured once so the selection and the update compare against the same instant;
                // the fixed-format text compares correctly with stored times as strings.
                string now = NowText();
                HashSet<string> cancelledProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                CancelJobsWithTerminalDependencies(connection, transaction, cancelledProjects);
                foreach (string projectId in cancelledProjects)
                    ReflowCompanyOperationsForProject(connection, transaction, projectId, DateTime.Now);
                foreach (string projectId in cancelledProjects)
                    RefreshProject(connection, transaction, projectId, null);
                List<string> dueProjectIds = new List<string>();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // Projects are collected before the update because afterwards the promoted
                    // jobs no longer match status 'scheduled'.
                    command.CommandText = "SELECT DISTINCT project_id FROM job\r\n"
                        + "WHERE current_step_status='scheduled' AND scheduled_at IS NOT NULL AND scheduled_at<=@now\r\n"
                        + "AND (depends_on_id IS NULL OR TRIM(depends_on_id)=''\r\n"
                        + " OR EXISTS(SELECT 1 FROM job dependency WHERE dependency.id=job.depends_on_id AND dependency.current_step_status='done'));";
                    command.Parameters.AddWithValue("@now", now);
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) dueProjectIds.Add(Text(reader[0]));
                }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status='pending', updated_at=@now\r\n"
                        + "WHERE current_step_status='scheduled' AND scheduled_at IS NOT NULL AND scheduled_at<=@now\r\n"
                        + "AND (depends_on_id IS NULL OR TRIM(depends_on_id)=''\r\n"
                        + " OR EXISTS(SELECT 1 FROM job dependency WHERE dependency.id=job.depends_on_id AND dependency.current_step_status='done'));";
                    command.Parameters.AddWithValue("@now", now); command.ExecuteNonQuery();
                }
                foreach (string projectId in dueProjectIds)
                    RefreshProject(connection, transaction, projectId, null);
                JobRecord job = SelectOneForSource(connection, transaction, "current_step_status='pending'\r\n"
                    + "AND (depends_on_id IS NULL OR TRIM(depends_on_id)=''\r\n"
                    + " OR EXISTS(SELECT 1 FROM job dependency WHERE dependency.id=job.depends_on_id AND dependency.current_step_status='done'))",
                    "created_at, id", sourceType, unscopedOnly);
                if (job == null) { transaction.Commit(); return null; }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // The status and dependency conditions are repeated in the update so the row
                    // is claimed only if it is still claimable at write time.
                    command.CommandText = "UPDATE job SET current_step_status='running', started_at=@now, updated_at=@now,\r\n"
                        + "lease_owner=@worker, lease_until=@lease_until WHERE id=@id AND current_step_status='pending'\r\n"
                        + "AND (depends_on_id IS NULL OR TRIM(depends_on_id)=''\r\n"
                        + " OR EXISTS(SELECT 1 FROM job dependency WHERE dependency.id=job.depends_on_id AND dependency.current_step_status='done'));";
                    command.Parameters.AddWithValue("@now", now); command.Parameters.AddWithValue("@worker", workerId ?? "");
                    // The lease end is absolute local time; RecoverExpired treats the job as
                    // abandoned once this text is at or before its now.
                    command.Parameters.AddWithValue("@lease_until", DateTime.Now.Add(leaseDuration).ToString("yyyy-MM-dd HH:mm:ss"));
                    // A claim that touched no row rolls back the whole transaction, including the
                    // cancellations and promotions above.
                    command.Parameters.AddWithValue("@id", job.Id); if (command.ExecuteNonQuery() != 1) { transaction.Rollback(); return null; }
                }
                // The returned record was read before the claim, so only its status is patched;
                // its start time and lease fields show the earlier values.
                RefreshProject(connection, transaction, job.ProjectId, null); transaction.Commit(); job.CurrentStepStatus = "running"; return job;
            }
        }

        /// <summary>
        /// Takes the oldest artifact_pending job whose next_attempt_at is empty or passed. Instead
        /// of changing its status, it pushes next_attempt_at five minutes ahead, so other callers
        /// skip it meanwhile and it becomes claimable again if the worker stops without reporting.
        /// </summary>
        public static JobRecord TryClaimArtifactPersistence(string dataDirectory) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable)) {
                // next_attempt_at is NULL for a job that has not been attempted yet, and SQLite
                // sorts NULLs first in ascending order, so those jobs are taken before retries.
                JobRecord job = SelectOne(connection, transaction, "current_step_status='artifact_pending' AND (next_attempt_at IS NULL OR next_attempt_at<='" + NowText() + "')", "next_attempt_at, id");
                if (job == null) { transaction.Commit(); return null; }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET next_attempt_at=@hold, updated_at=@now WHERE id=@id AND current_step_status='artifact_pending';";
                    command.Parameters.AddWithValue("@hold", DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss")); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", job.Id);
                    if (command.ExecuteNonQuery() != 1) { transaction.Rollback(); return null; }
                }
                transaction.Commit(); return job;
            }
        }

        /// <summary>
        /// A job that still needs artifacts becomes artifact_pending with next_attempt_at set to
        /// now, so TryClaimArtifactPersistence can take it at once; otherwise it is done. Blank
        /// bidgen content leaves the project's value unchanged.
        /// </summary>
        public static void CompleteExecution(string dataDirectory, string jobId, string resultJson, bool requiresArtifacts, string bidgenContent) {
            UpdateTerminal(dataDirectory, jobId, requiresArtifacts ? "artifact_pending" : "done", resultJson, "", "", bidgenContent, requiresArtifacts ? NowText() : null);
        }

        /// <summary>
        /// Marks the job failed and, through UpdateTerminal, cancels the waiting jobs of its plan.
        /// </summary>
        public static void Fail(string dataDirectory, string jobId, string resultJson, string errorCode, string errorMessage) {
            UpdateTerminal(dataDirectory, jobId, "failed", resultJson, errorCode, errorMessage, "", null);
        }

        /// <summary>
        /// Cancels every waiting submit_bid and sign_in job of a project, then every waiting job
        /// that depends on them within the same plan. The affected company groups are reflowed and
        /// the projects reprojected, and the return value counts all cancelled rows.
        /// </summary>
        public static int CancelProjectBidPlans(string dataDirectory, string projectId, string reasonCode, string reasonMessage) {
            if (string.IsNullOrWhiteSpace(projectId)) throw new ArgumentException("Project ID is required.", "projectId");
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                List<PlanCancellationTarget> targets = new List<PlanCancellationTarget>();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // The targets are read before the update because afterwards their status is no
                    // longer 'scheduled' or 'pending'.
                    command.CommandText = "SELECT id,plan_root_id,project_id FROM job\r\nWHERE project_id=@project AND job_type IN ('submit_bid','sign_in')\r\nAND current_step_status IN ('scheduled','pending');";
                    command.Parameters.AddWithValue("@project", projectId);
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read())
                            targets.Add(new PlanCancellationTarget { JobId = Text(reader[0]), PlanRootId = Text(reader[1]), ProjectId = Text(reader[2]) });
                }
                int changed;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status='cancelled',next_attempt_at=NULL,finished_at=@now,updated_at=@now,\r\n"
                        + "lease_owner=NULL,lease_until=NULL,error_code=@code,error_message=@message\r\n"
                        + "WHERE project_id=@project AND job_type IN ('submit_bid','sign_in') AND current_step_status IN ('scheduled','pending');";
                    command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@code", Null(reasonCode));
                    command.Parameters.AddWithValue("@message", Null(reasonMessage)); command.Parameters.AddWithValue("@project", projectId);
                    changed = command.ExecuteNonQuery();
                }
                HashSet<string> affectedProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { projectId };
                foreach (PlanCancellationTarget target in targets) {
                    // A job without a plan root is treated as the root of its own plan, so only
                    // dependents carrying that job's id as plan root are followed.
                    string rootId = Missing(target.PlanRootId) ? target.JobId : target.PlanRootId;
                    string terminalMessage = BuildCancelledDependencyMessage(target.JobId, reasonCode, reasonMessage);
                    changed += CancelDependentDescendants(connection, transaction, target.JobId, rootId, terminalMessage, affectedProjects);
                }
                foreach (string affectedProjectId in affectedProjects)
                    ReflowCompanyOperationsForProject(connection, transaction, affectedProjectId, DateTime.Now);
                foreach (string affectedProjectId in affectedProjects)
                    RefreshProject(connection, transaction, affectedProjectId, null);
                transaction.Commit(); return changed;
            }
        }

        /// <summary>
        /// Cancels the waiting jobs added after an owner job within the same plan root and
        /// generation. The owner must exist, agree with the given plan keys and be a
        /// clarification_check job or a sign_in job whose payload sets clarification_before_signin.
        /// Only scheduled or pending rows are cancelled; already cancelled rows are counted
        /// separately, and rows in any other status are reported as unsafe and left unchanged.
        /// Dependents are not followed beyond the matched rows.
        /// </summary>
        public static PlanFollowUpCancellationResult CancelPlanFollowUpJobs(string dataDirectory, string currentJobId,
                string planRootId, string generationId, string reasonCode, string reasonMessage) {
            currentJobId = PlanValue(currentJobId);
            if (Missing(currentJobId)) throw new ArgumentException("Current job ID is required.", "currentJobId");
            // Trims the keys in place and requires both, so the queries below use the normalized
            // values.
            ValidatePlanCancellationKeys(ref planRootId, ref generationId);
            Initialize(dataDirectory);
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory)))
            using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                long currentRow;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "SELECT rowid,plan_root_id,generation_id,job_type,payload_json\r\n"
                        + "FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@id", currentJobId);
                    using (SQLiteDataReader reader = command.ExecuteReader()) {
                        if (!reader.Read())
                            throw new ArgumentException("Current job was not found.", "currentJobId");
                        // rowid grows with insertion order, so rows with a larger rowid were added
                        // after the owner job.
                        currentRow = Convert.ToInt64(reader[0], CultureInfo.InvariantCulture);
                        // A stored blank plan value is accepted; only two different non-blank
                        // values throw.
                        RequireCompatiblePlanValue(currentJobId, "plan_root_id", Text(reader[1]), planRootId);
                        RequireCompatiblePlanValue(currentJobId, "generation_id", Text(reader[2]), generationId);
                        string currentType = Text(reader[3]);
                        bool combinedSignInClarification =
                            string.Equals(currentType, "sign_in", StringComparison.OrdinalIgnoreCase)
                            && IsTrueJsonValue(Text(reader[4]), "clarification_before_signin");
                        if (!string.Equals(currentType, "clarification_check", StringComparison.OrdinalIgnoreCase)
                                && !combinedSignInClarification) {
                            throw new ArgumentException(
                                "Follow-up cancellation owner must be a clarification_check job or a combined sign_in job.",
                                "currentJobId");
                        }
                    }
                }
                PlanFollowUpCancellationResult result = new PlanFollowUpCancellationResult {
                    PlanRootId = planRootId,
                    GenerationId = generationId
                };
                List<PlanCancellationTarget> targets = new List<PlanCancellationTarget>();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // Rows of every status are read so that already cancelled and unsafe jobs can
                    // be reported along with the cancelled ones.
                    command.CommandText = "SELECT id,current_step_status,project_id FROM job\r\n"
                        + "WHERE plan_root_id=@root AND generation_id=@generation AND rowid>@current_rowid\r\n"
                        + "ORDER BY rowid;";
                    command.Parameters.AddWithValue("@root", planRootId);
                    command.Parameters.AddWithValue("@generation", generationId);
                    command.Parameters.AddWithValue("@current_rowid", currentRow);
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read())
                            targets.Add(new PlanCancellationTarget {
                                JobId = Text(reader[0]),
                                Status = Text(reader[1]),
                                ProjectId = Text(reader[2]),
                                PlanRootId = planRootId
                            });
                }
                result.MatchedCount = targets.Count;
                HashSet<string> affectedProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (PlanCancellationTarget target in targets) {
                    if (string.Equals(target.Status, "cancelled", StringComparison.OrdinalIgnoreCase)) {
                        result.AlreadyCancelledCount++;
                        result.AlreadyCancelledJobIds.Add(target.JobId);
                        continue;
                    }
                    if (!string.Equals(target.Status, "scheduled", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(target.Status, "pending", StringComparison.OrdinalIgnoreCase)) {
                        result.UnsafeCount++;
                        result.UnsafeJobIds.Add(target.JobId);
                        continue;
                    }
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        command.CommandText = "UPDATE job SET current_step_status='cancelled',next_attempt_at=NULL,\r\n"
                            + "finished_at=@now,updated_at=@now,lease_owner=NULL,lease_until=NULL,error_code=@code,error_message=@message\r\n"
                            + "WHERE id=@id AND current_step_status IN ('scheduled','pending');";
                        command.Parameters.AddWithValue("@now", NowText());
                        command.Parameters.AddWithValue("@code", Null(reasonCode));
                        command.Parameters.AddWithValue("@message", Null(reasonMessage));
                        command.Parameters.AddWithValue("@id", target.JobId);
                        // A row that changed status between the select and this update is reported
                        // as unsafe rather than cancelled.
                        if (command.ExecuteNonQuery() != 1) {
                            result.UnsafeCount++;
                            result.UnsafeJobIds.Add(target.JobId);
                            continue;
                        }
                    }
                    result.CancelledCount++;
                    result.CancelledJobIds.Add(target.JobId);
                    affectedProjects.Add(target.ProjectId);
                }
                // Only projects that actually lost a job are reflowed and reprojected.
                foreach (string affectedProjectId in affectedProjects)
                    ReflowCompanyOperationsForProject(connection, transaction, affectedProjectId, DateTime.Now);
                foreach (string affectedProjectId in affectedProjects)
                    RefreshProject(connection, transaction, affectedProjectId, null);
                transaction.Commit();
                return result;
            }
        }

        /// <summary>
        /// Trims both keys through PlanValue, which also turns "-" into "", and rejects either one
        /// missing.
        /// </summary>
        private static void ValidatePlanCancellationKeys(ref string planRootId, ref string generationId) {
            planRootId = PlanValue(planRootId);
            generationId = PlanValue(generationId);
            if (Missing(planRootId)) throw new ArgumentException("Plan root ID is required.", "planRootId");
            if (Missing(generationId)) throw new ArgumentException("Generation ID is required.", "generationId");
        }

        /// <summary>
        /// Puts a job back to scheduled at dueAt with a new payload and retry count and no lease,
        /// whatever its current status, without touching company queues; the project id comes from
        /// the trailing SELECT and is used to reproject.
        /// </summary>
        public static void Reschedule(string dataDirectory, string jobId, string payloadJson, DateTime dueAt, int retryCount) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId = "";
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status='scheduled', payload_json=@payload, scheduled_at=@due,\r\n"
                        + "next_attempt_at=NULL, retry_count=@retry, lease_owner=NULL, lease_until=NULL, updated_at=@now\r\n"
                        + "WHERE id=@id; SELECT project_id FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@payload", payloadJson ?? "{}"); command.Parameters.AddWithValue("@due", dueAt.ToString("yyyy-MM-dd HH:mm:ss"));
                    command.Parameters.AddWithValue("@retry", retryCount); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId);
                    projectId = Text(command.ExecuteScalar());
                }
                RefreshProject(connection, transaction, projectId, null); transaction.Commit();
            }
        }

        /// <summary>
        /// Stores a new payload only while the job is running; the trailing SELECT still returns
        /// the project, so the project is reprojected even when nothing changed.
        /// </summary>
        public static void UpdateRunningPayload(string dataDirectory, string jobId, string payloadJson) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId = "";
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET payload_json=@payload,updated_at=@now\r\n"
                        + "WHERE id=@id AND current_step_status='running';\r\n"
                        + "SELECT project_id FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@payload", payloadJson ?? "{}");
                    command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId ?? "");
                    projectId = Text(command.ExecuteScalar());
                }
                RefreshProject(connection, transaction, projectId, null); transaction.Commit();
            }
        }

        public static void Requeue(string dataDirectory, string jobId, string payloadJson, int retryCount) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId = UpdateAndGetProject(connection, transaction, jobId, "current_step_status='pending', payload_json=@payload, retry_count=@retry, scheduled_at=NULL, next_attempt_at=NULL, lease_owner=NULL, lease_until=NULL, updated_at=@now", payloadJson, retryCount);
                RefreshProject(connection, transaction, projectId, null); transaction.Commit();
            }
        }

        /// <summary>
        /// Finishes a job whose artifacts were written; RefreshProject then picks the newest
        /// generation artifact, which becomes the project's file_path.
        /// </summary>
        public static void CompleteArtifactPersistence(string dataDirectory, string jobId, string artifactPath) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status='done', artifact_path=@artifact, next_attempt_at=NULL,\r\nfinished_at=@now, updated_at=@now WHERE id=@id;\r\nSELECT project_id FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@artifact", artifactPath ?? ""); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId);
                    projectId = Text(command.ExecuteScalar());
                }
                RefreshProject(connection, transaction, projectId, null); transaction.Commit();
            }
        }

        /// <summary>
        /// Keeps the job artifact_pending and records the failed attempt;
        /// TryClaimArtifactPersistence takes it again once nextAttemptAt passes.
        /// </summary>
        public static void RetryArtifactPersistence(string dataDirectory, string jobId, int retryCount, DateTime nextAttemptAt, string errorMessage) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET artifact_retry_count=@retry, next_attempt_at=@next,\r\nerror_code='ARTIFACT_PERSIST_FAILED', error_message=@message, updated_at=@now WHERE id=@id;\r\nSELECT project_id FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@retry", retryCount); command.Parameters.AddWithValue("@next", nextAttemptAt.ToString("yyyy-MM-dd HH:mm:ss"));
                    command.Parameters.AddWithValue("@message", errorMessage ?? ""); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId);
                    projectId = Text(command.ExecuteScalar());
                }
                RefreshProject(connection, transaction, projectId, null); transaction.Commit();
            }
        }

        /// <summary>
        /// Gives up on persisting artifacts: the job fails and the waiting jobs of its plan are
        /// cancelled, with company groups reflowed only when something was cancelled.
        /// </summary>
        public static void FailArtifactPersistence(string dataDirectory, string jobId, string errorMessage) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status='failed',next_attempt_at=NULL,finished_at=@now,updated_at=@now,\r\n"
                        + "error_code='ARTIFACT_PERSIST_FAILED',error_message=@message WHERE id=@id;\r\nSELECT project_id FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@message", errorMessage ?? "");
                    command.Parameters.AddWithValue("@id", jobId); projectId = Text(command.ExecuteScalar());
                }
                int cancelled = CancelRemainingPlanJobs(connection, transaction, jobId, projectId,
                    "ARTIFACT_PERSIST_FAILED", errorMessage);
                if (cancelled > 0) {
                    ReflowCompanyOperationsForProject(connection, transaction, projectId, DateTime.Now);
                    Logger.Info("Cancelled remaining planned jobs after artifact persistence failure. FailedJob=" + jobId + ", Count=" + cancelled + ".");
                }
                RefreshProject(connection, transaction, projectId, null); transaction.Commit();
            }
        }

        /// <summary>
        /// Handles running jobs whose lease ended: submit_bid and sign_in jobs, and jobs with no
        /// retries left, become failed and cancel the rest of their plan; other jobs return to
        /// pending with one more retry. Gates whose active job is no longer running are then
        /// released, and the affected groups and projects are reflowed and reprojected. Example: a
        /// job with retry_count 0 and max_retries 1 returns to pending with 1; if its lease lapses
        /// again it fails.
        /// </summary>
        public static void RecoverExpired(string dataDirectory) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string now = NowText(); List<string> projects = new List<string>(); List<KeyValuePair<string, string>> failedRoots = new List<KeyValuePair<string, string>>();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // Projects and failed jobs are collected before the update because afterwards
                    // these rows no longer match status 'running'.
                    command.CommandText = "SELECT DISTINCT project_id FROM job WHERE current_step_status='running' AND lease_until IS NOT NULL AND lease_until<=@now;";
                    command.Parameters.AddWithValue("@now", now);
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) projects.Add(Text(reader[0]));
                }
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // Same predicate the CASE expressions below use for failing, so this list
                    // names exactly the jobs that become failed.
                    command.CommandText = "SELECT id,project_id FROM job\r\n"
                        + "WHERE current_step_status='running' AND lease_until IS NOT NULL AND lease_until<=@now\r\n"
                        + "AND (job_type IN ('submit_bid','sign_in') OR retry_count>=max_retries);";
                    command.Parameters.AddWithValue("@now", now);
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read())
                            failedRoots.Add(new KeyValuePair<string, string>(Text(reader[0]), Text(reader[1])));
                }
                // Recover bounded jobs. Submission and sign-in jobs have external side effects and must never be replayed.
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    // The CASE expressions read the row as it was before the update, so a job is
                    // tested against its old retry_count and the increment applies only to jobs
                    // going back to pending.
                    command.CommandText = "UPDATE job SET\r\ncurrent_step_status=CASE WHEN job_type IN ('submit_bid','sign_in') OR retry_count>=max_retries THEN 'failed' ELSE 'pending' END,\r\n"
                        + "retry_count=CASE WHEN job_type NOT IN ('submit_bid','sign_in') AND retry_count<max_retries THEN retry_count+1 ELSE retry_count END,\r\n"
                        + "error_code=CASE WHEN job_type IN ('submit_bid','sign_in') OR retry_count>=max_retries THEN 'EXECUTION_INTERRUPTED' ELSE error_code END,\r\n"
                        + "error_message=CASE WHEN job_type IN ('submit_bid','sign_in') OR retry_count>=max_retries THEN 'Worker stopped while a job was running.' ELSE error_message END,\r\n"
                        + "lease_owner=NULL, lease_until=NULL, updated_at=@now\r\nWHERE current_step_status='running' AND lease_until IS NOT NULL AND lease_until<=@now;";
                    command.Parameters.AddWithValue("@now", now); command.ExecuteNonQuery();
                }
                foreach (var failedRoot in failedRoots) {
                    int cancelled = CancelRemainingPlanJobs(connection, transaction, failedRoot.Key, failedRoot.Value,
                        "EXECUTION_INTERRUPTED", "Worker stopped while a previous task was running.");
                    if (cancelled > 0) Logger.Info("Cancelled remaining planned jobs after interrupted task failure. FailedJob="
                        + failedRoot.Key + ", Count=" + cancelled + ".");
                }
                // Runs after the status update, so gates held by jobs that just lost their lease
                // see them as no longer running and are released.
                RecoverCompanyOperationGates(connection, transaction, now);
                foreach (string projectId in projects)
                    ReflowCompanyOperationsForProject(connection, transaction, projectId, DateTime.Now);
                foreach (string projectId in projects) RefreshProject(connection, transaction, projectId, null);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Overload for callers that need a callback inside the insert transaction but have no plan
        /// metadata.
        /// </summary>
        private static string Insert(string dataDirectory, string jobId, string jobType, string plannedTask, string payloadJson,
            DateTime scheduledAt, string parentId, string dedupeKey, Action<SQLiteConnection, SQLiteTransaction, string> afterPersist) {
            return Insert(dataDirectory, jobId, jobType, plannedTask, payloadJson, scheduledAt, parentId,
                dedupeKey, null, afterPersist);
        }

        /// <summary>
        /// Overload for callers with plan metadata but no callback.
        /// </summary>
        private static string Insert(string dataDirectory, string jobId, string jobType, string plannedTask, string payloadJson,
            DateTime scheduledAt, string parentId, string dedupeKey, JobPlanMetadata metadata) {
            return Insert(dataDirectory, jobId, jobType, plannedTask, payloadJson, scheduledAt, parentId,
                dedupeKey, metadata, null);
        }

        /// <summary>
        /// Inserts a job unless its id or dedupe key exists, and returns the id actually stored. A
        /// job with a time is scheduled, otherwise pending. A scheduled job without a parent is
        /// given the project's latest running job as parent. With no metadata, or when a row was
        /// inserted, an existing scheduled row with the same dedupe key is rewritten with the new
        /// payload and time, the callback runs and the project is reprojected. With metadata and a
        /// dedupe hit, the existing row is only checked for plan conflicts and left as it was.
        /// </summary>
        private static string Insert(string dataDirectory, string jobId, string jobType, string plannedTask, string payloadJson,
            DateTime scheduledAt, string parentId, string dedupeKey, JobPlanMetadata metadata,
            Action<SQLiteConnection, SQLiteTransaction, string> afterPersist) {
            Initialize(dataDirectory);
            ProjectQueueItem item = ProjectQueueReader.ParseJson(payloadJson, jobId + "." + jobType + ".json",
                scheduledAt == DateTime.MinValue ? "pending" : "scheduled") ?? new ProjectQueueItem();
            if (string.IsNullOrWhiteSpace(item.TaskId)) item.TaskId = "-";
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                // Only immediate jobs update an existing project's bidgen_content from the
                // payload.
                string projectId = EnsureProject(connection, transaction, item, jobId, scheduledAt == DateTime.MinValue);
                // Links a scheduled follow-up to the job running for the project at the time,
                // which CancelRemainingPlanJobs later uses when that parent fails.
                if (scheduledAt != DateTime.MinValue && string.IsNullOrWhiteSpace(parentId)) parentId = FindRunningParent(connection, transaction, projectId);
                // A blank key is stored as NULL; SQLite allows many NULLs under a UNIQUE
                // constraint, so jobs without keys never collide.
                string dedupe = string.IsNullOrWhiteSpace(dedupeKey) ? null : dedupeKey;
                bool changed;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "INSERT OR IGNORE INTO job\r\n (id, project_id, task_id, parent_id, plan_root_id, depends_on_id, generation_id, business_fingerprint,\r\n"
                        + "   dedupe_key, job_type, source_type, planned_task, current_step_status,\r\n"
                        + "   payload_json, scheduled_at, created_at, updated_at, retry_count, max_retries, artifact_retry_count)\r\n"
                        + "VALUES (@id,@project_id,@task_id,@parent,@plan_root,@depends_on,@generation,@fingerprint,\r\n"
                        + "  @dedupe,@job_type,@source_type,@planned,@status,@payload,@scheduled,@now,@now,0,@max_retries,0);";
                    command.Parameters.AddWithValue("@id", jobId);
                    command.Parameters.AddWithValue("@project_id", projectId);
                    command.Parameters.AddWithValue("@task_id", Null(item.TaskId));
                    command.Parameters.AddWithValue("@parent", Null(parentId));
                    command.Parameters.AddWithValue("@plan_root", Null(PlanValue(metadata == null ? null : metadata.PlanRootId)));
                    command.Parameters.AddWithValue("@depends_on", Null(PlanValue(metadata == null ? null : metadata.DependsOnId)));
                    command.Parameters.AddWithValue("@generation", Null(PlanValue(metadata == null ? null : metadata.GenerationId)));
                    command.Parameters.AddWithValue("@fingerprint", Null(PlanValue(metadata == null ? null : metadata.BusinessFingerprint)));
                    command.Parameters.AddWithValue("@dedupe", (object)dedupe ?? DBNull.Value);
                    command.Parameters.AddWithValue("@job_type", jobType);
                    command.Parameters.AddWithValue("@source_type", Null(
                        ReadOperationSourceType(payloadJson)));
                    command.Parameters.AddWithValue("@planned", Null(plannedTask));
                    command.Parameters.AddWithValue("@status", scheduledAt == DateTime.MinValue ? "pending" : "scheduled");
                    command.Parameters.AddWithValue("@payload", payloadJson ?? "{}");
                    command.Parameters.AddWithValue("@scheduled", scheduledAt == DateTime.MinValue ? (object)DBNull.Value : scheduledAt.ToString("yyyy-MM-dd HH:mm:ss"));
                    command.Parameters.AddWithValue("@now", NowText());
                    command.Parameters.AddWithValue("@max_retries", DefaultMaxRetries(jobType));
                    changed = command.ExecuteNonQuery() > 0;
                }
                string persistedId = jobId;
                // Without a dedupe key the new id is returned as is.
                if (dedupe != null) using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        // The job's own id is preferred when both it and another row match, so an
                        // existing row with this id wins over a dedupe match.
                        command.CommandText = "SELECT id FROM job WHERE id=@id OR dedupe_key=@dedupe ORDER BY CASE WHEN id=@id THEN 0 ELSE 1 END LIMIT 1;";
                        command.Parameters.AddWithValue("@id", jobId); command.Parameters.AddWithValue("@dedupe", dedupe);
                        persistedId = Text(command.ExecuteScalar());
                    }
                ValidatePlanMetadata(connection, transaction, persistedId, metadata);
                if (scheduledAt != DateTime.MinValue && (metadata == null || changed)) using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        command.CommandText = "UPDATE job SET payload_json=@payload,source_type=@source_type,scheduled_at=@scheduled,\r\n"
                            + "planned_task=@planned,parent_id=COALESCE(@parent,parent_id),\r\n"
                            + "plan_root_id=COALESCE(@plan_root,plan_root_id),depends_on_id=COALESCE(@depends_on,depends_on_id),\r\n"
                            + "generation_id=COALESCE(@generation,generation_id),business_fingerprint=COALESCE(@fingerprint,business_fingerprint),\r\n"
                            + "updated_at=@now\r\n"
                            + "WHERE current_step_status='scheduled' AND (id=@id OR (@dedupe IS NOT NULL AND dedupe_key=@dedupe));";
                        command.Parameters.AddWithValue("@payload", payloadJson ?? "{}");
                        command.Parameters.AddWithValue("@source_type", Null(ReadOperationSourceType(payloadJson)));
                        command.Parameters.AddWithValue("@scheduled", scheduledAt.ToString("yyyy-MM-dd HH:mm:ss"));
                        command.Parameters.AddWithValue("@planned", Null(plannedTask));
                        command.Parameters.AddWithValue("@parent", Null(parentId));
                        command.Parameters.AddWithValue("@plan_root", Null(PlanValue(metadata == null ? null : metadata.PlanRootId)));
                        command.Parameters.AddWithValue("@depends_on", Null(PlanValue(metadata == null ? null : metadata.DependsOnId)));
                        command.Parameters.AddWithValue("@generation", Null(PlanValue(metadata == null ? null : metadata.GenerationId)));
                        command.Parameters.AddWithValue("@fingerprint", Null(PlanValue(metadata == null ? null : metadata.BusinessFingerprint)));
                        command.Parameters.AddWithValue("@now", NowText());
                        command.Parameters.AddWithValue("@id", jobId);
                        command.Parameters.AddWithValue("@dedupe", (object)dedupe ?? DBNull.Value);
                        command.ExecuteNonQuery();
                    }
                // The callback receives the persisted id, which on a dedupe hit is the earlier
                // job's id.
                if (afterPersist != null && (metadata == null
                        || changed)) afterPersist(connection, transaction, persistedId);
                if (metadata == null || changed) RefreshProject(connection, transaction, projectId, item.BidgenContent);
                transaction.Commit(); return persistedId;
            }
        }

        /// <summary>
        /// Throws JobPlanConflictException when the stored job's plan root, dependency, generation
        /// or fingerprint conflicts with the request; nothing is checked when there is no metadata,
        /// no id or no row.
        /// </summary>
        private static void ValidatePlanMetadata(SQLiteConnection connection, SQLiteTransaction transaction,
                string jobId, JobPlanMetadata metadata) {
            if (metadata == null || Missing(jobId)) return;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT plan_root_id,depends_on_id,generation_id,business_fingerprint\r\n"
                    + "FROM job WHERE id=@id;";
                command.Parameters.AddWithValue("@id", jobId);
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read()) return;
                    RequireCompatiblePlanValue(jobId, "plan_root_id", Text(reader[0]), metadata.PlanRootId);
                    RequireCompatiblePlanValue(jobId, "depends_on_id", Text(reader[1]), metadata.DependsOnId);
                    RequireCompatiblePlanValue(jobId, "generation_id", Text(reader[2]), metadata.GenerationId);
                    RequireCompatiblePlanValue(jobId, "business_fingerprint", Text(reader[3]), metadata.BusinessFingerprint);
                }
            }
        }

        /// <summary>
        /// Example: stored "R1" and requested "" pass, as do "R1" and " R1 "; "R1" against "R2"
        /// throws with both values.
        /// </summary>
        private static void RequireCompatiblePlanValue(string jobId, string fieldName, string existingValue, string requestedValue) {
            existingValue = PlanValue(existingValue);
            requestedValue = PlanValue(requestedValue);
            if (!Missing(existingValue) && !Missing(requestedValue)
                && !string.Equals(existingValue, requestedValue, StringComparison.Ordinal)) {
                throw new JobPlanConflictException(jobId, fieldName, existingValue, requestedValue);
            }
        }

        /// <summary>
        /// Turns null, whitespace and "-" into "" and trims everything else, so these placeholders
        /// all compare as missing.
        /// </summary>
        private static string PlanValue(string value) {
            return Missing(value) ? "" : value.Trim();
        }
        /// <summary>
        /// Returns the most recently started running job of the project, or "" when none is
        /// running.
        /// </summary>
        private static string FindRunningParent(SQLiteConnection connection, SQLiteTransaction transaction, string projectId) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT id FROM job WHERE project_id=@project AND current_step_status='running' ORDER BY started_at DESC,id DESC LIMIT 1;";
                command.Parameters.AddWithValue("@project", projectId); object value = command.ExecuteScalar();
                return value == null || value == DBNull.Value ? "" : Convert.ToString(value);
            }
        }

        /// <summary>
        /// Writes a job's end state with its result and error fields and clears its lease; a
        /// failure also cancels the waiting jobs of its plan and reflows the company groups of the
        /// project before the project is reprojected.
        /// </summary>
        private static void UpdateTerminal(string dataDirectory, string jobId, string currentStepStatus, string resultJson,
            string errorCode, string errorMessage, string bidgenContent, string nextAttemptAt) {
            using (SQLiteConnection connection = Open(ProjectDatabase.GetDatabasePath(dataDirectory))) using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                string projectId;
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE job SET current_step_status=@status, result_json=@result,\r\n"
                        + "error_code=@error,\r\n"
                        + "error_message=@message, next_attempt_at=@next, lease_owner=NULL, lease_until=NULL,\r\n"
                        + "finished_at=CASE WHEN @status IN ('done','failed') THEN @now ELSE finished_at END, updated_at=@now\r\n"
                        + "WHERE id=@id; SELECT project_id FROM job WHERE id=@id;";
                    command.Parameters.AddWithValue("@status", currentStepStatus); command.Parameters.AddWithValue("@result", resultJson ?? "{}");
                    command.Parameters.AddWithValue("@error", Null(errorCode)); command.Parameters.AddWithValue("@message", Null(errorMessage));
                    command.Parameters.AddWithValue("@next", nextAttemptAt == null ? (object)DBNull.Value : nextAttemptAt); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId);
                    projectId = Text(command.ExecuteScalar());
                }
                if (string.Equals(currentStepStatus, "failed", StringComparison.OrdinalIgnoreCase))
                {
                    int cancelledTasks = CancelRemainingPlanJobs(connection, transaction, jobId, projectId,
                        errorCode, errorMessage);
                    if (cancelledTasks > 0)
                        ReflowCompanyOperationsForProject(connection, transaction, projectId, DateTime.Now);
                    if (cancelledTasks > 0) {
                        Logger.Info("Cancelled remaining planned jobs after task failure. FailedJob=" + jobId + ", Count=" + cancelledTasks + ".");
                    }
                }
                RefreshProject(connection, transaction, projectId, bidgenContent); transaction.Commit();
            }
        }

        /// <summary>
        /// Cancels the plan work that can no longer run after a job failed. It first walks jobs
        /// depending on the failed one within its plan root, then cancels waiting jobs of the
        /// project whose parent is the failed job or the failed job's own parent. Example: B with
        /// parent A fails; a waiting C with parent A and a waiting D with parent B are both
        /// cancelled. Returns the number of cancelled rows.
        /// </summary>
        private static int CancelRemainingPlanJobs(SQLiteConnection connection, SQLiteTransaction transaction,
            string failedJobId, string projectId, string previousErrorCode, string previousErrorMessage)
        {
            if (Missing(failedJobId) || Missing(projectId)) return 0;
            string parentId, planRootId;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT parent_id,plan_root_id FROM job WHERE id=@id AND project_id=@project;";
                command.Parameters.AddWithValue("@id", failedJobId);
                command.Parameters.AddWithValue("@project", projectId);
                using (SQLiteDataReader reader = command.ExecuteReader()) {
                    // A job id that does not belong to the project cancels nothing.
                    if (!reader.Read()) return 0;
                    parentId = Text(reader["parent_id"]);
                    planRootId = Text(reader["plan_root_id"]);
                }
            }
            // A failed job without a parent acts as the root itself, so only its own children
            // match the parent test below.
            string root = Missing(parentId) ? failedJobId : parentId;
            // Example message: "Previous task failed. failed_job_id=J1, error_code=E1", with the
            // error parts added only when present.
            string terminalMessage = "Previous task failed. failed_job_id=" + failedJobId;
            if (!Missing(previousErrorCode)) terminalMessage += ", error_code=" + previousErrorCode;
            if (!Missing(previousErrorMessage)) terminalMessage += ", error_message=" + previousErrorMessage;
            HashSet<string> affectedProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int changed = CancelDependentDescendants(connection, transaction, failedJobId,
                Missing(planRootId) ? failedJobId : planRootId, terminalMessage, affectedProjects);
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "UPDATE job SET current_step_status='cancelled',next_attempt_at=NULL,\r\n"
                    + "finished_at=@now,updated_at=@now,lease_owner=NULL,lease_until=NULL,\r\n"
                    + "error_code='PREVIOUS_TASK_FAILED',error_message=@message\r\n"
                    + "WHERE project_id=@project AND id<>@failed\r\n"
                    + "AND current_step_status IN ('scheduled','pending')\r\n"
                    + "AND (parent_id=@root OR parent_id=@failed);";
                command.Parameters.AddWithValue("@now", NowText());
                command.Parameters.AddWithValue("@message", terminalMessage);
                command.Parameters.AddWithValue("@project", projectId);
                command.Parameters.AddWithValue("@failed", failedJobId);
                command.Parameters.AddWithValue("@root", root);
                changed += command.ExecuteNonQuery();
            }
            return changed;
        }

        /// <summary>
        /// Breadth-first walk over depends_on_id links restricted to one plan root, cancelling each
        /// waiting dependent it reaches. Dependents that are running or finished are not changed,
        /// but the walk still continues through them, so jobs further down the chain are cancelled
        /// as well. The visited set stops repeated or cyclic links. Example: C depends on B, which
        /// depends on A; starting from A with B done and C scheduled cancels C.
        /// </summary>
        private static int CancelDependentDescendants(SQLiteConnection connection, SQLiteTransaction transaction,
                string dependencyJobId, string planRootId, string reasonMessage, ISet<string> affectedProjects) {
            if (Missing(dependencyJobId) || Missing(planRootId)) return 0;
            int changed = 0;
            Queue<string> queue = new Queue<string>();
            HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { dependencyJobId };
            queue.Enqueue(dependencyJobId);
            while (queue.Count > 0) {
                string currentDependency = queue.Dequeue();
                List<PlanCancellationTarget> children = new List<PlanCancellationTarget>();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.Transaction = transaction;
                    command.CommandText = "SELECT id,current_step_status,project_id FROM job\r\n"
                        + "WHERE depends_on_id=@dependency AND plan_root_id=@root;";
                    command.Parameters.AddWithValue("@dependency", currentDependency);
                    command.Parameters.AddWithValue("@root", planRootId);
                    using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read())
                            children.Add(new PlanCancellationTarget {
                                JobId = Text(reader["id"]),
                                Status = Text(reader["current_step_status"]),
                                ProjectId = Text(reader["project_id"]),
                                PlanRootId = planRootId
                            });
                }
                foreach (PlanCancellationTarget child in children) {
                    // Each job is handled once, even when several dependency paths lead to it.
                    if (!visited.Add(child.JobId)) continue;
                    queue.Enqueue(child.JobId);
                    if (!string.Equals(child.Status, "scheduled", StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(child.Status, "pending", StringComparison.OrdinalIgnoreCase)) continue;
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.Transaction = transaction;
                        command.CommandText = "UPDATE job SET current_step_status='cancelled',next_attempt_at=NULL,\r\n"
                            + "finished_at=@now,updated_at=@now,lease_owner=NULL,lease_until=NULL,\r\n"
                            + "error_code='PREVIOUS_TASK_FAILED',error_message=@message\r\n"
                            + "WHERE id=@id AND current_step_status IN ('scheduled','pending');";
                        command.Parameters.AddWithValue("@now", NowText());
                        // A null reason falls back to the generic text, because the message column
                        // is set for every row cancelled here.
                        command.Parameters.AddWithValue("@message", reasonMessage ?? "Previous task did not complete successfully.");
                        command.Parameters.AddWithValue("@id", child.JobId);
                        int updated = command.ExecuteNonQuery();
                        changed += updated;
                        // Only projects whose row really changed are collected, so the caller
                        // reflows and reprojects just those.
                        if (updated > 0 && affectedProjects != null) affectedProjects.Add(child.ProjectId);
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Finds every failed or cancelled job that still has a waiting dependent carrying a plan
        /// root and cancels that dependent's chain, with a message naming the finished job and its
        /// error; jobs without a plan root are not followed.
        /// </summary>
        private static int CancelJobsWithTerminalDependencies(SQLiteConnection connection,
                SQLiteTransaction transaction, ISet<string> affectedProjects) {
            List<TerminalDependency> dependencies = new List<TerminalDependency>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT DISTINCT dependency.id,dependent.plan_root_id,\r\n"
                    + "dependency.current_step_status,dependency.error_code,dependency.error_message\r\n"
                    + "FROM job dependent JOIN job dependency ON dependency.id=dependent.depends_on_id\r\n"
                    + "WHERE dependent.current_step_status IN ('scheduled','pending')\r\n"
                    + "AND dependent.plan_root_id IS NOT NULL AND TRIM(dependent.plan_root_id)<>''\r\n"
                    + "AND dependency.current_step_status IN ('failed','cancelled');";
                // The distinct pairs are collected first because the cancellations below run on
                // the same connection.
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read())
                        dependencies.Add(new TerminalDependency {
                            JobId = Text(reader[0]),
                            PlanRootId = Text(reader[1]),
                            Status = Text(reader[2]),
                            ErrorCode = Text(reader[3]),
                            ErrorMessage = Text(reader[4])
                        });
            }
            int changed = 0;
            foreach (TerminalDependency dependency in dependencies) {
                string reasonMessage = string.Equals(
                        dependency.Status, "failed", StringComparison.OrdinalIgnoreCase)
                    ? "Previous task failed. failed_job_id=" + dependency.JobId
                    : "Previous task was cancelled. cancelled_job_id=" + dependency.JobId;
                if (!Missing(dependency.ErrorCode)) reasonMessage += ", error_code=" + dependency.ErrorCode;
                if (!Missing(dependency.ErrorMessage)) reasonMessage += ", error_message=" + dependency.ErrorMessage;
                changed += CancelDependentDescendants(connection, transaction, dependency.JobId,
                    dependency.PlanRootId, reasonMessage, affectedProjects);
            }
            return changed;
        }

        /// <summary>
        /// Example: job J1 cancelled with code C gives "Previous task was cancelled.
        /// cancelled_job_id=J1, error_code=C".
        /// </summary>
        private static string BuildCancelledDependencyMessage(string cancelledJobId, string reasonCode,
                string reasonMessage) {
            string message = "Previous task was cancelled. cancelled_job_id=" + cancelledJobId;
            if (!Missing(reasonCode)) message += ", error_code=" + reasonCode;
            if (!Missing(reasonMessage)) message += ", error_message=" + reasonMessage;
            return message;
        }

        /// <summary>
        /// Fills the parameters shared by the import insert and update. A blank error code or
        /// message falls back to the "error" or "error_message" value of the result JSON, a blank
        /// task id to the parsed item's, and the source type is normalized or, when blank, derived
        /// from the payload; MinValue times become NULL, while created and updated times become
        /// now.
        /// </summary>
        private static void AddLegacyParameters(SQLiteCommand command, JobRecord record, string projectId, ProjectQueueItem item) {
            string errorCode = Missing(record.ErrorCode) ? GetJsonString(record.ResultJson, "error") : record.ErrorCode;
            string errorMessage = Missing(record.ErrorMessage) ? GetJsonString(record.ResultJson, "error_message") : record.ErrorMessage;
            command.Parameters.AddWithValue("@id", record.Id); command.Parameters.AddWithValue("@project", projectId);
            command.Parameters.AddWithValue("@task", Null(Missing(record.TaskId) ? item.TaskId : record.TaskId));
            command.Parameters.AddWithValue("@parent", Null(record.ParentId)); command.Parameters.AddWithValue("@plan_root", Null(record.PlanRootId));
            command.Parameters.AddWithValue("@depends_on", Null(record.DependsOnId));
            command.Parameters.AddWithValue("@generation", Null(record.GenerationId));
            command.Parameters.AddWithValue("@fingerprint", Null(record.BusinessFingerprint));
            command.Parameters.AddWithValue("@dedupe", Null(record.DedupeKey));
            command.Parameters.AddWithValue("@type", record.JobType);
            command.Parameters.AddWithValue("@source_type", Null(Missing(record.SourceType)
                ? ReadOperationSourceType(record.PayloadJson) : NormalizeRegionalSourceType(record.SourceType)));
            command.Parameters.AddWithValue("@planned", Null(record.PlannedTask)); command.Parameters.AddWithValue("@status", record.CurrentStepStatus);
            command.Parameters.AddWithValue("@payload", string.IsNullOrWhiteSpace(record.PayloadJson) ? "{}" : record.PayloadJson);
            command.Parameters.AddWithValue("@result", Null(record.ResultJson));
            command.Parameters.AddWithValue("@scheduled", record.ScheduledAt == DateTime.MinValue ? (object)DBNull.Value : record.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss"));
            command.Parameters.AddWithValue("@created", DateText(record.CreatedAt)); command.Parameters.AddWithValue("@started", record.StartedAt == DateTime.MinValue ? (object)DBNull.Value : DateText(record.StartedAt));
            command.Parameters.AddWithValue("@finished", record.FinishedAt == DateTime.MinValue ? (object)DBNull.Value : DateText(record.FinishedAt));
            command.Parameters.AddWithValue("@updated", DateText(record.UpdatedAt)); command.Parameters.AddWithValue("@retry", record.RetryCount); command.Parameters.AddWithValue("@max", record.MaxRetries);
            command.Parameters.AddWithValue("@artifact", Null(record.ArtifactPath)); command.Parameters.AddWithValue("@artifact_retry", record.ArtifactRetryCount);
            command.Parameters.AddWithValue("@error", Null(errorCode)); command.Parameters.AddWithValue("@message", Null(errorMessage));
        }

        /// <summary>
        /// Compares one stored job with its expected record and throws at the first field that
        /// differs. Text fields are compared ignoring case and treating null as "", while payload
        /// and result JSON must match exactly. Times are compared at whole seconds, and a non-blank
        /// artifact path must also exist as a directory on disk.
        /// </summary>
        private static void ValidateLegacyJob(JobRecord expected, JobRecord actual) {
            if (Missing(actual.ProjectId)) throw new InvalidDataException("Migrated legacy job has no project_id: " + expected.Id);
            RequireLegacyEqual(expected.Id, "task_id", expected.TaskId, actual.TaskId); RequireLegacyEqual(expected.Id, "parent_id", expected.ParentId, actual.ParentId);
            RequireLegacyEqual(expected.Id, "plan_root_id", expected.PlanRootId, actual.PlanRootId);
            RequireLegacyEqual(expected.Id, "depends_on_id", expected.DependsOnId, actual.DependsOnId);
            RequireLegacyEqual(expected.Id, "generation_id", expected.GenerationId, actual.GenerationId);
            RequireLegacyEqual(expected.Id, "business_fingerprint", expected.BusinessFingerprint, actual.BusinessFingerprint);
            RequireLegacyEqual(expected.Id, "dedupe_key", expected.DedupeKey, actual.DedupeKey); RequireLegacyEqual(expected.Id, "job_type", expected.JobType, actual.JobType);
            RequireLegacyEqual(expected.Id, "planned_task", expected.PlannedTask, actual.PlannedTask); RequireLegacyEqual(expected.Id, "current_step_status", expected.CurrentStepStatus, actual.CurrentStepStatus);
            RequireLegacyEqual(expected.Id, "payload_json", expected.PayloadJson, actual.PayloadJson, StringComparison.Ordinal); RequireLegacyEqual(expected.Id, "result_json", expected.ResultJson, actual.ResultJson, StringComparison.Ordinal);
            RequireLegacyEqual(expected.Id, "scheduled_at", LegacyDate(expected.ScheduledAt), LegacyDate(actual.ScheduledAt));
            RequireLegacyEqual(expected.Id, "next_attempt_at", LegacyDate(expected.NextAttemptAt), LegacyDate(actual.NextAttemptAt));
            RequireLegacyEqual(expected.Id, "created_at", LegacyDate(expected.CreatedAt), LegacyDate(actual.CreatedAt)); RequireLegacyEqual(expected.Id, "started_at", LegacyDate(expected.StartedAt), LegacyDate(actual.StartedAt));
            RequireLegacyEqual(expected.Id, "finished_at", LegacyDate(expected.FinishedAt), LegacyDate(actual.FinishedAt)); RequireLegacyEqual(expected.Id, "updated_at", LegacyDate(expected.UpdatedAt), LegacyDate(actual.UpdatedAt));
            if (expected.RetryCount != actual.RetryCount) throw new InvalidDataException("Legacy job retry_count verification failed: " + expected.Id);
            if (expected.MaxRetries != actual.MaxRetries) throw new InvalidDataException("Legacy job max_retries verification failed: " + expected.Id);
            if (expected.ArtifactRetryCount != actual.ArtifactRetryCount) throw new InvalidDataException("Legacy job artifact_retry_count verification failed: " + expected.Id);
            RequireLegacyEqual(expected.Id, "lease_owner", expected.LeaseOwner, actual.LeaseOwner); RequireLegacyEqual(expected.Id, "lease_until", LegacyDate(expected.LeaseUntil), LegacyDate(actual.LeaseUntil));
            if (!SamePath(expected.ArtifactPath, actual.ArtifactPath)) throw new InvalidDataException("Legacy job artifact_path verification failed: " + expected.Id);
            if (!Missing(actual.ArtifactPath) && !Directory.Exists(actual.ArtifactPath)) throw new InvalidDataException("Migrated legacy artifact directory is missing: " + actual.ArtifactPath);
            RequireLegacyEqual(expected.Id, "error_code", expected.ErrorCode, actual.ErrorCode); RequireLegacyEqual(expected.Id, "error_message", expected.ErrorMessage, actual.ErrorMessage);
        }
        /// <summary>
        /// Default comparison for import checks ignores case.
        /// </summary>
        private static void RequireLegacyEqual(string jobId, string field, string expected, string actual) { RequireLegacyEqual(jobId, field, expected, actual, StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// null and "" are treated as equal on both sides.
        /// </summary>
        private static void RequireLegacyEqual(string jobId, string field, string expected, string actual, StringComparison comparison) { if (!string.Equals(expected ?? "", actual ?? "", comparison)) throw new InvalidDataException("Legacy job " + field + " verification failed: " + jobId); }
        /// <summary>
        /// Orders records by finish time, falling back to update and then creation time, and breaks
        /// ties by id.
        /// </summary>
        private static int CompareLegacyTime(JobRecord left, JobRecord right) {
            DateTime leftTime = left.FinishedAt != DateTime.MinValue ? left.FinishedAt : left.UpdatedAt != DateTime.MinValue ? left.UpdatedAt : left.CreatedAt;
            DateTime rightTime = right.FinishedAt != DateTime.MinValue ? right.FinishedAt : right.UpdatedAt != DateTime.MinValue ? right.UpdatedAt : right.CreatedAt;
            int result = leftTime.CompareTo(rightTime); return result == 0 ? string.Compare(left.Id, right.Id, StringComparison.OrdinalIgnoreCase) : result;
        }
        /// <summary>
        /// Matches the stored text format, so sub-second differences are ignored when comparing.
        /// </summary>
        private static string LegacyDate(DateTime value) { return value == DateTime.MinValue ? "" : value.ToString("yyyy-MM-dd HH:mm:ss"); }
        /// <summary>
        /// Both paths blank counts as the same, one blank as different; otherwise full paths are
        /// compared ignoring case, with the raw strings compared when a path cannot be resolved.
        /// </summary>
        private static bool SamePath(string left, string right) {
            if (Missing(left) || Missing(right)) return Missing(left) && Missing(right);
            try { return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase); }
            catch { return string.Equals(left, right, StringComparison.OrdinalIgnoreCase); }
        }
        /// <summary>
        /// MinValue is replaced by the current time, so an unset time written through here becomes
        /// now rather than NULL.
        /// </summary>
        private static string DateText(DateTime value) { if (value == DateTime.MinValue) value = DateTime.Now; return value.ToString("yyyy-MM-dd HH:mm:ss"); }
        /// <summary>
        /// Returns a top-level value of the JSON object as text, or "" when the JSON is blank,
        /// malformed, not an object or lacks the key.
        /// </summary>
        private static string GetJsonString(string json, string key) {
            if (string.IsNullOrWhiteSpace(json)) return "";
            try {
                IDictionary<string, object> values = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json) as IDictionary<string, object>;
                if (values == null) return "";
                foreach (var pair in values) if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) && pair.Value != null) return Convert.ToString(pair.Value);
            } catch { }
            return "";
        }
        /// <summary>
        /// A JSON true deserializes to a boolean whose text is "True", which the case-insensitive
        /// match accepts.
        /// </summary>
        private static bool IsTrueJsonValue(string json, string key) {
            string value = GetJsonString(json, key);
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        private static string UpdateAndGetProject(SQLiteConnection connection, SQLiteTransaction transaction, string jobId,
            string assignments, string payload, int retry) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction; command.CommandText = "UPDATE job SET " + assignments + " WHERE id=@id; SELECT project_id FROM job WHERE id=@id;";
                command.Parameters.AddWithValue("@payload", payload ?? "{}"); command.Parameters.AddWithValue("@retry", retry); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@id", jobId);
                return Text(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// The where and orderBy text is spliced into the SQL as given; returns null when no row
        /// matches.
        /// </summary>
        private static JobRecord SelectOne(SQLiteConnection connection, SQLiteTransaction transaction, string where, string orderBy) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction; command.CommandText = "SELECT " + JobColumns + " FROM job WHERE " + where + " ORDER BY " + orderBy + " LIMIT 1;";
                using (SQLiteDataReader reader = command.ExecuteReader()) return reader.Read() ? ReadJob(reader) : null;
            }
        }
        /// <summary>
        /// Same as SelectOne plus a source filter: null adds none; unscopedOnly keeps jobs with a
        /// blank or unrecognised source type; otherwise the stored type, uppercased, must equal the
        /// given value.
        /// </summary>
        private static JobRecord SelectOneForSource(SQLiteConnection connection, SQLiteTransaction transaction, string where,
                string orderBy, string sourceType, bool unscopedOnly) {
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                string sourceFilter = "";
                if (sourceType != null) {
                    if (unscopedOnly) {
                        sourceFilter = " AND (source_type IS NULL OR TRIM(source_type)=''\r\n"
                            + " OR UPPER(source_type) NOT IN ('XSXEJY','YHXEJY','BJXEJY','LPXEJY'))";
                    } else {
                        sourceFilter = " AND UPPER(source_type)=@source_type";
                        command.Parameters.AddWithValue("@source_type", sourceType);
                    }
                }
                command.CommandText = "SELECT " + JobColumns + " FROM job WHERE " + where + sourceFilter
                    + " ORDER BY " + orderBy + " LIMIT 1;";
                using (SQLiteDataReader reader = command.ExecuteReader()) return reader.Read() ? ReadJob(reader) : null;
            }
        }

        /// <summary>
        /// Maps one row to a JobRecord by column name; NULLs become "", MinValue or 0.
        /// </summary>
        private static JobRecord ReadJob(System.Data.IDataRecord reader) {
            return new JobRecord {
                Id = Text(reader["id"]), ProjectId = Text(reader["project_id"]), TaskId = Text(reader["task_id"]), ParentId = Text(reader["parent_id"]),
                PlanRootId = Text(reader["plan_root_id"]), DependsOnId = Text(reader["depends_on_id"]),
                GenerationId = Text(reader["generation_id"]), BusinessFingerprint = Text(reader["business_fingerprint"]),
                DedupeKey = Text(reader["dedupe_key"]), JobType = Text(reader["job_type"]), SourceType = Text(reader["source_type"]), PlannedTask = Text(reader["planned_task"]),
                CurrentStepStatus = Text(reader["current_step_status"]), PayloadJson = Text(reader["payload_json"]), ResultJson = Text(reader["result_json"]),
                ScheduledAt = Date(Text(reader["scheduled_at"])), NextAttemptAt = Date(Text(reader["next_attempt_at"])), CreatedAt = Date(Text(reader["created_at"])),
                StartedAt = Date(Text(reader["started_at"])), FinishedAt = Date(Text(reader["finished_at"])), UpdatedAt = Date(Text(reader["updated_at"])),
                RetryCount = Number(reader["retry_count"]), MaxRetries = Number(reader["max_retries"]), ArtifactRetryCount = Number(reader["artifact_retry_count"]),
                ArtifactPath = Text(reader["artifact_path"]), LeaseOwner = Text(reader["lease_owner"]), LeaseUntil = Date(Text(reader["lease_until"])),
                ErrorCode = Text(reader["error_code"]), ErrorMessage = Text(reader["error_message"])
            };
        }

        /// <summary>
        /// Finds or creates the project a job belongs to. The key prefers the transaction code,
        /// then the task id, then the job id, for example "code:C1". An existing project matching
        /// the key, code or task is refreshed with non-blank item values, taking over the code key
        /// when a code is present, and bidgen_content only changes when updateBidgen is set.
        /// Otherwise a new project is inserted and its id read back.
        /// </summary>
        private static string EnsureProject(SQLiteConnection connection, SQLiteTransaction transaction, ProjectQueueItem item, string jobId, bool updateBidgen) {
            string key = !Missing(item.TransactionCode) ? "code:" + item.TransactionCode : !Missing(item.TaskId) ? "task:" + item.TaskId : "job:" + jobId;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT project_id FROM project WHERE project_key=@key OR (@code IS NOT NULL AND transaction_code=@code) OR (@task IS NOT NULL AND task_id=@task) LIMIT 1;";
                command.Parameters.AddWithValue("@key", key); command.Parameters.AddWithValue("@code", Null(item.TransactionCode)); command.Parameters.AddWithValue("@task", Null(item.TaskId));
                object existingValue = command.ExecuteScalar();
                if (existingValue != null && existingValue != DBNull.Value) {
                    string id = Text(existingValue);
                    // With a code present, another project may already own the code key;
                    // consolidation merges the found project into it.
                    if (!Missing(item.TransactionCode)) id = ConsolidateProjectKey(connection, transaction, id, key);
                    using (SQLiteCommand update = connection.CreateCommand()) {
                        update.Transaction = transaction;
                        update.CommandText = "UPDATE project SET\r\n"
                            + "project_key=CASE WHEN @code IS NOT NULL THEN @key ELSE project_key END,\r\n"
                            + "transaction_code=COALESCE(@code,transaction_code),task_id=COALESCE(@task,task_id),\r\n"
                            + "project_name=COALESCE(@name,project_name),bid_opening_time=COALESCE(@opening,bid_opening_time),\r\n"
                            + "bidgen_content=CASE WHEN @update_bidgen=1 AND @bidgen IS NOT NULL THEN @bidgen ELSE bidgen_content END,\r\n"
                            + "updated_at=@now WHERE project_id=@id;";
                        update.Parameters.AddWithValue("@key", key); update.Parameters.AddWithValue("@code", Null(item.TransactionCode)); update.Parameters.AddWithValue("@task", Null(item.TaskId));
                        update.Parameters.AddWithValue("@name", Null(item.ProjectName)); update.Parameters.AddWithValue("@opening", Null(item.BidOpeningTime));
                        update.Parameters.AddWithValue("@update_bidgen", updateBidgen ? 1 : 0); update.Parameters.AddWithValue("@bidgen", Null(item.BidgenContent));
                        update.Parameters.AddWithValue("@now", NowText()); update.Parameters.AddWithValue("@id", id); update.ExecuteNonQuery();
                    }
                    return id;
                }
            }

            using (SQLiteCommand command = connection.CreateCommand()) {
                // INSERT OR IGNORE lets an existing project with the same key win; the trailing
                // SELECT then returns that project, preferring an exact key match.
                command.Transaction = transaction; string id = NewProjectId();
                command.CommandText = "INSERT OR IGNORE INTO project(project_id,project_key,transaction_code,task_id,project_name,current_step,current_step_status,\r\n"
                    + " planned_task,planned_task_time,result_alert,clarification_status,bid_opening_time,updated_at,file_path,bidgen_content)\r\n"
                    + " VALUES(@project_id,@key,@code,@task,@name,@step,'pending',NULL,NULL,NULL,@clarification,@opening,@now,NULL,@bidgen);\r\n"
                    + " SELECT project_id FROM project WHERE project_key=@key OR (@code IS NOT NULL AND transaction_code=@code) OR (@task IS NOT NULL AND task_id=@task)\r\n"
                    + " ORDER BY CASE WHEN project_key=@key THEN 0 ELSE 1 END LIMIT 1;";
                command.Parameters.AddWithValue("@project_id", id); command.Parameters.AddWithValue("@key", key); command.Parameters.AddWithValue("@code", Null(item.TransactionCode)); command.Parameters.AddWithValue("@task", Null(item.TaskId));
                command.Parameters.AddWithValue("@name", Null(item.ProjectName)); command.Parameters.AddWithValue("@step", Null(item.CurrentStep));
                command.Parameters.AddWithValue("@clarification", Null(item.ClarificationStatus)); command.Parameters.AddWithValue("@opening", Null(item.BidOpeningTime));
                command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@bidgen", Null(item.BidgenContent)); return Text(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// When a different project already holds the desired key, moves the found project's jobs
        /// to it, fills its NULL columns from the duplicate, deletes the duplicate and returns the
        /// key owner. Example: P1 found by task id while P2 holds "code:C1" leaves only P2, owning
        /// both sets of jobs.
        /// </summary>
        private static string ConsolidateProjectKey(SQLiteConnection connection, SQLiteTransaction transaction, string existingId, string desiredKey) {
            string desiredId = "";
            using (SQLiteCommand query = connection.CreateCommand()) {
                query.Transaction = transaction; query.CommandText = "SELECT project_id FROM project WHERE project_key=@key LIMIT 1;"; query.Parameters.AddWithValue("@key", desiredKey); desiredId = Text(query.ExecuteScalar());
            }
            if (Missing(desiredId) || desiredId == existingId) return existingId;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "UPDATE job SET project_id=@owner WHERE project_id=@duplicate;\r\nUPDATE project SET\r\n"
                    + "transaction_code=COALESCE(transaction_code,(SELECT transaction_code FROM project WHERE project_id=@duplicate)),\r\n"
                    + "task_id=COALESCE(task_id,(SELECT task_id FROM project WHERE project_id=@duplicate)),\r\n"
                    + "project_name=COALESCE(project_name,(SELECT project_name FROM project WHERE project_id=@duplicate)),\r\n"
                    + "bid_opening_time=COALESCE(bid_opening_time,(SELECT bid_opening_time FROM project WHERE project_id=@duplicate)),\r\n"
                    + "file_path=COALESCE(file_path,(SELECT file_path FROM project WHERE project_id=@duplicate)),\r\n"
                    + "bidgen_content=COALESCE(bidgen_content,(SELECT bidgen_content FROM project WHERE project_id=@duplicate)) WHERE project_id=@owner;\r\nDELETE FROM project WHERE project_id=@duplicate;";
                command.Parameters.AddWithValue("@owner", desiredId); command.Parameters.AddWithValue("@duplicate", existingId); command.ExecuteNonQuery();
            }
            return desiredId;
        }

        /// <summary>
        /// Recomputes a project's displayed state from all its jobs: the current job gives step,
        /// status and alert, the next planned job gives planned task and time, and the newest
        /// generation artifact gives file_path. Blank values keep what the project already had. A
        /// project without jobs is left unchanged.
        /// </summary>
        private static void RefreshProject(SQLiteConnection connection, SQLiteTransaction transaction, string projectId, string bidgenContent) {
            if (Missing(projectId)) return;
            JobRecord current = null, planned = null; string artifact = null; List<JobRecord> jobs = new List<JobRecord>();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction; command.CommandText = "SELECT " + JobColumns + " FROM job WHERE project_id=@project;"; command.Parameters.AddWithValue("@project", projectId);
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read()) jobs.Add(ReadJob(reader));
            }
            SelectProjectionJobs(jobs, DateTime.Now, out current, out planned);
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "SELECT artifact_path FROM job\r\n"
                    + "WHERE project_id=@project AND job_type IN ('gen_bid','gen_pdf_bid','gen_pdf')\r\n"
                    + "AND artifact_path IS NOT NULL AND TRIM(artifact_path)<>''\r\n"
                    + "ORDER BY finished_at DESC,updated_at DESC,id DESC LIMIT 1;";
                command.Parameters.AddWithValue("@project", projectId); artifact = Text(command.ExecuteScalar());
            }
            if (current == null) return;
            // artifact_pending is shown as running because the job's work is not finished until
            // its artifacts are stored.
            string visibleStatus = current.CurrentStepStatus == "artifact_pending" ? "running" : current.CurrentStepStatus;
            // The result JSON, when present, describes the job's outcome better than its payload;
            // ProjectQueueReader.Merge then combines it with the item parsed from the payload.
            ProjectQueueItem currentItem = ProjectQueueReader.ParseJson(string.IsNullOrWhiteSpace(current.ResultJson) ? current.PayloadJson : current.ResultJson,
                current.Id + "." + current.JobType + ".json", visibleStatus) ?? new ProjectQueueItem();
            ProjectQueueItem plannedItem = ProjectQueueReader.ParseJson(current.PayloadJson, current.Id + "." + current.JobType + ".json", visibleStatus);
            ProjectQueueReader.Merge(currentItem, plannedItem);
            // A blank or "-" alert falls back to the job's error code, so failures without an
            // alert still show a reason.
            if (string.IsNullOrWhiteSpace(currentItem.ResultAlert) || currentItem.ResultAlert == "-") {
                if (!string.IsNullOrWhiteSpace(current.ErrorCode)) {
                    currentItem.ResultAlert = current.ErrorCode;
                }
            }
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.Transaction = transaction;
                command.CommandText = "UPDATE project SET task_id=COALESCE(@task,task_id),project_name=COALESCE(@name,project_name),\r\n"
                    + " transaction_code=COALESCE(@code,transaction_code),current_step=COALESCE(@step,current_step),current_step_status=@status,\r\n"
                    + "planned_task=@planned,planned_task_time=@planned_time,result_alert=@alert,\r\n"
                    + "clarification_status=COALESCE(@clarification,clarification_status),bid_opening_time=COALESCE(@opening,bid_opening_time),\r\n"
                    + "updated_at=@now,file_path=COALESCE(@artifact,file_path),bidgen_content=COALESCE(@bidgen,bidgen_content) WHERE project_id=@id;";
                command.Parameters.AddWithValue("@task", Null(currentItem.TaskId)); command.Parameters.AddWithValue("@name", Null(currentItem.ProjectName)); command.Parameters.AddWithValue("@code", Null(currentItem.TransactionCode));
                command.Parameters.AddWithValue("@step", current.JobType); command.Parameters.AddWithValue("@status", visibleStatus);
                // The planned label uses the planned task name and falls back to the job type.
                command.Parameters.AddWithValue("@planned", planned == null ? (object)DBNull.Value : Null(Missing(planned.PlannedTask) ? planned.JobType : planned.PlannedTask));
                command.Parameters.AddWithValue("@planned_time", planned != null && planned.ScheduledAt != DateTime.MinValue ? (object)planned.ScheduledAt.ToString("yyyy-MM-dd HH:mm:ss") : DBNull.Value);
                command.Parameters.AddWithValue("@alert", Null(currentItem.ResultAlert)); command.Parameters.AddWithValue("@clarification", Null(currentItem.ClarificationStatus));
                command.Parameters.AddWithValue("@opening", Null(currentItem.BidOpeningTime)); command.Parameters.AddWithValue("@now", NowText()); command.Parameters.AddWithValue("@artifact", Null(artifact)); command.Parameters.AddWithValue("@bidgen", Null(bidgenContent)); command.Parameters.AddWithValue("@id", projectId); command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Chooses the job the project shows as current and the one it shows as planned. The most
        /// recently updated running job wins; without one, the best waiting job becomes current.
        /// The planned job is the best waiting job other than the current one. When nothing is
        /// running or waiting, the most recently updated job of any status is current and nothing
        /// is planned.
        /// </summary>
        private static void SelectProjectionJobs(IList<JobRecord> jobs, DateTime now, out JobRecord current, out JobRecord planned) {
            current = null; planned = null;
            foreach (JobRecord job in jobs)
                if (string.Equals(job.CurrentStepStatus, "running", StringComparison.OrdinalIgnoreCase)
                        && (current == null || CompareLatestActivity(job, current) < 0)) current = job;
            if (current == null) current = FindNextProjectionWork(jobs, null, now);
            if (current != null) planned = FindNextProjectionWork(jobs, current.Id, now);
            if (current != null) return;
            foreach (JobRecord job in jobs) if (current == null || CompareLatestActivity(job, current) < 0) current = job;
        }

        /// <summary>
        /// Returns the best waiting job by CompareProjectionWork, skipping the excluded id and jobs
        /// that ProjectionWorkPriority rules out.
        /// </summary>
        private static JobRecord FindNextProjectionWork(IList<JobRecord> jobs, string excludedId, DateTime now) {
            JobRecord selected = null;
            foreach (JobRecord job in jobs) {
                if (string.Equals(job.Id, excludedId, StringComparison.OrdinalIgnoreCase)
                        || ProjectionWorkPriority(job, now) == int.MaxValue) continue;
                if (selected == null || CompareProjectionWork(job, selected, now) < 0) selected = job;
            }
            return selected;
        }

        /// <summary>
        /// Lower priority values come first: artifact_pending jobs by latest update, due jobs by
        /// oldest creation, future jobs by earliest scheduled time and then creation; job id breaks
        /// remaining ties.
        /// </summary>
        private static int CompareProjectionWork(JobRecord left, JobRecord right, DateTime now) {
            int leftPriority = ProjectionWorkPriority(left, now), rightPriority = ProjectionWorkPriority(right, now);
            int result = leftPriority.CompareTo(rightPriority);
            if (result != 0) return result;
            if (leftPriority == 0) {
                int activity = right.UpdatedAt.CompareTo(left.UpdatedAt);
                return activity == 0 ? string.Compare(right.Id, left.Id, StringComparison.Ordinal) : activity;
            }
            if (leftPriority == 1) {
                int created = left.CreatedAt.CompareTo(right.CreatedAt);
                return created == 0 ? string.Compare(left.Id, right.Id, StringComparison.Ordinal) : created;
            }
            int due = left.ScheduledAt.CompareTo(right.ScheduledAt);
            if (due != 0) return due;
            int received = left.CreatedAt.CompareTo(right.CreatedAt);
            return received == 0 ? string.Compare(left.Id, right.Id, StringComparison.Ordinal) : received;
        }

        /// <summary>
        /// 0 for artifact_pending, 1 for pending or for scheduled with a due time already passed, 2
        /// for scheduled in the future, and int.MaxValue for everything else, including running,
        /// finished and scheduled without a time. &amp;&amp; binds tighter than ||, so a pending
        /// job is 1 regardless of its schedule.
        /// </summary>
        private static int ProjectionWorkPriority(JobRecord job, DateTime now) {
            string status = job.CurrentStepStatus ?? "";
            if (string.Equals(status, "artifact_pending", StringComparison.OrdinalIgnoreCase)) return 0;
            if (string.Equals(status, "pending", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(status, "scheduled", StringComparison.OrdinalIgnoreCase)
                    && job.ScheduledAt != DateTime.MinValue && job.ScheduledAt <= now) return 1;
            if (string.Equals(status, "scheduled", StringComparison.OrdinalIgnoreCase)
                    && job.ScheduledAt != DateTime.MinValue) return 2;
            return int.MaxValue;
        }

        /// <summary>
        /// Negative when left was updated later than right, with the larger id first on equal
        /// times.
        /// </summary>
        private static int CompareLatestActivity(JobRecord left, JobRecord right) {
            int result = right.UpdatedAt.CompareTo(left.UpdatedAt); return result == 0 ? string.Compare(right.Id, left.Id, StringComparison.Ordinal) : result;
        }

        /// <summary>
        /// Creates the project and job tables with their keys and indexes when absent and adds plan
        /// and source columns to job tables that lack them. project_key and dedupe_key are unique,
        /// which the OR IGNORE inserts rely on, and job rows reference their project and parent
        /// job.
        /// </summary>
        private static void EnsureSchema(SQLiteConnection connection) {
            using (SQLiteCommand command = connection.CreateCommand()) { command.CommandText = "CREATE TABLE IF NOT EXISTS project (\r\n project_id TEXT NOT NULL PRIMARY KEY,project_key TEXT NOT NULL UNIQUE,transaction_code TEXT,task_id TEXT,project_name TEXT,current_step TEXT,current_step_status TEXT,\r\n"
                    + "planned_task TEXT,planned_task_time TEXT,result_alert TEXT,clarification_status TEXT,bid_opening_time TEXT,updated_at TEXT,file_path TEXT,bidgen_content TEXT);"; command.ExecuteNonQuery(); }
            using (SQLiteCommand command = connection.CreateCommand()) { command.CommandText = "CREATE TABLE IF NOT EXISTS job (\r\n id TEXT NOT NULL PRIMARY KEY,project_id TEXT NOT NULL,task_id TEXT,parent_id TEXT,dedupe_key TEXT UNIQUE,\r\n"
                    + "plan_root_id TEXT,depends_on_id TEXT,generation_id TEXT,business_fingerprint TEXT,\r\n"
                    + " job_type TEXT NOT NULL,source_type TEXT,planned_task TEXT,current_step_status TEXT NOT NULL,payload_json TEXT NOT NULL,result_json TEXT,\r\n"
                    + "scheduled_at TEXT,next_attempt_at TEXT,created_at TEXT NOT NULL,started_at TEXT,finished_at TEXT,updated_at TEXT NOT NULL,\r\n"
                    + "retry_count INTEGER NOT NULL DEFAULT 0,max_retries INTEGER NOT NULL DEFAULT 0,lease_owner TEXT,lease_until TEXT,\r\n"
                    + "artifact_path TEXT,artifact_retry_count INTEGER NOT NULL DEFAULT 0,error_code TEXT,error_message TEXT,\r\n"
                    + " FOREIGN KEY(project_id) REFERENCES project(project_id),FOREIGN KEY(parent_id) REFERENCES job(id));"; command.ExecuteNonQuery(); }
            EnsureColumn(connection, "job", "plan_root_id", "TEXT");
            EnsureColumn(connection, "job", "depends_on_id", "TEXT");
            EnsureColumn(connection, "job", "generation_id", "TEXT");
            EnsureColumn(connection, "job", "business_fingerprint", "TEXT");
            EnsureColumn(connection, "job", "source_type", "TEXT");
            // The indexes cover the status-and-schedule scans, the per-source claim, per-project
            // and per-task lookups, plan generation searches and dependency walks.
            using (SQLiteCommand command = connection.CreateCommand()) { command.CommandText = "CREATE INDEX IF NOT EXISTS ix_project_transaction_code ON project(transaction_code);\r\nCREATE INDEX IF NOT EXISTS ix_project_task_id ON project(task_id);\r\nCREATE INDEX IF NOT EXISTS ix_project_updated_at ON project(updated_at);\r\nCREATE INDEX IF NOT EXISTS ix_job_step_status_schedule ON job(current_step_status,scheduled_at,next_attempt_at,created_at);\r\nCREATE INDEX IF NOT EXISTS ix_job_source_status_schedule ON job(source_type,current_step_status,scheduled_at,created_at);\r\nCREATE INDEX IF NOT EXISTS ix_job_project ON job(project_id);\r\nCREATE INDEX IF NOT EXISTS ix_job_task ON job(task_id);\r\nCREATE INDEX IF NOT EXISTS ix_job_plan_generation ON job(plan_root_id,generation_id);\r\nCREATE INDEX IF NOT EXISTS ix_job_dependency_status ON job(depends_on_id,current_step_status);"; command.ExecuteNonQuery(); }
            using (SQLiteCommand command = connection.CreateCommand()) { command.CommandText = "DROP TABLE IF EXISTS norravik_withdrawal_pending;"; command.ExecuteNonQuery(); }
            EnsureCompanyOperationSchema(connection);
        }
        /// <summary>
        /// Fills job.source_type from the payload for jobs where it is blank and the payload names
        /// a recognised type; rows are collected before the updates, which run one by one without a
        /// transaction.
        /// </summary>
        private static void BackfillJobSourceTypes(SQLiteConnection connection) {
            List<KeyValuePair<string, string>> updates = new List<KeyValuePair<string, string>>();
            using (SQLiteCommand read = connection.CreateCommand()) {
                read.CommandText = "SELECT id,payload_json FROM job WHERE source_type IS NULL OR TRIM(source_type)='';";
                using (SQLiteDataReader reader = read.ExecuteReader()) while (reader.Read()) {
                        string sourceType = ReadOperationSourceType(Text(reader["payload_json"]));
                        if (sourceType.Length > 0) updates.Add(new KeyValuePair<string, string>(Text(reader["id"]), sourceType));
                    }
            }
            foreach (var update in updates) using (SQLiteCommand write = connection.CreateCommand()) {
                    write.CommandText = "UPDATE job SET source_type=@source WHERE id=@id;";
                    write.Parameters.AddWithValue("@source", update.Value); write.Parameters.AddWithValue("@id", update.Key);
                    write.ExecuteNonQuery();
                }
        }

        private static void EnsureColumn(SQLiteConnection connection, string tableName, string columnName, string declaration) {
            bool exists = false;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "PRAGMA table_info(" + tableName + ");";
                using (SQLiteDataReader reader = command.ExecuteReader()) while (reader.Read())
                        if (string.Equals(Text(reader["name"]), columnName, StringComparison.OrdinalIgnoreCase)) { exists = true; break; }
            }
            if (exists) return;
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = "ALTER TABLE " + tableName + " ADD COLUMN " + columnName + " " + declaration + ";";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Foreign keys are enabled on every connection, and DefaultTimeout sets the command
        /// timeout in seconds.
        /// </summary>
        private static SQLiteConnection Open(string path) {
            var builder = new SQLiteConnectionStringBuilder { DataSource = path, Version = 3, DefaultTimeout = 5, ForeignKeys = true };
            SQLiteConnection connection = new SQLiteConnection(builder.ConnectionString); connection.Open(); return connection;
        }

        private static void Configure(SQLiteConnection connection) {
            using (SQLiteCommand command = connection.CreateCommand()) { command.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL; PRAGMA busy_timeout=5000; PRAGMA foreign_keys=ON;"; command.ExecuteNonQuery(); }
        }

        /// <summary>
        /// Blank and "-" values are stored as NULL, so COALESCE updates keep the existing column
        /// value for them.
        /// </summary>
        private static object Null(string value) { return Missing(value) ? (object)DBNull.Value : value; }
        /// <summary>
        /// Retry limits per job type: gen_bid and sign_in 3, the PDF and clarification jobs 1,
        /// others 0; RecoverExpired fails sign_in on lease expiry regardless of this limit.
        /// </summary>
        private static int DefaultMaxRetries(string jobType) {
            if (string.Equals(jobType, "gen_bid", StringComparison.OrdinalIgnoreCase) || string.Equals(jobType, "sign_in", StringComparison.OrdinalIgnoreCase)) return 3;
            if (string.Equals(jobType, "gen_pdf_bid", StringComparison.OrdinalIgnoreCase) || string.Equals(jobType, "gen_pdf", StringComparison.OrdinalIgnoreCase) || string.Equals(jobType, "clarification_check", StringComparison.OrdinalIgnoreCase)) return 1;
            return 0;
        }
        /// <summary>
        /// "-" is treated as an empty value throughout, matching the placeholder the insert paths
        /// put in missing task ids.
        /// </summary>
        private static bool Missing(string value) { return string.IsNullOrWhiteSpace(value) || value == "-"; }
        /// <summary>
        /// Null and DBNull become "", and other values are formatted with the invariant culture.
        /// </summary>
        private static string Text(object value) { return value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Non-numeric or empty values become 0.
        /// </summary>
        private static int Number(object value) { int number; return int.TryParse(Text(value), out number) ? number : 0; }
        /// <summary>
        /// Parses with the current culture; empty or unparseable text gives MinValue, which the
        /// whole class reads as "no time".
        /// </summary>
        private static DateTime Date(string value) { DateTime result; return DateTime.TryParse(value, out result) ? result : DateTime.MinValue; }
        /// <summary>
        /// Ids start with a millisecond local timestamp followed by six uppercase hex characters
        /// from a new GUID, so sorting by id roughly follows creation time.
        /// </summary>
        private static string NewJobRowId() { return "JOB_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(); }
        private static string NewProjectId() { return "PRJ_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(); }
        /// <summary>
        /// All stored times use this local format, and the SQL compares times as text, which orders
        /// correctly only because every value has this fixed width.
        /// </summary>
        private static string NowText() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }
        /// <summary>
        /// Gate group and timing fields read from a payload by ReadIdentity.
        /// </summary>
        private sealed class CompanyOperationIdentity {
            public string CompanyKey, SourceType, JobType;
            public DateTime RequestedAt, DeadlineAt;
        }
        /// <summary>
        /// Working copy of a queue row joined with its job; each reader fills only the fields its
        /// query selects, leaving the rest empty or MinValue.
        /// </summary>
        private sealed class QueueEntry {
            public string JobId, CompanyKey, SourceType, JobType, ProjectId, PayloadJson, Status;
            public DateTime RequestedAt, EffectiveAt, DeadlineAt, CreatedAt, StartedAt, FinishedAt;
        }
        /// <summary>
        /// A job chosen for cancellation, with the plan root and project used for cascading and
        /// reprojection.
        /// </summary>
        private sealed class PlanCancellationTarget {
            public string JobId;
            public string PlanRootId;
            public string ProjectId;
            public string Status;
        }
        /// <summary>
        /// A failed or cancelled job that still has waiting dependents, with the error details
        /// copied into their cancellation message.
        /// </summary>
        private sealed class TerminalDependency {
            public string JobId, PlanRootId, Status, ErrorCode, ErrorMessage;
        }

    }
}
