// Stand-in for Aspose.Words: the SectionLayoutMode values the template JSON names.
namespace Aspose.Words
{
    public enum SectionLayoutMode
    {
        Default,
        Grid,
        LineGrid,
        SnapToChars
    }
}
