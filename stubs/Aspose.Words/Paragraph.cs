// Stand-in for Aspose.Words.Paragraph: paragraph format, paragraph-mark font and runs.
namespace Aspose.Words
{
    public class Paragraph : CompositeNode
    {
        public Paragraph(Document document) : base(document)
        {
            ParagraphFormat = new ParagraphFormat(() =>
            {
                Style style = Document == null ? null : Document.Styles[ParagraphFormat.StyleName];
                return style == null ? null : style.ParagraphFormat;
            });
            ParagraphBreakFont = new Font(StyleFont);
        }

        public override NodeType NodeType
        {
            get { return NodeType.Paragraph; }
        }

        public ParagraphFormat ParagraphFormat { get; private set; }

        public Font ParagraphBreakFont { get; private set; }

        public RunCollection Runs
        {
            get { return new RunCollection(() => ChildrenOf<Run>()); }
        }

        internal Font StyleFont()
        {
            Style style = Document == null ? null : Document.Styles[ParagraphFormat.StyleName];
            return style == null ? (Document == null ? null : Document.DefaultFont) : style.Font;
        }
    }
}
