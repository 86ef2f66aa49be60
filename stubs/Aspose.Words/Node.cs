// Stand-in for Aspose.Words.Node: one node of the document tree the stand-in reads from and writes to DOCX.
namespace Aspose.Words
{
    public abstract partial class Node
    {
        protected Node(Document document)
        {
            Document = document;
        }

        public Document Document { get; internal set; }

        public CompositeNode ParentNode { get; internal set; }

        public abstract NodeType NodeType { get; }
    }
}
