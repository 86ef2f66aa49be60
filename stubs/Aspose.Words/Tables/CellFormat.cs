// Stand-in for Aspose.Words.Tables.CellFormat: width, alignment, merge, padding and borders of a cell.
namespace Aspose.Words.Tables
{
    public class CellFormat
    {
        internal CellFormat()
        {
            PreferredWidth = PreferredWidth.Auto;
            LeftPadding = 5.4;
            RightPadding = 5.4;
            Borders = new BorderCollection();
        }

        public double Width { get; set; }
        public PreferredWidth PreferredWidth { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
        public CellMerge HorizontalMerge { get; set; }
        public CellMerge VerticalMerge { get; set; }
        public double LeftPadding { get; set; }
        public double RightPadding { get; set; }
        public double TopPadding { get; set; }
        public double BottomPadding { get; set; }
        public BorderCollection Borders { get; private set; }
    }
}
