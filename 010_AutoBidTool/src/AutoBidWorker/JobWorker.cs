/*
 * Claims one queued job at a time from JobDatabase for the lane chosen at construction, runs the
 * matching handler, and writes the outcome back to the database. A maintenance lane first recovers
 * expired claims and copies artifacts for finished generation jobs; any lane then claims a job,
 * checks deadlines and a per-company operation slot for gated jobs, dispatches through Execute,
 * and decides whether to reschedule, requeue, fail or complete it. Generation handlers run on a
 * separate thread under a timeout, and a timeout sets RestartRequested. Task status changes leave
 * through MqttTaskStatusOutbox, keyed by task_id and company_code from the job payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidWorker
{
    internal sealed class JobWorker
    {
        /// <summary>
        /// Root passed to RuntimePaths and to every handler; relative artifact and json_file paths
        /// in results are resolved against it.
        /// </summary>
        private readonly string _baseDir;
        private readonly string _dataDir;
        /// <summary>
        /// Built as machine name, process id and lane label, for example "HOST:4242:UNSCOPED", and
        /// passed to every claim call.
        /// </summary>
        private readonly string _workerId;
        /// <summary>
        /// Used twice: as the claim lease span handed to JobDatabase and as the wait limit for
        /// threaded generation handlers.
        /// </summary>
        private readonly int _genBidTimeoutSeconds;
        /// <summary>
        /// Either null or a trimmed, upper-cased source code; when set, claims are limited to jobs
        /// of that source and _unscopedOnly is ignored.
        /// </summary>
        private readonly string _sourceType;
        /// <summary>
        /// Only consulted when _sourceType is null, where it chooses between unscoped-only claims
        /// and claims from all sources.
        /// </summary>
        private readonly bool _unscopedOnly;
        /// <summary>
        /// When true, each ProcessOne call first recovers expired claims and gives pending artifact
        /// persistence priority over new jobs.
        /// </summary>
        private readonly bool _maintenanceLane;
        /// <summary>
        /// Shared limit for gen_bid requeues, submit_bid follow-up reschedules and artifact
        /// persistence retries.
        /// </summary>
        private const int MaxRetryCount = 3;
        /// <summary>
        /// Caps scheduled sign-in attempts, which are counted one-based in the payload's
        /// signin_attempt.
        /// </summary>
        private const int MaxSignInAttempts = 3;

        /// <summary>
        /// Uses a handler timeout of 1800 seconds, which is 30 minutes.
        /// </summary>
        public JobWorker(string baseDir)
            : this(baseDir, 1800)
        {
        }

        /// <summary>
        /// Produces an "ALL" lane that also does maintenance work.
        /// </summary>
        public JobWorker(string baseDir, int genBidTimeoutSeconds)
            : this(baseDir, genBidTimeoutSeconds, null, false, true)
        {
        }

        /// <summary>
        /// Initializes the job database and creates the artifacts directory up front, so later
        /// claims and artifact copies can assume both exist.
        /// </summary>
        internal JobWorker(string baseDir, int genBidTimeoutSeconds, string sourceType, bool unscopedOnly, bool maintenanceLane)
        {
            _baseDir = baseDir;
            _dataDir = RuntimePaths.GetDataDirectory(baseDir);
            // For example " gbx " becomes "GBX", while null, empty or whitespace input means no
            // source restriction.
            _sourceType = string.IsNullOrWhiteSpace(sourceType) ? null : sourceType.Trim().ToUpperInvariant();
            _unscopedOnly = unscopedOnly;
            _maintenanceLane = maintenanceLane;
            string lane = _sourceType == null
                ? (_unscopedOnly ? "UNSCOPED" : "ALL")
                : _sourceType;
            _workerId = Environment.MachineName + ":" + Process.GetCurrentProcess().Id + ":" + lane;
            // Zero or negative timeouts are raised to 1 second, so neither the lease nor the
            // thread wait can be zero or negative.
            _genBidTimeoutSeconds = Math.Max(1, genBidTimeoutSeconds);
            JobDatabase.Initialize(_dataDir);
            System.IO.Directory.CreateDirectory(RuntimePaths.GetDataPath(baseDir, "artifacts"));
        }

        /// <summary>
        /// Set only when a threaded handler times out; nothing in this class clears it again.
        /// </summary>
        public bool RestartRequested { get; private set; }

        /// <summary>
        /// Suffix match without regard to case, so "x.SIGN_IN.JSON" is accepted; a null name is
        /// treated as empty and rejected.
        /// </summary>
        internal static bool IsSupportedScheduledJob(string fileName)
        {
            string value = fileName ?? "";
            return value.EndsWith(".submit_bid.json", StringComparison.OrdinalIgnoreCase) ||
                value.EndsWith(".sign_in.json", StringComparison.OrdinalIgnoreCase) ||
                value.EndsWith(".clarification_check.json", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false only when nothing could be claimed. Deferrals, retries, failures,
        /// completions and artifact persistence all return true, so a caller can keep calling while
        /// there is work.
        /// </summary>
        public bool ProcessOne()
        {
            if (_maintenanceLane)
            {
                JobDatabase.RecoverExpired(_dataDir);
                // Only one unit of work is done per call: if an artifact persistence job is
                // claimed, no regular job is claimed this time.
                JobRecord persisting = JobDatabase.TryClaimArtifactPersistence(_dataDir);
                if (persisting != null)
                {
                    PersistArtifacts(persisting);
                    return true;
                }
            }

            // The lane choice has a fixed precedence: a source filter wins over unscoped-only,
            // which wins over claiming from all sources.
            JobRecord job = _sourceType != null
                ? JobDatabase.TryClaimNextForSource(_dataDir, _workerId, TimeSpan.FromSeconds(_genBidTimeoutSeconds), _sourceType)
                : (_unscopedOnly
                    ? JobDatabase.TryClaimNextUnscoped(_dataDir, _workerId, TimeSpan.FromSeconds(_genBidTimeoutSeconds))
                    : JobDatabase.TryClaimNext(_dataDir, _workerId, TimeSpan.FromSeconds(_genBidTimeoutSeconds)));
            if (job == null)
            {
                return false;
            }

            Logger.Info("Processing database job: " + job.Id + ", Type=" + job.JobType + ", Source=" + job.SourceType + ", Lane=" + (_sourceType ?? (_unscopedOnly ? "UNSCOPED" : "ALL")));
            string result;
            // These three locals track whether a company slot was taken and when its operation
            // finished; DateTime.MinValue means "not finished", and every release or reschedule
            // below falls back to DateTime.Now in that case.
            bool companyOperationStarted = false;
            // When true, a sign_in failure has already been published as final, so the sign-in
            // retry below is skipped.
            bool clarificationPersisted = false;
            DateTime companyOperationCompletedAt = DateTime.MinValue;
            bool governanceRequired = JobDatabase.RequiresCompanyOperationGate(job.JobType, job.PayloadJson);
            try
            {
                string executionFailure;
                // Deadline checks run before the slot is requested, so a job that is already too
                // late never occupies the company slot.
                if (governanceRequired &&
                    TryBuildExecutionTimeFailure(job.PayloadJson, job.JobType, out executionFailure))
                {
                    result = executionFailure;
                    // Only a queue_deadline_conflict failure counts as already published; a plain
                    // passed deadline on a deferred sign-in still goes through
                    // RetryScheduledSignIn, which then publishes the final failure because the
                    // next attempt falls past end_time.
                    clarificationPersisted = IsTrue(TryDeserializeDictionary(job.PayloadJson), "queue_deadline_conflict");
                }
                else if (governanceRequired)
                {
                    CompanyOperationStartResult start = JobDatabase.TryStartCompanyOperation(_dataDir, job.Id, DateTime.Now);
                    if (!start.Acquired)
                    {
                        string queueFailure;
                        // When the slot is busy, the job fails only if the next allowed time is at
                        // or after end_time; otherwise it is deferred to that time.
                        if (TryBuildQueueDeadlineFailure(job.PayloadJson, job.JobType, start.NextAllowedAt, out queueFailure))
                        {
                            result = queueFailure;
                            // TryBuildQueueDeadlineFailure has already published the sign-in
                            // failure, so no further retry is attempted for sign_in.
                            clarificationPersisted = IsType(job, "sign_in");
                        }
                        else
                        {
                            // A deferred job returns without a result, so none of the failure or
                            // completion handling below runs for it.
                            JobDatabase.DeferCompanyOperation(_dataDir, job.Id, start.NextAllowedAt);
                            Logger.Info("Company operation deferred. Id=" + job.Id + ", Company=" + start.CompanyKey + ", Source=" + start.SourceType + ", Type=" + start.JobType + ", NextAllowedAt=" + start.NextAllowedAt.ToString("yyyy-MM-dd HH:mm:ss"));
                            return true;
                        }
                    }
                    else
                    {
                        companyOperationStarted = true;
                        Logger.Info("Company operation started. Id=" + job.Id + ", Company=" + start.CompanyKey + ", Source=" + start.SourceType + ", Type=" + start.JobType);
                        result = Execute(job);
                        // Recorded straight after the handler returns, so retries and the slot
                        // release are timed from the end of the operation and not from later
                        // database work.
                        companyOperationCompletedAt = DateTime.Now;
                    }
                }
                else
                {
                    result = Execute(job);
                }
            }
            catch (Exception ex)
            {
                // If the handler threw after the slot was taken, the throw time stands in as the
                // completion time.
                if (companyOperationStarted && companyOperationCompletedAt == DateTime.MinValue)
                {
                    companyOperationCompletedAt = DateTime.Now;
                }
                Logger.Error("Database job failed before handler returned. Id=" + job.Id, ex);
                // Exceptions are turned into an UNKNOWN error result so the failure handling below
                // applies to them as well.
                result = BuildErrorJson(job.JobType, "UNKNOWN", ex.Message, job.PayloadJson);
            }

            // Anything that does not parse to an object with a boolean success of true counts as a
            // failure, including empty or malformed results.
            if (!IsSuccessResult(result))
            {
                // A submit_bid whose follow-up scheduling failed is retried up to MaxRetryCount
                // times, each time 10 minutes after the operation ended.
                if (IsType(job, "submit_bid") &&
                    string.Equals(GetResultError(result), "BJ_FOLLOWUP_SCHEDULE_FAILED", StringComparison.OrdinalIgnoreCase) &&
                    job.RetryCount < MaxRetryCount)
                {
                    DateTime retryBase = companyOperationCompletedAt == DateTime.MinValue
                        ? DateTime.Now
                        : companyOperationCompletedAt;
                    // For example, an operation that ended at 14:05 with RetryCount 0 is
                    // rescheduled for 14:15 with RetryCount 1.
                    DateTime retryAt = retryBase.AddMinutes(10);
                    // When the slot was taken, the reschedule goes through the company-operation
                    // variant with retryBase, instead of a separate completion call.
                    if (companyOperationStarted)
                    {
                        JobDatabase.RescheduleCompanyOperation(
                            _dataDir,
                            job.Id,
                            job.PayloadJson,
                            retryAt,
                            job.RetryCount + 1,
                            retryBase);
                    }
                    else
                    {
                        JobDatabase.Reschedule(_dataDir, job.Id, job.PayloadJson, retryAt, job.RetryCount + 1);
                    }
                    Logger.Warn("Valtato state-1 checkpoint is retained; follow-up scheduling will retry without upload. Id=" + job.Id + ", Retry=" + (job.RetryCount + 1) + "/" + MaxRetryCount);
                    return true;
                }
                // A pending clarification reschedules the combined sign-in without increasing its
                // retry count.
                if (IsType(job, "sign_in") &&
                    string.Equals(GetResultError(result), "CLARIFICATION_CHECK_RETRY_REQUIRED", StringComparison.OrdinalIgnoreCase) &&
                    RetryScheduledClarification(job, companyOperationStarted, companyOperationCompletedAt))
                {
                    return true;
                }
                if (IsType(job, "sign_in") && !clarificationPersisted && RetryScheduledSignIn(job, result, companyOperationStarted, companyOperationCompletedAt))
                {
                    return true;
                }
                // gen_bid jobs are requeued at once with an increased count; TIMEOUT results are
                // not requeued and go to Fail.
                if (IsType(job, "gen_bid") && !IsTimeoutResult(result) && job.RetryCount < MaxRetryCount)
                {
                    JobDatabase.Requeue(_dataDir, job.Id, job.PayloadJson, job.RetryCount + 1);
                    Logger.Warn("Job failed and was requeued: " + job.Id + ", Retry=" + (job.RetryCount + 1) + "/" + MaxRetryCount);
                    return true;
                }

                // Final failure: the job is marked failed first and the company slot is released
                // afterwards; the reschedule paths above do not go through this release.
                JobDatabase.Fail(_dataDir, job.Id, result, GetResultError(result), GetResultErrorMessage(result));
                CompleteCompanyOperationIfStarted(job, companyOperationStarted, companyOperationCompletedAt);
                Logger.Info("Database job failed: " + job.Id);
                return true;
            }

            // Only these three generation types queue artifact persistence, which a maintenance
            // lane later handles in PersistArtifacts.
            bool persistArtifacts = IsType(job, "gen_bid") || IsType(job, "gen_pdf_bid") || IsType(job, "gen_pdf");
            // ResolveBidgenContent returns the text of the result's json_file, or an empty string
            // when there is none.
            JobDatabase.CompleteExecution(_dataDir, job.Id, result, persistArtifacts, ResolveBidgenContent(result));
            CompleteCompanyOperationIfStarted(job, companyOperationStarted, companyOperationCompletedAt);
            Logger.Info((persistArtifacts ? "Job execution completed; artifact persistence queued: " : "Database job completed: ") + job.Id);
            return true;
        }

        /// <summary>
        /// Four job types must pass the regional gate before dispatch. gen_bid and gen_pdf_bid run
        /// under the thread timeout, and the other handlers run inline on this thread. An unknown
        /// type yields an error result and is not thrown.
        /// </summary>
        private string Execute(JobRecord job)
        {
            if (IsRegionalJob(job))
            {
                try
                {
                    // A failure while reading the payload or checking the region becomes a
                    // REGION_GATE_FAILED result, so the job fails without its handler being run.
                    IDictionary<string, object> gatePayload = global::AutoBidWorker.Api.RegionalTaskDispatch.Deserialize(job.PayloadJson);
                    string reason;
                    if (!global::AutoBidWorker.Api.RegionalTaskDispatch.IsRegionEnabled(_dataDir, gatePayload, out reason))
                    {
                        return global::AutoBidWorker.Api.RegionalTaskDispatch.BuildFailure(
                            job.JobType,
                            gatePayload,
                            "REGION_DISABLED",
                            "地区未开启，任务未执行：" + reason);
                    }
                }
                catch (Exception ex)
                {
                    return BuildErrorJson(job.JobType, "REGION_GATE_FAILED", ex.Message, job.PayloadJson);
                }
            }

            if (IsType(job, "gen_pdf_bid"))
            {
                return ExecuteGenPdfBidWithTimeout(job);
            }

            if (IsType(job, "clarification_check"))
            {
                return new global::AutoBidWorker.Api.ClarificationCheckJobHandler(_baseDir).Handle(job.PayloadJson, job, _dataDir);
            }
            if (IsType(job, "gen_bid"))
            {
                return ExecuteGenBidWithTimeout(job.PayloadJson);
            }
            if (IsType(job, "submit_bid"))
            {
                return new global::AutoBidWorker.Api.SubmitBidJobHandler(_baseDir).Handle(job.PayloadJson, job, _dataDir);
            }
            if (IsType(job, "sign_in"))
            {
                return new global::AutoBidWorker.Api.SignInJobHandler(_baseDir).Handle(job.PayloadJson, job, _dataDir);
            }
            if (IsType(job, "gen_pdf"))
            {
                return new global::AutoBidWorker.Api.GenPdfJobHandler(_baseDir).Handle(job.PayloadJson);
            }

            return BuildErrorJson(job.JobType, "UNSUPPORTED_JOB_TYPE", "Unsupported job type: " + job.JobType, job.PayloadJson);
        }

        private static bool IsRegionalJob(JobRecord job)
        {
            return IsType(job, "gen_pdf_bid") || IsType(job, "clarification_check") ||
                IsType(job, "submit_bid") || IsType(job, "sign_in");
        }

        /// <summary>
        /// Both generation wrappers share _genBidTimeoutSeconds, and on timeout both report under
        /// the status step "bid_gen".
        /// </summary>
        private string ExecuteGenBidWithTimeout(string body)
        {
            return ExecuteWithTimeout("gen_bid", body, () => new global::AutoBidWorker.Api.GenBidJobHandler(_baseDir).Handle(body));
        }

        private string ExecuteGenPdfBidWithTimeout(JobRecord job)
        {
            return ExecuteWithTimeout(
                "gen_pdf_bid",
                job.PayloadJson,
                () => new global::AutoBidWorker.Api.GenPdfBidJobHandler(_baseDir).Handle(job.PayloadJson, job));
        }

        /// <summary>
        /// Runs the handler on its own thread and waits up to _genBidTimeoutSeconds. On timeout it
        /// publishes a TIMEOUT status, sets RestartRequested and returns an error result while the
        /// handler thread is left running. Otherwise an exception captured on the thread is
        /// rethrown here, so ProcessOne's catch turns it into an UNKNOWN result.
        /// </summary>
        private string ExecuteWithTimeout(string step, string body, Func<string> action)
        {
            string result = null;
            Exception failure = null;
            using (var completed = new ManualResetEvent(false))
            {
                // result and failure are shared with this thread through the closure and are only
                // read after the wait shows that the thread finished.
                var thread = new Thread(delegate()
                {
                    try
                    {
                        result = action();
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    finally
                    {
                        // After a timeout the event is already disposed while this thread runs on (Mono aborts it at exit and runs this block).
                        try { completed.Set(); } catch (ObjectDisposedException) { }
                    }
                });
                // As a background thread, an abandoned timed-out handler does not keep the process
                // alive; the apartment state has to be set before Start.
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // With the default timeout of 1800 seconds, this waits up to 30 minutes.
                if (!completed.WaitOne(TimeSpan.FromSeconds(_genBidTimeoutSeconds)))
                {
                    string message = step + " timed out after " + _genBidTimeoutSeconds + " seconds. The worker process will restart.";
                    Logger.Warn(message);
                    PublishTaskStatusFromBody(body, "bid_gen", "FAILED", "TIMEOUT", message);
                    RestartRequested = true;
                    return BuildErrorJson(step, "TIMEOUT", message, body);
                }
            }

            if (failure != null)
            {
                throw failure;
            }
            // An empty or whitespace result from the handler is reported as UNKNOWN with a fixed
            // message.
            return string.IsNullOrWhiteSpace(result)
                ? BuildErrorJson(step, "UNKNOWN", "Handler returned no result.", body)
                : result;
        }

        /// <summary>
        /// Reschedules a failed sign-in 10 minutes later, but only while the payload sets
        /// defer_failure_status. When end_time is missing, the attempts are used up or the next try
        /// would fall at or after end_time, it publishes the final failure and returns false, so
        /// the caller fails the job.
        /// </summary>
        private bool RetryScheduledSignIn(JobRecord job, string result, bool companyOperationStarted, DateTime completedAt)
        {
            IDictionary<string, object> payload = TryDeserializeDictionary(job.PayloadJson);
            if (!IsTrue(payload, "defer_failure_status"))
            {
                return false;
            }
            // The attempt falls back to RetryCount + 1 when the payload has none, so a first run
            // with RetryCount 0 counts as attempt 1.
            int currentAttempt = GetInteger(payload, "signin_attempt", Math.Max(1, job.RetryCount + 1));
            DateTime generationEnd;
            DateTime now = completedAt == DateTime.MinValue ? DateTime.Now : completedAt;
            DateTime nextAttempt = now.AddMinutes(10);
            if (!TryGetDateTime(payload, "end_time", out generationEnd) ||
                currentAttempt >= MaxSignInAttempts ||
                nextAttempt >= generationEnd)
            {
                PublishFinalSignInFailure(payload, result);
                return false;
            }

            // Trace: attempt 1 failing at 09:00 with end_time 10:00 gives attempt 2 due at 09:10,
            // RetryCount 1 and a defer flag of true (2 < 3); attempt 2 gives attempt 3 with the
            // flag false, so a failure of attempt 3 is not deferred here.
            int nextOneBasedAttempt = currentAttempt + 1;
            payload["signin_attempt"] = nextOneBasedAttempt;
            payload["due_at"] = nextAttempt.ToString("yyyy-MM-ddTHH:mm:ss");
            // Epoch milliseconds are taken from the UTC form of the due time, next to the
            // local-time due_at string.
            payload["due_at_epoch_ms"] = (long)(nextAttempt.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
            payload["defer_failure_status"] = nextOneBasedAttempt < MaxSignInAttempts;
            string payloadJson = new JavaScriptSerializer().Serialize(payload);
            if (companyOperationStarted)
            {
                // The stored RetryCount is zero-based, one less than the one-based signin_attempt.
                JobDatabase.RescheduleCompanyOperation(_dataDir, job.Id, payloadJson, nextAttempt, nextOneBasedAttempt - 1, now);
            }
            else
            {
                JobDatabase.Reschedule(_dataDir, job.Id, payloadJson, nextAttempt, nextOneBasedAttempt - 1);
            }
            Logger.Warn("Sign-in failed and was rescheduled. Id=" + job.Id + ", Attempt=" + nextOneBasedAttempt + "/" + MaxSignInAttempts);
            return true;
        }

        /// <summary>
        /// Acts only for a combined sign-in whose payload has clarification_before_signin set and
        /// clarification_state "pending". It moves the due time 10 minutes past the end of the
        /// operation and keeps RetryCount unchanged. clarification_attempt is only read for the log
        /// line.
        /// </summary>
        internal bool RetryScheduledClarification(JobRecord job, bool companyOperationStarted, DateTime completedAt)
        {
            IDictionary<string, object> payload = TryDeserializeDictionary(job.PayloadJson);
            if (!IsTrue(payload, "clarification_before_signin") ||
                !string.Equals(GetString(payload, "clarification_state"), "pending", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            DateTime now = completedAt == DateTime.MinValue ? DateTime.Now : completedAt;
            DateTime next = now.AddMinutes(10);
            payload["due_at"] = next.ToString("yyyy-MM-ddTHH:mm:ss");
            payload["due_at_epoch_ms"] = (long)(next.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
            string payloadJson = new JavaScriptSerializer().Serialize(payload);
            if (companyOperationStarted)
                JobDatabase.RescheduleCompanyOperation(_dataDir, job.Id, payloadJson, next, job.RetryCount, now);
            else
                JobDatabase.Reschedule(_dataDir, job.Id, payloadJson, next, job.RetryCount);
            Logger.Warn("Clarification check failed and combined sign-in was rescheduled. Id=" + job.Id + ", Attempt=" + GetInteger(payload, "clarification_attempt", 1) + "/3");
            return true;
        }

        /// <summary>
        /// Releases the company slot only if it was taken. CompleteCompanyOperation returns the
        /// next allowed time, and DateTime.MinValue there is logged as "-".
        /// </summary>
        private void CompleteCompanyOperationIfStarted(JobRecord job, bool started, DateTime completedAt)
        {
            if (!started)
            {
                return;
            }

            DateTime now = completedAt == DateTime.MinValue ? DateTime.Now : completedAt;
            DateTime next = JobDatabase.CompleteCompanyOperation(_dataDir, job.Id, now);
            Logger.Info("Company operation completed. Id=" + job.Id + ", Type=" + job.JobType + ", NextAllowedAt=" + (next == DateTime.MinValue ? "-" : next.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        /// <summary>
        /// On failure it retries with delays of 10, 30 and then 120 seconds. For example,
        /// ArtifactRetryCount 0 leads to retry 1 after 10 seconds, while ArtifactRetryCount 3 gives
        /// 4, which exceeds MaxRetryCount, so the persistence is marked failed for good and bid_gen
        /// is reported FAILED.
        /// </summary>
        internal void PersistArtifacts(JobRecord job)
        {
            try
            {
                string artifactDirectory = CopyBusinessArtifacts(job.Id, job.ResultJson);
                JobDatabase.CompleteArtifactPersistence(_dataDir, job.Id, artifactDirectory);
                Logger.Info("Job artifacts persisted: " + job.Id + ", Path=" + artifactDirectory);
            }
            catch (Exception ex)
            {
                int nextRetry = job.ArtifactRetryCount + 1;
                if (nextRetry > MaxRetryCount)
                {
                    JobDatabase.FailArtifactPersistence(_dataDir, job.Id, ex.Message);
                    PublishTaskStatusFromBody(job.PayloadJson, "bid_gen", "FAILED", "ARTIFACT_PERSIST_FAILED", ex.Message);
                    Logger.Error("Artifact persistence failed permanently. Id=" + job.Id, ex);
                    return;
                }

                int delaySeconds = nextRetry == 1 ? 10 : (nextRetry == 2 ? 30 : 120);
                JobDatabase.RetryArtifactPersistence(_dataDir, job.Id, nextRetry, DateTime.Now.AddSeconds(delaySeconds), ex.Message);
                Logger.Warn("Artifact persistence will retry. Id=" + job.Id + ", Retry=" + nextRetry + "/" + MaxRetryCount + ", Error=" + ex.Message);
            }
        }

        /// <summary>
        /// Copies the listed result files into a staging directory and then moves it into place as
        /// artifacts/&lt;job id&gt;. A non-empty final directory is returned as it is, which makes
        /// a repeat run after a successful move a no-op.
        /// </summary>
        private string CopyBusinessArtifacts(string jobId, string resultJson)
        {
            IDictionary<string, object> data = GetDictionary(TryDeserializeDictionary(resultJson), "data");
            if (data == null)
            {
                throw new InvalidOperationException("Successful job result does not contain artifact data.");
            }

            string artifactRoot = RuntimePaths.GetDataPath(_baseDir, "artifacts");
            Directory.CreateDirectory(artifactRoot);
            string safeJobId = SanitizeFileName(jobId);
            string finalDirectory = Path.Combine(artifactRoot, safeJobId);
            string stagingDirectory = Path.Combine(artifactRoot, safeJobId + ".staging");
            if (Directory.Exists(finalDirectory) && Directory.GetFiles(finalDirectory).Length > 0)
            {
                return finalDirectory;
            }
            // A staging directory left behind by an earlier failed attempt is removed, so a retry
            // starts from an empty directory.
            if (Directory.Exists(stagingDirectory))
            {
                Directory.Delete(stagingDirectory, true);
            }
            Directory.CreateDirectory(stagingDirectory);

            // Each key adds 0 when it is absent or null and 1 when its file is copied; a listed
            // path that does not exist throws instead. Two keys whose files share a file name copy
            // onto the same target, with the later one overwriting the earlier, yet both are
            // counted.
            int copied =
                CopyArtifact(data, "docx_file", stagingDirectory) +
                CopyArtifact(data, "pdf_file", stagingDirectory) +
                CopyArtifact(data, "signed_pdf", stagingDirectory) +
                CopyArtifact(data, "tender_file", stagingDirectory) +
                CopyArtifact(data, "editable_file", stagingDirectory) +
                CopyArtifact(data, "bid-file", stagingDirectory) +
                CopyArtifact(data, "rescue_file", stagingDirectory) +
                CopyArtifact(data, "validation_report", stagingDirectory);
            if (copied == 0)
            {
                throw new FileNotFoundException("No business artifact files were available in the successful result.");
            }

            // An existing but empty final directory is deleted because Directory.Move fails when
            // the destination already exists.
            if (Directory.Exists(finalDirectory))
            {
                Directory.Delete(finalDirectory, true);
            }
            Directory.Move(stagingDirectory, finalDirectory);
            return finalDirectory;
        }

        /// <summary>
        /// Normalizes '/' to the platform separator and resolves relative paths against the runtime
        /// base. It then copies with overwrite and checks the copy by length and SHA-256 before
        /// counting it.
        /// </summary>
        private int CopyArtifact(IDictionary<string, object> data, string key, string targetDirectory)
        {
            object value;
            if (!TryGetValue(data, key, out value) || value == null)
            {
                return 0;
            }
            string source = Convert.ToString(value).Replace('/', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(source))
            {
                source = RuntimePaths.ResolveRuntimeRelativePath(_baseDir, source);
            }
            if (!File.Exists(source))
            {
                throw new FileNotFoundException("Artifact source does not exist: " + key, source);
            }
            string target = Path.Combine(targetDirectory, Path.GetFileName(source));
            File.Copy(source, target, true);
            if (new FileInfo(source).Length != new FileInfo(target).Length || !SameHash(source, target))
            {
                throw new IOException("Artifact verification failed: " + source);
            }
            return 1;
        }

        /// <summary>
        /// Hashes each file in full with SHA-256 and compares the Base64 forms; the one hasher is
        /// used for both files one after the other.
        /// </summary>
        private static bool SameHash(string left, string right)
        {
            using (SHA256 sha = SHA256.Create())
            using (var a = File.OpenRead(left))
            using (var b = File.OpenRead(right))
            {
                return Convert.ToBase64String(sha.ComputeHash(a)) == Convert.ToBase64String(sha.ComputeHash(b));
            }
        }

        /// <summary>
        /// Any problem, whether an unparsable result, no data or json_file, a missing file or a
        /// read error, yields an empty string instead of an exception.
        /// </summary>
        private string ResolveBidgenContent(string resultJson)
        {
            IDictionary<string, object> data = GetDictionary(TryDeserializeDictionary(resultJson), "data");
            string path = GetString(data, "json_file");
            if (!string.IsNullOrWhiteSpace(path) && !Path.IsPathRooted(path))
            {
                path = RuntimePaths.ResolveRuntimeRelativePath(_baseDir, path);
            }
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return "";
            }
            try
            {
                return File.ReadAllText(path, Encoding.UTF8);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Fails a gated job before it runs in two cases: the payload flags
        /// queue_deadline_conflict, or the current time is at or after end_time. The type decides
        /// the labels; anything that is neither sign_in nor gen_pdf_bid is reported as submit_bid.
        /// For example, with end_time 10:00 a job checked at 10:00:00 fails.
        /// </summary>
        private bool TryBuildExecutionTimeFailure(string body, string jobType, out string result)
        {
            result = null;
            IDictionary<string, object> payload = TryDeserializeDictionary(body);
            bool signIn = string.Equals(jobType, "sign_in", StringComparison.OrdinalIgnoreCase);
            bool downloadTender = string.Equals(jobType, "gen_pdf_bid", StringComparison.OrdinalIgnoreCase);
            string step = downloadTender ? "gen_pdf_bid" : (signIn ? "sign_in" : "submit_bid");
            string label = downloadTender ? "Tender file download" : (signIn ? "Sign-in" : "Bid submission");
            string statusStep = downloadTender ? "tpb" : (signIn ? "signin" : "submit");
            if (IsTrue(payload, "queue_deadline_conflict"))
            {
                DateTime earliest;
                // If queue_earliest_at is missing or unparsable, TryParse leaves
                // DateTime.MinValue, and the message then says "unknown".
                TryGetDateTime(payload, "queue_earliest_at", out earliest);
                string code = signIn ? "SIGN_IN_DEADLINE_PASSED" : "DEADLINE_PASSED";
                string message = label + " cannot be queued before the deadline. Earliest allowed time: " +
                    (earliest == DateTime.MinValue ? "unknown" : earliest.ToString("yyyy-MM-dd HH:mm:ss")) + ".";
                result = BuildErrorJson(step, code, message, body);
                if (signIn)
                {
                    PublishFinalSignInFailure(payload, result);
                }
                else
                {
                    PublishTaskStatusFromBody(body, statusStep, "FAILED", code, message);
                }
                return true;
            }
            DateTime endTime;
            if (payload == null || !TryGetDateTime(payload, "end_time", out endTime) || DateTime.Now < endTime)
            {
                return false;
            }

            string errorCode = signIn ? "SIGN_IN_DEADLINE_PASSED" : "DEADLINE_PASSED";
            string errorMessage = label + " was not executed because the deadline has passed.";
            result = BuildErrorJson(step, errorCode, errorMessage, body);
            // A deferred sign-in does not publish here; RetryScheduledSignIn publishes the final
            // failure once it finds no room for another attempt.
            if (signIn)
            {
                if (!IsTrue(payload, "defer_failure_status"))
                {
                    PublishFinalSignInFailure(payload, result);
                }
            }
            else
            {
                PublishTaskStatusFromBody(body, statusStep, "FAILED", errorCode, errorMessage);
            }
            return true;
        }

        /// <summary>
        /// Fails instead of deferring when the slot's next allowed time is not before end_time. For
        /// example, with end_time 10:00 a slot free at 10:05 fails and one free at 09:55 defers;
        /// without a parsable end_time it always defers.
        /// </summary>
        private bool TryBuildQueueDeadlineFailure(string body, string jobType, DateTime nextAllowedAt, out string result)
        {
            result = null;
            IDictionary<string, object> payload = TryDeserializeDictionary(body);
            bool signIn = string.Equals(jobType, "sign_in", StringComparison.OrdinalIgnoreCase);
            bool downloadTender = string.Equals(jobType, "gen_pdf_bid", StringComparison.OrdinalIgnoreCase);
            string step = downloadTender ? "gen_pdf_bid" : (signIn ? "sign_in" : "submit_bid");
            string label = downloadTender ? "Tender file download" : (signIn ? "Sign-in" : "Bid submission");
            string statusStep = downloadTender ? "tpb" : (signIn ? "signin" : "submit");
            DateTime endTime;
            if (payload == null || !TryGetDateTime(payload, "end_time", out endTime) || nextAllowedAt < endTime)
            {
                return false;
            }

            string code = signIn ? "SIGN_IN_DEADLINE_PASSED" : "DEADLINE_PASSED";
            string message = label + " cannot be queued before the deadline. Earliest allowed time: " +
                nextAllowedAt.ToString("yyyy-MM-dd HH:mm:ss") + ".";
            result = BuildErrorJson(step, code, message, body);
            if (signIn)
            {
                PublishFinalSignInFailure(payload, result);
            }
            else
            {
                PublishTaskStatusFromBody(body, statusStep, "FAILED", code, message);
            }
            return true;
        }

        /// <summary>
        /// Always reports under the step "signin", taking the code and message from the result;
        /// nothing is written when task_id or company_code is blank.
        /// </summary>
        private void PublishFinalSignInFailure(IDictionary<string, object> payload, string result)
        {
            string taskId = GetString(payload, "task_id");
            string companyCode = GetString(payload, "company_code");
            if (string.IsNullOrWhiteSpace(taskId) || string.IsNullOrWhiteSpace(companyCode))
            {
                return;
            }
            MqttTaskStatusOutbox.WriteTaskStatus(
                _baseDir,
                taskId,
                companyCode,
                "signin",
                "FAILED",
                GetResultError(result),
                GetResultErrorMessage(result));
        }

        /// <summary>
        /// Writes a status only when the body yields both task_id and company_code; otherwise it
        /// does nothing.
        /// </summary>
        private void PublishTaskStatusFromBody(string body, string step, string status, string code, string message)
        {
            IDictionary<string, object> payload = TryDeserializeDictionary(body);
            string taskId = GetString(payload, "task_id");
            string companyCode = GetString(payload, "company_code");
            if (!string.IsNullOrWhiteSpace(taskId) && !string.IsNullOrWhiteSpace(companyCode))
            {
                MqttTaskStatusOutbox.WriteTaskStatus(_baseDir, taskId, companyCode, step, status, code, message);
            }
        }

        private static bool IsType(JobRecord job, string type)
        {
            return string.Equals(job.JobType, type, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only a JSON boolean true counts; a string "true" or the number 1 in success does not.
        /// </summary>
        private static bool IsSuccessResult(string result)
        {
            IDictionary<string, object> values = TryDeserializeDictionary(result);
            object success;
            return values != null && TryGetValue(values, "success", out success) && success is bool && (bool)success;
        }

        private static bool IsTimeoutResult(string result)
        {
            return string.Equals(GetResultError(result), "TIMEOUT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Falls back to "UNKNOWN" when the result has no error or an empty one, including when it
        /// cannot be parsed.
        /// </summary>
        private static string GetResultError(string result)
        {
            return GetString(TryDeserializeDictionary(result), "error").Length > 0 ? GetString(TryDeserializeDictionary(result), "error") : "UNKNOWN";
        }

        private static string GetResultErrorMessage(string result)
        {
            string message = GetString(TryDeserializeDictionary(result), "error_message");
            return message.Length > 0 ? message : "Job execution failed.";
        }

        /// <summary>
        /// Returns null both for malformed JSON and for valid JSON that is not an object, such as
        /// an array; the length limit is raised so large results parse.
        /// </summary>
        private static IDictionary<string, object> TryDeserializeDictionary(string body)
        {
            try
            {
                var serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                return serializer.DeserializeObject(body) as IDictionary<string, object>;
            }
            catch
            {
                return null;
            }
        }

        private static IDictionary<string, object> GetDictionary(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && TryGetValue(values, key, out value) ? value as IDictionary<string, object> : null;
        }

        /// <summary>
        /// Accepts "1" or "true" in any case; a JSON boolean true converts to "True" and is
        /// accepted as well.
        /// </summary>
        private static bool IsTrue(IDictionary<string, object> values, string key)
        {
            string value = GetString(values, key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static int GetInteger(IDictionary<string, object> values, string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(values, key), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Parses with the current culture; missing keys give an empty string, which fails and
        /// leaves DateTime.MinValue.
        /// </summary>
        private static bool TryGetDateTime(IDictionary<string, object> values, string key, out DateTime value)
        {
            return DateTime.TryParse(GetString(values, key), out value);
        }

        /// <summary>
        /// Never returns null: missing keys, null values and a null dictionary all give an empty
        /// string.
        /// </summary>
        private static string GetString(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && TryGetValue(values, key, out value) && value != null ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// Key lookup here ignores case and returns the first matching entry in the dictionary's
        /// order.
        /// </summary>
        private static bool TryGetValue(IDictionary<string, object> values, string key, out object value)
        {
            if (values != null)
            {
                foreach (var entry in values)
                {
                    if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = entry.Value;
                        return true;
                    }
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Builds the failure result that the failure handling in ProcessOne reads. task_id and
        /// company_code are copied from the body when it parses and left blank otherwise, and the
        /// project fields are always blank.
        /// </summary>
        private static string BuildErrorJson(string step, string error, string errorMessage, string body)
        {
            IDictionary<string, object> payload = TryDeserializeDictionary(body);
            var result = new Dictionary<string, object>();
            result["step"] = step ?? "";
            result["success"] = false;
            result["task_id"] = GetString(payload, "task_id");
            result["company_code"] = GetString(payload, "company_code");
            result["project_code"] = "";
            result["project_name"] = "";
            result["timestamp"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            result["error"] = error ?? "UNKNOWN";
            result["error_message"] = errorMessage ?? "";
            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Replaces every character that is invalid in a file name with '_', so a '/' in an id
        /// cannot create subdirectories; a blank id gets a new GUID on each call.
        /// </summary>
        private static string SanitizeFileName(string value)
        {
            string safe = string.IsNullOrWhiteSpace(value) ? Guid.NewGuid().ToString("N") : value;
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                safe = safe.Replace(invalid, '_');
            }
            return safe;
        }
    }
}
