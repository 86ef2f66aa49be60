// Stand-in for Aspose.Words.StyleCollection: the document's styles by name. A new document holds the
// built-in styles every DOCX has (Normal, Default Paragraph Font, Normal Table, No List).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Words
{
    public class StyleCollection : IEnumerable<Style>
    {
        private readonly List<Style> _styles = new List<Style>();

        internal StyleCollection(Document document)
        {
            Document = document;
            Add(StyleType.Paragraph, "Normal").StyleId = "Normal";
            Add(StyleType.Character, "Default Paragraph Font").StyleId = "DefaultParagraphFont";
            Add(StyleType.Table, "Normal Table").StyleId = "TableNormal";
            Add(StyleType.List, "No List").StyleId = "NoList";
        }

        internal Document Document { get; private set; }

        public int Count
        {
            get { return _styles.Count; }
        }

        public Style this[string name]
        {
            get
            {
                if (name == null)
                    return null;
                return _styles.Find(style => string.Equals(style.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public Style Add(StyleType type, string name)
        {
            if (this[name] != null)
                throw new ArgumentException("A style with this name already exists: " + name);
            Style style = new Style(this, type, name);
            _styles.Add(style);
            return style;
        }

        internal void Remove(Style style)
        {
            _styles.Remove(style);
        }

        public IEnumerator<Style> GetEnumerator()
        {
            return _styles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
