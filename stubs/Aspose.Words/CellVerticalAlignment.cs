// Stand-in for Aspose.Words: the CellVerticalAlignment values the template JSON names.
namespace Aspose.Words.Tables
{
    public enum CellVerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
