/*
 * Keeps one launcher running per session and lets a second run with "--exit" stop every running
 * copy. Main either takes the exit path or claims a named mutex and runs the WinForms message loop
 * on LauncherApplicationContext. If another instance already holds the mutex, Main returns 0
 * without showing anything. The stop signal is a manual-reset named event built by
 * CreateOrOpenGlobalExitEvent. Where ExitEventIsProcessLocal is true, a pipe listener sets that
 * event instead, and the exit path connects to that pipe. Other launcher copies are found by
 * matching the process name and leaving out the current process ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace AutoBidLauncher
{
    internal static class Program
    {
        /// <summary>
        /// The Local\ prefix puts the mutex in the session namespace, so each logon session can run
        /// its own single launcher.
        /// </summary>
        internal const string SingleInstanceMutexName = @"Local\AutoBid.Launcher.SingleInstance.v1";

        /// <summary>
        /// The Global\ prefix puts the event in the machine-wide namespace, so an exit request made
        /// from one session can open it by name from another session.
        /// </summary>
        internal const string GlobalExitEventName = @"Global\AutoBid.Launcher.Exit.v1";

        [STAThread]
        private static int Main(string[] args)
        {
            // The exit path never touches the mutex, so it still works while a launcher is
            // running. Its return value becomes the process exit code.
            if (HasExitArgument(args))
            {
                return SignalAllLaunchersAndWait();
            }

            bool ownsMutex = false;
            Mutex mutex = null;
            try
            {
                // With initiallyOwned true, ownsMutex reports whether this call got ownership. A
                // second launcher gets false and quits quietly with exit code 0.
                mutex = new Mutex(true, SingleInstanceMutexName, out ownsMutex);
                if (!ownsMutex)
                {
                    return 0;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                using (LauncherApplicationContext launcherContext = new LauncherApplicationContext())
                {
                    Application.Run(launcherContext);
                }

                return 0;
            }
            finally
            {
                if (mutex != null)
                {
                    // The mutex is released only when it is owned. The ApplicationException is
                    // swallowed so that Close still runs.
                    if (ownsMutex)
                    {
                        try
                        {
                            mutex.ReleaseMutex();
                        }
                        catch (ApplicationException)
                        {
                        }
                    }
                    mutex.Close();
                }
            }
        }

        /// <summary>Creates the global exit event with an explicit ACL so authenticated users can later OpenExisting it.</summary>
        internal static EventWaitHandle CreateOrOpenGlobalExitEvent()
        {
            try
            {
                bool created;
                EventWaitHandleSecurity security = new EventWaitHandleSecurity();
                // Turns off inheritance and drops inherited rules, so the event carries only the
                // entries added below.
                security.SetAccessRuleProtection(true, false);
                SecurityIdentifier authenticatedUsers = new SecurityIdentifier(
                    WellKnownSidType.AuthenticatedUserSid,
                    null);
                // Authenticated users get only Synchronize, which lets them wait on the event but
                // not set it. Setting needs Modify, which is granted to the current user,
                // LocalSystem and Administrators.
                security.AddAccessRule(new EventWaitHandleAccessRule(
                    authenticatedUsers,
                    EventWaitHandleRights.Synchronize,
                    AccessControlType.Allow));
                try
                {
                    using (WindowsIdentity current = WindowsIdentity.GetCurrent())
                    {
                        if (current.User != null)
                        {
                            security.AddAccessRule(new EventWaitHandleAccessRule(
                                current.User,
                                EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                                AccessControlType.Allow));
                        }
                    }
                }
                catch (NotImplementedException)
                {
                    // Mono has no WindowsIdentity.User: the current user's entry is left out there.
                }
                security.AddAccessRule(new EventWaitHandleAccessRule(
                    new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                    EventWaitHandleRights.FullControl,
                    AccessControlType.Allow));
                security.AddAccessRule(new EventWaitHandleAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                    EventWaitHandleRights.FullControl,
                    AccessControlType.Allow));
                // Manual reset keeps the event signalled once it is set, so every launcher waiting
                // on it wakes, not just one.
                EventWaitHandle exitEvent = new EventWaitHandle(
                    false,
                    EventResetMode.ManualReset,
                    GlobalExitEventName,
                    out created,
                    security);
                ListenForExitPipe(exitEvent);
                return exitEvent;
            }
            catch (UnauthorizedAccessException)
            {
                // When creation with this security is refused, the existing event is opened with
                // Synchronize only. This process can then wait on it but not set it, and no pipe
                // listener is started. If no event exists, WaitHandleCannotBeOpenedException
                // reaches the caller.
                return EventWaitHandle.OpenExisting(
                    GlobalExitEventName,
                    EventWaitHandleRights.Synchronize);
            }
        }

        /// <summary>
        /// Matches "--exit" anywhere in the arguments, ignoring case, so "--EXIT" also counts. Null
        /// arguments give false.
        /// </summary>
        private static bool HasExitArgument(string[] args)
        {
            if (args == null)
            {
                return false;
            }

            for (int index = 0; index < args.Length; index++)
            {
                if (string.Equals(args[index], "--exit", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Signals the exit event, then waits a bounded time for other launcher processes to exit.</summary>
        private static int SignalAllLaunchersAndWait()
        {
            // Works in two phases: up to 5 s to deliver the signal, then up to 30 s waiting for
            // other launchers to leave. Returns 0 when none remain, 1 when access to the event is
            // denied, and 2 when others are still running after the deadlines.
            int currentPid = Process.GetCurrentProcess().Id;
            Stopwatch attachStopwatch = Stopwatch.StartNew();
            bool signaled = false;
            while (attachStopwatch.ElapsedMilliseconds < 5000)
            {
                try
                {
                    if (ExitEventIsProcessLocal)
                    {
                        // A failed pipe connection is turned into the same exception as a missing
                        // event, so both paths share the retry logic below.
                        if (!TrySignalExitPipe())
                        {
                            throw new WaitHandleCannotBeOpenedException();
                        }
                        signaled = true;
                        break;
                    }
                    using (EventWaitHandle exitEvent = EventWaitHandle.OpenExisting(
                        GlobalExitEventName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize))
                    {
                        // Setting the manual-reset event wakes every launcher that waits on it at
                        // once.
                        exitEvent.Set();
                        signaled = true;
                        break;
                    }
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    // If the event is missing and no other launcher runs, there is nothing to
                    // stop, so this counts as success. Otherwise it retries every 100 ms until the
                    // 5 s deadline.
                    if (CountOtherLauncherProcesses(currentPid) == 0)
                    {
                        return 0;
                    }
                    Thread.Sleep(100);
                }
                catch (UnauthorizedAccessException)
                {
                    return 1;
                }
            }

            // The deadline passed without the signal being delivered, so the result depends only
            // on whether other copies are still running.
            if (!signaled)
            {
                return CountOtherLauncherProcesses(currentPid) == 0 ? 0 : 2;
            }

            Stopwatch waitStopwatch = Stopwatch.StartNew();
            while (waitStopwatch.ElapsedMilliseconds < 30000)
            {
                // The list is queried again on each pass, and each returned Process is disposed
                // after its wait.
                IList<Process> remaining = FindOtherLauncherProcesses(currentPid);
                if (remaining.Count == 0)
                {
                    return 0;
                }

                for (int index = 0; index < remaining.Count; index++)
                {
                    using (Process process = remaining[index])
                    {
                        try
                        {
                            // Waiting 250 ms per process bounds each pass. For example, three
                            // remaining processes cost up to about 750 ms before the next query.
                            // Processes that have vanished or cannot be inspected are skipped.
                            process.WaitForExit(250);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                        }
                    }
                }
            }

            return CountOtherLauncherProcesses(currentPid) == 0 ? 0 : 2;
        }

        // Mono mend: named events are not shared between processes under Mono, so there the exit
        // signal of --exit reaches the running launcher over a local pipe that sets its exit event.
        private const string ExitPipeName = "AutoBid.Launcher.Exit.v1";

        private static bool ExitEventIsProcessLocal
        {
            // True on every platform other than the Windows NT family.
            get { return Environment.OSVersion.Platform != PlatformID.Win32NT; }
        }

        private static void ListenForExitPipe(EventWaitHandle exitEvent)
        {
            if (!ExitEventIsProcessLocal)
            {
                return;
            }
            // Serves a single connection. Any client that connects sets the event, and no data is
            // read. The thread then ends and no new listener is created, so only the first request
            // is heard.
            Thread listener = new Thread(delegate()
            {
                try
                {
                    // With maxNumberOfServerInstances set to 1, only one server of this name can
                    // exist. IOException or ObjectDisposedException end the thread silently.
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(ExitPipeName, PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();
                        exitEvent.Set();
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            });
            // A background thread, so a listener still waiting does not keep the process alive at
            // shutdown.
            listener.IsBackground = true;
            listener.Start();
        }

        private static bool TrySignalExitPipe()
        {
            try
            {
                // Connecting is the whole signal and nothing is written. A 500 ms timeout or an
                // IOException gives false.
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", ExitPipeName, PipeDirection.InOut))
                {
                    pipe.Connect(500);
                    return true;
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps only the count and disposes every Process that was returned.
        /// </summary>
        private static int CountOtherLauncherProcesses(int currentProcessId)
        {
            IList<Process> processes = FindOtherLauncherProcesses(currentProcessId);
            int count = processes.Count;
            for (int index = 0; index < processes.Count; index++)
            {
                processes[index].Dispose();
            }
            return count;
        }

        /// <summary>
        /// The caller owns the returned Process objects and must dispose them. This process,
        /// processes that have already exited, and processes whose state throws on access are
        /// disposed here and left out. As a result, copies that cannot be inspected are not
        /// counted.
        /// </summary>
        private static IList<Process> FindOtherLauncherProcesses(int currentProcessId)
        {
            List<Process> result = new List<Process>();
            using (Process current = Process.GetCurrentProcess())
            {
                string processName = current.ProcessName;
                Process[] processes = Process.GetProcessesByName(processName);
                for (int index = 0; index < processes.Length; index++)
                {
                    Process process = processes[index];
                    try
                    {
                        if (process.Id != currentProcessId && !process.HasExited)
                        {
                            result.Add(process);
                            continue;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                    process.Dispose();
                }
            }
            return result;
        }
    }
}
