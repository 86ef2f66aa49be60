/*
 * Turns the command-line arguments into one options object and checks them before any work starts.
 * Parse reads every flag and applies three fallbacks: the sign-only output, a file given as
 * --zb-dir, and a bare two-argument positional form. It then turns the path arguments into cleaned
 * absolute paths. Validate and EnsureOutputDirectories pick the run mode in the same order:
 * template export, template generation, bid inspection, then sign-only or the full run. The
 * signing PIN stays private and is read only through GetSignPin, and FormatArgsForLog masks it
 * when the raw arguments are logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// Fields are public and mutable. Parse fills them, and the helpers below read them after
    /// normalization, so the path fields hold absolute paths once Parse returns.
    /// </summary>
    internal sealed class CliOptions
    {
        public string Project;
        public string ZbDir;
        public string ZbFile;
        public string BidPdf;
        public string Bidder;          // 公司名称，必须与CA证书公司名一致
        /// <summary>
        /// Filled from repeated --set token=value arguments. Keys ignore case, so "A=1" then "a=2"
        /// leaves one entry with value "2".
        /// </summary>
        public IDictionary<string, string> Sets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The rule count decides whether sign-only is allowed and whether a PIN is demanded in
        /// Validate.
        /// </summary>
        public List<SignRule> SignRules = new List<SignRule>();
        public string SignedPdfOutput;
        public string InspectBid;
        public string InspectOut;
        public bool GenerateTemplate;
        public bool ExportTemplate;
        public string TemplateJson;
        public string DocxOutput;
        public string DocxInput;
        public string TemplateJsonOutput;
        public string TemplateId;
        public bool Overwrite;
        public string SignCertFilter;
        public string SignEngine;
        public string SealSourcePdf;  // 印章来源PDF
        public bool SignOnly;          // 纯签字模式
        public string Output;
        public string OutputDir;
        /// <summary>
        /// The PIN and the name of its environment variable are kept private so they surface only
        /// through GetSignPin and never in LogSummary.
        /// </summary>
        private string _signPin;
        private string _signPinEnv;

        public static CliOptions Parse(string[] args)
        {
            // SignEngine falls back to "tg-v5-api" when --sign-engine is absent. Every other value
            // stays null or false when its flag is missing.
            var options = new CliOptions
            {
                Project = ArgReader.GetArg(args, "--project"),
                ZbDir = ArgReader.GetArg(args, "--zb-dir"),
                ZbFile = ArgReader.GetArg(args, "--zb-file"),
                BidPdf = ArgReader.GetArg(args, "--bid-pdf"),
                Bidder = ArgReader.GetArg(args, "--bidder"),
                SignedPdfOutput = ArgReader.GetArg(args, "--signed-pdf-out"),
                InspectBid = ArgReader.GetArg(args, "--inspect-bid"),
                InspectOut = ArgReader.GetArg(args, "--inspect-out"),
                GenerateTemplate = ArgReader.HasArg(args, "--generate-template"),
                ExportTemplate = ArgReader.HasArg(args, "--export-template"),
                TemplateJson = ArgReader.GetArg(args, "--template-json"),
                DocxOutput = ArgReader.GetArg(args, "--docx-out"),
                DocxInput = ArgReader.GetArg(args, "--docx-in"),
                TemplateJsonOutput = ArgReader.GetArg(args, "--template-json-out"),
                TemplateId = ArgReader.GetArg(args, "--template-id"),
                Overwrite = ArgReader.HasArg(args, "--overwrite"),
                SignCertFilter = ArgReader.GetArg(args, "--sign-cert-filter"),
                SignEngine = ArgReader.GetArg(args, "--sign-engine") ?? "tg-v5-api",
                SealSourcePdf = ArgReader.GetArg(args, "--seal-source-pdf"),
                SignOnly = ArgReader.HasArg(args, "--sign-only"),
                OutputDir = ArgReader.GetArg(args, "--out-dir"),
                Output = ArgReader.GetArg(args, "--out"),
                _signPin = ArgReader.GetArg(args, "--sign-pin"),
                _signPinEnv = ArgReader.GetArg(args, "--sign-pin-env"),
                Sets = ParseSets(args),
                SignRules = SignRuleParser.Parse(args)
            };

            // In sign-only mode without --out, Output takes the --signed-pdf-out path, so code
            // reading Output sees the signed PDF target.
            if (options.Output == null && options.SignOnly)
            {
                options.Output = options.SignedPdfOutput;
            }

            // A --zb-dir value that names an existing file is moved to ZbFile and ZbDir is
            // cleared. Without this, Validate's Directory.Exists check would reject it. The test
            // runs on the raw argument, before NormalizePaths.
            if (options.ZbFile == null && options.ZbDir != null && File.Exists(options.ZbDir))
            {
                options.ZbFile = options.ZbDir;
                options.ZbDir = null;
            }

            // Positional form: with no mode or input flag set and a first argument not starting
            // with "--", args {"p", "o"} give Project = "p" and Output = "o". Extra arguments
            // after the first two are ignored here.
            if (args.Length >= 2
                && options.InspectBid == null
                && !options.SignOnly
                && options.Project == null
                && options.ZbDir == null
                && options.ZbFile == null
                && options.Output == null
                && !args[0].StartsWith("--", StringComparison.Ordinal))
            {
                options.Project = args[0];
                options.Output = args[1];
            }

            // Runs after the fallbacks so positional and moved values are also cleaned and made
            // absolute.
            options.NormalizePaths();
            return options;
        }

        /// <summary>
        /// Checks are grouped by mode. Export, generate and inspect each return early, so sign, ZB
        /// and PIN requirements never apply to them. The sign-only and ZB checks below build on
        /// each other, and the first failure throws.
        /// </summary>
        public void Validate()
        {
            // The two template modes exclude each other, because each returns early below and the
            // other's inputs would be silently ignored.
            if (GenerateTemplate && ExportTemplate)
            {
                throw new ArgumentException("--generate-template and --export-template cannot be used together.");
            }

            if (ExportTemplate)
            {
                if (string.IsNullOrWhiteSpace(DocxInput))
                {
                    throw new ArgumentException("--docx-in is required when using --export-template.");
                }

                if (!File.Exists(DocxInput))
                {
                    throw new FileNotFoundException("Source DOCX not found.", DocxInput);
                }

                if (!string.Equals(Path.GetExtension(DocxInput), ".docx", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("--docx-in must use the .docx extension.");
                }

                if (string.IsNullOrWhiteSpace(TemplateJsonOutput))
                {
                    throw new ArgumentException("--template-json-out is required when using --export-template.");
                }

                if (!string.Equals(Path.GetExtension(TemplateJsonOutput), ".json", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("--template-json-out must use the .json extension.");
                }

                if (string.IsNullOrWhiteSpace(TemplateId))
                {
                    throw new ArgumentException("--template-id is required when using --export-template.");
                }

                // Returning here skips every later check, including the PIN check, even if sign
                // rules were given.
                return;
            }

            if (GenerateTemplate)
            {
                if (string.IsNullOrWhiteSpace(TemplateJson))
                {
                    throw new ArgumentException("--template-json is required when using --generate-template.");
                }

                if (!File.Exists(TemplateJson))
                {
                    throw new FileNotFoundException("Template JSON not found.", TemplateJson);
                }

                if (string.IsNullOrWhiteSpace(DocxOutput))
                {
                    throw new ArgumentException("--docx-out is required when using --generate-template.");
                }

                if (!string.Equals(Path.GetExtension(DocxOutput), ".docx", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("--docx-out must use the .docx extension.");
                }

                return;
            }

            if (InspectBid != null)
            {
                if (!File.Exists(InspectBid))
                {
                    throw new FileNotFoundException("Inspect bid file not found.", InspectBid);
                }

                return;
            }

            // Sign-only needs an existing bid PDF, at least one rule and an output path. The three
            // checks below enforce these in that order.
            if (SignOnly)
            {
                if (BidPdf == null || !File.Exists(BidPdf))
                {
                    throw new ArgumentException("--bid-pdf is required and must exist when using --sign-only.");
                }
            }

            if (SignOnly && SignRules.Count == 0)
            {
                throw new ArgumentException("--sign-rule or --sign-keyword is required when using --sign-only.");
            }

            if (SignOnly && string.IsNullOrWhiteSpace(SignedPdfOutput))
            {
                throw new ArgumentException("--signed-pdf-out is required when using --sign-only.");
            }

            // The seal source is optional, but when given it must exist.
            if (!string.IsNullOrWhiteSpace(SealSourcePdf) && !File.Exists(SealSourcePdf))
            {
                throw new FileNotFoundException("Seal source PDF not found.", SealSourcePdf);
            }

            if (Project != null && !File.Exists(Project))
            {
                throw new FileNotFoundException("Project file not found.", Project);
            }

            if (ZbDir != null && !Directory.Exists(ZbDir))
            {
                throw new DirectoryNotFoundException("ZB directory not found: " + ZbDir);
            }

            if (ZbFile != null && !File.Exists(ZbFile))
            {
                throw new FileNotFoundException("ZB file not found.", ZbFile);
            }

            // ZB input, as a directory or a file, needs an existing bid PDF to work on.
            if (ZbDir != null || ZbFile != null)
            {
                if (BidPdf == null || !File.Exists(BidPdf))
                {
                    throw new ArgumentException("--bid-pdf is required and must exist when using --zb-dir or --zb-file.");
                }
            }

            // Bidder must be non-blank for ZB runs, since it must match the company name on the CA
            // certificate.
            if ((ZbDir != null || ZbFile != null))
            {
                if (string.IsNullOrWhiteSpace(Bidder))
                {
                    throw new ArgumentException("--bidder is required when using --zb-dir or --zb-file. It must match the CA certificate company name.");
                }
            }

            // Any sign rule demands a PIN. GetSignPin itself throws when a named environment
            // variable is empty or unset, so that error surfaces here first.
            if (SignRules.Count > 0 && string.IsNullOrEmpty(GetSignPin()))
            {
                throw new ArgumentException("--sign-pin or --sign-pin-env is required when keyword signing is enabled.");
            }

        }

        /// <summary>
        /// Creates at most one directory, chosen with the same mode order as Validate. Sign-only
        /// uses the signed PDF's folder, or the bid PDF's folder when no output is set. The full
        /// run defers to PathHelper.
        /// </summary>
        public void EnsureOutputDirectories()
        {
            string candidateDirectory;
            if (ExportTemplate)
            {
                candidateDirectory = Path.GetDirectoryName(TemplateJsonOutput);
            }
            else if (GenerateTemplate)
            {
                candidateDirectory = Path.GetDirectoryName(DocxOutput);
            }
            else if (InspectBid != null)
            {
                candidateDirectory = GetInspectOutputDirectory();
            }
            else if (SignOnly)
            {
                candidateDirectory = !string.IsNullOrWhiteSpace(SignedPdfOutput)
                    ? Path.GetDirectoryName(SignedPdfOutput)
                    : Path.GetDirectoryName(BidPdf);
            }
            else
            {
                candidateDirectory = GetRequestedOutputDirectory();
            }

            // Path.GetDirectoryName gives null for a root path or a null input, so those cases
            // create nothing.
            if (!string.IsNullOrEmpty(candidateDirectory) && !Directory.Exists(candidateDirectory))
            {
                Logger.Info("Creating output directory: " + candidateDirectory);
                Directory.CreateDirectory(candidateDirectory);
            }
        }

        /// <summary>
        /// Every option goes to the log file, with null shown as "(null)". The console gets only
        /// the options that are set, and the PIN is never printed in either.
        /// </summary>
        public void LogSummary()
        {
            Logger.Info("Project: " + NullText(Project));
            Logger.Info("ZB dir: " + NullText(ZbDir));
            Logger.Info("ZB file: " + NullText(ZbFile));
            Logger.Info("Bid PDF: " + NullText(BidPdf));
            Logger.Info("Bidder: " + NullText(Bidder));
            Logger.Info("Output: " + NullText(Output));
            Logger.Info("OutputDir: " + NullText(OutputDir));
            Logger.Info("SignedPdfOutput: " + NullText(SignedPdfOutput));
            Logger.Info("InspectBid: " + NullText(InspectBid));
            Logger.Info("InspectOut: " + NullText(InspectOut));
            Logger.Info("GenerateTemplate: " + GenerateTemplate);
            Logger.Info("ExportTemplate: " + ExportTemplate);
            Logger.Info("TemplateJson: " + NullText(TemplateJson));
            Logger.Info("DocxOutput: " + NullText(DocxOutput));
            Logger.Info("DocxInput: " + NullText(DocxInput));
            Logger.Info("TemplateJsonOutput: " + NullText(TemplateJsonOutput));
            Logger.Info("TemplateId: " + NullText(TemplateId));
            Logger.Info("Overwrite: " + Overwrite);
            Logger.Info("SignCertFilter: " + NullText(SignCertFilter));
            Logger.Info("SignEngine: " + NullText(SignEngine));
            Logger.Info("SealSourcePdf: " + NullText(SealSourcePdf));
            Logger.Info("SignOnly: " + SignOnly);
            Logger.Info("SignRules: " + SignRules.Count);

            // The base directory is printed so the user can see which installation is running.
            Console.WriteLine("BaseDir : " + AppDomain.CurrentDomain.BaseDirectory);
            if (Project != null) Console.WriteLine("Project : " + Project);
            if (ZbDir != null) Console.WriteLine("ZB dir  : " + ZbDir);
            if (ZbFile != null) Console.WriteLine("ZB file : " + ZbFile);
            if (BidPdf != null) Console.WriteLine("Bid PDF : " + BidPdf);
            if (SignRules.Count > 0) Console.WriteLine("Sign    : " + SignRules.Count + " signing rule(s)");
            if (SignRules.Count > 0) Console.WriteLine("Engine  : " + SignEngine);
            if (SealSourcePdf != null) Console.WriteLine("Seal src: " + SealSourcePdf);
            if (SignedPdfOutput != null) Console.WriteLine("PDF out : " + SignedPdfOutput);
            if (InspectBid != null) Console.WriteLine("Inspect : " + InspectBid);
            // The report folder is derived again here, the same way EnsureOutputDirectories does
            // it.
            if (InspectBid != null) Console.WriteLine("Report  : " + GetInspectOutputDirectory());
            if (GenerateTemplate) Console.WriteLine("JSON    : " + TemplateJson);
            if (GenerateTemplate) Console.WriteLine("DOCX out: " + DocxOutput);
            if (ExportTemplate) Console.WriteLine("DOCX    : " + DocxInput);
            if (ExportTemplate) Console.WriteLine("JSON out: " + TemplateJsonOutput);
            if (ExportTemplate) Console.WriteLine("Template: " + TemplateId);
        }

        /// <summary>
        /// --sign-pin wins over --sign-pin-env. With neither given, the result is null. Naming a
        /// variable that is unset or empty throws instead of returning null, so a misnamed variable
        /// fails loudly rather than looking like "no PIN".
        /// </summary>
        public string GetSignPin()
        {
            if (!string.IsNullOrEmpty(_signPin))
            {
                return _signPin;
            }

            if (string.IsNullOrWhiteSpace(_signPinEnv))
            {
                return null;
            }

            string value = Environment.GetEnvironmentVariable(_signPinEnv);
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Environment variable is empty or not set: " + _signPinEnv);
            }

            return value;
        }

        public string GetRequestedOutputDirectory()
        {
            // Combines Output, OutputDir and BidPdf through PathHelper.
            return PathHelper.GetRequestedOutputDirectory(Output, OutputDir, BidPdf);
        }

        /// <summary>
        /// An explicit --inspect-out wins. Otherwise a sibling folder is derived, for example a bid
        /// at "D:\bids\a.pdf" gives "D:\bids\a_inspect".
        /// </summary>
        public string GetInspectOutputDirectory()
        {
            if (!string.IsNullOrWhiteSpace(InspectOut))
            {
                return InspectOut;
            }

            string directory = Path.GetDirectoryName(InspectBid);
            string subDir = Path.GetFileNameWithoutExtension(InspectBid) + "_inspect";
            return Path.Combine(directory, subDir);
        }

        public bool IsOutputDirectoryStyle()
        {
            // Asks PathHelper whether Output is meant as a directory rather than a file.
            return PathHelper.IsDirectoryOutput(Output);
        }

        /// <summary>
        /// Each path is cleaned, then resolved against the current directory by Path.GetFullPath.
        /// TemplateId is only trimmed because it is an identifier, not a path. Bidder,
        /// SignCertFilter and the PIN fields are left untouched.
        /// </summary>
        private void NormalizePaths()
        {
            if (Project != null) Project = Path.GetFullPath(CleanPathArgument(Project));
            if (ZbDir != null) ZbDir = Path.GetFullPath(CleanPathArgument(ZbDir));
            if (ZbFile != null) ZbFile = Path.GetFullPath(CleanPathArgument(ZbFile));
            if (BidPdf != null) BidPdf = Path.GetFullPath(CleanPathArgument(BidPdf));
            if (SignedPdfOutput != null) SignedPdfOutput = Path.GetFullPath(CleanPathArgument(SignedPdfOutput));
            if (SealSourcePdf != null) SealSourcePdf = Path.GetFullPath(CleanPathArgument(SealSourcePdf));
            if (InspectBid != null) InspectBid = Path.GetFullPath(CleanPathArgument(InspectBid));
            if (InspectOut != null) InspectOut = Path.GetFullPath(CleanPathArgument(InspectOut));
            if (TemplateJson != null) TemplateJson = Path.GetFullPath(CleanPathArgument(TemplateJson));
            if (DocxOutput != null) DocxOutput = Path.GetFullPath(CleanPathArgument(DocxOutput));
            if (DocxInput != null) DocxInput = Path.GetFullPath(CleanPathArgument(DocxInput));
            if (TemplateJsonOutput != null) TemplateJsonOutput = Path.GetFullPath(CleanPathArgument(TemplateJsonOutput));
            if (TemplateId != null) TemplateId = TemplateId.Trim();
            if (OutputDir != null) OutputDir = Path.GetFullPath(CleanPathArgument(OutputDir));
            if (Output != null) Output = Path.GetFullPath(CleanPathArgument(Output));
        }

        private static string CleanPathArgument(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            StringBuilder cleaned = new StringBuilder(value.Length);
            string trimmed = value.Trim();
            for (int index = 0; index < trimmed.Length; index++)
            {
                char current = trimmed[index];
                System.Globalization.UnicodeCategory category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(current);
                if (category == System.Globalization.UnicodeCategory.Format
                    || category == System.Globalization.UnicodeCategory.Control)
                {
                    continue;
                }

                cleaned.Append(current);
            }

            return cleaned.ToString().Trim();
        }

        /// <summary>
        /// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c", and "a=" gives an
        /// empty value. An empty key such as "=x" or a missing '=' throws. A repeated key keeps the
        /// last value.
        /// </summary>
        private static IDictionary<string, string> ParseSets(string[] args)
        {
            var sets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var rawItems = ArgReader.GetArgs(args, "--set");
            foreach (var item in rawItems)
            {
                int index = item.IndexOf('=');
                if (index <= 0)
                {
                    throw new ArgumentException("--set value must be token=value: " + item);
                }

                sets[item.Substring(0, index)] = item.Substring(index + 1);
            }

            return sets;
        }

        private static string NullText(string value)
        {
            return value ?? "(null)";
        }

        /// <summary>
        /// Replaces the argument after --sign-pin, in any letter case, with "***" and skips it. A
        /// trailing --sign-pin with nothing after it is kept as is. Arguments are joined by single
        /// spaces without quoting, so values containing spaces cannot be told apart in the log.
        /// </summary>
        public static string FormatArgsForLog(string[] args)
        {
            var safeArgs = new List<string>();
            for (int index = 0; index < args.Length; index++)
            {
                safeArgs.Add(args[index]);
                if (string.Equals(args[index], "--sign-pin", StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    safeArgs.Add("***");
                    index++;
                }
            }

            return string.Join(" ", safeArgs.ToArray());
        }
    }
}
