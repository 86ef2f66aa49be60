using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PMSPDFHelperByITextSharp
{
    /// <summary>
    /// PDF帮助类(iTextSharp)
    /// </summary>
    public static class PDFHelper
    {
        /// <summary>
        /// 给模板生成的投标函附录PDF每页加水印文字(原文件被替换)
        /// </summary>
        /// <param name="pdfPath">PDF文件</param>
        /// <param name="text">水印文字</param>
        public static void SetHtmlTbhPDFWatermark(string pdfPath, string text)
        {
            byte[] source = File.ReadAllBytes(pdfPath);
            using (var output = new MemoryStream())
            {
                var reader = new PdfReader(source);
                var stamper = new PdfStamper(reader, output);
                var font = BaseFont.CreateFont("STSong-Light", "UniGB-UCS2-H", BaseFont.NOT_EMBEDDED);
                var state = new PdfGState { FillOpacity = 0.3f, StrokeOpacity = 0.3f };
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    Rectangle size = reader.GetPageSizeWithRotation(page);
                    PdfContentByte content = stamper.GetOverContent(page);
                    content.SaveState();
                    content.SetGState(state);
                    content.BeginText();
                    content.SetColorFill(BaseColor.Gray);
                    content.SetFontAndSize(font, 30);
                    content.ShowTextAligned(Element.ALIGN_CENTER, text, size.Width / 2, size.Height / 2, 45);
                    content.EndText();
                    content.RestoreState();
                }
                stamper.Close();
                reader.Close();
                File.WriteAllBytes(pdfPath, output.ToArray());
            }
        }
    }
}
