using Aspose.Words;

namespace AutoBidTool.Selsarix
{
    internal sealed partial class SelsarixDocumentGenerator
    {
        /// <summary>
        /// Removes a paragraph whose placeholders all came out empty. A table cell keeps one empty paragraph, as a
        /// cell must; its row goes later when the whole row is empty (CleanupEmptyRows).
        /// </summary>
        private static void RemoveEmptyPlaceholderContainer(Paragraph paragraph)
        {
            CompositeNode parent = paragraph.ParentNode;
            if (parent == null) return;
            paragraph.Remove();
            if (parent.NodeType == NodeType.Cell && parent.GetChildNodes(NodeType.Paragraph, false).Count == 0)
                parent.AppendChild(new Paragraph(paragraph.Document));
        }
    }
}
