using System;
using System.Runtime.InteropServices;

namespace ServiceContract.BrabeLor.Public
{
    public class DllInvoke
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        private readonly IntPtr _hLib;

        /// <param name="dllPath">dll路径</param>
        public DllInvoke(String dllPath)
        {
            _hLib = LoadLibrary(dllPath);
        }

        ~DllInvoke()
        {
            FreeLibrary(_hLib);
        }

        /// <param name="apiName">函数名</param>
        /// <param name="t">对应于函数的签名</param>
        public Delegate Invoke(String apiName, Type t)
        {
            IntPtr api = GetProcAddress(_hLib, apiName);
            return (Delegate) Marshal.GetDelegateForFunctionPointer(api, t);
        }
    }
}
