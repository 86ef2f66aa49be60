// Stand-in for SevenZipSharp (SevenZip.SevenZipBase / SevenZipCompressor): only the members 005's fallback calls.
// The native 7z library path is recorded; the archive is made by the 7z command (Debian p7zip, or $PMZIP_7Z).
using System;
using System.Diagnostics;
using System.IO;

namespace SevenZip
{
    public enum OutArchiveFormat { SevenZip, Zip }

    public enum CompressionLevel { None = 0, Fast = 1, Low = 3, Normal = 5, High = 7, Ultra = 9 }

    public abstract class SevenZipBase
    {
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            if (!File.Exists(libraryPath))
                throw new FileNotFoundException("7z library not found.", libraryPath);
            LibraryPath = libraryPath;
        }
    }

    public class SevenZipCompressor : SevenZipBase
    {
        public OutArchiveFormat ArchiveFormat { get; set; } = OutArchiveFormat.SevenZip;
        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Normal;

        public void CompressDirectory(string directory, string archiveName, string password)
        {
            var archive = Path.GetFullPath(archiveName);
            if (File.Exists(archive))
                File.Delete(archive);
            var args = "a -t" + (ArchiveFormat == OutArchiveFormat.Zip ? "zip" : "7z") + " -mx=" + (int)CompressionLevel
                + " -y -bso0 -bsp0 \"" + archive + "\" *";
            if (!string.IsNullOrEmpty(password))
                args += " \"-p" + password + "\"";
            var tool = Environment.GetEnvironmentVariable("PMZIP_7Z");
            if (string.IsNullOrEmpty(tool))
                tool = Path.DirectorySeparatorChar == '\\' ? "7z.exe" : "7z";
            var psi = new ProcessStartInfo(tool, args) { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var process = Process.Start(psi))
            {
                var error = process.StandardError.ReadToEnd();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException("7z failed (" + process.ExitCode + "): " + error);
            }
        }
    }
}
