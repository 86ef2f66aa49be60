// Stand-in part of Aspose.Words: reads a DOCX package through DocumentFormat.OpenXml into the document model.
// Content the model does not hold (bookmarks, fields, drawings, content controls, comments, footnotes,
// headers and footers) is kept as nodes of its kind so callers can see it is there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml.Packaging;
using static Aspose.Words.WordNames;

namespace Aspose.Words
{
    internal sealed partial class DocxReader
    {
        private readonly Document _document;
        private readonly Dictionary<string, string> _styleNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _defaultParagraphStyle = "Normal";
        private string _defaultTableStyle = "Normal Table";

        private DocxReader(Document document)
        {
            _document = document;
        }

        internal static void Read(Document document, Stream input)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Open(input, false))
            {
                MainDocumentPart main = package.MainDocumentPart;
                if (main == null)
                    throw new InvalidDataException("The package has no main document part.");
                DocxReader reader = new DocxReader(document);
                reader._main = main;
                if (main.StyleDefinitionsPart != null)
                    reader.ReadStyles(Load(main.StyleDefinitionsPart));
                bool evenAndOdd = false;
                if (main.DocumentSettingsPart != null)
                    evenAndOdd = reader.ReadSettings(Load(main.DocumentSettingsPart));
                reader.ReadBody(Load(main).Root.Element(W + "body"), evenAndOdd);
            }
        }

        private static XDocument Load(OpenXmlPart part)
        {
            using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                return XDocument.Load(stream, LoadOptions.PreserveWhitespace);
        }

        private void ReadStyles(XDocument styles)
        {
            XElement defaults = styles.Root.Element(W + "docDefaults");
            if (defaults != null)
                ReadFont(_document.DefaultFont, defaults.Element(W + "rPrDefault")?.Element(W + "rPr"));
            List<Tuple<Style, string>> bases = new List<Tuple<Style, string>>();
            foreach (XElement element in styles.Root.Elements(W + "style"))
            {
                string id = Val(element, "styleId");
                string name = Val(element.Element(W + "name")) ?? id;
                if (id == null || name == null)
                    continue;
                StyleType type = StyleKind.FromXml(Val(element, "type"));
                Style style = _document.Styles[name];
                if (style == null || style.Type != type)
                {
                    if (style != null)
                        _document.Styles.Remove(style);
                    style = _document.Styles.Add(type, name);
                }
                style.StyleId = id;
                _styleNames[id] = name;
                if (Val(element, "default") == "1" || Val(element, "default") == "true")
                {
                    if (type == StyleType.Paragraph)
                        _defaultParagraphStyle = name;
                    else if (type == StyleType.Table)
                        _defaultTableStyle = name;
                }
                string basedOn = Val(element.Element(W + "basedOn"));
                if (basedOn != null)
                    bases.Add(Tuple.Create(style, basedOn));
                ReadParagraphFormat(style.ParagraphFormat, element.Element(W + "pPr"));
                ReadFont(style.Font, element.Element(W + "rPr"));
            }
            foreach (Tuple<Style, string> pair in bases)
            {
                string baseName;
                if (_styleNames.TryGetValue(pair.Item2, out baseName))
                    pair.Item1.BaseStyleName = baseName;
            }
        }

        private bool ReadSettings(XDocument settings)
        {
            string tabStop = Val(settings.Root.Element(W + "defaultTabStop"));
            if (tabStop != null)
                _document.DefaultTabStop = ParseNumber(tabStop) / 20d;
            XElement compat = settings.Root.Element(W + "compat");
            if (compat != null)
            {
                foreach (XElement option in compat.Elements())
                {
                    string name = char.ToUpperInvariant(option.Name.LocalName[0]) + option.Name.LocalName.Substring(1);
                    if (typeof(Settings.CompatibilityOptions).GetProperty(name) != null)
                        _document.CompatibilityOptions.Values[name] = IsOn(option);
                }
            }
            XElement evenAndOdd = settings.Root.Element(W + "evenAndOddHeaders");
            return evenAndOdd != null && IsOn(evenAndOdd);
        }

        private void ReadBody(XElement body, bool evenAndOdd)
        {
            Section section = NewSection();
            foreach (XElement element in body.Elements())
            {
                if (element.Name == W + "sectPr")
                {
                    ReadSectionProperties(section, element, evenAndOdd);
                    continue;
                }
                Node node = ReadBlock(element);
                if (node != null)
                    section.Body.AppendChild(node);
                XElement inner = element.Name == W + "p" ? element.Element(W + "pPr")?.Element(W + "sectPr") : null;
                if (inner != null)
                {
                    ReadSectionProperties(section, inner, evenAndOdd);
                    section = NewSection();
                }
            }
            if (section.Body.Children.Count == 0 && _document.Children.Count > 1 && body.Element(W + "sectPr") == null)
                _document.Children.Remove(section);
        }

        private Section NewSection()
        {
            Section section = new Section(_document);
            _document.AppendChild(section);
            section.AppendChild(new Body(_document));
            return section;
        }

        private Node ReadBlock(XElement element)
        {
            if (element.Name == W + "p")
                return ReadParagraph(element);
            if (element.Name == W + "tbl")
                return ReadTable(element);
            if (element.Name == W + "sdt")
                return new InlineNode(_document, NodeType.StructuredDocumentTag);
            if (element.Name == W + "bookmarkStart")
                return new InlineNode(_document, NodeType.BookmarkStart);
            if (element.Name == W + "bookmarkEnd")
                return new InlineNode(_document, NodeType.BookmarkEnd);
            return null;
        }

        private Paragraph ReadParagraph(XElement element)
        {
            Paragraph paragraph = new Paragraph(_document);
            XElement pPr = element.Element(W + "pPr");
            string styleId = Val(pPr?.Element(W + "pStyle"));
            string styleName;
            paragraph.ParagraphFormat.StyleName = styleId != null && _styleNames.TryGetValue(styleId, out styleName)
                ? styleName
                : _defaultParagraphStyle;
            ReadParagraphFormat(paragraph.ParagraphFormat, pPr);
            ReadFont(paragraph.ParagraphBreakFont, pPr?.Element(W + "rPr"));
            ReadInline(paragraph, element);
            return paragraph;
        }

        private void ReadInline(Paragraph paragraph, XElement parent)
        {
            foreach (XElement child in parent.Elements())
            {
                string name = child.Name.LocalName;
                if (child.Name.Namespace != W || name == "pPr" || name == "proofErr" || name == "del" || name == "permStart" || name == "permEnd")
                    continue;
                switch (name)
                {
                    case "r":
                        ReadRun(paragraph, child);
                        break;
                    case "ins":
                    case "smartTag":
                    case "customXml":
                        ReadInline(paragraph, child);
                        break;
                    case "hyperlink":
                    case "fldSimple":
                        paragraph.AppendChild(new InlineNode(_document, NodeType.FieldStart));
                        ReadInline(paragraph, child);
                        break;
                    case "bookmarkStart":
                        paragraph.AppendChild(new InlineNode(_document, NodeType.BookmarkStart));
                        break;
                    case "bookmarkEnd":
                        paragraph.AppendChild(new InlineNode(_document, NodeType.BookmarkEnd));
                        break;
                    case "sdt":
                        paragraph.AppendChild(new InlineNode(_document, NodeType.StructuredDocumentTag));
                        break;
                    case "commentRangeStart":
                    case "commentRangeEnd":
                        paragraph.AppendChild(new InlineNode(_document, NodeType.Comment));
                        break;
                }
            }
        }

        private void ReadRun(Paragraph paragraph, XElement element)
        {
            StringBuilder text = new StringBuilder();
            XElement rPr = element.Element(W + "rPr");
            Action flush = () =>
            {
                if (text.Length == 0)
                    return;
                Run run = new Run(_document, text.ToString());
                ReadFont(run.Font, rPr);
                paragraph.AppendChild(run);
                text.Clear();
            };
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "t":
                        text.Append(child.Value);
                        break;
                    case "tab":
                        text.Append('\t');
                        break;
                    case "br":
                        text.Append(Val(child, "type") == "page" ? '\f' : '\v');
                        break;
                    case "cr":
                        text.Append('\v');
                        break;
                    case "drawing":
                    case "pict":
                    case "object":
                        flush();
                        paragraph.AppendChild(ReadDrawing(child) ?? new InlineNode(_document, NodeType.Shape));
                        break;
                    case "fldChar":
                        flush();
                        if (Val(child, "fldCharType") == "begin")
                            paragraph.AppendChild(new InlineNode(_document, NodeType.FieldStart));
                        break;
                    case "footnoteReference":
                    case "endnoteReference":
                        flush();
                        paragraph.AppendChild(new InlineNode(_document, NodeType.Footnote));
                        break;
                    case "commentReference":
                        flush();
                        paragraph.AppendChild(new InlineNode(_document, NodeType.Comment));
                        break;
                }
            }
            flush();
        }

        private Table ReadTable(XElement element)
        {
            Table table = new Table(_document);
            XElement tblPr = element.Element(W + "tblPr");
            string styleId = Val(tblPr?.Element(W + "tblStyle"));
            string styleName;
            table.StyleName = styleId != null && _styleNames.TryGetValue(styleId, out styleName) ? styleName : _defaultTableStyle;
            table.Alignment = TableAlign.FromXml(Val(tblPr?.Element(W + "jc")));
            table.PreferredWidth = ReadWidth(tblPr?.Element(W + "tblW"));
            table.AllowAutoFit = Val(tblPr?.Element(W + "tblLayout"), "type") != "fixed";
            table.LeftIndent = ParseNumber(Val(tblPr?.Element(W + "tblInd"), "w")) / 20d;
            table.CellSpacing = ParseNumber(Val(tblPr?.Element(W + "tblCellSpacing"), "w")) / 20d;
            ReadBorders(table.Borders, tblPr?.Element(W + "tblBorders"));
            XElement defaultMargins = tblPr?.Element(W + "tblCellMar");

            List<double> grid = element.Element(W + "tblGrid")?.Elements(W + "gridCol")
                .Select(col => ParseNumber(Val(col, "w")) / 20d).ToList() ?? new List<double>();
            foreach (XElement tr in element.Elements(W + "tr"))
            {
                Row row = new Row(_document);
                table.AppendChild(row);
                XElement trPr = tr.Element(W + "trPr");
                XElement height = trPr?.Element(W + "trHeight");
                row.RowFormat.Height = ParseNumber(Val(height)) / 20d;
                row.RowFormat.HeightRule = height == null ? HeightRule.Auto : Height.FromXml(Val(height, "hRule"));
                row.RowFormat.AllowBreakAcrossPages = !IsOn(trPr?.Element(W + "cantSplit"));
                row.RowFormat.HeadingFormat = IsOn(trPr?.Element(W + "tblHeader"));
                int column = 0;
                foreach (XElement tc in tr.Elements(W + "tc"))
                {
                    Cell cell = new Cell(_document);
                    row.AppendChild(cell);
                    XElement tcPr = tc.Element(W + "tcPr");
                    int span = (int)ParseNumber(Val(tcPr?.Element(W + "gridSpan")), 1d);
                    CellFormat format = cell.CellFormat;
                    format.PreferredWidth = ReadWidth(tcPr?.Element(W + "tcW"));
                    format.Width = column + span <= grid.Count
                        ? grid.Skip(column).Take(span).Sum()
                        : (format.PreferredWidth.Type == PreferredWidthType.Points ? format.PreferredWidth.Value : 0d);
                    column += span;
                    format.VerticalAlignment = CellAlign.FromXml(Val(tcPr?.Element(W + "vAlign")));
                    format.HorizontalMerge = tcPr?.Element(W + "hMerge") == null ? CellMerge.None : Merge.FromXml(Val(tcPr.Element(W + "hMerge")));
                    format.VerticalMerge = tcPr?.Element(W + "vMerge") == null ? CellMerge.None : Merge.FromXml(Val(tcPr.Element(W + "vMerge")));
                    format.TopPadding = Padding(tcPr, defaultMargins, "top", format.TopPadding);
                    format.LeftPadding = Padding(tcPr, defaultMargins, "left", format.LeftPadding);
                    format.BottomPadding = Padding(tcPr, defaultMargins, "bottom", format.BottomPadding);
                    format.RightPadding = Padding(tcPr, defaultMargins, "right", format.RightPadding);
                    ReadBorders(format.Borders, tcPr?.Element(W + "tcBorders"));
                    foreach (XElement block in tc.Elements())
                    {
                        Node node = ReadBlock(block);
                        if (node != null)
                            cell.AppendChild(node);
                    }
                }
            }
            return table;
        }

        private static double Padding(XElement tcPr, XElement defaults, string side, double fallback)
        {
            XElement margin = tcPr?.Element(W + "tcMar")?.Element(W + side) ?? defaults?.Element(W + side);
            return margin == null ? fallback : ParseNumber(Val(margin, "w")) / 20d;
        }

        private static PreferredWidth ReadWidth(XElement element)
        {
            string type = Val(element, "type");
            string value = Val(element, "w");
            if (element == null || value == null || type == "auto" || type == "nil")
                return PreferredWidth.Auto;
            if (type == "pct")
                return PreferredWidth.FromPercent(value.EndsWith("%") ? ParseNumber(value.TrimEnd('%')) : ParseNumber(value) / 50d);
            return PreferredWidth.FromPoints(ParseNumber(value) / 20d);
        }

        private static void ReadBorders(BorderCollection borders, XElement element)
        {
            if (element == null)
                return;
            foreach (BorderType type in new[] { BorderType.Top, BorderType.Left, BorderType.Bottom, BorderType.Right,
                BorderType.Horizontal, BorderType.Vertical, BorderType.DiagonalDown, BorderType.DiagonalUp })
            {
                string name = DocxWriter.BorderElement(type);
                XElement side = element.Element(W + name)
                    ?? (name == "left" ? element.Element(W + "start") : name == "right" ? element.Element(W + "end") : null);
                if (side == null)
                    continue;
                Border border = borders[type];
                border.ClearFormatting();
                LineStyle style = Line.FromXml(Val(side));
                if (style == LineStyle.None)
                    continue;
                border.LineStyle = style;
                border.LineWidth = ParseNumber(Val(side, "sz"), 4d) / 8d;
                border.Color = ParseHex(Val(side, "color"));
                border.DistanceFromText = ParseNumber(Val(side, "space"));
                border.Shadow = Val(side, "shadow") == "1" || Val(side, "shadow") == "true";
            }
        }

        private void ReadSectionProperties(Section section, XElement sectPr, bool evenAndOdd)
        {
            PageSetup page = section.PageSetup;
            foreach (XElement reference in sectPr.Elements().Where(e => e.Name == W + "headerReference" || e.Name == W + "footerReference"))
                section.AppendChild(new HeaderFooter(_document));
            page.SectionStart = Start.FromXml(Val(sectPr.Element(W + "type")));
            XElement size = sectPr.Element(W + "pgSz");
            if (size != null)
            {
                page.PageWidth = ParseNumber(Val(size, "w"), page.PageWidth * 20) / 20d;
                page.PageHeight = ParseNumber(Val(size, "h"), page.PageHeight * 20) / 20d;
                page.Orientation = Val(size, "orient") == "landscape" ? Orientation.Landscape : Orientation.Portrait;
            }
            XElement margins = sectPr.Element(W + "pgMar");
            if (margins != null)
            {
                page.TopMargin = Math.Abs(ParseNumber(Val(margins, "top"), page.TopMargin * 20)) / 20d;
                page.RightMargin = ParseNumber(Val(margins, "right"), page.RightMargin * 20) / 20d;
                page.BottomMargin = Math.Abs(ParseNumber(Val(margins, "bottom"), page.BottomMargin * 20)) / 20d;
                page.LeftMargin = ParseNumber(Val(margins, "left"), page.LeftMargin * 20) / 20d;
                page.HeaderDistance = ParseNumber(Val(margins, "header"), page.HeaderDistance * 20) / 20d;
                page.FooterDistance = ParseNumber(Val(margins, "footer"), page.FooterDistance * 20) / 20d;
                page.Gutter = ParseNumber(Val(margins, "gutter")) / 20d;
            }
            XElement numbering = sectPr.Element(W + "pgNumType");
            page.RestartPageNumbering = Val(numbering, "start") != null;
            page.PageStartingNumber = (int)ParseNumber(Val(numbering, "start"), 1d);
            page.VerticalAlignment = PageAlign.FromXml(Val(sectPr.Element(W + "vAlign")));
            page.DifferentFirstPageHeaderFooter = IsOn(sectPr.Element(W + "titlePg"));
            page.OddAndEvenPagesHeaderFooter = evenAndOdd;
            XElement grid = sectPr.Element(W + "docGrid");
            page.LayoutMode = Grid.FromXml(Val(grid, "type"));
            // Characters per line and lines per page follow from the grid pitch, as Word shows them.
            double textWidth = page.PageWidth - page.LeftMargin - page.RightMargin - page.Gutter;
            double textHeight = page.PageHeight - page.TopMargin - page.BottomMargin;
            double charPitch = 10.5d + ParseNumber(Val(grid, "charSpace")) / 4096d;
            double linePitch = ParseNumber(Val(grid, "linePitch"), 312d) / 20d;
            page.CharactersPerLine = Math.Max(1, (int)Math.Floor(textWidth / (charPitch > 0 ? charPitch : 10.5d)));
            page.LinesPerPage = Math.Max(1, (int)Math.Floor(textHeight / (linePitch > 0 ? linePitch : 15.6d)));
        }

        private static void ReadParagraphFormat(ParagraphFormat format, XElement pPr)
        {
            if (pPr == null)
                return;
            Dictionary<string, object> v = format.Values;
            Toggle(v, pPr, "keepNext", "KeepWithNext");
            Toggle(v, pPr, "keepLines", "KeepTogether");
            Toggle(v, pPr, "pageBreakBefore", "PageBreakBefore");
            Toggle(v, pPr, "widowControl", "WidowControl");
            Toggle(v, pPr, "suppressAutoHyphens", "SuppressAutoHyphens");
            Toggle(v, pPr, "kinsoku", "FarEastLineBreakControl");
            Toggle(v, pPr, "wordWrap", "WordWrap");
            Toggle(v, pPr, "overflowPunct", "HangingPunctuation");
            Toggle(v, pPr, "autoSpaceDE", "AddSpaceBetweenFarEastAndAlpha");
            Toggle(v, pPr, "autoSpaceDN", "AddSpaceBetweenFarEastAndDigit");
            Toggle(v, pPr, "bidi", "Bidi");
            XElement tabs = pPr.Element(W + "tabs");
            if (tabs != null)
            {
                foreach (XElement tab in tabs.Elements(W + "tab"))
                {
                    format.TabStops.Add(ParseNumber(Val(tab, "pos")) / 20d,
                        TabAlign.FromXml(Val(tab)), Leader.FromXml(Val(tab, "leader")));
                }
            }
            XElement spacing = pPr.Element(W + "spacing");
            if (spacing != null)
            {
                if (Val(spacing, "before") != null) v["SpaceBefore"] = ParseNumber(Val(spacing, "before")) / 20d;
                if (Val(spacing, "after") != null) v["SpaceAfter"] = ParseNumber(Val(spacing, "after")) / 20d;
                if (Val(spacing, "line") != null)
                {
                    v["LineSpacing"] = ParseNumber(Val(spacing, "line")) / 20d;
                    v["LineSpacingRule"] = LineRule.FromXml(Val(spacing, "lineRule"));
                }
            }
            XElement ind = pPr.Element(W + "ind");
            if (ind != null)
            {
                string left = Val(ind, "left") ?? Val(ind, "start");
                string right = Val(ind, "right") ?? Val(ind, "end");
                if (left != null) v["LeftIndent"] = ParseNumber(left) / 20d;
                if (right != null) v["RightIndent"] = ParseNumber(right) / 20d;
                if (Val(ind, "hanging") != null) v["FirstLineIndent"] = -ParseNumber(Val(ind, "hanging")) / 20d;
                else if (Val(ind, "firstLine") != null) v["FirstLineIndent"] = ParseNumber(Val(ind, "firstLine")) / 20d;
            }
            if (pPr.Element(W + "jc") != null)
                v["Alignment"] = Alignment.FromXml(Val(pPr.Element(W + "jc")));
            if (pPr.Element(W + "outlineLvl") != null)
            {
                int level = (int)ParseNumber(Val(pPr.Element(W + "outlineLvl")), 9d);
                v["OutlineLevel"] = (OutlineLevel)Math.Max(0, Math.Min(9, level));
            }
        }

        private static void ReadFont(Font font, XElement rPr)
        {
            if (rPr == null)
                return;
            Dictionary<string, object> v = font.Values;
            XElement fonts = rPr.Element(W + "rFonts");
            if (fonts != null)
            {
                if (Val(fonts, "ascii") != null) v["NameAscii"] = Val(fonts, "ascii");
                if (Val(fonts, "hAnsi") != null) v["NameOther"] = Val(fonts, "hAnsi");
                if (Val(fonts, "eastAsia") != null) v["NameFarEast"] = Val(fonts, "eastAsia");
                if (Val(fonts, "cs") != null) v["NameBi"] = Val(fonts, "cs");
            }
            Toggle(v, rPr, "b", "Bold");
            Toggle(v, rPr, "bCs", "BoldBi");
            Toggle(v, rPr, "i", "Italic");
            Toggle(v, rPr, "iCs", "ItalicBi");
            Toggle(v, rPr, "caps", "AllCaps");
            Toggle(v, rPr, "smallCaps", "SmallCaps");
            Toggle(v, rPr, "strike", "StrikeThrough");
            Toggle(v, rPr, "dstrike", "DoubleStrikeThrough");
            Toggle(v, rPr, "noProof", "NoProofing");
            Toggle(v, rPr, "vanish", "Hidden");
            Toggle(v, rPr, "rtl", "Bidi");
            Toggle(v, rPr, "cs", "ComplexScript");
            if (rPr.Element(W + "color") != null && !ParseHex(Val(rPr.Element(W + "color"))).IsEmpty)
                v["Color"] = ParseHex(Val(rPr.Element(W + "color")));
            if (rPr.Element(W + "spacing") != null) v["Spacing"] = ParseNumber(Val(rPr.Element(W + "spacing"))) / 20d;
            if (rPr.Element(W + "w") != null) v["Scaling"] = (int)ParseNumber(Val(rPr.Element(W + "w")), 100d);
            if (rPr.Element(W + "kern") != null) v["Kerning"] = ParseNumber(Val(rPr.Element(W + "kern"))) / 2d;
            if (rPr.Element(W + "position") != null) v["Position"] = ParseNumber(Val(rPr.Element(W + "position"))) / 2d;
            if (rPr.Element(W + "sz") != null) v["Size"] = ParseNumber(Val(rPr.Element(W + "sz")), 20d) / 2d;
            if (rPr.Element(W + "szCs") != null) v["SizeBi"] = ParseNumber(Val(rPr.Element(W + "szCs")), 20d) / 2d;
            string highlight = Val(rPr.Element(W + "highlight"));
            string named = highlight == null ? null : HighlightNames.FirstOrDefault(pair => pair.StartsWith(highlight + "=", StringComparison.Ordinal));
            if (named != null)
                v["HighlightColor"] = ParseHex(named.Split('=')[1]);
            XElement u = rPr.Element(W + "u");
            if (u != null)
            {
                v["Underline"] = UnderlineStyle.FromXml(Val(u));
                if (!ParseHex(Val(u, "color")).IsEmpty)
                    v["UnderlineColor"] = ParseHex(Val(u, "color"));
            }
            string vertAlign = Val(rPr.Element(W + "vertAlign"));
            if (vertAlign != null)
                v["VerticalAlignment"] = vertAlign;
            XElement lang = rPr.Element(W + "lang");
            if (lang != null)
            {
                if (Val(lang) != null) v["LocaleId"] = LocaleId(Val(lang), 1033);
                if (Val(lang, "eastAsia") != null) v["LocaleIdFarEast"] = LocaleId(Val(lang, "eastAsia"), 1033);
                if (Val(lang, "bidi") != null) v["LocaleIdBi"] = LocaleId(Val(lang, "bidi"), 1025);
            }
        }

        private static void Toggle(Dictionary<string, object> values, XElement parent, string element, string key)
        {
            XElement child = parent.Element(W + element);
            if (child != null)
                values[key] = IsOn(child);
        }

        private static bool IsOn(XElement element)
        {
            if (element == null)
                return false;
            string value = Val(element);
            return value == null || value == "1" || value == "true" || value == "on";
        }
    }
}
