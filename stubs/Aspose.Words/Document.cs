// Stand-in for Aspose.Words.Document: the document tree with its styles, settings and properties.
// A document read from a file or stream is saved from its own package (edits to its model are not
// written back unless the document was edited through the editing members); a document built in code is written from the model. PDF goes through LibreOffice.
using System;
using System.IO;
using Aspose.Words.Properties;
using Aspose.Words.Settings;

namespace Aspose.Words
{
    public partial class Document : CompositeNode
    {
        private readonly byte[] _package;

        public Document() : base(null)
        {
            Init();
            Section section = new Section(this);
            AppendChild(section);
            Body body = new Body(this);
            section.AppendChild(body);
            body.AppendChild(new Paragraph(this));
        }

        public Document(Stream stream) : base(null)
        {
            Init();
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _package = copy.ToArray();
            }
            using (MemoryStream input = new MemoryStream(_package, false))
                DocxReader.Read(this, input);
        }

        public Document(string fileName) : this(OpenRead(fileName))
        {
        }

        private static Stream OpenRead(string fileName)
        {
            return new MemoryStream(File.ReadAllBytes(fileName), false);
        }

        private void Init()
        {
            Document = this;
            DefaultTabStop = 36;
            DefaultFont = new Font(null);
            CompatibilityOptions = new CompatibilityOptions();
            Styles = new StyleCollection(this);
            BuiltInDocumentProperties = new BuiltInDocumentProperties();
            CustomDocumentProperties = new CustomDocumentProperties();
        }

        public override NodeType NodeType
        {
            get { return NodeType.Document; }
        }

        public double DefaultTabStop { get; set; }

        public CompatibilityOptions CompatibilityOptions { get; private set; }

        public StyleCollection Styles { get; private set; }

        public SectionCollection Sections
        {
            get { return new SectionCollection(() => ChildrenOf<Section>()); }
        }

        public BuiltInDocumentProperties BuiltInDocumentProperties { get; private set; }

        public CustomDocumentProperties CustomDocumentProperties { get; private set; }

        internal Font DefaultFont { get; private set; }

        public void Save(string fileName)
        {
            Save(fileName, string.Equals(Path.GetExtension(fileName), ".pdf", StringComparison.OrdinalIgnoreCase) ? SaveFormat.Pdf : SaveFormat.Docx);
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            byte[] docx = ToDocx();
            if (saveFormat == SaveFormat.Pdf)
            {
                PdfConverter.Convert(docx, fileName);
                return;
            }
            if (saveFormat != SaveFormat.Docx)
                throw new NotSupportedException("Save format not supported: " + saveFormat);
            File.WriteAllBytes(fileName, docx);
        }

        private byte[] ToDocx()
        {
            if (_package != null && !Modified)
                return _package;
            using (MemoryStream output = new MemoryStream())
            {
                DocxWriter.Write(this, output);
                return output.ToArray();
            }
        }
    }
}
