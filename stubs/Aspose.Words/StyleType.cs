// Stand-in for Aspose.Words: the StyleType values the template JSON names.
namespace Aspose.Words
{
    public enum StyleType
    {
        Paragraph,
        Character,
        Table,
        List
    }
}
