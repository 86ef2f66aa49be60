// Stand-in for Aspose.Words.Tables.Table: table properties, table borders and rows.
using System.Drawing;
using System.Linq;

namespace Aspose.Words.Tables
{
    public class Table : CompositeNode
    {
        internal readonly BorderCollection Borders = new BorderCollection();

        public Table(Document document) : base(document)
        {
            StyleName = "Normal Table";
            AllowAutoFit = true;
            PreferredWidth = PreferredWidth.Auto;
        }

        public override NodeType NodeType
        {
            get { return NodeType.Table; }
        }

        public string StyleName { get; set; }
        public TableAlignment Alignment { get; set; }
        public bool AllowAutoFit { get; set; }
        public PreferredWidth PreferredWidth { get; set; }
        public double LeftIndent { get; set; }
        public double CellSpacing { get; set; }

        public RowCollection Rows
        {
            get { return new RowCollection(() => ChildrenOf<Row>()); }
        }

        public Row FirstRow
        {
            get { return ChildrenOf<Row>().FirstOrDefault(); }
        }

        public void ClearBorders()
        {
            Borders.Items.Clear();
        }

        public void SetBorder(BorderType borderType, LineStyle lineStyle, double lineWidth, Color color, bool isOverrideCellBorders)
        {
            Border border = Borders[borderType];
            border.LineStyle = lineStyle;
            border.LineWidth = lineWidth;
            border.Color = color;
            if (isOverrideCellBorders)
            {
                foreach (Row row in ChildrenOf<Row>())
                    foreach (Cell cell in row.ChildrenOf<Cell>())
                        cell.CellFormat.Borders.Items.Remove(borderType);
            }
        }
    }
}
