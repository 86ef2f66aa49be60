/*
 * Path rules shared by the bid options and the output name resolver: choosing the output folder,
 * deciding whether an output argument names a folder, and replacing invalid file-name characters.
 */
using System;
using System.IO;
using System.Text;

namespace AutoBidTool.Brarelia {
    internal static class PathHelper {
        /// <summary>
        /// An explicit folder is returned as given. Otherwise a folder-style output is returned
        /// with trailing separators trimmed, and a file-style output gives its parent. Next comes
        /// the fallback if it is an existing folder, else its parent, and finally the current
        /// folder. A bare file name such as "a.pdf" yields an empty parent, which
        /// OutputNameResolver replaces with the current folder.
        /// </summary>
        public static string GetRequestedOutputDirectory(string requestedOutput, string requestedOutputDir, string fallbackPath) {
            if (!string.IsNullOrWhiteSpace(requestedOutputDir)) {
                return requestedOutputDir;
            }
            if (!string.IsNullOrWhiteSpace(requestedOutput)) {
                if (IsDirectoryOutput(requestedOutput)) {
                    return requestedOutput.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                return Path.GetDirectoryName(requestedOutput);
            }
            if (!string.IsNullOrWhiteSpace(fallbackPath)) {
                if (Directory.Exists(fallbackPath)) return fallbackPath;
                return Path.GetDirectoryName(fallbackPath);
            }
            return Environment.CurrentDirectory;
        }

        /// <summary>
        /// Blank, an existing folder, a trailing separator or no extension all count as a folder.
        /// So "C:\out\result" is a folder even if it does not exist, while "C:\out\r.zip" is a
        /// file.
        /// </summary>
        public static bool IsDirectoryOutput(string path) {
            if (string.IsNullOrWhiteSpace(path)) return true;
            if (Directory.Exists(path)) return true;
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString())) return true;
            return string.IsNullOrEmpty(Path.GetExtension(path));
        }

        /// <summary>
        /// Every character in GetInvalidFileNameChars, path separators included, becomes '_', so
        /// the length is unchanged.
        /// </summary>
        public static string SanitizeFileName(string fileName) {
            char[] invalid = Path.GetInvalidFileNameChars();
            var builder = new StringBuilder(fileName.Length);
            foreach (char ch in fileName) {
                builder.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
            }
            return builder.ToString();
        }
    }
}
