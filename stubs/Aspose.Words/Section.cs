// Stand-in for Aspose.Words.Section: page setup, body and the headers/footers a section refers to.
using System.Linq;

namespace Aspose.Words
{
    public class Section : CompositeNode
    {
        public Section(Document document) : base(document)
        {
            PageSetup = new PageSetup();
        }

        public override NodeType NodeType
        {
            get { return NodeType.Section; }
        }

        public PageSetup PageSetup { get; private set; }

        public Body Body
        {
            get { return ChildrenOf<Body>().FirstOrDefault(); }
        }

        public HeaderFooterCollection HeadersFooters
        {
            get { return new HeaderFooterCollection(() => ChildrenOf<HeaderFooter>()); }
        }
    }
}
