/*
 * Turns a raw argument array into a CliOptions record, then checks it for one of several run
 * modes. Parse reads flags by exact, case-insensitive name. It layers on defaults (auto-seal,
 * built-in keyword rules, seal coordinates, page spec), fills the Sets token dictionary, and ends
 * with Normalize, which resolves paths and trims identifiers. Validate must be called afterward:
 * it picks the mode by precedence (help, PIN save, sign-only, response inspection, build
 * inspection, tender) and applies only that mode's checks. Sign rules come from three flag forms,
 * all go through AddSignRule, which drops duplicates, and ValidateSignRules range-checks the
 * combined list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AutoBidValtatoCli
{
    internal sealed class CliOptions
    {
        /// <summary>
        /// Parse never sets this; EngineEntry assigns it after Parse returns, so Normalize sees it
        /// unset.
        /// </summary>
        public string AppRoot;
        public string TenderFile;
        public string BidPdf;
        public string Bidder;
        public string CreditCode;
        public string PreferredCertSerial;
        public string PreferredCertPublicKeySha256;
        public string OAuthInventoryPublicKeySha256s;
        /// <summary>
        /// Keys are case-insensitive, so --set with a differently cased token and the matching
        /// named flag write the same entry; an empty string marks a token cleared by --clear.
        /// </summary>
        public readonly IDictionary<string, string> Sets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds rules in the order they were added, with exact duplicates dropped.
        /// </summary>
        public readonly IList<SealKeywordRule> SignRules = new List<SealKeywordRule>();
        public string Output;
        public string OutputDirectory;
        public string InspectDirectory;
        /// <summary>
        /// When this or BuildArchive is set, InspectDirectory comes from --inspect-out instead of
        /// --inspect-zb.
        /// </summary>
        public string ResponseFile;
        public string BuildArchive;
        public string ProjectFile;
        public bool SignPdfOnly;
        public bool Formal;
        public bool AutoSeal;
        public bool CompanySeal;
        public bool LegalSeal;
        public string AuditPublicIp;
        public bool AllowPublicIpLookup;
        public string SealPages;
        public int CompanySealX;
        public int CompanySealY;
        public int LegalSealX;
        public int LegalSealY;
        public bool SaveCaPin;
        public bool Help;

        public static CliOptions Parse(string[] args)
        {
            var result = new CliOptions();
            // Has matches any element, so a flag name that appears as another option's value also
            // counts.
            result.Help = Has(args, "--help") || Has(args, "-h");
            // Get returns the value after the first occurrence; the alternate spelling is used
            // only when the first name is absent or has no following argument.
            result.TenderFile = Get(args, "--zb-file") ?? Get(args, "--tender-file");
            result.BidPdf = Get(args, "--bid-pdf");
            result.Bidder = Get(args, "--bidder");
            result.CreditCode = Get(args, "--credit-code") ?? Get(args, "--org-code");
            result.PreferredCertSerial = Get(args, "--cert-serial");
            result.PreferredCertPublicKeySha256 = Get(args, "--cert-public-key-sha256");
            result.OAuthInventoryPublicKeySha256s = Get(args, "--oauth-cert-public-key-sha256s");
            result.Output = Get(args, "--out");
            result.OutputDirectory = Get(args, "--out-dir");
            result.InspectDirectory = Get(args, "--inspect-zb");
            result.ResponseFile = Get(args, "--inspect-response");
            result.BuildArchive = Get(args, "--inspect-build");
            result.ProjectFile = Get(args, "--project");
            result.SignPdfOnly = Has(args, "--sign-pdf-only");
            // --inspect-out replaces whatever --inspect-zb gave, with null if --inspect-out is
            // missing, which Validate then reports.
            if (!string.IsNullOrWhiteSpace(result.ResponseFile))
                result.InspectDirectory = Get(args, "--inspect-out");
            if (!string.IsNullOrWhiteSpace(result.BuildArchive))
                result.InspectDirectory = Get(args, "--inspect-out");
            result.Formal = Has(args, "--formal");
            // Formal implies auto sealing unless --no-auto-seal is given: --formal alone gives
            // true, while --formal --no-auto-seal gives false.
            result.AutoSeal = Has(args, "--auto-seal") || (result.Formal && !Has(args, "--no-auto-seal"));
            // Sign-only mode always seals, even if --no-auto-seal is given.
            if (result.SignPdfOnly)
                result.AutoSeal = true;
            result.CompanySeal = !Has(args, "--no-company-seal");
            result.LegalSeal = !Has(args, "--no-legal-seal");
            result.AuditPublicIp = Get(args, "--audit-public-ip");
            result.AllowPublicIpLookup = !Has(args, "--no-public-ip-lookup");
            // The default "0" is the only page spec that ValidateSignRules accepts when keyword
            // rules exist.
            result.SealPages = Get(args, "--seal-pages") ?? "0";
            // Absent coordinates fall back to these fixed defaults; a present but non-integer
            // value throws.
            result.CompanySealX = GetInt(args, "--company-seal-x", 304);
            result.CompanySealY = GetInt(args, "--company-seal-y", 230);
            result.LegalSealX = GetInt(args, "--legal-seal-x", 125);
            result.LegalSealY = GetInt(args, "--legal-seal-y", 230);
            // Explicit rules come first; the keyword flags are then rewritten into type:keyword
            // form, so all three forms share the same parsing and duplicate check.
            foreach (var value in GetMany(args, "--sign-rule"))
                result.AddSignRule(value);
            foreach (var value in GetMany(args, "--company-keyword"))
                result.AddSignRule("company:" + value);
            foreach (var value in GetMany(args, "--legal-keyword"))
                result.AddSignRule("legal:" + value);
            // Built-in keyword rules are added only when sealing is on and the user gave no rules;
            // --no-keyword-seal leaves the list empty.
            if (result.AutoSeal && result.SignRules.Count == 0 && !Has(args, "--no-keyword-seal"))
            {
                result.AddSignRule("company:盖单位电子公章");
                result.AddSignRule("legal:盖法定代表人电子印章");
            }
            result.SaveCaPin = Has(args, "--save-ca-pin");
            // These flags raise an error instead of being silently ignored.
            RejectRemovedField(args, "--tool-root", "依赖已固定从程序发布目录加载");
            RejectRemovedField(args, "--runtime-root", "依赖已固定从程序发布目录加载");
            // Add skips absent flags, so an unset option never overwrites a token; later --set and
            // --clear entries can still replace these values.
            Add(result.Sets, "TB_Prj_BidderPrice", Get(args, "--response-price"));
            Add(result.Sets, "TB_Prj_SumBidderPrice", Get(args, "--total-price"));
            Add(result.Sets, "TB_Prj_BidderDate", Get(args, "--duration"));
            Add(result.Sets, "PRJ_CASH", Get(args, "--deposit"));
            Add(result.Sets, "TB_Prj_Zlmb", Get(args, "--quality"));
            Add(result.Sets, "TB_Prj_Manager", Get(args, "--manager"));
            Add(result.Sets, "TB_Prj_Manager_IdNo", Get(args, "--manager-id"));
            Add(result.Sets, "TB_Prj_AgentID", Get(args, "--legal-representative"));
            Add(result.Sets, "TB_Prj_AgentID_IdNo", Get(args, "--legal-id"));
            Add(result.Sets, "TB_Prj_Bzr", Get(args, "--preparer"));
            var preparedAt = Get(args, "--prepared-at");
            // The literal now, in any case, becomes today's local date formatted yyyy-MM-dd; any
            // other text passes through unchanged.
            if (string.Equals(preparedAt, "now", StringComparison.OrdinalIgnoreCase))
                preparedAt = DateTime.Now.ToString("yyyy-MM-dd");
            Add(result.Sets, "TB_Prj_BzDate", preparedAt);
            foreach (var value in GetMany(args, "--set"))
            {
                // Splits at the first '=': A=b=c gives token A and value b=c. A missing '=' (index
                // -1) or an empty token such as =x (index 0) is rejected.
                var index = value.IndexOf('=');
                if (index <= 0) throw new ArgumentException("--set 必须是 TOKEN=value: " + value);
                result.Sets[value.Substring(0, index)] = value.Substring(index + 1);
            }
            // Clears run after sets, so --clear T wins over --set T=v.
            foreach (var token in GetMany(args, "--clear")) result.Sets[token] = string.Empty;
            // Runs before Validate, so validation sees full paths and an upper-cased credit code.
            result.Normalize();
            return result;
        }

        /// <summary>
        /// Applies only the checks for the mode chosen by precedence, returning early at each mode
        /// boundary; throws on the first rule that fails.
        /// </summary>
        public void Validate()
        {
            if (Help) return;
            if (SaveCaPin) return;
            if (SignPdfOnly)
            {
                ValidateSignPdfOptions();
                // An omitted --out is allowed; only a given one must end in .pdf, in any case.
                if (!string.IsNullOrWhiteSpace(Output) && !string.Equals(System.IO.Path.GetExtension(Output), ".pdf", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("--sign-pdf-only 的 --out 必须是 PDF 文件路径。");
                return;
            }
            if (!string.IsNullOrEmpty(ResponseFile))
            {
                if (!System.IO.File.Exists(ResponseFile)) throw new System.IO.FileNotFoundException("响应文件不存在。", ResponseFile);
                // Parse leaves InspectDirectory null when --inspect-out is absent, and this check
                // reports that.
                if (string.IsNullOrEmpty(InspectDirectory)) throw new ArgumentException("--inspect-response 必须同时指定 --inspect-out。");
                return;
            }
            if (!string.IsNullOrEmpty(BuildArchive))
            {
                if (!System.IO.File.Exists(BuildArchive)) throw new System.IO.FileNotFoundException("解密构建包不存在。", BuildArchive);
                if (string.IsNullOrEmpty(InspectDirectory)) throw new ArgumentException("--inspect-build 必须同时指定 --inspect-out。");
                return;
            }
            // Every generation run that reaches this point rejects a project file.
            if (!string.IsNullOrEmpty(ProjectFile))
                throw new NotSupportedException("生成流程禁止使用 --project 或解包/解密模板，请使用原软件可打开的 --zb-file。");
            if (string.IsNullOrEmpty(TenderFile) || !System.IO.File.Exists(TenderFile))
                throw new System.IO.FileNotFoundException("交易/招标文件不存在。", TenderFile);
            // With --inspect-zb set, only the tender file is required; the bid PDF and seal checks
            // are skipped.
            if (!string.IsNullOrEmpty(InspectDirectory)) return;
            if (string.IsNullOrEmpty(BidPdf) || !System.IO.File.Exists(BidPdf))
                throw new System.IO.FileNotFoundException("响应 PDF 不存在。", BidPdf);
            if (!string.Equals(System.IO.Path.GetExtension(BidPdf), ".pdf", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("--bid-pdf 必须是原投标软件可接收的 PDF 文件。");
            if (string.IsNullOrWhiteSpace(Bidder)) throw new ArgumentException("--bidder 必填，且必须与 CA 证书单位名称一致。");
            // Normalize has already trimmed and upper-cased CreditCode, so a code typed in lower
            // case still matches the pattern below.
            if ((Formal || AutoSeal) && string.IsNullOrWhiteSpace(CreditCode))
                throw new ArgumentException("正式生成和自动盖章必须使用 --credit-code 指定统一社会信用代码。");
            if (!string.IsNullOrWhiteSpace(CreditCode) && !Regex.IsMatch(CreditCode, "^[0-9A-Z]{18}$"))
                throw new ArgumentException("--credit-code 必须是18位统一社会信用代码。");
            if (!string.IsNullOrWhiteSpace(AuditPublicIp)
                && !Regex.IsMatch(AuditPublicIp,
                    @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$"))
                throw new ArgumentException("--audit-public-ip 必须是合法 IPv4 地址。");
            // Enforced only when sealing; a run that does not seal may turn off both seal types.
            if (AutoSeal && !CompanySeal && !LegalSeal)
                throw new ArgumentException("自动盖章至少要保留企业章或法人章中的一种。");
            // Checks shape only: 0, single pages or ranges, comma separated with no spaces (for
            // example 1,3-5); the page numbers themselves are not compared.
            if (!Regex.IsMatch(SealPages ?? string.Empty, @"^(0|[0-9]+(?:-[0-9]+)?(?:,[0-9]+(?:-[0-9]+)?)*)$"))
                throw new ArgumentException("--seal-pages 只接受 0、页码、逗号列表或页码范围，例如 0、1、1,3、1-5。");
            ValidateCoordinate("--company-seal-x", CompanySealX);
            ValidateCoordinate("--company-seal-y", CompanySealY);
            ValidateCoordinate("--legal-seal-x", LegalSealX);
            ValidateCoordinate("--legal-seal-y", LegalSealY);
            ValidateSignRules();
        }

        /// <summary>
        /// Sign-only form of the generation checks. No tender file is needed, but the credit code
        /// is always required, and the seal-type check does not consult AutoSeal, which Parse has
        /// already forced on.
        /// </summary>
        private void ValidateSignPdfOptions()
        {
            if (string.IsNullOrEmpty(BidPdf) || !System.IO.File.Exists(BidPdf))
                throw new System.IO.FileNotFoundException("响应 PDF 不存在。", BidPdf);
            if (!string.Equals(System.IO.Path.GetExtension(BidPdf), ".pdf", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("--bid-pdf 必须是 PDF 文件。");
            if (string.IsNullOrWhiteSpace(Bidder)) throw new ArgumentException("--bidder 必填，且必须与 CA 证书单位名称一致。");
            if (string.IsNullOrWhiteSpace(CreditCode)) throw new ArgumentException("无窗口盖章必须使用 --credit-code 指定统一社会信用代码。");
            if (!Regex.IsMatch(CreditCode, "^[0-9A-Z]{18}$"))
                throw new ArgumentException("--credit-code 必须是 18 位统一社会信用代码。");
            if (!CompanySeal && !LegalSeal)
                throw new ArgumentException("自动盖章至少要保留企业章或法人章中的一种。");
            if (!Regex.IsMatch(SealPages ?? string.Empty, @"^(0|[0-9]+(?:-[0-9]+)?(?:,[0-9]+(?:-[0-9]+)?)*)$"))
                throw new ArgumentException("--seal-pages 只接受 0、页码、逗号列表或页码范围，例如 0、1、1,3、1-5。");
            ValidateCoordinate("--company-seal-x", CompanySealX);
            ValidateCoordinate("--company-seal-y", CompanySealY);
            ValidateCoordinate("--legal-seal-x", LegalSealX);
            ValidateCoordinate("--legal-seal-y", LegalSealY);
            ValidateSignRules();
        }

        /// <summary>
        /// Parses type:keyword[:x[:y]] into a rule; ParseSealType runs before the offsets are read,
        /// so a bad type is reported first.
        /// </summary>
        private void AddSignRule(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                throw new ArgumentException("--sign-rule 不能为空。");
            // Splits into at most four parts, so extra colons stay in the last one.
            // legal:sign:10:-5 gives offsets 10 and -5, while company:k:1:2:3 leaves 2:3 as y,
            // which fails TryParse. A keyword cannot itself contain ':'.
            var parts = raw.Split(new[] { ':' }, 4);
            if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[1]))
                throw new ArgumentException("--sign-rule 必须是 type:keyword[:x[:y]]。");
            var type = ParseSealType(parts[0]);
            var shiftX = 0;
            var shiftY = 0;
            // Offsets that are left out default to 0.
            if (parts.Length >= 3 && !int.TryParse(parts[2], out shiftX))
                throw new ArgumentException("--sign-rule 的 x 偏移必须是整数：" + raw);
            if (parts.Length >= 4 && !int.TryParse(parts[3], out shiftY))
                throw new ArgumentException("--sign-rule 的 y 偏移必须是整数：" + raw);
            var keyword = parts[1].Trim();
            // A rule matching an existing one on type, ordinal keyword and both offsets is skipped
            // silently, so a repeated flag or a user rule equal to a default is added once.
            foreach (var existing in SignRules)
                if (existing.SealType == type && string.Equals(existing.Keyword, keyword, StringComparison.Ordinal)
                    && existing.ShiftX == shiftX && existing.ShiftY == shiftY)
                    return;
            SignRules.Add(new SealKeywordRule { SealType = type, Keyword = keyword, ShiftX = shiftX, ShiftY = shiftY });
        }

        /// <summary>
        /// Trims and lower-cases the text, then maps the listed aliases to 1 or 2; anything else,
        /// including null, throws.
        /// </summary>
        private static int ParseSealType(string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "company":
                case "corp":
                case "public":
                case "公章":
                case "1":
                    return 1;
                case "法人":
                case "legal":
                case "legalperson":
                case "法人章":
                case "2":
                    return 2;
                default:
                    throw new ArgumentException("--sign-rule 的 type 只能是 company/legal/1/2：" + value);
            }
        }

        /// <summary>
        /// Runs after parsing, so the limits apply to the combined list from all three flag forms.
        /// </summary>
        private void ValidateSignRules()
        {
            if (SignRules.Count > 20)
                throw new ArgumentException("--sign-rule 最多允许 20 条。");
            // Uses an exact ordinal comparison: any rule combined with a page list such as 1-3, or
            // even 00, is refused.
            if (SignRules.Count > 0 && !string.Equals(SealPages, "0", StringComparison.Ordinal))
                throw new ArgumentException("关键字优先模式目前要求 --seal-pages 0，以防关键字签章超出指定页范围。");
            foreach (var rule in SignRules)
            {
                // Length is counted in UTF-16 code units of the trimmed keyword.
                if (rule.Keyword.Length > 128)
                    throw new ArgumentException("签章关键字长度不能超过 128 个字符。");
                if (rule.ShiftX < -5000 || rule.ShiftX > 5000 || rule.ShiftY < -5000 || rule.ShiftY > 5000)
                    throw new ArgumentException("关键字签章偏移必须在 -5000 到 5000 之间。");
            }
        }

        /// <summary>
        /// Empty or whitespace values become null, so later checks can rely on IsNullOrEmpty.
        /// </summary>
        private void Normalize()
        {
            AppRoot = Full(AppRoot);
            TenderFile = Full(TenderFile);
            BidPdf = Full(BidPdf);
            Output = Full(Output);
            OutputDirectory = Full(OutputDirectory);
            InspectDirectory = Full(InspectDirectory);
            ResponseFile = Full(ResponseFile);
            BuildArchive = Full(BuildArchive);
            ProjectFile = Full(ProjectFile);
            CreditCode = string.IsNullOrWhiteSpace(CreditCode) ? null : CreditCode.Trim().ToUpperInvariant();
            PreferredCertSerial = string.IsNullOrWhiteSpace(PreferredCertSerial) ? null : PreferredCertSerial.Trim();
            PreferredCertPublicKeySha256 = string.IsNullOrWhiteSpace(PreferredCertPublicKeySha256) ? null : PreferredCertPublicKeySha256.Trim();
            OAuthInventoryPublicKeySha256s = string.IsNullOrWhiteSpace(OAuthInventoryPublicKeySha256s) ? null : OAuthInventoryPublicKeySha256s.Trim();
        }

        /// <summary>
        /// Strips Unicode format-category characters (invisible marks that pasted text can carry),
        /// trims whitespace and then surrounding quotes, and resolves the rest to a full path;
        /// "out\x.pdf" becomes out\x.pdf under the current directory.
        /// </summary>
        private static string Full(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            var clean = new System.Text.StringBuilder(value.Length);
            foreach (var ch in value)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch)
                    != System.Globalization.UnicodeCategory.Format)
                    clean.Append(ch);
            }
            var text = clean.ToString().Trim().Trim('"', '\'');
            // Relative paths resolve against the process's starting directory, because EngineEntry
            // changes CurrentDirectory only after Parse; a path that cannot be resolved is
            // rethrown as ArgumentException with the cleaned text.
            try { return System.IO.Path.GetFullPath(text); }
            catch (Exception ex) { throw new ArgumentException("路径格式无效：" + text, ex); }
        }
        private static void Add(IDictionary<string, string> values, string token, string value)
        { if (value != null) values[token] = value; }
        private static void RejectRemovedField(string[] args, string name, string reason)
        { if (Has(args, name)) throw new ArgumentException(name + " 已移除：" + reason + "。"); }
        private static bool Has(string[] args, string name)
        { foreach (var value in args) if (string.Equals(value, name, StringComparison.OrdinalIgnoreCase)) return true; return false; }
        /// <summary>
        /// The first occurrence wins; a name in the last position has no value and is treated as
        /// absent.
        /// </summary>
        private static string Get(string[] args, string name)
        { for (var i = 0; i + 1 < args.Length; i++) if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase)) return args[i + 1]; return null; }
        /// <summary>
        /// Returns the fallback only when the flag is absent; a present value that does not parse
        /// throws.
        /// </summary>
        private static int GetInt(string[] args, string name, int fallback)
        { var raw = Get(args, name); if (raw == null) return fallback; int value; if (!int.TryParse(raw, out value)) throw new ArgumentException(name + " 必须是整数。"); return value; }
        /// <summary>
        /// Both bounds are inclusive, so 0 and 5000 pass.
        /// </summary>
        private static void ValidateCoordinate(string name, int value)
        { if (value < 0 || value > 5000) throw new ArgumentOutOfRangeException(name, "签章坐标必须在 0 到 5000 之间。"); }
        /// <summary>
        /// Yields the value after each occurrence and steps past it, so a value equal to the flag
        /// name is not counted as another occurrence.
        /// </summary>
        private static IEnumerable<string> GetMany(string[] args, string name)
        { for (var i = 0; i + 1 < args.Length; i++) if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase)) { yield return args[i + 1]; i++; } }
    }
}
