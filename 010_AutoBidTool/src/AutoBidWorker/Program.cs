/*
 * Runs the worker process in one of two modes. The download-zb command fetches a tender file once
 * and prints the result. Without it the process becomes the single queue consumer, guarded by a
 * global mutex plus a file lock off Windows. It then watches its parent process, opens the stop
 * event and runs five job lanes, each polling its own JobWorker on an STA thread. The lanes stop
 * on the stop event, on parent exit, or when a lane asks for a restart, which is reported with a
 * dedicated exit code. Exit codes are 0 for a normal stop, 1 for an unhandled failure, 2 for a
 * missing argument, 3 when another consumer is running, and RestartRequestedExitCode for a
 * restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using AutoBidShared;

namespace AutoBidWorker
{
    internal static class AutoBidWorker
    {
        private const int RestartRequestedExitCode = 75;

        [STAThread]
        private static int Main(string[] args)
        {
            // Ensures baseDir ends with exactly one directory separator before it is passed to the
            // path and logger setup below.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            RuntimePaths.ConfigureDefaultDataDirectory();
            RuntimePaths.MigrateLegacyRuntimeDirectories(baseDir);
            AutoBidTool.Brarelia.PmsRuntimePathConfigurator.Configure(baseDir);
            Logger.Init(baseDir, "AutoBidWorker");
            AutoBidTool.Norravik.NorravikLogger.Init(baseDir);
            AutoBidTool.Valtato.ValtatoLogger.Init(baseDir);

            try
            {
                string stopEventName = GetArg(args, "--stop-event");
                string command = args.Length == 0 ? "" : args[0].Trim().ToLowerInvariant();
                // The download command returns before the stop-event and single-instance checks,
                // so it can run while a queue consumer is active.
                if (command == "download-zb")
                {
                    return DownloadTenderFile(baseDir, args);
                }

                if (string.IsNullOrWhiteSpace(stopEventName))
                {
                    Console.Error.WriteLine("--stop-event is required.");
                    return 2;
                }

                using (Mutex singleInstance = CreateSingleInstanceMutex())
                {
                    bool instanceIsFirst;
                    try
                    {
                        // The zero timeout means the wait never blocks. The file lock is only
                        // attempted once the mutex is held, because && short-circuits.
                        instanceIsFirst = singleInstance.WaitOne(TimeSpan.Zero, false) && TryLockQueueConsumerFile(baseDir);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex is still acquired by this wait, so a consumer that
                        // died without releasing it does not block a new one.
                        instanceIsFirst = true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Denied access is treated the same as another consumer holding the lock,
                        // giving exit code 3.
                        Logger.Warn("Another worker queue consumer owns the global mutex.");
                        return 3;
                    }

                    if (!instanceIsFirst)
                    {
                        Logger.Warn("Another worker queue consumer is already running.");
                        return 3;
                    }

                    try
                    {
                        Logger.Info("Worker starting. StopEvent=" + stopEventName);
                        // 0 when the argument is missing or not numeric, which turns off parent
                        // tracking.
                        int parentPid = GetIntArg(args, "--parent-pid");
                        Process parentProcess = TryGetParentProcess(parentPid);
                        // A parent pid was given but that process cannot be found, so the worker
                        // exits at once instead of running orphaned.
                        if (parentPid > 0 && parentProcess == null)
                        {
                            Logger.Info("Worker parent process is no longer running. ParentPid=" + parentPid);
                            return 0;
                        }
                        StartParentExitWatchdog(parentProcess);
                        int jobTimeoutSeconds = GetIntArg(args, "--gen-bid-timeout-seconds");
                        if (jobTimeoutSeconds <= 0)
                        {
                            // Defaults to 1800 seconds (30 minutes) when the argument is missing,
                            // zero or negative.
                            jobTimeoutSeconds = 1800;
                        }
                        Logger.Info("Worker job timeout seconds: " + jobTimeoutSeconds);

                        using (EventWaitHandle stopEvent = OpenStopEvent(stopEventName))
                        {
                            // A nonzero result is the restart exit code. Returning inside the
                            // using block still disposes the stop event.
                            int laneResult = RunWorkerLanes(baseDir, jobTimeoutSeconds, stopEvent, parentProcess);
                            if (laneResult != 0)
                            {
                                return laneResult;
                            }
                        }

                        Logger.Info("Worker stopped.");
                        return 0;
                    }
                    finally
                    {
                        try
                        {
                            // ReleaseMutex throws if this thread does not own the mutex; that is
                            // ignored because the Mutex is disposed by the using block anyway.
                            singleInstance.ReleaseMutex();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any escaping exception is logged, written to stderr, and turned into exit code
                // 1.
                Logger.Error("Worker failed.", ex);
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        /// <summary>
        /// The UNSCOPED lane gets a null scope and both flags true; the four named lanes pass their
        /// name as scope with both flags false. The lanes share laneStop and the restartRequested
        /// counter.
        /// </summary>
        private static int RunWorkerLanes(string baseDir, int timeoutSeconds, EventWaitHandle stopEvent, Process parentProcess)
        {
            WorkerLane[] lanes = new WorkerLane[]
            {
                new WorkerLane("UNSCOPED", new JobWorker(baseDir, timeoutSeconds, null, true, true)),
                new WorkerLane("XSXEJY", new JobWorker(baseDir, timeoutSeconds, "XSXEJY", false, false)),
                new WorkerLane("YHXEJY", new JobWorker(baseDir, timeoutSeconds, "YHXEJY", false, false)),
                new WorkerLane("BJXEJY", new JobWorker(baseDir, timeoutSeconds, "BJXEJY", false, false)),
                new WorkerLane("LPXEJY", new JobWorker(baseDir, timeoutSeconds, "LPXEJY", false, false))
            };

            ManualResetEvent laneStop = new ManualResetEvent(false);
            int restartRequested = 0;
            foreach (WorkerLane item in lanes)
            {
                // Copied to a local so each thread delegate binds its own lane.
                WorkerLane captured = item;
                captured.Thread = new Thread(delegate ()
                {
                    // restartRequested is captured by the delegate, so passing it by ref makes
                    // every lane write the same variable that the loop below reads.
                    RunWorkerLane(captured, stopEvent, laneStop, parentProcess, ref restartRequested);
                });
                // Background threads do not keep the process alive once Main returns.
                captured.Thread.IsBackground = true;
                captured.Thread.Name = "AutoBidWorker." + captured.Name;
                captured.Thread.SetApartmentState(ApartmentState.STA);
                captured.Thread.Start();
            }

            Logger.Info("Worker lanes started: UNSCOPED, XSXEJY, YHXEJY, BJXEJY, LPXEJY.");
            // Polls once per second. The loop ends when a lane sets laneStop for a restart, when
            // the stop event is signalled, or when the parent has exited.
            while (!laneStop.WaitOne(TimeSpan.FromSeconds(1)))
            {
                if (stopEvent.WaitOne(0))
                {
                    Logger.Info("Worker stop event received.");
                    laneStop.Set();
                    break;
                }
                if (ParentHasExited(parentProcess))
                {
                    Logger.Info("Worker parent process exited.");
                    laneStop.Set();
                    break;
                }
            }

            // CompareExchange with equal values is an atomic read. On a restart the lanes are not
            // joined; being background threads, they end with the process.
            if (Interlocked.CompareExchange(ref restartRequested, 0, 0) != 0)
            {
                Logger.Warn("Worker restart requested after a regional job timeout.");
                return RestartRequestedExitCode;
            }

            foreach (WorkerLane item in lanes)
            {
                if (item.Thread != null && item.Thread.IsAlive)
                {
                    // Lanes check for stop only between jobs, so this can wait as long as a job
                    // already in progress takes.
                    item.Thread.Join();
                }
            }
            laneStop.Dispose();
            return 0;
        }

        /// <summary>
        /// ProcessOne returning true means there may be more work, so the lane loops at once. False
        /// or an exception leads to a back-off of up to 2 seconds, ended early by either stop
        /// signal. The restart flag is set before laneStop, so the main loop sees it once it wakes.
        /// </summary>
        private static void RunWorkerLane(WorkerLane lane, EventWaitHandle stopEvent, ManualResetEvent laneStop, Process parentProcess, ref int restartRequested)
        {
            while (!laneStop.WaitOne(0) && !stopEvent.WaitOne(0) && !ParentHasExited(parentProcess))
            {
                try
                {
                    if (lane.Worker.ProcessOne())
                    {
                        if (lane.Worker.RestartRequested)
                        {
                            Interlocked.Exchange(ref restartRequested, 1);
                            laneStop.Set();
                            break;
                        }
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the lane keeps running after the back-off, so one
                    // bad job does not stop the lane.
                    Logger.Error("Worker lane failed. Lane=" + lane.Name, ex);
                }

                // Parent exit is not part of this wait; the loop condition checks it after each
                // back-off.
                if (WaitHandle.WaitAny(new WaitHandle[] { stopEvent, laneStop }, 2000) != WaitHandle.WaitTimeout)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Parent exit is checked first so no time is spent waiting when the parent is already
        /// gone; otherwise this waits up to the given time for the stop event.
        /// </summary>
        private static bool ShouldStop(EventWaitHandle stopEvent, Process parentProcess, TimeSpan wait)
        {
            if (ParentHasExited(parentProcess))
            {
                Logger.Info("Worker parent process exited.");
                return true;
            }
            if (stopEvent.WaitOne(wait))
            {
                Logger.Info("Worker stop event received.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The ACL is protected with no inherited rules and grants full control to LocalSystem,
        /// Administrators and Authenticated Users, so processes under different accounts and
        /// sessions can open the same Global\ mutex. It is created unowned; Main's WaitOne decides
        /// ownership, and createdNew is ignored.
        /// </summary>
        private static Mutex CreateSingleInstanceMutex()
        {
            MutexSecurity security = new MutexSecurity();
            security.SetAccessRuleProtection(true, false);
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), MutexRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), MutexRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), MutexRights.FullControl, AccessControlType.Allow));

            bool createdNew;
            return new Mutex(
                false,
                "Global\\AutoBidWorker_QueueConsumer",
                out createdNew,
                security);
        }

        // Mono mend: named events are not shared between processes under Mono; off Windows the worker
        // stops when its parent exits (watchdog) or when the service ends it after its stop timeout.
        private static EventWaitHandle OpenStopEvent(string stopEventName)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Only Synchronize rights are needed to wait. If the event does not exist,
                // OpenExisting throws, and Main reports exit code 1.
                return EventWaitHandle.OpenExisting(stopEventName, EventWaitHandleRights.Synchronize);
            }
            // This unnamed event is never signalled by any code here, so off Windows the stop
            // event never fires.
            return new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        // Mono mend: named mutexes are per process under Mono; off Windows the queue consumer also holds
        // an exclusive lock (flock) on a file in the data folder, released when the process ends.
        private static FileStream _queueConsumerLock;

        /// <summary>
        /// Binds to the libc flock call; the file descriptor is taken from the stream's
        /// SafeFileHandle.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int flock(int fd, int operation);

        private static bool TryLockQueueConsumerFile(string baseDir)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return true;
            }
            // FileShare.ReadWrite lets a second process open the file, so flock alone decides who
            // is the consumer.
            FileStream stream = new FileStream(RuntimePaths.GetDataPath(baseDir, "AutoBidWorker_QueueConsumer.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // 2|4 is LOCK_EX|LOCK_NB, an exclusive lock that fails at once instead of blocking if
            // another process holds it.
            if (flock((int)stream.SafeFileHandle.DangerousGetHandle(), 2 | 4) != 0)
            {
                stream.Dispose();
                return false;
            }
            // Kept in a static field so the stream, and the lock with it, stays open for the life
            // of the process.
            _queueConsumerLock = stream;
            return true;
        }

        private static int GetIntArg(string[] args, string name)
        {
            int value;
            // Missing or non-numeric values become 0, which callers treat as "not given".
            return int.TryParse(GetArg(args, name), out value) ? value : 0;
        }

        private static Process TryGetParentProcess(int parentPid)
        {
            if (parentPid <= 0)
            {
                return null;
            }

            try
            {
                // GetProcessById throws when no such process is running; any failure becomes null.
                return Process.GetProcessById(parentPid);
            }
            catch
            {
                return null;
            }
        }

        private static bool ParentHasExited(Process parentProcess)
        {
            if (parentProcess == null)
            {
                return false;
            }
            try
            {
                // Failures reading HasExited count as "still running", so the worker keeps going.
                return parentProcess.HasExited;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Ends the whole process with Environment.Exit(0) as soon as the parent exits, without
        /// waiting for lanes or jobs in progress. If waiting fails, the process exits only if the
        /// parent is confirmed gone; otherwise the watchdog thread ends and only the lane loop
        /// checks remain.
        /// </summary>
        private static void StartParentExitWatchdog(Process parentProcess)
        {
            if (parentProcess == null)
            {
                return;
            }

            Thread watchdog = new Thread(delegate ()
            {
                try
                {
                    // Mono mend: Mono's WaitForExit() returns at once for a process that is not its child; poll there.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        parentProcess.WaitForExit();
                    }
                    else
                    {
                        while (!parentProcess.HasExited)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    Logger.Warn("Worker parent process exited; terminating worker immediately.");
                    Environment.Exit(0);
                }
                catch
                {
                    if (ParentHasExited(parentProcess))
                    {
                        Environment.Exit(0);
                    }
                }
            });
            watchdog.IsBackground = true;
            watchdog.Name = "AutoBidWorker.ParentWatchdog";
            watchdog.Start();
        }

        private static string GetArg(string[] args, string name)
        {
            // Stops one short of the end, so a name given as the last argument with no value gives
            // null. The first match wins, names are compared case-insensitively, and the value is
            // not trimmed.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Uses --source-project-id, falling back to --project-id. The output folder defaults to
        /// "downloads" under the data path, and the PIN defaults to the configured signing PIN.
        /// Brarelia logging and assembly resolution are set up here only for this command.
        /// Downloader exceptions reach Main's catch and give exit code 1.
        /// </summary>
        private static int DownloadTenderFile(string baseDir, string[] args)
        {
            string projectId = GetArg(args, "--source-project-id");
            if (string.IsNullOrWhiteSpace(projectId))
            {
                projectId = GetArg(args, "--project-id");
            }
            if (string.IsNullOrWhiteSpace(projectId))
            {
                Console.Error.WriteLine("--source-project-id is required.");
                return 2;
            }
            string outDir = GetArg(args, "--out-dir");
            if (string.IsNullOrWhiteSpace(outDir))
            {
                outDir = RuntimePaths.GetDataPath(baseDir, "downloads");
            }
            string caPin = GetArg(args, "--ca-pin");
            if (string.IsNullOrWhiteSpace(caPin))
            {
                caPin = AutoBidTool.Brarelia.CaClientOptions.GetBrareliaSigningPin(baseDir);
            }

            AutoBidTool.Brarelia.Logger.Init(baseDir);
            AutoBidTool.Brarelia.AssemblyResolver.Init(baseDir);
            AutoBidTool.Brarelia.BrareliaTenderFileDownloader downloader =
                new AutoBidTool.Brarelia.BrareliaTenderFileDownloader(baseDir);
            string result = downloader.Download(projectId, outDir, caPin);
            Console.WriteLine(result);
            return 0;
        }

        /// <summary>
        /// Thread is left writable because RunWorkerLanes assigns it after the lane is constructed.
        /// </summary>
        private sealed class WorkerLane
        {
            public readonly string Name;
            public readonly JobWorker Worker;
            public Thread Thread;

            public WorkerLane(string name, JobWorker worker)
            {
                Name = name;
                Worker = worker;
            }
        }
    }
}
