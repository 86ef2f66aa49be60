// Stand-in part of Aspose.Words: WordprocessingML names of the enum values, shared by reader and writer.
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    internal static class WordNames
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        internal static readonly NameMap<ParagraphAlignment> Alignment = new NameMap<ParagraphAlignment>(
            "Left=left Left=start Center=center Right=right Right=end Justify=both Distributed=distribute " +
            "ArabicMediumKashida=mediumKashida ArabicHighKashida=highKashida ArabicLowKashida=lowKashida ThaiDistributed=thaiDistribute",
            ParagraphAlignment.Left);
        internal static readonly NameMap<LineSpacingRule> LineRule = new NameMap<LineSpacingRule>(
            "Multiple=auto AtLeast=atLeast Exactly=exact", LineSpacingRule.Multiple);
        internal static readonly NameMap<TabAlignment> TabAlign = new NameMap<TabAlignment>(
            "Left=left Left=start Center=center Right=right Right=end Decimal=decimal Bar=bar List=num Clear=clear", TabAlignment.Left);
        internal static readonly NameMap<TabLeader> Leader = new NameMap<TabLeader>(
            "None=none Dots=dot Dashes=hyphen Line=underscore Heavy=heavy MiddleDot=middleDot", TabLeader.None);
        internal static readonly NameMap<Underline> UnderlineStyle = new NameMap<Underline>(
            "None=none Single=single Words=words Double=double Dotted=dotted Thick=thick Dash=dash DotDash=dotDash " +
            "DotDotDash=dotDotDash Wavy=wave DottedHeavy=dottedHeavy DashHeavy=dashedHeavy DotDashHeavy=dashDotHeavy " +
            "DotDotDashHeavy=dashDotDotHeavy WavyHeavy=wavyHeavy DashLong=dashLong WavyDouble=wavyDouble DashLongHeavy=dashLongHeavy",
            Underline.None);
        internal static readonly NameMap<SectionStart> Start = new NameMap<SectionStart>(
            "NewPage=nextPage Continuous=continuous NewColumn=nextColumn EvenPage=evenPage OddPage=oddPage", SectionStart.NewPage);
        internal static readonly NameMap<SectionLayoutMode> Grid = new NameMap<SectionLayoutMode>(
            "Default=default LineGrid=lines Grid=linesAndChars SnapToChars=snapToChars", SectionLayoutMode.Default);
        internal static readonly NameMap<PageVerticalAlignment> PageAlign = new NameMap<PageVerticalAlignment>(
            "Top=top Center=center Justify=both Bottom=bottom", PageVerticalAlignment.Top);
        internal static readonly NameMap<LineStyle> Line = new NameMap<LineStyle>(
            "None=none None=nil Single=single Thick=thick Double=double Hairline=hairline Dot=dotted DashLargeGap=dashed " +
            "DotDash=dotDash DotDotDash=dotDotDash Triple=triple Wave=wave DoubleWave=doubleWave DashSmallGap=dashSmallGap " +
            "Outset=outset Inset=inset", LineStyle.Single);
        internal static readonly NameMap<TableAlignment> TableAlign = new NameMap<TableAlignment>(
            "Left=left Left=start Center=center Right=right Right=end", TableAlignment.Left);
        internal static readonly NameMap<HeightRule> Height = new NameMap<HeightRule>(
            "Auto=auto AtLeast=atLeast Exactly=exact", HeightRule.AtLeast);
        internal static readonly NameMap<CellVerticalAlignment> CellAlign = new NameMap<CellVerticalAlignment>(
            "Top=top Center=center Bottom=bottom", CellVerticalAlignment.Top);
        internal static readonly NameMap<CellMerge> Merge = new NameMap<CellMerge>(
            "First=restart Previous=continue None=none", CellMerge.Previous);
        internal static readonly NameMap<StyleType> StyleKind = new NameMap<StyleType>(
            "Paragraph=paragraph Character=character Table=table List=numbering", StyleType.Paragraph);

        internal static readonly string[] HighlightNames =
        {
            "black=000000", "blue=0000FF", "cyan=00FFFF", "green=00FF00", "magenta=FF00FF", "red=FF0000", "yellow=FFFF00",
            "white=FFFFFF", "darkBlue=000080", "darkCyan=008080", "darkGreen=008000", "darkMagenta=800080",
            "darkRed=800000", "darkYellow=808000", "darkGray=808080", "lightGray=C0C0C0"
        };

        internal static string Val(XElement element, string name = "val")
        {
            if (element == null)
                return null;
            XAttribute attribute = element.Attribute(W + name);
            return attribute == null ? null : attribute.Value;
        }

        internal static int Twips(double points)
        {
            return (int)Math.Round(points * 20d, MidpointRounding.AwayFromZero);
        }

        internal static string Number(double value)
        {
            return ((int)Math.Round(value, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }

        internal static double ParseNumber(string value, double fallback = 0d)
        {
            double result;
            return value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : fallback;
        }

        internal static string Hex(Color color)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        internal static Color ParseHex(string value)
        {
            if (value == null || value.Length != 6 || value.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return Color.Empty;
            int rgb;
            if (!int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return Color.Empty;
            return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        internal static string CultureName(int localeId)
        {
            try
            {
                return CultureInfo.GetCultureInfo(localeId).Name;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        internal static int LocaleId(string cultureName, int fallback)
        {
            try
            {
                return string.IsNullOrEmpty(cultureName) ? fallback : CultureInfo.GetCultureInfo(cultureName).LCID;
            }
            catch (ArgumentException)
            {
                return fallback;
            }
        }
    }
}
