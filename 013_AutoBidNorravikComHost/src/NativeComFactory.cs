using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace AutoBidNorravikComHost
{
    internal static class NativeComFactory
    {
        private static readonly object SyncRoot = new object();
        private static readonly List<IntPtr> LoadedModules = new List<IntPtr>();

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string pathName);

        public static object Create(string dllPath, string classId)
        {
            if (Environment.Is64BitProcess)
            {
                throw new InvalidOperationException("AutoBidNorravikComHost must run in a 32-bit process.");
            }

            if (string.IsNullOrWhiteSpace(dllPath) || !File.Exists(dllPath))
            {
                throw new FileNotFoundException("Native COM DLL was not found.", dllPath);
            }

            var normalizedDllPath = Path.GetFullPath(dllPath);
            if (!SetDllDirectory(Path.GetDirectoryName(normalizedDllPath)))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "SetDllDirectory failed.");
            }

            var module = LoadLibrary(normalizedDllPath);
            if (module == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "LoadLibrary failed: " + normalizedDllPath);
            }

            lock (SyncRoot)
            {
                LoadedModules.Add(module);
            }

            var exportAddress = GetProcAddress(module, "DllGetClassObject");
            if (exportAddress == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "DllGetClassObject was not exported.");
            }

            var getClassObject = (DllGetClassObjectDelegate)Marshal.GetDelegateForFunctionPointer(
                exportAddress,
                typeof(DllGetClassObjectDelegate));

            Guid clsid = new Guid(classId);
            Guid iid = new Guid("00000001-0000-0000-C000-000000000046");
            IntPtr classFactoryPointer;
            int hr = getClassObject(ref clsid, ref iid, out classFactoryPointer);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            IClassFactory classFactory = null;
            IntPtr instancePointer = IntPtr.Zero;
            try
            {
                classFactory = (IClassFactory)Marshal.GetObjectForIUnknown(classFactoryPointer);
                Guid instanceIid = new Guid("00020400-0000-0000-C000-000000000046");
                hr = classFactory.CreateInstance(IntPtr.Zero, ref instanceIid, out instancePointer);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                return Marshal.GetObjectForIUnknown(instancePointer);
            }
            finally
            {
                if (instancePointer != IntPtr.Zero)
                {
                    Marshal.Release(instancePointer);
                }

                if (classFactory != null && Marshal.IsComObject(classFactory))
                {
                    Marshal.FinalReleaseComObject(classFactory);
                }

                if (classFactoryPointer != IntPtr.Zero)
                {
                    Marshal.Release(classFactoryPointer);
                }
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DllGetClassObjectDelegate(
            [In] ref Guid clsid,
            [In] ref Guid iid,
            [Out] out IntPtr classFactory);

        [ComImport]
        [Guid("00000001-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory
        {
            [PreserveSig]
            int CreateInstance(
                IntPtr outer,
                [In] ref Guid iid,
                [Out] out IntPtr instance);

            [PreserveSig]
            int LockServer([MarshalAs(UnmanagedType.Bool)] bool value);
        }
    }
}
