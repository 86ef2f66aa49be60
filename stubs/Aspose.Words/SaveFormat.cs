// Stand-in for Aspose.Words: the SaveFormat values the template JSON names.
namespace Aspose.Words
{
    public enum SaveFormat
    {
        Unknown,
        Docx,
        Pdf
    }
}
