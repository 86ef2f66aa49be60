/*
 * Supervises one worker executable. Start launches it with a named stop event, the service pid and
 * a job timeout on its command line, either directly or into the active interactive user session,
 * and ties it to a lifetime job when one can be created. The Exited handler restarts a worker that
 * dies while no stop is in progress; a failed interactive launch or exit code 3 instead arms a
 * one-shot timer retry. Stop and StopForUpdate signal the stop event and wait outside the lock,
 * and only Stop escalates to Kill and then to closing the lifetime job. All mutable state is
 * guarded by _lockObject, and _stopping tells the exit handler and the retry timer whether a
 * restart is wanted.
 */
namespace AutoBidService
{
    internal sealed class WorkerProcess
    {
        private readonly string _baseDir;
        private readonly ServiceConfig _config;
        private readonly string _stopEventName;
        /// <summary>
        /// Guards every field below; methods whose names end in Locked expect the caller to already
        /// hold it.
        /// </summary>
        private readonly object _lockObject = new object();

        private System.Threading.EventWaitHandle _stopEvent;
        private System.Diagnostics.Process _process;
        private WorkerLifetimeJob _lifetimeJob;
        private System.Threading.Timer _startRetryTimer;
        /// <summary>
        /// MinValue marks that no retry warning has been logged yet, and LogStartRetry always logs
        /// in that case.
        /// </summary>
        private System.DateTime _lastStartRetryLogUtc = System.DateTime.MinValue;
        /// <summary>
        /// StopInternal sets this before signalling; WorkerExited and RetryStart read it so a
        /// worker being shut down is not restarted.
        /// </summary>
        private bool _stopping;
        /// <summary>
        /// Limits the lifetime-job creation warning to one occurrence until a creation succeeds
        /// again.
        /// </summary>
        private bool _lifetimeJobWarningLogged;

        public WorkerProcess(string baseDir, ServiceConfig config)
        {
            _baseDir = baseDir;
            _config = config;
            // Built from the service's own pid, e.g. pid 4120 gives
            // Global\AutoBidWorker_Stop_4120; the Global prefix puts it in the machine-wide kernel
            // namespace, so a worker in another session can open it by the name passed in its
            // arguments.
            _stopEventName = "Global\\AutoBidWorker_Stop_" + System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        public bool IsRunning
        {
            get
            {
                lock (_lockObject)
                {
                    // HasExited is read under the lock so a concurrent WorkerExited cannot null
                    // _process between the null check and the read.
                    return _process != null && !_process.HasExited;
                }
            }
        }

        public int ProcessId
        {
            get
            {
                lock (_lockObject)
                {
                    // 0 stands for no live worker.
                    return _process != null && !_process.HasExited ? _process.Id : 0;
                }
            }
        }

        public void Start()
        {
            lock (_lockObject)
            {
                // Clearing _stopping turns automatic restarts back on after an earlier Stop.
                _stopping = false;
                EnsureStopEventLocked();
                StartProcessLocked();
            }
        }

        private void EnsureStopEventLocked()
        {
            // An existing handle is reused but reset, since a Set left over from a previous stop
            // would make a newly started worker quit at once.
            if (_stopEvent != null)
            {
                _stopEvent.Reset();
                return;
            }

            bool createdNew;
            // Creates or opens the named manual-reset event. The ACL takes effect only when the
            // event is newly created, and createdNew is not consulted, so an existing event of the
            // same name is used as is.
            _stopEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, _stopEventName, out createdNew, CreateStopEventSecurity());
            // The reset covers an opened existing event that was still signalled.
            _stopEvent.Reset();
        }

