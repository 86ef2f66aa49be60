/*
 * Finds, once per process, a directory the program can write runtime data to. It tries candidates
 * in order: the AUTOBID_VALTATO_DATA_DIR variable, a per-user local application data folder, a
 * runtime folder beside the executable, then the temp folder. The first candidate that can be
 * created and accepts a probe file is cached and returned on every later call.
 */
using System;
using System.IO;

namespace AutoBidValtatoCli
{
    internal static class DataRoot
    {
        private static string _value;

        public static string Get()
        {
            if (!string.IsNullOrEmpty(_value)) return _value;
            var configured = Environment.GetEnvironmentVariable("AUTOBID_VALTATO_DATA_DIR");
            var candidates = new[]
            {
                configured,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AutoBid", "Valtato"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime"),
                Path.Combine(Path.GetTempPath(), "AutoBid", "Valtato")
            };
            foreach (var candidate in candidates)
            {
                // An unset environment variable gives null and is skipped.
                if (string.IsNullOrWhiteSpace(candidate)) continue;
                // Only access and I/O failures move on to the next candidate; other exceptions
                // propagate.
                try
                {
                    Directory.CreateDirectory(candidate);
                    // A unique probe name avoids collisions, and writing then deleting it proves
                    // real write access rather than mere existence.
                    var probe = Path.Combine(candidate, ".write-probe-" + Guid.NewGuid().ToString("N"));
                    File.WriteAllText(probe, "ok");
                    File.Delete(probe);
                    _value = candidate;
                    return _value;
                }
                catch (UnauthorizedAccessException) { }
                catch (IOException) { }
            }
            // Reached only when every candidate fails; nothing is cached.
            throw new UnauthorizedAccessException("找不到可写的运行数据目录；可设置 AUTOBID_VALTATO_DATA_DIR。");
        }
    }
}
