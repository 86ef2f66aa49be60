/*
 * Runs a command-line tool that initialises logging and assembly resolution from the executable's
 * directory, parses and validates the options, and then runs one mode. The modes are template
 * export, template generation, bid inspection, and sign-only or bid-build, where the last two run
 * inside GlobalCaMutex.Execute. Process exit codes are 2 for usage, 1 for any unhandled exception,
 * 0 for the template modes, and otherwise whatever the workflow returns.
 * PmsRuntimePathConfigurator must set the static AppHelper temp paths before BidWorkflow is
 * created. OutputNameResolver and PathHelper choose the output file path; resolving a
 * software-style name generates a fresh TbGuid and writes it into the FileInfo summary node.
 * SignRuleParser turns repeated sign arguments into an ordered rule list.
 */
using System;
using AutoBidShared.Concurrency;

namespace AutoBidBrareliaCli
{
    internal static class AutoBid
    {
        /// <summary>
        /// Executable directory ending in exactly one separator; Run sets it first and passes it to
        /// Logger, AssemblyResolver and BidWorkflow.
        /// </summary>
        private static string BaseDir;

        /// <summary>
        /// The value returned by Run becomes the process exit code.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            return Run(args);
        }

        internal static int Run(string[] args)
        {
            try
            {
                // TrimEnd and then append normalises the trailing separator, so "C:\tool" and
                // "C:\tool\\" both become "C:\tool\".
                BaseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                // Both initialisers run before any option parsing or workflow code, so everything
                // after them can log and load dependencies from BaseDir.
                Logger.Init(BaseDir);
                AssemblyResolver.Init(BaseDir);
                Logger.Info("AutoBidBrareliaCli started.");
                Logger.Info("BaseDir: " + BaseDir);
                Logger.Info("Args: " + CliOptions.FormatArgsForLog(args));

                // With fewer than two arguments no option can carry its value, and --help or -h
                // anywhere in the list wins. Exit code 2 keeps this case apart from failures,
                // which return 1.
                if (args.Length < 2 || ArgReader.HasArg(args, "--help") || ArgReader.HasArg(args, "-h"))
                {
                    PrintUsage();
                    return 2;
                }

                // Parsing, validation, directory creation and the summary log run in that order.
                // Any exception they throw reaches the catch below and yields exit code 1.
                CliOptions options = CliOptions.Parse(args);
                options.Validate();
                options.EnsureOutputDirectories();
                options.LogSummary();

                // Export is tested before generation, so when both flags are set only export runs.
                // Both template modes return before Configure and the mutex, so they leave the
                // AppHelper temp directories untouched.
                if (options.ExportTemplate)
                {
                    TemplateExportResult exportResult = TemplateDescriptionExporter.Export(
                        options.DocxInput,
                        options.TemplateId,
                        options.TemplateJsonOutput,
                        options.Overwrite);
                    Logger.Info("Template exported. TemplateId=" + exportResult.TemplateId + ", Sections=" + exportResult.SectionCount + ", Paragraphs=" + exportResult.ParagraphCount + ", Tables=" + exportResult.TableCount + ", Output=" + exportResult.OutputPath);
                    Console.WriteLine("Sections : " + exportResult.SectionCount);
                    Console.WriteLine("Paragraphs: " + exportResult.ParagraphCount);
                    Console.WriteLine("Tables   : " + exportResult.TableCount);
                    Console.WriteLine("Exported : " + exportResult.OutputPath);
                    return 0;
                }

                if (options.GenerateTemplate)
                {
                    TemplateDocumentGenerator templateGenerator = new TemplateDocumentGenerator();
                    TemplateGenerationResult generationResult = templateGenerator.Generate(
                        options.TemplateJson,
                        options.DocxOutput,
                        options.Overwrite);
                    Logger.Info("Template generated. TemplateId=" + generationResult.TemplateId + ", Sections=" + generationResult.SectionCount + ", Paragraphs=" + generationResult.ParagraphCount + ", Tables=" + generationResult.TableCount + ", Output=" + generationResult.OutputPath);
                    Console.WriteLine("Template : " + generationResult.TemplateId);
                    Console.WriteLine("Sections : " + generationResult.SectionCount);
                    Console.WriteLine("Paragraphs: " + generationResult.ParagraphCount);
                    Console.WriteLine("Tables   : " + generationResult.TableCount);
                    Console.WriteLine("Generated: " + generationResult.OutputPath);
                    return 0;
                }

                // Configure must run before BidWorkflow is constructed, because it fills the
                // static AppHelper paths.
                PmsRuntimePathConfigurator.Configure();
                BidWorkflow workflow = new BidWorkflow(BaseDir);
                int exitCode;
                // Inspection runs without the mutex. Sign-only and bid-build go through
                // GlobalCaMutex.Execute, which receives a label naming the mode, Logger.Info and
                // Logger.Warn as log callbacks, and a delegate whose return value becomes
                // exitCode.
                if (options.InspectBid != null)
                {
                    exitCode = workflow.RunInspect(options);
                }
                else
                {
                    exitCode = GlobalCaMutex.Execute(
                        options.SignOnly ? "AutoBidBrareliaCli sign-only" : "AutoBidBrareliaCli bid-build",
                        Logger.Info,
                        Logger.Warn,
                        delegate
                        {
                            return options.SignOnly
                                ? workflow.RunSignOnly(options)
                                : workflow.RunBidBuild(options);
                        });
                }
                Logger.Info("AutoBidBrareliaCli finished. ExitCode=" + exitCode);
                return exitCode;
            }
            catch (Exception ex)
            {
                // Any exception is both logged and written in full to standard error, so a caller
                // without the log file still sees it.
                Logger.Error("Unhandled error.", ex);
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        /// <summary>
        /// Writes usage text to standard output; Run returns 2 after calling it.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("  AutoBidBrareliaCli.exe --project \"xxx.投标项目\" [--out-dir \"D:\\out\"]");
            Console.WriteLine("  AutoBidBrareliaCli.exe --zb-file \"xxx.招标文件\" --bid-pdf \"投标文件.pdf\" --bidder \"投标单位名称\" [--out-dir \"D:\\out\"]");
            Console.WriteLine("  AutoBidBrareliaCli.exe --zb-dir \"解压后的招标目录\" --bid-pdf \"投标文件.pdf\" --bidder \"投标单位名称\" [--out-dir \"D:\\out\"]");
            Console.WriteLine("                 [--out \"D:\\out\\xxx.投标文件\"] [--set TOKEN=value] ...");
            Console.WriteLine("                 [--signed-pdf-out \"D:\\out\\signed.pdf\"]");
            Console.WriteLine("                 [--sign-engine tg-v5-api]");
            Console.WriteLine("                 [--seal-source-pdf \"已盖章PDF，用于tg-v5-api提取印章外观\"]");
            Console.WriteLine("                 [--sign-pin-env BID_PIN --sign-rule company:any --sign-rule legal:any]");
            Console.WriteLine("                 tg-v5-api signs every PDF page with company and legal seals by fixed coordinates.");
            Console.WriteLine("  AutoBidBrareliaCli.exe --sign-only --bid-pdf \"in.pdf\" --signed-pdf-out \"signed.pdf\" --sign-pin-env BID_PIN --sign-rule company:any --sign-rule legal:any");
            Console.WriteLine("  AutoBidBrareliaCli.exe --inspect-bid \"xxx.投标文件\" [--inspect-out \"D:\\inspect\"]");
            Console.WriteLine("  AutoBidBrareliaCli.exe --export-template --docx-in \"template.docx\" --template-json-out \"template.json\" --template-id \"template-id\" [--overwrite]");
            Console.WriteLine("  AutoBidBrareliaCli.exe --generate-template --template-json \"Templates\\template1.json\" --docx-out \"D:\\out\\template1.docx\" [--overwrite]");
            Console.WriteLine();
            Console.WriteLine("Place AutoBidBrareliaCli.exe in the original bidding tool root directory before running.");
        }
    }

