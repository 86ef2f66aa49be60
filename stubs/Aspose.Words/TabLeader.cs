// Stand-in for Aspose.Words: the TabLeader values the template JSON names.
namespace Aspose.Words
{
    public enum TabLeader
    {
        None,
        Dots,
        Dashes,
        Line,
        Heavy,
        MiddleDot
    }
}
