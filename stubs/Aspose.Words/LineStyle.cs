// Stand-in for Aspose.Words: the LineStyle values the template JSON names.
namespace Aspose.Words
{
    public enum LineStyle
    {
        None,
        Single,
        Thick,
        Double,
        Hairline,
        Dot,
        DashLargeGap,
        DotDash,
        DotDotDash,
        Triple,
        Wave,
        DoubleWave,
        DashSmallGap,
        Outset,
        Inset
    }
}
