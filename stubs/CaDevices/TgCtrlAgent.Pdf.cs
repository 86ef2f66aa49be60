// Part of the local CA agent stand-in: the seal list and the PDF functions (SignPDF, GetPDFSignInfo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CaStandIn
{
    public sealed partial class TgCtrlAgent
    {
        private static IList<object> Seals(TestKey key)
        {
            return new List<object> { Seal(key, "1", key.Company + "企业章"), Seal(key, "2", "法定代表人章") };
        }

        private static IDictionary<string, object> Seal(TestKey key, string type, string name)
        {
            string xml = "<SealInfo><PropertyInfo><type>" + type + "</type><name>" + System.Security.SecurityElement.Escape(name) +
                "</name><certSN>" + key.Serial + "</certSN></PropertyInfo></SealInfo>";
            return new Dictionary<string, object> { { "sealName", name }, { "sealType", type }, { "sealData", Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)) } };
        }

        /// <summary>Signs the PDF with the key's sign certificate: a visible signature (the seal's name and type) on the first page of the range.</summary>
        private static void SignPdf(TestKey key, IDictionary<string, object> args)
        {
            Own(key, Text(args, "certSN"));
            string source = Text(args, "srcFilePath"), target = Text(args, "despFilePath");
            if (!File.Exists(source)) throw new AgentError(10060, "PDF文件不存在：" + source);
            string sealName = "", sealType = "";
            try
            {
                var seal = System.Xml.Linq.XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Text(args, "sealData"))));
                foreach (var element in seal.Descendants("name")) sealName = element.Value;
                foreach (var element in seal.Descendants("type")) sealType = element.Value;
            }
            catch (Exception) { throw new AgentError(10061, "印章数据无效"); }
            int page;
            float x, y;
            if (Text(args, "posPage").Length > 0)
            {
                page = int.Parse(Text(args, "posPage").Split('-')[0]);
                x = float.Parse(Text(args, "posX"), System.Globalization.CultureInfo.InvariantCulture);
                y = float.Parse(Text(args, "posY"), System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (!FindKeyword(source, Text(args, "keyWord"), out page, out x, out y))
            {
                throw new AgentError(10062, "未找到盖章关键字：" + Text(args, "keyWord"));
            }
            string temp = target + "." + Guid.NewGuid().ToString("N");
            var reader = new iTextSharp.text.pdf.PdfReader(source);
            try
            {
                using (var output = File.Create(temp))
                {
                    var stamper = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, output, '\0', null, true);
                    var appearance = stamper.SignatureAppearance;
                    appearance.SetCrypto(key.SignKey, new[] { key.SignCert }, null, iTextSharp.text.pdf.PdfSignatureAppearance.WincerSigned);
                    appearance.Reason = sealName;
                    appearance.Location = sealType; // the seal's type ("1" company, "2" legal), as PlugInLib.PDFClass counts them
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + 100, y + 100), page, null);
                    stamper.Close();
                }
            }
            finally
            {
                reader.Close();
            }
            if (File.Exists(target)) File.Delete(target);
            File.Move(temp, target);
        }

        /// <summary>The first page whose text holds the keyword, and the seal's lower-left corner so it is centred on the keyword.</summary>
        private static bool FindKeyword(string path, string keyword, out int page, out float x, out float y)
        {
            page = 0; x = y = 0;
            if (string.IsNullOrEmpty(keyword)) return false;
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
            {
                foreach (var candidate in document.GetPages())
                {
                    var letters = candidate.Letters;
                    var text = new StringBuilder();
                    foreach (var letter in letters) text.Append(letter.Value.Length == 1 ? letter.Value : "\uFFFD");
                    int index = text.ToString().IndexOf(keyword, StringComparison.Ordinal);
                    if (index < 0) continue;
                    var first = letters[index].GlyphRectangle;
                    var last = letters[index + keyword.Length - 1].GlyphRectangle;
                    page = candidate.Number;
                    x = (float)((first.Left + last.Right) / 2) - 50;
                    y = (float)((first.Bottom + first.Top) / 2) - 50;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The PDF's signatures: one &lt;signInfo&gt; each, with the signer's certificate serial and whether it verifies.</summary>
        private static string PdfSignInfo(string path)
        {
            if (!File.Exists(path)) throw new AgentError(10060, "PDF文件不存在：" + path);
            var text = new StringBuilder("<signInfos>");
            var reader = new iTextSharp.text.pdf.PdfReader(path);
            try
            {
                var fields = reader.AcroFields;
                foreach (string name in fields.GetSignatureNames())
                {
                    var signature = fields.VerifySignature(name);
                    text.Append("<signInfo><name>" + System.Security.SecurityElement.Escape(name) + "</name><certsn>" +
                        signature.SigningCertificate.SerialNumber.ToString(16).ToUpperInvariant() + "</certsn><verify>" +
                        (signature.Verify() ? "1" : "0") + "</verify></signInfo>");
                }
            }
            finally
            {
                reader.Close();
            }
            return text.Append("</signInfos>").ToString();
        }
    }
}
