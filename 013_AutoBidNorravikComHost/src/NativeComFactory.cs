/*
 * Creates COM objects directly from a DLL file, without a registry lookup. On Windows, Create
 * loads the DLL, calls its DllGetClassObject export for the requested CLSID, asks the returned
 * class factory for an instance and wraps that instance as a managed object. On other platforms it
 * loads the same path as a .NET assembly and instantiates the exported class whose GUID equals the
 * CLSID. FindManagedType separately scans assemblies under a Program Files folder for a type by
 * ProgID or CLSID. Loaded native module handles are kept in a shared list guarded by a lock.
 */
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
        /// <summary>
        /// Holds every native module handle Create has loaded. Entries are appended under SyncRoot
        /// so concurrent Create calls don't race on the list.
        /// </summary>
        private static readonly List<IntPtr> LoadedModules = new List<IntPtr>();

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string pathName);

        /// <summary>
        /// Returns a runtime-callable wrapper for a new instance of classId taken from dllPath.
        /// classId must parse as a Guid; otherwise the Guid constructor throws, and on Windows that
        /// happens after the DLL is already loaded.
        /// </summary>
        public static object Create(string dllPath, string classId)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return CreateManaged(dllPath, classId);
            }

            if (Environment.Is64BitProcess)
            {
                throw new InvalidOperationException("AutoBidNorravikComHost must run in a 32-bit process.");
            }

            if (string.IsNullOrWhiteSpace(dllPath) || !File.Exists(dllPath))
            {
                throw new FileNotFoundException("Native COM DLL was not found.", dllPath);
            }

            var normalizedDllPath = Path.GetFullPath(dllPath);
            // Adds the DLL's own folder to the loader search path so that dependencies sitting
            // beside it resolve when LoadLibrary runs next, which is why this call comes first.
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
            // HRESULTs signal failure with the high bit set, so they read as negative ints; for
            // example 0x80040154 reads as -2147221164 and is thrown here.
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
                // A zero outer pointer requests no aggregation, and the interface id asked for
                // here differs from the factory's own.
                hr = classFactory.CreateInstance(IntPtr.Zero, ref instanceIid, out instancePointer);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                // GetObjectForIUnknown takes its own reference, so the finally block can release
                // the out reference from CreateInstance without invalidating the returned wrapper.
                return Marshal.GetObjectForIUnknown(instancePointer);
            }
            finally
            {
                if (instancePointer != IntPtr.Zero)
                {
                    Marshal.Release(instancePointer);
                }

                // Tears down the factory wrapper first, then drops the raw reference that
                // DllGetClassObject handed out.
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

        // Mono mend: no COM activation off Windows; the DLL at the same path is a managed stand-in whose class carries the CLSID.
        private static object CreateManaged(string dllPath, string classId)
        {
            if (string.IsNullOrWhiteSpace(dllPath) || !File.Exists(dllPath))
            {
                throw new FileNotFoundException("Native COM DLL was not found.", dllPath);
            }

            // Only exported types are scanned, and the first class whose GUID matches is returned;
            // Activator.CreateInstance needs that class to have a public parameterless
            // constructor.
            var assembly = System.Reflection.Assembly.LoadFrom(Path.GetFullPath(dllPath));
            Guid clsid = new Guid(classId);
            foreach (var type in assembly.GetExportedTypes())
            {
                if (type.IsClass && type.GUID == clsid)
                {
                    return Activator.CreateInstance(type);
                }
            }

            // Uses the HRESULT value that pairs with the "Class not registered" message.
            throw new COMException("Class not registered: " + classId, unchecked((int)0x80040154));
        }

        // Mono mend: ProgID/CLSID lookup among the managed stand-ins installed under the Timevale folder.
        public static Type FindManagedType(string progId, string classId)
        {
            string timevale = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale");
            if (Directory.Exists(timevale))
            {
                // Searches recursively for files matching TG*.dll; files that are not loadable
                // assemblies throw BadImageFormatException and are skipped.
                foreach (var file in Directory.EnumerateFiles(timevale, "TG*.dll", SearchOption.AllDirectories))
                {
                    Type[] types;
                    try { types = System.Reflection.Assembly.LoadFrom(Path.GetFullPath(file)).GetExportedTypes(); }
                    catch (BadImageFormatException) { continue; }
                    foreach (var type in types)
                    {
                        // For each type, a case-insensitive ProgID match is tried before a CLSID
                        // match, and the first hit in enumeration order wins. A null argument
                        // disables its test; if both are null, nothing matches and the exception
                        // below is thrown.
                        var attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                        if (progId != null && attribute != null && string.Equals(attribute.Value, progId, StringComparison.OrdinalIgnoreCase)) return type;
                        if (classId != null && type.IsClass && type.GUID == new Guid(classId)) return type;
                    }
                }
            }

            // The message shows progId, falling back to classId when progId is null.
            throw new COMException("Class not registered: " + (progId ?? classId), unchecked((int)0x80040154));
        }

        /// <summary>
        /// Matches the signature of the exported DllGetClassObject; StdCall is the convention for
        /// Windows COM exports, and the int return carries the HRESULT.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DllGetClassObjectDelegate(
            [In] ref Guid clsid,
            [In] ref Guid iid,
            [Out] out IntPtr classFactory);

        /// <summary>
        /// Declares the class factory interface locally. PreserveSig keeps each HRESULT as a return
        /// value, so Create checks the result itself instead of receiving a thrown exception.
        /// </summary>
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
