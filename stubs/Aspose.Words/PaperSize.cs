// Stand-in for Aspose.Words.PaperSize: the named paper sizes the callers set on PageSetup.
namespace Aspose.Words
{
    public enum PaperSize
    {
        A3 = 0,
        A4 = 1,
        A5 = 2,
        Letter = 6,
        Custom = 16
    }
}
