/*
 * Runs a local helper executable as a hidden child process and returns its standard output as
 * text. The path-based overload checks the file exists, builds the start info and appends the
 * current process id as "--parent-pid". It then hands off to the ProcessStartInfo overload, which
 * collects stdout and stderr asynchronously as UTF-8 and enforces the timeout. On timeout the
 * child is killed, and the exception reports the file name, process id, timeout and whether exit
 * was confirmed. A nonzero exit code throws with sanitized, truncated stderr; Quote escapes one
 * argument for the Windows command-line rules.
 */
namespace AutoBidTool.Selsarix
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    internal sealed class SelsarixProcessTimeoutException : TimeoutException
    {
        /// <summary>
        /// Only the executable's file name goes into the message, and a null executable becomes an
        /// empty string.
        /// </summary>
        internal SelsarixProcessTimeoutException(string executable, int processId, int timeoutMilliseconds, bool terminated)
            : base("临平本机辅助进程执行超时。" + "executable=" + Path.GetFileName(executable ?? "") + ", process_id=" + processId + ", timeout_ms=" + timeoutMilliseconds + ", terminated=" + terminated + "。")
        {
            Executable = executable ?? "";
            ProcessId = processId;
            TimeoutMilliseconds = timeoutMilliseconds;
            Terminated = terminated;
        }
        internal string Executable { get; private set; }
        internal int ProcessId { get; private set; }
        internal int TimeoutMilliseconds { get; private set; }
        internal bool Terminated { get; private set; }
    }

    internal static class SelsarixProcessRunner
    {
        internal static string Run(string executable, string arguments, string workingDirectory, int timeoutMilliseconds, IDictionary<string, string> environment = null)
        {
            if (!File.Exists(executable))
                throw new FileNotFoundException("临平本机 CA 辅助进程不存在。", executable);
            var start = new ProcessStartInfo
            {
                FileName = Path.GetFullPath(executable),
                Arguments = (arguments + " --parent-pid " + Process.GetCurrentProcess().Id).Trim(),
                WorkingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? Path.GetDirectoryName(Path.GetFullPath(executable)) : Path.GetFullPath(workingDirectory),
                UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = new UTF8Encoding(false), StandardErrorEncoding = new UTF8Encoding(false)
            };
            if (environment != null)
                foreach (var item in environment)
                    start.EnvironmentVariables[item.Key] = item.Value ?? "";
            return Run(start, timeoutMilliseconds);
        }

        internal static string Run(ProcessStartInfo start, int timeoutMilliseconds)
        {
            if (start == null) throw new ArgumentNullException("start");
            if (timeoutMilliseconds <= 0) throw new ArgumentOutOfRangeException("timeoutMilliseconds");
            var output = new StringBuilder();
            var error = new StringBuilder();
            using (var outputClosed = new ManualResetEvent(false))
            using (var errorClosed = new ManualResetEvent(false))
            using (var process = new Process { StartInfo = start })
            {
                process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs args)
                {
                    // A null Data value marks end of stream and releases the matching wait;
                    // appends are locked because callbacks arrive on other threads.
                    if (args.Data == null) { outputClosed.Set(); return; }
                    lock (output) output.AppendLine(args.Data);
                };
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs args)
                {
                    if (args.Data == null) { errorClosed.Set(); return; }
                    lock (error) error.AppendLine(args.Data);
                };
                if (!process.Start()) throw new InvalidOperationException("无法启动临平本机 CA 辅助进程。");
                // The id is read right after start so the timeout exception can still report it
                // after the kill.
                int processId = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(timeoutMilliseconds))
                {
                    bool terminated = Terminate(process);
                    // Each stream wait is capped at 2 seconds so a pipe that never closes cannot
                    // block the throw; any output gathered so far is discarded.
                    outputClosed.WaitOne(TimeSpan.FromSeconds(2));
                    errorClosed.WaitOne(TimeSpan.FromSeconds(2));
                    throw new SelsarixProcessTimeoutException(start.FileName, processId, timeoutMilliseconds, terminated);
                }
                // 异步输出回调必须在 WaitForExit 后排空；超时路径则由上方显式等待流关闭。
                process.WaitForExit();
                outputClosed.WaitOne(TimeSpan.FromSeconds(2));
                errorClosed.WaitOne(TimeSpan.FromSeconds(2));
                // On a nonzero exit, stdout is dropped and only stderr feeds the message.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("临平本机 CA 辅助进程执行失败，退出代码=" + process.ExitCode + Diagnostic(error.ToString()));
                lock (output) return output.ToString();
            }
        }

        /// <summary>
        /// Returns true when the process exits within 5 seconds of Kill; an
        /// InvalidOperationException counts as already gone (true), and any other failure returns
        /// false.
        /// </summary>
        private static bool Terminate(Process process)
        {
            try
            {
                if (!process.HasExited) process.Kill();
                return process.WaitForExit(5000);
            }
            catch (InvalidOperationException) { return true; }
            catch { return false; }
        }

        /// <summary>
        /// Sanitizes via SelsarixLogger, keeps at most 1000 characters plus "...", and yields just
        /// a full stop when nothing is left.
        /// </summary>
        private static string Diagnostic(string value)
        {
            value = SelsarixLogger.Sanitize(value);
            if (value.Length == 0) return "。";
            if (value.Length > 1000) value = value.Substring(0, 1000) + "...";
            return "，detail=" + value + "。";
        }

        /// <summary>
        /// Backslashes stay literal unless they precede a quote or the closing quote, where they
        /// are doubled. For example, C:\my dir\ becomes "C:\my dir\\", and say "hi" becomes "say
        /// \"hi\"".
        /// </summary>
        internal static string Quote(string value)
        {
            value = value ?? "";
            // A non-empty value with no whitespace or quote is returned unchanged, backslashes
            // included; an empty value becomes a pair of quotes.
            if (value.Length > 0 && value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0) return value;
            var sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\') { slashes++; continue; }
                if (ch == '"') { sb.Append('\\', slashes * 2 + 1).Append(ch); slashes = 0; continue; }
                sb.Append('\\', slashes).Append(ch); slashes = 0;
            }
            return sb.Append('\\', slashes * 2).Append('"').ToString();
        }
    }
}
