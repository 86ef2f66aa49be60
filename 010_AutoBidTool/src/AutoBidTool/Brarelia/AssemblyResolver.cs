/*
 * Hooks the AppDomain's AssemblyResolve event so that assemblies the runtime cannot find are
 * looked up under a base directory given once through Init. Each request first tries a fixed list
 * of candidate paths, then searches the Bundles folder recursively. The first existing file is
 * loaded with Assembly.LoadFrom. If nothing is found, the handler returns null and the load fails
 * as usual. Satellite resource and XML serializer assemblies are resolved the same way, but their
 * results are not logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AutoBidTool.Brarelia
{
    internal static class AssemblyResolver
    {
        /// <summary>
        /// Set by Init and read by every resolve callback, so Init must run before any assembly
        /// needs resolving through this handler.
        /// </summary>
        private static string _baseDir;

        public static void Init(string baseDir)
        {
            _baseDir = baseDir;
            // The handler is added on each call and is not removed, so calling Init twice
            // subscribes it twice.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromApp;
        }

        private static Assembly ResolveFromApp(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name + ".dll";
            var simpleName = new AssemblyName(args.Name).Name;
            // These flags only suppress log lines for these assemblies; they do not change how the
            // assemblies are resolved.
            var isResourceAssembly = simpleName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase);
            var isXmlSerializerAssembly = simpleName.EndsWith(".XmlSerializers", StringComparison.OrdinalIgnoreCase);

            var candidates = new[] { Path.Combine(_baseDir, name), Path.Combine(_baseDir, GetAssemblyFileAlias(simpleName)), Path.Combine(_baseDir, "Libs", name), Path.Combine(_baseDir, "Libs", GetAssemblyFileAlias(simpleName)), Path.Combine(_baseDir, "Bundles", simpleName, name) };
            var path = candidates.FirstOrDefault(File.Exists);
            if (path != null)
            {
                if (!isResourceAssembly && !isXmlSerializerAssembly)
                {
                    Logger.Info("Resolved assembly: " + args.Name + " -> " + path);
                }
                return Assembly.LoadFrom(path);
            }

            // Also search recursively in Bundles
            var bundlesDir = Path.Combine(_baseDir, "Bundles");
            if (Directory.Exists(bundlesDir))
            {
                // With copies in several subfolders, whichever file GetFiles returns first is
                // loaded.
                path = Directory.GetFiles(bundlesDir, name, SearchOption.AllDirectories).FirstOrDefault();
                if (path != null)
                {
                    if (!isResourceAssembly && !isXmlSerializerAssembly)
                    {
                        Logger.Info("Resolved assembly: " + args.Name + " -> " + path);
                    }
                    return Assembly.LoadFrom(path);
                }
            }

            if (!isResourceAssembly && !isXmlSerializerAssembly)
            {
                Logger.Warn("Assembly not resolved: " + args.Name);
            }
            return null;
        }

        /// <summary>
        /// Maps one specific simple name, compared ignoring case, to a differently named file.
        /// Every other name simply gets ".dll" appended.
        /// </summary>
        private static string GetAssemblyFileAlias(string assemblySimpleName)
        {
            if (string.Equals(assemblySimpleName, "itext.licensekey", StringComparison.OrdinalIgnoreCase))
                return "itextsharp.licensekey.dll";
            return assemblySimpleName + ".dll";
        }
    }
}
