// Stand-in for Aspose.Words: the SectionStart values the template JSON names.
namespace Aspose.Words
{
    public enum SectionStart
    {
        Continuous,
        NewColumn,
        NewPage,
        EvenPage,
        OddPage
    }
}
