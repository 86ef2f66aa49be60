/*
 * Gathers every completeness problem found in tender configuration data into one shared list of
 * messages, then raises a single InvalidDataException that lists them all. ValidateInputFields
 * checks only the summary fields. ValidateBeforePackaging picks the configuration and build
 * directory from the data context and hands them to ValidateBuild, which runs the hardware, field
 * and attachment checks in that order. Each collector adds a message and returns early when a
 * structure is absent, so one failure does not hide the others. The checks only read the
 * configuration and the file system.
 */
using PMSExtensions.Validation;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.tb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// Enforces client completeness checks on tender content. These checks are
    /// idempotent and do not mutate tender content or digital-signature material.
    /// </summary>
    internal static class ClientIntegrityValidator
    {
        /// <summary>
        /// Summary item tokens whose values must hold identity card numbers.
        /// CollectIdentityCardErrors matches them against item tokens without regard to case.
        /// </summary>
        private static readonly string[] IdentityCardTokens = new string[]
        {
            "TB_Prj_ManagerIDCard",
            "TB_Prj_Manager_IdCard",
            "TB_Prj_Manager_IdNo",
            "TB_Prj_AgentID_IdNo",
            "TB_Prj_Tec_Manager_IdNo",
            "TB_Prj_Sec_Manager_IdNo",
            "TB_Prj_LeadDesigner_IDNO",
            "TB_Prj_SurveyDirector_IDNO",
            "TB_Prj_Jl_Manager_IdNo"
        };

        /// <summary>
        /// Passes a null project name, so the project-name comparison is skipped. No hardware or
        /// attachment checks run here. The success line is logged only when ThrowIfAny did not
        /// throw.
        /// </summary>
        public static void ValidateInputFields(Configuration configuration)
        {
            var errors = new List<string>();
            CollectFieldErrors(configuration, null, errors);
            ThrowIfAny("客户端字段检查", errors);
            Logger.Info("Official client field validation passed");
        }

        public static void ValidateBeforePackaging(ITbDataContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // The build configuration wins whenever it is non-null. The build path wins unless it
            // is null or whitespace; for example, a BuildPath of "  " makes the temporary path the
            // one that is checked.
            Configuration configuration = context.BulidConfiguration ?? context.Configuration;
            string directory = !string.IsNullOrWhiteSpace(context.BuildPath)
                ? context.BuildPath
                : context.TemporaryPath;
            ValidateBuild(configuration, directory, context.QdProjectName);
        }

        /// <summary>
        /// All three collectors run before anything is thrown, so a single exception reports
        /// hardware, field and attachment problems together.
        /// </summary>
        internal static void ValidateBuild(
            Configuration configuration,
            string fileDirectoryPath,
            string qdProjectName)
        {
            var errors = new List<string>();
            CollectHardwareErrors(configuration, errors);
            CollectFieldErrors(configuration, qdProjectName, errors);
            CollectAttachmentErrors(configuration, fileDirectoryPath, errors);
            ThrowIfAny("客户端封装前完整性检查", errors);
            Logger.Info("Official client pre-package validation passed: build=" + fileDirectoryPath);
        }

        /// <summary>
        /// The hardware item is looked up across all summary titles, not only the tender title.
        /// </summary>
        private static void CollectHardwareErrors(Configuration configuration, IList<string> errors)
        {
            SummaryItem item = FindSummaryItem(configuration, PmsConsts.TokenHardWareInfo);
            if (item == null || string.IsNullOrWhiteSpace(item.Value))
            {
                errors.Add("缺少客户端完整性检查写入的硬件信息。");
                return;
            }

            // The value must have at least four ';'-separated parts. Extra parts are ignored.
            string[] parts = item.Value.Split(new[] { ';' });
            if (parts.Length < 4)
            {
                errors.Add("客户端硬件信息结构无效。");
                return;
            }
            // This fails only when all of the first four parts are "unknown", in any case.
            // "unknown;UNKNOWN;unknown;unknown" fails, but "unknown;abc;unknown;unknown" passes.
            if (IsUnknown(parts[0]) && IsUnknown(parts[1]) &&
                IsUnknown(parts[2]) && IsUnknown(parts[3]))
            {
                errors.Add("硬件信息获取失败。");
            }
        }

        /// <summary>
        /// Only the first item group under the tender summary title is inspected. A missing
        /// configuration, title or group yields one structural message and stops further field
        /// checks.
        /// </summary>
        private static void CollectFieldErrors(
            Configuration configuration,
            string qdProjectName,
            IList<string> errors)
        {
            if (configuration == null || configuration.Summarys == null ||
                configuration.Summarys.SummaryTitleList == null)
            {
                errors.Add("Configuration.Summarys 不存在。");
                return;
            }
            SummaryTitle title = configuration.Summarys.SummaryTitleList.FirstOrDefault(x =>
                string.Equals(x.Token, PmsConsts.SummaryTitleTbToken, StringComparison.OrdinalIgnoreCase));
            if (title == null || title.SummaryItemList == null ||
                title.SummaryItemList.Count == 0 || title.SummaryItemList[0].SummaryItemList == null)
            {
                errors.Add("响应信息模块不存在。");
                return;
            }

            foreach (SummaryItem item in title.SummaryItemList[0].SummaryItemList)
            {
                // A required value made only of whitespace counts as filled, because only null or
                // empty values are rejected.
                if (string.Equals(item.Required, "1", StringComparison.OrdinalIgnoreCase) &&
                    string.IsNullOrEmpty(item.Value))
                {
                    errors.Add(Display(item) + " [" + item.Token + "]：工程信息未填写完整。");
                }
                // Identity checks run on every listed item, whether or not it is required.
                CollectIdentityCardErrors(item, errors);
                // The names are compared ordinally, so case differences count as a mismatch, even
                // though tokens are matched ignoring case.
                if (!string.IsNullOrEmpty(qdProjectName) &&
                    string.Equals(item.Token, PmsConsts.TokenZbProjectName, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(item.Value, qdProjectName, StringComparison.Ordinal))
                {
                    errors.Add(Display(item) + " [" + item.Token + "]：项目名称与清标项目名称不一致。");
                }
            }

            // Also covers a project-name item that sits outside the first group, by searching all
            // titles. Any earlier message containing "[token]" suppresses this one, including a
            // "not filled" message for the same token, so the item is not reported twice.
            if (!string.IsNullOrEmpty(qdProjectName))
            {
                SummaryItem item = FindSummaryItem(configuration, PmsConsts.TokenZbProjectName);
                if (item != null && !string.Equals(item.Value, qdProjectName, StringComparison.Ordinal) &&
                    !errors.Any(x => x.IndexOf("[" + PmsConsts.TokenZbProjectName + "]", StringComparison.Ordinal) >= 0))
                {
                    errors.Add(Display(item) + " [" + item.Token + "]：项目名称与清标项目名称不一致。");
                }
            }
        }

        /// <summary>
        /// Items that are null, empty, or not one of the identity tokens are ignored without
        /// comment.
        /// </summary>
        private static void CollectIdentityCardErrors(SummaryItem item, IList<string> errors)
        {
            if (item == null || string.IsNullOrEmpty(item.Value) ||
                !IdentityCardTokens.Any(x => string.Equals(x, item.Token, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // Each returned tuple's Item1 is the text reported in the message and Item2 decides
            // whether it passed. An empty result means no number could be found at all.
            List<Tuple<string, bool>> results = IdCardValidations.IsIdCardNumbersValidFuzzyAll(item.Value, 1).ToList();
            if (results.Count == 0)
            {
                errors.Add(Display(item) + " [" + item.Token + "]：身份证号格式校验不通过，未找到有效的身份证号。");
                return;
            }

            // One message is added per invalid number, so a value holding two bad numbers yields
            // two messages.
            foreach (Tuple<string, bool> result in results)
            {
                if (!result.Item2)
                {
                    errors.Add(Display(item) + " [" + item.Token + "]：身份证号格式校验不通过：" + result.Item1 + " 无效。");
                }
            }
        }

        /// <summary>
        /// A missing or blank build directory gives a single message and skips every attachment
        /// check. Null attachment or directory lists are treated as empty.
        /// </summary>
        private static void CollectAttachmentErrors(
            Configuration configuration,
            string fileDirectoryPath,
            IList<string> errors)
        {
            if (string.IsNullOrWhiteSpace(fileDirectoryPath) || !Directory.Exists(fileDirectoryPath))
            {
                errors.Add("响应构建目录不存在：" + fileDirectoryPath);
                return;
            }

            List<Attachment> attachments = configuration != null && configuration.Attachments != null &&
                configuration.Attachments.AttachmentList != null
                ? configuration.Attachments.AttachmentList
                : new List<Attachment>();
            List<FileDirectory> dirs = configuration != null && configuration.FileDirectorys != null &&
                configuration.FileDirectorys.DirectoryList != null
                ? configuration.FileDirectorys.DirectoryList
                : new List<FileDirectory>();

            foreach (FileDirectory directory in dirs)
            {
                // In the business directory, only presence is checked here: each immediate node,
                // unless Required is exactly "0" (null counts as required), needs some attachment
                // whose Token equals the node's Hint. File existence is checked by the attachment
                // loop below.
                if (string.Equals(directory.Token, PmsConsts.BusToken, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Node node in AllImmediateNodes(directory))
                    {
                        if (!string.Equals(node.Required, "0", StringComparison.OrdinalIgnoreCase) &&
                            !attachments.Any(x => string.Equals(x.Token, node.Hint, StringComparison.OrdinalIgnoreCase)))
                        {
                            errors.Add(Display(node, directory.Text) + "：未导入必需文件。");
                        }
                    }
                    continue;
                }

                // Every other directory is walked recursively by CollectNodeAttachmentErrors.
                foreach (Nodes nodes in directory.NodesList ?? new List<Nodes>())
                {
                    CollectNodeAttachmentErrors(nodes, attachments, fileDirectoryPath, errors);
                }
            }

            // The switch stays on when its entry is missing. It turns off only when the entry
            // exists and its value is not "1".
            bool hasQdSwitchOn = true;
            if (configuration != null && configuration.Adds != null && configuration.Adds.AddList != null)
            {
                Add hasQdSwitch = configuration.Adds.AddList.FirstOrDefault(
                    x => string.Equals(x.Token, PmsConsts.HasqdToken, StringComparison.OrdinalIgnoreCase));
                if (hasQdSwitch != null && !string.Equals(hasQdSwitch.Value, "1", StringComparison.OrdinalIgnoreCase))
                {
                    hasQdSwitchOn = false;
                }
            }
            // Every attachment except the technical one must exist as a file under the build
            // directory. A null Value combines to the directory path itself, which File.Exists
            // reports as false, so the attachment is flagged.
            foreach (Attachment attachment in attachments)
            {
                // With the switch off, attachments whose value contains the bill-of-quantities
                // marker are skipped entirely.
                if (!hasQdSwitchOn && (attachment.Value ?? "").Contains(PmsConsts.ZbBoq))
                {
                    continue;
                }
                if (!string.Equals(attachment.Token, PmsConsts.TecToken, StringComparison.OrdinalIgnoreCase) &&
                    !File.Exists(Path.Combine(fileDirectoryPath, attachment.Value ?? "")))
                {
                    // Business attachments get a fixed label; others are labelled by their raw
                    // token.
                    errors.Add((string.Equals(attachment.Token, PmsConsts.BusToken, StringComparison.OrdinalIgnoreCase) ? "商务标" : attachment.Token) +
                        "：附件文件不存在：" + attachment.Value);
                }
            }
        }

        /// <summary>
        /// Flattens one level of node groups without descending into a node's own NodesList.
        /// </summary>
        private static IEnumerable<Node> AllImmediateNodes(FileDirectory directory)
        {
            foreach (Nodes group in directory.NodesList ?? new List<Nodes>())
            {
                foreach (Node node in group.NodeList ?? new List<Node>())
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// An attachment is looked up by the node's Text first, then by its Hint. The node is
        /// reported when no attachment matches or when the matched file is absent from the build
        /// directory.
        /// </summary>
        private static void CollectNodeAttachmentErrors(
            Nodes nodes,
            IList<Attachment> attachments,
            string directory,
            IList<string> errors)
        {
            if (nodes == null)
                return;
            foreach (Node node in nodes.NodeList ?? new List<Node>())
            {
                if (RequiresAttachment(node.Token))
                {
                    Attachment attachment = attachments.FirstOrDefault(
                        x => string.Equals(x.Token, node.Text, StringComparison.OrdinalIgnoreCase)) ??
                        attachments.FirstOrDefault(
                        x => string.Equals(x.Token, node.Hint, StringComparison.OrdinalIgnoreCase));
                    if (attachment == null || !File.Exists(Path.Combine(directory, attachment.Value ?? "")))
                    {
                        errors.Add(Display(node, node.Text) + "：未导入必需文件。");
                    }
                }
                // Recursion stops below PDF and document module nodes, so their children are never
                // checked.
                if (!string.Equals(node.Token, PmsConsts.TokenModulePdf, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(node.Token, PmsConsts.TokenModuleDoc, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Nodes child in node.NodesList ?? new List<Nodes>())
                    {
                        CollectNodeAttachmentErrors(child, attachments, directory, errors);
                    }
                }
            }
        }

        /// <summary>
        /// Five module kinds require an imported file; the comparison ignores case.
        /// </summary>
        private static bool RequiresAttachment(string token)
        {
            return string.Equals(token, PmsConsts.TokenModuleDoc, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(token, PmsConsts.TokenModulePdf, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(token, PmsConsts.TokenModuleBzsm, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(token, PmsConsts.TokenModuleTbh, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(token, PmsConsts.TokenModuleAssessmentItem, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first match in document order across all titles and groups, or null when the
        /// structure or token is missing.
        /// </summary>
        private static SummaryItem FindSummaryItem(Configuration configuration, string token)
        {
            if (configuration == null || configuration.Summarys == null ||
                configuration.Summarys.SummaryTitleList == null)
            {
                return null;
            }
            foreach (SummaryTitle title in configuration.Summarys.SummaryTitleList)
            {
                foreach (SummaryItems items in title.SummaryItemList ?? new List<SummaryItems>())
                {
                    SummaryItem item = (items.SummaryItemList ?? new List<SummaryItem>())
                        .FirstOrDefault(x => string.Equals(x.Token, token, StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to the token when the text is blank.
        /// </summary>
        private static string Display(SummaryItem item)
        {
            return string.IsNullOrWhiteSpace(item.Text) ? item.Token : item.Text;
        }

        /// <summary>
        /// Uses the node's Text, then its Hint, then the caller's fallback; the business branch
        /// passes the directory text.
        /// </summary>
        private static string Display(Node node, string fallback)
        {
            if (!string.IsNullOrWhiteSpace(node.Text))
                return node.Text;
            return string.IsNullOrWhiteSpace(node.Hint) ? fallback : node.Hint;
        }

        /// <summary>
        /// A null value is not treated as unknown.
        /// </summary>
        private static bool IsUnknown(string value)
        {
            return string.Equals(value, "unknown", StringComparison.OrdinalIgnoreCase);
        }

        private static void ThrowIfAny(string stage, IList<string> errors)
        {
            if (errors == null || errors.Count == 0)
                return;
            // Blank messages and exact duplicates are removed before counting; for example, ["a",
            // "a", ""] is reported as 1 item.
            string[] unique = errors.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.Ordinal).ToArray();
            throw new InvalidDataException(stage + "未通过，共 " + unique.Length + " 项：" +
                Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", unique));
        }
    }
}
