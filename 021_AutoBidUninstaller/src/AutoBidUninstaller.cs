/*
 * Uninstalls the app in two stages: the first run copies this executable to a unique file under
 * the temp folder, starts that copy and exits at once, and the copy then finds the Inno Setup
 * uninstaller in the install directory and runs it. Main picks the stage by whether
 * --run-from-temp is present. The install directory is passed to the copy through --base-dir. The
 * argument helpers remove those private flags from what the user typed, turn --silent into Inno
 * switches, and quote each argument by Windows command-line rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace AutoBidUninstaller
{
    internal static class AutoBidUninstaller
    {
        /// <summary>
        /// Both flags are added only by the first stage and are never forwarded to the Inno
        /// uninstaller.
        /// </summary>
        private const string TempRunArg = "--run-from-temp";
        private const string BaseDirArg = "--base-dir";

        /// <summary>
        /// Exit codes are 0 for help or a started copy, 1 for any exception (its message goes to
        /// stderr), 2 when no uninstaller is found, 3 when it cannot be started, and otherwise the
        /// uninstaller's own exit code.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                if (HasArg(args, "--help") || HasArg(args, "/?") || HasArg(args, "-h"))
                {
                    PrintUsage();
                    return 0;
                }

                // This is resolved before the stage check so the first stage can hand its own
                // directory to the copy, whose AppDomain base directory would be the temp folder.
                string baseDir = ResolveBaseDir(args);

                // 第一步：把自己复制到临时目录后再运行。
                // 这样即使主程序目录里的 uninstall.exe 被清理时删掉，运行中的卸载器也不会因为文件不存在而中断。
                if (!HasArg(args, TempRunArg))
                {
                    return StartTempRunner(args, baseDir);
                }

                // 第二步：真正调用 Inno Setup 的卸载程序 unins000.exe。
                return RunInnoUninstaller(args, baseDir);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 as soon as the copy starts, without waiting, so this process's exit code does
        /// not report the uninstall result.
        /// </summary>
        private static int StartTempRunner(string[] args, string baseDir)
        {
            string currentPath = Assembly.GetExecutingAssembly().Location;
            string tempDir = Path.Combine(Path.GetTempPath(), "AutoBidUninstaller");
            Directory.CreateDirectory(tempDir);

            // The timestamp plus GUID gives each run its own file name, so a new run does not
            // replace a copy that is still running.
            string tempPath = Path.Combine(
                tempDir,
                "uninstall_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".exe");
            File.Copy(currentPath, tempPath, true);

            // The private flags are placed first, and any the user supplied are removed, so the
            // copy sees exactly one --base-dir. For example, user args "--silent" become
            // --run-from-temp --base-dir C:\App\ --silent.
            List<string> tempArgs = new List<string>();
            tempArgs.Add(TempRunArg);
            tempArgs.Add(BaseDirArg);
            tempArgs.Add(baseDir);
            tempArgs.AddRange(FilterPrivateArgs(args));

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = tempPath;
            // A base directory ending in a backslash is written as "C:\App\\", because QuoteArg
            // doubles trailing backslashes before the closing quote.
            startInfo.Arguments = JoinArguments(tempArgs);
            startInfo.WorkingDirectory = tempDir;
            startInfo.UseShellExecute = false;
            // CreateNoWindow only takes effect because UseShellExecute is false.
            startInfo.CreateNoWindow = true;

            Process.Start(startInfo);
            return 0;
        }

        private static int RunInnoUninstaller(string[] args, string baseDir)
        {
            string uninstallerPath = FindInnoUninstaller(baseDir);
            if (string.IsNullOrWhiteSpace(uninstallerPath))
            {
                Console.Error.WriteLine("未在以下目录找到 AutoBid 卸载程序：" + baseDir);
                return 2;
            }

            string innoArgs = BuildInnoArguments(args);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = uninstallerPath;
            startInfo.Arguments = innoArgs;
            startInfo.WorkingDirectory = baseDir;

            // 这里使用 ShellExecute 启动 unins000.exe，让 Windows UAC 能正确弹窗。
            startInfo.UseShellExecute = true;

            // With shell execute, Process.Start may return null, which is handled below as exit
            // code 3.
            using (Process innerProcess = Process.Start(startInfo))
            {
                if (innerProcess == null)
                {
                    Console.Error.WriteLine("无法启动 AutoBid 卸载程序：" + uninstallerPath);
                    return 3;
                }

                // Waiting makes this copy's exit code match the Inno uninstaller's.
                innerProcess.WaitForExit();
                return innerProcess.ExitCode;
            }
        }

        private static string ResolveBaseDir(string[] args)
        {
            string requestedDir = GetArg(args, BaseDirArg);
            if (!string.IsNullOrWhiteSpace(requestedDir))
            {
                // Trimming every trailing separator and then appending one means the result always
                // ends in exactly one, so "C:\App" and "C:\App\\" both become "C:\App\".
                string fullPath = Path.GetFullPath(requestedDir).TrimEnd(Path.DirectorySeparatorChar);
                return fullPath + Path.DirectorySeparatorChar;
            }

            string appDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            return appDir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns an empty string when the directory is missing or nothing matches. unins000.exe
        /// is preferred, and otherwise the first unins*.exe in sorted order is used.
        /// </summary>
        private static string FindInnoUninstaller(string baseDir)
        {
            if (!Directory.Exists(baseDir))
            {
                return "";
            }

            string defaultPath = Path.Combine(baseDir, "unins000.exe");
            if (File.Exists(defaultPath))
            {
                return defaultPath;
            }

            // The name is built from the assembly name, so this program's own executable is
            // skipped if its name matches the unins*.exe pattern.
            string ownFile = Assembly.GetExecutingAssembly().GetName().Name + ".exe";
            string[] files = Array.FindAll(Directory.GetFiles(baseDir, "unins*.exe", SearchOption.TopDirectoryOnly),
                file => !string.Equals(Path.GetFileName(file), ownFile, StringComparison.OrdinalIgnoreCase));
            // An ordinal, case-insensitive sort makes the choice deterministic, so unins001.exe
            // wins over unins002.exe.
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            if (files.Length > 0)
            {
                return files[0];
            }

            return "";
        }

        /// <summary>
        /// Other arguments are passed through unchanged, while --silent or -silent is replaced by
        /// three Inno switches, each added only if it is not already present. For example,
        /// "--silent /LOG" becomes "/LOG" "/VERYSILENT" "/SUPPRESSMSGBOXES" "/NORESTART".
        /// </summary>
        private static string BuildInnoArguments(string[] args)
        {
            List<string> innoArgs = new List<string>();
            bool silent = false;

            int i = 0;
            while (i < (args == null ? 0 : args.Length))
            {
                string arg = args[i] ?? "";

                if (IsPrivateArg(arg))
                {
                    // The value after --base-dir is skipped too. If --base-dir is the last
                    // argument, only the flag itself is dropped.
                    if (string.Equals(arg, BaseDirArg, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    {
                        i++;
                    }
                }
                else if (string.Equals(arg, "--silent", StringComparison.OrdinalIgnoreCase)
                         || string.Equals(arg, "-silent", StringComparison.OrdinalIgnoreCase))
                {
                    silent = true;
                }
                else
                {
                    innoArgs.Add(arg);
                }

                i++;
            }

            if (silent)
            {
                AddIfMissing(innoArgs, "/VERYSILENT");
                AddIfMissing(innoArgs, "/SUPPRESSMSGBOXES");
                AddIfMissing(innoArgs, "/NORESTART");
            }

            return JoinArguments(innoArgs);
        }

        /// <summary>
        /// This skips arguments the same way as BuildInnoArguments but keeps --silent, which the
        /// temp copy translates later. As an iterator it runs only when AddRange enumerates it.
        /// </summary>
        private static IEnumerable<string> FilterPrivateArgs(string[] args)
        {
            int i = 0;
            while (i < (args == null ? 0 : args.Length))
            {
                string arg = args[i] ?? "";

                if (IsPrivateArg(arg))
                {
                    if (string.Equals(arg, BaseDirArg, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    {
                        i++;
                    }
                }
                else
                {
                    yield return arg;
                }

                i++;
            }
        }

        private static bool IsPrivateArg(string arg)
        {
            return string.Equals(arg, TempRunArg, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(arg, BaseDirArg, StringComparison.OrdinalIgnoreCase);
        }

        private static void AddIfMissing(List<string> args, string value)
        {
            foreach (string existing in args)
            {
                if (string.Equals(existing, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            args.Add(value);
        }

        private static string GetArg(string[] args, string name)
        {
            int i = 0;
            // The loop stops one element early so args[i + 1] stays in range, which means a
            // trailing flag with no value returns an empty string. When a flag appears twice, the
            // first occurrence wins.
            while (i < (args == null ? 0 : args.Length - 1))
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }

                i++;
            }

            return "";
        }

        private static bool HasArg(string[] args, string name)
        {
            int i = 0;
            while (i < (args == null ? 0 : args.Length))
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                i++;
            }

            return false;
        }

        /// <summary>
        /// Every argument is quoted, including empty ones, so an empty string still arrives as a
        /// separate "" argument.
        /// </summary>
        private static string JoinArguments(IEnumerable<string> args)
        {
            StringBuilder builder = new StringBuilder();

            foreach (string arg in args)
            {
                if (builder.Length > 0)
                {
                    builder.Append(' ');
                }

                builder.Append(QuoteArg(arg ?? ""));
            }

            return builder.ToString();
        }

        /*
          这里使用标准 Windows 命令行参数转义规则。
          引号前的反斜杠如果不正确转义，会导致类似 /SL=A\B C 的参数被拆错。
        */
        private static string QuoteArg(string value)
        {
            value = value ?? "";

            StringBuilder builder = new StringBuilder();
            builder.Append('"');

            // Backslashes are counted and written only once the next character is known. Before a
            // quote they are doubled and one more escapes the quote. Before any other character
            // they are written as they are. At the end they are doubled because the closing quote
            // follows. For example, a\"b becomes "a\\\"b".
            int backslashCount = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashCount++;
                    continue;
                }

                if (ch == '"')
                {
                    builder.Append('\\', backslashCount * 2 + 1);
                    builder.Append('"');
                    backslashCount = 0;
                    continue;
                }

                if (backslashCount > 0)
                {
                    builder.Append('\\', backslashCount);
                    backslashCount = 0;
                }

                builder.Append(ch);
            }

            if (backslashCount > 0)
            {
                builder.Append('\\', backslashCount * 2);
            }

            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// This is only called for --help, /? or -h, and Main then returns 0.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine("用法：");
            Console.WriteLine("  uninstall.exe");
            Console.WriteLine("  uninstall.exe --silent");
        }
    }
}
