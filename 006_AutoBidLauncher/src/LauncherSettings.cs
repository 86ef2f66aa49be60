/*
 * Builds the address of the registration page from an API base URL read from AutoBidService.ini.
 * TryGetRegisterUrl gets the base from TryReadApiBaseUrl and checks it. TryReadApiBaseUrl looks in
 * the launcher's directory and then its parent, choosing a section and key in each file from the
 * Environment/Active setting. TryReadIniValue is a small line-by-line INI reader behind both
 * lookups. A missing file or key, an unreadable file, or a malformed or non-HTTP address gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AutoBidLauncher
{
    internal static class LauncherSettings
    {
        private const string RegisterPath = "/register";

        public static string TryGetRegisterUrl()
        {
            string baseUrl = TryReadApiBaseUrl();
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                return null;
            }

            Uri registerUri;
            // Trailing slashes are removed first, so a base ending in "/api/" gives
            // "/api/register" rather than "/api//register". A relative base fails the Absolute
            // check and gives null.
            if (!Uri.TryCreate(baseUrl.TrimEnd('/') + RegisterPath, UriKind.Absolute, out registerUri))
            {
                return null;
            }

            // Schemes other than http and https give null.
            if (!string.Equals(registerUri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(registerUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return registerUri.AbsoluteUri;
        }

        private static string TryReadApiBaseUrl()
        {
            string localBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            List<string> iniPaths = new List<string>();
            iniPaths.Add(Path.Combine(localBaseDirectory, "AutoBidService.ini"));

            // BaseDirectory normally ends with a separator, and GetParent of such a path returns
            // that same directory. Trimming the separator makes it return the real parent.
            DirectoryInfo parent = Directory.GetParent(localBaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            if (parent != null)
            {
                iniPaths.Add(Path.Combine(parent.FullName, "AutoBidService.ini"));
            }

            // The local file is tried first, and the first file that yields a non-blank value
            // wins. If a file's Active value is anything other than Production, Test, Custom or
            // blank, that file is skipped entirely.
            for (int i = 0; i < iniPaths.Count; i++)
            {
                string environment = TryReadIniValue(iniPaths[i], "Environment", "Active");
                string section = "Api";
                string key = "BaseUrl";
                // Active=test (any case) reads [Test] ApiBaseUrl, and Production reads
                // [Production] ApiBaseUrl. Custom, blank or a missing file fall back to [Api]
                // BaseUrl.
                if (string.Equals(environment, "Production", StringComparison.OrdinalIgnoreCase))
                {
                    section = "Production";
                    key = "ApiBaseUrl";
                }
                else if (string.Equals(environment, "Test", StringComparison.OrdinalIgnoreCase))
                {
                    section = "Test";
                    key = "ApiBaseUrl";
                }
                else if (!string.IsNullOrWhiteSpace(environment) && !string.Equals(environment, "Custom", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string value = TryReadIniValue(iniPaths[i], section, key);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the trimmed value of the first matching key in the named section, or null.
        /// Section and key names are compared without regard to case.
        /// </summary>
        private static string TryReadIniValue(string path, string sectionName, string keyName)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                string currentSectionName = null;
                string[] lines = File.ReadAllLines(path);
                for (int i = 0; i < lines.Length; i++)
                {
                    string trimmedLine = lines[i].Trim();
                    // Blank lines and lines starting with ';' or '#' are treated as comments.
                    if (trimmedLine.Length == 0 || trimmedLine.StartsWith(";", StringComparison.Ordinal) || trimmedLine.StartsWith("#", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (trimmedLine.StartsWith("[", StringComparison.Ordinal) && trimmedLine.EndsWith("]", StringComparison.Ordinal))
                    {
                        // Lines before any header have a null section name and never match a named
                        // section.
                        currentSectionName = trimmedLine.Substring(1, trimmedLine.Length - 2).Trim();
                        continue;
                    }

                    if (!string.Equals(currentSectionName, sectionName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    int separatorIndex = trimmedLine.IndexOf('=');
                    // A result of -1 means there is no '=', and 0 means an empty key; both kinds
                    // of line are ignored.
                    if (separatorIndex <= 0)
                    {
                        continue;
                    }

                    string currentKeyName = trimmedLine.Substring(0, separatorIndex).Trim();
                    if (!string.Equals(currentKeyName, keyName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The value is everything after the first '=', so "BaseUrl=a=b" gives "a=b".
                    return trimmedLine.Substring(separatorIndex + 1).Trim();
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return null;
        }
    }
}
