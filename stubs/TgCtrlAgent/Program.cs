// Stand-in for the local CA agent program (TGCtrlApi): serves https://127.0.0.1:7688/TGCtrlApi (and localhost)
// with the soft test key until Enter is pressed or the process is ended. Usage: TgCtrlAgent.exe [--port N]
using System;
using System.Threading;

namespace CaStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = TgCtrlAgent.DefaultPort;
            if (args.Length == 2 && args[0] == "--port") port = int.Parse(args[1]);
            using (TgCtrlAgent.Start(port))
            {
                Console.WriteLine("TGCtrlApi stand-in listening on https://127.0.0.1:" + port + "/TGCtrlApi (certificate " + TestKey.Open().Serial + ")");
                if (Console.IsInputRedirected) Thread.Sleep(Timeout.Infinite);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
