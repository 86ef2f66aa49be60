using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace AutoBidService
{
    /// <summary>
    /// A Windows job object that kills the worker when the service's handle closes
    /// (the service died). Where the platform has no job objects it reports so,
    /// and WorkerProcess falls back to the worker's parent-pid watchdog.
    /// </summary>
    internal sealed class WorkerLifetimeJob : IDisposable
    {
        private const int JobObjectExtendedLimitInformation = 9;
        private const uint JobObjectLimitKillOnJobClose = 0x00002000;

        private IntPtr _handle;

        private WorkerLifetimeJob(IntPtr handle)
        {
            _handle = handle;
        }

        public static bool TryCreate(out WorkerLifetimeJob job, out string error)
        {
            job = null;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                error = "Windows job objects are not available on this platform.";
                return false;
            }

            IntPtr handle = CreateJobObject(IntPtr.Zero, null);
            if (handle == IntPtr.Zero)
            {
                error = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }

            var info = new JobObjectExtendedLimitInformationData();
            info.BasicLimitInformation.LimitFlags = JobObjectLimitKillOnJobClose;
            int length = Marshal.SizeOf(typeof(JobObjectExtendedLimitInformationData));
            IntPtr buffer = Marshal.AllocHGlobal(length);
            try
            {
                Marshal.StructureToPtr(info, buffer, false);
                if (!SetInformationJobObject(handle, JobObjectExtendedLimitInformation, buffer, (uint)length))
                {
                    error = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    CloseHandle(handle);
                    return false;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            job = new WorkerLifetimeJob(handle);
            error = "";
            return true;
        }

        public bool TryAssign(System.Diagnostics.Process process, out string error)
        {
            if (_handle == IntPtr.Zero || process == null)
            {
                error = "The lifetime job or the process is not available.";
                return false;
            }
            if (!AssignProcessToJobObject(_handle, process.Handle))
            {
                error = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }
            error = "";
            return true;
        }

        public void Dispose()
        {
            IntPtr handle = _handle;
            _handle = IntPtr.Zero;
            if (handle != IntPtr.Zero)
            {
                CloseHandle(handle);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct JobObjectBasicLimitInformation
        {
            public long PerProcessUserTimeLimit;
            public long PerJobUserTimeLimit;
            public uint LimitFlags;
            public UIntPtr MinimumWorkingSetSize;
            public UIntPtr MaximumWorkingSetSize;
            public uint ActiveProcessLimit;
            public UIntPtr Affinity;
            public uint PriorityClass;
            public uint SchedulingClass;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct IoCounters
        {
            public ulong ReadOperationCount;
            public ulong WriteOperationCount;
            public ulong OtherOperationCount;
            public ulong ReadTransferCount;
            public ulong WriteTransferCount;
            public ulong OtherTransferCount;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct JobObjectExtendedLimitInformationData
        {
            public JobObjectBasicLimitInformation BasicLimitInformation;
            public IoCounters IoInfo;
            public UIntPtr ProcessMemoryLimit;
            public UIntPtr JobMemoryLimit;
            public UIntPtr PeakProcessMemoryUsed;
            public UIntPtr PeakJobMemoryUsed;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateJobObject(IntPtr jobAttributes, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetInformationJobObject(IntPtr job, int infoClass, IntPtr info, uint length);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AssignProcessToJobObject(IntPtr job, IntPtr process);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
