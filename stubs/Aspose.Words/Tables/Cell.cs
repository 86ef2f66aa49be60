// Stand-in for Aspose.Words.Tables.Cell: cell format and paragraphs.
namespace Aspose.Words.Tables
{
    public class Cell : CompositeNode
    {
        public Cell(Document document) : base(document)
        {
            CellFormat = new CellFormat();
        }

        public override NodeType NodeType
        {
            get { return NodeType.Cell; }
        }

        public CellFormat CellFormat { get; private set; }

        public ParagraphCollection Paragraphs
        {
            get { return new ParagraphCollection(() => ChildrenOf<Paragraph>()); }
        }
    }
}
