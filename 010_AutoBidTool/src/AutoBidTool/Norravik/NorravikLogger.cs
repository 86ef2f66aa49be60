/*
 * Appends sanitized log lines to one file per day inside a logs directory that Init resolves and
 * creates. Until Init has run there is no path, so every write is skipped without an error.
 * Messages pass through a redaction regex that masks values after credential-like keys, and helper
 * methods give loggable forms of URLs, dictionary keys and identifiers. A single lock guards the
 * directory field and serializes file appends, and I/O failures while appending are swallowed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AutoBidTool.Norravik
{
    internal static class NorravikLogger
    {
        private static readonly object LockObject = new object();
        private static string _logDirectory;
        /// <summary>
        /// Case-insensitive match of a secret key, then : or =, then the value up to a space,
        /// comma, semicolon, pipe or ampersand. Authorization values may take one more
        /// space-separated token, and cookie values continue across ;-separated pairs, so
        /// "Authorization: Bearer xyz" loses both words. The replacement keeps the key and
        /// separator and writes [REDACTED].
        /// </summary>
        private static readonly Regex SecretAssignment = new Regex(
            @"(?i)(pin|password|passwd|cookie|csrf(?:token)?|repeat(?:token)?|authorization|sign_cert|exchange_cert)\s*([:=])\s*((?<=authorization\s*[:=]\s*)[^\s,;|&]+(?:\s+[^\s,;|&]+)?|(?<=cookie\s*[:=]\s*)[^\s,;|&]+(?:\s*;\s*[^\s,;|&]+)*|[^\s,;|&]+)",
            RegexOptions.CultureInvariant);

        public static void Init(string baseDir)
        {
            string directory = AutoBidShared.RuntimePaths.GetDataPath(baseDir, "logs");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            lock (LockObject)
            {
                _logDirectory = directory;
            }
        }

        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        public static void Warn(string message)
        {
            Write("WARN", message, null);
        }

        public static void Error(string message)
        {
            Write("ERROR", message, null);
        }

        public static void Error(string message, System.Exception exception)
        {
            Write("ERROR", message, exception);
        }

        internal static string LogFilePath(DateTime timestamp)
        {
            lock (LockObject)
            {
                return string.IsNullOrWhiteSpace(_logDirectory)
                    ? string.Empty
                    : Path.Combine(_logDirectory, "AutoBidToolNorravik_" + timestamp.ToString("yyyyMMdd") + ".log");
            }
        }

        /// <summary>
        /// Drops the query string and fragment and keeps scheme, authority and path.
        /// </summary>
        internal static string SafeEndpoint(Uri uri)
        {
            return uri == null ? string.Empty : uri.GetLeftPart(UriPartial.Authority) + uri.AbsolutePath;
        }

        internal static string KeyNames(System.Collections.Generic.IDictionary<string, string> values)
        {
            return values == null || values.Count == 0
                ? "-"
                : string.Join(",", values.Keys.Where(key => !string.IsNullOrWhiteSpace(key)).OrderBy(key => key, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Identifiers of six characters or fewer become all asterisks; longer ones keep three
        /// characters at each end, so ABCDEFGHIJ becomes ABC...HIJ.
        /// </summary>
        internal static string MaskIdentifier(string value)
        {
            string text = (value ?? string.Empty).Trim();
            if (text.Length <= 6)
            {
                return new string('*', text.Length);
            }
            return text.Substring(0, 3) + "..." + text.Substring(text.Length - 3);
        }

        internal static string Sanitize(string value)
        {
            string text = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
            return SecretAssignment.Replace(text, match => match.Groups[1].Value + match.Groups[2].Value + "[REDACTED]");
        }

        private static void Write(string level, string message, System.Exception exception)
        {
            string path = LogFilePath(DateTime.Now);
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + Sanitize(message);
            lock (LockObject)
            {
                try
                {
                    File.AppendAllText(path, line + Environment.NewLine, new UTF8Encoding(false));
                    if (exception != null)
                    {
                        // Exception text is redacted with the same pattern but keeps its line
                        // breaks, unlike the single-line message.
                        string diagnostic = SecretAssignment.Replace(exception.ToString(), match =>
                            match.Groups[1].Value + match.Groups[2].Value + "[REDACTED]");
                        File.AppendAllText(path, diagnostic + Environment.NewLine, new UTF8Encoding(false));
                    }
                }
                catch
                {
                }
            }
        }
    }
}
