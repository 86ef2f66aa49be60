/*
 * Turns a tender package ZIP into a SelsarixTenderModel. Five required XML members plus two
 * optional ones are loaded by base name. The first row of section and project info must supply a
 * name, duration and quality, and the type must be 施工. Purchase-parameter rows are merged with
 * quantity-list rows sharing the same sxdm. Documents are read from func.xml, and the budget is
 * taken from the evaluation-parameter XML, or failing that from embedded PDFs. Failures surface as
 * SelsarixException with a stage and code; ExtractSafe separately unpacks the whole archive under
 * one folder.
 */
namespace AutoBidTool.Selsarix
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using iTextSharp.text.pdf;
    using iTextSharp.text.pdf.parser;

    internal sealed class SelsarixTenderField
    {
        /// <summary>
        /// Value is the resolved value; Persisted is the matching quantity-list row, or an empty
        /// dictionary when none exists.
        /// </summary>
        internal string Code, Name, Type, Editable, Value;
        internal IDictionary<string, string> Persisted;
    }

    internal sealed class SelsarixTenderDocument
    {
        internal string Name, Code, ItemType, TypeCode;
        internal bool Required;
    }

    internal sealed class SelsarixTenderModel
    {
        internal string TenderPath, ProjectName, SectionName, SectionNumber, BlockId, ProjectType, OwnerName, Duration, Quality;
        internal decimal Budget;
        internal IDictionary<string, string> Section;
        internal IList<SelsarixTenderField> Fields;
        internal IList<SelsarixTenderDocument> Documents;
        /// <summary>
        /// Keyed by base member name, case-insensitively; the two optional members are absent when
        /// the package lacks them.
        /// </summary>
        internal IDictionary<string, byte[]> XmlFiles;
        /// <summary>
        /// Ordinal exact match on Name over the loaded fields.
        /// </summary>
        internal bool HasFieldName(string name) { return Fields.Any(item => item.Name == name); }
    }

    internal static class SelsarixTenderReader
    {
        /// <summary>
        /// Missing any of these aborts the read, while 综合文件.xml and 评标办法参数.xml are loaded only when
        /// present.
        /// </summary>
        private static readonly string[] RequiredXml = { "标段信息.xml", "项目信息.xml", "采购参数.xml", "采购清单.xml", "func.xml" };

        internal static SelsarixTenderModel Read(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                throw new SelsarixException("tender", "LP_TENDER_FILE_NOT_FOUND", "临平发包文件不存在。");
            var xmlFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var archive = ZipFile.OpenRead(path))
                    foreach (string xml in RequiredXml.Concat(new[] { "综合文件.xml", "评标办法参数.xml" }))
                    {
                        // UniqueEntry throws for a missing required member and returns null for an
                        // optional one.
                        var entry = UniqueEntry(archive, xml, RequiredXml.Contains(xml));
                        if (entry != null) using (var stream = entry.Open()) using (var ms = new MemoryStream()) { stream.CopyTo(ms); xmlFiles[xml] = ms.ToArray(); }
                    }
            }
            catch (SelsarixException) { throw; }
            catch (InvalidDataException exception) { throw new SelsarixException("tender", "LP_TENDER_ZIP_INVALID", "临平发包文件不是有效 ZIP，或其中成员已经损坏。", exception); }

            // FirstRow yields an empty dictionary for an empty file, so First returns "" and the
            // core-field check below fires.
            var section = FirstRow(xmlFiles["标段信息.xml"]);
            var project = FirstRow(xmlFiles["项目信息.xml"]);
            string name = First(section, "FCZBXMMC"), duration = First(section, "FCGQ"), quality = First(section, "FCZLYQ");
            if (name.Length == 0 || duration.Length == 0 || quality.Length == 0)
                throw new SelsarixException("tender", "LP_TENDER_CORE_FIELD_MISSING", "临平标段信息缺少项目名称、工期或质量要求。");
            // The project's zblx is passed ahead of the section's FCZBLX.
            string type = SelsarixValues.First(First(project, "zblx"), First(section, "FCZBLX"));
            if (!string.Equals(type, "施工", StringComparison.Ordinal))
                throw new SelsarixException("tender", "LP_PROJECT_TYPE_UNSUPPORTED", "临平当前仅处理施工项目，发包文件业务类型为：" + type + "。");
            // Rows without sxdm are skipped; two rows with the same sxdm make group.Single throw.
            var quantities = Rows(xmlFiles["采购清单.xml"]).Where(row => First(row, "sxdm").Length > 0).GroupBy(row => First(row, "sxdm"), StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.Single(), StringComparer.Ordinal);
            var fields = new List<SelsarixTenderField>();
            foreach (var row in Rows(xmlFiles["采购参数.xml"]))
            {
                string code = First(row, "sxdm"); if (code.Length == 0) continue;
                IDictionary<string, string> persisted; quantities.TryGetValue(code, out persisted);
                string fieldName = First(row, "sxmc");
                // When a quantity-list row exists, its srz wins even if blank, which leaves the
                // value empty.
                string value = persisted == null ? First(row, "srz") : First(persisted, "srz");
                if (fieldName == "项目名称")
                {
                    // The project-name field needs a quantity-list row whose srz equals the
                    // section's FCZBXMMC exactly.
                    if (persisted == null || value.Length == 0 || value != name) throw new SelsarixException("tender", "LP_PROJECT_NAME_MISMATCH", "临平采购清单项目名称缺失或与标段信息不一致。");
                    value = name;
                }
                else if (First(row, "sxlx") == "gqyq") value = duration;
                else if (First(row, "sxlx") == "zlyq") value = quality;
                fields.Add(new SelsarixTenderField { Code = code, Name = fieldName, Type = First(row, "sxlx"), Editable = First(row, "tbkxg"), Value = value, Persisted = persisted ?? new Dictionary<string, string>() });
            }
            // A missing 评标办法参数.xml passes null, which sends ReadBudget straight to the PDF scan.
            decimal budget = ReadBudget(xmlFiles.ContainsKey("评标办法参数.xml") ? xmlFiles["评标办法参数.xml"] : null, path);
            return new SelsarixTenderModel
            {
                TenderPath = Path.GetFullPath(path), ProjectName = name, SectionName = First(section, "FCBDMC"), SectionNumber = First(section, "FCBDBH"), BlockId = SelsarixValues.First(First(project, "bdId", "bdid"), First(section, "FGBDID", "bdId")), ProjectType = type, OwnerName = First(section, "FCZBRMC"),
                Duration = duration, Quality = quality, Budget = budget, Section = section, Fields = fields, Documents = ReadDocuments(xmlFiles["func.xml"]), XmlFiles = xmlFiles
            };
        }

        internal static void ExtractSafe(string tenderPath, string output)
        {
            // The root ends with a separator so the prefix check cannot match a sibling folder:
            // with root C:\out\, an entry "../x" resolves to C:\x and is rejected, and C:\out2\a
            // is rejected too.
            string root = Path.GetFullPath(output).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            using (var archive = ZipFile.OpenRead(tenderPath))
                foreach (var entry in archive.Entries)
                {
                    // Leading separators are stripped so absolute-looking names stay under the
                    // root.
                    string relative = (entry.FullName ?? "").Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                    if (relative.Length == 0) continue;
                    string target = Path.GetFullPath(Path.Combine(root, relative));
                    // Entries are checked one at a time, so earlier members are already written
                    // when a later one is rejected.
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new SelsarixException("tender", "LP_TENDER_PATH_UNSAFE", "临平发包文件包含不安全的成员路径。");
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal)) Directory.CreateDirectory(target);
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // File.Create overwrites any existing file at the target.
                        using (var stream = entry.Open()) using (var file = File.Create(target)) stream.CopyTo(file);
                    }
                }
        }

        private static ZipArchiveEntry UniqueEntry(ZipArchive archive, string baseName, bool required)
        {
            // Matches by file name regardless of folder, case-insensitively, and orders by depth
            // then length so the shallowest copy wins. For example, func.xml beats a/func.xml,
            // while a/func.xml and b/func.xml are ambiguous.
            var candidates = archive.Entries.Where(entry => Path.GetFileName(entry.FullName.Replace('/', Path.DirectorySeparatorChar)).Equals(baseName, StringComparison.OrdinalIgnoreCase)).OrderBy(entry => entry.FullName.Count(ch => ch == '/')).ThenBy(entry => entry.FullName.Length).ToList();
            if (candidates.Count == 0) { if (required) throw new SelsarixException("tender", "LP_TENDER_XML_MISSING", "临平发包文件缺少：" + baseName + "。"); return null; }
            if (candidates.Count > 1 && candidates[0].FullName.Count(ch => ch == '/') == candidates[1].FullName.Count(ch => ch == '/')) throw new SelsarixException("tender", "LP_TENDER_XML_AMBIGUOUS", "临平发包文件中存在多个同级 " + baseName + "。");
            return candidates[0];
        }

        /// <summary>
        /// Flattens XML into rows of child-name to trimmed text. If every child of the root is a
        /// leaf, the root is one row, so &lt;r&gt;&lt;a&gt;1&lt;/a&gt;&lt;/r&gt; gives {a:1}.
        /// Otherwise each child is a row, and leaf children yield empty rows. Null data loads an
        /// empty stream, which fails and is rewrapped.
        /// </summary>
        internal static IList<IDictionary<string, string>> Rows(byte[] data)
        {
            try
            {
                XDocument document; using (var stream = new MemoryStream(data ?? new byte[0])) document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
                var root = document.Root; if (root == null) return new List<IDictionary<string, string>>();
                var elements = root.Elements().ToList();
                if (elements.Count > 0 && elements.All(item => !item.Elements().Any())) elements = new List<XElement> { root };
                return elements.Select(Children).ToList();
            }
            catch (Exception exception) { throw new SelsarixException("tender", "LP_TENDER_XML_INVALID", "临平发包文件中的 XML 无法解析。", exception); }
        }

        private static IDictionary<string, string> FirstRow(byte[] data) { return Rows(data).FirstOrDefault() ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

        private static IDictionary<string, string> Children(XElement node)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Keys compare case-insensitively, so a later child with the same name overwrites an
            // earlier one.
            foreach (var child in node.Elements()) result[child.Name.LocalName] = child.Value.Trim();
            return result;
        }

        /// <summary>
        /// Takes every element named item at any depth and keeps only those with itemtype editfile
        /// and lx other than 5. Required is false only when the required/bt value is 0, false or 否.
        /// </summary>
        private static IList<SelsarixTenderDocument> ReadDocuments(byte[] data)
        {
            XDocument document; using (var stream = new MemoryStream(data)) document = XDocument.Load(stream);
            return document.Descendants().Where(node => node.Name.LocalName == "item").Select(node => new SelsarixTenderDocument
            {
                Name = Attribute(node, "name"), Code = SelsarixValues.First(Attribute(node, "code"), Attribute(node, "dm"), Attribute(node, "id")),
                ItemType = Attribute(node, "itemtype"), TypeCode = Attribute(node, "lx"),
                Required = !new[] { "0", "false", "否" }.Contains(SelsarixValues.First(Attribute(node, "required"), Attribute(node, "bt")).ToLowerInvariant())
            }).Where(item => item.ItemType == "editfile" && item.TypeCode != "5").ToList();
        }

        /// <summary>
        /// Only positive ysshj values count, parsed invariantly with commas removed, and equal
        /// amounts collapse in the set. Exactly one distinct value is returned, while two or more
        /// are ambiguous. With none, every .pdf member is scanned instead.
        /// </summary>
        private static decimal ReadBudget(byte[] data, string tenderPath)
        {
            var values = new HashSet<decimal>();
            if (data != null) foreach (var row in Rows(data))
                {
                    decimal value;
                    if (First(row, "csdm", "sxdm", "code").Equals("ysshj", StringComparison.OrdinalIgnoreCase) && decimal.TryParse(First(row, "mrz", "csz", "value", "srz").Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out value) && value > 0) values.Add(value);
                }
            if (values.Count == 1) return values.Single();
            if (values.Count > 1) throw new SelsarixException("quote", "LP_TENDER_BUDGET_AMBIGUOUS", "临平评标办法参数包含多个不同的预算审核价。");
            var pdfValues = new HashSet<decimal>();
            try
            {
                using (var archive = ZipFile.OpenRead(tenderPath))
                    foreach (var entry in archive.Entries.Where(item => item.FullName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)))
                    {
                        byte[] bytes; using (var stream = entry.Open()) using (var ms = new MemoryStream()) { stream.CopyTo(ms); bytes = ms.ToArray(); }
                        using (var reader = new PdfReader(bytes))
                        {
                            // Pages are numbered from 1, and all page texts are joined with
                            // newlines before matching.
                            string allText = string.Join("\n", Enumerable.Range(1, reader.NumberOfPages).Select(page => PdfTextExtractor.GetTextFromPage(reader, page))) ?? "";
                            // The pattern accepts optional 为/是, a colon and a yuan sign, so
                            // "预算审核价为：¥1,234,567.89" yields 1234567.89.
                            foreach (Match match in Regex.Matches(allText, "预算审核价\\s*(?:为|是)?\\s*[:：]?\\s*[￥¥]?\\s*([0-9][0-9,]*(?:\\.[0-9]{1,2})?)", RegexOptions.CultureInvariant))
                            {
                                decimal amount;
                                if (decimal.TryParse(match.Groups[1].Value.Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out amount) && amount > 0) pdfValues.Add(amount);
                            }
                        }
                    }
            }
            catch (Exception exception) { throw new SelsarixException("quote", "LP_TENDER_BUDGET_PDF_INVALID", "临平发包文件内的预算审核价 PDF 无法解析。", exception); }
            if (pdfValues.Count == 1) return pdfValues.Single();
            if (pdfValues.Count > 1) throw new SelsarixException("quote", "LP_TENDER_BUDGET_AMBIGUOUS", "临平发包文件内的 PDF 包含多个不同的预算审核价。");
            throw new SelsarixException("quote", "LP_TENDER_BUDGET_MISSING", "临平发包文件的结构化参数和内嵌 PDF 均未提供可唯一解析的预算审核价。");
        }

        /// <summary>
        /// A missing attribute reads as "".
        /// </summary>
        private static string Attribute(XElement node, string name) { var attr = node.Attribute(name); return attr == null ? "" : attr.Value.Trim(); }
        /// <summary>
        /// Names are tried in order and the first non-blank value wins, trimmed; a null row or no
        /// match gives "".
        /// </summary>
        private static string First(IDictionary<string, string> row, params string[] names) { foreach (string name in names) { string value; if (row != null && row.TryGetValue(name, out value) && !string.IsNullOrWhiteSpace(value)) return value.Trim(); } return ""; }
    }
}
