using System;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;

namespace AutoBidTool.Selsarix
{
    /// <summary>DOCX to PDF through the document engine (Aspose.Words), and the check that a file is a readable PDF.</summary>
    internal sealed class SelsarixPdfConverter
    {
        internal void Convert(string docxPath, string pdfPath)
        {
            if (string.IsNullOrWhiteSpace(docxPath) || !File.Exists(docxPath))
                throw new SelsarixException("convert", "LP_PDF_CONVERT_FAILED", "临平待转换的 DOCX 不存在。");
            try
            {
                if (File.Exists(pdfPath)) File.Delete(pdfPath);
                new Aspose.Words.Document(docxPath).Save(pdfPath, Aspose.Words.SaveFormat.Pdf);
            }
            catch (Exception ex) { throw new SelsarixException("convert", "LP_PDF_CONVERT_FAILED", "临平 DOCX 转换 PDF 失败：" + Path.GetFileName(docxPath) + "。", ex); }
            ValidatePdf(pdfPath);
        }

        /// <summary>A PDF header and at least one page iText can read.</summary>
        internal static void ValidatePdf(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || new FileInfo(path).Length < 100)
                throw new SelsarixException("convert", "LP_PDF_INVALID", "临平 PDF 不存在或为空：" + Path.GetFileName(path ?? "") + "。");
            byte[] header = new byte[5];
            using (FileStream stream = File.OpenRead(path)) stream.Read(header, 0, header.Length);
            if (!string.Equals(Encoding.ASCII.GetString(header), "%PDF-", StringComparison.Ordinal))
                throw new SelsarixException("convert", "LP_PDF_INVALID", "临平文件缺少 PDF 头：" + Path.GetFileName(path) + "。");
            try
            {
                using (var reader = new PdfReader(path))
                    if (reader.NumberOfPages < 1) throw new SelsarixException("convert", "LP_PDF_INVALID", "临平 PDF 没有页面：" + Path.GetFileName(path) + "。");
            }
            catch (SelsarixException) { throw; }
            catch (Exception ex) { throw new SelsarixException("convert", "LP_PDF_INVALID", "临平 PDF 无法读取：" + Path.GetFileName(path) + "。", ex); }
        }
    }
}
