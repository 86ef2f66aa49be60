/*
 * Signs every PDF listed in a manifest with two seals through a token-backed signing COM API. The
 * run reads the manifest and PIN, logs in, checks the token certificate's serial, fetches seal
 * data from a remote seal service, optionally watermarks each file, then applies a type 1 and a
 * type 2 seal and re-verifies the file. SignAll passes the logged-in api object down to SignOne,
 * which builds each signature with its own PDF COM object, hashes the stamper output with SHA-1,
 * has the token sign that digest as PKCS#7, and writes the result through a temporary file.
 * AddSealsFromText and TryAddSeal pull seals out of the service response by trying many encodings,
 * keeping the first seal found for each type. Each written signature is checked by decoding the
 * PKCS#7 blobs embedded in the PDF bytes and comparing signer serials, and progress goes to
 * standard output as HEADLESS stage lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace AutoBidNorravikComHost {
    /// <summary>
    /// State is local to SignAll or passed as arguments; the only shared members are the read-only
    /// compiled regex fields at the end of the class.
    /// </summary>
    internal static class TgPdfSigner {
        /// <summary>
        /// Passed to NativeComFactory.Create together with the DLL path taken from the manifest.
        /// </summary>
        private const string SofClassId = "{1246FA8B-41FD-4B45-90B8-47ED9772A1CD}";

        /// <summary>
        /// Reads the manifest keys pin_env, sof_dll, account, cert_serial, seal_server, seal_port,
        /// watermark, company_position, legal_position and files. Any failure throws and stops the
        /// run, so files processed before the failing one stay signed and later ones are untouched.
        /// </summary>
        public static void SignAll(string manifestPath) {
            var manifest = Program.ReadObject(manifestPath);
            var pinEnv = Program.Value(manifest, "pin_env");
            // The PIN comes from the environment variable named in the manifest; the finally block
            // clears that variable for this process whether or not signing succeeds.
            var pin = Program.ReadEphemeralPin(pinEnv);
            var sofDll = Program.Value(manifest, "sof_dll");
            // The DLL path is checked before any COM object is created, so a bad path fails
            // without needing logout or release.
            if (string.IsNullOrWhiteSpace(sofDll) || !File.Exists(sofDll))
                throw new FileNotFoundException("Configured TGSOFSignApi.dll was not found.", sofDll);
            var account = Program.Value(manifest, "account");
            object sof = null;
            WatermarkHost watermarkHost = null;
            try {
                sof = NativeComFactory.Create(sofDll, SofClassId);
                dynamic api = sof;
                Emit("SOF_DLL", sofDll);
                // After the sign method is selected, it is read back, and the run stops unless the
                // API reports SHA1_RSA, which matches the SHA-1 digest that SignOne computes.
                api.SOF_SetSignWayAndDll(3, "");
                api.SOF_SetSignMethod((short)2);
                if (!string.Equals(Convert.ToString(api.SOF_GetSignMethod(), System.Globalization.CultureInfo.InvariantCulture),
                    "SHA1_RSA", StringComparison.Ordinal))
                    throw new InvalidOperationException("Unable to select SHA1_RSA.");
                Emit("LOGIN_BEGIN", account);
                // Login uses its own convention: only -1 counts as success, and any other code,
                // including 0, throws with the API's error message.
                int login = Convert.ToInt32(api.SOF_Login(account, pin), System.Globalization.CultureInfo.InvariantCulture);
                if (login != -1) throw new InvalidOperationException(
                    "SOF_Login failed, code=" + login + ", detail=" +
                    Convert.ToString(api.SOF_GetErrorMessage(), System.Globalization.CultureInfo.InvariantCulture));
                Emit("LOGIN_OK", account);
                string certB64 = Convert.ToString(api.SOF_ExportUserCert(account), System.Globalization.CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(certB64)) throw new InvalidDataException("SOF_ExportUserCert returned empty data.");
                // The serial is read from the exported certificate. It is compared only when
                // cert_serial is set, and the comparison goes through CertificateSerialsEqual so
                // that a 0x prefix, separators, case and leading zeros do not cause a false
                // mismatch.
                string certSerial = Convert.ToString(api.SOF_GetCertInfo(certB64, 2), System.Globalization.CultureInfo.InvariantCulture);
                var expectedSerial = Program.Value(manifest, "cert_serial");
                if (!string.IsNullOrWhiteSpace(expectedSerial) && !CertificateSerialsEqual(certSerial, expectedSerial))
                    throw new InvalidDataException("Certificate serial mismatch: " + certSerial);
                Emit("CERT_OK", certSerial);
                var sealServer = Program.Value(manifest, "seal_server");
                // An empty seal_server falls back to a built-in host, and a missing port falls
                // back to 80.
                if (string.IsNullOrWhiteSpace(sealServer)) sealServer = "tsign.tseal.cn";
                int sealPort = Program.Integer(manifest, "seal_port", 80);
                // A port outside 1 to 65535 is replaced with 80 rather than rejected.
                if (sealPort < 1 || sealPort > 65535) sealPort = 80;
                // Unlike login, SOF_SetServer reports success with 0.
                int setServer = Convert.ToInt32(api.SOF_SetServer(sealServer, (short)sealPort), System.Globalization.CultureInfo.InvariantCulture);
                if (setServer != 0) throw new InvalidOperationException(
                    "SOF_SetServer failed, code=" + setServer + ", server=" + sealServer + ":" + sealPort);
                Emit("SEAL_SERVER_OK", sealServer + ":" + sealPort);
                // Keyed by seal type "1" or "2"; each value is the base64 seal data later placed
                // into the signature XML.
                var seals = new Dictionary<string, string>(StringComparer.Ordinal);
                string rawSealResponse;
                try {
                    // Retrieval, response checks and seal extraction share one wrapper, so any
                    // failure surfaces as one retrieval error carrying the inner message.
                    rawSealResponse = InvokeTgSealService(sealServer, sealPort, certB64);
                    Emit("SEAL_REMOTE_RAW", SealShape(rawSealResponse));
                    AddSealsFromText(seals, rawSealResponse, "vendor-service-original-response", certSerial, 0);
                } catch (Exception ex) {
                    throw new InvalidOperationException("Online company/legal seal retrieval failed: " + ex.Message, ex);
                }
                // Both seal types are required before any file is touched. The error lists the
                // types found in ordinal order, for example foundTypes=1.
                if (!seals.ContainsKey("1") || !seals.ContainsKey("2"))
                    throw new InvalidDataException("Online company/legal seal response is incomplete; foundTypes=" +
                        string.Join(",", new List<string>(seals.Keys).OrderBy(item => item, StringComparer.Ordinal)) +
                        "; interactive and UKey-local fallbacks are intentionally disabled.");
                string watermark = Program.Value(manifest, "watermark");
                // The host is created only when watermark text is set. On Windows it opens a
                // hidden form, which is why it is disposed in the finally block.
                if (!string.IsNullOrWhiteSpace(watermark)) watermarkHost = new WatermarkHost();
                var companyPosition = ObjectValue(manifest, "company_position");
                var legalPosition = ObjectValue(manifest, "legal_position");
                // Seeds a random start between 100000000 and 1999999999. Each signature takes the
                // next value, so file one uses sid and sid+1, file two uses sid+2 and sid+3, and
                // so on.
                long sid = new Random(Environment.TickCount * 397 ^ Guid.NewGuid().GetHashCode()).Next(100000000, 2000000000);
                foreach (var file in ObjectArray(manifest, "files")) {
                    string path = Path.GetFullPath(Program.Value(file, "path"));
                    if (!File.Exists(path)) throw new FileNotFoundException("PDF does not exist.", path);
                    // The watermark goes on before either signature, so the signed content already
                    // includes it.
                    if (watermarkHost != null) {
                        watermarkHost.Add(path, watermark);
                        Emit("WATERMARK", Path.GetFileName(path));
                    }
                    // The company seal (type 1) has to be signed first, because SignOne uses
                    // sealType as the expected cumulative count of embedded signatures: 1 after
                    // the first pass and 2 after the second. Default positions are (100,100) for
                    // the company seal and (300,100) for the legal seal.
                    SignOne(api, account, certB64, certSerial, seals["1"], 1, path,
                        Program.Integer(companyPosition, "x", 100), Program.Integer(companyPosition, "y", 100), sid++);
                    SignOne(api, account, certB64, certSerial, seals["2"], 2, path,
                        Program.Integer(legalPosition, "x", 300), Program.Integer(legalPosition, "y", 100), sid++);
                    // Re-opens the finished file with a fresh COM object and checks both
                    // signatures and the seals on every page.
                    VerifyPdf(path, certSerial);
                }
                // This equals the number processed, because any failing file throws before
                // reaching this line.
                int completed = ObjectArray(manifest, "files").Count;
                Emit("DONE", "files=" + completed);
                Console.WriteLine("YH_SIGN_ALL|DONE|files=" + completed.ToString(System.Globalization.CultureInfo.InvariantCulture));
            } finally {
                // Cleanup runs in this order: PIN variable, watermark host, token logout, COM
                // release. Each step is guarded by its own null or blank check, so a failure early
                // in the try still reaches the later steps.
                pin = null;
                if (!string.IsNullOrWhiteSpace(pinEnv))
                    Environment.SetEnvironmentVariable(pinEnv, null, EnvironmentVariableTarget.Process);
                if (watermarkHost != null) {
                    Emit("WATERMARK_HOST_DISPOSE_BEGIN", string.Empty);
                    watermarkHost.Dispose();
                    Emit("WATERMARK_HOST_DISPOSE_OK", string.Empty);
                }
                if (sof != null) {
                    Emit("SOF_LOGOUT_BEGIN", account);
                    // Logout errors are swallowed so that the COM release below still runs.
                    try { ((dynamic)sof).SOF_Logout(account); } catch { }
                    Emit("SOF_LOGOUT_OK", account);
                }
                Emit("SOF_RELEASE_BEGIN", string.Empty);
                Program.ReleaseCom(sof);
                Emit("SOF_RELEASE_OK", string.Empty);
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the key is absent or the value is not an object, so
        /// Program.Integer then falls back to the default coordinates passed by the caller.
        /// </summary>
        private static IDictionary<string, object> ObjectValue(IDictionary<string, object> values, string name) {
            object value;
            if (values == null || !values.TryGetValue(name, out value)) return new Dictionary<string, object>();
            return value as IDictionary<string, object> ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Accepts either a JSON-style array or a single object. For example, files set to one
        /// object yields a one-item list, and array items that are not objects are dropped without
        /// error.
        /// </summary>
        private static IList<IDictionary<string, object>> ObjectArray(IDictionary<string, object> values, string name) {
            object raw;
            var result = new List<IDictionary<string, object>>();
            if (values == null || !values.TryGetValue(name, out raw) || raw == null) return result;
            var array = raw as object[];
            if (array == null) {
                var single = raw as IDictionary<string, object>;
                if (single != null) result.Add(single);
                return result;
            }
            foreach (var item in array) {
                var typed = item as IDictionary<string, object>;
                if (typed != null) result.Add(typed);
            }
            return result;
        }

        /// <summary>
        /// Applies one seal to one file in place. It opens the reader, sets the signature XML and
        /// creates the stamper, then hashes the stamper content, gets a PKCS#7 from the token,
        /// validates it, embeds it, writes to a temporary file, checks the embedded serials, and
        /// finally replaces the original file.
        /// </summary>
        private static void SignOne(
            dynamic api,
            string account,
            string certB64,
            string certSerial,
            string sealB64,
            int sealType,
            string path,
            int x,
            int y,
            long sid) {
            // A new COM instance is created for each signature and released in the finally block,
            // so no reader state carries over between the two seals on the same file.
            object usb = CreateRegisteredCom("TGPDFSignLib.PDFSignImpl");
            // The temporary file sits beside the source, so the later File.Replace stays on the
            // same volume.
            string temporary = path + ".headless-sign.tmp.pdf";
            try {
                dynamic signer = usb;
                int pageCount = Convert.ToInt32(signer.GetPageNum(path), System.Globalization.CultureInfo.InvariantCulture);
                if (pageCount < 1) throw new InvalidDataException("Invalid PDF page count: " + path);
                // A one-page file gives posPage "1" and signType "1"; a five-page file gives
                // posPage "1-5" and signType "2".
                string page = pageCount == 1 ? "1" : "1-" + pageCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string signType = pageCount == 1 ? "1" : "2";
                // certB64 and sealB64 are inserted into the XML as they are; sid, position and
                // page come from the caller.
                string info = "<Signature><signType>" + signType + "</signType><algType>1</algType><sid>" +
                    sid.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                    "</sid><posPage>" + page + "</posPage><posX>" + x.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                    "</posX><posY>" + y.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                    "</posY><certB64>" + certB64 + "</certB64><sealData>" + sealB64 + "</sealData></Signature>";
                // The order matters: the reader must be set before the signature info, and the
                // stamper must exist before GetFileContent has anything to return.
                AssertResult(Convert.ToInt32(signer.SetReader(path, string.Empty), System.Globalization.CultureInfo.InvariantCulture), "SetReader");
                AssertResult(Convert.ToInt32(signer.SetSignatureInfo(info), System.Globalization.CultureInfo.InvariantCulture), "SetSignatureInfo");
                AssertResult(Convert.ToInt32(signer.CreateSignStamper(), System.Globalization.CultureInfo.InvariantCulture), "CreateSignStamper");
                // GetFileContent returns base64 text. Its decoded bytes are what gets hashed and
                // signed.
                string encoded = Convert.ToString(signer.GetFileContent(), System.Globalization.CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(encoded)) throw new InvalidDataException("GetFileContent returned empty data.");
                byte[] hash;
                using (var sha1 = System.Security.Cryptography.SHA1.Create())
                    hash = sha1.ComputeHash(Convert.FromBase64String(encoded));
                string digestB64 = Convert.ToBase64String(hash);
                // The token receives the base64 SHA-1 digest. A reply that is blank or starts with
                // ERROR: is treated as a failure.
                string p7 = Convert.ToString(api.SOF_SignDataByP7(account, digestB64, 0), System.Globalization.CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(p7) || p7.StartsWith("ERROR:", StringComparison.Ordinal))
                    throw new InvalidDataException("SOF_SignDataByP7 failed: " + p7);
                // Confirms that the PKCS#7 wraps exactly this digest and is signed by the expected
                // certificate before it is embedded in the PDF.
                AssertP7(p7, hash, certSerial);
                AssertResult(Convert.ToInt32(signer.AddSignDataEx(p7, digestB64, false), System.Globalization.CultureInfo.InvariantCulture), "AddSignDataEx");
                AssertResult(Convert.ToInt32(signer.SetOutputToPdf(temporary), System.Globalization.CultureInfo.InvariantCulture), "SetOutputToPdf");
                // A missing output, or one under 100 bytes, is treated as a failed write.
                if (!File.Exists(temporary) || new FileInfo(temporary).Length < 100)
                    throw new InvalidDataException("Signed PDF was not created: " + temporary);
                // Checks the temporary file before it replaces the original, so a bad result never
                // overwrites the source PDF.
                AssertWrittenP7Serials(temporary, certSerial, sealType);
                ReplaceFile(temporary, path);
                Emit("SIGNATURE", Path.GetFileName(path) + "|seal=" + sealType + "|pages=" + pageCount + "|sid=" + sid);
            } finally {
                Program.ReleaseCom(usb);
                // After a successful replace, the temporary file no longer exists; this only
                // removes leftovers from a failed run, and delete errors are ignored.
                if (File.Exists(temporary)) { try { File.Delete(temporary); } catch { } }
            }
        }

        /// <summary>
        /// Swaps the signed temporary file into place with File.Replace, which moves temporary onto
        /// target and keeps the old target as backup. Metadata errors are ignored, and the backup
        /// is removed both before and after the replace.
        /// </summary>
        private static void ReplaceFile(string temporary, string target) {
            string backup = target + ".headless-sign.backup.pdf";
            try {
                if (File.Exists(backup)) File.Delete(backup);
                File.Replace(temporary, target, backup, true);
                if (File.Exists(backup)) File.Delete(backup);
            } finally {
                if (File.Exists(backup)) {
                    try { File.Delete(backup); } catch { }
                }
            }
        }

        /// <summary>
        /// Wraps the ActiveX control by class ID; ControlObject exposes the live OCX object
        /// returned by GetOcx.
        /// </summary>
        private sealed class HiddenTgPdfAxHost : System.Windows.Forms.AxHost {
            public HiddenTgPdfAxHost() : base("{EAFFB28E-B6AD-4657-904D-51CD7941A3A4}") { }
            public object ControlObject { get { return GetOcx(); } }
        }

        /// <summary>
        /// Holds one PDF control for the whole run, so every file is watermarked through the same
        /// instance. On Windows the control lives in a hidden form; otherwise _form stays null, and
        /// Dispose and PumpMessages do nothing.
        /// </summary>
        private sealed class WatermarkHost : IDisposable {
            private readonly System.Windows.Forms.Form _form;
            private readonly HiddenTgPdfAxHost _control;
            private readonly object _pdf;

            public WatermarkHost() {
                // Mono mend: no ActiveX hosting off Windows; the managed stand-in control is created directly.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                    _pdf = Activator.CreateInstance(NativeComFactory.FindManagedType(null, "{EAFFB28E-B6AD-4657-904D-51CD7941A3A4}"));
                    return;
                }
                // A minimized, zero-opacity 1x1 form kept out of the taskbar, used only to give
                // the ActiveX control a window.
                _form = new System.Windows.Forms.Form {
                    ShowInTaskbar = false,
                    WindowState = System.Windows.Forms.FormWindowState.Minimized,
                    Opacity = 0,
                    Width = 1,
                    Height = 1
                };
                _control = new HiddenTgPdfAxHost { Dock = System.Windows.Forms.DockStyle.Fill };
                ((System.ComponentModel.ISupportInitialize)_control).BeginInit();
                _form.Controls.Add(_control);
                ((System.ComponentModel.ISupportInitialize)_control).EndInit();
                // The form is shown and messages are pumped before the OCX is read; if the control
                // object is still null, the constructor throws.
                _form.Show();
                System.Windows.Forms.Application.DoEvents();
                _pdf = _control.ControlObject;
                if (_pdf == null) throw new InvalidOperationException("PlugIn.PDF ActiveX control could not be initialized.");
            }

            public void Add(string path, string content) {
                dynamic pdf = _pdf;
                // Only the user text is escaped; the position, colour, font and size values are
                // fixed.
                string info = "<waterMark><type>1</type><posX>50</posX><posY>100</posY><content>" +
                    TgPdfSigner.EscapeXml(content) +
                    "</content><red>229</red><green>205</green><blue>205</blue><fontName>3</fontName><fontSize>50</fontSize></waterMark>";
                // Opens, watermarks and saves the same path in place, and each call must return 0.
                TgPdfSigner.AssertResult(Convert.ToInt32(pdf.OpenFile(path), System.Globalization.CultureInfo.InvariantCulture), "OpenFile");
                TgPdfSigner.AssertResult(Convert.ToInt32(pdf.AddFileWM(path, info), System.Globalization.CultureInfo.InvariantCulture), "AddFileWM");
                TgPdfSigner.AssertResult(Convert.ToInt32(pdf.SavePdfFile(), System.Globalization.CultureInfo.InvariantCulture), "SavePdfFile");
                // Pumps messages for 500 ms after saving, before the file size is checked.
                PumpMessages(500);
                if (!File.Exists(path) || new FileInfo(path).Length < 100)
                    throw new InvalidDataException("Watermarked PDF was not created: " + path);
            }

            /// <summary>
            /// Pumps messages between close and dispose, and the form is disposed even if disposing
            /// the control throws.
            /// </summary>
            public void Dispose() {
                if (_form == null) return;
                PumpMessages(100);
                try { _form.Close(); } catch { }
                PumpMessages(100);
                try { _control.Dispose(); } finally { _form.Dispose(); }
                PumpMessages(100);
            }

            /// <summary>
            /// Runs DoEvents at least once, then every 10 ms until the time has elapsed, so even
            /// PumpMessages(0) processes one batch.
            /// </summary>
            private static void PumpMessages(int milliseconds) {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // Mono mend: no ActiveX window, no message loop.
                var timer = System.Diagnostics.Stopwatch.StartNew();
                do {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                } while (timer.ElapsedMilliseconds < milliseconds);
            }
        }

        /// <summary>
        /// Needs at least two verify markers in GetAllSignature, a seal of both types on every page
        /// (a three-page file makes six checks), and exactly two embedded PKCS#7 signers matching
        /// the expected serial.
        /// </summary>
        private static void VerifyPdf(string path, string expectedSerial) {
            object usb = CreateRegisteredCom("TGPDFSignLib.PDFSignImpl");
            try {
                dynamic signer = usb;
                int pages = Convert.ToInt32(signer.GetPageNum(path), System.Globalization.CultureInfo.InvariantCulture);
                // CountOccurrences counts non-overlapping matches, and a null result is treated as
                // empty text, giving zero.
                if (CountOccurrences(Convert.ToString(signer.GetAllSignature(path), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, "<verify>1</verify>") < 2)
                    throw new InvalidDataException("Cryptographic signature verification failed: " + path);
                for (int page = 1; page <= pages; page++)
                    for (int type = 1; type <= 2; type++)
                        if (Convert.ToInt32(signer.GetSealNumByFilter(path, page.ToString(System.Globalization.CultureInfo.InvariantCulture), type.ToString(System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture) < 1)
                            throw new InvalidDataException("Missing visible seal: file=" + path + ", page=" + page + ", type=" + type);
                AssertWrittenP7Serials(path, expectedSerial, 2);
                Emit("PDF_OK", Path.GetFileName(path) + "|pages=" + pages);
            } finally { Program.ReleaseCom(usb); }
        }

        /// <summary>
        /// On Windows the type is resolved from the ProgID with throwOnError set, so an
        /// unregistered ProgID throws here instead of returning null.
        /// </summary>
        private static object CreateRegisteredCom(string progId) {
            // Mono mend: no ProgID registry off Windows; the managed stand-in carries the ProgID.
            Type type = Environment.OSVersion.Platform == PlatformID.Win32NT ? Type.GetTypeFromProgID(progId, true) : NativeComFactory.FindManagedType(progId, null);
            object instance = Activator.CreateInstance(type);
            if (instance == null) throw new InvalidOperationException("COM component could not be created: " + progId);
            return instance;
        }

        /// <summary>
        /// Decodes the token's PKCS#7 and requires that its content equals the SHA-1 digest byte
        /// for byte.
        /// </summary>
        private static void AssertP7(string p7B64, byte[] hash, string expectedSerial) {
            try {
                var signed = new System.Security.Cryptography.Pkcs.SignedCms();
                signed.Decode(Convert.FromBase64String(p7B64));
                byte[] content = signed.ContentInfo.Content;
                if (content.Length != hash.Length || !System.Linq.Enumerable.SequenceEqual(content, hash))
                    throw new InvalidDataException("P7 content is not the PDF SHA1 digest.");
                // Passing true checks the signature alone, without building or validating the
                // certificate chain.
                signed.CheckSignature(true);
                if (signed.Certificates.Count < 1) throw new InvalidDataException("P7 has no signing certificate.");
                if (!string.IsNullOrWhiteSpace(expectedSerial)) {
                    bool matched = false;
                    // A match on any certificate in the collection is enough.
                    foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 cert in signed.Certificates)
                        if (CertificateSerialsEqual(cert.SerialNumber, expectedSerial)) matched = true;
                    if (!matched) throw new InvalidDataException("P7 signing certificate serial mismatch.");
                }
            } catch (Exception ex) { throw new InvalidDataException("P7 validation failed: " + ex.Message, ex); }
        }

        /// <summary>
        /// Reduces a serial to upper-case hex without a 0x prefix, separators or leading zeros. For
        /// example, "0x00:1a-2B" becomes "1A2B", and "000" becomes "0". A string containing a
        /// character that is not hex, colon, dash or whitespace is returned whole in upper case,
        /// separators included.
        /// </summary>
        internal static string NormalizeCertificateSerial(string value) {
            string normalized = (value ?? string.Empty).Trim();
            if (normalized.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                normalized = normalized.Substring(2);
            var builder = new StringBuilder(normalized.Length);
            foreach (char ch in normalized) {
                if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F'))
                    builder.Append(char.ToUpperInvariant(ch));
                else if (ch != ':' && ch != '-' && !char.IsWhiteSpace(ch))
                    return normalized.ToUpperInvariant();
            }
            string digits = builder.ToString().TrimStart('0');
            return digits.Length == 0 && builder.Length > 0 ? "0" : digits;
        }

        /// <summary>
        /// Two blank serials both normalize to "" and compare as not equal, so a missing serial
        /// never counts as a match.
        /// </summary>
        internal static bool CertificateSerialsEqual(string first, string second) {
            string left = NormalizeCertificateSerial(first);
            string right = NormalizeCertificateSerial(second);
            return left.Length > 0 && string.Equals(left, right, StringComparison.Ordinal);
        }

        /// <summary>
        /// Scans the raw PDF bytes for /Contents hex strings and decodes each one as PKCS#7,
        /// returning one serial per signer.
        /// </summary>
        internal static IList<string> ExtractEmbeddedP7Serials(string path) {
            byte[] bytes = File.ReadAllBytes(path);
            // The PDF bytes are turned into a string only so that the /Contents regex can scan
            // them.
            string raw = Encoding.GetEncoding(28591).GetString(bytes);
            var serials = new List<string>();
            foreach (System.Text.RegularExpressions.Match match in PdfSignatureContents.Matches(raw)) {
                string hex = System.Text.RegularExpressions.Regex.Replace(match.Groups[1].Value, "\\s", string.Empty);
                // Hex runs shorter than 4 characters or of odd length cannot be whole bytes and
                // are skipped, as are runs that fail to parse.
                if (hex.Length < 4 || (hex.Length % 2) != 0) continue;
                byte[] value;
                try {
                    value = new byte[hex.Length / 2];
                    for (int index = 0; index < value.Length; index++)
                        value[index] = byte.Parse(hex.Substring(index * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                } catch { continue; }
                // Signature fields are usually padded with zeros past the DER object, so the blob
                // is cut to the outer SEQUENCE length before decoding.
                int derLength = DerObjectLength(value);
                if (derLength <= 0) continue;
                byte[] der = new byte[derLength];
                Buffer.BlockCopy(value, 0, der, 0, derLength);
                try {
                    var signed = new System.Security.Cryptography.Pkcs.SignedCms();
                    signed.Decode(der);
                    // The signature is checked without chain validation; blobs that fail to decode
                    // or verify throw CryptographicException and are skipped.
                    signed.CheckSignature(true);
                    if (signed.SignerInfos.Count < 1) continue;
                    System.Security.Cryptography.Pkcs.SignerInfoEnumerator signerEnumerator = signed.SignerInfos.GetEnumerator();
                    while (signerEnumerator.MoveNext()) {
                        System.Security.Cryptography.Pkcs.SignerInfo signer = signerEnumerator.Current;
                        // A signer without a certificate raises InvalidDataException, which the
                        // catch below does not handle, so it fails the whole extraction.
                        if (signer.Certificate == null || string.IsNullOrWhiteSpace(signer.Certificate.SerialNumber))
                            throw new InvalidDataException("Embedded P7 signer certificate is missing.");
                        serials.Add(signer.Certificate.SerialNumber);
                    }
                } catch (System.Security.Cryptography.CryptographicException) {
                }
            }
            return serials;
        }

        /// <summary>
        /// Requires the exact signature count and that every serial matches, so an extra or foreign
        /// signature fails as surely as a missing one.
        /// </summary>
        internal static void AssertWrittenP7Serials(string path, string expectedSerial, int expectedCount) {
            IList<string> serials = ExtractEmbeddedP7Serials(path);
            if (serials.Count != expectedCount)
                throw new InvalidDataException("Embedded P7 signature count mismatch: expected=" + expectedCount + ", actual=" + serials.Count + ", file=" + path);
            if (System.Linq.Enumerable.Any(serials, serial => !CertificateSerialsEqual(serial, expectedSerial)))
                throw new InvalidDataException("Embedded P7 signer certificate serial mismatch: file=" + path);
        }

        /// <summary>
        /// Returns the total byte length of a DER SEQUENCE (tag 0x30) starting at offset 0, or 0 if
        /// the data cannot hold it. Short form: 30 05 gives 2+5 = 7. Long form: 30 82 01 00 gives 2
        /// octets, length 256, and a total of 2+2+256 = 260.
        /// </summary>
        private static int DerObjectLength(byte[] value) {
            if (value == null || value.Length < 2 || value[0] != 0x30) return 0;
            int first = value[1];
            if ((first & 0x80) == 0) {
                int total = 2 + first;
                return total <= value.Length ? total : 0;
            }
            int octets = first & 0x7f;
            if (octets < 1 || octets > 4 || value.Length < 2 + octets) return 0;
            int length = 0;
            for (int i = 0; i < octets; i++) {
                // Stops before the next shift could push the value past int range.
                if (length > 0x7fffff) return 0;
                length = (length << 8) | value[2 + i];
            }
            long total64 = 2L + octets + length;
            // The total is computed in long, so a four-octet length cannot overflow before it is
            // compared with the buffer size.
            if (total64 > value.Length || total64 > int.MaxValue) return 0;
            return (int)total64;
        }

        /// <summary>
        /// Calls the vendor's HTTP helper by reflection to fetch the seals for the exported
        /// certificate. The response must parse as XML, carry retcode 0 and list at least one seal.
        /// </summary>
        private static string InvokeTgSealService(string server, int port, string certB64) {
            string timevale = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale");
            if (!Directory.Exists(timevale)) throw new DirectoryNotFoundException("Installed Timevale directory was not found: " + timevale);
            // Searches the vendor install directory recursively, skips copies whose parent folder
            // name starts with net and a digit (ignoring case), and takes the shortest remaining
            // path.
            string signSharp = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OrderBy(
                System.Linq.Enumerable.Where(Directory.EnumerateFiles(timevale, "TGPDFSignSharp.dll", SearchOption.AllDirectories), path =>
                    !System.Text.RegularExpressions.Regex.IsMatch(new DirectoryInfo(Path.GetDirectoryName(path)).Name, "^net[0-9]", System.Text.RegularExpressions.RegexOptions.IgnoreCase)), path => path.Length));
            if (string.IsNullOrWhiteSpace(signSharp)) throw new FileNotFoundException("Installed TGPDFSignSharp.dll was not found.");
            // The assembly is loaded from that path at runtime. Its HttpUtil.PostResponse must be
            // public and static and take the URL and request body.
            var assembly = System.Reflection.Assembly.LoadFrom(signSharp);
            Type type = assembly.GetType("TGPDFSignSharp.tgserver.util.HttpUtil", true);
            System.Reflection.MethodInfo method = type.GetMethod("PostResponse", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (method == null) throw new System.MissingMethodException("Timevale HttpUtil.PostResponse was not found.");
            // Plain HTTP to the configured host and port.
            string url = "http://" + server + ":" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/tgsign/rest/seal-rest!SOF_GetCertSeals.xml";
            string data = "<inDatas><userCert>" + EscapeXml(certB64) + "</userCert></inDatas>";
            string response;
            try {
                response = Convert.ToString(method.Invoke(null, new object[] { url, data }), System.Globalization.CultureInfo.InvariantCulture);
            } catch (System.Reflection.TargetInvocationException ex) {
                throw new InvalidOperationException("Timevale seal service request failed: " + (ex.InnerException == null ? ex.Message : ex.InnerException.Message), ex);
            }
            if (string.IsNullOrWhiteSpace(response)) throw new InvalidDataException("Timevale seal service returned an empty response.");
            var document = new System.Xml.XmlDocument();
            try { document.LoadXml(response); } catch (Exception ex) { throw new InvalidDataException("Unable to parse Timevale GetCertSeals response: " + ex.Message, ex); }
            // XPath on local-name() matches elements whatever namespace prefix the response uses.
            var retcode = document.SelectSingleNode("//*[local-name()='retcode']");
            if (retcode == null) throw new InvalidDataException("Timevale seal service response has no retcode.");
            if (!string.Equals(retcode.InnerText, "0", StringComparison.Ordinal)) {
                // The first element named message, msg or retmsg is added to the error when it has
                // text.
                var message = document.SelectSingleNode("//*[local-name()='message' or local-name()='msg' or local-name()='retmsg']");
                throw new InvalidDataException("Timevale seal service rejected GetCertSeals: retcode=" + retcode.InnerText +
                    (message == null || string.IsNullOrWhiteSpace(message.InnerText) ? string.Empty : "; message=" + message.InnerText));
            }
            var seals = document.SelectNodes("//*[local-name()='seallist']/*[local-name()='seal']");
            if (seals == null || seals.Count < 1) throw new InvalidDataException("Timevale GetCertSeals response contains no seal entries.");
            // The full response text is returned, not the seal nodes, because AddSealsFromText
            // runs its own, broader extraction over it.
            return response;
        }

        /// <summary>
        /// Tries every decoding it knows on the text and hands each candidate to TryAddSeal. Since
        /// a seal type is stored only once, earlier attempts take priority over later ones.
        /// Recursion stops once depth passes 4.
        /// </summary>
        private static void AddSealsFromText(IDictionary<string, string> seals, string text, string source, string expectedSerial, int depth) {
            if (string.IsNullOrWhiteSpace(text) || depth > 4) return;
            string trimmed = text.Trim();
            // The whole trimmed text is tried first.
            TryAddSeal(seals, trimmed, source, expectedSerial, 0);
            // The HTML-decoded and URL-decoded forms are tried only when decoding changes the
            // text, which keeps the recursion from revisiting the same string.
            string decoded = System.Net.WebUtility.HtmlDecode(trimmed);
            if (!string.Equals(decoded, trimmed, StringComparison.Ordinal))
                AddSealsFromText(seals, decoded, source + "-html", expectedSerial, depth + 1);
            if (trimmed.Contains("%")) {
                try {
                    string urlDecoded = Uri.UnescapeDataString(trimmed);
                    if (!string.Equals(urlDecoded, trimmed, StringComparison.Ordinal)) AddSealsFromText(seals, urlDecoded, source + "-url", expectedSerial, depth + 1);
                } catch { }
            }
            // Splits on "|||" or "@@@", trying each field that differs from the whole text.
            foreach (string part in System.Text.RegularExpressions.Regex.Split(trimmed, "\\|\\|\\||@@@"))
                if (!string.Equals(part, trimmed, StringComparison.Ordinal)) TryAddSeal(seals, part, source + "-field", expectedSerial, 0);
            // Any run of 300 or more base64 or url-safe characters, with line breaks allowed, is
            // tried after whitespace is removed.
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(trimmed, "[A-Za-z0-9+/_\\-\\r\\n\\t ]{300,}={0,2}"))
                TryAddSeal(seals, System.Text.RegularExpressions.Regex.Replace(match.Value, "\\s", string.Empty), source + "-base64", expectedSerial, 0);
            // Literal <Seal>…</Seal> fragments are re-encoded as base64 UTF-8 so that TryAddSeal
            // can store them like any other seal.
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(trimmed, "<Seal(?:\\s|>).*?</Seal>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline))
                TryAddSeal(seals, Convert.ToBase64String(Encoding.UTF8.GetBytes(match.Value)), source + "-xml", expectedSerial, 0);
            try {
                // The text is parsed as XML; text that is not XML throws and is ignored by the
                // empty catch.
                var document = new System.Xml.XmlDocument(); document.LoadXml(trimmed);
                foreach (System.Xml.XmlNode node in document.SelectNodes("//*")) {
                    if (System.Text.RegularExpressions.Regex.IsMatch(node.LocalName, "^(sealData|sealInfo|data|imgContent|response|outData)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                        string value = node.InnerText;
                        TryAddSeal(seals, value, source + "-node-" + node.LocalName, expectedSerial, 0);
                        // Inner text of response or outData elements may be base64-wrapped XML. It
                        // is decoded if it looks like base64 and then fed back in one level
                        // deeper; otherwise the raw text is used.
                        if (System.Text.RegularExpressions.Regex.IsMatch(node.LocalName, "^(response|outData)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase) && !string.IsNullOrWhiteSpace(value)) {
                            string candidate = value;
                            try { string compact = System.Text.RegularExpressions.Regex.Replace(value, "\\s", string.Empty); if (Base64Text.IsMatch(compact)) candidate = Encoding.UTF8.GetString(Convert.FromBase64String(NormalizeBase64(compact))); } catch { candidate = value; }
                            if (!string.Equals(candidate, trimmed, StringComparison.Ordinal)) AddSealsFromText(seals, candidate, source + "-node-" + node.LocalName, expectedSerial, depth + 1);
                        }
                    }
                }
            } catch { }
            // Handles JSON-like "key":"value" pairs, unescaping \/ and dropping literal \r and \n
            // before trying the value.
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(trimmed, "[\"'](?:sealData|sealInfo|data|response)[\"']\\s*:\\s*[\"']([^\"']+)[\"']", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline)) {
                string value = match.Groups[1].Value.Replace("\\/", "/").Replace("\\r", string.Empty).Replace("\\n", string.Empty);
                TryAddSeal(seals, value, source + "-json", expectedSerial, 0);
            }
        }

        /// <summary>
        /// Accepts seal XML that starts with &lt;Seal, given as raw XML, hex, base64, UTF-16 text
        /// in base64, or gzip in base64. It stores base64 of the raw bytes under the PropertyInfo
        /// type and swallows every error, so a bad candidate is simply skipped.
        /// </summary>
        private static void TryAddSeal(IDictionary<string, string> seals, string candidate, string source, string expectedSerial, int depth) {
            if (string.IsNullOrWhiteSpace(candidate) || depth > 3) return;
            try {
                string text = candidate.Trim();
                string xml;
                byte[] raw;
                if (SealXmlStart.IsMatch(text)) {
                    xml = text; raw = Encoding.UTF8.GetBytes(xml); text = Convert.ToBase64String(raw);
                } else if (HexText.IsMatch(text)) {
                    raw = new byte[text.Length / 2];
                    for (int index = 0; index < raw.Length; index++) raw[index] = Convert.ToByte(text.Substring(index * 2, 2), 16);
                    xml = Encoding.UTF8.GetString(raw); text = Convert.ToBase64String(raw);
                } else {
                    // Anything else is treated as base64 after whitespace removal and url-safe
                    // normalization.
                    text = System.Text.RegularExpressions.Regex.Replace(text, "\\s", string.Empty);
                    raw = Convert.FromBase64String(NormalizeBase64(text));
                    xml = Encoding.UTF8.GetString(raw);
                    if (!SealXmlStart.IsMatch(xml)) {
                        // If UTF-8 does not give seal XML, a UTF-16 reading is tried. Only the XML
                        // changes; the stored text stays the original base64.
                        string unicodeAttempt = Encoding.Unicode.GetString(raw);
                        if (SealXmlStart.IsMatch(unicodeAttempt)) xml = unicodeAttempt;
                    }
                    // A gzip header (1F 8B) leads to decompression, and the stored text becomes
                    // base64 of the decompressed bytes.
                    if (!SealXmlStart.IsMatch(xml) && raw.Length > 2 && raw[0] == 0x1f && raw[1] == 0x8b) {
                        using (var buffer = new MemoryStream(raw)) using (var gzip = new System.IO.Compression.GZipStream(buffer, System.IO.Compression.CompressionMode.Decompress)) using (var output = new MemoryStream()) { gzip.CopyTo(output); raw = output.ToArray(); }
                        xml = Encoding.UTF8.GetString(raw); text = Convert.ToBase64String(raw);
                    }
                }
                if (!SealXmlStart.IsMatch(xml)) {
                    // Decoded output that is printable ASCII of 20 or more characters may be one
                    // more encoding layer, so it is retried, up to depth 3.
                    if (System.Text.RegularExpressions.Regex.IsMatch(xml, "^[\\x09\\x0a\\x0d\\x20-\\x7e]{20,}$"))
                        TryAddSeal(seals, xml, source + "-nested", expectedSerial, depth + 1);
                    return;
                }
                // Only the first <type> after <PropertyInfo> is read, and only types 1 and 2 are
                // kept.
                var type = System.Text.RegularExpressions.Regex.Match(xml, "<PropertyInfo>.*?<type>\\s*([0-9]+)\\s*</type>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                if (!type.Success) return;
                var key = type.Groups[1].Value;
                if (key != "1" && key != "2") return;
                var certInfo = System.Text.RegularExpressions.Regex.Match(xml, "<PropertyInfo>.*?<cert>\\s*([^<]+)\\s*</cert>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                if (certInfo.Success && !string.IsNullOrWhiteSpace(expectedSerial)) {
                    string sealSerial = certInfo.Groups[1].Value.Trim();
                    // A seal is rejected for a serial mismatch only when both its cert value and
                    // the expected serial look like 8 to 128 hex, colon, dash or space characters;
                    // other cert formats are accepted as they are.
                    if (System.Text.RegularExpressions.Regex.IsMatch(sealSerial, "^[0-9A-Fa-f:\\-\\s]{8,128}$")
                        && System.Text.RegularExpressions.Regex.IsMatch(expectedSerial, "^[0-9A-Fa-f:\\-\\s]{8,128}$")
                        && !CertificateSerialsEqual(sealSerial, expectedSerial))
                        return;
                }
                // The first seal found for each type is kept, and later candidates of the same
                // type are ignored.
                if (!seals.ContainsKey(key)) { seals[key] = text; Emit("SEAL_" + key, source + "|bytes=" + raw.Length); }
            } catch { }
        }

        /// <summary>
        /// Maps url-safe characters to standard base64 and pads with "=" to a multiple of 4; for
        /// example, "ab-_cd" becomes "ab+/cd==".
        /// </summary>
        private static string NormalizeBase64(string value) {
            string normalized = value.Replace('-', '+').Replace('_', '/');
            while (normalized.Length % 4 != 0) normalized += "=";
            return normalized;
        }

        /// <summary>
        /// Builds a log summary of the response without its content: which delimiters and markers
        /// appear, and for each split part its length, kind and, for base64, the decoded size and
        /// up to the first six bytes in hex. For example:
        /// length=900;shape=pipe-delimiter;parts=0:40:hex/1:856:base64:decoded=642:magic=….
        /// </summary>
        private static string SealShape(string text) {
            if (text == null) return "length=0";
            var shape = new List<string>();
            if (text.Contains("@@@")) shape.Add("at-delimiter");
            if (text.Contains("|||")) shape.Add("pipe-delimiter");
            if (System.Text.RegularExpressions.Regex.IsMatch(text, "<seal", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) shape.Add("xml-seal");
            if (System.Text.RegularExpressions.Regex.IsMatch(text, "sealData", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) shape.Add("sealData");
            if (text.IndexOf("%3C", StringComparison.OrdinalIgnoreCase) >= 0) shape.Add("url-xml");
            var parts = new List<string>();
            string[] split = System.Text.RegularExpressions.Regex.Split(text, "\\|\\|\\||@@@");
            for (int index = 0; index < split.Length; index++) {
                string value = System.Text.RegularExpressions.Regex.Replace(split[index], "\\s", string.Empty);
                string kind = "text"; string extra = string.Empty;
                // Hex is tested before base64, because a hex string also matches the base64
                // pattern.
                if (HexText.IsMatch(value)) kind = "hex";
                else if (value.Length >= 20 && Base64Text.IsMatch(value)) {
                    try {
                        byte[] raw = Convert.FromBase64String(NormalizeBase64(value));
                        int magicSize = Math.Min(6, raw.Length);
                        string magic = magicSize == 0 ? string.Empty : BitConverter.ToString(raw, 0, magicSize).Replace("-", string.Empty);
                        kind = "base64";
                        extra = ":decoded=" + raw.Length + ":magic=" + magic;
                    } catch { kind = "base64-invalid"; }
                }
                parts.Add(index + ":" + value.Length + ":" + kind + extra);
            }
            return "length=" + text.Length + ";shape=" + string.Join(",", shape) + ";parts=" + string.Join("/", parts);
        }

        /// <summary>
        /// Counts non-overlapping matches by moving past each one, so "aaaa" holds "aa" twice.
        /// </summary>
        private static int CountOccurrences(string text, string value) {
            int count = 0;
            int position = 0;
            while ((position = text.IndexOf(value, position, StringComparison.Ordinal)) >= 0) { count++; position += value.Length; }
            return count;
        }

        /// <summary>
        /// Treats any non-zero COM return code as a failure that names the operation.
        /// </summary>
        private static void AssertResult(int actual, string operation) {
            if (actual != 0) throw new InvalidOperationException(operation + " failed, code=" + actual);
        }

        /// <summary>
        /// Matches optional leading whitespace followed by &lt;Seal and a space or closing bracket,
        /// ignoring case, so &lt;SealInfo does not match.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex SealXmlStart =
            new System.Text.RegularExpressions.Regex("^\\s*<Seal(?:\\s|>)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        /// <summary>
        /// An even number of hex digits, at least 40.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex HexText =
            new System.Text.RegularExpressions.Regex("^(?:[0-9A-Fa-f]{2}){20,}$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// Standard or url-safe base64 with at most two padding characters; whitespace must already
        /// be removed.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex Base64Text =
            new System.Text.RegularExpressions.Regex("^[A-Za-z0-9+/_\\-]+={0,2}$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// Lazily captures the hex inside each /Contents &lt;…&gt; entry, including line breaks,
        /// which the caller then strips.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex PdfSignatureContents =
            new System.Text.RegularExpressions.Regex("/Contents\\s*<\\s*([0-9A-Fa-f\\s]+?)\\s*>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// A null input becomes an empty string, and the escaping covers the five XML special
        /// characters.
        /// </summary>
        private static string EscapeXml(string value) {
            return System.Security.SecurityElement.Escape(value ?? string.Empty) ?? string.Empty;
        }

        /// <summary>
        /// Each line has the form HEADLESS|stage|detail, and output is flushed so every stage is
        /// written immediately rather than held in a buffer.
        /// </summary>
        private static void Emit(string stage, string detail) {
            Console.WriteLine("HEADLESS|" + stage + "|" + (detail ?? string.Empty));
            Console.Out.Flush();
        }
    }
}
