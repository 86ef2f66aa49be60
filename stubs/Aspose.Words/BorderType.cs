// Stand-in for Aspose.Words: the BorderType values the template JSON names.
namespace Aspose.Words
{
    public enum BorderType
    {
        None,
        Bottom,
        Left,
        Right,
        Top,
        Horizontal,
        Vertical,
        DiagonalDown,
        DiagonalUp
    }
}
