using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// Mono mend: Type.GetTypeFromProgID is not implemented off Windows. There the control is looked up by its ProgID
    /// among the managed TG*.dll beside the exe; on Windows the registered COM class is used as written.
    /// </summary>
    internal static class ComProgId
    {
        public static Type GetType(string progId)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return Type.GetTypeFromProgID(progId);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "TG*.dll"))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetExportedTypes(); }
                catch (BadImageFormatException) { continue; }
                foreach (var type in types)
                {
                    var attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                    if (attribute != null && string.Equals(attribute.Value, progId, StringComparison.OrdinalIgnoreCase)) return type;
                }
            }
            return null;
        }
    }
}
