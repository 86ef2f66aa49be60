// Stand-in for Aspose.Words.TabStop: one tab stop (position in points).
namespace Aspose.Words
{
    public class TabStop
    {
        internal TabStop(double position, TabAlignment alignment, TabLeader leader)
        {
            Position = position;
            Alignment = alignment;
            Leader = leader;
        }

        public double Position { get; private set; }

        public TabAlignment Alignment { get; private set; }

        public TabLeader Leader { get; private set; }
    }
}
