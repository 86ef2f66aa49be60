// Stand-in part of Aspose.Words: inline pictures (Drawing.Shape) read from and written to DOCX as DrawingML
// inline pictures with their image parts.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Aspose.Words.Drawing;
using DocumentFormat.OpenXml.Packaging;
using static Aspose.Words.WordNames;

namespace Aspose.Words
{
    internal static class DrawingNames
    {
        internal static readonly XNamespace Wp = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
        internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        internal static readonly XNamespace Pic = "http://schemas.openxmlformats.org/drawingml/2006/picture";
        internal static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        internal const double EmuPerPoint = 12700d;
    }

    internal sealed partial class DocxWriter
    {
        private MainDocumentPart _main;
        private int _drawingId;

        private XElement BuildDrawing(Node node)
        {
            Shape shape = node as Shape;
            if (shape == null || !shape.HasImage || _main == null)
                return null;
            byte[] bytes = shape.ImageData.ImageBytes;
            ImagePart part = _main.AddImagePart(ImageContentType(bytes));
            using (MemoryStream data = new MemoryStream(bytes, false))
                part.FeedData(data);
            string id = _main.GetIdOfPart(part);
            int number = ++_drawingId;
            string cx = Math.Round(shape.Width * DrawingNames.EmuPerPoint).ToString(CultureInfo.InvariantCulture);
            string cy = Math.Round(shape.Height * DrawingNames.EmuPerPoint).ToString(CultureInfo.InvariantCulture);
            XNamespace wp = DrawingNames.Wp, a = DrawingNames.A, pic = DrawingNames.Pic, r = DrawingNames.R;
            return new XElement(W + "r",
                new XElement(W + "drawing",
                    new XElement(wp + "inline", new XAttribute("distT", 0), new XAttribute("distB", 0), new XAttribute("distL", 0), new XAttribute("distR", 0),
                        new XElement(wp + "extent", new XAttribute("cx", cx), new XAttribute("cy", cy)),
                        new XElement(wp + "docPr", new XAttribute("id", number), new XAttribute("name", "Picture " + number)),
                        new XElement(a + "graphic",
                            new XElement(a + "graphicData", new XAttribute("uri", pic.NamespaceName),
                                new XElement(pic + "pic",
                                    new XElement(pic + "nvPicPr",
                                        new XElement(pic + "cNvPr", new XAttribute("id", number), new XAttribute("name", "image" + number)),
                                        new XElement(pic + "cNvPicPr")),
                                    new XElement(pic + "blipFill",
                                        new XElement(a + "blip", new XAttribute(r + "embed", id)),
                                        new XElement(a + "stretch", new XElement(a + "fillRect"))),
                                    new XElement(pic + "spPr",
                                        new XElement(a + "xfrm",
                                            new XElement(a + "off", new XAttribute("x", 0), new XAttribute("y", 0)),
                                            new XElement(a + "ext", new XAttribute("cx", cx), new XAttribute("cy", cy))),
                                        new XElement(a + "prstGeom", new XAttribute("prst", "rect"), new XElement(a + "avLst")))))))));
        }

        private static string ImageContentType(byte[] bytes)
        {
            if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G') return "image/png";
            if (bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8) return "image/jpeg";
            if (bytes.Length > 2 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F') return "image/gif";
            if (bytes.Length > 1 && bytes[0] == 'B' && bytes[1] == 'M') return "image/bmp";
            return "image/png";
        }
    }

    internal sealed partial class DocxReader
    {
        private MainDocumentPart _main;

        /// <summary>An inline or anchored DrawingML picture as a Shape with its bytes and size; anything else stays a placeholder node.</summary>
        private Node ReadDrawing(XElement element)
        {
            XElement blip = element.Descendants(DrawingNames.A + "blip").FirstOrDefault();
            string id = blip == null ? null : (string)blip.Attribute(DrawingNames.R + "embed");
            XElement extent = element.Descendants(DrawingNames.Wp + "extent").FirstOrDefault();
            if (id == null || extent == null || _main == null)
                return null;
            ImagePart part;
            try { part = _main.GetPartById(id) as ImagePart; }
            catch (ArgumentOutOfRangeException) { return null; }
            if (part == null)
                return null;
            Shape shape = new Shape(_document);
            shape.Width = ParseNumber((string)extent.Attribute("cx")) / DrawingNames.EmuPerPoint;
            shape.Height = ParseNumber((string)extent.Attribute("cy")) / DrawingNames.EmuPerPoint;
            shape.WrapType = element.Descendants(DrawingNames.Wp + "anchor").Any() ? WrapType.Square : WrapType.Inline;
            using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                shape.ImageData.Assign(copy.ToArray());
            }
            return shape;
        }
    }
}
