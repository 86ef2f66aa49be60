/*
 * Supports a command-line tool that builds, packages, watermarks and inspects bid response files.
 * Logger writes timestamped lines to a daily file and to stderr, and Stage wraps steps with
 * timing. OutputNameResolver picks output paths; for formal output it also stamps a fresh
 * 8-character TbGuid into the loaded configuration, and PdfWatermarker writes that value three
 * times on every page and checks the count by text extraction. ProjectPackager refreshes
 * attachment hashes, saves and zips the build folder, while TenderInspector and ResponseInspector
 * open a tender file or a decrypted response and write plain-text reports. RuntimePaths checks the
 * required runtime files and fills the shared static path settings, and TgCtrlApiSignProtocol only
 * issues a signing call after a PIN check passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PMSFramework.Core;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// Until Init sets _file, Write skips the file and sends lines only to stderr, so Init must run
    /// before any log output is needed on disk.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Serializes file appends, so the message line and the exception text that follows it are
        /// not interleaved with lines from other threads.
        /// </summary>
        private static readonly object Sync = new object();
        private static string _file;

        /// <summary>
        /// The date in the file name is fixed when Init runs, so a run that crosses midnight keeps
        /// writing to the first day's file.
        /// </summary>
        public static void Init()
        {
            var root = Path.Combine(DataRoot.Get(), "logs");
            Directory.CreateDirectory(root);
            _file = Path.Combine(root, "AutoBidValtatoCli_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        public static void Info(string message) { Write("INFO", message, null); }
        public static void Warn(string message) { Write("WARN", message, null); }
        public static void Error(string message, Exception error) { Write("ERROR", message, error); }

        /// <summary>
        /// Logs the start, then logs completion with the elapsed milliseconds and returns the
        /// action's result unchanged. On an exception it logs the failure with the exception text
        /// and rethrows with a bare throw, which keeps the original stack trace.
        /// </summary>
        public static T Stage<T>(string name, Func<T> action)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            Info("Stage start: " + name);
            try
            {
                var result = action();
                Info("Stage complete: " + name + ", elapsed_ms=" + sw.ElapsedMilliseconds);
                return result;
            }
            catch (Exception ex)
            {
                Error("Stage failed: " + name + ", elapsed_ms=" + sw.ElapsedMilliseconds, ex);
                throw;
            }
        }

        /// <summary>
        /// The full exception text goes to the file only, on the line after the message. Stderr
        /// gets just the message line, and that write happens outside the lock.
        /// </summary>
        private static void Write(string level, string message, Exception error)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
            lock (Sync)
            {
                if (!String.IsNullOrEmpty(_file))
                {
                    File.AppendAllText(_file, line + Environment.NewLine, System.Text.Encoding.UTF8);
                    if (error != null) File.AppendAllText(_file, error + Environment.NewLine, System.Text.Encoding.UTF8);
                }
            }
            var stderr = Console.Error;
            stderr.WriteLine(line);
        }
    }

    /// <summary>
    /// Turns command-line options and the loaded project into output file paths. Any directory it
    /// resolves is created as a side effect.
    /// </summary>
    internal static class OutputNameResolver
    {
        public const string ProjectExtension = ".响应项目(非正式响应文件)";
        public const string FormalExtension = ".响应文件";

        /// <summary>
        /// An explicit Output that does not look like a directory is returned as given. Otherwise
        /// the name is the project name, or the tender file name without extension when the project
        /// name is blank. For example, a blank ProjectName and a TenderFile of C:\in\abc.zb give
        /// abc plus ProjectExtension in the resolved directory.
        /// </summary>
        public static string Project(CliOptions options, ITbDataContext context)
        {
            if (!String.IsNullOrWhiteSpace(options.Output) && !IsDirectory(options.Output)) return options.Output;
            var dir = Directory(options);
            var basename = Safe(String.IsNullOrWhiteSpace(context.ProjectName)
                ? Path.GetFileNameWithoutExtension(options.TenderFile) : context.ProjectName);
            return Path.Combine(dir, basename + ProjectExtension);
        }

        /// <summary>
        /// The new TbGuid is written into Configuration, and into BulidConfiguration when it
        /// exists, before the early return, so even an explicit Output path gets a fresh value.
        /// Each call replaces the previous TbGuid. The bidder name comes from the configuration
        /// token and falls back to options.Bidder, giving a name such as bidder(1A2B3C4D) plus
        /// FormalExtension.
        /// </summary>
        public static string Formal(CliOptions options, ITbDataContext context)
        {
            // The first 8 characters of a GUID string are its first hex group, so the value is 8
            // upper-case hex digits.
            var guid = Guid.NewGuid().ToString().ToUpperInvariant().Substring(0, 8);
            context.Configuration.TbGuid = guid;
            ClientParity.EnsureTbGuid(context.Configuration);
            if (context.BulidConfiguration != null) { context.BulidConfiguration.TbGuid = guid; ClientParity.EnsureTbGuid(context.BulidConfiguration); }
            if (!String.IsNullOrWhiteSpace(options.Output) && !IsDirectory(options.Output)) return options.Output;
            var bidder = FieldWriter.Get(context.Configuration, ServiceContract.drarolia.Consts.PmsConsts.TokenTbr);
            if (String.IsNullOrWhiteSpace(bidder)) bidder = options.Bidder;
            return Path.Combine(Directory(options), Safe(bidder + "(" + guid + ")") + FormalExtension);
        }

        /// <summary>
        /// Precedence is OutputDirectory, then Output when it looks like a directory, then the
        /// parent of Output, then the parent of BidPdf. The chosen folder is always created and
        /// returned as a full path.
        /// </summary>
        private static string Directory(CliOptions options)
        {
            var dir = options.OutputDirectory;
            if (String.IsNullOrWhiteSpace(dir) && IsDirectory(options.Output)) dir = options.Output;
            if (String.IsNullOrWhiteSpace(dir) && !String.IsNullOrWhiteSpace(options.Output)) dir = Path.GetDirectoryName(options.Output);
            if (String.IsNullOrWhiteSpace(dir)) dir = Path.GetDirectoryName(options.BidPdf);
            return DirectoryInfo(dir).FullName;
        }

        private static DirectoryInfo DirectoryInfo(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Any path without an extension counts as a directory even when it does not exist. So
        /// out\result is treated as a folder, while out\v1.2 is treated as a file name.
        /// </summary>
        private static bool IsDirectory(string path)
        {
            return !String.IsNullOrWhiteSpace(path) && (System.IO.Directory.Exists(path) || String.IsNullOrEmpty(Path.GetExtension(path)));
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name, path separators included, with
        /// an underscore, so A/B becomes A_B.
        /// </summary>
        private static string Safe(string value)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) value = value.Replace(c, '_');
            return value;
        }
    }

    internal static class PdfWatermarker
    {
        /// <summary>
        /// Validates the source, the GUID and the font before opening anything. The font
        /// SIMFANG.TTF is looked up in the application base directory first, then next to this
        /// assembly. After stamping, the target is read again and must contain exactly three copies
        /// of tbGuid per page, or InvalidDataException is thrown.
        /// </summary>
        public static string Apply(string sourcePdf, string targetPdf, string tbGuid)
        {
            if (!File.Exists(sourcePdf)) throw new FileNotFoundException("待加水印 PDF 不存在。", sourcePdf);
            if (String.IsNullOrWhiteSpace(tbGuid)) throw new ArgumentException("TbGuid 为空，不能生成动态水印。");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPdf)));
            var font = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SIMFANG.TTF");
            if (!File.Exists(font)) font = Path.Combine(Path.GetDirectoryName(typeof(PdfWatermarker).Assembly.Location), "SIMFANG.TTF");
            if (!File.Exists(font)) throw new FileNotFoundException("缺少客户端水印字体 SIMFANG.TTF。", font);
            iTextSharp.text.pdf.PdfReader reader = null;
            iTextSharp.text.pdf.PdfStamper stamper = null;
            try
            {
                reader = new iTextSharp.text.pdf.PdfReader(sourcePdf);
                // iTextSharp 5's PdfReader.unethicalreading switch: the served LGPL port (iText 4) has none.
                stamper = new iTextSharp.text.pdf.PdfStamper(reader, new FileStream(targetPdf, FileMode.Create));
                // Only page 1's size is read, so on pages of another size the stamp positions are
                // still computed from page 1's centre.
                iTextSharp.text.Rectangle size = reader.GetPageSize(1);
                float width = size.Width;
                float height = size.Height;
                // Identity-H encoding with embedding set to true lets the text use the TrueType
                // font's glyphs directly, and keeps the font inside the output PDF.
                var baseFont = iTextSharp.text.pdf.BaseFont.CreateFont(font, "Identity-H", true);
                // FillOpacity 0.5 makes each stamped line half transparent over the page content.
                var graphicsState = new iTextSharp.text.pdf.PdfGState { FillOpacity = 0.5f };
                for (int pageIndex = 1; pageIndex <= reader.NumberOfPages; pageIndex++)
                {
                    var screen = stamper.GetOverContent(pageIndex);
                    screen.SetGState(graphicsState);
                    screen.BeginText();
                    screen.SetColorFill(iTextSharp.text.BaseColor.Black);
                    screen.SetFontAndSize(baseFont, 16);
                    screen.SetTextMatrix(0, 0);
                    // Three copies are drawn, each rotated 45 degrees, relative to page 1's
                    // centre: at the centre, at (+100, -400) and at (-260, +200). On a 595 x 842
                    // page these fall at (297.5, 421), (397.5, 21) and (37.5, 621).
                    screen.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, tbGuid, width / 2f, height / 2f, 45);
                    screen.ShowTextAligned(iTextSharp.text.Element.ALIGN_BOTTOM, tbGuid, width / 2f + 100, height / 2f - 400, 45);
                    screen.ShowTextAligned(iTextSharp.text.Element.ALIGN_BOTTOM, tbGuid, width / 2f - 260, height / 2f + 200, 45);
                    screen.EndText();
                }
            }
            finally
            {
                // Closing the stamper writes out the target file and closes its stream. This is
                // why the count check runs only after this block.
                if (stamper != null) stamper.Close();
                if (reader != null) reader.Close();
            }

            int pages;
            var count = Count(targetPdf, tbGuid, out pages);
            // For example, 4 pages expect 12 matches, so an extraction that finds 11 or 13 fails.
            // A document with no pages also fails.
            var expected = pages * 3;
            if (pages <= 0 || count != expected) throw new InvalidDataException("TbGuid 水印校验失败：pages=" + pages + ", expected=" + expected + ", actual=" + count);
            Logger.Info("TbGuid watermark applied: guid=" + tbGuid + ", pages=" + pages + ", per_page=3, total=" + count + ", output=" + targetPdf);
            return targetPdf;
        }

        /// <summary>
        /// Counts non-overlapping ordinal matches of value in the extracted text of each page and
        /// sums them over all pages. The page count is returned through pages, and the reader is
        /// closed even if extraction throws.
        /// </summary>
        private static int Count(string pdf, string value, out int pages)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            try
            {
                pages = reader.NumberOfPages;
                int count = 0;
                for (int i = 1; i <= pages; i++)
                {
                    string text = iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, i) ?? "";
                    int index = 0;
                    // Moving index past each match keeps matches from overlapping. This relies on
                    // a non-empty value, which Apply's whitespace check ensures.
                    while ((index = text.IndexOf(value, index, StringComparison.Ordinal)) >= 0)
                    {
                        count++;
                        index += value.Length;
                    }
                }
                return count;
            }
            finally
            {
                reader.Close();
            }
        }
    }

    internal static class ProjectPackager
    {
        /// <summary>
        /// Hashes are refreshed before Save, so the saved configuration carries the current hashes
        /// before the build folder is zipped. Success needs the zip call to report true, the output
        /// file to exist, and that file to be at least 10 KiB (10240 bytes). A smaller archive
        /// returns false.
        /// </summary>
        public static bool SaveBuildAsNonFormalProject(ITbDataContext context, string output)
        {
            UpdateAttachmentHashes(context);
            context.Save();
            var dir = Path.GetDirectoryName(output);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            var ok = PMZip.PmZipUtils.Zip7Z(context.BuildPath, output, "", 3);
            return ok && File.Exists(output) && new FileInfo(output).Length >= 10 * 1024;
        }

        public static void UpdateAttachmentHashes(ITbDataContext context)
        {
            // Returns quietly when the context, build configuration or attachment set is null. An
            // attachment whose file is not found under BuildPath keeps its previous FileHash.
            if (context == null || context.BulidConfiguration == null || context.BulidConfiguration.Attachments == null) return;
            foreach (var attachment in context.BulidConfiguration.Attachments.AttachmentList)
            {
                var path = Path.Combine(context.BuildPath, attachment.Value ?? "");
                if (File.Exists(path))
                {
                    using (var sha = System.Security.Cryptography.SHA256.Create())
                    using (var stream = File.OpenRead(path))
                    {
                        var bytes = sha.ComputeHash(stream);
                        var value = new System.Text.StringBuilder(bytes.Length * 2);
                        // Formats each byte as two lower-case hex digits, giving a 64-character
                        // SHA-256 string.
                        foreach (var b in bytes) value.Append(b.ToString("x2"));
                        attachment.FileHash = value.ToString();
                    }
                }
            }
        }
    }

    internal static class TenderInspector
    {
        public static string Run(IBundleContext framework, string tenderFile, string output)
        {
            var builder = FrameworkBootstrap.Get<IZbDataContextBuilder>(framework);
            var staging = Path.Combine(DataRoot.Get(), "inspect-zb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(staging);
            var copy = Path.Combine(staging, Path.GetFileName(tenderFile));
            try
            {
                File.Copy(tenderFile, copy, true);
                var sourceHash = Sha256(tenderFile);
                // Sha256 returns upper-case hex without dashes. The comparison ignores case
                // anyway.
                if (!String.Equals(sourceHash, Sha256(copy), StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("交易文件工作副本校验失败。");
                var type = builder.GetFileType(copy);
                var context = builder.CreateDataContext(copy, type);
                if (context == null) throw new InvalidOperationException("velmetro IZbDataContextBuilder 无法打开交易文件。");
                Directory.CreateDirectory(output);
                var unpacked = Path.Combine(output, "unpacked");
                CopyTree(context.TemporaryPath, unpacked);
                var lines = new System.Collections.Generic.List<string>();
                lines.Add("滨江交易文件静态检查报告");
                lines.Add("File=" + tenderFile);
                lines.Add("SHA256=" + sourceHash);
                lines.Add("PackFileType=" + type);
                lines.Add("ProjectName=" + context.ProjectName);
                lines.Add("TemporaryPath=" + context.TemporaryPath);
                if (context.Configuration != null)
                {
                    lines.Add("PrjGuid=" + context.Configuration.PrjGuid);
                    lines.Add("Version=" + context.Configuration.Version);
                    // When Configuration is present, Summarys and its title list are read without
                    // a null check.
                    lines.Add("SummaryTitleCount=" + context.Configuration.Summarys.SummaryTitleList.Count);
                }
                lines.Add("");
                lines.Add("[files]");
                // Each entry is the path relative to unpacked with the leading backslash removed,
                // plus its byte length, such as sub\a.xml|1234.
                foreach (var file in Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories)) lines.Add(file.Substring(unpacked.Length).TrimStart('\\') + "|" + new FileInfo(file).Length);
                var report = Path.Combine(output, "tender-inspection.txt");
                File.WriteAllLines(report, lines.ToArray(), System.Text.Encoding.UTF8);
                return report;
            }
            finally
            {
                try { if (Directory.Exists(staging)) Directory.Delete(staging, true); }
                catch (Exception ex) { Logger.Warn("Failed to remove staged tender copy: " + ex.Message); }
            }
        }

        private static string Sha256(string file)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            using (var stream = File.OpenRead(file)) return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
        }

        /// <summary>
        /// Creates every subdirectory first, so empty folders are mirrored too, then copies each
        /// file to the same relative path and overwrites existing files.
        /// </summary>
        private static void CopyTree(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var directory in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(target, directory.Substring(source.Length).TrimStart('\\')));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var destination = Path.Combine(target, file.Substring(source.Length).TrimStart('\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination, true);
            }
        }
    }

    internal static class ResponseInspector
    {
        /// <summary>
        /// Copies the response file into the output folder, loads it as a container, and decrypts
        /// the session key with the chosen CA certificate. When a signature is present, it is
        /// verified against the same certificate. The body is then decrypted to decrypted-build.7z
        /// and unpacked without a password into a fresh unpacked folder. Finally filled-fields.txt
        /// is written, and its path is returned. Any failed step throws.
        /// </summary>
        public static string Run(IBundleContext framework, string responseFile, string outputDirectory, string preferredCertificateSerial, string preferredCertificatePublicKeySha256, string oauthInventoryPublicKeySha256s)
        {
            Directory.CreateDirectory(outputDirectory);
            var source = Path.Combine(outputDirectory, "source.响应文件");
            File.Copy(responseFile, source, true);
            ServiceContract.drarolia.Public.BidFileInfor info;
            using (var doc = new ServiceContract.drarolia.Public.FileDoc())
            {
                if (!doc.LoadFromFile(source, out info) || info == null) throw new InvalidDataException("不是有效的 PMS 响应文件容器。");
                var encrypted = ESignBridge.Decrypt(info.EncryptData, preferredCertificateSerial, preferredCertificatePublicKeySha256, oauthInventoryPublicKeySha256s);
                // The signature check runs only when SignData is non-blank, so unsigned containers
                // skip it and the subject comparison.
                if (!String.IsNullOrWhiteSpace(info.SignData))
                {
                    var signature = ESignBridge.Verify(info.FileMd5, info.SignData, encrypted);
                    if (!signature.BooleanValue) throw new InvalidDataException("响应文件 CA 签名验证失败。");
                    // The subject of the decrypting certificate must equal the signer's subject
                    // exactly, compared ordinally.
                    if (!String.Equals(encrypted.Subject, signature.Subject, StringComparison.Ordinal)) throw new InvalidDataException("解密证书与签名验证证书不一致。");
                }
                var key = encrypted.Value;
                if (String.IsNullOrWhiteSpace(key)) throw new InvalidOperationException("CA 私钥无法解开响应文件会话密钥；请确认使用生成该文件的证书。");
                var decrypted = Path.Combine(outputDirectory, "decrypted-build.7z");
                if (!ServiceContract.drarolia.Public.FileDoc.DescryptFile(info.FileName, key, decrypted)) throw new InvalidDataException("响应文件主体解密失败。");
                key = null;
                var unpacked = Path.Combine(outputDirectory, "unpacked");
                // Clearing the folder first keeps files from an earlier inspection out of the
                // Files section of the report.
                if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
                Directory.CreateDirectory(unpacked);
                if (!PMZip.PmZipUtils.Un7Z(decrypted, unpacked, "")) throw new InvalidDataException("解密主体不是有效的无密码 7z 构建包。");
                var report = Path.Combine(outputDirectory, "filled-fields.txt");
                WriteReport(report, responseFile, info, unpacked, encrypted.Subject);
                return report;
            }
        }

        /// <summary>
        /// Writes the header fields, then deserializes the unpacked template configuration. It
        /// throws if that file is missing, or if a non-blank bidder token, once trimmed, differs
        /// from the certificate name. It then lists non-blank summary and single-tender values, all
        /// attachments, and all unpacked files sorted by path with their sizes, in tab-separated
        /// columns.
        /// </summary>
        private static void WriteReport(string report, string source, ServiceContract.drarolia.Public.BidFileInfor info, string unpacked, string certificateName)
        {
            var lines = new System.Collections.Generic.List<string>();
            lines.Add("滨江手工响应文件解密检查");
            lines.Add("Source=" + source);
            lines.Add("FileType=" + info.FileType);
            lines.Add("FileStatus=" + info.FileStatus);
            lines.Add("CAType=" + info.FileCryptType);
            lines.Add("CertificateName=" + certificateName);
            lines.Add("FileMd5=" + info.FileMd5);
            lines.Add("");
            var config = Path.Combine(unpacked, ServiceContract.drarolia.Consts.PmsConsts.TbTemplateFile);
            if (!File.Exists(config)) throw new FileNotFoundException("解包后缺少响应配置文件。", config);
            var configuration = ServiceContract.drarolia.Public.XmlSerializerHelper.XmlDeserializeFromFile<ServiceContract.drarolia.Configuration>(config, System.Text.Encoding.UTF8, true);
            var tbr = FieldWriter.Get(configuration, ServiceContract.drarolia.Consts.PmsConsts.TokenTbr);
            // A blank bidder token skips this check. A null certificate name is compared as an
            // empty string.
            if (!String.IsNullOrWhiteSpace(tbr) && !String.Equals(tbr.Trim(), (certificateName ?? "").Trim(), StringComparison.Ordinal)) throw new InvalidDataException("响应人与用于解密的 CA 证书单位不一致。CA=" + certificateName + "，响应人=" + tbr);
            lines.Add("[SummaryFields]");
            foreach (var title in configuration.Summarys.SummaryTitleList)
                foreach (var group in title.SummaryItemList)
                    foreach (var item in group.SummaryItemList.Where(x => !String.IsNullOrWhiteSpace(x.Value)))
                        lines.Add(Clean(title.Token) + "\t" + Clean(item.Token) + "\t" + Clean(item.Text) + "\t" + Clean(item.Value));
            lines.Add("");
            lines.Add("[SingTenderFields]");
            if (configuration.SingTenders != null) foreach (var item in configuration.SingTenders.SingTenderList.Where(x => !String.IsNullOrWhiteSpace(x.Value))) lines.Add(Clean(item.Token) + "\t" + Clean(item.Text) + "\t" + Clean(item.Value));
            lines.Add("");
            lines.Add("[Attachments]");
            if (configuration.Attachments != null) foreach (var item in configuration.Attachments.AttachmentList) lines.Add(Clean(item.Token) + "\t" + Clean(item.DisplayName) + "\t" + Clean(item.Value) + "\t" + Clean(item.FileHash));
            lines.Add("");
            lines.Add("[Files]");
            foreach (var file in Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories).OrderBy(x => x)) lines.Add(file.Substring(unpacked.Length).TrimStart('\\') + "\t" + new FileInfo(file).Length);
            File.WriteAllLines(report, lines.ToArray(), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Null becomes an empty string. CR, LF and tab each become a space, so every record stays
        /// on one line and the tab-separated columns do not shift.
        /// </summary>
        private static string Clean(string value) { return (value ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\t", " "); }
    }

    internal static class RuntimeAssetValidator
    {
        /// <summary>
        /// Checks the files in the order listed and throws FileNotFoundException at the first one
        /// that is missing.
        /// </summary>
        public static void ValidateCommon(string runtimeRoot)
        {
            Require(runtimeRoot, "version.ini");
            Require(runtimeRoot, Path.Combine("Config", "Input", "MobileCaConfig.xml"));
            Require(runtimeRoot, Path.Combine("Config", "Input", "DzpbVar.xml"));
            Require(runtimeRoot, "7z-32.dll");
            Require(runtimeRoot, "7z.dll");
            Require(runtimeRoot, "SQLite.Interop.dll");
        }

        /// <summary>
        /// Both paths are made absolute and compared case-insensitively. An assembly loaded from
        /// anywhere other than runtimeRoot\assemblyName throws InvalidDataException.
        /// </summary>
        public static void ValidateManagedAssemblyOrigin(string runtimeRoot, string assemblyName, string assemblyLocation)
        {
            var expected = Path.GetFullPath(Path.Combine(runtimeRoot, assemblyName));
            var actual = Path.GetFullPath(assemblyLocation ?? String.Empty);
            if (!String.Equals(expected, actual, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("滨江托管程序集发生跨地区串用：" + assemblyName + "，期望=" + expected + "，实际=" + actual + "。");
        }

        private static string Require(string root, string relativePath)
        {
            var file = Path.Combine(root, relativePath);
            if (!File.Exists(file)) throw new FileNotFoundException("程序发布目录缺少文件：" + relativePath + "。请重新运行 tools\\prepare_local_assets.ps1。", file);
            return file;
        }
    }

    internal static class RuntimePaths
    {
        /// <summary>
        /// Validation runs first, so none of the static paths are changed when a required runtime
        /// file is missing. Directory settings built with Slash or DirectorySeparatorChar end in a
        /// separator. The temporary folders live under the data root rather than the app root and
        /// are created here.
        /// </summary>
        public static void Configure(string appRoot)
        {
            var full = Slash(Path.GetFullPath(appRoot));
            RuntimeAssetValidator.ValidateCommon(full);
            ServiceContract.drarolia.Public.AppHelper.AppDir = full;
            ServiceContract.drarolia.Public.AppHelper.AppTemplatesDir = Path.Combine(full, "templates") + Path.DirectorySeparatorChar;
            ServiceContract.drarolia.Public.AppHelper.AppBidTemplateDir = Path.Combine(full, "BidTemplate") + Path.DirectorySeparatorChar;
            ServiceContract.drarolia.Public.AppHelper.AppMyProjectDir = Path.Combine(full, "我的工程") + Path.DirectorySeparatorChar;
            // FilePath is set to the same folder as AppMyProjectDir.
            ServiceContract.drarolia.Public.AppHelper.FilePath = ServiceContract.drarolia.Public.AppHelper.AppMyProjectDir;
            ServiceContract.drarolia.Public.AppHelper.AppBusAreasChose = Path.Combine(full, "Config", "UI", "Areas.xml");
            ServiceContract.drarolia.Public.AppHelper.BusConfFilePath = Path.Combine(full, "templates", "商务标", "BusConf.xml");
            ServiceContract.drarolia.Public.AppHelper.CreTreeConfigPath = Path.Combine(full, "Config", "zixinbiao", "TreeNode.xml");
            ServiceContract.drarolia.Public.AppHelper.CreServiceConfigPath = Path.Combine(full, "Config", "zixinbiao", "ServiceConfig.xml");
            ServiceContract.drarolia.Public.AppHelper.HtmlTempletePath = Path.Combine(full, "Config", "zixinbiao", "Templete.html");
            ServiceContract.drarolia.Public.AppHelper.AppversionPath = Path.Combine(full, ServiceContract.drarolia.Public.AppHelper.Version);
            ServiceContract.drarolia.Public.AppHelper.MobileCaConfigPath = Path.Combine(full, "Config", "Input", "MobileCaConfig.xml");
            ServiceContract.drarolia.Public.AppHelper.DzpbVarPath = Path.Combine(full, "Config", "Input", "DzpbVar.xml");
            ServiceContract.drarolia.Public.AppHelper.DzpbVarWaterConservancyPath = Path.Combine(full, "Config", "Input", "DzpbVarWaterConservancy.xml");
            ServiceContract.drarolia.Public.AppHelper.InfoBackVarPath = Path.Combine(full, "Config", "Input", "ProjectInfo.xml");
            ServiceContract.drarolia.Public.AppHelper.AppXsdEnvolopeDir = Path.Combine(full, "Xsd", "Envolope") + Path.DirectorySeparatorChar;
            ServiceContract.drarolia.Public.AppHelper.AppXsdInfoDir = Path.Combine(full, "Xsd", "Info") + Path.DirectorySeparatorChar;
            var temporary = Path.Combine(DataRoot.Get(), "temporary");
            var temp = Path.Combine(temporary, "tempfile");
            ServiceContract.drarolia.Public.AppHelper.AppTemporaryDir = Slash(temporary);
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDir = Slash(temp);
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByHtml = Path.Combine(temp, "Html");
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByReport = Slash(Path.Combine(temp, "report"));
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByDownPath = Slash(Path.Combine(temporary, "download"));
            Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTemporaryDir);
            Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDir);
            Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByHtml);
            Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByReport);
            Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByDownPath);
        }

        /// <summary>
        /// Trims every trailing separator, then adds exactly one, so both C:\app and C:\app\\
        /// become C:\app\.
        /// </summary>
        private static string Slash(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }

    internal static class TgCtrlApiSignProtocol
    {
        /// <summary>
        /// Checks the arguments, then calls VerifyPin with the certificate serial and PIN. SignData
        /// is called only if that check does not throw, and its raw result is returned unchanged.
        /// </summary>
        internal static object VerifyThenSign(
            Func<string, IDictionary<string, object>, object> call,
            string certificateSerial,
            string pin,
            IDictionary<string, object> signParameters)
        {
            if (call == null) throw new ArgumentNullException("call");
            if (String.IsNullOrWhiteSpace(certificateSerial)) throw new InvalidOperationException("TGCtrlApi PIN 验证缺少证书序列号。");
            if (String.IsNullOrEmpty(pin)) throw new InvalidOperationException("CA PIN 为空。");
            if (signParameters == null) throw new ArgumentNullException("signParameters");
            EnsureVerifyPinSucceeded(call("VerifyPin", new Dictionary<string, object>
            {
                { "certSN", certificateSerial },
                { "pin", pin }
            }));
            return call("SignData", signParameters);
        }

        /// <summary>
        /// Accepts a dictionary, or JSON text that starts with a brace. errorCode is read first,
        /// with code as the fallback, and the check passes when the code is absent, "0" or "None".
        /// So {"errorCode":"1001"} throws, while {"code":0} passes because the number converts to
        /// "0". For non-dictionary results, only a false bool or the text "false", in any case,
        /// fails; any other value passes.
        /// </summary>
        internal static void EnsureVerifyPinSucceeded(object result)
        {
            var values = result as IDictionary<string, object>;
            if (values == null)
            {
                var text = result as string;
                if (!String.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("{"))
                {
                    // Malformed JSON is ignored here, which leaves values null so the bool and
                    // string checks below decide instead.
                    try { values = new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(text) as IDictionary<string, object>; }
                    catch { }
                }
            }
            if (values != null)
            {
                var code = Get(values, "errorCode");
                if (code.Length == 0) code = Get(values, "code");
                if (code.Length > 0 && code != "0" &&
                    !String.Equals(code, "None", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("TGCtrlApi VerifyPin failed: " + code);
                return;
            }
            if (result is bool && !(bool)result) throw new InvalidOperationException("TGCtrlApi VerifyPin failed.");
            if (String.Equals(Convert.ToString(result).Trim(), "false", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("TGCtrlApi VerifyPin failed.");
        }

        /// <summary>
        /// A missing key or a null value yields an empty string, which lets callers test Length
        /// instead of checking for null.
        /// </summary>
        private static string Get(IDictionary<string, object> values, string key)
        {
            object value;
            if (values == null || !values.TryGetValue(key, out value) || value == null) return "";
            return Convert.ToString(value);
        }
    }
}
