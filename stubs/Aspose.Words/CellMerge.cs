// Stand-in for Aspose.Words: the CellMerge values the template JSON names.
namespace Aspose.Words.Tables
{
    public enum CellMerge
    {
        None,
        First,
        Previous
    }
}
