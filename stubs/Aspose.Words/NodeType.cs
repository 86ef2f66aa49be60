// Stand-in for Aspose.Words: the NodeType values the template JSON names.
namespace Aspose.Words
{
    public enum NodeType
    {
        Any,
        Document,
        Section,
        Body,
        HeaderFooter,
        Table,
        Row,
        Cell,
        Paragraph,
        Run,
        BookmarkStart,
        BookmarkEnd,
        FieldStart,
        Shape,
        StructuredDocumentTag,
        Comment,
        Footnote,
        SmartTag
    }
}
