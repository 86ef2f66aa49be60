// Stand-in for Aspose.Words: the LineSpacingRule values the template JSON names.
namespace Aspose.Words
{
    public enum LineSpacingRule
    {
        AtLeast,
        Exactly,
        Multiple
    }
}
