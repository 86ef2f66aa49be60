/*
 * Appends timestamped, level-tagged lines to one UTF-8 file per day in the data folder's logs
 * directory. Until Init has set that directory, LogFilePath returns an empty string and every
 * write is silently dropped. Each message, and any exception text, goes through Sanitize first.
 * One lock guards both the directory field and the file appends, so concurrent writers never mix
 * their output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AutoBidTool.Valtato
{
    /// <summary>Daily trace log in the runtime data folder with secret values redacted.</summary>
    internal static class ValtatoLogger
    {
        static readonly object LockObject = new object();
        /// <summary>
        /// Group 1 is the key and group 2 the separator. An authorization value may take one extra
        /// space-separated word, such as a scheme and a token. A cookie value runs across
        /// semicolon-joined pairs. Any other value stops at whitespace, a comma, a semicolon, a
        /// pipe or an ampersand.
        /// </summary>
        static readonly Regex SecretAssignment = new Regex(@"(?i)(pin|password|passwd|cookie|csrf(?:token)?|repeat(?:token)?|authorization|sign_cert|exchange_cert|decodeKey)\s*([:=])\s*((?<=authorization\s*[:=]\s*)[^\s,;|&]+(?:\s+[^\s,;|&]+)?|(?<=cookie\s*[:=]\s*)[^\s,;|&]+(?:\s*;\s*[^\s,;|&]+)*|[^\s,;|&]+)", RegexOptions.CultureInvariant);

        static string _logDirectory;

        internal static void Init(string baseDir)
        {
            string logDir = AutoBidShared.RuntimePaths.GetDataPath(baseDir, "logs");
            if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
            lock (LockObject) { _logDirectory = logDir; }
        }

        internal static void Info(string message) { Write("INFO", message, null); }
        internal static void Warn(string message) { Write("WARN", message, null); }
        internal static void Error(string message) { Write("ERROR", message, null); }
        internal static void Error(string message, Exception exception) { Write("ERROR", message, exception); }

        internal static string LogFilePath(DateTime timestamp)
        {
            lock (LockObject)
            {
                return string.IsNullOrWhiteSpace(_logDirectory) ? string.Empty : Path.Combine(_logDirectory, "AutoBidToolValtato_" + timestamp.ToString("yyyyMMdd") + ".log");
            }
        }

        internal static string SafeEndpoint(Uri uri)
        {
            return uri == null ? string.Empty : uri.GetLeftPart(UriPartial.Authority) + uri.AbsolutePath;
        }

        internal static string KeyNames(IDictionary<string, string> values)
        {
            return values == null || values.Count == 0 ? "-" : string.Join(",", values.Keys.Where(key => !string.IsNullOrWhiteSpace(key)).OrderBy(key => key, StringComparer.OrdinalIgnoreCase));
        }

        internal static string MaskIdentifier(string value)
        {
            string text = (value ?? string.Empty).Trim();
            // A value of six characters or fewer becomes asterisks of the same length; a longer
            // one keeps three characters at each end, so ABCDEFGH gives ABC...FGH.
            return text.Length <= 6 ? new string('*', text.Length) : text.Substring(0, 3) + "..." + text.Substring(text.Length - 3);
        }

        internal static string Sanitize(string value)
        {
            // Line breaks are flattened first, so one message always stays on one log line.
            string text = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
            // Keeps the key and the separator and replaces only the value, so "pin=1234" becomes
            // "pin=[REDACTED]".
            return SecretAssignment.Replace(text, match => match.Groups[1].Value + match.Groups[2].Value + "[REDACTED]");
        }

        static void Write(string level, string message, Exception exception)
        {
            string file = LogFilePath(DateTime.Now);
            if (string.IsNullOrWhiteSpace(file)) return;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + Sanitize(message);
            lock (LockObject)
            {
                try
                {
                    File.AppendAllText(file, line + Environment.NewLine, new UTF8Encoding(false));
                    // The exception text is sanitized as well, because messages inside it can
                    // carry secrets too.
                    if (exception != null) File.AppendAllText(file, Sanitize(exception.ToString()) + Environment.NewLine, new UTF8Encoding(false));
                }
                catch
                {
                    // diagnostics are best-effort only
                }
            }
        }
    }
}
