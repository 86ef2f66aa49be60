/*
 * Checks a deserialized template description and throws InvalidDataException, with a message
 * naming where it failed, at the first rule that does not hold. Validate is the only public
 * method: it checks the root fields and compatibility options, builds a map from style name to
 * StyleType, then walks each section's page settings and blocks. Paragraph and table checks look
 * up their style names in that map, and tables recurse into each cell's paragraphs. Small Require
 * helpers share the text and numeric rules, and no state outlives one Validate call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Settings;
using Aspose.Words.Tables;

namespace AutoBidBrareliaCli
{
    internal static class TemplateDescriptionValidator
    {
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so a description with several
        /// problems reports only the earliest one met: root fields, then styles, then sections in
        /// list order.
        /// </summary>
        public static void Validate(TemplateDescription description)
        {
            // A null root is reported as a shape error because a JSON document whose root is not
            // an object deserializes to null here.
            if (description == null)
            {
                throw new InvalidDataException("Template JSON root must be an object.");
            }
            // Only schema version 1 is accepted; any other number, including 0 for a missing
            // field, is rejected.
            if (description.SchemaVersion != 1)
            {
                throw new InvalidDataException("Unsupported schemaVersion: " + description.SchemaVersion);
            }

            RequireText(description.TemplateId, "templateId");
            RequirePositive(description.DefaultTabStop, "defaultTabStop");
            ValidateCompatibilityOptions(description.CompatibilityOptions);

            if (description.Styles == null || description.Styles.Count == 0)
            {
                throw new InvalidDataException("styles must not be empty.");
            }
            if (description.Sections == null || description.Sections.Count == 0)
            {
                throw new InvalidDataException("sections must not be empty.");
            }

            // Ordinal comparison makes style names case-sensitive, so "Normal" and "normal" count
            // as two distinct styles rather than duplicates.
            Dictionary<string, StyleType> styleTypes = new Dictionary<string, StyleType>(StringComparer.Ordinal);
            foreach (TemplateStyleDescription style in description.Styles)
            {
                if (style == null)
                {
                    throw new InvalidDataException("styles must not contain null.");
                }
                RequireText(style.Name, "style.name");
                if (styleTypes.ContainsKey(style.Name))
                {
                    throw new InvalidDataException("Duplicate style: " + style.Name);
                }
                styleTypes.Add(style.Name, style.Type);
                if (style.Font != null)
                {
                    ValidateFont(style.Font, "style " + style.Name);
                }
                if (style.Paragraph != null)
                {
                    ValidateParagraphFormat(style.Paragraph, "style " + style.Name);
                }
            }

            // A second pass is needed because a base style may be declared later in the list than
            // the style that names it; the first pass must have collected every name before these
            // lookups. An empty or whitespace base style means no base and is not looked up.
            foreach (TemplateStyleDescription style in description.Styles)
            {
                if (!string.IsNullOrWhiteSpace(style.BaseStyle) && !styleTypes.ContainsKey(style.BaseStyle))
                {
                    throw new InvalidDataException("Unknown base style: " + style.BaseStyle);
                }
            }

            // Zero-based counter used only to build the "section N" prefix in error messages; it
            // is incremented at the end of each loop pass.
            int sectionIndex = 0;
            foreach (TemplateSectionDescription section in description.Sections)
            {
                string location = "section " + sectionIndex.ToString(CultureInfo.InvariantCulture);
                if (section == null)
                {
                    throw new InvalidDataException(location + " is null.");
                }
                ValidatePage(section.Page, location);
                if (section.Blocks == null || section.Blocks.Count == 0)
                {
                    throw new InvalidDataException(location + " blocks must not be empty.");
                }
                foreach (TemplateBlockDescription block in section.Blocks)
                {
                    if (block == null)
                    {
                        throw new InvalidDataException(location + " contains a null block.");
                    }
                    // A block must carry exactly the payload matching its type: a paragraph block
                    // with a table attached, or with no paragraph, is rejected, and the reverse
                    // holds for table blocks.
                    if (block.Type == TemplateBlockType.Paragraph)
                    {
                        if (block.Paragraph == null || block.Table != null)
                        {
                            throw new InvalidDataException(location + " paragraph block has invalid payload.");
                        }
                        ValidateParagraph(block.Paragraph, styleTypes, location);
                    }
                    else if (block.Type == TemplateBlockType.Table)
                    {
                        if (block.Table == null || block.Paragraph != null)
                        {
                            throw new InvalidDataException(location + " table block has invalid payload.");
                        }
                        ValidateTable(block.Table, styleTypes, location);
                    }
                    else
                    {
                        throw new InvalidDataException(location + " contains an unsupported block type.");
                    }
                }
                sectionIndex++;
            }
        }

        /// <summary>
        /// The accepted key set is built by reflection from every public readable and writable bool
        /// property of the library's CompatibilityOptions class. The dictionary must match that set
        /// exactly: any extra key fails first, then any property without a key fails, so the
        /// template pins every option explicitly.
        /// </summary>
        private static void ValidateCompatibilityOptions(IDictionary<string, bool> options)
        {
            if (options == null)
            {
                throw new InvalidDataException("compatibilityOptions is required.");
            }
            HashSet<string> supported = new HashSet<string>(
                typeof(CompatibilityOptions)
                    .GetProperties()
                    .Where(property => property.CanRead
                        && property.CanWrite
                        && property.PropertyType == typeof(bool))
                    .Select(property => property.Name),
                StringComparer.Ordinal);
            // Looks for the first dictionary key that is not a property name; matching is ordinal,
            // so key casing must equal the property name.
            string unknown = options.Keys.FirstOrDefault(key => !supported.Contains(key));
            if (unknown != null)
            {
                throw new InvalidDataException("Unknown compatibility option: " + unknown);
            }
            string missing = supported.FirstOrDefault(key => !options.ContainsKey(key));
            if (missing != null)
            {
                throw new InvalidDataException("Missing compatibility option: " + missing);
            }
        }

        private static void ValidatePage(TemplatePageDescription page, string location)
        {
            if (page == null)
            {
                throw new InvalidDataException(location + " page is required.");
            }
            RequirePositive(page.Width, location + ".page.width");
            RequirePositive(page.Height, location + ".page.height");
            RequireNonNegative(page.TopMargin, location + ".page.topMargin");
            RequireNonNegative(page.RightMargin, location + ".page.rightMargin");
            RequireNonNegative(page.BottomMargin, location + ".page.bottomMargin");
            RequireNonNegative(page.LeftMargin, location + ".page.leftMargin");
            RequireNonNegative(page.HeaderDistance, location + ".page.headerDistance");
            RequireNonNegative(page.FooterDistance, location + ".page.footerDistance");
            RequireNonNegative(page.Gutter, location + ".page.gutter");
            // Margins must leave some printable area; equality also fails. For example, width 595
            // with left and right margins of 300 each gives 600, which fails, while 85 each gives
            // 170, which passes.
            if (page.LeftMargin + page.RightMargin >= page.Width)
            {
                throw new InvalidDataException(location + " horizontal margins exceed page width.");
            }
            if (page.TopMargin + page.BottomMargin >= page.Height)
            {
                throw new InvalidDataException(location + " vertical margins exceed page height.");
            }
            if (page.CharactersPerLine <= 0)
            {
                throw new InvalidDataException(location + ".page.charactersPerLine must be positive.");
            }
            // int.MinValue marks lines per page as not specified and skips the check; any other
            // value must be at least 1.
            if (page.LinesPerPage != int.MinValue && page.LinesPerPage <= 0)
            {
                throw new InvalidDataException(location + ".page.linesPerPage must be positive when specified.");
            }
            RequireNonNegative(page.LinePitch, location + ".page.linePitch");
            // Line pitch is in points and is multiplied by 20 to get twips, which must come out
            // whole within a small tolerance. For example, 18.05 gives 361 twips and passes, while
            // 18.01 gives 360.2 and fails.
            if (Math.Abs(page.LinePitch * 20.0 - Math.Round(page.LinePitch * 20.0)) > 0.000001)
            {
                throw new InvalidDataException(location + ".page.linePitch must resolve to a whole twip.");
            }
            // Line pitch and layout mode must agree: the Default mode needs a pitch of exactly 0,
            // and every other mode needs a pitch above 0.
            if (page.LayoutMode == SectionLayoutMode.Default && page.LinePitch != 0.0)
            {
                throw new InvalidDataException(location + ".page.linePitch must be zero when layoutMode is Default.");
            }
            if (page.LayoutMode != SectionLayoutMode.Default && page.LinePitch <= 0.0)
            {
                throw new InvalidDataException(location + ".page.linePitch is required for the selected layoutMode.");
            }
        }

        /// <summary>
        /// The style must exist in the map and be a paragraph style. Format and the paragraph-break
        /// font are both required here, because ValidateParagraphFormat and ValidateFont throw on
        /// null. Runs may be an empty list but not null, and each run needs non-null text and a
        /// font.
        /// </summary>
        private static void ValidateParagraph(
            TemplateParagraphDescription paragraph,
            IDictionary<string, StyleType> styleTypes,
            string location)
        {
            if (paragraph == null)
            {
                throw new InvalidDataException(location + " paragraph is required.");
            }
            RequireText(paragraph.Style, location + ".paragraph.style");
            StyleType styleType;
            if (!styleTypes.TryGetValue(paragraph.Style, out styleType))
            {
                throw new InvalidDataException("Unknown paragraph style: " + paragraph.Style);
            }
            // A name that exists but belongs to a character, list or table style is rejected here
            // rather than reported as unknown.
            if (styleType != StyleType.Paragraph)
            {
                throw new InvalidDataException("Paragraph references a non-paragraph style: " + paragraph.Style);
            }
            ValidateParagraphFormat(paragraph.Format, location + ".paragraph");
            ValidateFont(paragraph.ParagraphBreakFont, location + ".paragraphBreak");
            if (paragraph.Runs == null)
            {
                throw new InvalidDataException(location + ".paragraph.runs is required.");
            }
            foreach (TemplateRunDescription run in paragraph.Runs)
            {
                if (run == null || run.Text == null || run.Font == null)
                {
                    throw new InvalidDataException(location + " contains an invalid run.");
                }
                ValidateFont(run.Font, location + ".run");
            }
        }

        /// <summary>
        /// Indents only need to be finite and may be negative, while spacing and line spacing must
        /// be zero or more. Tab stops may be an empty list but not null.
        /// </summary>
        private static void ValidateParagraphFormat(TemplateParagraphFormatDescription format, string location)
        {
            if (format == null)
            {
                throw new InvalidDataException(location + ".format is required.");
            }
            RequireFinite(format.LeftIndent, location + ".leftIndent");
            RequireFinite(format.RightIndent, location + ".rightIndent");
            RequireFinite(format.FirstLineIndent, location + ".firstLineIndent");
            RequireNonNegative(format.SpaceBefore, location + ".spaceBefore");
            RequireNonNegative(format.SpaceAfter, location + ".spaceAfter");
            RequireNonNegative(format.LineSpacing, location + ".lineSpacing");
            if (format.TabStops == null)
            {
                throw new InvalidDataException(location + ".tabStops is required.");
            }
            // Starting from double.MinValue lets the first tab stop always pass the ordering
            // check. Each following position must be strictly greater, so positions 36 then 72
            // pass, while 72 then 36, or 36 then 36, fail.
            double previous = double.MinValue;
            foreach (TemplateTabStopDescription tabStop in format.TabStops)
            {
                if (tabStop == null)
                {
                    throw new InvalidDataException(location + " contains a null tab stop.");
                }
                RequireNonNegative(tabStop.Position, location + ".tabStop.position");
                if (tabStop.Position <= previous)
                {
                    throw new InvalidDataException(location + " tab stops must be ordered and unique.");
                }
                previous = tabStop.Position;
            }
        }

        /// <summary>
        /// A null font fails here, but style validation only calls this when the style's font is
        /// present, so fonts are optional on styles and required on runs and paragraph breaks.
        /// </summary>
        private static void ValidateFont(TemplateFontDescription font, string location)
        {
            if (font == null)
            {
                throw new InvalidDataException(location + ".font is required.");
            }
            RequireNonNegative(font.Size, location + ".font.size");
            RequireNonNegative(font.SizeBi, location + ".font.sizeBi");
            RequireFinite(font.Spacing, location + ".font.spacing");
            RequireFinite(font.Position, location + ".font.position");
            RequireNonNegative(font.Kerning, location + ".font.kerning");
            // Scaling is checked against the range above 0 and up to 600, so 0, negative values
            // and 601 fail.
            if (font.Scaling <= 0 || font.Scaling > 600)
            {
                throw new InvalidDataException(location + ".font.scaling must be between 1 and 600.");
            }
            ValidateColor(font.Color, location + ".font.color");
            ValidateColor(font.UnderlineColor, location + ".font.underlineColor");
            ValidateColor(font.HighlightColor, location + ".font.highlightColor");
        }

        /// <summary>
        /// Table checks mirror paragraph checks for the style lookup, which must resolve to a table
        /// style. They then require a full table border set and a rectangular grid of cells, each
        /// cell holding at least one valid paragraph.
        /// </summary>
        private static void ValidateTable(
            TemplateTableDescription table,
            IDictionary<string, StyleType> styleTypes,
            string location)
        {
            RequireText(table.Style, location + ".table.style");
            StyleType styleType;
            if (!styleTypes.TryGetValue(table.Style, out styleType))
            {
                throw new InvalidDataException("Unknown table style: " + table.Style);
            }
            if (styleType != StyleType.Table)
            {
                throw new InvalidDataException("Table references a non-table style: " + table.Style);
            }
            ValidatePreferredWidth(table.PreferredWidth, location + ".table.preferredWidth");
            RequireNonNegative(table.LeftIndent, location + ".table.leftIndent");
            RequireNonNegative(table.CellSpacing, location + ".table.cellSpacing");
            // Table borders must list exactly these six sides: the four edges plus the inner
            // horizontal and vertical lines.
            ValidateBorders(table.Borders, new[]
            {
                BorderType.Left,
                BorderType.Top,
                BorderType.Right,
                BorderType.Bottom,
                BorderType.Horizontal,
                BorderType.Vertical
            }, location + ".table.borders");
            if (table.Rows == null || table.Rows.Count == 0)
            {
                throw new InvalidDataException(location + ".table.rows must not be empty.");
            }
            // -1 means no row has been seen yet; the first row sets the cell count that every
            // later row must match. For example, rows with 3, 3 and 2 cells fail on the third row.
            int expectedCells = -1;
            foreach (TemplateRowDescription row in table.Rows)
            {
                if (row == null || row.Cells == null || row.Cells.Count == 0)
                {
                    throw new InvalidDataException(location + " contains an invalid row.");
                }
                RequireNonNegative(row.Height, location + ".table.row.height");
                if (expectedCells < 0)
                {
                    expectedCells = row.Cells.Count;
                }
                if (row.Cells.Count != expectedCells)
                {
                    throw new InvalidDataException(location + " table rows must have the same cell count.");
                }
                foreach (TemplateCellDescription cell in row.Cells)
                {
                    if (cell == null)
                    {
                        throw new InvalidDataException(location + " contains a null cell.");
                    }
                    ValidatePreferredWidth(cell.PreferredWidth, location + ".table.cell.preferredWidth");
                    RequireNonNegative(cell.Width, location + ".table.cell.width");
                    RequireNonNegative(cell.LeftPadding, location + ".table.cell.leftPadding");
                    RequireNonNegative(cell.RightPadding, location + ".table.cell.rightPadding");
                    RequireNonNegative(cell.TopPadding, location + ".table.cell.topPadding");
                    RequireNonNegative(cell.BottomPadding, location + ".table.cell.bottomPadding");
                    // Cell borders use a different set of six than table borders: the four edges
                    // plus the two diagonals, with no inner lines.
                    ValidateBorders(cell.Borders, new[]
                    {
                        BorderType.Left,
                        BorderType.Top,
                        BorderType.Right,
                        BorderType.Bottom,
                        BorderType.DiagonalDown,
                        BorderType.DiagonalUp
                    }, location + ".table.cell.borders");
                    if (cell.Paragraphs == null || cell.Paragraphs.Count == 0)
                    {
                        throw new InvalidDataException(location + " table cells must contain a paragraph.");
                    }
                    foreach (TemplateParagraphDescription paragraph in cell.Paragraphs)
                    {
                        ValidateParagraph(paragraph, styleTypes, location + ".table.cell");
                    }
                }
            }
        }

        /// <summary>
        /// Each listed border must have a type from the required set and appear only once, which
        /// the found set tracks. After the loop, set equality also rejects a list that leaves a
        /// required type out, so every required type appears exactly once.
        /// </summary>
        private static void ValidateBorders(
            IList<TemplateBorderDescription> borders,
            IEnumerable<BorderType> requiredTypes,
            string location)
        {
            if (borders == null)
            {
                throw new InvalidDataException(location + " is required.");
            }
            HashSet<BorderType> required = new HashSet<BorderType>(requiredTypes);
            HashSet<BorderType> found = new HashSet<BorderType>();
            foreach (TemplateBorderDescription border in borders)
            {
                if (border == null)
                {
                    throw new InvalidDataException(location + " contains a null border.");
                }
                if (!required.Contains(border.Type))
                {
                    throw new InvalidDataException(location + " contains unsupported border type: " + border.Type);
                }
                if (!found.Add(border.Type))
                {
                    throw new InvalidDataException(location + " contains duplicate border type: " + border.Type);
                }
                RequireNonNegative(border.LineWidth, location + ".lineWidth");
                RequireNonNegative(border.DistanceFromText, location + ".distanceFromText");
                ValidateColor(border.Color, location + ".color");
                // Line style and width must agree: a None style needs a width of exactly 0, and
                // any visible style needs a width above 0.
                if (border.LineStyle == LineStyle.None && border.LineWidth != 0.0)
                {
                    throw new InvalidDataException(location + " lineWidth must be zero when lineStyle is None.");
                }
                if (border.LineStyle != LineStyle.None && border.LineWidth <= 0.0)
                {
                    throw new InvalidDataException(location + " lineWidth must be positive for a visible border.");
                }
            }
            if (!found.SetEquals(required))
            {
                throw new InvalidDataException(location + " must describe every supported border exactly once.");
            }
        }

        private static void ValidatePreferredWidth(TemplatePreferredWidthDescription width, string location)
        {
            if (width == null)
            {
                throw new InvalidDataException(location + " is required.");
            }
            RequireNonNegative(width.Value, location + ".value");
            // Only percent widths are capped at 100; other width types only need to be zero or
            // more.
            if (width.Type == PreferredWidthType.Percent && width.Value > 100.0)
            {
                throw new InvalidDataException(location + " percent must not exceed 100.");
            }
        }

        /// <summary>
        /// A null color is allowed and means no color is set. Otherwise exactly six hex digits are
        /// required, in either case, such as "1F4e7A", with no leading "#".
        /// </summary>
        private static void ValidateColor(string value, string location)
        {
            if (value == null)
            {
                return;
            }
            if (value.Length != 6 || value.Any(ch => !Uri.IsHexDigit(ch)))
            {
                throw new InvalidDataException(location + " must be RRGGBB.");
            }
        }

        private static void RequireText(string value, string location)
        {
            // Null, empty and whitespace-only strings all fail.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidDataException(location + " must not be empty.");
            }
        }

        private static void RequirePositive(double value, string location)
        {
            // The finite check comes first because NaN compares false against every number;
            // without it, NaN would slip past the sign check below.
            RequireFinite(value, location);
            if (value <= 0.0)
            {
                throw new InvalidDataException(location + " must be positive.");
            }
        }

        private static void RequireNonNegative(double value, string location)
        {
            RequireFinite(value, location);
            if (value < 0.0)
            {
                throw new InvalidDataException(location + " must not be negative.");
            }
        }

        private static void RequireFinite(double value, string location)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new InvalidDataException(location + " must be finite.");
            }
        }
    }
}
