// Stand-in for Aspose.Words.Border: one border line (width and distance in points).
using System.Drawing;

namespace Aspose.Words
{
    public class Border
    {
        internal Border()
        {
            ClearFormatting();
        }

        public LineStyle LineStyle { get; set; }

        public double LineWidth { get; set; }

        public Color Color { get; set; }

        public double DistanceFromText { get; set; }

        public bool Shadow { get; set; }

        public void ClearFormatting()
        {
            LineStyle = LineStyle.None;
            LineWidth = 0;
            Color = Color.Empty;
            DistanceFromText = 0;
            Shadow = false;
        }
    }
}
