using Aspose.Words;

namespace AutoBidTool.Valtato
{
    internal sealed partial class ValtatoTemplateRenderer
    {
        /// <summary>Drops a paragraph whose placeholder had nothing to show; a table cell keeps one empty paragraph (a cell must hold one).</summary>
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
