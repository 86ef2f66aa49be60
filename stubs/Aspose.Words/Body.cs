// Stand-in for Aspose.Words.Body: the main text of a section (paragraphs and tables).
namespace Aspose.Words
{
    public partial class Body : CompositeNode
    {
        public Body(Document document) : base(document)
        {
        }

        public override NodeType NodeType
        {
            get { return NodeType.Body; }
        }
    }
}
