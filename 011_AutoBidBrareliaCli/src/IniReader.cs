using System;
using System.IO;
using System.Text;

namespace AutoBidBrareliaCli
{
    internal static class IniReader
    {
        /// <summary>
        /// Scans the file top to bottom and returns the first matching key. Section and key ignore
        /// case, and lines before any header belong to the section "". Returns null, after a
        /// warning, when the file is missing, and returns null when the key is absent.
        /// </summary>
        public static string ReadValue(string path, string section, string key)
        {
            if (!File.Exists(path))
            {
                Logger.Warn("INI not found: " + path);
                return null;
            }

            string currentSection = "";
            string[] allLines = File.ReadAllLines(path, Encoding.UTF8);
            foreach (string rawLine in allLines)
            {
                string line = rawLine.Trim();
                // Only whole-line comments are skipped, so a ';' after a value stays part of it.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                if (!string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                int split = line.IndexOf('=');
                if (split <= 0)
                {
                    continue;
                }

                string currentKey = line.Substring(0, split).Trim();
                if (string.Equals(currentKey, key, StringComparison.OrdinalIgnoreCase))
                {
                    // The value is trimmed, then every leading and trailing double quote is
                    // stripped, so key = "abc" gives abc.
                    return line.Substring(split + 1).Trim().Trim('"');
                }
            }

            return null;
        }
    }
}
