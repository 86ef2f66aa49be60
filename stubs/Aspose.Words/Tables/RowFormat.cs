// Stand-in for Aspose.Words.Tables.RowFormat: row height and flags; its borders are the table's.
namespace Aspose.Words.Tables
{
    public class RowFormat
    {
        private readonly Row _row;
        private readonly BorderCollection _detached = new BorderCollection();

        internal RowFormat(Row row)
        {
            _row = row;
            HeightRule = HeightRule.Auto;
            AllowBreakAcrossPages = true;
        }

        public double Height { get; set; }
        public HeightRule HeightRule { get; set; }
        public bool AllowBreakAcrossPages { get; set; }
        public bool HeadingFormat { get; set; }

        public BorderCollection Borders
        {
            get
            {
                Table table = _row.ParentNode as Table;
                return table == null ? _detached : table.Borders;
            }
        }
    }
}
