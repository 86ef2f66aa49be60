using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace AutoBidTool.Selsarix
{
    /// <summary>The Selsarix log (data folder logs/AutoBidToolSelsarix_yyyyMMdd.log) with secrets masked.</summary>
    internal static class SelsarixLogger
    {
        private static readonly object LockObject = new object();
        private static string _logDirectory;
        private static readonly Regex SecretAssignment = new Regex(
            @"(?i)(pin|password|passwd|capassword|cookie|csrf(?:token)?|repeat(?:token)?|authorization|sign_cert|exchange_cert|certB64|plainTextB64|sealData)\s*([:=])\s*((?<=authorization\s*[:=]\s*)[^\s,;|&]+(?:\s+[^\s,;|&]+)?|(?<=cookie\s*[:=]\s*)[^\s,;|&]+(?:\s*;\s*[^\s,;|&]+)*|[^\s,;|&]+)",
            RegexOptions.CultureInvariant);

        internal static void Init(string baseDir)
        {
            string directory = AutoBidShared.RuntimePaths.GetDataPath(baseDir, "logs");
            Directory.CreateDirectory(directory);
            lock (LockObject) _logDirectory = directory;
        }

        internal static void Info(string message) { Write("INFO", message, null); }
        internal static void Warn(string message) { Write("WARN", message, null); }
        internal static void Error(string message, Exception exception) { Write("ERROR", message, exception); }

        /// <summary>An identifier shown by its ends only.</summary>
        internal static string Mask(string value)
        {
            string text = (value ?? "").Trim();
            return text.Length <= 6 ? new string('*', text.Length) : text.Substring(0, 3) + "..." + text.Substring(text.Length - 3);
        }

        internal static string Sanitize(string value)
        {
            string text = (value ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            return SecretAssignment.Replace(text, match => match.Groups[1].Value + match.Groups[2].Value + "[REDACTED]");
        }

        private static void Write(string level, string message, Exception exception)
        {
            string directory;
            lock (LockObject) directory = _logDirectory;
            if (string.IsNullOrWhiteSpace(directory)) return;
            string path = Path.Combine(directory, "AutoBidToolSelsarix_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            var line = new StringBuilder(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + Sanitize(message) + Environment.NewLine);
            if (exception != null) line.Append(SecretAssignment.Replace(exception.ToString(), match => match.Groups[1].Value + match.Groups[2].Value + "[REDACTED]")).Append(Environment.NewLine);
            lock (LockObject)
            {
                try { File.AppendAllText(path, line.ToString(), new UTF8Encoding(false)); }
                catch { }
            }
        }
    }
}
