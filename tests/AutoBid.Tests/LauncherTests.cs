using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AutoBidLauncher;
using AutoBidShared;
using Xunit;

namespace AutoBid.Tests
{
    public class LauncherTests
    {
        // L8: "AutoBidLauncher.exe --exit" ends a running launcher (over the exit pipe under Mono).
        [Fact]
        public void ExitArgumentEndsTheRunningLauncher()
        {
            string exe = Path.Combine(TestPaths.ProductDir, "AutoBidLauncher.exe");
            using (VirtualDisplay display = VirtualDisplay.Start())
            {
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                var psi = new ProcessStartInfo(windows ? exe : "mono", windows ? "" : "\"" + exe + "\"") { UseShellExecute = false };
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                psi.EnvironmentVariables["DISPLAY"] = display.Name;
                using (Process launcher = Process.Start(psi))
                {
                    try
                    {
                        Thread.Sleep(4000);
                        Assert.False(launcher.HasExited, "the launcher did not stay up");
                        ExeResult result = TestPaths.RunExe(exe, "--exit", 40000);
                        Assert.Equal(0, result.ExitCode);
                        Assert.True(launcher.WaitForExit(10000), "the launcher did not exit");
                    }
                    finally
                    {
                        if (!launcher.HasExited) launcher.Kill();
                    }
                }
            }
        }

        [Fact]
        public void MissingPinPromptIsShownOncePerRegionUntilThePinIsSaved()
        {
            bool brareliaShown = false;
            bool norravikShown = false;
            Assert.True(LauncherApplicationContext.ShouldPromptForCaPin(false, ref brareliaShown));
            Assert.False(LauncherApplicationContext.ShouldPromptForCaPin(false, ref brareliaShown));
            // Another region keeps its own flag.
            Assert.True(LauncherApplicationContext.ShouldPromptForCaPin(false, ref norravikShown));
            // Once configured the flag clears, so a PIN missing again is prompted again.
            Assert.False(LauncherApplicationContext.ShouldPromptForCaPin(true, ref brareliaShown));
            Assert.True(LauncherApplicationContext.ShouldPromptForCaPin(false, ref brareliaShown));
        }

        [Fact]
        public void SoftLockReminderSuppressionIsRememberedPerCompany()
        {
            string dir = TestPaths.NewTempDir("launcher-prefs");
            try
            {
                string path = Path.Combine(dir, "launcher", "suppressed.txt");
                new SoftLockReminderPreferences(path).Suppress(" 甲建设有限公司 ");
                var reopened = new SoftLockReminderPreferences(path);
                Assert.True(reopened.IsSuppressed("甲建设有限公司"));
                Assert.False(reopened.IsSuppressed("乙建设有限公司"));
                reopened.Suppress("");
                Assert.False(reopened.IsSuppressed(""));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ScheduleRejectsSignInBeforeHalfPastMidnight()
        {
            VirtualDisplay.EnsureForThisProcess();
            using (var form = new MainForm(() => new List<ProjectQueueItem>()))
            {
                var saved = new List<TaskScheduleSaveRequestedEventArgs>();
                form.TaskScheduleSaveRequested += (sender, args) => saved.Add(args);
                form.SetTaskSchedule(48, 2, "00:20");
                ClickSaveSchedule(form);
                Assert.Empty(saved);
                Assert.Equal("签到时间不得早于截止日 00:30。", TextOf(form, "_settingsMessageLabel"));

                form.SetTaskSchedule(48, 2, "00:30");
                ClickSaveSchedule(form);
                TaskScheduleSaveRequestedEventArgs request = Assert.Single(saved);
                Assert.Equal(48, request.SubmitHours);
                Assert.Equal(2, request.ClarificationDays);
                Assert.Equal("00:30", request.SignInTime);
            }
        }

        private static void ClickSaveSchedule(MainForm form)
        {
            typeof(MainForm).GetMethod("SaveScheduleButtonClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { form, EventArgs.Empty });
        }

        private static string TextOf(MainForm form, string field)
        {
            object control = typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            return (string)control.GetType().GetProperty("Text").GetValue(control);
        }
    }

    /// <summary>An X display for WinForms under Mono: an Xvfb started for the tests (none on Windows).</summary>
    internal sealed class VirtualDisplay : IDisposable
    {
        private static VirtualDisplay _forThisProcess;
        private Process _xvfb;

        public string Name { get; private set; }

        /// <summary>
        /// WinForms in the test process stays bound to its first display, so that display lives as long as
        /// the process: DISPLAY where it is set, else an Xvfb whose watcher ends it when this process is gone.
        /// </summary>
        public static void EnsureForThisProcess()
        {
            if (_forThisProcess != null || Environment.OSVersion.Platform == PlatformID.Win32NT
                || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
            _forThisProcess = Start(Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable("DISPLAY", _forThisProcess.Name);
        }

        public static VirtualDisplay Start(int watchedProcessId = 0)
        {
            var display = new VirtualDisplay();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return display;
            int number = 100 + new Random().Next(800);
            while (File.Exists("/tmp/.X11-unix/X" + number) || File.Exists("/tmp/.X" + number + "-lock")) number++;
            display.Name = ":" + number;
            string xvfb = "Xvfb " + display.Name + " -screen 0 1280x800x24 -nolisten tcp";
            display._xvfb = Process.Start(watchedProcessId == 0
                ? new ProcessStartInfo("Xvfb", xvfb.Substring(5)) { UseShellExecute = false, RedirectStandardError = true }
                : new ProcessStartInfo("sh", "-c \"" + xvfb + " 2>/dev/null & x=$!; while kill -0 " + watchedProcessId +
                    " 2>/dev/null && kill -0 $x 2>/dev/null; do sleep 1; done; kill $x\"") { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + number); i++) Thread.Sleep(100);
            return display;
        }

        public void Dispose()
        {
            if (_xvfb == null) return;
            try { _xvfb.Kill(); _xvfb.WaitForExit(5000); } catch (InvalidOperationException) { }
            _xvfb.Dispose();
        }
    }
}
