// Stand-in for Aspose.Words.ParagraphFormat: paragraph formatting. Values set here are the node's own
// (written to w:pPr); values not set come from the paragraph's style, then from the defaults.
using System;
using System.Collections.Generic;

namespace Aspose.Words
{
    public class ParagraphFormat
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Func<ParagraphFormat> _parent;

        internal ParagraphFormat(Func<ParagraphFormat> parent)
        {
            _parent = parent;
            TabStops = new TabStopCollection();
            StyleName = "Normal";
        }

        public string StyleName { get; set; }

        public TabStopCollection TabStops { get; private set; }

        public ParagraphAlignment Alignment
        {
            get { return Get("Alignment", ParagraphAlignment.Left); }
            set { Values["Alignment"] = value; }
        }

        public double LeftIndent
        {
            get { return Get("LeftIndent", 0d); }
            set { Values["LeftIndent"] = value; }
        }

        public double RightIndent
        {
            get { return Get("RightIndent", 0d); }
            set { Values["RightIndent"] = value; }
        }

        public double FirstLineIndent
        {
            get { return Get("FirstLineIndent", 0d); }
            set { Values["FirstLineIndent"] = value; }
        }

        public double SpaceBefore
        {
            get { return Get("SpaceBefore", 0d); }
            set { Values["SpaceBefore"] = value; }
        }

        public double SpaceAfter
        {
            get { return Get("SpaceAfter", 0d); }
            set { Values["SpaceAfter"] = value; }
        }

        public LineSpacingRule LineSpacingRule
        {
            get { return Get("LineSpacingRule", LineSpacingRule.Multiple); }
            set { Values["LineSpacingRule"] = value; }
        }

        public double LineSpacing
        {
            get { return Get("LineSpacing", 12d); }
            set { Values["LineSpacing"] = value; }
        }

        public bool KeepTogether
        {
            get { return Get("KeepTogether", false); }
            set { Values["KeepTogether"] = value; }
        }

        public bool KeepWithNext
        {
            get { return Get("KeepWithNext", false); }
            set { Values["KeepWithNext"] = value; }
        }

        public bool PageBreakBefore
        {
            get { return Get("PageBreakBefore", false); }
            set { Values["PageBreakBefore"] = value; }
        }

        public bool WidowControl
        {
            get { return Get("WidowControl", true); }
            set { Values["WidowControl"] = value; }
        }

        public bool Bidi
        {
            get { return Get("Bidi", false); }
            set { Values["Bidi"] = value; }
        }

        public OutlineLevel OutlineLevel
        {
            get { return Get("OutlineLevel", OutlineLevel.BodyText); }
            set { Values["OutlineLevel"] = value; }
        }

        public bool SuppressAutoHyphens
        {
            get { return Get("SuppressAutoHyphens", false); }
            set { Values["SuppressAutoHyphens"] = value; }
        }

        public bool FarEastLineBreakControl
        {
            get { return Get("FarEastLineBreakControl", true); }
            set { Values["FarEastLineBreakControl"] = value; }
        }

        public bool WordWrap
        {
            get { return Get("WordWrap", true); }
            set { Values["WordWrap"] = value; }
        }

        public bool AddSpaceBetweenFarEastAndAlpha
        {
            get { return Get("AddSpaceBetweenFarEastAndAlpha", true); }
            set { Values["AddSpaceBetweenFarEastAndAlpha"] = value; }
        }

        public bool AddSpaceBetweenFarEastAndDigit
        {
            get { return Get("AddSpaceBetweenFarEastAndDigit", true); }
            set { Values["AddSpaceBetweenFarEastAndDigit"] = value; }
        }

        public bool HangingPunctuation
        {
            get { return Get("HangingPunctuation", true); }
            set { Values["HangingPunctuation"] = value; }
        }

        internal T Get<T>(string name, T defaultValue)
        {
            object value;
            if (Values.TryGetValue(name, out value))
                return (T)value;
            ParagraphFormat parent = _parent == null ? null : _parent();
            return parent == null || ReferenceEquals(parent, this) ? defaultValue : parent.Get(name, defaultValue);
        }
    }
}
