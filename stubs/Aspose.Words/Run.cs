// Stand-in for Aspose.Words.Run: a piece of text with one font.
namespace Aspose.Words
{
    public class Run : Node
    {
        public Run(Document document, string text) : base(document)
        {
            _text = text;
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

        private string _text;

        /// <summary>Setting the text of a read document's run marks the document as edited (saved from the model).</summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Document != null) Document.Modified = true;
            }
        }

        public Font Font { get; private set; }
    }
}
