using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;

namespace AutoBidTool.Norravik
{
    /// <summary>DOCX to PDF through the document engine (Aspose.Words), with checks that the result is a readable PDF.</summary>
    internal sealed class NorravikPdfConverter
    {
        private readonly string _baseDir;

        public NorravikPdfConverter(string baseDir)
        {
            _baseDir = baseDir;
        }

        public void Convert(string docxPath, string pdfPath)
        {
            if (string.IsNullOrWhiteSpace(docxPath) || !File.Exists(docxPath))
                throw new NorravikBidException("convert", "YH_PDF_CONVERT_FAILED", "待转换的DOCX不存在：" + docxPath);
            try
            {
                if (File.Exists(pdfPath)) File.Delete(pdfPath);
                new Aspose.Words.Document(docxPath).Save(pdfPath, Aspose.Words.SaveFormat.Pdf);
            }
            catch (Exception ex) { throw new NorravikBidException("convert", "YH_PDF_CONVERT_FAILED", "DOCX转换PDF失败：" + ex.Message, ex); }
            ValidateConverted(pdfPath);
        }

        /// <summary>Converts and requires at least one raster image per expected image; a missing image retries once with the fallback DOCX.</summary>
        public void ConvertWithExpectedImages(string docxPath, string pdfPath, IList<string> expectedImageNames, Func<string> fallback)
        {
            int expected = expectedImageNames == null ? 0 : expectedImageNames.Count;
            Convert(docxPath, pdfPath);
            if (CountImages(pdfPath) >= expected) return;
            NorravikLogger.Warn("Converted PDF lacks expected images; retrying with normalized images. expected=" + expected);
            string normalized = fallback == null ? null : fallback();
            if (!string.IsNullOrWhiteSpace(normalized))
            {
                Convert(normalized, pdfPath);
                if (CountImages(pdfPath) >= expected) return;
            }
            throw new NorravikBidException("convert", "YH_PDF_EXPECTED_IMAGE_MISSING", "转换后的PDF缺少材料图片：" + string.Join("、", expectedImageNames));
        }

        internal static void ValidateConverted(string path)
        {
            Validate(path);
        }

        /// <summary>A PDF header and at least one page that iText can read.</summary>
        internal static void Validate(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || new FileInfo(path).Length < 100)
                throw new NorravikBidException("convert", "YH_PDF_INVALID", "PDF不存在或为空：" + path);
            byte[] header = new byte[5];
            using (FileStream stream = File.OpenRead(path)) stream.Read(header, 0, header.Length);
            if (!string.Equals(Encoding.ASCII.GetString(header), "%PDF-", StringComparison.Ordinal))
                throw new NorravikBidException("convert", "YH_PDF_INVALID", "文件缺少PDF头：" + path);
            try
            {
                using (var reader = new PdfReader(path))
                    if (reader.NumberOfPages < 1) throw new NorravikBidException("convert", "YH_PDF_INVALID", "PDF没有页面：" + path);
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex) { throw new NorravikBidException("convert", "YH_PDF_INVALID", "PDF无法读取：" + path, ex); }
        }

        private static int CountImages(string path)
        {
            int count = 0;
            using (var reader = new PdfReader(path))
                for (int page = 1; page <= reader.NumberOfPages; page++)
                    count += CountImages(reader.GetPageN(page).GetAsDict(PdfName.Resources), 0);
            return count;
        }

        private static int CountImages(PdfDictionary resources, int depth)
        {
            if (resources == null || depth > 8) return 0;
            PdfDictionary objects = resources.GetAsDict(PdfName.Xobject);
            if (objects == null) return 0;
            int count = 0;
            foreach (PdfName name in objects.Keys)
            {
                var value = PdfReader.GetPdfObject(objects.Get(name)) as PdfDictionary;
                if (value == null) continue;
                PdfName subtype = value.GetAsName(PdfName.Subtype);
                if (PdfName.Image.Equals(subtype)) count++;
                else if (PdfName.Form.Equals(subtype)) count += CountImages(value.GetAsDict(PdfName.Resources), depth + 1);
            }
            return count;
        }
    }
}