    internal static class OutputNameResolver
    {
        /// <summary>
        /// Checks run in a fixed order. A null context throws; then the output directory is chosen
        /// and created; then an explicit file path is returned as-is without touching TbGuid.
        /// Otherwise a new GUID is generated and the name is built as project + "(" + guid + ")" +
        /// extension. For example, project "ABC", guid "1A2B3C4D" and extension ".ext" give
        /// "ABC(1A2B3C4D).ext".
        /// </summary>
        public static string Resolve(ServiceContract.drarolia.tb.ITbDataContext dataContext, string requestedOutput, string requestedOutputDir, string fallbackDir)
        {
            if (dataContext == null)
            {
                throw new InvalidOperationException("TB context creation returned null.");
            }

            string outputDir = PathHelper.GetRequestedOutputDirectory(requestedOutput, requestedOutputDir, fallbackDir);
            // GetRequestedOutputDirectory can return null, for instance when the requested file
            // sits at a drive root; the current directory covers that case.
            if (string.IsNullOrWhiteSpace(outputDir))
            {
                outputDir = Environment.CurrentDirectory;
            }
            // The directory is created before the explicit-path return, so the parent folder of an
            // explicit output file also exists.
            if (!System.IO.Directory.Exists(outputDir))
            {
                System.IO.Directory.CreateDirectory(outputDir);
            }

            // An explicit path is used only when it looks like a file: it is non-blank, is not an
            // existing directory, does not end in a separator, and has an extension.
            if (!PathHelper.IsDirectoryOutput(requestedOutput) && !string.IsNullOrWhiteSpace(requestedOutput))
            {
                Logger.Info("Using explicit output path: " + requestedOutput);
                return requestedOutput;
            }

            // This must run before fileName is built, because the name reads Configuration.TbGuid,
            // which this call overwrites.
            EnsureSoftwareBidGuid(dataContext);
            // The name falls back in order: the summary value, then dataContext.ProjectName, then
            // a fixed default.
            string projectName = FieldWriter.GetSummaryValue(dataContext.Configuration, ServiceContract.drarolia.Consts.PmsConsts.NodeTokenTb, ServiceContract.drarolia.Consts.PmsConsts.TokenTbr);
            if (string.IsNullOrWhiteSpace(projectName))
            {
                projectName = dataContext.ProjectName;
            }
            if (string.IsNullOrWhiteSpace(projectName))
            {
                projectName = "投标文件";
            }

            string saveExt = GetTbSaveExt(dataContext.TemporaryPath, "SaveExt", ".已加密投标文件");
            string fileName = (projectName + "(" + dataContext.Configuration.TbGuid + ")" + saveExt);
            // Only the file name is sanitised, so invalid characters from the project name become
            // underscores while outputDir is kept as given.
            fileName = PathHelper.SanitizeFileName(fileName);
            string fullPath = System.IO.Path.Combine(outputDir, fileName);
            Logger.Info("Resolved software-style output path: " + fullPath);
            return fullPath;
        }

