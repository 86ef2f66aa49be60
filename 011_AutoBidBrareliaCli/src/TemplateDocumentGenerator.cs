/*
 * Builds a DOCX file from a template description and writes it to the output path, or leaves that
 * path unchanged if any step fails. Generate validates the description and the output path, then
 * calls Build to make the Aspose document in memory and saves it to a hidden temporary file beside
 * the target. TemplateDocumentLayout and TemplateDocumentMetadata then edit and check that saved
 * package on disk. The package is reopened to confirm its section count before it is moved or
 * replaced into place. Build hands each block to CreateParagraph or CreateTable, and these use the
 * ApplyFont, ApplyParagraphFormat, ApplyBorders and CreatePreferredWidth helpers to copy
 * description values onto Aspose formatting objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Aspose.Words;
using Aspose.Words.Tables;

namespace AutoBidBrareliaCli
{
    internal sealed class TemplateDocumentGenerator
    {
        /// <summary>
        /// Loads the JSON description from disk and delegates to the overload below, which does all
        /// validation.
        /// </summary>
        public TemplateGenerationResult Generate(string descriptionPath, string outputPath, bool overwrite)
        {
            var description = TemplateDescriptionJson.Load(descriptionPath);
            return Generate(description, outputPath, overwrite);
        }

        internal TemplateGenerationResult Generate(
            TemplateDescription description,
            string outputPath,
            bool overwrite)
        {
            // Validation runs before any file system change, so a bad description never creates
            // the output directory or a temporary file.
            TemplateDescriptionValidator.Validate(description);
            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("--docx-out is required.");

            // The returned OutputPath is this absolute form. The extension test ignores case, so
            // "OUT.DOCX" is accepted.
            string fullOutputPath = Path.GetFullPath(outputPath);
            if (!string.Equals(Path.GetExtension(fullOutputPath), ".docx", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("--docx-out must use the .docx extension.");
            // This early check gives a clear error before any work is done; the target is checked
            // again before the final move because another process may create it in the meantime.
            if (File.Exists(fullOutputPath) && !overwrite)
                throw new IOException("Output DOCX already exists. Use --overwrite to replace it: " + fullOutputPath);

            string directory = Path.GetDirectoryName(fullOutputPath);
            if (string.IsNullOrEmpty(directory))
                throw new ArgumentException("Unable to resolve output directory.");
            Directory.CreateDirectory(directory);

            // The temporary file sits in the target directory so the final Move or Replace stays
            // on one volume. A 32-hex-digit GUID keeps concurrent runs apart, e.g. "report.docx"
            // becomes ".report.docx.<guid>.tmp.docx".
            string temporaryPath = Path.Combine(
                directory,
                "." + Path.GetFileName(fullOutputPath) + "." + Guid.NewGuid().ToString("N") + ".tmp.docx");
            try
            {
                // Order matters here. Clear edits the in-memory properties and must come before
                // Save. The grid and sanitize steps open the saved package, so they must follow
                // Save. AssertSanitized checks the result only after every edit is done.
                Document document = Build(description);
                TemplateDocumentMetadata.Clear(document);
                document.Save(temporaryPath, SaveFormat.Docx);
                TemplateDocumentLayout.ApplyDocumentGrid(temporaryPath, description);
                TemplateDocumentMetadata.SanitizePackage(temporaryPath);
                TemplateDocumentMetadata.AssertSanitized(temporaryPath);

                using (FileStream generated = File.OpenRead(temporaryPath))
                {
                    // Reloading proves the package still opens after the direct XML edits and that
                    // the section count matches the description.
                    Document validation = new Document(generated);
                    if (validation.Sections.Count != description.Sections.Count)
                        throw new InvalidDataException("Generated DOCX section count changed during save.");
                }

                if (File.Exists(fullOutputPath))
                {
                    // Reached when the file did not exist at the early check but exists now.
                    if (!overwrite)
                        throw new IOException("Output DOCX was created by another process: " + fullOutputPath);
                    // No backup is kept (null), and metadata errors during the replace are ignored
                    // (true).
                    File.Replace(temporaryPath, fullOutputPath, null, true);
                }
                else
                {
                    File.Move(temporaryPath, fullOutputPath);
                }

                // Counts come from the description, not from the saved file. A paragraph block
                // counts as 1 and a table counts every paragraph in its cells, e.g. one paragraph
                // plus a 2x2 table with one paragraph per cell gives 5 paragraphs and 1 table.
                int paragraphCount = description.Sections.Sum(section =>
                    section.Blocks.Sum(CountParagraphs));
                int tableCount = description.Sections.Sum(section =>
                    section.Blocks.Count(block => block.Type == TemplateBlockType.Table));
                return new TemplateGenerationResult
                {
                    TemplateId = description.TemplateId,
                    OutputPath = fullOutputPath,
                    SectionCount = description.Sections.Count,
                    ParagraphCount = paragraphCount,
                    TableCount = tableCount
                };
            }
            finally
            {
                // After a successful Move or Replace the temporary path no longer exists, so this
                // only removes what a failed run left behind.
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);
            }
        }

        internal static Document Build(TemplateDescription description)
        {
            // Validates again because Build can be called directly, without going through
            // Generate.
            TemplateDescriptionValidator.Validate(description);
            Document document = new Document();
            // Removes the default content of a new Document so that only the described sections
            // exist, one for each description entry.
            document.RemoveAllChildren();
            document.DefaultTabStop = description.DefaultTabStop;
            ApplyCompatibilityOptions(document, description.CompatibilityOptions);
            // Styles are created before any section so that the style names used by paragraphs and
            // tables already resolve.
            ApplyStyles(document, description.Styles);

            foreach (TemplateSectionDescription sectionDescription in description.Sections)
            {
                Section section = new Section(document);
                document.AppendChild(section);
                Body body = new Body(document);
                section.AppendChild(body);
                // Each section gets its own Body before any block is added, and blocks are
                // appended in description order.
                ApplyPage(section.PageSetup, sectionDescription.Page);

                foreach (TemplateBlockDescription block in sectionDescription.Blocks)
                {
                    if (block.Type == TemplateBlockType.Paragraph)
                    {
                        body.AppendChild(CreateParagraph(document, block.Paragraph));
                    }
                    else if (block.Type == TemplateBlockType.Table)
                    {
                        body.AppendChild(CreateTable(document, block.Table));
                    }
                    else
                    {
                        throw new InvalidDataException("Unsupported block type: " + block.Type);
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// Sets each option by reflection on the CompatibilityOptions object, matching the key to a
        /// public property name exactly, including case. A key that names no property, a read-only
        /// property or a non-bool property throws instead of being skipped.
        /// </summary>
        private static void ApplyCompatibilityOptions(
            Document document,
            IDictionary<string, bool> options)
        {
            object compatibilityOptions = document.CompatibilityOptions;
            foreach (KeyValuePair<string, bool> option in options)
            {
                PropertyInfo property = compatibilityOptions.GetType().GetProperty(option.Key);
                if (property == null || !property.CanWrite || property.PropertyType != typeof(bool))
                    throw new InvalidDataException("Unknown compatibility option: " + option.Key);
                property.SetValue(compatibilityOptions, option.Value, null);
            }
        }

        /// <summary>
        /// Returns 0 for a table block whose Table is null, so the summary count never dereferences
        /// a missing table.
        /// </summary>
        private static int CountParagraphs(TemplateBlockDescription block)
        {
            if (block.Type == TemplateBlockType.Paragraph)
                return 1;
            if (block.Type != TemplateBlockType.Table || block.Table == null)
                return 0;
            return block.Table.Rows.Sum(row => row.Cells.Sum(cell => cell.Paragraphs.Count));
        }

        /// <summary>
        /// Works in two passes. The first adds every missing style, so the second can point
        /// BaseStyleName at a style listed later in the input. A name that already exists is reused
        /// and reformatted rather than added again. A base style is set only when it is non-blank,
        /// exists, and differs by ordinal comparison from the style's own name, which prevents a
        /// style from being based on itself.
        /// </summary>
        private static void ApplyStyles(Document document, IEnumerable<TemplateStyleDescription> descriptions)
        {
            foreach (TemplateStyleDescription description in descriptions)
            {
                if (document.Styles[description.Name] == null)
                    document.Styles.Add(description.Type, description.Name);
            }

            foreach (TemplateStyleDescription description in descriptions)
            {
                Style style = document.Styles[description.Name];
                if (!string.IsNullOrWhiteSpace(description.BaseStyle) &&
                    document.Styles[description.BaseStyle] != null &&
                    !string.Equals(style.Name, description.BaseStyle, StringComparison.Ordinal))
                    style.BaseStyleName = description.BaseStyle;
                if (description.Font != null)
                    ApplyFont(style.Font, description.Font);
                if (description.Paragraph != null)
                    ApplyParagraphFormat(style.ParagraphFormat, description.Paragraph);
            }
        }

        /// <summary>
        /// Orientation is set before width and height, so the page ends up with the described
        /// dimensions whatever the orientation setter changes.
        /// </summary>
        private static void ApplyPage(PageSetup page, TemplatePageDescription description)
        {
            page.Orientation = description.Orientation;
            page.PageWidth = description.Width;
            page.PageHeight = description.Height;
            page.TopMargin = description.TopMargin;
            page.RightMargin = description.RightMargin;
            page.BottomMargin = description.BottomMargin;
            page.LeftMargin = description.LeftMargin;
            page.HeaderDistance = description.HeaderDistance;
            page.FooterDistance = description.FooterDistance;
            page.Gutter = description.Gutter;
            page.SectionStart = description.SectionStart;
            page.LayoutMode = description.LayoutMode;
            page.CharactersPerLine = description.CharactersPerLine;
            // int.MinValue marks "not specified" and leaves LinesPerPage at its current value.
            if (description.LinesPerPage != int.MinValue)
                page.LinesPerPage = description.LinesPerPage;
            page.VerticalAlignment = description.VerticalAlignment;
            page.DifferentFirstPageHeaderFooter = description.DifferentFirstPageHeaderFooter;
            page.OddAndEvenPagesHeaderFooter = description.OddAndEvenPagesHeaderFooter;
            page.RestartPageNumbering = description.RestartPageNumbering;
            page.PageStartingNumber = description.PageStartingNumber;
        }

        /// <summary>
        /// The style is applied first, and then every direct paragraph property is written on top
        /// of it. ParagraphBreakFont formats the paragraph mark, and a run with null text becomes
        /// an empty run.
        /// </summary>
        private static Paragraph CreateParagraph(Document document, TemplateParagraphDescription description)
        {
            Paragraph paragraph = new Paragraph(document);
            paragraph.ParagraphFormat.StyleName = description.Style;
            ApplyParagraphFormat(paragraph.ParagraphFormat, description.Format);
            ApplyFont(paragraph.ParagraphBreakFont, description.ParagraphBreakFont);

            foreach (TemplateRunDescription runDescription in description.Runs)
            {
                Run run = new Run(document, runDescription.Text ?? string.Empty);
                ApplyFont(run.Font, runDescription.Font);
                paragraph.AppendChild(run);
            }
            return paragraph;
        }

        /// <summary>
        /// Every property is assigned without a condition, so the description must carry complete
        /// values. This method is shared by style and paragraph formatting.
        /// </summary>
        private static void ApplyParagraphFormat(
            ParagraphFormat format,
            TemplateParagraphFormatDescription description)
        {
            format.Alignment = description.Alignment;
            format.LeftIndent = description.LeftIndent;
            format.RightIndent = description.RightIndent;
            format.FirstLineIndent = description.FirstLineIndent;
            format.SpaceBefore = description.SpaceBefore;
            format.SpaceAfter = description.SpaceAfter;
            format.LineSpacingRule = description.LineSpacingRule;
            format.LineSpacing = description.LineSpacing;
            format.KeepTogether = description.KeepTogether;
            format.KeepWithNext = description.KeepWithNext;
            format.PageBreakBefore = description.PageBreakBefore;
            format.WidowControl = description.WidowControl;
            format.Bidi = description.Bidi;
            format.OutlineLevel = description.OutlineLevel;
            format.SuppressAutoHyphens = description.SuppressAutoHyphens;
            format.FarEastLineBreakControl = description.FarEastLineBreakControl;
            format.WordWrap = description.WordWrap;
            format.AddSpaceBetweenFarEastAndAlpha = description.AddSpaceBetweenFarEastAndAlpha;
            format.AddSpaceBetweenFarEastAndDigit = description.AddSpaceBetweenFarEastAndDigit;
            format.HangingPunctuation = description.HangingPunctuation;

            // Clearing first leaves this format with exactly the described tab stops, each added
            // with its position, alignment and leader.
            format.TabStops.Clear();
            foreach (TemplateTabStopDescription tabStop in description.TabStops)
                format.TabStops.Add(tabStop.Position, tabStop.Alignment, tabStop.Leader);
        }

        /// <summary>
        /// Font names are applied only when non-null, and sizes only when above 0, so these fields
        /// can be left out to keep inherited values. All other properties are always written.
        /// </summary>
        private static void ApplyFont(Aspose.Words.Font font, TemplateFontDescription description)
        {
            if (description.Name != null)
                font.Name = description.Name;
            if (description.NameAscii != null)
                font.NameAscii = description.NameAscii;
            if (description.NameFarEast != null)
                font.NameFarEast = description.NameFarEast;
            if (description.NameOther != null)
                font.NameOther = description.NameOther;
            if (description.NameBi != null)
                font.NameBi = description.NameBi;
            if (description.Size > 0)
                font.Size = description.Size;
            if (description.SizeBi > 0)
                font.SizeBi = description.SizeBi;
            font.Bold = description.Bold;
            font.BoldBi = description.BoldBi;
            font.Italic = description.Italic;
            font.ItalicBi = description.ItalicBi;
            font.Underline = description.Underline;
            if (description.Color != null)
                font.Color = ParseColor(description.Color);
            if (description.UnderlineColor != null)
                font.UnderlineColor = ParseColor(description.UnderlineColor);
            if (description.HighlightColor != null)
                font.HighlightColor = ParseColor(description.HighlightColor);
            font.StrikeThrough = description.StrikeThrough;
            font.DoubleStrikeThrough = description.DoubleStrikeThrough;
            font.Superscript = description.Superscript;
            // Subscript is assigned only when true and after Superscript, so when both are
            // requested the Subscript assignment comes last.
            if (description.Subscript)
                font.Subscript = true;
            font.Hidden = description.Hidden;
            font.AllCaps = description.AllCaps;
            font.SmallCaps = description.SmallCaps;
            font.Spacing = description.Spacing;
            font.Position = description.Position;
            font.Scaling = description.Scaling;
            font.Kerning = description.Kerning;
            font.LocaleId = description.LocaleId;
            font.LocaleIdFarEast = description.LocaleIdFarEast;
            font.LocaleIdBi = description.LocaleIdBi;
            font.NoProofing = description.NoProofing;
            font.ComplexScript = description.ComplexScript;
            font.Bidi = description.Bidi;
        }

        /// <summary>
        /// Builds one Row for each row description and one Cell for each cell description, in input
        /// order. Each node is appended before its format is set, and table-wide properties are set
        /// only after all rows and cells are in place.
        /// </summary>
        private static Table CreateTable(Document document, TemplateTableDescription description)
        {
            Table table = new Table(document);
            foreach (TemplateRowDescription rowDescription in description.Rows)
            {
                Row row = new Row(document);
                table.AppendChild(row);
                row.RowFormat.Height = rowDescription.Height;
                row.RowFormat.HeightRule = rowDescription.HeightRule;
                row.RowFormat.AllowBreakAcrossPages = rowDescription.AllowBreakAcrossPages;
                row.RowFormat.HeadingFormat = rowDescription.Heading;

                foreach (TemplateCellDescription cellDescription in rowDescription.Cells)
                {
                    Cell cell = new Cell(document);
                    row.AppendChild(cell);
                    cell.CellFormat.Width = cellDescription.Width;
                    cell.CellFormat.PreferredWidth = CreatePreferredWidth(cellDescription.PreferredWidth);
                    cell.CellFormat.VerticalAlignment = cellDescription.VerticalAlignment;
                    cell.CellFormat.HorizontalMerge = cellDescription.HorizontalMerge;
                    cell.CellFormat.VerticalMerge = cellDescription.VerticalMerge;
                    cell.CellFormat.LeftPadding = cellDescription.LeftPadding;
                    cell.CellFormat.RightPadding = cellDescription.RightPadding;
                    cell.CellFormat.TopPadding = cellDescription.TopPadding;
                    cell.CellFormat.BottomPadding = cellDescription.BottomPadding;
                    foreach (TemplateParagraphDescription paragraph in cellDescription.Paragraphs)
                        cell.AppendChild(CreateParagraph(document, paragraph));
                }
            }

            table.StyleName = description.Style;
            table.Alignment = description.Alignment;
            table.AllowAutoFit = description.AllowAutoFit;
            table.PreferredWidth = CreatePreferredWidth(description.PreferredWidth);
            table.LeftIndent = description.LeftIndent;
            table.CellSpacing = description.CellSpacing;
            // Starts from no table borders and adds exactly the described ones. A null colour
            // becomes Color.Empty, and false keeps SetBorder from overriding cell borders, which
            // the loop below sets.
            table.ClearBorders();
            foreach (TemplateBorderDescription border in description.Borders)
            {
                table.SetBorder(
                    border.Type,
                    border.LineStyle,
                    border.LineWidth,
                    border.Color == null ? Color.Empty : ParseColor(border.Color),
                    false);
            }

            // Description indexes map directly to table rows and cells because CreateTable
            // appended them one-for-one in the same order. Cell borders are applied after the
            // table borders, so they are set on top of them.
            for (int rowIndex = 0; rowIndex < description.Rows.Count; rowIndex++)
            {
                for (int cellIndex = 0; cellIndex < description.Rows[rowIndex].Cells.Count; cellIndex++)
                {
                    ApplyBorders(
                        table.Rows[rowIndex].Cells[cellIndex].CellFormat.Borders,
                        description.Rows[rowIndex].Cells[cellIndex].Borders);
                }
            }
            return table;
        }

        /// <summary>
        /// Each described side is reset first and then styled only when its LineStyle is not None,
        /// so a None entry leaves that side cleared. Sides not listed keep their current border.
        /// </summary>
        private static void ApplyBorders(
            BorderCollection target,
            IEnumerable<TemplateBorderDescription> descriptions)
        {
            foreach (TemplateBorderDescription description in descriptions)
            {
                Border border = target[description.Type];
                border.ClearFormatting();
                if (description.LineStyle != LineStyle.None)
                {
                    border.LineStyle = description.LineStyle;
                    border.LineWidth = description.LineWidth;
                    if (description.Color != null)
                        border.Color = ParseColor(description.Color);
                    border.DistanceFromText = description.DistanceFromText;
                    border.Shadow = description.Shadow;
                }
            }
        }

        /// <summary>
        /// Value is read as points or as a percentage according to Type. Any other type throws.
        /// </summary>
        private static PreferredWidth CreatePreferredWidth(TemplatePreferredWidthDescription description)
        {
            if (description.Type == PreferredWidthType.Auto)
                return PreferredWidth.Auto;
            if (description.Type == PreferredWidthType.Points)
                return PreferredWidth.FromPoints(description.Value);
            if (description.Type == PreferredWidthType.Percent)
                return PreferredWidth.FromPercent(description.Value);
            throw new InvalidDataException("Unsupported preferred width type: " + description.Type);
        }

        /// <summary>
        /// Reads the first six characters as RRGGBB hex pairs and ignores the rest, giving an
        /// opaque colour, e.g. "FF8000" gives R255 G128 B0. A shorter string makes Substring throw,
        /// and a non-hex pair makes int.Parse throw.
        /// </summary>
        private static Color ParseColor(string value)
        {
            return Color.FromArgb(
                int.Parse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                int.Parse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                int.Parse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}
