/*
 * Talks JSON over HTTPS to a signing service on the loopback address: each request names a server
 * identifier, a function and a JSON-encoded parameter, and Call unwraps a reply envelope whose
 * errorCode must be zero. Select must run first, because it confirms the chosen certificate is
 * listed exactly once and picks exactly one company seal and one legal-representative seal from
 * that certificate's seal list. WatermarkAndSign takes that selection and, for each PDF, stamps a
 * grey timestamp watermark with iTextSharp, has the service sign it once or twice, validates the
 * output and checks the signer serials, putting the original back if any step fails. PublicEncrypt
 * and PublicCrypto use the same service for public-key encryption, and PublicCrypto also runs a
 * helper executable to read certificate details. The client keeps no state beyond its serializer,
 * so Dispose has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using iTextSharp.text;

namespace AutoBidTool.Selsarix
{
    internal sealed class SelsarixTgClient : IDisposable
    {
        private const string Url = "https://127.0.0.1:7688/TGCtrlApi";
        /// <summary>
        /// Server identifiers sent as serverName: SignPdf and VerifyPdfSerial go to PdfServer,
        /// every other call goes to GeneralServer.
        /// </summary>
        private const string GeneralServer = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";
        private const string PdfServer = "{7A289A3D-A2A4-439D-B021-DC9E0B65D4FE}";
        /// <summary>
        /// The length limit is raised so that large payloads such as base64 seal data and PDF
        /// signature info can be serialized and parsed without hitting the serializer's default
        /// cap.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        public void Dispose() { }

        internal SelsarixTgSelection Select(SelsarixCaCertificate selected)
        {
            // The serial of each listed certificate comes from certSerial or certSN, as picked by
            // SelsarixValues.First, and is compared case-insensitively; zero matches or duplicate
            // matches both throw.
            if (Certificates().Where(row => SelsarixValues.First(SelsarixValues.String(row, "certSerial"), SelsarixValues.String(row, "certSN")).Equals(selected.Serial, StringComparison.OrdinalIgnoreCase)).ToList().Count != 1)
                throw new SelsarixException("sign", "LP_TG_CERT_NOT_UNIQUE", "天谷服务中的临平签名证书不存在或不唯一。");
            var seals = Seals(selected.Serial);
            // A seal is a company seal if its embedded type is "1" or any of its field values
            // contains a company-seal word; legal seals are matched the same way with type "2" or
            // legal-person words, so one seal can land in both lists.
            var companies = seals.Where(item => SealType(item) == "1" || SealText(item).Contains("公章") || SealText(item).Contains("企业章")).ToList();
            var legals = seals.Where(item => SealType(item) == "2" || SealText(item).Contains("法人") || SealText(item).Contains("法定代表人")).ToList();
            if (companies.Count != 1) throw new SelsarixException("sign", "LP_COMPANY_SEAL_NOT_UNIQUE", "临平企业章必须唯一匹配，实际为 " + companies.Count + " 个。");
            if (legals.Count != 1) throw new SelsarixException("sign", "LP_LEGAL_SEAL_NOT_UNIQUE", "临平法人章必须唯一匹配，实际为 " + legals.Count + " 个。");
            // Catches a seal that matched both roles: a type "1" seal whose text also mentions the
            // legal person would otherwise be used for both signatures.
            if (ReferenceEquals(companies[0], legals[0])) throw new SelsarixException("sign", "LP_SEAL_ROLE_CONFLICT", "临平企业章与法人章不能是同一个印章。");
            return new SelsarixTgSelection { Certificate = selected, CompanySeal = companies[0], LegalSeal = legals[0] };
        }

        internal void WatermarkAndSign(IList<SelsarixGeneratedDocument> files, SelsarixTgSelection selection)
        {
            // One timestamp is taken for the whole batch, so every document in the call carries
            // the same watermark text.
            var timestamp = UnixSeconds();
            foreach (var item in files)
            {
                // Backup of the unsigned file, restored in the catch block so a failed step never
                // leaves a half-signed document at PdfPath.
                var original = item.PdfPath + ".original.pdf";
                File.Copy(item.PdfPath, original, true);
                // Only type code "0" gets both the company and the legal seal; any other code is
                // signed with the company seal alone.
                var twoSignatures = string.Equals(item.TypeCode, "0", StringComparison.Ordinal);
                var afterCompany = item.PdfPath + ".company.pdf";
                var afterLegal = item.PdfPath + ".legal.pdf";
                int pages;
                try
                {
                    AddWatermark(item.PdfPath, timestamp, item.TypeCode);
                    // Pages are counted after the watermark is written, from the file that will be
                    // signed.
                    using (var reader = new iTextSharp.text.pdf.PdfReader(item.PdfPath)) pages = reader.NumberOfPages;
                    // For example, 3 pages give "1-3"; a file reporting 1 or fewer pages gives
                    // "1".
                    var pageSelection = pages <= 1 ? "1" : "1-" + pages;
                    // The company seal goes at position 100,100 and the legal seal at 300,100, so
                    // the two stamps sit side by side.
                    SignPdf(item.PdfPath, afterCompany, selection.Certificate.Serial, SealData(selection.CompanySeal), pageSelection, 100, 100);
                    SelsarixPdfConverter.ValidatePdf(afterCompany);
                    var source = afterCompany;
                    var expected = 1;
                    if (twoSignatures)
                    {
                        SignPdf(afterCompany, afterLegal, selection.Certificate.Serial, SealData(selection.LegalSeal), pageSelection, 300, 100);
                        SelsarixPdfConverter.ValidatePdf(afterLegal);
                        source = afterLegal;
                        expected = 2;
                    }
                    // Checks the final file against the certificate serial, expecting 1 signature
                    // for single-seal documents and 2 for type "0".
                    VerifyPdfSerial(source, selection.Certificate.Serial, expected);
                    // PdfPath is overwritten only after signing, validation and the serial check
                    // have all passed.
                    File.Copy(source, item.PdfPath, true);
                }
                catch
                {
                    File.Copy(original, item.PdfPath, true);
                    throw;
                }
                finally { TryDelete(afterCompany); TryDelete(afterLegal); TryDelete(original); }
                // Logged only on success; the certificate serial is passed through Mask before it
                // is written.
                SelsarixLogger.Info("临平 PDF 签章完成。document=" + item.DisplayName + ", type=" + item.TypeCode + ", signatures=" + (twoSignatures ? "2" : "1") + ", pages=" + pages + ", cert=" + SelsarixLogger.Mask(selection.Certificate.Serial));
            }
        }

        internal string PublicEncrypt(string certificate, string plainText)
        {
            // A null result becomes an empty string, and an empty cipher is treated as a failure.
            var cipher = Convert.ToString(Call("PubKeyEncrypt", new Dictionary<string, object> { { "certB64", certificate }, { "plainTextB64", plainText } }, GeneralServer), CultureInfo.InvariantCulture) ?? "";
            if (cipher.Length == 0) throw new SelsarixException("package", "LP_JMMW_ENCRYPT_EMPTY", "临平 JMMW 公钥加密返回空值。");
            return cipher;
        }

        /// <summary>
        /// Returns the cipher together with certificate details that the helper executable reads
        /// through a temporary manifest file.
        /// </summary>
        internal SelsarixCryptoResult PublicCrypto(string certificate, string plainText, bool allowEmptyCipher, string temporaryDirectory)
        {
            Directory.CreateDirectory(temporaryDirectory);
            // A GUID in the name gives each call its own manifest, so concurrent calls in the same
            // directory don't overwrite each other.
            var manifest = Path.Combine(temporaryDirectory, "lp-crypto-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                var cipher = Convert.ToString(Call("PubKeyEncrypt", new Dictionary<string, object>
                {
                    { "certB64", certificate },
                    { "plainTextB64", plainText }
                }, GeneralServer), CultureInfo.InvariantCulture) ?? "";
                // Whitespace-only or empty ciphers are rejected unless the caller allows them.
                if (!allowEmptyCipher && string.IsNullOrWhiteSpace(cipher))
                    throw new InvalidDataException("临平发包方证书公钥加密返回空值。");
                // The manifest is written as UTF-8 without a byte order mark and holds the signing
                // DLL path under the x86 Program Files folder plus the certificate.
                File.WriteAllText(manifest, _serializer.Serialize(new Dictionary<string, object>
                {
                    { "sof_dll", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale", "天印签章PDF版", "TGSOFSignApi.dll") },
                    { "cert", certificate }
                }), new UTF8Encoding(false));
                var host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoBidTgComHost.exe");
                var output = SelsarixProcessRunner.Run(host, "cert-info --manifest " + SelsarixProcessRunner.Quote(manifest), AppDomain.CurrentDomain.BaseDirectory, 120000, null);
                // Only the last non-empty output line is used; it must be base64 of a UTF-8 JSON
                // object.
                var lastLine = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                var bytes = Convert.FromBase64String(lastLine ?? "");
                var info = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }
                    .DeserializeObject(Encoding.UTF8.GetString(bytes)) as IDictionary<string, object>;
                // ca_type is always "B"; the other four fields are copied from the helper's JSON
                // by name.
                return new SelsarixCryptoResult
                {
                    Cipher = cipher,
                    Info = new Dictionary<string, object>
                    {
                        { "ca_type", "B" },
                        { "xlh", SelsarixValues.String(info, "xlh") },
                        { "qymc", SelsarixValues.String(info, "qymc") },
                        { "qydm", SelsarixValues.String(info, "qydm") },
                        { "cert_after", SelsarixValues.String(info, "cert_after") }
                    }
                };
            }
            catch (SelsarixException) { throw; }
            catch (Exception error)
            {
                // Any non-Selsarix failure, such as bad base64 or a failed process run, is wrapped
                // so callers only see SelsarixException; the manifest is deleted either way.
                throw new SelsarixException("package", "LP_PUBLIC_ENCRYPT_FAILED", "临平天谷证书公钥加密失败。", error);
            }
            finally { TryDelete(manifest); }
        }

        private IList<IDictionary<string, object>> Certificates()
        {
            // Entries in certData for which AsDictionary yields null are dropped rather than
            // failing the listing.
            return SelsarixValues.Array(Call("getCertList", SelsarixTgCtrlCaBridge.CertificateListParameters(), GeneralServer) as IDictionary<string, object>, "certData")
                .Select(SelsarixValues.AsDictionary).Where(item => item != null).ToList();
        }

        private IList<IDictionary<string, object>> Seals(string serial)
        {
            var parameter = new Dictionary<string, object> { { "certSN", serial } };
            // The seal query is serialized to a JSON string and stored under jsonParam, which Call
            // then serializes again as part of param.
            var result = Call("TG_GetSealList", new Dictionary<string, object> { { "jsonParam", _serializer.Serialize(parameter) } }, GeneralServer) as IDictionary<string, object>;
            return SelsarixValues.Array(result, "sealList").Select(SelsarixValues.AsDictionary).Where(item => item != null).ToList();
        }

        private void SignPdf(string source, string target, string serial, string seal, string pages, int x, int y)
        {
            // Absolute paths are sent so the service's result does not depend on this process's
            // working directory.
            var parameter = new Dictionary<string, object>
            {
                { "srcFilePath", Path.GetFullPath(source) }, { "password", "" }, { "despFilePath", Path.GetFullPath(target) },
                { "certSN", serial }, { "signType", "2" }, { "posPage", pages }, { "keyWord", "" },
                { "posX", x.ToString(CultureInfo.InvariantCulture) }, { "posY", y.ToString(CultureInfo.InvariantCulture) }, { "sealData", seal }
            };
            Call("SignPDF", new Dictionary<string, object> { { "signParam", _serializer.Serialize(parameter) } }, PdfServer);
            // A success envelope alone is not trusted; the signed output file must actually exist.
            if (!File.Exists(target)) throw new SelsarixException("sign", "LP_PDF_SIGN_OUTPUT_MISSING", "天谷服务未生成临平签章 PDF。");
        }

        private void VerifyPdfSerial(string path, string expected, int expectedCount)
        {
            var result = Call("GetPDFSignInfo", new Dictionary<string, object>
            {
                { "filePath", Path.GetFullPath(path) }, { "password", "" }, { "xrefId", "0" }, { "iOnline", "0" }, { "fileType", "0" }
            }, PdfServer);
            // String results are scanned as-is, while structured results are serialized back to
            // text before scanning.
            var text = result is string ? (string)result : _serializer.Serialize(result) ?? "";
            var serials = Regex.Matches(text, "<certsn>(.*?)</certsn>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Cast<Match>().Select(match => match.Groups[1].Value.Trim()).ToList();
            // Every certsn value found must equal the expected serial, and there must be at least
            // expectedCount of them: with an expectedCount of 2, two or three matching tags pass,
            // but any mismatching tag fails.
            if (serials.Count < expectedCount || serials.Any(item => !item.Equals(expected, StringComparison.OrdinalIgnoreCase)))
                throw new SelsarixException("sign", "LP_PDF_SIGN_CERT_MISMATCH", "临平 PDF 的企业章、法人章签名证书与项目绑定 CA 不一致。");
        }

        private object Call(string function, object parameter, string server)
        {
            var request = _serializer.Serialize(new Dictionary<string, object>
            {
                { "serverName", server }, { "funcName", function },
                { "param", parameter is string ? (string)parameter : _serializer.Serialize(parameter) }
            });
            try
            {
                var raw = SelsarixLocalTlsHttp.PostJson(Url, request, 60000);
                var envelope = _serializer.DeserializeObject(raw) as IDictionary<string, object>;
                // Both "0" and "0.0" are accepted, since a numeric zero code may be converted to
                // either text form.
                if (envelope == null || (SelsarixValues.String(envelope, "errorCode") != "0" && SelsarixValues.String(envelope, "errorCode") != "0.0"))
                    throw new SelsarixException("sign", "LP_TG_CALL_REJECTED", "天谷服务拒绝临平 " + function + " 调用。");
                object result;
                // A missing result leaves the value null, which is returned as is.
                SelsarixValues.TryGet(envelope, "result", out result);
                var text = result as string;
                if (text != null)
                {
                    var trimmed = text.TrimStart();
                    // String results that look like JSON are parsed; if parsing fails, the raw
                    // string is returned instead.
                    if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
                    {
                        try { return _serializer.DeserializeObject(text); } catch { }
                    }
                }
                return result;
            }
            catch (SelsarixException) { throw; }
            catch (Exception error) { throw new SelsarixException("sign", "LP_TG_CALL_FAILED", "连接本机天谷服务执行临平 " + function + " 失败。", error); }
        }

        private static string SealData(IDictionary<string, object> seal)
        {
            // The seal bytes are taken from the sealData, data or seal field via
            // SelsarixValues.First; an empty pick throws.
            var data = SelsarixValues.First(SelsarixValues.String(seal, "sealData"), SelsarixValues.String(seal, "data"), SelsarixValues.String(seal, "seal"));
            if (data.Length == 0) throw new SelsarixException("sign", "LP_SEAL_DATA_MISSING", "临平印章记录缺少 sealData。");
            return data;
        }

        private static string SealType(IDictionary<string, object> seal)
        {
            try
            {
                // The seal data is read as base64 XML; the type is the trimmed text of the first
                // direct type child of the first PropertyInfo element.
                using (var stream = new MemoryStream(Convert.FromBase64String(SealData(seal))))
                {
                    var properties = XElement.Load(stream).Descendants().FirstOrDefault(item => item.Name.LocalName == "PropertyInfo");
                    if (properties != null)
                    {
                        var type = properties.Elements().FirstOrDefault(item => item.Name.LocalName == "type");
                        return type != null ? type.Value.Trim() : "";
                    }
                }
            }
            catch { }
            return "";
        }

        private static string SealText(IDictionary<string, object> seal)
        {
            // Every field value is joined with spaces, so keyword matches can come from any field
            // of the seal record.
            return string.Join(" ", seal.Values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture))).Trim();
        }

        private static string UnixSeconds()
        {
            // Seconds since the Unix epoch with seven decimals; for example, 90.25 seconds gives
            // "90.2500000".
            return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        private static void AddWatermark(string path, string text, string typeCode)
        {
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Mono mend: there is no Windows folder off Windows; its Fonts folder is looked for in the product folder.
            if (windows.Length == 0) windows = AppDomain.CurrentDomain.BaseDirectory;
            var font = Path.Combine(windows, "Fonts", "simsun.ttc");
            if (!File.Exists(font)) throw new SelsarixException("sign", "LP_WATERMARK_FONT_MISSING", "临平原客户端水印字体 simsun.ttc 不存在。");
            // CJK ideographs count as 2 width units and other characters as 1; an 18-character
            // timestamp gives 18 units and a font size of floor(1500/18) = 83, while Max guards
            // against dividing by zero on empty text.
            var units = Math.Max(1, text.Sum(character => character >= 0x4E00 && character <= 0x9FFF ? 2 : 1));
            var fontSize = (float)Math.Floor(1500.0f / units);
            var temporary = path + ".watermark.pdf";
            try
            {
                // Uses face 0 of the TrueType collection with Identity-H encoding and embeds the
                // font.
                var baseFont = iTextSharp.text.pdf.BaseFont.CreateFont(font + ",0", iTextSharp.text.pdf.BaseFont.IDENTITY_H, true);
                baseFont.PostscriptFontName = "SimSun-0";
                using (var reader = new iTextSharp.text.pdf.PdfReader(path))
                using (var stream = File.Create(temporary))
                using (var stamper = new iTextSharp.text.pdf.PdfStamper(reader, stream))
                {
                    for (var page = 1; page <= reader.NumberOfPages; page++)
                    {
                        var size = reader.GetPageSizeWithRotation(page);
                        // Pages within 5 points of 612x792 use a fixed scale and position; all
                        // other pages scale against 595.28x841.89 by the smaller ratio, so an
                        // exact page of that size gets a scale of 1.
                        var standard = Math.Abs(size.Width - 612.0f) < 5.0f && Math.Abs(size.Height - 792.0f) < 5.0f;
                        var scale = standard ? 0.94073975f : Math.Min(size.Width / 595.28f, size.Height / 841.89f);
                        // Type code "4" uses offsets that differ only slightly from other
                        // non-standard pages.
                        var tenderPoster = string.Equals(typeCode, "4", StringComparison.Ordinal);
                        var x = standard ? 79.2163f : (tenderPoster ? 56.5687f : 56.5777f);
                        var y = standard ? 645.6552f : (tenderPoster ? 686.3264f : 686.3350f);
                        // The y offsets are measured from the top, so they are converted to PDF's
                        // bottom-up coordinates.
                        var pdfY = size.Height - y;
                        var content = stamper.GetOverContent(page);
                        content.SaveState();
                        content.SetGState(new iTextSharp.text.pdf.PdfGState { FillOpacity = 0.25f });
                        content.SetColorFill(new BaseColor(128, 128, 128));
                        content.BeginText();
                        content.SetFontAndSize(baseFont, fontSize * scale);
                        // The text matrix rotates the text by 45 degrees (cosine and sine of
                        // 0.7071068) and places it at x, pdfY.
                        content.SetLiteral(string.Format(CultureInfo.InvariantCulture,
                            "0.7071068 0.7071068 -0.7071068 0.7071068 {0:0.0000} {1:0.0000} Tm\n", x, pdfY));
                        content.ShowText(text);
                        content.EndText();
                        content.RestoreState();
                    }
                }
                // The copy runs only after the stamper has closed, so the temporary file is
                // complete; the finally block removes it in every case.
                File.Copy(temporary, path, true);
            }
            finally { TryDelete(temporary); }
        }

        private static void TryDelete(string path)
        {
            // Errors are swallowed so that cleanup never replaces the exception that triggered it.
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }
    }
}
