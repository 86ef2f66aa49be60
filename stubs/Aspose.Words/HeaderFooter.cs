// Stand-in for Aspose.Words.HeaderFooter: a header or footer a read section refers to (counted, not kept).
namespace Aspose.Words
{
    public class HeaderFooter : CompositeNode
    {
        public HeaderFooter(Document document) : base(document)
        {
        }

        public override NodeType NodeType
        {
            get { return NodeType.HeaderFooter; }
        }
    }
}
