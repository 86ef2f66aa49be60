// Stand-in for Aspose.Words.Drawing.ImageData: the picture bytes of a shape.
using System.IO;

namespace Aspose.Words.Drawing
{
    public class ImageData
    {
        private readonly Shape _shape;

        internal ImageData(Shape shape)
        {
            _shape = shape;
        }

        public byte[] ImageBytes { get; private set; }

        public bool HasImage
        {
            get { return ImageBytes != null && ImageBytes.Length > 0; }
        }

        public void SetImage(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                SetImage(copy.ToArray());
            }
        }

        public void SetImage(string fileName)
        {
            SetImage(File.ReadAllBytes(fileName));
        }

        internal void SetImage(byte[] bytes)
        {
            ImageBytes = bytes;
            _shape.MarkEdited();
        }

        /// <summary>Bytes read with the document (no edit).</summary>
        internal void Assign(byte[] bytes)
        {
            ImageBytes = bytes;
        }
    }
}
