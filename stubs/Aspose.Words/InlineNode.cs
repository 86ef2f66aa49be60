// Stand-in part of Aspose.Words: a read node the stand-in keeps only by its kind (bookmarks, fields,
// drawings, content controls, comments, footnotes), so callers can tell such content is there.
namespace Aspose.Words
{
    internal sealed class InlineNode : Node
    {
        private readonly NodeType _nodeType;

        internal InlineNode(Document document, NodeType nodeType) : base(document)
        {
            _nodeType = nodeType;
        }

        public override NodeType NodeType
        {
            get { return _nodeType; }
        }
    }
}
