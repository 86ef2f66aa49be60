// Stand-in for the vendor client framework helpers (PMSFramework.Utils, PMSFramework.Common):
// a managed INI reader with the Windows profile-string rules (sections and keys case-insensitive,
// ';' comments, missing file/section/key read as "").
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PMSFramework.Utils
{
    public class Ini
    {
        private readonly string _path;

        public Ini(string path)
        {
            _path = path;
        }

        /// <summary>Reads <paramref name="key"/> of <paramref name="section"/>.</summary>
        public string ReadValue(string key, string section)
        {
            string file = ResolvePath(_path);
            if (file == null) return string.Empty;
            string current = null;
            foreach (var raw in File.ReadAllLines(file, Encoding.Default))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[')
                {
                    int end = line.IndexOf(']');
                    current = (end > 0 ? line.Substring(1, end - 1) : line.Substring(1)).Trim();
                    continue;
                }
                if (current == null || !string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) continue;
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                if (!string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) continue;
                var value = line.Substring(eq + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = value.Substring(1, value.Length - 2);
                return value;
            }
            return string.Empty;
        }

        private static string ResolvePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (File.Exists(path)) return path;
            // the code writes Windows separators; try them as this system's
            var local = path.Replace('\\', Path.DirectorySeparatorChar);
            return File.Exists(local) ? local : null;
        }
    }
}

namespace PMSFramework.Common
{
    public static class ConstantsDefinedHelper
    {
        /// <summary>Folder of the installed bid-side (tb) program.</summary>
        public static string TbPath => AppDomain.CurrentDomain.BaseDirectory;
    }
}

namespace PMSFramework.Client
{
    // named in usings only
    internal static class NamespaceMarker { }
}

namespace PMSFramework.Model
{
    // named in usings only
    internal static class NamespaceMarker { }
}
