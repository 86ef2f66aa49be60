/*
 * Converts a DOCX limited to sections, paragraphs, runs and tables into a TemplateDescription and
 * writes it out as JSON. Read loads the file with Aspose.Words and rejects any other node types.
 * It gathers every style in use along with its chain of base styles, then walks each section body
 * into ordered paragraph and table blocks. Each section's document grid is then read from the raw
 * word/document.xml part, matched to sections by position, and the whole description is validated.
 * Export checks the command-line arguments, writes the JSON to a temporary file beside the target,
 * reloads it, and only then moves or replaces the output file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Aspose.Words;
using Aspose.Words.Tables;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// Holds no state: every method works only on its arguments, and Read is the single path from a
    /// DOCX file to a validated description.
    /// </summary>
    internal static class TemplateDescriptionExporter
    {
        /// <summary>
        /// Throws FileNotFoundException for a missing file, InvalidDataException for unsupported
        /// content or a missing style, and whatever TemplateDescriptionValidator raises. A
        /// description is returned only after it has passed validation.
        /// </summary>
        internal static TemplateDescription Read(string docxPath, string templateId)
        {
            if (!File.Exists(docxPath)) throw new FileNotFoundException("Source DOCX not found.", docxPath);
            Document document;
            // Sharing ReadWrite and Delete lets the file be opened while another process still has
            // it open. The stream is closed as soon as the Document is built, so ReadDocumentGrid
            // later opens the file a second time.
            using (var source = new FileStream(docxPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                document = new Document(source);
            }
            EnsureSupported(document);
            // The search is deep, so paragraphs and tables nested in table cells count as well.
            // The ordinal set keeps names that differ only in case as separate entries.
            var styleNames = new HashSet<string>(StringComparer.Ordinal);
            foreach (Paragraph paragraph in document.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>())
                styleNames.Add(paragraph.ParagraphFormat.StyleName);
            foreach (Table table in document.GetChildNodes(NodeType.Table, true).Cast<Table>())
                styleNames.Add(table.StyleName);
            // Runs a breadth-first closure over base styles. For example, a paragraph in "Heading
            // 1" based on "Normal" adds "Normal" and queues it, and "Normal" has no base, so the
            // loop stops. Because Add returns false for a name already seen, duplicates and cyclic
            // base chains end the loop. A name with no matching style is skipped here, but
            // ReadStyle throws on it below.
            var styleQueue = new Queue<string>(styleNames);
            while (styleQueue.Count > 0)
            {
                var style = document.Styles[styleQueue.Dequeue()];
                if (style != null && !string.IsNullOrWhiteSpace(style.BaseStyleName) && styleNames.Add(style.BaseStyleName))
                    styleQueue.Enqueue(style.BaseStyleName);
            }

            // Styles are ordered ordinally by name, so the same document always yields the same
            // style order, whatever order the set returned.
            var result = new TemplateDescription
            {
                SchemaVersion = 1,
                TemplateId = templateId,
                DefaultTabStop = document.DefaultTabStop,
                CompatibilityOptions = ReadCompatibilityOptions(document),
                Styles = styleNames.OrderBy(name => name, StringComparer.Ordinal)
                    .Select(name => ReadStyle(document.Styles[name])).ToList(),
                Sections = new List<TemplateSectionDescription>()
            };
            foreach (Section section in document.Sections)
            {
                var sectionDesc = new TemplateSectionDescription
                {
                    Page = ReadPage(section.PageSetup),
                    Blocks = new List<TemplateBlockDescription>()
                };
                // Only the direct children of the body become blocks, in document order.
                // Paragraphs inside tables are reached through ReadTable instead, and any other
                // child node aborts the read.
                foreach (Node node in section.Body.ChildNodes)
                {
                    if (node.NodeType == NodeType.Paragraph)
                        sectionDesc.Blocks.Add(new TemplateBlockDescription
                        {
                            Type = TemplateBlockType.Paragraph,
                            Paragraph = ReadParagraph((Paragraph)node)
                        });
                    else if (node.NodeType == NodeType.Table)
                        sectionDesc.Blocks.Add(new TemplateBlockDescription
                        {
                            Type = TemplateBlockType.Table,
                            Table = ReadTable((Table)node)
                        });
                    else throw new InvalidDataException("Unsupported body node: " + node.NodeType);
                }
                result.Sections.Add(sectionDesc);
            }
            // Must run after every section exists, because ReadPage leaves LinePitch and
            // CharacterSpace at 0 and this call fills them in by section index.
            ReadDocumentGrid(docxPath, result.Sections);
            TemplateDescriptionValidator.Validate(result);
            return result;
        }

        /// <summary>
        /// Uses reflection to collect every public bool property on CompatibilityOptions that can
        /// be both read and written, keyed by property name, so the options do not have to be
        /// listed by hand.
        /// </summary>
        private static IDictionary<string, bool> ReadCompatibilityOptions(Document document)
        {
            var source = document.CompatibilityOptions;
            return source.GetType().GetProperties()
                .Where(property => property.CanRead && property.CanWrite && property.PropertyType == typeof(bool))
                .OrderBy(property => property.Name, StringComparer.Ordinal)
                .ToDictionary(property => property.Name, property => (bool)property.GetValue(source, null), StringComparer.Ordinal);
        }

        /// <summary>
        /// The checks run in order: source path, its existence, the .docx extension, template id,
        /// output path, the .json extension, then an existing output. Each message names the
        /// command-line option involved, so a bad argument fails before any file is written.
        /// </summary>
        internal static TemplateExportResult Export(
            string docxPath, string templateId, string jsonPath, bool overwrite)
        {
            if (string.IsNullOrWhiteSpace(docxPath))
                throw new ArgumentException("--docx-in is required.");
            var fullDocxPath = Path.GetFullPath(docxPath);
            if (!File.Exists(fullDocxPath))
                throw new FileNotFoundException("Source DOCX not found.", fullDocxPath);
            if (!string.Equals(Path.GetExtension(fullDocxPath), ".docx", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("--docx-in must use the .docx extension.");
            if (string.IsNullOrWhiteSpace(templateId))
                throw new ArgumentException("--template-id is required.");
            if (string.IsNullOrWhiteSpace(jsonPath))
                throw new ArgumentException("--template-json-out is required.");
            var fullJsonPath = Path.GetFullPath(jsonPath);
            if (!string.Equals(Path.GetExtension(fullJsonPath), ".json", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("--template-json-out must use the .json extension.");
            // Early refusal to clobber an existing file. The same check is repeated after
            // serialization, because the file may appear while the document is being read.
            if (File.Exists(fullJsonPath) && !overwrite)
                throw new IOException("Output JSON already exists. Use --overwrite to replace it: " + fullJsonPath);
            var directory = Path.GetDirectoryName(fullJsonPath);
            if (string.IsNullOrEmpty(directory)) throw new ArgumentException("Unable to resolve output directory.");
            Directory.CreateDirectory(directory);
            // A name like ".out.json.<32 hex digits>.tmp.json" in the same directory keeps the
            // final Move or Replace on one volume. The GUID keeps concurrent exports from
            // colliding.
            string temporaryJson = Path.Combine(directory,
                "." + Path.GetFileName(fullJsonPath) + "." + Guid.NewGuid().ToString("N") + ".tmp.json");
            try
            {
                TemplateDescription description = Read(fullDocxPath, templateId);
                File.WriteAllText(temporaryJson, TemplateDescriptionJson.Serialize(description), new UTF8Encoding(false));
                // Reloads the written JSON so that a file which cannot be parsed back never
                // reaches the output path.
                TemplateDescriptionJson.Load(temporaryJson);
                if (File.Exists(fullJsonPath))
                {
                    if (!overwrite) throw new IOException(
                        "Output JSON was created by another process: " + fullJsonPath);
                    // Passing null as the backup name keeps no backup copy, and true ignores
                    // metadata merge errors during the replace.
                    File.Replace(temporaryJson, fullJsonPath, null, true);
                }
                else
                {
                    File.Move(temporaryJson, fullJsonPath);
                }
                // ParagraphCount includes the paragraphs inside table cells, while TableCount
                // counts only top-level table blocks.
                return new TemplateExportResult
                {
                    TemplateId = description.TemplateId,
                    OutputPath = fullJsonPath,
                    SectionCount = description.Sections.Count,
                    ParagraphCount = description.Sections.Sum(section => section.Blocks.Sum(CountParagraphs)),
                    TableCount = description.Sections.Sum(section => section.Blocks.Count(block => block.Type == TemplateBlockType.Table))
                };
            }
            finally
            {
                // Removes the temporary file whenever a step fails. After a successful Move or
                // Replace the temporary path no longer exists, so nothing is deleted.
                if (File.Exists(temporaryJson)) File.Delete(temporaryJson);
            }
        }

        /// <summary>
        /// A paragraph block counts as 1. A table counts the paragraphs in all of its cells: 2 rows
        /// of 3 cells with one paragraph each give 6. Any other block, or a table block with no
        /// Table, counts 0.
        /// </summary>
        private static int CountParagraphs(TemplateBlockDescription block)
        {
            if (block.Type == TemplateBlockType.Paragraph) return 1;
            if (block.Type != TemplateBlockType.Table || block.Table == null) return 0;
            return block.Table.Rows.Sum(row => row.Cells.Sum(cell => cell.Paragraphs.Count));
        }

        /// <summary>
        /// Scans every node in the document, at any depth, and reports each disallowed node type
        /// once in a single exception. Read therefore never meets fields, shapes, comments and the
        /// like.
        /// </summary>
        private static void EnsureSupported(Document document)
        {
            var allowed = new[]
            {
                NodeType.Section, NodeType.Body, NodeType.Paragraph,
                NodeType.Run, NodeType.Table, NodeType.Row, NodeType.Cell
            };
            var allowedSet = new HashSet<NodeType>(allowed);
            var unsupported = document.GetChildNodes(NodeType.Any, true).Cast<Node>()
                .Select(node => node.NodeType).Distinct()
                .Where(type => !allowedSet.Contains(type)).ToArray();
            if (unsupported.Length > 0)
                throw new InvalidDataException("Target DOCX contains unsupported nodes: " + string.Join(", ", unsupported));
            if (document.Sections.Cast<Section>().Any(section => section.HeadersFooters.Count != 0))
                throw new InvalidDataException("Headers and footers are not supported by template schema v1.");
        }

        /// <summary>
        /// A name gathered in Read that does not resolve to a style ends here as an error.
        /// Paragraph formatting is read only for paragraph styles and is null for every other style
        /// type.
        /// </summary>
        private static TemplateStyleDescription ReadStyle(Style style)
        {
            if (style == null) throw new InvalidDataException("A referenced style was not found.");
            return new TemplateStyleDescription
            {
                Name = style.Name,
                Type = style.Type,
                BaseStyle = style.BaseStyleName,
                Font = ReadFont(style.Font),
                Paragraph = style.Type == StyleType.Paragraph ? ReadParagraphFormat(style.ParagraphFormat) : null
            };
        }

        /// <summary>
        /// LinePitch and CharacterSpace start at 0 here. ReadDocumentGrid overwrites them from the
        /// raw XML for sections whose layout mode is not Default.
        /// </summary>
        private static TemplatePageDescription ReadPage(PageSetup page)
        {
            return new TemplatePageDescription
            {
                Width = page.PageWidth, Height = page.PageHeight,
                TopMargin = page.TopMargin, RightMargin = page.RightMargin,
                BottomMargin = page.BottomMargin, LeftMargin = page.LeftMargin,
                HeaderDistance = page.HeaderDistance, FooterDistance = page.FooterDistance,
                Gutter = page.Gutter, Orientation = page.Orientation, SectionStart = page.SectionStart,
                LayoutMode = page.LayoutMode,
                CharactersPerLine = page.CharactersPerLine, LinesPerPage = page.LinesPerPage,
                LinePitch = 0, CharacterSpace = 0, VerticalAlignment = page.VerticalAlignment,
                DifferentFirstPageHeaderFooter = page.DifferentFirstPageHeaderFooter,
                OddAndEvenPagesHeaderFooter = page.OddAndEvenPagesHeaderFooter,
                RestartPageNumbering = page.RestartPageNumbering,
                PageStartingNumber = page.PageStartingNumber
            };
        }

        /// <summary>
        /// Opens the file as an OPC package and reads the main document part directly, taking the
        /// grid values from the w:docGrid element of each section's properties.
        /// </summary>
        private static void ReadDocumentGrid(
            string docxPath, IList<TemplateSectionDescription> sections)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var partUri = new Uri("/word/document.xml", UriKind.Relative);
            using (var source = new FileStream(docxPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var package = Package.Open(source, FileMode.Open, FileAccess.Read))
            {
                if (!package.PartExists(partUri))
                    throw new InvalidDataException("Source DOCX is missing word/document.xml.");
                XDocument document;
                using (var stream = package.GetPart(partUri).GetStream(FileMode.Open, FileAccess.Read))
                    document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
                // Every w:sectPr in document order is collected: one inside the last paragraph of
                // each earlier section, plus the body-level one for the final section. Pairing by
                // index depends on this count equalling the Aspose section count.
                var sectionProperties = document.Descendants(w + "sectPr").ToList();
                if (sectionProperties.Count != sections.Count)
                    throw new InvalidDataException("Source DOCX section grid count does not match Aspose sections.");
                for (int i = 0; i < sections.Count; i++)
                {
                    // Sections without a grid layout keep both values at 0, whatever the XML
                    // holds.
                    if (sections[i].Page.LayoutMode == SectionLayoutMode.Default)
                    {
                        sections[i].Page.LinePitch = 0;
                        sections[i].Page.CharacterSpace = 0;
                        continue;
                    }
                    var docGrid = sectionProperties[i].Element(w + "docGrid");
                    // With no docGrid element, both values stay at the 0 set by ReadPage.
                    if (docGrid == null) continue;
                    int linePitch;
                    if (int.TryParse((string)docGrid.Attribute(w + "linePitch"),
                        NumberStyles.Integer, CultureInfo.InvariantCulture, out linePitch))
                        sections[i].Page.LinePitch = linePitch / 20.0;
                    int charSpace;
                    if (int.TryParse((string)docGrid.Attribute(w + "charSpace"),
                        NumberStyles.Integer, CultureInfo.InvariantCulture, out charSpace))
                        sections[i].Page.CharacterSpace = charSpace;
                }
            }
        }

        /// <summary>
        /// Used both for body paragraphs and for paragraphs in table cells. Only Run children are
        /// read, which is complete because EnsureSupported allows no other inline nodes.
        /// </summary>
        private static TemplateParagraphDescription ReadParagraph(Paragraph paragraph)
        {
            return new TemplateParagraphDescription
            {
                Style = paragraph.ParagraphFormat.StyleName,
                Format = ReadParagraphFormat(paragraph.ParagraphFormat),
                ParagraphBreakFont = ReadFont(paragraph.ParagraphBreakFont),
                Runs = paragraph.Runs.Cast<Run>().Select(run => new TemplateRunDescription
                {
                    Text = run.Text,
                    Font = ReadFont(run.Font)
                }).ToList()
            };
        }

        /// <summary>
        /// Shared by paragraph styles and by individual paragraphs, so both are described with the
        /// same field set.
        /// </summary>
        private static TemplateParagraphFormatDescription ReadParagraphFormat(ParagraphFormat format)
        {
            return new TemplateParagraphFormatDescription
            {
                Alignment = format.Alignment,
                LeftIndent = format.LeftIndent, RightIndent = format.RightIndent,
                FirstLineIndent = format.FirstLineIndent,
                SpaceBefore = format.SpaceBefore, SpaceAfter = format.SpaceAfter,
                LineSpacing = format.LineSpacing, LineSpacingRule = format.LineSpacingRule,
                KeepTogether = format.KeepTogether, KeepWithNext = format.KeepWithNext,
                PageBreakBefore = format.PageBreakBefore, WidowControl = format.WidowControl,
                Bidi = format.Bidi, OutlineLevel = format.OutlineLevel,
                SuppressAutoHyphens = format.SuppressAutoHyphens,
                FarEastLineBreakControl = format.FarEastLineBreakControl,
                WordWrap = format.WordWrap,
                AddSpaceBetweenFarEastAndAlpha = format.AddSpaceBetweenFarEastAndAlpha,
                AddSpaceBetweenFarEastAndDigit = format.AddSpaceBetweenFarEastAndDigit,
                HangingPunctuation = format.HangingPunctuation,
                TabStops = ReadTabStops(format.TabStops)
            };
        }

        private static IList<TemplateTabStopDescription> ReadTabStops(TabStopCollection tabStops)
        {
            var result = new List<TemplateTabStopDescription>();
            for (int i = 0; i < tabStops.Count; i++)
            {
                TabStop tab = tabStops[i];
                result.Add(new TemplateTabStopDescription
                {
                    Position = tab.Position,
                    Alignment = tab.Alignment,
                    Leader = tab.Leader
                });
            }
            // Sorted by position in ascending order. OrderBy is stable, so tab stops at equal
            // positions keep their collection order.
            return result.OrderBy(tab => tab.Position).ToList();
        }

        /// <summary>
        /// Empty font names become null. A Scaling of 0 or below is written as 100 (0 becomes 100,
        /// 80 stays 80). Each color becomes a hex string, or null when empty.
        /// </summary>
        private static TemplateFontDescription ReadFont(Aspose.Words.Font font)
        {
            return new TemplateFontDescription
            {
                Name = NullIfEmpty(font.Name),
                NameAscii = NullIfEmpty(font.NameAscii),
                NameFarEast = NullIfEmpty(font.NameFarEast),
                NameOther = NullIfEmpty(font.NameOther),
                NameBi = NullIfEmpty(font.NameBi),
                Size = font.Size, SizeBi = font.SizeBi,
                Bold = font.Bold, BoldBi = font.BoldBi,
                Italic = font.Italic, ItalicBi = font.ItalicBi,
                Underline = font.Underline,
                Color = ColorToHex(font.Color),
                UnderlineColor = ColorToHex(font.UnderlineColor),
                HighlightColor = ColorToHex(font.HighlightColor),
                StrikeThrough = font.StrikeThrough,
                DoubleStrikeThrough = font.DoubleStrikeThrough,
                Superscript = font.Superscript, Subscript = font.Subscript,
                Hidden = font.Hidden, AllCaps = font.AllCaps, SmallCaps = font.SmallCaps,
                Spacing = font.Spacing, Position = font.Position,
                Scaling = font.Scaling > 0 ? font.Scaling : 100,
                Kerning = font.Kerning, LocaleId = font.LocaleId,
                LocaleIdFarEast = font.LocaleIdFarEast, LocaleIdBi = font.LocaleIdBi,
                NoProofing = font.NoProofing, ComplexScript = font.ComplexScript,
                Bidi = font.Bidi
            };
        }

        /// <summary>
        /// Rows are read in table order, and each row reads its cells and their paragraphs in turn.
        /// </summary>
        private static TemplateTableDescription ReadTable(Table table)
        {
            return new TemplateTableDescription
            {
                Style = table.StyleName, Alignment = table.Alignment,
                PreferredWidth = ReadPreferredWidth(table.PreferredWidth),
                AllowAutoFit = table.AllowAutoFit,
                LeftIndent = table.LeftIndent, CellSpacing = table.CellSpacing,
                Borders = ReadTableBorders(table),
                Rows = table.Rows.Cast<Row>().Select(ReadRow).ToList()
            };
        }

        /// <summary>
        /// The table-level borders are taken from the first row's RowFormat. A table with no rows
        /// passes null, so all six border types are reported as None with width 0.
        /// </summary>
        private static IList<TemplateBorderDescription> ReadTableBorders(Table table)
        {
            return ReadBorders(table.FirstRow == null ? null : table.FirstRow.RowFormat.Borders,
                new[] { BorderType.Top, BorderType.Left, BorderType.Bottom, BorderType.Right,
                    BorderType.Horizontal, BorderType.Vertical });
        }

        /// <summary>
        /// The row's HeadingFormat flag is stored under the name Heading.
        /// </summary>
        private static TemplateRowDescription ReadRow(Row row)
        {
            return new TemplateRowDescription
            {
                Height = row.RowFormat.Height, HeightRule = row.RowFormat.HeightRule,
                AllowBreakAcrossPages = row.RowFormat.AllowBreakAcrossPages,
                Heading = row.RowFormat.HeadingFormat,
                Cells = row.Cells.Cast<Cell>().Select(ReadCell).ToList()
            };
        }

        /// <summary>
        /// Cell paragraphs go through the same ReadParagraph as body paragraphs, so nested content
        /// is described identically.
        /// </summary>
        private static TemplateCellDescription ReadCell(Cell cell)
        {
            return new TemplateCellDescription
            {
                PreferredWidth = ReadPreferredWidth(cell.CellFormat.PreferredWidth),
                Width = cell.CellFormat.Width,
                VerticalAlignment = cell.CellFormat.VerticalAlignment,
                HorizontalMerge = cell.CellFormat.HorizontalMerge,
                VerticalMerge = cell.CellFormat.VerticalMerge,
                LeftPadding = cell.CellFormat.LeftPadding, RightPadding = cell.CellFormat.RightPadding,
                TopPadding = cell.CellFormat.TopPadding, BottomPadding = cell.CellFormat.BottomPadding,
                Borders = ReadCellBorders(cell.CellFormat.Borders),
                Paragraphs = cell.Paragraphs.Cast<Paragraph>().Select(ReadParagraph).ToList()
            };
        }

        private static IList<TemplateBorderDescription> ReadCellBorders(BorderCollection borders)
        {
            return ReadBorders(borders,
                new[] { BorderType.Top, BorderType.Left, BorderType.Bottom, BorderType.Right,
                    BorderType.DiagonalDown, BorderType.DiagonalUp });
        }

        /// <summary>
        /// Returns exactly one entry per requested type, in the order given, even when the
        /// collection is null.
        /// </summary>
        private static IList<TemplateBorderDescription> ReadBorders(
            BorderCollection borders, IEnumerable<BorderType> types)
        {
            return types.Select(type => ReadBorder(type, borders == null ? null : borders[type])).ToList();
        }

        /// <summary>
        /// A missing border becomes LineStyle.None with zero width and distance, a null color and
        /// no shadow.
        /// </summary>
        private static TemplateBorderDescription ReadBorder(BorderType type, Border border)
        {
            return new TemplateBorderDescription
            {
                Type = type,
                LineStyle = border == null ? LineStyle.None : border.LineStyle,
                LineWidth = border == null ? 0 : border.LineWidth,
                Color = border == null ? null : ColorToHex(border.Color),
                DistanceFromText = border == null ? 0 : border.DistanceFromText,
                Shadow = border != null && border.Shadow
            };
        }

        private static TemplatePreferredWidthDescription ReadPreferredWidth(PreferredWidth width)
        {
            // Only the width type and its value are copied, so a value stays in whatever unit its
            // type implies.
            return new TemplatePreferredWidthDescription { Type = width.Type, Value = width.Value };
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Alpha is dropped and RGB is written as six uppercase hex digits: red 255, green 0, blue
        /// 128 gives "FF0080". An empty color gives null.
        /// </summary>
        private static string ColorToHex(Color color)
        {
            return color.IsEmpty ? null : string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }

    internal sealed class TemplateGenerationResult
    {
        public string TemplateId { get; set; }
        public string OutputPath { get; set; }
        public int SectionCount { get; set; }
        public int ParagraphCount { get; set; }
        public int TableCount { get; set; }
    }
}