        private static System.Security.AccessControl.EventWaitHandleSecurity CreateStopEventSecurity()
        {
            System.Security.AccessControl.EventWaitHandleSecurity security = new System.Security.AccessControl.EventWaitHandleSecurity();
            // Protecting the rule set with no inherited entries leaves only the three rules added
            // here.
            security.SetAccessRuleProtection(true, false);
            security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null),
                System.Security.AccessControl.EventWaitHandleRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));
            security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null),
                System.Security.AccessControl.EventWaitHandleRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));
            // Authenticated users get Synchronize only, which lets a worker running as the
            // interactive user wait on the event but not set or reset it.
            security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null),
                System.Security.AccessControl.EventWaitHandleRights.Synchronize,
                System.Security.AccessControl.AccessControlType.Allow));
            return security;
        }

        private void StartProcessLocked()
        {
            // A live worker is left alone, so repeated Start or retry calls do nothing.
            if (_process != null && !_process.HasExited)
            {
                return;
            }

            // A relative WorkerExe is resolved against the service base directory, not the current
            // directory.
            string workerExe = System.IO.Path.IsPathRooted(_config.WorkerExe)
                ? _config.WorkerExe
                : System.IO.Path.Combine(_baseDir, _config.WorkerExe);

            if (!System.IO.File.Exists(workerExe))
            {
                // This is thrown while the lock is held and is not caught here, so it reaches the
                // caller of Start.
                throw new System.IO.FileNotFoundException("Worker executable not found.", workerExe);
            }

            // The job is prepared before launch so the new process can be assigned right after it
            // starts.
            EnsureLifetimeJobLocked();

            // Values below 1, including 0 or negative config values, are raised to 1 second.
            int jobTimeoutSeconds = System.Math.Max(1, _config.WorkerJobTimeoutSeconds);
            if (ShouldRunAsInteractiveUser())
            {
                // Both launch paths build the same arguments, e.g. --stop-event
                // "Global\AutoBidWorker_Stop_4120" --parent-pid 4120 --gen-bid-timeout-seconds
                // 1800.
                string interactiveArguments =
                    "--stop-event \"" + _stopEventName + "\"" +
                    " --parent-pid " + System.Diagnostics.Process.GetCurrentProcess().Id +
                    " --gen-bid-timeout-seconds " + jobTimeoutSeconds;

                string error;
                System.Diagnostics.Process startedProcess;
                if (!InteractiveProcessLauncher.TryStart(workerExe, interactiveArguments, _baseDir, out startedProcess, out error))
                {
                    // A failed interactive launch is not reported to the caller. It is logged with
                    // throttling and retried by timer, and _process stays null meanwhile.
                    LogStartRetry("Worker was not started in interactive user session. Error=" + error);
                    ScheduleStartRetryLocked();
                    return;
                }

                _process = startedProcess;
                AutoBidShared.Logger.Info("Worker started in active interactive user session. Pid=" + (_process == null ? 0 : _process.Id) + ", JobTimeoutSeconds=" + jobTimeoutSeconds);
            }
            else
            {
                string arguments =
                    "--stop-event \"" + _stopEventName + "\"" +
                    " --parent-pid " + System.Diagnostics.Process.GetCurrentProcess().Id +
                    " --gen-bid-timeout-seconds " + jobTimeoutSeconds;

                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.FileName = workerExe;
                info.Arguments = arguments;
                info.WorkingDirectory = _baseDir;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;

                // Process.Start may return null; that case is logged as Pid=0 and skips the job
                // assignment and exit tracking below.
                _process = System.Diagnostics.Process.Start(info);
                AutoBidShared.Logger.Info("Worker started. Pid=" + (_process == null ? 0 : _process.Id) + ", JobTimeoutSeconds=" + jobTimeoutSeconds);
            }

            if (_process != null)
            {
                AssignLifetimeJobLocked(_process);
                // Exited fires only with EnableRaisingEvents on, and that handler is what drives
                // automatic restarts.
                _process.EnableRaisingEvents = true;
                _process.Exited += WorkerExited;
            }
        }

        private bool ShouldRunAsInteractiveUser()
        {
            // Mono mend: UserInteractive is always false under Mono and there is no session 0 to leave.
            return _config.WorkerRunAsInteractiveUser && !System.Environment.UserInteractive
                && System.Environment.OSVersion.Platform == System.PlatformID.Win32NT;
        }

        private void ScheduleStartRetryLocked()
        {
            if (_stopping)
            {
                return;
            }

            // The delay is clamped to at least 1 second; e.g. 30 gives a due time of 30000 ms.
            int retryDelaySeconds = System.Math.Max(1, _config.WorkerInteractiveRetrySeconds);
            if (_startRetryTimer == null)
            {
                // A period of Infinite makes the timer one-shot, and later failures re-arm this
                // same timer through Change instead of creating another.
                _startRetryTimer = new System.Threading.Timer(RetryStart, null, retryDelaySeconds * 1000, System.Threading.Timeout.Infinite);
            }
            else
            {
                _startRetryTimer.Change(retryDelaySeconds * 1000, System.Threading.Timeout.Infinite);
            }
        }

        private void RetryStart(object state)
        {
            lock (_lockObject)
            {
                // Checked again under the lock because Stop or a successful start may have
                // happened while the timer was pending.
                if (_stopping || (_process != null && !_process.HasExited))
                {
                    return;
                }

                EnsureStopEventLocked();
                StartProcessLocked();
            }
        }

        private void CancelStartRetryLocked()
        {
            if (_startRetryTimer == null)
            {
                return;
            }

            try
            {
                // The timer is disarmed before disposal, and both steps swallow errors so
                // cancelling cannot throw into StopInternal.
                _startRetryTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
            catch
            {
            }

            try
            {
                _startRetryTimer.Dispose();
            }
            catch
            {
            }

            _startRetryTimer = null;
        }

        private void LogStartRetry(string message)
        {
            System.DateTime now = System.DateTime.UtcNow;
            // Throttles warnings to one per 60 seconds; with a 5 second retry delay, roughly every
            // twelfth failed attempt is logged.
            if (_lastStartRetryLogUtc != System.DateTime.MinValue &&
                (now - _lastStartRetryLogUtc).TotalSeconds < 60)
            {
                return;
            }

            _lastStartRetryLogUtc = now;
            AutoBidShared.Logger.Warn(message + " Will retry in " + System.Math.Max(1, _config.WorkerInteractiveRetrySeconds) + " seconds.");
        }

        public void Stop()
        {
            StopInternal(System.Math.Max(1, _config.StopTimeoutSeconds), true);
        }

        public bool StopForUpdate(int waitCurrentTaskSeconds)
        {
            // Unlike Stop, this path never kills. On timeout it returns false and leaves the
            // worker running.
            int timeoutSeconds = System.Math.Max(1, waitCurrentTaskSeconds);
            AutoBidShared.Logger.Info("Stopping worker for auto update. WaitCurrentTaskSeconds=" + timeoutSeconds);

            return StopInternal(timeoutSeconds, false);
        }

        private bool StopInternal(int timeoutSeconds, bool killOnTimeout)
        {
            System.Diagnostics.Process process;
            System.Threading.EventWaitHandle stopEvent;

            // Only the flag change and the snapshot happen under the lock. Waiting is done outside
            // it so WorkerExited, which also takes the lock, can run meanwhile.
            lock (_lockObject)
            {
                _stopping = true;
                CancelStartRetryLocked();
                process = _process;
                stopEvent = _stopEvent;
            }

            if (stopEvent != null)
            {
                // Setting the event asks the worker to finish; if setting fails, the code still
                // moves on to the timed wait.
                try { stopEvent.Set(); } catch { }
            }

            bool exited;
            if (process != null && !process.HasExited)
            {
                if (timeoutSeconds <= 0)
                {
                    AutoBidShared.Logger.Info("Waiting for worker to finish current task before update.");
                    process.WaitForExit();
                    exited = true;
                }
                else
                {
                    AutoBidShared.Logger.Info("Waiting for worker to stop. TimeoutSeconds=" + timeoutSeconds + ", KillOnTimeout=" + killOnTimeout.ToString().ToLowerInvariant());
                    exited = process.WaitForExit(timeoutSeconds * 1000);
                }

                if (!exited)
                {
                    if (killOnTimeout)
                    {
                        AutoBidShared.Logger.Warn("Worker did not stop within timeout; killing process.");
                        try
                        {
                            process.Kill();
                        }
                        catch (System.Exception ex)
                        {
                            AutoBidShared.Logger.Warn("Failed to kill worker process. Pid=" + SafeProcessId(process) + ", Error=" + ex.Message);
                            // If Kill throws, closing the lifetime job is the fallback. With no
                            // job there is nothing further to try, and the stop reports failure.
                            if (!TryTerminateWithLifetimeJob(process))
                            {
                                return false;
                            }

                            exited = true;
                        }

                        if (!exited)
                        {
                            try
                            {
                                // Kill does not wait, so up to 5 more seconds are given for the
                                // exit to be observed.
                                exited = process.WaitForExit(5000);
                            }
                            catch (System.Exception ex)
                            {
                                AutoBidShared.Logger.Warn("Failed while waiting for killed worker process. Pid=" + SafeProcessId(process) + ", Error=" + ex.Message);
                            }
                        }

                        if (!exited && !TryTerminateWithLifetimeJob(process))
                        {
                            AutoBidShared.Logger.Warn("Worker process is still alive after kill request. Pid=" + SafeProcessId(process));
                            return false;
                        }
                    }
                    else
                    {
                        AutoBidShared.Logger.Warn("Worker did not finish current task within update wait timeout.");
                        lock (_lockObject)
                        {
                            // Undoes the stop request so the worker keeps running and later
                            // unexpected exits restart it again; the retry timer cancelled earlier
                            // is not re-armed.
                            _stopping = false;
                            if (_stopEvent != null)
                            {
                                try { _stopEvent.Reset(); } catch { }
                            }
                        }

                        return false;
                    }
                }
            }

            lock (_lockObject)
            {
                // WorkerExited may already have cleared these during the wait; each cleanup step
                // returns early on null.
                DisposeProcess(_process);
                _process = null;
                CloseStopEventLocked();
                CloseLifetimeJobLocked();
            }

            return true;
        }

        private void WorkerExited(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process exitedProcess = sender as System.Diagnostics.Process;
            int exitedPid = 0;
            int exitCode = 0;
            // Id and ExitCode can throw on a disposed or inaccessible process, so a failure here
            // leaves both at 0 for logging.
            try
            {
                if (exitedProcess != null)
                {
                    exitedPid = exitedProcess.Id;
                    exitCode = exitedProcess.ExitCode;
                }
            }
            catch
            {
            }

            lock (_lockObject)
            {
                // An exit from a process that is no longer the current one, because it was
                // replaced or cleared by a stop, is only disposed and never restarted.
                if (!object.ReferenceEquals(_process, exitedProcess))
                {
                    DisposeProcess(exitedProcess);
                    return;
                }

                DisposeProcess(_process);
                _process = null;

                if (_stopping)
                {
                    CloseStopEventLocked();
                    CloseLifetimeJobLocked();
                    AutoBidShared.Logger.Info("Worker exited. Pid=" + exitedPid + ", ExitCode=" + exitCode);
                }
                else
                {
                    AutoBidShared.Logger.Warn("Worker exited unexpectedly; restarting. Pid=" + exitedPid + ", ExitCode=" + exitCode);
                    // Resets the stop event so the replacement worker does not see a leftover
                    // signal.
                    EnsureStopEventLocked();
                    // Exit code 3 is the case the next log line describes as another process
                    // owning the queue consumer mutex, so it is deferred to the retry timer
                    // instead of restarted at once.
                    if (exitCode == 3)
                    {
                        AutoBidShared.Logger.Warn("Worker queue consumer mutex is owned by another process; retrying later.");
                        ScheduleStartRetryLocked();
                        return;
                    }

                    // Any other exit while no stop is in progress restarts straight away from
                    // inside the handler, still under the lock.
                    StartProcessLocked();
                }
            }
        }

        private void DisposeProcess(System.Diagnostics.Process process)
        {
            if (process == null)
            {
                return;
            }

            // Unsubscribing removes this handler from the process before disposal; both steps
            // ignore errors.
            try { process.Exited -= WorkerExited; } catch { }
            try { process.Dispose(); } catch { }
        }

        private void CloseStopEventLocked()
        {
            if (_stopEvent == null)
            {
                return;
            }

            try { _stopEvent.Close(); } catch { }
            _stopEvent = null;
        }

        private void EnsureLifetimeJobLocked()
        {
            if (_lifetimeJob != null)
            {
                return;
            }

            string error;
            WorkerLifetimeJob job;
            // Failing to create the job does not block the start. _lifetimeJob stays null, so the
            // next start tries again.
            if (WorkerLifetimeJob.TryCreate(out job, out error))
            {
                _lifetimeJob = job;
                _lifetimeJobWarningLogged = false;
                return;
            }

            if (!_lifetimeJobWarningLogged)
            {
                _lifetimeJobWarningLogged = true;
                AutoBidShared.Logger.Warn("Worker kernel lifetime job could not be created; parent watchdog fallback will be used. Error=" + error);
            }
        }

        private void AssignLifetimeJobLocked(System.Diagnostics.Process process)
        {
            if (_lifetimeJob == null || process == null)
            {
                return;
            }

            string error;
            if (_lifetimeJob.TryAssign(process, out error))
            {
                return;
            }

            AutoBidShared.Logger.Warn("Worker could not be assigned to the kernel lifetime job; parent watchdog fallback will be used. Pid=" + SafeProcessId(process) + ", Error=" + error);
            // Dropping the job means the next EnsureLifetimeJobLocked creates a fresh one rather
            // than keeping one the worker is not in.
            CloseLifetimeJobLocked();
        }

        private void CloseLifetimeJobLocked()
        {
            if (_lifetimeJob == null)
            {
                return;
            }

            try { _lifetimeJob.Dispose(); } catch { }
            _lifetimeJob = null;
        }

        private bool TryTerminateWithLifetimeJob(System.Diagnostics.Process process)
        {
            bool hadLifetimeJob;

            // Never wait while holding _lockObject.
            lock (_lockObject)
            {
                // Only the job handle is released under the lock; the wait of up to 5 seconds
                // happens after the lock is left.
                hadLifetimeJob = _lifetimeJob != null;
                if (hadLifetimeJob)
                {
                    AutoBidShared.Logger.Warn("Closing Worker kernel lifetime job to enforce process termination. Pid=" + SafeProcessId(process));
                    CloseLifetimeJobLocked();
                }
            }

            if (!hadLifetimeJob)
            {
                return false;
            }

            try
            {
                // True for a null or already exited process; otherwise true only if the exit is
                // seen within 5 seconds of closing the job.
                return process == null || process.HasExited || process.WaitForExit(5000);
            }
            catch (System.Exception ex)
            {
                AutoBidShared.Logger.Warn("Failed while waiting for Worker lifetime-job termination. Pid=" + SafeProcessId(process) + ", Error=" + ex.Message);
                return false;
            }
        }

        private static int SafeProcessId(System.Diagnostics.Process process)
        {
            // Id throws for a process that never started or was disposed, so 0 is logged instead.
            try { return process == null ? 0 : process.Id; }
            catch { return 0; }
        }
    }
}
