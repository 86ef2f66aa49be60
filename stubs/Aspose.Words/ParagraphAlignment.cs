// Stand-in for Aspose.Words: the ParagraphAlignment values the template JSON names.
namespace Aspose.Words
{
    public enum ParagraphAlignment
    {
        Left,
        Center,
        Right,
        Justify,
        Distributed,
        ArabicMediumKashida,
        ArabicHighKashida,
        ArabicLowKashida,
        ThaiDistributed
    }
}
