// Stand-in for Aspose.Words: the Underline values the template JSON names.
namespace Aspose.Words
{
    public enum Underline
    {
        None,
        Single,
        Words,
        Double,
        Dotted,
        Thick,
        Dash,
        DotDash,
        DotDotDash,
        Wavy,
        DottedHeavy,
        DashHeavy,
        DotDashHeavy,
        DotDotDashHeavy,
        WavyHeavy,
        DashLong,
        WavyDouble,
        DashLongHeavy
    }
}
