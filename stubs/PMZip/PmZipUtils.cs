// Stand-in for the vendor zip libraries PMZip.PmZipUtils (018, 005) and PMZipEx.PmZipUtils (019):
// archives are made and read by the 7z command line (Debian p7zip / 7-Zip), no vendor code.
using System;
using System.Diagnostics;
using System.IO;

namespace PMZipEx
{
    public static class PmZipUtils
    {
        /// <summary>Packs the contents of srcDir (not the folder itself) into a 7z archive.</summary>
        public static bool Zip7Z(string srcDir, string archive, string pwd, int level)
        {
            return Pack("7z", srcDir, archive, pwd, level);
        }

        /// <summary>Unpacks a 7z archive into destDir.</summary>
        public static bool Un7Z(string archive, string destDir, string pwd)
        {
            return Unpack(archive, destDir, pwd);
        }

        /// <summary>Packs the contents of srcDir into a zip archive (control-price files).</summary>
        public static bool ZipPmFile(string srcDir, string archive, string pwd)
        {
            return Pack("zip", srcDir, archive, pwd, 5);
        }

        /// <summary>Unpacks a zip archive made by ZipPmFile into destDir.</summary>
        public static bool UnZipPm(string archive, string destDir, string pwd)
        {
            return Unpack(archive, destDir, pwd);
        }

        private static bool Pack(string type, string srcDir, string archive, string pwd, int level)
        {
            srcDir = Local(srcDir);
            archive = Path.GetFullPath(Local(archive));
            if (!Directory.Exists(srcDir))
                return false;
            var dir = Path.GetDirectoryName(archive);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            // 7z a adds to an existing archive: start afresh.
            if (File.Exists(archive))
                File.Delete(archive);
            var args = "a -t" + type + " -mx=" + Math.Max(0, Math.Min(9, level)) + " -y -bso0 -bsp0 " + Quote(archive) + " *";
            if (!string.IsNullOrEmpty(pwd))
                args += " " + Quote("-p" + pwd);
            return Run(args, srcDir) && File.Exists(archive);
        }

        private static bool Unpack(string archive, string destDir, string pwd)
        {
            archive = Local(archive);
            destDir = Local(destDir);
            if (!File.Exists(archive))
                return false;
            Directory.CreateDirectory(destDir);
            // No password given: 7z would ask on stdin, which is closed, so an encrypted archive fails.
            var args = "x -y -bso0 -bsp0 " + Quote("-o" + destDir) + " " + Quote(archive);
            if (!string.IsNullOrEmpty(pwd))
                args += " " + Quote("-p" + pwd);
            return Run(args, null);
        }

        private static string SevenZip
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable("PMZIP_7Z");
                if (!string.IsNullOrEmpty(configured))
                    return configured;
                return Path.DirectorySeparatorChar == '\\' ? "7z.exe" : "7z";
            }
        }

        private static bool Run(string args, string workingDir)
        {
            var psi = new ProcessStartInfo(SevenZip, args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            if (workingDir != null)
                psi.WorkingDirectory = workingDir;
            try
            {
                using (var p = Process.Start(psi))
                {
                    p.StandardInput.Close();
                    var err = p.StandardError.ReadToEndAsync();
                    p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        Trace.TraceError("7z " + args + ": exit " + p.ExitCode + " " + err.Result);
                    return p.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("7z: " + e.Message);
                return false;
            }
        }

        // The callers build paths with backslashes; the 7z process sees them literally, so map them here.
        private static string Local(string path)
        {
            if (path == null)
                return null;
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static string Quote(string s)
        {
            return "\"" + s.Replace("\"", "\\\"") + "\"";
        }
    }
}

namespace PMZip
{
    /// <summary>The same utilities under the name 018 and 005 use.</summary>
    public static class PmZipUtils
    {
        public static bool Zip7Z(string srcDir, string archive, string pwd, int level)
        {
            return PMZipEx.PmZipUtils.Zip7Z(srcDir, archive, pwd, level);
        }

        public static bool Un7Z(string archive, string destDir, string pwd)
        {
            return PMZipEx.PmZipUtils.Un7Z(archive, destDir, pwd);
        }
    }
}
