// Stand-in for Aspose.Words.Run: a piece of text with one font.
namespace Aspose.Words
{
    public class Run : Node
    {
        public Run(Document document, string text) : base(document)
        {
            Text = text;
            Font = new Font(() =>
            {
                Paragraph paragraph = ParentNode as Paragraph;
                return paragraph != null ? paragraph.StyleFont() : (Document == null ? null : Document.DefaultFont);
            });
        }

        public Run(Document document) : this(document, string.Empty)
        {
        }

        public override NodeType NodeType
        {
            get { return NodeType.Run; }
        }

        public string Text { get; set; }

        public Font Font { get; private set; }
    }
}
