/*
 * Declares an internal enum whose two values distinguish Paragraph from Table.
 */
namespace AutoBidBrareliaCli
{

    internal enum TemplateBlockType
    {
        Paragraph,
        Table
    }
}
