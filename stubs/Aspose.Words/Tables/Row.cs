// Stand-in for Aspose.Words.Tables.Row: row format and cells.
namespace Aspose.Words.Tables
{
    public class Row : CompositeNode
    {
        public Row(Document document) : base(document)
        {
            RowFormat = new RowFormat(this);
        }

        public override NodeType NodeType
        {
            get { return NodeType.Row; }
        }

        public RowFormat RowFormat { get; private set; }

        public CellCollection Cells
        {
            get { return new CellCollection(() => ChildrenOf<Cell>()); }
        }
    }
}
