/*
 * Wraps one native library handle: Init loads a module, GetDelegate turns an exported function
 * into a managed delegate of type T, and Dispose or the finalizer frees the handle. GetDelegate
 * returns null until Init succeeds, and delegates it has returned must not be called after the
 * handle is freed.
 */
using System;
using System.Runtime.InteropServices;
using PMSExtensions.WindowsSystem;

namespace PMSExtensions.Dll;

public class DllInvoker : IDisposable
{
    private nint _dllHandlePtr = IntPtr.Zero;

    public bool Init(string dllPath)
    {
        if (string.IsNullOrEmpty(dllPath)) return false;
        var handle = Kernel32Methods.LoadLibrary(dllPath);
        // The old handle is freed even when the new load fails, which leaves the instance
        // uninitialised and makes Init return false.
        ReleaseUnmanagedResources();
        _dllHandlePtr = handle;
        return _dllHandlePtr != IntPtr.Zero;
    }

    public T GetDelegate<T>(string methodName) where T : Delegate
    {
        if (_dllHandlePtr == IntPtr.Zero) return default;
        if (string.IsNullOrEmpty(methodName)) return default;
        var methodPtr = Kernel32Methods.GetProcAddress(_dllHandlePtr, methodName);
        if (methodPtr == IntPtr.Zero) return default;
        return Marshal.GetDelegateForFunctionPointer(methodPtr, typeof(T)) as T;
    }

    ~DllInvoker()
    {
        ReleaseUnmanagedResources();
    }

    private void ReleaseUnmanagedResources()
    {
        if (_dllHandlePtr == IntPtr.Zero) return;
        Kernel32Methods.FreeLibrary(_dllHandlePtr);
        _dllHandlePtr = IntPtr.Zero;
    }

    public void Dispose()
    {
        ReleaseUnmanagedResources();
        GC.SuppressFinalize(this);
    }
}
