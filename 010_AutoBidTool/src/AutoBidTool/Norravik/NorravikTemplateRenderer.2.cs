using Aspose.Words;

namespace AutoBidTool.Norravik
{
    internal sealed partial class NorravikTemplateRenderer
    {
        /// <summary>
        /// Removes a paragraph whose placeholders all came out empty. A table cell keeps one empty paragraph, as a
        /// cell must; its row is removed later when the whole row is empty.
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
