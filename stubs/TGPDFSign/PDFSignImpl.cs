// Stand-in for the Timevale PDF signing COM class TGPDFSignLib.PDFSignImpl: places a visible seal on the pages named
// in the signature info and embeds the caller's PKCS#7 (content = SHA-1 of the signed byte range, as adbe.pkcs7.sha1)
// in an incremental update; reads signatures back and verifies them for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace TGPDFSignLib
{
    [ComVisible(true)]
    [ProgId("TGPDFSignLib.PDFSignImpl")]
    public sealed class PDFSignImpl
    {
        private const int ContentsSize = 16384;
        private static readonly PdfName SealTypeKey = new PdfName("TGSealType");
        private static readonly PdfName PagesKey = new PdfName("TGPages");
        private string _path;
        private XmlDocument _info;
        private MemoryStream _output;
        private PdfSignatureAppearance _appearance;
        private byte[] _range;
        private byte[] _p7;

        public int GetPageNum(string path)
        {
            try { var reader = new PdfReader(File.ReadAllBytes(path)); int pages = reader.NumberOfPages; reader.Close(); return pages; }
            catch { return 0; }
        }

        public int SetReader(string path, string password)
        {
            if (!File.Exists(path)) return 1;
            _path = path;
            return 0;
        }

        public int SetSignatureInfo(string info)
        {
            try { _info = new XmlDocument(); _info.LoadXml(info); return 0; }
            catch { _info = null; return 2; }
        }

        public int CreateSignStamper()
        {
            if (_path == null || _info == null) return 3;
            var reader = new PdfReader(File.ReadAllBytes(_path));
            string pages = Field("posPage");
            float x = float.Parse(Field("posX"), CultureInfo.InvariantCulture), y = float.Parse(Field("posY"), CultureInfo.InvariantCulture);
            string sealXml = Encoding.UTF8.GetString(Convert.FromBase64String(Field("sealData")));
            Match type = Regex.Match(sealXml, "<type>\\s*([0-9]+)\\s*</type>");
            if (!type.Success) return 4;
            var pageNumbers = PageRange(pages, reader.NumberOfPages);
            if (pageNumbers.Count == 0) return 5;
            _output = new MemoryStream();
            var stamper = PdfStamper.CreateSignature(reader, _output, '\0', null, true);
            foreach (int page in pageNumbers) DrawSeal(stamper.GetOverContent(page), x, y, type.Groups[1].Value == "1" ? "COMPANY SEAL" : "LEGAL SEAL");
            _appearance = stamper.SignatureAppearance;
            _appearance.Layer2Text = "sid " + Field("sid");
            _appearance.Acro6Layers = true;
            _appearance.SetVisibleSignature(new Rectangle(x - 40, y - 40, x + 40, y + 40), pageNumbers[0], "TGSeal" + Field("sid"));
            var dictionary = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Sha1);
            dictionary.Date = new PdfDate(_appearance.SignDate);
            dictionary.Put(SealTypeKey, new PdfString(type.Groups[1].Value));
            dictionary.Put(PagesKey, new PdfString(pages));
            _appearance.CryptoDictionary = dictionary;
            var exclusions = new System.util.NullValueDictionary<PdfName, int>();
            exclusions[PdfName.Contents] = ContentsSize * 2 + 2;
            _appearance.PreClose(exclusions);
            using (var range = new MemoryStream())
            {
                Stream source = _appearance.RangeStream;
                var buffer = new byte[8192];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0) range.Write(buffer, 0, read);
                _range = range.ToArray();
            }
            return 0;
        }

        public string GetFileContent() { return _range == null ? string.Empty : Convert.ToBase64String(_range); }

        /// <summary>Takes the PKCS#7 over the digest; refuses one whose content is not the SHA-1 of the range or whose signature fails.</summary>
        public int AddSignDataEx(string p7B64, string digestB64, bool flag)
        {
            if (_range == null) return 3;
            byte[] digest;
            using (var sha1 = SHA1.Create()) digest = sha1.ComputeHash(_range);
            try
            {
                byte[] p7 = Convert.FromBase64String(p7B64);
                var signed = new SignedCms();
                signed.Decode(p7);
                signed.CheckSignature(true);
                if (!signed.ContentInfo.Content.SequenceEqual(digest) || Convert.ToBase64String(digest) != digestB64) return 6;
                if (p7.Length > ContentsSize) return 7;
                _p7 = p7;
                return 0;
            }
            catch { return 8; }
        }

        public int SetOutputToPdf(string path)
        {
            if (_p7 == null) return 3;
            var contents = new byte[ContentsSize];
            Array.Copy(_p7, contents, _p7.Length);
            var update = new PdfDictionary();
            update.Put(PdfName.Contents, new PdfString(contents).SetHexWriting(true));
            _appearance.Close(update);
            File.WriteAllBytes(path, _output.ToArray());
            _appearance = null; _range = null; _p7 = null;
            return 0;
        }

        /// <summary>Every signature of the file with its seal type, pages, signer serial and verify flag (1 = valid).</summary>
        public string GetAllSignature(string path)
        {
            var result = new StringBuilder("<Signatures>");
            foreach (var signature in Signatures(path))
                result.Append("<Signature><name>").Append(signature.Name).Append("</name><sealType>").Append(signature.SealType)
                    .Append("</sealType><posPage>").Append(signature.Pages).Append("</posPage><signer>").Append(signature.Signer)
                    .Append("</signer><verify>").Append(signature.Valid ? "1" : "0").Append("</verify></Signature>");
            return result.Append("</Signatures>").ToString();
        }

        public int GetSealNumByFilter(string path, string page, string type)
        {
            int number = int.Parse(page, CultureInfo.InvariantCulture);
            return Signatures(path).Count(s => s.SealType == type && PageRange(s.Pages, int.MaxValue).Contains(number));
        }

        private sealed class SignatureEntry { public string Name, SealType, Pages, Signer; public bool Valid; }

        private static List<SignatureEntry> Signatures(string path)
        {
            byte[] file = File.ReadAllBytes(path);
            var reader = new PdfReader(file);
            var list = new List<SignatureEntry>();
            try
            {
                AcroFields fields = reader.AcroFields;
                foreach (string name in fields.GetSignatureNames())
                {
                    PdfDictionary dictionary = fields.GetSignatureDictionary(name);
                    var entry = new SignatureEntry
                    {
                        Name = name,
                        SealType = Text(dictionary.GetAsString(SealTypeKey)),
                        Pages = Text(dictionary.GetAsString(PagesKey)),
                        Signer = string.Empty
                    };
                    try
                    {
                        var range = dictionary.GetAsArray(PdfName.Byterange);
                        var signedBytes = new MemoryStream();
                        for (int i = 0; i + 1 < range.Size; i += 2)
                            signedBytes.Write(file, ((PdfNumber)range[i]).IntValue, ((PdfNumber)range[i + 1]).IntValue);
                        byte[] digest;
                        using (var sha1 = SHA1.Create()) digest = sha1.ComputeHash(signedBytes.ToArray());
                        var signed = new SignedCms();
                        signed.Decode(TrimDer(dictionary.GetAsString(PdfName.Contents).GetOriginalBytes()));
                        signed.CheckSignature(true);
                        entry.Signer = signed.SignerInfos[0].Certificate.SerialNumber;
                        entry.Valid = signed.ContentInfo.Content.SequenceEqual(digest);
                    }
                    catch (CryptographicException) { entry.Valid = false; }
                    list.Add(entry);
                }
            }
            finally { reader.Close(); }
            return list;
        }

        private static byte[] TrimDer(byte[] value)
        {
            int length = value[1] < 0x80 ? 2 + value[1] : 2 + (value[1] & 0x7f);
            if (value[1] >= 0x80) { int size = 0; for (int i = 0; i < (value[1] & 0x7f); i++) size = (size << 8) | value[2 + i]; length += size; }
            var der = new byte[length];
            Array.Copy(value, der, length);
            return der;
        }

        private static string Text(PdfString value) { return value == null ? string.Empty : value.ToUnicodeString(); }

        private static List<int> PageRange(string pages, int count)
        {
            var result = new List<int>();
            Match match = Regex.Match(pages ?? string.Empty, "^\\s*([0-9]+)\\s*(?:-\\s*([0-9]+))?\\s*$");
            if (!match.Success) return result;
            int first = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            int last = match.Groups[2].Success ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : first;
            for (int page = Math.Max(1, first); page <= Math.Min(last, count); page++) result.Add(page);
            return result;
        }

        private static void DrawSeal(PdfContentByte canvas, float x, float y, string label)
        {
            canvas.SaveState();
            canvas.SetRgbColorStroke(220, 0, 0);
            canvas.SetLineWidth(2f);
            canvas.Circle(x, y, 38f);
            canvas.Stroke();
            canvas.BeginText();
            canvas.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.WINANSI, false), 7f);
            canvas.SetRgbColorFill(220, 0, 0);
            canvas.ShowTextAligned(Element.ALIGN_CENTER, label, x, y - 3f, 0f);
            canvas.EndText();
            canvas.RestoreState();
        }

        private string Field(string name)
        {
            XmlNode node = _info.SelectSingleNode("/Signature/" + name);
            return node == null ? string.Empty : node.InnerText.Trim();
        }
    }
}
