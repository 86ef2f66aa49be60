// Stand-in for Aspose.Words.DocumentBuilder: a cursor in a paragraph that writes text, breaks, paragraphs and
// inline pictures into the document model.
using System;
using System.IO;
using Aspose.Words.Drawing;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        private readonly Document _document;
        private Paragraph _paragraph;
        private Node _before;

        public DocumentBuilder(Document document)
        {
            _document = document;
            Section section = null;
            foreach (Section item in document.Sections) { section = item; break; }
            if (section == null) throw new InvalidOperationException("The document has no section.");
            foreach (Node node in section.Body.Children)
            {
                _paragraph = node as Paragraph;
                if (_paragraph != null) break;
            }
            if (_paragraph == null) _paragraph = (Paragraph)section.Body.AppendChild(new Paragraph(document));
            _before = _paragraph.FirstChild;
            Font = new Font(() => _paragraph.StyleFont());
        }

        public Document Document
        {
            get { return _document; }
        }

        public Paragraph CurrentParagraph
        {
            get { return _paragraph; }
        }

        /// <summary>Formatting of the text the builder writes next.</summary>
        public Font Font { get; private set; }

        public ParagraphFormat ParagraphFormat
        {
            get { return _paragraph.ParagraphFormat; }
        }

        public Section CurrentSection
        {
            get
            {
                Section section = _paragraph.GetAncestor(NodeType.Section) as Section;
                if (section == null)
                    foreach (Section item in _document.Sections) { section = item; break; }
                return section;
            }
        }

        public PageSetup PageSetup
        {
            get
            {
                Section section = _paragraph.GetAncestor(NodeType.Section) as Section;
                if (section == null)
                    foreach (Section item in _document.Sections) { section = item; break; }
                return section.PageSetup;
            }
        }

        /// <summary>To an inline node (the cursor stands before it) or to the end of a paragraph.</summary>
        public void MoveTo(Node node)
        {
            Paragraph paragraph = node as Paragraph;
            if (paragraph != null)
            {
                _paragraph = paragraph;
                _before = null;
                return;
            }
            paragraph = node.ParentNode as Paragraph;
            if (paragraph == null) throw new ArgumentException("The builder can move only to a paragraph or a node in a paragraph.");
            _paragraph = paragraph;
            _before = node;
        }

        public void Write(string text)
        {
            Run run = new Run(_document, text ?? string.Empty);
            foreach (var value in Font.Values) run.Font.Values[value.Key] = value.Value;
            Insert(run);
        }

        public void Writeln(string text)
        {
            Write(text);
            Writeln();
        }

        /// <summary>Ends the current paragraph: what follows the cursor moves to a new paragraph of the same format.</summary>
        public void Writeln()
        {
            Paragraph next = new Paragraph(_document);
            foreach (var value in _paragraph.ParagraphFormat.Values) next.ParagraphFormat.Values[value.Key] = value.Value;
            next.ParagraphFormat.StyleName = _paragraph.ParagraphFormat.StyleName;
            int index = _before == null ? _paragraph.Children.Count : _paragraph.Children.IndexOf(_before);
            while (_paragraph.Children.Count > index) next.AppendChild(_paragraph.Children[index]);
            _paragraph.ParentNode.InsertAfter(next, _paragraph);
            _paragraph = next;
            _before = next.FirstChild;
        }

        public void InsertBreak(BreakType breakType)
        {
            switch (breakType)
            {
                case BreakType.ParagraphBreak: Writeln(); break;
                case BreakType.PageBreak: Write("\f"); break;
                case BreakType.LineBreak: Write("\v"); break;
                default: throw new NotSupportedException("Break type not supported: " + breakType);
            }
        }

        /// <summary>An inline picture at its own size (pixels at the image's resolution, 96 dpi when it has none).</summary>
        public Shape InsertImage(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            Shape shape = new Shape(_document);
            using (MemoryStream input = new MemoryStream(bytes))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(input))
            {
                double dpiX = image.HorizontalResolution > 1 ? image.HorizontalResolution : 96;
                double dpiY = image.VerticalResolution > 1 ? image.VerticalResolution : 96;
                shape.Width = image.Width * 72d / dpiX;
                shape.Height = image.Height * 72d / dpiY;
            }
            shape.ImageData.SetImage(bytes);
            Insert(shape);
            return shape;
        }

        private void Insert(Node node)
        {
            _paragraph.InsertBefore(node, _before);
        }
    }
}
