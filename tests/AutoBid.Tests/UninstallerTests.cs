using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AutoBid.Tests
{
    public class UninstallerTests
    {
        private static string Uninstaller => Path.Combine(TestPaths.ProductDir, "uninstall.exe");

        // A stand-in for Inno Setup's unins000.exe: records its arguments and working folder, exits with 7.
        private static void WriteFakeInnoUninstaller(string installDir)
        {
            const string source = "using System; using System.IO; class F { static int Main(string[] a) {"
                + " File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, \"ran.txt\"),"
                + " string.Join(\"|\", a) + \"\\n\" + Environment.CurrentDirectory); return 7; } }";
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(installDir, "unins000.exe") };
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(options, source);
                Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            }
        }

        [Fact]
        public void U1_uninstall_copies_itself_to_temp_and_runs_the_installed_uninstaller()
        {
            string installDir = TestPaths.NewTempDir("uninstall-base");
            WriteFakeInnoUninstaller(installDir);
            string record = Path.Combine(installDir, "ran.txt");
            string tempDir = Path.Combine(Path.GetTempPath(), "AutoBidUninstaller");
            string[] before = Directory.Exists(tempDir) ? Directory.GetFiles(tempDir) : new string[0];

            // As the user starts it: returns at once, the temp copy runs unins000.exe with the silent switches.
            ExeResult started = TestPaths.RunExe(Uninstaller, "--silent --base-dir \"" + installDir + "\"", 30000);
            Assert.Equal(0, started.ExitCode);
            for (int i = 0; i < 300 && !File.Exists(record); i++) Thread.Sleep(100);
            Thread.Sleep(300);
            string[] lines = File.ReadAllText(record).Split('\n');
            Assert.Equal("/VERYSILENT|/SUPPRESSMSGBOXES|/NORESTART", lines[0]);
            Assert.Equal(installDir.TrimEnd(Path.DirectorySeparatorChar), lines[1].TrimEnd(Path.DirectorySeparatorChar));
            foreach (string copy in Directory.GetFiles(tempDir).Except(before)) { try { File.Delete(copy); } catch (IOException) { } }

            // The temp run itself hands back the uninstaller's exit code and passes other switches on.
            File.Delete(record);
            ExeResult direct = TestPaths.RunExe(Uninstaller, "--run-from-temp --base-dir \"" + installDir + "\" \"/LOG=a b.txt\"", 30000);
            Assert.Equal(7, direct.ExitCode);
            Assert.StartsWith("/LOG=a b.txt\n", File.ReadAllText(record));
        }

        [Fact]
        public void U1_without_an_installed_uninstaller_exits_2()
        {
            string emptyDir = TestPaths.NewTempDir("uninstall-empty");
            File.Copy(Uninstaller, Path.Combine(emptyDir, "uninstall.exe")); // the program's own file is no uninstaller
            ExeResult result = TestPaths.RunExe(Uninstaller, "--run-from-temp --base-dir \"" + emptyDir + "\"", 30000);
            Assert.Equal(2, result.ExitCode);
            Assert.Contains(emptyDir, result.Error);
        }
    }
}
