// Stand-in for Aspose.Words.Drawing.Shape: an inline picture (image bytes and its size in points),
// read from and written to DOCX as a DrawingML inline picture.
namespace Aspose.Words.Drawing
{
    public class Shape : Node
    {
        public Shape(Document document) : base(document)
        {
            ImageData = new ImageData(this);
            WrapType = WrapType.Inline;
        }

        public override NodeType NodeType
        {
            get { return NodeType.Shape; }
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public WrapType WrapType { get; set; }

        public ImageData ImageData { get; private set; }

        public bool HasImage
        {
            get { return ImageData.HasImage; }
        }
    }
}
