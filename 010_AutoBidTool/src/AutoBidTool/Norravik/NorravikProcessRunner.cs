using System.Collections.Generic;
using AutoBidTool.Selsarix;

namespace AutoBidTool.Norravik
{
    /// <summary>Runs a local CA host process (appends --parent-pid, returns stdout, throws on a non-zero exit or timeout): the runner of 010/Selsarix.</summary>
    internal static class NorravikProcessRunner
    {
        internal static string Run(string executable, string arguments, string workingDirectory, int timeoutMilliseconds, IDictionary<string, string> environment)
        {
            return SelsarixProcessRunner.Run(executable, arguments, workingDirectory, timeoutMilliseconds, environment);
        }

        internal static string Quote(string value)
        {
            return SelsarixProcessRunner.Quote(value);
        }
    }
}
