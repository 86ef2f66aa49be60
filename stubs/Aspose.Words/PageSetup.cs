// Stand-in for Aspose.Words.PageSetup: page size, margins and grid of a section (lengths in points).
namespace Aspose.Words
{
    public class PageSetup
    {
        internal PageSetup()
        {
            PageWidth = 595.3;
            PageHeight = 841.9;
            TopMargin = 72;
            BottomMargin = 72;
            LeftMargin = 90;
            RightMargin = 90;
            HeaderDistance = 42.55;
            FooterDistance = 49.6;
            SectionStart = SectionStart.NewPage;
            VerticalAlignment = PageVerticalAlignment.Top;
            CharactersPerLine = 1;
            LinesPerPage = 1;
            PageStartingNumber = 1;
        }

        public Orientation Orientation { get; set; }
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
        public double TopMargin { get; set; }
        public double RightMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double HeaderDistance { get; set; }
        public double FooterDistance { get; set; }
        public double Gutter { get; set; }
        public SectionStart SectionStart { get; set; }
        /// <summary>A named paper size sets the page width and height (portrait).</summary>
        public PaperSize PaperSize
        {
            get { return _paperSize; }
            set { _paperSize = value; if (value == PaperSize.A4) { PageWidth = 595.3; PageHeight = 841.9; } else if (value == PaperSize.Letter) { PageWidth = 612; PageHeight = 792; } }
        }
        private PaperSize _paperSize = PaperSize.A4;
        public SectionLayoutMode LayoutMode { get; set; }
        public int CharactersPerLine { get; set; }
        public int LinesPerPage { get; set; }
        public PageVerticalAlignment VerticalAlignment { get; set; }
        public bool DifferentFirstPageHeaderFooter { get; set; }
        public bool OddAndEvenPagesHeaderFooter { get; set; }
        public bool RestartPageNumbering { get; set; }
        public int PageStartingNumber { get; set; }
    }
}
