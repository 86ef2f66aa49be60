// Stand-in for the vendor helper library XFIDE (XFIDE.ExtendMethod.StructOperHelpher):
// struct <-> byte[] through Marshal, and the length-prefixed string format FileDoc.CodeBytes writes
// (first byte = byte count, then the bytes in the system's default encoding).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace XFIDE.ExtendMethod
{
    public static class StructOperHelpher
    {
        public static byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            var bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        public static object BytesToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            if (bytes == null || bytes.Length < size) return null;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static string GetStrFromByte(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return string.Empty;
            int len = Math.Min(bytes[0], bytes.Length - 1);
            return Encoding.Default.GetString(bytes, 1, len);
        }
    }
}