        /// <summary>
        /// Each call generates a new GUID and assigns it to Configuration.TbGuid before looking for
        /// the summary node. The file name therefore uses the new value even when the node is
        /// missing.
        /// </summary>
        private static void EnsureSoftwareBidGuid(ServiceContract.drarolia.tb.ITbDataContext dataContext)
        {
            // The result is the first dash-separated group of an upper-case GUID, which is 8 hex
            // digits such as "3F2504E0".
            string guid = System.Guid.NewGuid().ToString().ToUpperInvariant().Split('-')[0];
            dataContext.Configuration.TbGuid = guid;
            Logger.Info("Generated TbGuid: " + guid);

            ServiceContract.drarolia.SummaryTitle file = System.Linq.Enumerable.FirstOrDefault(
                dataContext.Configuration.Summarys.SummaryTitleList,
                delegate(ServiceContract.drarolia.SummaryTitle a) { return a.Token.Equals(ServiceContract.drarolia.Consts.PmsConsts.NodeTokenFileInfo); });
            // Without the FileInfo title or any child under it, the value lives only in
            // Configuration.TbGuid.
            if (file == null || file.SummaryItemList.Count == 0)
            {
                Logger.Warn("FileInfo summary node not found; Tb_Guid was not written to SummaryItem.");
                return;
            }

            // Only the first child of the FileInfo title is searched. An existing Tb_Guid item is
            // updated in place; otherwise a read-only string item is appended.
            ServiceContract.drarolia.SummaryItem item = System.Linq.Enumerable.FirstOrDefault(
                file.SummaryItemList[0].SummaryItemList,
                delegate(ServiceContract.drarolia.SummaryItem a) { return a.Token.Equals("Tb_Guid"); });
            if (item != null)
            {
                item.Value = guid;
            }
            else
            {
                file.SummaryItemList[0].SummaryItemList.Add(new ServiceContract.drarolia.SummaryItem
                {
                    Token = "Tb_Guid",
                    Text = "投标GUID",
                    Value = guid,
                    IsReadOnly = "1",
                    Kind = "string",
                    Required = "0",
                    Visible = "1",
                    DisplayName = ServiceContract.drarolia.Consts.PmsConsts.TbSummaryItemDisplayName
                });
            }
        }

