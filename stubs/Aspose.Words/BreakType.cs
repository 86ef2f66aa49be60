// Stand-in for Aspose.Words.BreakType: the breaks DocumentBuilder.InsertBreak writes.
namespace Aspose.Words
{
    public enum BreakType
    {
        ParagraphBreak,
        PageBreak,
        ColumnBreak,
        SectionBreakContinuous,
        SectionBreakNewColumn,
        SectionBreakNewPage,
        SectionBreakEvenPage,
        SectionBreakOddPage,
        LineBreak
    }
}
