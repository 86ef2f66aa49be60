// Stand-in for Aspose.Words: the TableAlignment values the template JSON names.
namespace Aspose.Words.Tables
{
    public enum TableAlignment
    {
        Left,
        Center,
        Right
    }
}
