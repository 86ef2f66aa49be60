// Stand-in for Aspose.Words.Tables.PreferredWidth: auto, points or percent.
namespace Aspose.Words.Tables
{
    public sealed class PreferredWidth
    {
        private PreferredWidth(PreferredWidthType type, double value)
        {
            Type = type;
            Value = value;
        }

        public static readonly PreferredWidth Auto = new PreferredWidth(PreferredWidthType.Auto, 0);

        public PreferredWidthType Type { get; private set; }

        public double Value { get; private set; }

        public static PreferredWidth FromPoints(double points)
        {
            return new PreferredWidth(PreferredWidthType.Points, points);
        }

        public static PreferredWidth FromPercent(double percent)
        {
            return new PreferredWidth(PreferredWidthType.Percent, percent);
        }
    }
}
