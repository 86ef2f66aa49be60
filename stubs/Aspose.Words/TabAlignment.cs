// Stand-in for Aspose.Words: the TabAlignment values the template JSON names.
namespace Aspose.Words
{
    public enum TabAlignment
    {
        Left,
        Center,
        Right,
        Decimal,
        Bar,
        List,
        Clear
    }
}
