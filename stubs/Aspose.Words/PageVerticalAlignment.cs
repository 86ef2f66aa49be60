// Stand-in for Aspose.Words: the PageVerticalAlignment values the template JSON names.
namespace Aspose.Words
{
    public enum PageVerticalAlignment
    {
        Bottom,
        Center,
        Justify,
        Top
    }
}
