using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace AutoBidTool.Valtato
{
    /// <summary>Where the Valtato engine host is: AutoBidValtatoCli.exe in the product's Valtato runtime folder.</summary>
    internal static class ValtatoHostPath
    {
        internal static string Resolve(string baseDir)
        {
            string host = Path.Combine(baseDir ?? AppDomain.CurrentDomain.BaseDirectory, "Valtato", "AutoBidValtatoCli.exe");
            if (!File.Exists(host))
                throw new ValtatoException("host", "BJ_HOST_MISSING", "The Valtato engine host is missing: " + host);
            return host;
        }
    }

    /// <summary>Runs a helper process with a timeout; a non-zero exit is a failure carrying the helper's last output.</summary>
    internal static class ValtatoProcessRunner
    {
        internal static string Run(string executable, string arguments, string workingDirectory, int timeoutMilliseconds, IDictionary<string, string> environment)
        {
            if (!File.Exists(executable)) throw new FileNotFoundException("Valtato helper process not found.", executable);
            var start = new ProcessStartInfo
            {
                FileName = Path.GetFullPath(executable),
                Arguments = arguments ?? "",
                WorkingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? Path.GetDirectoryName(Path.GetFullPath(executable)) : Path.GetFullPath(workingDirectory),
                UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = new UTF8Encoding(false), StandardErrorEncoding = new UTF8Encoding(false)
            };
            // Mono mend: off Windows a managed .exe is started through mono.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && start.FileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                start.Arguments = Quote(start.FileName) + " " + start.Arguments;
                start.FileName = "mono";
            }
            if (environment != null)
                foreach (var item in environment) start.EnvironmentVariables[item.Key] = item.Value ?? "";
            var output = new StringBuilder();
            var error = new StringBuilder();
            using (var outputClosed = new ManualResetEvent(false))
            using (var errorClosed = new ManualResetEvent(false))
            using (var process = new Process { StartInfo = start })
            {
                process.OutputDataReceived += (sender, args) => { if (args.Data == null) outputClosed.Set(); else lock (output) output.AppendLine(args.Data); };
                process.ErrorDataReceived += (sender, args) => { if (args.Data == null) errorClosed.Set(); else lock (error) error.AppendLine(args.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(timeoutMilliseconds))
                {
                    try { process.Kill(); } catch { }
                    throw new TimeoutException("Valtato helper process timed out: " + Path.GetFileName(executable));
                }
                process.WaitForExit();
                outputClosed.WaitOne(TimeSpan.FromSeconds(2));
                errorClosed.WaitOne(TimeSpan.FromSeconds(2));
                if (process.ExitCode != 0)
                    throw new ValtatoException("host", "BJ_HOST_FAILED", "Valtato helper process failed with exit code " + process.ExitCode + ": " + Tail(error.ToString()));
                lock (output) return output.ToString();
            }
        }

        private static string Tail(string text)
        {
            text = ValtatoLogger.Sanitize((text ?? "").Trim());
            return text.Length > 1000 ? text.Substring(text.Length - 1000) : text;
        }

        /// <summary>One command-line argument quoted as the Selsarix folder's runner quotes it.</summary>
        internal static string Quote(string value)
        {
            return AutoBidTool.Selsarix.SelsarixProcessRunner.Quote(value);
        }
    }
}
