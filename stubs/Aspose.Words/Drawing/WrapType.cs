// Stand-in for Aspose.Words.Drawing.WrapType.
namespace Aspose.Words.Drawing
{
    public enum WrapType
    {
        None,
        Inline,
        TopBottom,
        Square,
        Tight,
        Through
    }
}
