// Stand-in for Aspose.Words: the PreferredWidthType values the template JSON names.
namespace Aspose.Words.Tables
{
    public enum PreferredWidthType
    {
        Auto,
        Percent,
        Points
    }
}