        private static string GetTbSaveExt(string temporaryPath, string key, string defaultExt)
        {
            // A null temporaryPath becomes "", so Config.ini is then resolved against the current
            // directory.
            string config = System.IO.Path.Combine(temporaryPath ?? "", "Config.ini");
            string value = IniReader.ReadValue(config, "TBFile", key);
            if (string.IsNullOrWhiteSpace(value))
            {
                value = defaultExt;
            }
            // A missing leading dot is added, so "abc" becomes ".abc" while ".abc" is kept.
            value = value.StartsWith(".", StringComparison.Ordinal) ? value : "." + value;
            Logger.Info("TB save extension: " + value + " (Config=" + config + ")");
            return value;
        }
    }

    internal static class PathHelper
    {
        /// <summary>
        /// Sources are tried in priority order. An explicit directory comes first. Next is
        /// requestedOutput, either trimmed of trailing separators when it looks like a directory or
        /// else its parent, so "D:\out\a.x" gives "D:\out". Then comes fallbackPath, taken as-is if
        /// it exists as a directory or else its parent. Last is the current directory.
        /// </summary>
        public static string GetRequestedOutputDirectory(string requestedOutput, string requestedOutputDir, string fallbackPath)
        {
            if (!string.IsNullOrWhiteSpace(requestedOutputDir))
            {
                return requestedOutputDir;
            }
            if (!string.IsNullOrWhiteSpace(requestedOutput))
            {
                if (IsDirectoryOutput(requestedOutput))
                {
                    return requestedOutput.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                }
                string dir = System.IO.Path.GetDirectoryName(requestedOutput);
                return dir;
            }
            if (!string.IsNullOrWhiteSpace(fallbackPath))
            {
                if (System.IO.Directory.Exists(fallbackPath))
                {
                    return fallbackPath;
                }
                return System.IO.Path.GetDirectoryName(fallbackPath);
            }
            return Environment.CurrentDirectory;
        }

        /// <summary>
        /// Blank paths, existing directories, paths ending in either separator, and paths with no
        /// extension all count as directories. So "D:\out\bid" is true, and "D:\out\bid.pdf" is
        /// false unless that directory exists.
        /// </summary>
        public static bool IsDirectoryOutput(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return true;
            }
            if (System.IO.Directory.Exists(path))
            {
                return true;
            }
            if (path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) || path.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
            {
                return true;
            }
            return string.IsNullOrEmpty(System.IO.Path.GetExtension(path));
        }

