/*
 * Polls a parent process every 500 ms on a background thread and ends this process with exit code
 * 72 once the parent has exited, after writing a marker line with the parent PID to standard
 * error. Dispose stops the polling and then releases both handles.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace AutoBidTgComHost
{
    internal sealed class ParentProcessMonitor : IDisposable
    {
        private readonly Process _parent;
        private readonly Thread _thread;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);

        public ParentProcessMonitor(int parentPid)
        {
            // Watching its own PID could never observe an exit, so it is rejected.
            if (parentPid == Process.GetCurrentProcess().Id)
                throw new ArgumentException("The parent PID cannot be the COM Host PID.", "parentPid");

            try
            {
                _parent = Process.GetProcessById(parentPid);
                if (_parent.HasExited)
                    throw new InvalidOperationException("The parent process has already exited.");
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Unable to monitor parent process " + parentPid + ".", ex);
            }

            _thread = new Thread(Watch)
            {
                IsBackground = true,
                Name = "TgComHost.ParentMonitor"
            };
            _thread.Start();
        }

        private void Watch()
        {
            // WaitOne returns true only after Dispose sets the event; each timeout runs one more
            // check.
            while (!_stop.WaitOne(500))
            {
                try
                {
                    // If HasExited throws, the empty catch falls through, so an unreadable parent
                    // counts as exited.
                    if (!_parent.HasExited)
                        continue;
                }
                catch
                {
                }

                Console.Error.WriteLine("TG_COM_HOST_PARENT_EXITED|" + _parent.Id);
                Environment.Exit(72);
            }
        }

        public void Dispose()
        {
            _stop.Set();
            // Joining the current thread would wait on itself for the whole timeout.
            if (!ReferenceEquals(Thread.CurrentThread, _thread))
                _thread.Join(2000);

            _parent.Dispose();
            _stop.Dispose();
        }
    }
}
