// Stand-in for Aspose.Words.Font: character formatting. Values set here are the node's own (written to
// w:rPr); values not set come from the style the node uses, then from the defaults.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Aspose.Words
{
    public class Font
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Func<Font> _parent;

        internal Font(Func<Font> parent)
        {
            _parent = parent;
        }

        public string Name
        {
            get { return NameAscii; }
            set
            {
                NameAscii = value;
                NameOther = value;
            }
        }

        public bool Superscript
        {
            get { return Get("VerticalAlignment", "baseline") == "superscript"; }
            set { SetVerticalAlignment("superscript", value); }
        }

        public bool Subscript
        {
            get { return Get("VerticalAlignment", "baseline") == "subscript"; }
            set { SetVerticalAlignment("subscript", value); }
        }

        public string NameAscii
        {
            get { return Get("NameAscii", "Times New Roman"); }
            set { Values["NameAscii"] = value; }
        }

        public string NameFarEast
        {
            get { return Get("NameFarEast", "Times New Roman"); }
            set { Values["NameFarEast"] = value; }
        }

        public string NameOther
        {
            get { return Get("NameOther", "Times New Roman"); }
            set { Values["NameOther"] = value; }
        }

        public string NameBi
        {
            get { return Get("NameBi", "Times New Roman"); }
            set { Values["NameBi"] = value; }
        }

        public double Size
        {
            get { return Get("Size", 10d); }
            set { Values["Size"] = value; }
        }

        public double SizeBi
        {
            get { return Get("SizeBi", 10d); }
            set { Values["SizeBi"] = value; }
        }

        public bool Bold
        {
            get { return Get("Bold", false); }
            set { Values["Bold"] = value; }
        }

        public bool BoldBi
        {
            get { return Get("BoldBi", false); }
            set { Values["BoldBi"] = value; }
        }

        public bool Italic
        {
            get { return Get("Italic", false); }
            set { Values["Italic"] = value; }
        }

        public bool ItalicBi
        {
            get { return Get("ItalicBi", false); }
            set { Values["ItalicBi"] = value; }
        }

        public Underline Underline
        {
            get { return Get("Underline", Underline.None); }
            set { Values["Underline"] = value; }
        }

        public Color Color
        {
            get { return Get("Color", Color.Empty); }
            set { Values["Color"] = value; }
        }

        public Color UnderlineColor
        {
            get { return Get("UnderlineColor", Color.Empty); }
            set { Values["UnderlineColor"] = value; }
        }

        public Color HighlightColor
        {
            get { return Get("HighlightColor", Color.Empty); }
            set { Values["HighlightColor"] = value; }
        }

        public bool StrikeThrough
        {
            get { return Get("StrikeThrough", false); }
            set { Values["StrikeThrough"] = value; }
        }

        public bool DoubleStrikeThrough
        {
            get { return Get("DoubleStrikeThrough", false); }
            set { Values["DoubleStrikeThrough"] = value; }
        }

        public bool Hidden
        {
            get { return Get("Hidden", false); }
            set { Values["Hidden"] = value; }
        }

        public bool AllCaps
        {
            get { return Get("AllCaps", false); }
            set { Values["AllCaps"] = value; }
        }

        public bool SmallCaps
        {
            get { return Get("SmallCaps", false); }
            set { Values["SmallCaps"] = value; }
        }

        public double Spacing
        {
            get { return Get("Spacing", 0d); }
            set { Values["Spacing"] = value; }
        }

        public double Position
        {
            get { return Get("Position", 0d); }
            set { Values["Position"] = value; }
        }

        public int Scaling
        {
            get { return Get("Scaling", 100); }
            set { Values["Scaling"] = value; }
        }

        public double Kerning
        {
            get { return Get("Kerning", 0d); }
            set { Values["Kerning"] = value; }
        }

        public int LocaleId
        {
            get { return Get("LocaleId", 1033); }
            set { Values["LocaleId"] = value; }
        }

        public int LocaleIdFarEast
        {
            get { return Get("LocaleIdFarEast", 1033); }
            set { Values["LocaleIdFarEast"] = value; }
        }

        public int LocaleIdBi
        {
            get { return Get("LocaleIdBi", 1025); }
            set { Values["LocaleIdBi"] = value; }
        }

        public bool NoProofing
        {
            get { return Get("NoProofing", false); }
            set { Values["NoProofing"] = value; }
        }

        public bool ComplexScript
        {
            get { return Get("ComplexScript", false); }
            set { Values["ComplexScript"] = value; }
        }

        public bool Bidi
        {
            get { return Get("Bidi", false); }
            set { Values["Bidi"] = value; }
        }

        internal T Get<T>(string name, T defaultValue)
        {
            object value;
            if (Values.TryGetValue(name, out value))
                return (T)value;
            Font parent = _parent == null ? null : _parent();
            return parent == null || ReferenceEquals(parent, this) ? defaultValue : parent.Get(name, defaultValue);
        }

        private void SetVerticalAlignment(string position, bool on)
        {
            if (on)
                Values["VerticalAlignment"] = position;
            else if (Get("VerticalAlignment", "baseline") == position)
                Values["VerticalAlignment"] = "baseline";
        }
    }
}