        /// <summary>
        /// Each invalid file-name character is replaced one-for-one with '_', so the length never
        /// changes.
        /// </summary>
        public static string SanitizeFileName(string fileName)
        {
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            System.Text.StringBuilder sb = new System.Text.StringBuilder(fileName.Length);
            foreach (char ch in fileName)
            {
                sb.Append(System.Linq.Enumerable.Contains(invalid, ch) ? '_' : ch);
            }
            return sb.ToString();
        }
    }

    internal static class PmsRuntimePathConfigurator
    {
        /// <summary>
        /// Sets five static AppHelper paths under CommonApplicationData\AutoBid\temporary and then
        /// creates them. CreateDirectory does nothing for directories that already exist. Unlike
        /// the other four, the Html path is stored without a trailing separator.
        /// </summary>
        public static void Configure()
        {
            string tempRoot = System.IO.Path.Combine(
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AutoBid"),
                "temporary");
            string tempFile = System.IO.Path.Combine(tempRoot, "tempfile");

            ServiceContract.drarolia.Public.AppHelper.AppTemporaryDir = EnsureTrailingSeparator(tempRoot);
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDir = EnsureTrailingSeparator(tempFile);
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByHtml = System.IO.Path.Combine(tempFile, "Html");
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByReport = EnsureTrailingSeparator(System.IO.Path.Combine(tempFile, "report"));
            ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByDownPath = EnsureTrailingSeparator(System.IO.Path.Combine(tempRoot, "downLoad"));

            System.IO.Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTemporaryDir);
            System.IO.Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDir);
            System.IO.Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByHtml);
            System.IO.Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByReport);
            System.IO.Directory.CreateDirectory(ServiceContract.drarolia.Public.AppHelper.AppTempCopeDirByDownPath);
        }

        private static string EnsureTrailingSeparator(string path)
        {
            // Trailing separators of either kind collapse into a single DirectorySeparatorChar.
            return path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        }
    }

    internal static partial class SignRuleParser
    {
        /// <summary>
        /// Rules come out in a fixed order: every --sign-rule in argument order, then every
        /// --sign-position, then the keyword rules.
        /// </summary>
        public static System.Collections.Generic.List<SignRule> Parse(string[] args)
        {
            System.Collections.Generic.List<SignRule> rules = new System.Collections.Generic.List<SignRule>();
            string[] rawRules = System.Linq.Enumerable.ToArray(ArgReader.GetArgs(args, "--sign-rule"));
            foreach (string rawRule in rawRules)
            {
                rules.Add(ParseSignRule(rawRule));
            }
            string[] positions = System.Linq.Enumerable.ToArray(ArgReader.GetArgs(args, "--sign-position"));
            foreach (string position in positions)
            {
                rules.Add(ParsePositionRule(position));
            }
            string keyword = ArgReader.GetArg(args, "--sign-keyword");
            // Keyword rules are added only when --sign-keyword is non-blank. --sign-x and --sign-y
            // default to 0 and --sign-type defaults to "both". One rule is added per seal type
            // that ParseSealTypes returns, and all of them share the keyword and the shift.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                int shiftX = ArgReader.GetIntArg(args, "--sign-x", 0);
                int shiftY = ArgReader.GetIntArg(args, "--sign-y", 0);
                int[] types = ParseSealTypes(ArgReader.GetArg(args, "--sign-type") ?? "both");
                foreach (int type in types)
                {
                    rules.Add(new SignRule
                    {
                        SealType = type,
                        Keyword = keyword,
                        ShiftX = shiftX,
                        ShiftY = shiftY
                    });
                }
            }
            return rules;
        }
    }
}
