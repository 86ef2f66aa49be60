using System;
using System.IO;

namespace AutoBidShared
{
    /// <summary>
    /// Where the runtime data lives (autobid.db, ca.state, logs, outboxes, artifacts).
    /// The programs call ConfigureDefaultDataDirectory() at start: from then on the data
    /// lives in the machine-wide folder (CommonApplicationData\AutoBid, which the environment
    /// variable AUTOBID_DATA_DIR may replace). Before that, and in libraries used alone,
    /// the base directory handed in by the caller is the data directory (the legacy layout).
    /// </summary>
    public static class RuntimePaths
    {
        public const string DataDirectoryVariable = "AUTOBID_DATA_DIR";
        private static readonly string[] LegacyEntries =
        {
            "jobs", "logs", "mqtt_status", "mqtt_tasks", "artifacts", "downloads", "autobid.db", "ca.state"
        };
        private static string _configuredDataDirectory;

        public static string DefaultDataDirectory
        {
            get
            {
                string configured = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (!string.IsNullOrWhiteSpace(configured))
                {
                    return Path.GetFullPath(configured.Trim());
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AutoBid");
            }
        }

        public static void ConfigureDefaultDataDirectory()
        {
            string directory = DefaultDataDirectory;
            Directory.CreateDirectory(directory);
            _configuredDataDirectory = directory;
        }

        public static string GetDataDirectory(string baseDir)
        {
            if (!string.IsNullOrWhiteSpace(_configuredDataDirectory))
            {
                return _configuredDataDirectory;
            }
            if (string.IsNullOrWhiteSpace(baseDir))
            {
                baseDir = AppDomain.CurrentDomain.BaseDirectory;
            }
            return Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static string GetDataPath(string baseDir, params string[] parts)
        {
            string path = GetDataDirectory(baseDir);
            foreach (string part in parts ?? new string[0])
            {
                path = Path.Combine(path, part);
            }
            return path;
        }

        // A relative path named in a payload or setting: the data directory first, then the legacy base directory.
        public static string ResolveRuntimeRelativePath(string baseDir, string relativePath)
        {
            string relative = (relativePath ?? "").Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            string dataPath = Path.GetFullPath(Path.Combine(GetDataDirectory(baseDir), relative));
            if (File.Exists(dataPath) || Directory.Exists(dataPath) || string.IsNullOrWhiteSpace(baseDir))
            {
                return dataPath;
            }
            string legacyPath = Path.GetFullPath(Path.Combine(baseDir, relative));
            return File.Exists(legacyPath) || Directory.Exists(legacyPath) ? legacyPath : dataPath;
        }

        // Moves runtime data left in the program folder by older versions into the data directory.
        public static void MigrateLegacyRuntimeDirectories(string baseDir)
        {
            if (string.IsNullOrWhiteSpace(baseDir)) return;
            string legacyRoot = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string dataRoot = GetDataDirectory(baseDir);
            if (string.Equals(legacyRoot, dataRoot, StringComparison.OrdinalIgnoreCase)) return;
            foreach (string name in LegacyEntries)
            {
                string source = Path.Combine(legacyRoot, name);
                string target = Path.Combine(dataRoot, name);
                try
                {
                    if (Directory.Exists(source) && !Directory.Exists(target))
                    {
                        Directory.CreateDirectory(dataRoot);
                        Directory.Move(source, target);
                    }
                    else if (File.Exists(source) && !File.Exists(target))
                    {
                        Directory.CreateDirectory(dataRoot);
                        File.Move(source, target);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("Legacy runtime data was not moved: " + source + ". " + ex.Message);
                }
            }
        }
    }
}
