using System;
using System.ServiceProcess;

namespace AutoBidService
{
    internal static class Program
    {
        /// <summary>
        /// Runs as the Windows service (or under Mono's mono-service). With --console it runs
        /// in the foreground until Enter, end of input or Ctrl+C.
        /// </summary>
        private static int Main(string[] args)
        {
            if (Array.IndexOf(args ?? new string[0], "--console") < 0)
            {
                ServiceBase.Run(new ServiceBase[] { new AutoBidServiceHost() });
                return 0;
            }

            var host = new AutoBidServiceHost();
            var stop = new System.Threading.ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Set();
            };
            host.StartCore();
            Console.WriteLine(AutoBidServiceHost.Name + " is running. Press Enter to stop.");
            var reader = new System.Threading.Thread(delegate()
            {
                try { Console.In.ReadLine(); } catch { }
                stop.Set();
            });
            reader.IsBackground = true;
            reader.Start();
            stop.WaitOne();
            host.StopCore();
            return 0;
        }
    }
}
