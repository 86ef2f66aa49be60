using System;
using System.Threading;

namespace AutoBidShared.Concurrency
{
    /// <summary>
    /// One CA key session at a time on this machine: every process that talks to a CA
    /// key (worker, CLIs, COM hosts) runs that work under this machine-wide mutex.
    /// </summary>
    public static class GlobalCaMutex
    {
        public const string MutexName = "Global\\AutoBid.CaDevice.v1";
        private static readonly TimeSpan WaitNoticeInterval = TimeSpan.FromSeconds(30);

        public static T Execute<T>(string operation, Action<string> info, Action<string> warn, Func<T> action)
        {
            if (action == null) throw new ArgumentNullException("action");
            using (var mutex = new Mutex(false, MutexName))
            {
                bool owned = false;
                try
                {
                    try
                    {
                        owned = mutex.WaitOne(0);
                        if (!owned && info != null) info("Waiting for the CA device lock. Operation=" + operation);
                        while (!owned)
                        {
                            owned = mutex.WaitOne(WaitNoticeInterval);
                            if (!owned && warn != null) warn("Still waiting for the CA device lock. Operation=" + operation);
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        owned = true;
                        if (warn != null) warn("The CA device lock was abandoned by another process; taking it over. Operation=" + operation);
                    }
                    return action();
                }
                finally
                {
                    if (owned) mutex.ReleaseMutex();
                }
            }
        }
    }
}
