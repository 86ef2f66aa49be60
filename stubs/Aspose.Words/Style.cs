// Stand-in for Aspose.Words.Style: a named style with its base style, font and paragraph format.
namespace Aspose.Words
{
    public class Style
    {
        private readonly StyleCollection _styles;

        internal Style(StyleCollection styles, StyleType type, string name)
        {
            _styles = styles;
            Type = type;
            Name = name;
            Font = new Font(() =>
            {
                Style baseStyle = BaseStyleName == null ? null : _styles[BaseStyleName];
                return baseStyle == null ? _styles.Document.DefaultFont : baseStyle.Font;
            });
            ParagraphFormat = new ParagraphFormat(() =>
            {
                Style baseStyle = BaseStyleName == null ? null : _styles[BaseStyleName];
                return baseStyle == null ? null : baseStyle.ParagraphFormat;
            });
        }

        public string Name { get; private set; }

        public StyleType Type { get; private set; }

        public string BaseStyleName { get; set; }

        public Font Font { get; private set; }

        public ParagraphFormat ParagraphFormat { get; private set; }

        internal string StyleId { get; set; }
    }
}
