// Stand-in for the Timevale PlugIn.PDF ActiveX control {EAFFB28E-...} the Norravik COM host uses for watermarks:
// OpenFile, AddFileWM (text watermark on every page) and SavePdfFile.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace TGPDFSignSharp
{
    [ComVisible(true)]
    [Guid("EAFFB28E-B6AD-4657-904D-51CD7941A3A4")]
    public sealed class PdfPlugIn
    {
        private string _path;
        private byte[] _pending;

        public int OpenFile(string path)
        {
            if (!File.Exists(path)) return 1;
            _path = path;
            _pending = null;
            return 0;
        }

        public int AddFileWM(string path, string info)
        {
            if (_path == null || !string.Equals(Path.GetFullPath(path), Path.GetFullPath(_path), StringComparison.Ordinal)) return 1;
            var document = new XmlDocument();
            try { document.LoadXml(info); } catch { return 2; }
            string content = Node(document, "content");
            float x = float.Parse(Node(document, "posX"), CultureInfo.InvariantCulture), y = float.Parse(Node(document, "posY"), CultureInfo.InvariantCulture);
            float size = float.Parse(Node(document, "fontSize"), CultureInfo.InvariantCulture);
            BaseFont font;
            try { font = BaseFont.CreateFont("STSong-Light", "UniGB-UCS2-H", BaseFont.NOT_EMBEDDED); }
            catch { font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false); }
            var reader = new PdfReader(File.ReadAllBytes(_path));
            using (var output = new MemoryStream())
            {
                var stamper = new PdfStamper(reader, output);
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    PdfContentByte canvas = stamper.GetOverContent(page);
                    canvas.SaveState();
                    var state = new PdfGState { FillOpacity = 0.3f };
                    canvas.SetGState(state);
                    canvas.BeginText();
                    canvas.SetFontAndSize(font, size);
                    canvas.SetRgbColorFill(int.Parse(Node(document, "red"), CultureInfo.InvariantCulture), int.Parse(Node(document, "green"), CultureInfo.InvariantCulture), int.Parse(Node(document, "blue"), CultureInfo.InvariantCulture));
                    canvas.ShowTextAligned(Element.ALIGN_LEFT, content, x, reader.GetPageSize(page).Height / 2 + y, 45f);
                    canvas.EndText();
                    canvas.RestoreState();
                }
                stamper.Close();
                _pending = output.ToArray();
            }
            return 0;
        }

        public int SavePdfFile()
        {
            if (_pending == null) return 1;
            File.WriteAllBytes(_path, _pending);
            _pending = null;
            return 0;
        }

        private static string Node(XmlDocument document, string name)
        {
            XmlNode node = document.SelectSingleNode("/waterMark/" + name);
            return node == null ? "0" : node.InnerText;
        }
    }
}
