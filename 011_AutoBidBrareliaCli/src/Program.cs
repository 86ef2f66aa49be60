/*
 * Provides the pieces of a command-line tool that opens a bid file and writes a text inspection
 * report about it. ArgReader reads flag/value pairs from the argument array, and AssemblyResolver
 * lets the runtime load dependencies from the base directory, Libs or Bundles folders once Init
 * has run. BidInspector.Inspect opens the bid file through the supplied builder, copies its
 * temporary unpacked contents into the inspect directory, and builds the report from that copy.
 * The report covers key-file presence, sign.xml lines, attachment entries, per-PDF seal counts
 * from PdfSealInspector, and a full file list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.tb;

namespace AutoBidBrareliaCli
{
    internal static class ArgReader
    {
        /// <summary>
        /// Returns the value after the first case-insensitive match of name, or null; the loop
        /// stops one short of the end, so a flag given as the last argument counts as absent.
        /// </summary>
        public static string GetArg(string[] args, string name)
        {
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                    return args[i + 1];
            }
            return null;
        }

        /// <summary>
        /// Lazily yields the value after every match, so a repeated flag such as "-x a -x b" gives
        /// "a" then "b".
        /// </summary>
        public static IEnumerable<string> GetArgs(string[] args, string name)
        {
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                    yield return args[i + 1];
            }
        }

        /// <summary>
        /// Matches any position, including a value that happens to equal the flag name.
        /// </summary>
        public static bool HasArg(string[] args, string name)
        {
            return args.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A missing, empty or whitespace value gives defaultValue; any other text that is not an
        /// integer throws, so a typo fails instead of silently using the default.
        /// </summary>
        public static int GetIntArg(string[] args, string name, int defaultValue)
        {
            var value = GetArg(args, name);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            int result;
            if (!int.TryParse(value, out result))
                throw new ArgumentException(name + " must be an integer: " + value);
            return result;
        }
    }

    internal static class AssemblyResolver
    {
        private static string _baseDir;

        /// <summary>
        /// Each call stores the directory and adds another handler subscription; it must run before
        /// any type from an unresolved assembly is first used.
        /// </summary>
        public static void Init(string baseDir)
        {
            _baseDir = baseDir;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromApp;
        }

        /// <summary>
        /// Searches in a fixed order: the base directory, Libs, Bundles/&lt;simple name&gt;/, then
        /// a recursive search of all of Bundles taking the first hit; for a request such as "Foo,
        /// Culture=neutral" the file sought is Foo.dll. Returning null lets the runtime report the
        /// load failure.
        /// </summary>
        private static Assembly ResolveFromApp(object sender, ResolveEventArgs args)
        {
            var assemblyName = new AssemblyName(args.Name).Name + ".dll";
            var assemblySimpleName = new AssemblyName(args.Name).Name;
            // Resource and serializer assemblies are often probed and legitimately absent, so for
            // them both the success and the failure log lines are skipped.
            var isSatelliteResource = assemblySimpleName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase) ||
                assemblySimpleName.EndsWith(".XmlSerializers", StringComparison.OrdinalIgnoreCase);
            var roots = new[] {
                Path.Combine(_baseDir, assemblyName),
                Path.Combine(_baseDir, "Libs", assemblyName),
                Path.Combine(_baseDir, "Bundles", assemblySimpleName, assemblyName)
            };
            var found = roots.FirstOrDefault(File.Exists);

            if (found != null)
            {
                if (!isSatelliteResource)
                    Logger.Info("Resolved assembly: " + args.Name + " -> " + found);
                return Assembly.LoadFrom(found);
            }

            var bundleRoot = Path.Combine(_baseDir, "Bundles");
            if (Directory.Exists(bundleRoot))
            {
                found = Directory.GetFiles(bundleRoot, assemblyName, SearchOption.AllDirectories).FirstOrDefault();
                if (found != null)
                {
                    if (!isSatelliteResource)
                        Logger.Info("Resolved assembly: " + args.Name + " -> " + found);
                    return Assembly.LoadFrom(found);
                }
            }

            if (!isSatelliteResource)
                Logger.Warn("Assembly not resolved: " + args.Name);
            return null;
        }
    }

    internal static class BidInspector
    {
        public static string Inspect(
            string baseDir,
            ITbDataContextBuilder builder,
            string bidFile,
            string inspectDir)
        {
            Logger.Info("Inspect started. BidFile=" + bidFile + ", InspectDir=" + inspectDir);
            if (!Directory.Exists(inspectDir))
                Directory.CreateDirectory(inspectDir);

            // A null context is turned into an exception so the steps below never see a null.
            var dataContext = builder.CreateDataContext("", bidFile);
            if (dataContext == null)
                throw new InvalidOperationException("Open bid file failed. It may require the matching CA lock or the file is invalid.");

            var unpackedDir = Path.Combine(inspectDir, "unpacked");
            // Deleting an earlier copy keeps files from a previous inspection out of the listing
            // and checks.
            if (Directory.Exists(unpackedDir))
                Directory.Delete(unpackedDir, true);
            CopyDirectory(dataContext.TemporaryPath, unpackedDir);
            Logger.Info("Unpacked directory copied: " + unpackedDir);

            var reportPath = Path.Combine(inspectDir, "inspection-report.txt");
            WriteReport(baseDir, reportPath, bidFile, unpackedDir, dataContext);
            Logger.Info("Inspect report written: " + reportPath);
            return reportPath;
        }

        /// <summary>
        /// Sections appear in the order of the Append calls below; every Configuration property
        /// read is guarded because the context may carry no configuration.
        /// </summary>
        private static void WriteReport(string baseDir, string reportPath, string bidFile, string unpackedDir, ITbDataContext dataContext)
        {
            var lines = new List<string>();
            lines.Add("AutoBidBrareliaCli 投标文件检查报告");
            lines.Add("生成时间: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            lines.Add("");
            lines.Add("[基础信息]");
            lines.Add("投标文件: " + bidFile);
            lines.Add("解包目录: " + unpackedDir);
            lines.Add("原临时目录: " + dataContext.TemporaryPath);
            lines.Add("项目名: " + Safe(dataContext.ProjectName));
            lines.Add("文件名: " + Safe(dataContext.FileName));
            lines.Add("BuildPath: " + Safe(dataContext.BuildPath));
            lines.Add("JmClass: " + Safe(dataContext.JmClass));
            lines.Add("BidFileType: " + dataContext.BidFileType.ToString());
            lines.Add("TbGuid: " + Safe(dataContext.Configuration == null ? null : dataContext.Configuration.TbGuid));
            lines.Add("PrjGuid: " + Safe(dataContext.Configuration == null ? null : dataContext.Configuration.PrjGuid));
            lines.Add("Version: " + Safe(dataContext.Configuration == null ? null : dataContext.Configuration.Version));
            lines.Add("投标单位: " + Safe(FieldWriter.GetSummaryValue(dataContext.Configuration, PmsConsts.NodeTokenTb, PmsConsts.TokenTbr)));
            lines.Add("");

            AppendFileChecks(lines, unpackedDir);
            AppendSignXml(lines, unpackedDir);
            AppendAttachments(lines, "Configuration.Attachments", dataContext.Configuration, unpackedDir);
            AppendAttachments(lines, "BulidConfiguration.Attachments", dataContext.BulidConfiguration, unpackedDir);
            AppendPdfChecks(baseDir, lines, unpackedDir);
            AppendFileList(lines, unpackedDir);

            // Encoding.UTF8 writes a byte-order mark, which keeps the non-ASCII headings readable
            // in editors that guess encodings.
            File.WriteAllLines(reportPath, lines.ToArray(), Encoding.UTF8);
        }

        private static void AppendFileChecks(List<string> lines, string unpackedDir)
        {
            // Both BuildConfiguration.xml and BulidConfiguration.xml are listed, so each spelling
            // is reported on its own line.
            var keyFiles = new[] {
                "Configuration.xml",
                "BuildConfiguration.xml",
                "BulidConfiguration.xml",
                "sign.xml",
                "version.ini",
                "InputInterface.xml",
                "ReviewConfiguration.xml",
                "tb.db"
            };

            lines.Add("[关键文件]");
            foreach (var file in keyFiles)
            {
                var path = Path.Combine(unpackedDir, file);
                lines.Add((File.Exists(path) ? "存在: " : "缺失: ") + file);
            }
            lines.Add("");
        }

        private static void AppendSignXml(List<string> lines, string unpackedDir)
        {
            lines.Add("[sign.xml 签章配置]");
            var signXml = Path.Combine(unpackedDir, "sign.xml");
            if (!File.Exists(signXml))
            {
                lines.Add("未找到 sign.xml");
                lines.Add("");
                return;
            }

            // Line-based text match rather than XML parsing: any line containing "<sign" is kept,
            // so a tag split over several lines shows only its first line.
            var signLines = File.ReadAllLines(signXml, Encoding.UTF8)
                .Where(line => line.IndexOf("<sign", StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray();
            if (signLines.Length == 0)
                lines.Add("未发现 <sign> 节点。");
            foreach (var line in signLines)
                lines.Add(line.Trim());
            lines.Add("");
        }

        private static void AppendAttachments(List<string> lines, string title, Configuration configuration, string unpackedDir)
        {
            lines.Add("[" + title + "]");
            if (configuration == null || configuration.Attachments == null || configuration.Attachments.AttachmentList == null)
            {
                lines.Add("无附件配置。");
                lines.Add("");
                return;
            }

            lines.Add("附件数量: " + configuration.Attachments.AttachmentList.Count);
            foreach (var attachment in configuration.Attachments.AttachmentList)
            {
                // A null Value becomes "", which makes path the unpacked directory itself, so
                // File.Exists reports False for it.
                var value = attachment.Value ?? "";
                var path = Path.Combine(unpackedDir, value);
                lines.Add("Token=" + Safe(attachment.Token) +
                    ", DisplayName=" + Safe(attachment.DisplayName) +
                    ", FileType=" + Safe(attachment.FileType) +
                    ", Value=" + Safe(value) +
                    ", Exists=" + File.Exists(path));
            }
            lines.Add("");
        }

        private static void AppendPdfChecks(string baseDir, List<string> lines, string unpackedDir)
        {
            lines.Add("[PDF 与签章检查]");
            var pdfFiles = Directory.GetFiles(unpackedDir, "*.pdf", SearchOption.AllDirectories);
            if (pdfFiles.Length == 0)
            {
                lines.Add("未发现 PDF 文件。");
                lines.Add("");
                return;
            }

            foreach (var pdf in pdfFiles)
            {
                var rel = GetRelativePath(unpackedDir, pdf);
                var size = new FileInfo(pdf).Length;
                // Each PDF gets its own counts object, so a failure on one file is recorded in its
                // Error column without stopping the loop.
                var counts = PdfSealInspector.GetSealCounts(baseDir, pdf);
                lines.Add(rel +
                    " | Size=" + size +
                    " | TotalSign=" + counts.Total +
                    " | 公章=" + counts.Company +
                    " | 法人章=" + counts.Legal +
                    " | Error=" + Safe(counts.Error));
            }
            lines.Add("");
        }

        private static void AppendFileList(List<string> lines, string unpackedDir)
        {
            lines.Add("[解包文件清单]");
            // Sorted by full path with the default string comparer so the listing order is stable
            // between runs.
            foreach (var file in Directory.GetFiles(unpackedDir, "*", SearchOption.AllDirectories).OrderBy(f => f))
            {
                lines.Add(GetRelativePath(unpackedDir, file) + " | " + new FileInfo(file).Length + " bytes");
            }
            lines.Add("");
        }

        /// <summary>
        /// Directories are created first so empty folders are reproduced too; existing target files
        /// are overwritten.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var dir in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(destDir, GetRelativePath(sourceDir, dir)));
            }
            foreach (var file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(destDir, GetRelativePath(sourceDir, file));
                var parent = Path.GetDirectoryName(target);
                if (!Directory.Exists(parent))
                    Directory.CreateDirectory(parent);
                File.Copy(file, target, true);
            }
        }

        private static string GetRelativePath(string root, string path)
        {
            // Without the trailing separator the root would be treated as a file, and the example
            // above would come out as "unpacked/a b/c.pdf".
            var rootUri = new Uri(AppendDirectorySeparatorChar(root));
            var fileUri = new Uri(path);
            return Uri.UnescapeDataString(rootUri.MakeRelativeUri(fileUri).ToString())
                .Replace('/', Path.DirectorySeparatorChar);
        }

        private static string AppendDirectorySeparatorChar(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Maps null to "" so string concatenation in the report never prints odd placeholders.
        /// </summary>
        private static string Safe(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : value;
        }
    }

    /// <summary>
    /// Counts default to 0 and Error stays null when inspection succeeds.
    /// </summary>
    internal sealed class SealCounts
    {
        public int Total;
        public int Company;
        public int Legal;
        public string Error;
    }

    internal static class PdfSealInspector
    {
        /// <summary>
        /// Loads the plug-in library by reflection on every call and fills Total, Company and Legal
        /// from three queries in that order; an exception at any step keeps counts already set,
        /// leaves the rest at 0 and records its type and message in Error.
        /// </summary>
        public static SealCounts GetSealCounts(string baseDir, string pdf)
        {
            var counts = new SealCounts();
            try
            {
                var assembly = Assembly.LoadFrom(Path.Combine(baseDir, "Libs", "PlugInLib.dll"));
                var pdfType = assembly.GetType("PlugInLib.PDFClass", true);
                var reader = Activator.CreateInstance(pdfType);
                counts.Total = GetSealNum(pdfType, reader, pdf, "0");
                counts.Company = GetSealNum(pdfType, reader, pdf, "1");
                counts.Legal = GetSealNum(pdfType, reader, pdf, "2");
            }
            catch (Exception ex)
            {
                counts.Error = ex.GetType().Name + ": " + ex.Message;
            }
            return counts;
        }

        /// <summary>
        /// Late-bound call passing the PDF path, a fixed "0" and the seal type; the result is
        /// converted with Convert.ToInt32, so a null return becomes 0 and a non-numeric one throws
        /// into the caller's catch.
        /// </summary>
        private static int GetSealNum(Type pdfType, object reader, string pdf, string sealType)
        {
            var value = pdfType.InvokeMember(
                "GetSealNum",
                BindingFlags.InvokeMethod,
                null,
                reader,
                new object[] { pdf, "0", sealType });
            return Convert.ToInt32(value);
        }
    }
}
