/*
 * Tracks whether an automatic update is running, using a marker file in the data path's "updates"
 * folder. MarkStarted creates the folder and writes the current UTC time into the marker.
 * IsInProgress reports true while the marker's last write is within the age limit, and deletes
 * older markers. Clear removes a marker and ignores any failure.
 */
using System;
using System.Globalization;
using System.IO;

namespace AutoBidShared
{
    public static class AutoUpdateState
    {
        public const string MarkerFileName = ".auto-update-in-progress";
        /// <summary>
        /// A marker last written five hours ago exceeds this limit, so IsInProgress deletes it and
        /// returns false.
        /// </summary>
        private static readonly TimeSpan MaximumMarkerAge = TimeSpan.FromHours(4);

        public static string GetMarkerPath(string fallbackBaseDirectory)
        {
            return RuntimePaths.GetDataPath(fallbackBaseDirectory, "updates", MarkerFileName);
        }

        public static string MarkStarted(string fallbackBaseDirectory)
        {
            var path = GetMarkerPath(fallbackBaseDirectory);
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(path, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            return path;
        }

        public static bool IsInProgress(string fallbackBaseDirectory)
        {
            var path = GetMarkerPath(fallbackBaseDirectory);
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                // Age comes from the file's last write time; the timestamp written inside the file
                // is not read here.
                var age = DateTime.UtcNow - File.GetLastWriteTimeUtc(path);
                if (age <= MaximumMarkerAge)
                {
                    return true;
                }
            }
            catch
            {
                // A timestamp that cannot be read is treated as a running update rather than a
                // stale one.
                return true;
            }

            Clear(path);
            return false;
        }

        public static void Clear(string markerPath)
        {
            if (string.IsNullOrWhiteSpace(markerPath))
            {
                return;
            }

            try
            {
                if (File.Exists(markerPath))
                {
                    File.Delete(markerPath);
                }
            }
            catch
            {
                // 阻断判定应优先完成；清理失败留到下一次明确更新计划
            }
        }
    }
}
