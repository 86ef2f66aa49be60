using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace AutoBid.Tests
{
    public class PdfWatermarkTests
    {
        [Fact]
        public void P1_watermark_is_stamped_on_every_page()
        {
            string pdf = Path.Combine(TestPaths.NewTempDir("pdf-watermark"), "投标函附录.pdf");
            using (var stream = new FileStream(pdf, FileMode.Create))
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("page 1"));
                document.NewPage();
                document.Add(new Paragraph("page 2"));
                document.Close();
            }

            PMSPDFHelperByITextSharp.PDFHelper.SetHtmlTbhPDFWatermark(pdf, "本页由投标工具模板生成");

            var reader = new PdfReader(pdf);
            Assert.Equal(2, reader.NumberOfPages);
            for (int page = 1; page <= 2; page++)
            {
                var fonts = reader.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
                bool cjk = false;
                foreach (PdfName name in fonts.Keys)
                    cjk |= fonts.GetAsDict(name).GetAsName(PdfName.Basefont).ToString().Contains("STSong-Light");
                Assert.True(cjk, "page " + page + " has no watermark font");
            }
            reader.Close();
        }
    }
}
