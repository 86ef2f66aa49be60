using System;
using System.Diagnostics;
using System.IO;

namespace AutoBid.Tests
{
    internal sealed class ExeResult
    {
        public int ExitCode;
        public string Output;
        public string Error;
    }

    internal static class TestPaths
    {
        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "AutoBid.slnx")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return dir;
            }
        }

        public static string ProductDir => Path.Combine(RepoRoot, "out");

        public static string NewTempDir(string prefix)
        {
            string dir = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a product exe as its user would: under mono where the OS is not Windows.</summary>
        public static ExeResult RunExe(string exe, string arguments, int timeoutMs, string workingDirectory = null)
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var psi = new ProcessStartInfo(windows ? exe : "mono", windows ? arguments : "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory ?? Path.GetDirectoryName(exe)
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs))
                {
                    try { p.Kill(); } catch { }
                    throw new TimeoutException(exe + " " + arguments);
                }
                p.WaitForExit();
                return new ExeResult { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }
    }
}
