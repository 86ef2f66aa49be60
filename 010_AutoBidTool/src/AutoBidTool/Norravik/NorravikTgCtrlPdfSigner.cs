/*
 * Watermarks each PDF and stamps it with two seals, company then legal, through NorravikTgCtrlApi.
 * Each file is changed in place and restored from a backup copy if any step fails. SignAll first
 * requires the certificate's serial to appear exactly once in the service's certificate list,
 * verifies the PIN, and picks exactly one seal of each type for that serial. Per file it then
 * watermarks, signs into an intermediate file, signs that into a second file, and checks the
 * signature serials before copying the result over the source. Seal type comes from XML inside
 * each seal's Base64 data, and serials are compared after normalization. Working files sit beside
 * the source with .b1- suffixes and are deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace AutoBidTool.Norravik {
    internal sealed class NorravikTgCtrlPdfSigner {
        private readonly NorravikTgCtrlApi _api;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        internal NorravikTgCtrlPdfSigner() : this(new NorravikTgCtrlApi()) { }
        internal NorravikTgCtrlPdfSigner(NorravikTgCtrlApi api) {
            if (api == null) throw new ArgumentNullException("api");
            _api = api;
        }

        /// <summary>
        /// The certificate, PIN and seal checks run once before any file is touched, so a failure
        /// there leaves every file unchanged. Files are handled in order, so a failure on a later
        /// file leaves the earlier ones already signed. Only the failing file is rolled back.
        /// </summary>
        internal void SignAll(IList<string> pdfFiles, NorravikCaCertificate certificate, string pin, string watermark) {
            RequireUniqueCertificate(certificate);
            _api.VerifyPin(certificate, pin);
            IDictionary<string, object> company;
            IDictionary<string, object> legal;
            SelectSeals(certificate.Serial, out company, out legal);
            foreach (string source in pdfFiles) {
                NorravikPdfConverter.Validate(source);
                // The backup overwrites any earlier file of that name; it is the copy the catch
                // block restores from.
                string original = source + ".b1-original.pdf";
                File.Copy(source, original, true);
                string companyOutput = source + ".b1-company.pdf";
                string legalOutput = source + ".b1-legal.pdf";
                int pages;
                try {
                    AddWatermark(source, watermark ?? "");
                    using (PdfReader reader = new PdfReader(source)) pages = reader.NumberOfPages;
                    // One page gives "1" and five pages give "1-5", so both seals go on every
                    // page.
                    string pageRange = pages > 1 ? "1-" + pages.ToString(CultureInfo.InvariantCulture) : "1";
                    // The legal seal signs the company-signed output, so the final file carries
                    // both signatures, at positions 100,100 and 300,100.
                    SignPdf(source, companyOutput, certificate.Serial, SealData(company), pageRange, 100, 100);
                    NorravikPdfConverter.Validate(companyOutput);
                    SignPdf(companyOutput, legalOutput, certificate.Serial, SealData(legal), pageRange, 300, 100);
                    NorravikPdfConverter.Validate(legalOutput);
                    // At least two signature serials must be found, and all must equal the
                    // certificate serial, before the signed file replaces the source.
                    VerifyPdfSerial(legalOutput, certificate.Serial, 2);
                    File.Copy(legalOutput, source, true);
                } catch {
                    File.Copy(original, source, true);
                    throw;
                } finally {
                    TryDelete(companyOutput);
                    TryDelete(legalOutput);
                    TryDelete(original);
                }
                NorravikLogger.Info("B1 PDF signed. file=" + Path.GetFileName(source) + ", pages=" + pages +
                    ", signatures=2, cert=" + NorravikLogger.MaskIdentifier(certificate.Serial));
            }
        }

        /// <summary>
        /// Counts certData rows whose certSerial or certSN, taken through NorravikValues.First,
        /// equals the selected serial. Zero or two matches throw. A null certificate is compared
        /// with "", which CertificateSerialsEqual never accepts, so it also throws.
        /// </summary>
        private void RequireUniqueCertificate(NorravikCaCertificate selected) {
            int count = NorravikValues.Array(_api.Invoke("getCertList", NorravikTgCtrlApi.CertificateListParameters(), "{0DADE507-64D6-4306-956A-2ED144FF0ED1}") as IDictionary<string, object>, "certData")
                .Select(NorravikValues.AsDictionary)
                .Where(row => row != null)
                .Where(row => CertificateSerialsEqual(NorravikValues.First(NorravikValues.String(row, "certSerial"), NorravikValues.String(row, "certSN")), selected == null ? "" : selected.Serial))
                .ToList().Count;
            if (count != 1) throw new NorravikBidException("sign", "YH_TG_CERT_NOT_UNIQUE", "本机 B1 服务中的项目绑定余杭证书不存在或不唯一。");
        }

        /// <summary>
        /// Seals are grouped by SealType, "1" for company and "2" for legal, and each group must
        /// hold exactly one record. Records whose type cannot be read come back as "" and fall into
        /// neither group.
        /// </summary>
        private void SelectSeals(string serial, out IDictionary<string, object> company, out IDictionary<string, object> legal) {
            object[] rows = NorravikValues.Array(_api.Invoke("TG_GetSealList", new Dictionary<string, object> {
                { "jsonParam", _serializer.Serialize(new Dictionary<string, object> { { "certSN", serial } }) }
            }, "{0DADE507-64D6-4306-956A-2ED144FF0ED1}") as IDictionary<string, object>, "sealList");
            List<IDictionary<string, object>> all = rows.Select(NorravikValues.AsDictionary).Where(item => item != null).ToList();
            IList<IDictionary<string, object>> companySeals = all.Where(item => SealType(item) == "1").ToList();
            IList<IDictionary<string, object>> legalSeals = all.Where(item => SealType(item) == "2").ToList();
            if (companySeals.Count != 1) throw new NorravikBidException("sign", "YH_COMPANY_SEAL_NOT_UNIQUE", "余杭企业章必须唯一匹配，实际为 " + companySeals.Count + " 个。");
            if (legalSeals.Count != 1) throw new NorravikBidException("sign", "YH_LEGAL_SEAL_NOT_UNIQUE", "余杭法人章必须唯一匹配，实际为 " + legalSeals.Count + " 个。");
            if (ReferenceEquals(companySeals[0], legalSeals[0])) throw new NorravikBidException("sign", "YH_SEAL_ROLE_CONFLICT", "余杭企业章与法人章不能是同一个印章。");
            company = companySeals[0];
            legal = legalSeals[0];
        }

        /// <summary>
        /// The arguments are serialized to a JSON string nested inside signParam, with coordinates
        /// as invariant-culture text. Success is judged only by the target file existing after the
        /// call.
        /// </summary>
        private void SignPdf(string source, string target, string serial, string seal, string pages, int x, int y) {
            Dictionary<string, object> args = new Dictionary<string, object> {
                { "srcFilePath", Path.GetFullPath(source) }, { "password", "" }, { "despFilePath", Path.GetFullPath(target) },
                { "certSN", serial }, { "signType", "2" }, { "posPage", pages }, { "keyWord", "" },
                { "posX", x.ToString(CultureInfo.InvariantCulture) }, { "posY", y.ToString(CultureInfo.InvariantCulture) }, { "sealData", seal }
            };
            _api.Invoke("SignPDF", new Dictionary<string, object> { { "signParam", _serializer.Serialize(args) } }, "{7A289A3D-A2A4-439D-B021-DC9E0B65D4FE}");
            if (!File.Exists(target)) throw new NorravikBidException("sign", "YH_PDF_SIGN_OUTPUT_MISSING", "本机 B1 服务未生成余杭签章 PDF。");
        }

        private void VerifyPdfSerial(string path, string expected, int expectedCount) {
            object result = _api.Invoke("GetPDFSignInfo", new Dictionary<string, object> {
                { "filePath", Path.GetFullPath(path) }, { "password", "" }, { "xrefId", "0" }, { "iOnline", "0" }, { "fileType", "0" }
            }, "{7A289A3D-A2A4-439D-B021-DC9E0B65D4FE}");
            string serialized = result as string ?? _serializer.Serialize(result).Replace("\\u003c", "<").Replace("\\u003e", ">");
            IList<string> found = Regex.Matches(serialized ?? "", "<certsn>(.*?)</certsn>", RegexOptions.IgnoreCase | RegexOptions.Singleline)
                .Cast<Match>().Select(match => match.Groups[1].Value.Trim()).ToList();
            if (found.Count < expectedCount || found.Any(item => !CertificateSerialsEqual(item, expected))) {
                throw new NorravikBidException("sign", "YH_PDF_SIGN_CERT_MISMATCH", "余杭 PDF 的企业章、法人章签名证书与项目绑定 CA 不一致。");
            }
        }

        /// <summary>
        /// Decodes the seal's Base64 data as XML and returns the trimmed text of the first "type"
        /// child under the first PropertyInfo element, matching local names in any namespace. Any
        /// failure, including missing sealData, bad Base64 or bad XML, returns "".
        /// </summary>
        internal static string SealType(IDictionary<string, object> seal) {
            try {
                byte[] raw = Convert.FromBase64String(SealData(seal));
                using (MemoryStream stream = new MemoryStream(raw)) {
                    XElement xml = XElement.Load(stream);
                    XElement info = xml.Descendants().FirstOrDefault(item => item.Name.LocalName == "PropertyInfo");
                    XElement type = info == null ? null : info.Elements().FirstOrDefault(item => item.Name.LocalName == "type");
                    return type == null ? "" : type.Value.Trim();
                }
            } catch { return ""; }
        }

        private static string SealData(IDictionary<string, object> seal) {
            // Fields are tried in the order sealData, data, seal; an empty result throws.
            string value = NorravikValues.First(NorravikValues.String(seal, "sealData"), NorravikValues.String(seal, "data"), NorravikValues.String(seal, "seal"));
            if (value.Length == 0) throw new NorravikBidException("sign", "YH_SEAL_DATA_MISSING", "余杭印章记录缺少 sealData。");
            return value;
        }

        private static bool CertificateSerialsEqual(string first, string second) {
            // Both values must normalize to the same non-empty string, so two blank serials never
            // count as equal.
            return string.Equals(NormalizeSerial(first), NormalizeSerial(second), StringComparison.Ordinal) && NormalizeSerial(first).Length > 0;
        }

        private static string NormalizeSerial(string value) {
            // Colons, hyphens and whitespace are removed, leading zeros are stripped, and the rest
            // is upper-cased, so "00:1a-2B" becomes "1A2B".
            string normalized = Regex.Replace((value ?? "").Trim(), "[:\\-\\s]", "").TrimStart('0').ToUpperInvariant();
            // An all-zero serial such as "000" becomes "0" rather than "" so it can still match,
            // while blank input stays "".
            return normalized.Length == 0 && !string.IsNullOrWhiteSpace(value) ? "0" : normalized;
        }

        /// <summary>
        /// Blank text skips the watermark, and a missing simsun.ttc throws before the file is
        /// touched. Each character in 0x4E00–0x9FFF counts 2 units and others count 1, and the font
        /// size is floor(1500 / units). Six such characters make 12 units and size 125, while "ABC"
        /// makes 3 units and size 500.
        /// </summary>
        private static void AddWatermark(string path, string text) {
            if (string.IsNullOrWhiteSpace(text)) return;
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Mono mend: there is no Windows folder off Windows; its Fonts folder is looked for in the product folder.
            if (windows.Length == 0) windows = AppDomain.CurrentDomain.BaseDirectory;
            string font = Path.Combine(windows, "Fonts", "simsun.ttc");
            if (!File.Exists(font)) throw new NorravikBidException("sign", "YH_WATERMARK_FONT_MISSING", "余杭原客户端水印字体 simsun.ttc 不存在。");
            int units = Math.Max(1, text.Sum(character => character >= 0x4E00 && character <= 0x9FFF ? 2 : 1));
            float fontSize = (float)Math.Floor(1500d / units);
            string temporary = path + ".b1-watermark.pdf";
            try {
                // The ",0" suffix picks the first face of the font collection, and the font is
                // embedded with Identity-H encoding.
                BaseFont baseFont = BaseFont.CreateFont(font + ",0", BaseFont.IDENTITY_H, true);
                baseFont.PostscriptFontName = "SimSun-0";
                using (PdfReader reader = new PdfReader(path)) {
                    using (FileStream output = File.Create(temporary))
                    using (PdfStamper stamper = new PdfStamper(reader, output)) {
                        for (int page = 1; page <= reader.NumberOfPages; page++) {
                            Rectangle size = reader.GetPageSizeWithRotation(page);
                            // Pages within 5 points of 612 by 792 get a fixed scale and offset.
                            // Other pages scale by the smaller of width/595.28 and height/841.89,
                            // so a 595.28 by 841.89 page gets scale 1 and keeps the full font
                            // size.
                            bool letter = Math.Abs(size.Width - 612f) < 5f && Math.Abs(size.Height - 792f) < 5f;
                            float scale = letter ? 0.94073975f : Math.Min(size.Width / 595.28f, size.Height / 841.89f);
                            float x = letter ? 79.2163f : 56.5777f;
                            float y = letter ? 645.6552f : 686.335f;
                            PdfContentByte content = stamper.GetOverContent(page);
                            content.SaveState();
                            // The text is grey at 25% fill opacity, drawn over the page content
                            // between SaveState and RestoreState so the settings do not leak.
                            content.SetGState(new PdfGState { FillOpacity = 0.25f });
                            content.SetColorFill(new BaseColor(128, 128, 128));
                            content.BeginText();
                            content.SetFontAndSize(baseFont, fontSize * scale);
                            // The raw Tm operator rotates the text 45 degrees and places it at x,
                            // with y measured down from the page top.
                            content.SetLiteral(string.Format(CultureInfo.InvariantCulture, "0.7071068 0.7071068 -0.7071068 0.7071068 {0:0.0000} {1:0.0000} Tm\n", x, size.Height - y));
                            content.ShowText(text);
                            content.EndText();
                            content.RestoreState();
                        }
                    }
                }
                // The stamped copy goes to a separate file and is copied over the source only
                // after the reader and stamper are disposed, because the reader still has the
                // source open until then.
                File.Copy(temporary, path, true);
            } finally {
                TryDelete(temporary);
            }
        }

        /// <summary>
        /// Delete failures are swallowed so cleanup in finally never hides the real outcome.
        /// </summary>
        private static void TryDelete(string path) {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }
    }
}
