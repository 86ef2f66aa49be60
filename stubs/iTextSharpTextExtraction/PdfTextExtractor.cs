// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.PdfTextExtractor (the served iTextSharp.LGPLv2.Core has no
// text extraction): the page text of the reader's PDF, read by PdfPig.
using System;
using iTextSharp.text.pdf;

namespace iTextSharp.text.pdf.parser
{
    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            RandomAccessFileOrArray file = reader.SafeFile;
            file.ReOpen();
            byte[] bytes = new byte[file.Length];
            file.Seek(0);
            file.ReadFully(bytes);
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(bytes))
                return document.GetPage(pageNumber).Text;
        }
    }
}
