// Stand-in for the local CA agent program (TGCtrlApi): serves https://127.0.0.1:7688/TGCtrlApi (and localhost)
// and the iWeb CA port https://127.0.0.1:21345 with the soft test key until Enter is pressed or the process is ended.
// Usage: TgCtrlAgent.exe [--port N] [--iweb-port N]
using System;
using System.Threading;

namespace CaStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = TgCtrlAgent.DefaultPort, iwebPort = TgCtrlAgent.DefaultIWebPort;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--iweb-port") iwebPort = int.Parse(args[i + 1]);
            }
            using (TgCtrlAgent.Start(port))
            using (TgCtrlAgent.StartIWeb(iwebPort))
            {
                Console.WriteLine("TGCtrlApi stand-in listening on https://127.0.0.1:" + port + "/TGCtrlApi, iWeb on https://127.0.0.1:" + iwebPort + " (certificate " + TestKey.Open().Serial + ")");
                if (Console.IsInputRedirected) Thread.Sleep(Timeout.Infinite);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
