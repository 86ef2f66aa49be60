/*
 * Defines the two kinds of block a template section can hold: a paragraph or a table.
 */
namespace AutoBidBrareliaTemplateEngine
{
    internal enum TemplateBlockType
    {
        Paragraph,
        Table
    }
}
