using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace AutoBidService
{
    /// <summary>
    /// Starts a program in the active console user's session from the service
    /// (session 0), so the worker can drive the CA tools that need a desktop.
    /// Where there is no such session (or no Windows) it reports why; the
    /// caller retries later.
    /// </summary>
    internal static class InteractiveProcessLauncher
    {
        private const uint MaximumAllowed = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const uint CreateUnicodeEnvironment = 0x00000400;
        private const uint CreateNoWindow = 0x08000000;
        private const uint NoActiveSession = 0xFFFFFFFF;

        public static bool TryStart(string fileName, string arguments, string workingDirectory,
            out System.Diagnostics.Process process, out string error)
        {
            process = null;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                error = "Interactive user sessions are not available on this platform.";
                return false;
            }

            uint sessionId = WTSGetActiveConsoleSessionId();
            if (sessionId == NoActiveSession)
            {
                error = "No active console session.";
                return false;
            }

            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                if (!WTSQueryUserToken(sessionId, out userToken))
                {
                    error = "WTSQueryUserToken failed: " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    return false;
                }
                if (!DuplicateTokenEx(userToken, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken))
                {
                    error = "DuplicateTokenEx failed: " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    return false;
                }
                if (!CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    environment = IntPtr.Zero;
                }

                var startup = new StartupInfo();
                startup.cb = Marshal.SizeOf(typeof(StartupInfo));
                startup.lpDesktop = "winsta0\\default";
                ProcessInformation info;
                string commandLine = "\"" + fileName + "\" " + (arguments ?? "");
                if (!CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                    CreateUnicodeEnvironment | CreateNoWindow, environment, workingDirectory, ref startup, out info))
                {
                    error = "CreateProcessAsUser failed: " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    return false;
                }

                try
                {
                    process = System.Diagnostics.Process.GetProcessById(info.dwProcessId);
                }
                finally
                {
                    CloseHandle(info.hThread);
                    CloseHandle(info.hProcess);
                }
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
