// Stand-in part of Aspose.Words: writes the document model as a DOCX package through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Aspose.Words.Properties;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using static Aspose.Words.WordNames;

namespace Aspose.Words
{
    internal sealed partial class DocxWriter
    {
        private readonly Document _document;
        private readonly Dictionary<string, string> _styleIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private DocxWriter(Document document)
        {
            _document = document;
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Style style in document.Styles)
            {
                string id = style.StyleId;
                if (string.IsNullOrEmpty(id))
                {
                    id = new string(style.Name.Where(char.IsLetterOrDigit).ToArray());
                    if (id.Length == 0)
                        id = "Style";
                }
                string unique = id;
                for (int n = 1; !used.Add(unique); n++)
                    unique = id + n;
                _styleIds[style.Name] = unique;
            }
        }

        internal static void Write(Document document, Stream output)
        {
            new DocxWriter(document).WritePackage(output);
        }

        private void WritePackage(Stream output)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Create(output, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                _main = main;
                Feed(main, new XElement(W + "document", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName), BuildBody()));
                Feed(main.AddNewPart<StyleDefinitionsPart>(), BuildStyles());
                Feed(main.AddNewPart<DocumentSettingsPart>(), BuildSettings());
                WriteProperties(package, _document.BuiltInDocumentProperties);
            }
        }

        private static void Feed(OpenXmlPart part, XElement root)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root).Save(new StreamWriter(buffer, new UTF8Encoding(false)), SaveOptions.DisableFormatting);
                buffer.Position = 0;
                part.FeedData(buffer);
            }
        }

        private XElement BuildBody()
        {
            XElement body = new XElement(W + "body");
            List<Section> sections = _document.Sections.Cast<Section>().ToList();
            for (int index = 0; index < sections.Count; index++)
            {
                Section section = sections[index];
                XElement last = null;
                if (section.Body != null)
                {
                    foreach (Node node in section.Body.Children)
                    {
                        last = BuildBlock(node);
                        if (last != null)
                            body.Add(last);
                    }
                }
                XElement sectPr = BuildSectionProperties(section.PageSetup);
                if (index == sections.Count - 1)
                {
                    body.Add(sectPr);
                }
                else
                {
                    if (last == null || last.Name != W + "p")
                    {
                        last = new XElement(W + "p");
                        body.Add(last);
                    }
                    XElement pPr = last.Element(W + "pPr");
                    if (pPr == null)
                    {
                        pPr = new XElement(W + "pPr");
                        last.AddFirst(pPr);
                    }
                    pPr.Add(sectPr);
                }
            }
            return body;
        }

        private XElement BuildBlock(Node node)
        {
            Paragraph paragraph = node as Paragraph;
            if (paragraph != null)
                return BuildParagraph(paragraph);
            Table table = node as Table;
            return table == null ? null : BuildTable(table);
        }

        private XElement BuildParagraph(Paragraph paragraph)
        {
            XElement pPr = BuildParagraphProperties(paragraph.ParagraphFormat, true);
            XElement mark = BuildRunProperties(paragraph.ParagraphBreakFont);
            if (mark != null)
                pPr.Add(mark);
            XElement result = new XElement(W + "p", pPr);
            foreach (Node child in paragraph.Children)
            {
                Run run = child as Run;
                if (run == null)
                {
                    XElement drawing = BuildDrawing(child);
                    if (drawing != null)
                        result.Add(drawing);
                    continue;
                }
                XElement r = new XElement(W + "r", BuildRunProperties(run.Font));
                AddText(r, run.Text ?? string.Empty);
                result.Add(r);
            }
            return result;
        }

        private static void AddText(XElement run, string text)
        {
            StringBuilder pending = new StringBuilder();
            Action flush = () =>
            {
                if (pending.Length == 0)
                    return;
                run.Add(new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), pending.ToString()));
                pending.Clear();
            };
            foreach (char ch in text)
            {
                if (ch == '\t' || ch == '\v' || ch == '\f' || ch == '\n')
                {
                    flush();
                    if (ch == '\t')
                        run.Add(new XElement(W + "tab"));
                    else if (ch == '\f')
                        run.Add(new XElement(W + "br", new XAttribute(W + "type", "page")));
                    else
                        run.Add(new XElement(W + "br"));
                }
                else if (ch != '\r')
                {
                    pending.Append(ch);
                }
            }
            flush();
        }

        private XElement BuildParagraphProperties(ParagraphFormat format, bool withStyle)
        {
            Dictionary<string, object> v = format.Values;
            XElement pPr = new XElement(W + "pPr");
            if (withStyle && !string.IsNullOrEmpty(format.StyleName) && _styleIds.ContainsKey(format.StyleName))
                pPr.Add(new XElement(W + "pStyle", new XAttribute(W + "val", _styleIds[format.StyleName])));
            AddToggle(pPr, v, "KeepWithNext", "keepNext");
            AddToggle(pPr, v, "KeepTogether", "keepLines");
            AddToggle(pPr, v, "PageBreakBefore", "pageBreakBefore");
            AddToggle(pPr, v, "WidowControl", "widowControl");
            if (format.TabStops.Count > 0)
            {
                XElement tabs = new XElement(W + "tabs");
                for (int i = 0; i < format.TabStops.Count; i++)
                {
                    TabStop tab = format.TabStops[i];
                    tabs.Add(new XElement(W + "tab",
                        new XAttribute(W + "val", TabAlign.ToXml(tab.Alignment)),
                        new XAttribute(W + "leader", Leader.ToXml(tab.Leader)),
                        new XAttribute(W + "pos", Twips(tab.Position))));
                }
                pPr.Add(tabs);
            }
            AddToggle(pPr, v, "SuppressAutoHyphens", "suppressAutoHyphens");
            AddToggle(pPr, v, "FarEastLineBreakControl", "kinsoku");
            AddToggle(pPr, v, "WordWrap", "wordWrap");
            AddToggle(pPr, v, "HangingPunctuation", "overflowPunct");
            AddToggle(pPr, v, "AddSpaceBetweenFarEastAndAlpha", "autoSpaceDE");
            AddToggle(pPr, v, "AddSpaceBetweenFarEastAndDigit", "autoSpaceDN");
            AddToggle(pPr, v, "Bidi", "bidi");
            if (v.ContainsKey("SpaceBefore") || v.ContainsKey("SpaceAfter") || v.ContainsKey("LineSpacing") || v.ContainsKey("LineSpacingRule"))
            {
                XElement spacing = new XElement(W + "spacing");
                if (v.ContainsKey("SpaceBefore"))
                    spacing.SetAttributeValue(W + "before", Twips(format.SpaceBefore));
                if (v.ContainsKey("SpaceAfter"))
                    spacing.SetAttributeValue(W + "after", Twips(format.SpaceAfter));
                if (v.ContainsKey("LineSpacing") || v.ContainsKey("LineSpacingRule"))
                {
                    // Multiple: points of a 12-point line (240ths of a line); AtLeast/Exactly: points.
                    spacing.SetAttributeValue(W + "line", Twips(format.LineSpacing));
                    spacing.SetAttributeValue(W + "lineRule", LineRule.ToXml(format.LineSpacingRule));
                }
                pPr.Add(spacing);
            }
            if (v.ContainsKey("LeftIndent") || v.ContainsKey("RightIndent") || v.ContainsKey("FirstLineIndent"))
            {
                XElement ind = new XElement(W + "ind");
                if (v.ContainsKey("LeftIndent"))
                    ind.SetAttributeValue(W + "left", Twips(format.LeftIndent));
                if (v.ContainsKey("RightIndent"))
                    ind.SetAttributeValue(W + "right", Twips(format.RightIndent));
                if (v.ContainsKey("FirstLineIndent"))
                {
                    if (format.FirstLineIndent < 0)
                        ind.SetAttributeValue(W + "hanging", Twips(-format.FirstLineIndent));
                    else
                        ind.SetAttributeValue(W + "firstLine", Twips(format.FirstLineIndent));
                }
                pPr.Add(ind);
            }
            if (v.ContainsKey("Alignment"))
                pPr.Add(new XElement(W + "jc", new XAttribute(W + "val", Alignment.ToXml(format.Alignment))));
            if (v.ContainsKey("OutlineLevel"))
                pPr.Add(new XElement(W + "outlineLvl", new XAttribute(W + "val", (int)format.OutlineLevel)));
            return pPr;
        }

        private static void AddToggle(XElement parent, Dictionary<string, object> values, string key, string element)
        {
            object value;
            if (!values.TryGetValue(key, out value))
                return;
            parent.Add((bool)value
                ? new XElement(W + element)
                : new XElement(W + element, new XAttribute(W + "val", "0")));
        }

        private static XElement BuildRunProperties(Font font)
        {
            Dictionary<string, object> v = font.Values;
            XElement rPr = new XElement(W + "rPr");
            if (v.ContainsKey("NameAscii") || v.ContainsKey("NameOther") || v.ContainsKey("NameFarEast") || v.ContainsKey("NameBi"))
            {
                XElement fonts = new XElement(W + "rFonts");
                SetIf(fonts, v, "NameAscii", "ascii");
                SetIf(fonts, v, "NameOther", "hAnsi");
                SetIf(fonts, v, "NameFarEast", "eastAsia");
                SetIf(fonts, v, "NameBi", "cs");
                rPr.Add(fonts);
            }
            AddToggle(rPr, v, "Bold", "b");
            AddToggle(rPr, v, "BoldBi", "bCs");
            AddToggle(rPr, v, "Italic", "i");
            AddToggle(rPr, v, "ItalicBi", "iCs");
            AddToggle(rPr, v, "AllCaps", "caps");
            AddToggle(rPr, v, "SmallCaps", "smallCaps");
            AddToggle(rPr, v, "StrikeThrough", "strike");
            AddToggle(rPr, v, "DoubleStrikeThrough", "dstrike");
            AddToggle(rPr, v, "NoProofing", "noProof");
            AddToggle(rPr, v, "Hidden", "vanish");
            if (v.ContainsKey("Color") && !font.Color.IsEmpty)
                rPr.Add(new XElement(W + "color", new XAttribute(W + "val", Hex(font.Color))));
            if (v.ContainsKey("Spacing"))
                rPr.Add(new XElement(W + "spacing", new XAttribute(W + "val", Twips(font.Spacing))));
            if (v.ContainsKey("Scaling"))
                rPr.Add(new XElement(W + "w", new XAttribute(W + "val", font.Scaling)));
            if (v.ContainsKey("Kerning"))
                rPr.Add(new XElement(W + "kern", new XAttribute(W + "val", Number(font.Kerning * 2))));
            if (v.ContainsKey("Position"))
                rPr.Add(new XElement(W + "position", new XAttribute(W + "val", Number(font.Position * 2))));
            if (v.ContainsKey("Size"))
                rPr.Add(new XElement(W + "sz", new XAttribute(W + "val", Number(font.Size * 2))));
            if (v.ContainsKey("SizeBi"))
                rPr.Add(new XElement(W + "szCs", new XAttribute(W + "val", Number(font.SizeBi * 2))));
            if (v.ContainsKey("HighlightColor") && !font.HighlightColor.IsEmpty)
            {
                string hex = Hex(font.HighlightColor);
                string named = HighlightNames.FirstOrDefault(pair => pair.EndsWith("=" + hex, StringComparison.OrdinalIgnoreCase));
                if (named != null)
                    rPr.Add(new XElement(W + "highlight", new XAttribute(W + "val", named.Split('=')[0])));
            }
            if (v.ContainsKey("Underline") || v.ContainsKey("UnderlineColor"))
            {
                XElement u = new XElement(W + "u", new XAttribute(W + "val", UnderlineStyle.ToXml(font.Underline)));
                if (!font.UnderlineColor.IsEmpty)
                    u.SetAttributeValue(W + "color", Hex(font.UnderlineColor));
                rPr.Add(u);
            }
            if (v.ContainsKey("VerticalAlignment"))
                rPr.Add(new XElement(W + "vertAlign", new XAttribute(W + "val", (string)v["VerticalAlignment"])));
            AddToggle(rPr, v, "Bidi", "rtl");
            AddToggle(rPr, v, "ComplexScript", "cs");
            if (v.ContainsKey("LocaleId") || v.ContainsKey("LocaleIdFarEast") || v.ContainsKey("LocaleIdBi"))
            {
                XElement lang = new XElement(W + "lang");
                if (v.ContainsKey("LocaleId") && CultureName(font.LocaleId) != null)
                    lang.SetAttributeValue(W + "val", CultureName(font.LocaleId));
                if (v.ContainsKey("LocaleIdFarEast") && CultureName(font.LocaleIdFarEast) != null)
                    lang.SetAttributeValue(W + "eastAsia", CultureName(font.LocaleIdFarEast));
                if (v.ContainsKey("LocaleIdBi") && CultureName(font.LocaleIdBi) != null)
                    lang.SetAttributeValue(W + "bidi", CultureName(font.LocaleIdBi));
                rPr.Add(lang);
            }
            return rPr.HasElements ? rPr : null;
        }

        private static void SetIf(XElement element, Dictionary<string, object> values, string key, string attribute)
        {
            object value;
            if (values.TryGetValue(key, out value) && value != null)
                element.SetAttributeValue(W + attribute, value);
        }

        private XElement BuildTable(Table table)
        {
            XElement tblPr = new XElement(W + "tblPr");
            if (!string.IsNullOrEmpty(table.StyleName) && _styleIds.ContainsKey(table.StyleName))
                tblPr.Add(new XElement(W + "tblStyle", new XAttribute(W + "val", _styleIds[table.StyleName])));
            tblPr.Add(BuildWidth("tblW", table.PreferredWidth));
            tblPr.Add(new XElement(W + "jc", new XAttribute(W + "val", TableAlign.ToXml(table.Alignment))));
            if (table.CellSpacing > 0)
                tblPr.Add(new XElement(W + "tblCellSpacing", new XAttribute(W + "w", Twips(table.CellSpacing)), new XAttribute(W + "type", "dxa")));
            tblPr.Add(new XElement(W + "tblInd", new XAttribute(W + "w", Twips(table.LeftIndent)), new XAttribute(W + "type", "dxa")));
            tblPr.Add(BuildBorders("tblBorders", table.Borders, new[]
            {
                BorderType.Top, BorderType.Left, BorderType.Bottom, BorderType.Right, BorderType.Horizontal, BorderType.Vertical
            }));
            tblPr.Add(new XElement(W + "tblLayout", new XAttribute(W + "type", table.AllowAutoFit ? "autofit" : "fixed")));

            XElement result = new XElement(W + "tbl", tblPr);
            Row first = table.FirstRow;
            XElement grid = new XElement(W + "tblGrid");
            if (first != null)
            {
                foreach (Cell cell in first.Cells)
                    grid.Add(new XElement(W + "gridCol", new XAttribute(W + "w", Twips(cell.CellFormat.Width))));
            }
            result.Add(grid);

            foreach (Row row in table.Rows)
            {
                XElement trPr = new XElement(W + "trPr");
                if (!row.RowFormat.AllowBreakAcrossPages)
                    trPr.Add(new XElement(W + "cantSplit"));
                if (row.RowFormat.HeightRule != HeightRule.Auto || row.RowFormat.Height > 0)
                    trPr.Add(new XElement(W + "trHeight",
                        new XAttribute(W + "val", Twips(row.RowFormat.Height)),
                        new XAttribute(W + "hRule", Height.ToXml(row.RowFormat.HeightRule))));
                if (row.RowFormat.HeadingFormat)
                    trPr.Add(new XElement(W + "tblHeader"));
                XElement tr = new XElement(W + "tr", trPr);
                foreach (Cell cell in row.Cells)
                    tr.Add(BuildCell(cell));
                result.Add(tr);
            }
            return result;
        }

        private XElement BuildCell(Cell cell)
        {
            CellFormat format = cell.CellFormat;
            XElement tcPr = new XElement(W + "tcPr", BuildWidth("tcW", format.PreferredWidth));
            if (format.HorizontalMerge != CellMerge.None)
                tcPr.Add(new XElement(W + "hMerge", new XAttribute(W + "val", Merge.ToXml(format.HorizontalMerge))));
            if (format.VerticalMerge != CellMerge.None)
                tcPr.Add(new XElement(W + "vMerge", new XAttribute(W + "val", Merge.ToXml(format.VerticalMerge))));
            XElement borders = BuildBorders("tcBorders", format.Borders, new[]
            {
                BorderType.Top, BorderType.Left, BorderType.Bottom, BorderType.Right, BorderType.DiagonalDown, BorderType.DiagonalUp
            });
            if (borders.HasElements)
                tcPr.Add(borders);
            tcPr.Add(new XElement(W + "tcMar",
                Margin("top", format.TopPadding), Margin("left", format.LeftPadding),
                Margin("bottom", format.BottomPadding), Margin("right", format.RightPadding)));
            tcPr.Add(new XElement(W + "vAlign", new XAttribute(W + "val", CellAlign.ToXml(format.VerticalAlignment))));
            XElement tc = new XElement(W + "tc", tcPr);
            foreach (Node node in cell.Children)
            {
                XElement block = BuildBlock(node);
                if (block != null)
                    tc.Add(block);
            }
            if (!cell.Children.OfType<Paragraph>().Any())
                tc.Add(new XElement(W + "p"));
            return tc;
        }

        private static XElement Margin(string side, double points)
        {
            return new XElement(W + side, new XAttribute(W + "w", Twips(points)), new XAttribute(W + "type", "dxa"));
        }

        private static XElement BuildWidth(string name, PreferredWidth width)
        {
            if (width == null || width.Type == PreferredWidthType.Auto)
                return new XElement(W + name, new XAttribute(W + "w", 0), new XAttribute(W + "type", "auto"));
            if (width.Type == PreferredWidthType.Percent)
                return new XElement(W + name, new XAttribute(W + "w", Number(width.Value * 50)), new XAttribute(W + "type", "pct"));
            return new XElement(W + name, new XAttribute(W + "w", Twips(width.Value)), new XAttribute(W + "type", "dxa"));
        }

        private static XElement BuildBorders(string name, BorderCollection borders, IEnumerable<BorderType> order)
        {
            XElement result = new XElement(W + name);
            foreach (BorderType type in order)
            {
                Border border;
                if (!borders.Items.TryGetValue(type, out border))
                    continue;
                XElement element = new XElement(W + BorderElement(type));
                if (border.LineStyle == LineStyle.None)
                {
                    element.SetAttributeValue(W + "val", "nil");
                }
                else
                {
                    element.SetAttributeValue(W + "val", Line.ToXml(border.LineStyle));
                    element.SetAttributeValue(W + "sz", Number(border.LineWidth * 8));
                    element.SetAttributeValue(W + "space", Number(border.DistanceFromText));
                    element.SetAttributeValue(W + "color", border.Color.IsEmpty ? "auto" : Hex(border.Color));
                    if (border.Shadow)
                        element.SetAttributeValue(W + "shadow", "1");
                }
                result.Add(element);
            }
            return result;
        }

        internal static string BorderElement(BorderType type)
        {
            switch (type)
            {
                case BorderType.Top: return "top";
                case BorderType.Left: return "left";
                case BorderType.Bottom: return "bottom";
                case BorderType.Right: return "right";
                case BorderType.Horizontal: return "insideH";
                case BorderType.Vertical: return "insideV";
                case BorderType.DiagonalDown: return "tl2br";
                case BorderType.DiagonalUp: return "tr2bl";
                default: throw new ArgumentException("Unsupported border type: " + type);
            }
        }

        private static XElement BuildSectionProperties(PageSetup page)
        {
            XElement sectPr = new XElement(W + "sectPr",
                new XElement(W + "type", new XAttribute(W + "val", Start.ToXml(page.SectionStart))));
            XElement pgSz = new XElement(W + "pgSz", new XAttribute(W + "w", Twips(page.PageWidth)), new XAttribute(W + "h", Twips(page.PageHeight)));
            if (page.Orientation == Orientation.Landscape)
                pgSz.SetAttributeValue(W + "orient", "landscape");
            sectPr.Add(pgSz);
            sectPr.Add(new XElement(W + "pgMar",
                new XAttribute(W + "top", Twips(page.TopMargin)), new XAttribute(W + "right", Twips(page.RightMargin)),
                new XAttribute(W + "bottom", Twips(page.BottomMargin)), new XAttribute(W + "left", Twips(page.LeftMargin)),
                new XAttribute(W + "header", Twips(page.HeaderDistance)), new XAttribute(W + "footer", Twips(page.FooterDistance)),
                new XAttribute(W + "gutter", Twips(page.Gutter))));
            if (page.RestartPageNumbering)
                sectPr.Add(new XElement(W + "pgNumType", new XAttribute(W + "start", page.PageStartingNumber)));
            sectPr.Add(new XElement(W + "vAlign", new XAttribute(W + "val", PageAlign.ToXml(page.VerticalAlignment))));
            if (page.DifferentFirstPageHeaderFooter)
                sectPr.Add(new XElement(W + "titlePg"));
            if (page.LayoutMode != SectionLayoutMode.Default)
            {
                double textHeight = page.PageHeight - page.TopMargin - page.BottomMargin;
                int linePitch = page.LinesPerPage > 0 ? Twips(textHeight / page.LinesPerPage) : 312;
                sectPr.Add(new XElement(W + "docGrid",
                    new XAttribute(W + "type", Grid.ToXml(page.LayoutMode)),
                    new XAttribute(W + "linePitch", linePitch),
                    new XAttribute(W + "charSpace", 0)));
            }
            return sectPr;
        }

        private XElement BuildStyles()
        {
            XElement styles = new XElement(W + "styles", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName));
            XElement defaults = BuildRunProperties(_document.DefaultFont);
            styles.Add(new XElement(W + "docDefaults", new XElement(W + "rPrDefault", defaults ?? new XElement(W + "rPr"))));
            foreach (Style style in _document.Styles)
            {
                XElement element = new XElement(W + "style",
                    new XAttribute(W + "type", StyleKind.ToXml(style.Type)),
                    new XAttribute(W + "styleId", _styleIds[style.Name]),
                    new XElement(W + "name", new XAttribute(W + "val", style.Name)));
                if (style.Name == "Normal" || style.Name == "Default Paragraph Font" || style.Name == "Normal Table" || style.Name == "No List")
                    element.Add(new XAttribute(W + "default", "1"));
                if (!string.IsNullOrEmpty(style.BaseStyleName) && _styleIds.ContainsKey(style.BaseStyleName))
                    element.Add(new XElement(W + "basedOn", new XAttribute(W + "val", _styleIds[style.BaseStyleName])));
                if (style.Type == StyleType.Paragraph)
                {
                    XElement pPr = BuildParagraphProperties(style.ParagraphFormat, false);
                    if (pPr.HasElements)
                        element.Add(pPr);
                }
                XElement rPr = BuildRunProperties(style.Font);
                if (rPr != null)
                    element.Add(rPr);
                styles.Add(element);
            }
            return styles;
        }

        private XElement BuildSettings()
        {
            XElement settings = new XElement(W + "settings", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName),
                new XElement(W + "defaultTabStop", new XAttribute(W + "val", Twips(_document.DefaultTabStop))));
            if (_document.Sections.Cast<Section>().Any(section => section.PageSetup.OddAndEvenPagesHeaderFooter))
                settings.Add(new XElement(W + "evenAndOddHeaders"));
            XElement compat = new XElement(W + "compat");
            foreach (KeyValuePair<string, bool> option in _document.CompatibilityOptions.Values)
            {
                if (option.Value)
                    compat.Add(new XElement(W + (char.ToLowerInvariant(option.Key[0]) + option.Key.Substring(1))));
            }
            settings.Add(compat);
            return settings;
        }

        private static void WriteProperties(WordprocessingDocument package, BuiltInDocumentProperties properties)
        {
            IPackageProperties core = package.PackageProperties;
            if (!string.IsNullOrEmpty(properties.Author)) core.Creator = properties.Author;
            if (!string.IsNullOrEmpty(properties.LastSavedBy)) core.LastModifiedBy = properties.LastSavedBy;
            if (!string.IsNullOrEmpty(properties.Title)) core.Title = properties.Title;
            if (!string.IsNullOrEmpty(properties.Subject)) core.Subject = properties.Subject;
            if (!string.IsNullOrEmpty(properties.Comments)) core.Description = properties.Comments;
            if (!string.IsNullOrEmpty(properties.Keywords)) core.Keywords = properties.Keywords;
            if (!string.IsNullOrEmpty(properties.Category)) core.Category = properties.Category;
            if (!string.IsNullOrEmpty(properties.ContentStatus)) core.ContentStatus = properties.ContentStatus;
            if (!string.IsNullOrEmpty(properties.ContentType)) core.ContentType = properties.ContentType;
            if (properties.RevisionNumber > 0) core.Revision = properties.RevisionNumber.ToString();
            if (properties.CreatedTime > DateTime.MinValue) core.Created = properties.CreatedTime;
            if (properties.LastSavedTime > DateTime.MinValue) core.Modified = properties.LastSavedTime;
            if (properties.LastPrinted > DateTime.MinValue) core.LastPrinted = properties.LastPrinted;
        }
    }
}
