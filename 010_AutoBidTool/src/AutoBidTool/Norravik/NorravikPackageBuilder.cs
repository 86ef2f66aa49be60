/*
 * Builds a bid response package from a tender archive and a list of already generated PDFs, then
 * reopens everything it wrote and checks it before reporting success. Build writes the protocol
 * members (quote XML, section XML, hardware XML, upload manifest and a SQLite database) into a
 * "package" stage folder. It writes the editable .kbjtbwj archive from a separate temp tree and
 * zips the stage into tb.zip. It then AES-encrypts tb.zip twice: once into the formal .tbwj with a
 * random key wrapped by certificates, and once into the rescue .bjtbwj with a key derived from the
 * section and organisation codes, each followed by a text footer. A single currtime string is
 * shared by tb_info_dict, both footers and the zbwj entry times, and AuditPackages recomputes
 * every derived value to compare against what is on disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Data.SQLite;
using System.Web.Script.Serialization;

namespace AutoBidTool.Norravik
{
    internal sealed partial class NorravikPackageBuilder
    {
        /// <summary>
        /// Maps a document display name to the basename used for fixed (non-imported) PDFs under
        /// generate/ and as their default upload name. Lookup is ordinal, so only an exact match is
        /// renamed; any other name is used as it stands.
        /// </summary>
        private static readonly IDictionary<string, string> PhysicalPdfBasenames = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "响应文件封面", "投标文件封面" },
            { "响应函", "投标函" },
            { "响应人诚信承诺书", "投标人诚信承诺书" },
            { "工程结算承诺书", "工程结算承诺书" }
        };

        /// <summary>
        /// Alphabet of 62 characters for random IDs and keys. 256 % 62 is 8, so ProtocolRandomName
        /// discards bytes of 248 and above, which keeps every character equally likely.
        /// </summary>
        private const string ProtocolRandomAlphabet =
            "AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsTtUuVvWwXxYyZz0123456789";

        /// <summary>
        /// POSIX st_mode bits: 0x8000 is the regular-file type (octal 100000), 0x124 is read for
        /// user, group and other (octal 444), 0x92 is write (octal 222) and 0x49 is execute (octal
        /// 111). They are combined and shifted into the upper 16 bits of ZIP external attributes.
        /// </summary>
        private const uint PythonStatRegularFile = 0x00008000;
        private const uint PythonStatReadPermissions = 0x00000124;
        private const uint PythonStatWritePermissions = 0x00000092;
        private const uint PythonStatExecutePermissions = 0x00000049;

        /// <summary>
        /// Directory that holds AutoBidTgComHost.exe, which PublicEncrypt also uses as the host's
        /// working directory. It is the only instance state, and it is why the formal-file and
        /// editable-build methods are not static.
        /// </summary>
        private readonly string _baseDir;

        public NorravikPackageBuilder(string baseDir)
        {
            _baseDir = baseDir;
        }

        /// <summary>
        /// Runs the whole pipeline in a fixed order and returns the three package paths plus the
        /// JSON report path. Any failed precondition or audit surfaces as a NorravikBidException.
        /// The stage folder, tb.zip and the report stay in outputDirectory next to the packages.
        /// </summary>
        public NorravikPackageResult Build(string tenderPath, string outputDirectory, NorravikTenderInfo tender, string companyName, string orgCode, NorravikManagerCandidate manager, NorravikCaCertificate certificate, IList<NorravikGeneratedDocument> documents)
        {
            // Rejects an empty document set, a missing manager and any PDF path that does not
            // exist before anything is written, so a failed precondition leaves outputDirectory
            // untouched.
            if (documents == null || documents.Count == 0) throw new NorravikBidException("package", "YH_PACKAGE_FILES_MISSING", "没有实际生成的PDF可打包。");
            if (manager == null) throw new NorravikBidException("package", "YH_PACKAGE_MANAGER_MISSING", "项目负责人未选定，不能构建余杭响应包。");
            foreach (NorravikGeneratedDocument item in documents)
                if (!File.Exists(item.PdfPath)) throw new NorravikBidException("package", "YH_PACKAGE_PDF_MISSING", "待打包PDF不存在：" + item.DisplayName);
            // Documents are ordered once here, using func.xml positions. The upload manifest, the
            // editable file lists and the audit all receive this same list, and the audit requires
            // that order to match tender.Documents.
            IList<NorravikGeneratedDocument> orderedDocuments = OrderDocuments(tenderPath, documents);

            Directory.CreateDirectory(outputDirectory);
            // The stage is deleted and recreated on every run so members left by an earlier build
            // cannot end up inside tb.zip.
            string stage = Path.Combine(outputDirectory, "package");
            RecreateDirectory(stage);
            // Uses the tender's preset initialization time when one exists. Otherwise it uses the
            // current Unix time in seconds with up to three decimals; "0.###" trims trailing
            // zeros, so 1700000000120 ms becomes "1700000000.12" and 1700000000000 ms becomes
            // "1700000000".
            string timestamp = string.IsNullOrWhiteSpace(tender.PackageInitializedUnixSeconds)
                ? (((decimal)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / 1000m).ToString("0.###", CultureInfo.InvariantCulture)
                : tender.PackageInitializedUnixSeconds;
            // Validates the string early: it must parse as a positive decimal below 10^10 with no
            // sign or exponent. The same text is later checked in tb_info_dict and footers and
            // converted to zbwj file times.
            ParseUnixSeconds(timestamp);
            // SHA-256 of the tender archive goes into tb_info_dict and both footers, and
            // AuditPackages compares all three against this value.
            string tenderHash = NorravikValues.HashFile(tenderPath, SHA256.Create());
            // This one dictionary instance is serialized into both the stage database and the
            // editable database. AuditPackages requires the two stored JSON texts to be identical
            // character for character.
            var tbInfo = new Dictionary<string, object>
            {
                { "tbr", companyName }, { "zzjgdm", orgCode }, { "currtime", timestamp }, { "is_jg", false }, { "certoptid", null }, { "jg_keysn", null }, { "hash", tenderHash }, { "xlh", certificate == null ? "" : certificate.OptionId }, { "zblx", tender.TenderTypeCode ?? "" }
            };

            WriteQuoteXml(Path.Combine(stage, "采购清单报价.xml"), tenderPath, tender, manager);
            // 综合文件.xml is copied only when the tender contains a non-empty copy. It is not among
            // the audited members, so its absence does not fail the build.
            byte[] comprehensiveXml = NorravikTenderInfoExtractor.ReadMember(tenderPath, "综合文件.xml");
            if (comprehensiveXml != null && comprehensiveXml.Length > 0) File.WriteAllBytes(Path.Combine(stage, "综合文件.xml"), comprehensiveXml);
            WriteTenderSection(Path.Combine(stage, "投标标段.xml"), tenderPath, companyName, orgCode);
            // Reads real hardware through WMI and throws before writing if any of the four values
            // is empty or "INVALID".
            WriteHardware(Path.Combine(stage, "yjxx.xml"));
            WriteUploads(stage, orderedDocuments);
            // The stage database holds only tb_info_dict. The table is created, then dropped and
            // recreated twice before the insert (rebuilds = 2).
            WriteDatabase(Path.Combine(stage, "ztx_zb.db"), new Dictionary<string, object> { { "tb_info_dict", tbInfo } }, 2);

            // Fourteen digits of local time. AuditPackages requires exactly this shape inside the
            // parentheses of every package name.
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // AuditPackages matches package names against the raw SectionCode, so a section code
            // that SanitizeFileName changes fails the filename check.
            string baseName = NorravikValues.SanitizeFileName(tender.SectionCode) + "(" + stamp + ")";
            string editable = Path.Combine(outputDirectory, baseName + ".kbjtbwj");
            // The editable archive is built from its own temp tree, not from the stage, so it can
            // be written before tb.zip.
            BuildEditable(tenderPath, editable, orderedDocuments, tbInfo, tender, manager);
            string zip = Path.Combine(outputDirectory, "tb.zip");
            // tb.zip is kept on disk because VerifyEnvelope re-encrypts it during the audit and
            // compares the result byte for byte with each package.
            ZipDirectory(stage, zip);
            string formal = Path.Combine(outputDirectory, baseName + ".tbwj");
            string rescue = Path.Combine(outputDirectory, baseName + ".bjtbwj");
            // Returns the exact keys and footers used, so the audit can rebuild the ciphertexts
            // and compare footers without recomputing random values.
            EnvelopeAuditMaterial envelope = CreateFormalFiles(tenderPath, zip, formal, rescue, tender, companyName, orgCode, timestamp, tenderHash);
            IDictionary<string, object> audit = AuditPackages(
                tenderPath,
                editable,
                zip,
                formal,
                rescue,
                stage,
                tender,
                companyName,
                orgCode,
                orderedDocuments,
                manager,
                certificate,
                tenderHash,
                timestamp,
                envelope);
            // Runs the comparator with the generated trio on both sides. Any DIFFERENCE check
            // becomes a NorravikBidException with up to eight failures listed; other exceptions
            // are wrapped with the comparator-failed code, and NorravikBidExceptions pass through
            // unchanged.
            try
            {
                NorravikPackageSet generated = new NorravikPackageSet
                {
                    EditablePath = editable,
                    FormalPath = formal,
                    RescuePath = rescue
                };
                NorravikPackageComparisonResult comparison = new NorravikPackageComparator().Compare(generated, generated, false);
                if (!comparison.Consistent) throw new NorravikBidException("package_audit", "YH_PACKAGE_SELF_COMPARISON_FAILED", "生成包三件套未通过离线自检：" + ComparisonFailureSummary(comparison) + "。");
                audit["comparator_self_reference_status"] = "PASS";
                audit["comparator_self_reference_checks"] = comparison.Checks.Count;
                audit["comparator_reference_kind"] = "generated_self_reference";
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex) { throw new NorravikBidException("package_audit", "YH_PACKAGE_COMPARATOR_FAILED", "Generated package trio could not pass the offline comparator gate: " + ex.Message, ex); }
            // The report marks the result as a self-audit only: authoritative_sample_compared and
            // platform_accepted are always false here, and self_reference_comparator_status is
            // PASS because any failure would already have thrown.
            Dictionary<string, object> report = new Dictionary<string, object>
            {
                { "offline_structure_passed", true },
                { "editable", editable },
                { "formal", formal },
                { "rescue", rescue },
                { "document_count", orderedDocuments.Count },
                { "tender_sha256", tenderHash },
                { "ca_option_id", certificate == null ? "" : certificate.OptionId },
                { "audit", audit },
                { "audit_mode", "self_audit" },
                { "self_reference_comparator_status", "PASS" },
                { "authoritative_sample_compared", false },
                { "authoritative_sample_status", "NOT_RUN" },
                { "authoritative_comparator", "NorravikPackageComparator" },
                { "platform_accepted", false },
                { "note", "Offline self-audit is not an authoritative original-client comparison or platform acceptance." }
            };
            string reportPath = Path.Combine(outputDirectory, "norravik_validation_report.json");
            // Written as UTF-8 without a byte-order mark.
            File.WriteAllText(reportPath, NorravikValues.Json(report), new UTF8Encoding(false));
            return new NorravikPackageResult { EditablePath = editable, FormalPath = formal, RescuePath = rescue, ValidationReportPath = reportPath };
        }

        /// <summary>
        /// Reopens each output and checks it against values recomputed from the inputs, throwing a
        /// NorravikBidException on the first mismatch. On success it returns flags, counts and
        /// SHA-256 hashes of the three packages, which Build stores in the report.
        /// </summary>
        private static IDictionary<string, object> AuditPackages(string tenderPath, string editable, string sourceZip, string formal, string rescue, string stage, NorravikTenderInfo tender, string company, string orgCode, IList<NorravikGeneratedDocument> documents, NorravikManagerCandidate manager, NorravikCaCertificate certificate, string tenderHash, string timestamp, EnvelopeAuditMaterial envelope)
        {
            foreach (string output in new[] { editable, sourceZip, formal, rescue })
                if (!File.Exists(output) || new FileInfo(output).Length == 0) throw new NorravikBidException("package_audit", "YH_PACKAGE_OUTPUT_MISSING", "Package output is missing or empty: " + output);

            // Example: section code "AB-1" requires names like "AB-1(" + 14 digits + ").tbwj". The
            // code is regex-escaped so "-" or "." in it match literally, and the match ignores
            // case.
            string expectedPattern = "^" + Regex.Escape(tender.SectionCode) + @"\([0-9]{14}\)\.(?:kbjtbwj|tbwj|bjtbwj)$";
            foreach (string package in new[] { editable, formal, rescue })
                if (!Regex.IsMatch(Path.GetFileName(package), expectedPattern, RegexOptions.IgnoreCase))
                    throw new NorravikBidException("package_audit", "YH_PACKAGE_FILENAME_INVALID", "Package filename does not match the original-client convention: " + Path.GetFileName(package));

            // Members every tb.zip must contain. 综合文件.xml is deliberately not required because
            // Build writes it only when the tender has one.
            string[] expectedMembers = { "采购清单报价.xml", "投标标段.xml", "yjxx.xml", "上传文件.xml", "ztx_zb.db" };
            foreach (string member in expectedMembers)
                if (!File.Exists(Path.Combine(stage, member))) throw new NorravikBidException("package_audit", "YH_PACKAGE_MEMBER_MISSING", "Package stage omitted " + member + ".");
            IList<XElement> upload = XDocument.Load(Path.Combine(stage, "上传文件.xml")).Descendants("cn.zhaotx.biz.entity.jc.Bizfiles").ToList();
            if (upload.Count != documents.Count) throw new NorravikBidException("package_audit", "YH_PACKAGE_DOCUMENT_COUNT_MISMATCH", "上传文件.xml document count does not match generated PDFs.");
            IList<NorravikTenderDocument> tenderDocuments = tender.Documents ?? new List<NorravikTenderDocument>();
            // The documents must equal tender.Documents pair by pair on name and type code, in the
            // same order. The "\0" separator keeps a name/type split like "A"+"BC" from matching
            // "AB"+"C".
            if (documents.Count != tenderDocuments.Count || !documents.Select(item => item.DisplayName + "\0" + item.TypeCode).SequenceEqual(tenderDocuments.Select(item => item.Name + "\0" + item.TypeCode), StringComparer.Ordinal))
                throw new NorravikBidException("package_audit", "YH_PACKAGE_DOCUMENT_TYPES_INVALID", "响应文件集合与func.xml规定的名称、类型或顺序不一致。");
            foreach (NorravikGeneratedDocument document in documents)
            {
                NorravikPdfConverter.Validate(document.PdfPath);
                string md5 = NorravikValues.HashFile(document.PdfPath, MD5.Create());
                string packagedPdf = Path.Combine(stage, document.TypeCode, md5 + ".pdf");
                // Looks up the manifest entry by type code and MD5. Two entries with the same pair
                // make SingleOrDefault throw InvalidOperationException instead of a
                // NorravikBidException.
                XElement metadata = upload.SingleOrDefault(item => (string)item.Element("lx") == document.TypeCode && (string)item.Element("md5") == md5);
                if (metadata == null || !File.Exists(packagedPdf) || !string.Equals(NorravikValues.HashFile(packagedPdf, MD5.Create()), md5, StringComparison.OrdinalIgnoreCase))
                    throw new NorravikBidException("package_audit", "YH_PACKAGE_DOCUMENT_HASH_MISMATCH", "Packaged PDF metadata or MD5 is inconsistent: " + document.DisplayName);
                // jdm must be the display name, lj the type code and dx the packaged file's byte
                // length in invariant digits, all as WriteUploads wrote them.
                if ((string)metadata.Element("jdm") != document.DisplayName || (string)metadata.Element("lj") != document.TypeCode || (string)metadata.Element("dx") != new FileInfo(packagedPdf).Length.ToString(CultureInfo.InvariantCulture))
                    throw new NorravikBidException("package_audit", "YH_PACKAGE_DOCUMENT_METADATA_INVALID", "Packaged PDF metadata is inconsistent: " + document.DisplayName);
                if (!string.Equals((string)metadata.Element("wjm") ?? "", OriginalUploadName(document), StringComparison.Ordinal))
                    throw new NorravikBidException("package_audit", "YH_PACKAGE_DOCUMENT_NAME_INVALID", "上传文件.xml contains an invalid original filename: " + document.DisplayName);
                DateTime parsedTime;
                // Only the format of lrsj (six fractional digits) is checked here. Its strict
                // increase is produced by NextUploadRecordTime but not re-verified.
                if (!DateTime.TryParseExact((string)metadata.Element("lrsj"), "yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                    throw new NorravikBidException("package_audit", "YH_PACKAGE_DOCUMENT_TIME_INVALID", "上传文件.xml包含无效lrsj。");
            }
            ValidateQuoteProtocol(Path.Combine(stage, "采购清单报价.xml"), tenderPath, tender, manager);
            ValidateHardwareProtocol(Path.Combine(stage, "yjxx.xml"));

            IDictionary<string, string> editableDatabase;
            // The editable archive is checked for archive safety, st_mode-style entry attributes
            // and the presence of ztx_zb.db. Then its database is read and compared with
            // recomputed form, manager and file state.
            using (ZipArchive editableZip = ZipFile.OpenRead(editable))
            {
                NorravikSafeZip.Validate(editableZip, ".kbjtbwj");
                ValidateZipEntryAttributes(editableZip, ".kbjtbwj");
                if (editableZip.GetEntry("ztx_zb.db") == null) throw new NorravikBidException("package_audit", "YH_EDITABLE_PACKAGE_INVALID", "The .kbjtbwj archive omitted its database or generated PDFs.");
                editableDatabase = ReadEditableDatabase(editableZip);
                ValidateEditableProtocol(editableZip, editableDatabase, tenderPath, tender, manager, documents, timestamp);
            }
            // tb.zip is checked with the same archive rules and must contain every expected
            // member.
            using (ZipArchive formalSource = ZipFile.OpenRead(sourceZip))
            {
                NorravikSafeZip.Validate(formalSource, "tb.zip");
                ValidateZipEntryAttributes(formalSource, "tb.zip");
                foreach (string member in expectedMembers)
                    if (formalSource.GetEntry(member) == null) throw new NorravikBidException("package_audit", "YH_FORMAL_SOURCE_INVALID", "Formal source archive omitted " + member + ".");
            }
            // The stage database is read from the stage folder directly. It holds only
            // tb_info_dict, while the editable database must also hold the five state tables
            // listed next.
            IDictionary<string, string> database = ReadDatabase(Path.Combine(stage, "ztx_zb.db"));
            foreach (string table in new[] { "xmxx_dict", "tb_info_dict", "XMJL_DICT", "file_dict", "tbwj_file_list", "tbwj_file_dict" })
                if (!editableDatabase.ContainsKey(table)) throw new NorravikBidException("package_audit", "YH_EDITABLE_DATABASE_INVALID", "Editable database omitted " + table + ".");
            string formalInfoJson;
            // Compares the stored JSON text ordinally, so both databases must have serialized
            // tb_info_dict identically, which holds because both came from the same dictionary
            // through ProtocolJson.
            if (!database.TryGetValue("tb_info_dict", out formalInfoJson) || !string.Equals(formalInfoJson, editableDatabase["tb_info_dict"], StringComparison.Ordinal))
                throw new NorravikBidException("package_audit", "YH_PACKAGE_DATABASE_MISMATCH", "Editable and formal-source databases contain different tb_info_dict values.");
            IDictionary<string, object> info = new JavaScriptSerializer().DeserializeObject(formalInfoJson) as IDictionary<string, object>;
            decimal currentTime;
            // Decodes tb_info_dict and checks company, organisation code (case-insensitive),
            // tender hash, certificate option ID (empty when no certificate) and currtime.
            // currtime must also parse as a decimal strictly between 0 and 10^10.
            if (info == null || NorravikValues.String(info, "tbr") != company || !string.Equals(NorravikValues.String(info, "zzjgdm"), orgCode, StringComparison.OrdinalIgnoreCase) || NorravikValues.String(info, "hash") != tenderHash || NorravikValues.String(info, "xlh") != (certificate == null ? "" : certificate.OptionId) || NorravikValues.String(info, "currtime") != timestamp || !decimal.TryParse(timestamp, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out currentTime) || currentTime <= 0m || currentTime >= 10000000000m)
                throw new NorravikBidException("package_audit", "YH_PACKAGE_DATABASE_INVALID", "tb_info_dict company, certificate, hash or Unix-seconds timestamp is inconsistent.");

            // Each package must start with exactly the ciphertext of tb.zip under its own key,
            // followed by the recorded footer.
            EnvelopeCheck formalEnvelope = VerifyEnvelope(sourceZip, formal, envelope.FormalKey);
            EnvelopeCheck rescueEnvelope = VerifyEnvelope(sourceZip, rescue, envelope.RescueKey);
            if (!string.Equals(formalEnvelope.Footer, envelope.FormalFooter, StringComparison.Ordinal) || !string.Equals(rescueEnvelope.Footer, envelope.RescueFooter, StringComparison.Ordinal))
                throw new NorravikBidException("package_audit", "YH_PACKAGE_FOOTER_MISMATCH", "Formal or rescue footer differs from the audited protocol fields.");
            // ECB with PKCS7 makes the ciphertext length depend only on the plaintext length, so
            // both envelopes of the same tb.zip must be equally long. Their hashes must differ,
            // which fails if the formal and rescue keys were the same.
            if (formalEnvelope.CipherLength != rescueEnvelope.CipherLength || string.Equals(formalEnvelope.CipherSha256, rescueEnvelope.CipherSha256, StringComparison.OrdinalIgnoreCase))
                throw new NorravikBidException("package_audit", "YH_PACKAGE_ENVELOPE_INVALID", "Formal and rescue AES envelopes have invalid cross-package relationships.");
            // Only the formal footer carries JMMW; the rescue footer carries gdmm instead.
            ValidateJmmw(formalEnvelope.Footer, envelope.RecipientCount);
            return new Dictionary<string, object>
            {
                { "editable_zip_checked", true }, { "formal_source_zip_checked", true }, { "upload_xml_md5_checked", documents.Count }, { "formal_footer_checked", true }, { "rescue_footer_checked", true }, { "quote_xml_protocol_checked", true }, { "hardware_xml_protocol_checked", true }, { "editable_state_protocol_checked", true }, { "database_cross_checked", true }, { "encrypted_payload_cross_checked", true }, { "aes_cipher_bytes", formalEnvelope.CipherLength }, { "jmmw_recipient_count", envelope.RecipientCount }, { "editable_sha256", NorravikValues.HashFile(editable, SHA256.Create()) }, { "formal_sha256", NorravikValues.HashFile(formal, SHA256.Create()) }, { "rescue_sha256", NorravikValues.HashFile(rescue, SHA256.Create()) }, { "cross_package_section_code", tender.SectionCode }, { "cross_package_company_code", orgCode }
            };
        }

        /// <summary>
        /// Regenerates the expected quote document and compares it row by row with the saved file.
        /// id and xgsj come from the random generator and the clock, so they are checked only for
        /// shape, uniqueness and strict ordering, and every other field must match exactly.
        /// </summary>
        private static void ValidateQuoteProtocol(string path, string tenderPath, NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            XDocument actual = XDocument.Load(path);
            XDocument expected = CreateQuoteDocument(tenderPath, tender, manager);
            IList<XElement> rows = actual.Root == null ? new List<XElement>() : actual.Root.Elements().ToList();
            IList<XElement> expectedRows = expected.Root == null ? new List<XElement>() : expected.Root.Elements().ToList();
            // An empty quote list is rejected even when the expected list is also empty.
            if (rows.Count != expectedRows.Count || rows.Count == 0)
                throw new NorravikBidException("package_audit", "YH_QUOTE_RECORDS_INVALID", "采购清单报价.xml记录数与采购参数不一致。");
            var ids = new HashSet<string>(StringComparer.Ordinal);
            DateTime previousUpdate = DateTime.MinValue;
            string[] fields = { "id", "lrsj", "lrr", "xgsj", "bdId", "sxmc", "sxdm", "sxh", "srz", "hh" };
            foreach (XElement row in rows)
            {
                // Element names must appear in exactly this order, with no extra or missing
                // children.
                if (!row.Elements().Select(item => item.Name.LocalName).SequenceEqual(fields, StringComparer.Ordinal)) throw new NorravikBidException("package_audit", "YH_QUOTE_FIELD_ORDER_INVALID", "采购清单报价.xml字段顺序不符合原客户端协议。");
                string id = Child(row, "id");
                // IDs must be 32 characters of A–Z and 0–9, as ProtocolRandomName(32, true)
                // produces, and no two rows may share one.
                if (!Regex.IsMatch(id, "^[A-Z0-9]{32}$", RegexOptions.CultureInvariant) || !ids.Add(id)) throw new NorravikBidException("package_audit", "YH_QUOTE_ID_INVALID", "采购清单报价.xml包含非法或重复的32位大写随机ID。");
                XElement lrsj = row.Elements().Single(item => item.Name.LocalName == "lrsj");
                XElement xgsj = row.Elements().Single(item => item.Name.LocalName == "xgsj");
                if ((string)lrsj.Attribute("class") != "sql-timestamp" || (string)xgsj.Attribute("class") != "sql-timestamp") throw new NorravikBidException("package_audit", "YH_QUOTE_TIME_CLASS_INVALID", "报价时间字段缺少class=sql-timestamp。");
                DateTime updated;
                // xgsj must parse with six fractional digits and be strictly later than the
                // previous row's value; the first row is compared against DateTime.MinValue.
                if (!DateTime.TryParseExact(xgsj.Value, "yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out updated) || updated <= previousUpdate) throw new NorravikBidException("package_audit", "YH_QUOTE_TIME_INVALID", "报价xgsj必须逐记录取时并严格递增。");
                previousUpdate = updated;
                // Rows are paired by position; IndexOf finds this row by reference, so
                // identical-looking rows still pair correctly.
                XElement expectedRow = expectedRows[rows.IndexOf(row)];
                foreach (string field in new[] { "lrsj", "lrr", "bdId", "sxmc", "sxdm", "sxh", "srz", "hh" })
                    if (Child(row, field) != Child(expectedRow, field)) throw new NorravikBidException("package_audit", "YH_QUOTE_FIELD_MISMATCH", "采购清单报价.xml字段不一致：" + field);
            }
        }

        private static void ValidateHardwareProtocol(string path)
        {
            XDocument document = XDocument.Load(path);
            // The root name and the five child names must match exactly and in this order.
            if (document.Root == null || document.Root.Name.LocalName != "cn.zhaotx.biz.entity.kb.Yjxx" || !document.Root.Elements().Select(item => item.Name.LocalName).SequenceEqual(new[] { "zb", "yp", "cpu", "mac", "jjrjsh" }, StringComparer.Ordinal))
                throw new NorravikBidException("package_audit", "YH_HARDWARE_XML_INVALID", "yjxx.xml根节点或WMI字段顺序不符合原客户端协议。");
            // jjrjsh is excluded because WriteHardware always writes it empty, which
            // EnsureHardwareValues would reject.
            Dictionary<string, string> values = document.Root.Elements()
                .Where(item => item.Name.LocalName != "jjrjsh")
                .ToDictionary(item => item.Name.LocalName, item => item.Value, StringComparer.Ordinal);
            EnsureHardwareValues(values);
        }

        /// <summary>
        /// Recomputes the five state tables of the editable database and checks the generate/,
        /// import/ and zbwj/ entries against them.
        /// </summary>
        private static void ValidateEditableProtocol(ZipArchive archive, IDictionary<string, string> rows, string tenderPath, NorravikTenderInfo tender, NorravikManagerCandidate manager, IList<NorravikGeneratedDocument> documents, string timestamp)
        {
            // EditableFormValues stamps today's local date, so this check passes only when the
            // build and the audit run on the same local date.
            object[] formState = RequiredDbObject(rows, "xmxx_dict") as object[];
            object[] expectedFormState = EditableFormValues(tenderPath, tender, manager);
            if (formState == null || !formState.Select(Text).SequenceEqual(expectedFormState.Select(Text), StringComparer.Ordinal))
                throw new NorravikBidException("package_audit", "YH_EDITABLE_FORM_STATE_INVALID", "xmxx_dict与采购参数、人员或编制日期不一致。");
            IDictionary<string, object> savedManagerState = RequiredDbObject(rows, "XMJL_DICT") as IDictionary<string, object>;
            IDictionary<string, object> expectedManagerState = ManagerState(manager);
            // The manager pool is compared by its serialized text, so key order inside each entry
            // and the order of the pool both matter.
            if (savedManagerState == null || ProtocolJson(savedManagerState) != ProtocolJson(expectedManagerState))
                throw new NorravikBidException("package_audit", "YH_EDITABLE_MANAGER_STATE_INVALID", "XMJL_DICT未保存本次企业/标段查询的完整项目负责人池。");
            IDictionary<string, object> fileState = RequiredDbObject(rows, "file_dict") as IDictionary<string, object>;
            IDictionary<string, object> filePaths = RequiredDbObject(rows, "tbwj_file_dict") as IDictionary<string, object>;
            object[] fileList = RequiredDbObject(rows, "tbwj_file_list") as object[];
            IList<string> expectedNames = documents.Select(item => item.DisplayName).ToList();
            // tbwj_file_list must list the display names in the exact order of the documents.
            if (fileState == null || filePaths == null || fileList == null || !fileList.Select(Text).SequenceEqual(expectedNames, StringComparer.Ordinal))
                throw new NorravikBidException("package_audit", "YH_EDITABLE_FILE_STATE_INVALID", "可编辑包文件列表/字典缺失或顺序不一致。");
            IList<string> treeItems = EditableItemNames(tenderPath, expectedNames);
            // file_dict keys must follow the func.xml editfile items (or the document names when
            // func.xml lists none), and tbwj_file_dict keys must follow the documents.
            if (!fileState.Keys.SequenceEqual(treeItems, StringComparer.Ordinal) || !filePaths.Keys.SequenceEqual(expectedNames, StringComparer.Ordinal))
                throw new NorravikBidException("package_audit", "YH_EDITABLE_FILE_TREE_INVALID", "file_dict或tbwj_file_dict未复现func.xml文件树。");
            var usedTimestamps = new HashSet<long>();
            foreach (NorravikGeneratedDocument document in documents)
            {
                IDictionary<string, object> path = ValueDictionary(filePaths, document.DisplayName);
                IDictionary<string, object> state = ValueDictionary(fileState, document.DisplayName);
                string importName = NorravikValues.String(path, "import");
                string originalBasename = OriginalUploadBasename(document);
                if (NorravikValues.String(path, "name") != originalBasename)
                    throw new NorravikBidException("package_audit", "YH_EDITABLE_GENERATED_NAME_INVALID", "tbwj_file_dict原始文件名不一致：" + document.DisplayName);
                if (document.Imported)
                {
                    // Import names are nine alphanumerics, a ten-digit Unix second and ".pdf"; the
                    // digits are captured to check the entry time.
                    Match match = Regex.Match(importName, "^[A-Za-z0-9]{9}(?<time>[0-9]{10})\\.pdf$", RegexOptions.CultureInvariant);
                    long seconds;
                    // Each imported document needs its own second, and file_dict must record the
                    // same import name and original basename as tbwj_file_dict.
                    if (!match.Success || !long.TryParse(match.Groups["time"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out seconds) || !usedTimestamps.Add(seconds) || NorravikValues.String(state, "import") != importName || NorravikValues.String(state, "name") != originalBasename)
                        throw new NorravikBidException("package_audit", "YH_EDITABLE_IMPORT_STATE_INVALID", "导入附件名、时间戳或file_dict关联无效：" + document.DisplayName);
                    ZipArchiveEntry sourceEntry = archive.GetEntry("import/" + importName);
                    ZipArchiveEntry pdfEntry = archive.GetEntry("generate/" + importName);
                    // Passes only when both entries exist, the import entry's ZIP time equals the
                    // seconds in its name, its bytes equal ImportSourcePath's, and they differ
                    // from the generated PDF. Any other outcome throws.
                    if (sourceEntry != null && pdfEntry != null && SameDosTime(sourceEntry.LastWriteTime.LocalDateTime, UnixLocalTime(seconds)) && EntryHash(sourceEntry, SHA256.Create()) == NorravikValues.HashFile(document.ImportSourcePath, SHA256.Create()) && EntryHash(sourceEntry, SHA256.Create()) != EntryHash(pdfEntry, SHA256.Create()))
                        continue;
                    throw new NorravikBidException("package_audit", "YH_EDITABLE_IMPORT_RELATION_INVALID", "导入附件的名称时间、原始快照或签章成品关联无效：" + document.DisplayName);
                }
                else
                {
                    // A fixed document must sit at generate/ under its physical basename, and its
                    // file_dict state must stay empty.
                    string expectedGenerated = PhysicalPdfBasename(document.DisplayName) + ".pdf";
                    if (importName != expectedGenerated || NorravikValues.String(state, "import").Length != 0 || NorravikValues.String(state, "name").Length != 0 || archive.GetEntry("generate/" + expectedGenerated) == null)
                        throw new NorravikBidException("package_audit", "YH_EDITABLE_GENERATED_STATE_INVALID", "固定PDF的导入/生成状态不一致：" + document.DisplayName);
                }
            }
            // Every file under zbwj/ must carry currtime as its ZIP time, and at least one such
            // file must exist.
            DateTime tenderTime = UnixLocalTime(ParseUnixSeconds(timestamp));
            IList<ZipArchiveEntry> tenderEntries = archive.Entries.Where(item => item.FullName.StartsWith("zbwj/", StringComparison.Ordinal) && !item.FullName.EndsWith("/", StringComparison.Ordinal)).ToList();
            if (tenderEntries.Count == 0 || tenderEntries.Any(item => !SameDosTime(item.LastWriteTime.LocalDateTime, tenderTime)))
                throw new NorravikBidException("package_audit", "YH_EDITABLE_TENDER_TIME_INVALID", "zbwj条目的ZIP时间未复用tb_info_dict.currtime。");
        }

        /// <summary>
        /// Fetches a table's JSON and decodes it. A missing table and invalid JSON both become a
        /// NorravikBidException with the database-invalid code. The length limit is raised to
        /// int.MaxValue so large state tables are not rejected by the serializer's default limit.
        /// </summary>
        private static object RequiredDbObject(IDictionary<string, string> rows, string name)
        {
            string json;
            if (!rows.TryGetValue(name, out json)) throw new NorravikBidException("package_audit", "YH_EDITABLE_DATABASE_INVALID", "Editable database omitted " + name + ".");
            try { return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json); }
            catch (Exception ex) { throw new NorravikBidException("package_audit", "YH_EDITABLE_DATABASE_INVALID", name + "不是有效JSON。", ex); }
        }

        /// <summary>
        /// Returns the nested dictionary stored under key, and throws when the key is missing or
        /// its value is not a JSON object.
        /// </summary>
        private static IDictionary<string, object> ValueDictionary(IDictionary<string, object> values, string key)
        {
            object value;
            IDictionary<string, object> item = values != null && values.TryGetValue(key, out value) ? value as IDictionary<string, object> : null;
            if (item == null) throw new NorravikBidException("package_audit", "YH_EDITABLE_FILE_STATE_INVALID", "可编辑包缺少文件状态：" + key);
            return item;
        }

        private static bool SameDosTime(DateTime left, DateTime right)
        {
            // ZIP's DOS timestamp has two-second resolution. Normalize both sides explicitly
            // instead of attempting to approximate the original file-system's finer precision.
            DateTime normalizedLeft = new DateTime(left.Year, left.Month, left.Day, left.Hour, left.Minute, left.Second / 2 * 2);
            // Examples: 10:15:37 and 10:15:36 both become 10:15:36 and compare equal, while
            // 10:15:35 and 10:15:36 become :34 and :36 and differ even though they are one second
            // apart. Milliseconds are always dropped.
            DateTime normalizedRight = new DateTime(right.Year, right.Month, right.Day, right.Hour, right.Minute, right.Second / 2 * 2);
            return normalizedLeft == normalizedRight;
        }

        /// <summary>
        /// Returns a missing child as "". Two children with the same name make SingleOrDefault
        /// throw.
        /// </summary>
        private static string Child(XElement row, string name)
        {
            XElement value = row.Elements().SingleOrDefault(item => item.Name.LocalName == name);
            return value == null ? "" : value.Value;
        }
        /// <summary>
        /// Hashes an archive entry's content as lowercase hex and disposes the algorithm
        /// afterwards, so each call needs a fresh instance.
        /// </summary>
        private static string EntryHash(ZipArchiveEntry entry, HashAlgorithm algorithm) { using (algorithm) using (Stream stream = entry.Open()) return string.Concat(algorithm.ComputeHash(stream).Select(item => item.ToString("x2", CultureInfo.InvariantCulture))); }

        /// <summary>
        /// SQLite needs a file path, so the entry is copied to a uniquely named temp file, read,
        /// and then deleted. Errors during deletion are ignored so they cannot hide the read
        /// result.
        /// </summary>
        private static IDictionary<string, string> ReadEditableDatabase(ZipArchive archive)
        {
            string path = Path.Combine(Path.GetTempPath(), "autobid-yh-audit-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                ZipArchiveEntry entry = archive.GetEntry("ztx_zb.db");
                if (entry == null) throw new NorravikBidException("package_audit", "YH_EDITABLE_DATABASE_MISSING", "Editable package omitted ztx_zb.db.");
                using (Stream source = entry.Open()) using (FileStream target = File.Create(path)) source.CopyTo(target);
                return ReadDatabase(path);
            }
            finally { try { if (File.Exists(path)) File.Delete(path); } catch { } }
        }

        /// <summary>
        /// Returns every row of ztx_zb as name → data, opened read-only. A NULL data becomes "",
        /// and when a name repeats, the later row wins.
        /// </summary>
        private static IDictionary<string, string> ReadDatabase(string path)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;Read Only=True;"))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT name,data FROM ztx_zb", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read()) result[reader.GetString(0)] = reader.IsDBNull(1) ? "" : reader.GetString(1);
            }
            return result;
        }

        /// <summary>
        /// Re-encrypts sourceZip with key into a temp file and requires the package to start with
        /// those exact bytes followed by a newline. The returned footer is decoded from that
        /// newline onward, so it begins with "\n" just like the footers CreateFormalFiles appends.
        /// </summary>
        private static EnvelopeCheck VerifyEnvelope(string sourceZip, string responsePath, byte[] key)
        {
            string expected = Path.Combine(Path.GetTempPath(), "autobid-yh-envelope-" + Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                EncryptFile(sourceZip, expected, key);
                byte[] cipher = File.ReadAllBytes(expected);
                byte[] package = File.ReadAllBytes(responsePath);
                if (package.Length <= cipher.Length || package[cipher.Length] != 0x0A)
                    throw new NorravikBidException("package_audit", "YH_PACKAGE_ENVELOPE_BOUNDARY_INVALID", "Encrypted response has no exact footer boundary: " + responsePath);
                for (int index = 0; index < cipher.Length; index++)
                    if (package[index] != cipher[index]) throw new NorravikBidException("package_audit", "YH_PACKAGE_CIPHERTEXT_MISMATCH", "AES envelope does not match tb.zip: " + responsePath);
                string footer = Encoding.UTF8.GetString(package, cipher.Length, package.Length - cipher.Length);
                string hash;
                using (SHA256 sha256 = SHA256.Create()) hash = string.Concat(sha256.ComputeHash(cipher).Select(item => item.ToString("x2", CultureInfo.InvariantCulture)));
                return new EnvelopeCheck { CipherLength = cipher.Length, CipherSha256 = hash, Footer = footer };
            }
            finally { try { if (File.Exists(expected)) File.Delete(expected); } catch { } }
        }

        internal static void ValidateJmmw(string footer, int expectedRecipients)
        {
            // The lazy pattern takes the first JMMW element only.
            Match match = Regex.Match(footer ?? "", "<JMMW>([\\s\\S]*?)</JMMW>", RegexOptions.CultureInvariant);
            if (!match.Success) throw new NorravikBidException("package_audit", "YH_JMMW_INVALID", "Formal footer omitted JMMW.");
            IDictionary<string, object> recipients = new JavaScriptSerializer().DeserializeObject(match.Groups[1].Value) as IDictionary<string, object>;
            // The recipient count must equal the number recorded at build time and be at least
            // one.
            if (recipients == null || recipients.Count != expectedRecipients || recipients.Count == 0) throw new NorravikBidException("package_audit", "YH_JMMW_INVALID", "JMMW recipient set is empty or inconsistent.");
            foreach (KeyValuePair<string, object> recipient in recipients)
            {
                string cipher = Convert.ToString(recipient.Value, CultureInfo.InvariantCulture);
                // Empty ciphertexts are skipped because PublicEncrypt accepts an empty result for
                // center certificates and keeps it in the payload.
                if (string.IsNullOrWhiteSpace(cipher)) continue;
                byte[] raw;
                try { raw = Convert.FromBase64String(cipher); }
                catch (Exception ex) { throw new NorravikBidException("package_audit", "YH_JMMW_INVALID", "JMMW recipient ciphertext is not Base64: " + recipient.Key, ex); }
                // 0x30 is the DER tag of an ASN.1 SEQUENCE, the outer structure of a CMS message,
                // so only the first byte is checked.
                if (raw.Length == 0 || raw[0] != 0x30) throw new NorravikBidException("package_audit", "YH_JMMW_INVALID", "JMMW recipient ciphertext is not DER/CMS: " + recipient.Key);
            }
        }

        /// <summary>
        /// Copies each PDF to stage/&lt;TypeCode&gt;/&lt;md5&gt;.pdf and writes one Bizfiles record
        /// per document into 上传文件.xml. id and lrr are written empty, and the five status flags are
        /// fixed.
        /// </summary>
        private void WriteUploads(string stage, IList<NorravikGeneratedDocument> documents)
        {
            XElement root = new XElement("list");
            DateTime previousRecord = DateTime.MinValue;
            foreach (NorravikGeneratedDocument item in documents)
            {
                string md5 = NorravikValues.HashFile(item.PdfPath, MD5.Create());
                string folder = Path.Combine(stage, item.TypeCode);
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, md5 + ".pdf");
                CopyFileLikePythonShutil(item.PdfPath, target);
                // Record times are strictly increasing even when several documents are written
                // within the same clock tick.
                DateTime lrsj = NextUploadRecordTime(DateTime.Now, previousRecord);
                previousRecord = lrsj;
                root.Add(new XElement("cn.zhaotx.biz.entity.jc.Bizfiles",
                    E("id", ""), E("lrsj", lrsj.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture), new XAttribute("class", "sql-timestamp")), E("lrr", ""), E("jdm", item.DisplayName), E("lx", item.TypeCode), E("lj", item.TypeCode), E("md5", md5), E("dx", new FileInfo(target).Length.ToString(CultureInfo.InvariantCulture)), E("wjm", OriginalUploadName(item)), E("zbrzt", "0"), E("tbrzt", "1"), E("zbdlzt", "0"), E("gsjgzt", "0"), E("ptyzrzt", "0")));
            }
            SaveXml(Path.Combine(stage, "上传文件.xml"), root);
        }

        /// <summary>
        /// Truncates to whole microseconds (10 ticks) to match the six fractional digits written
        /// out. If the result is not later than previous, it returns previous plus one second; for
        /// example, a previous value of 12:00:00.123456 followed by the same clock reading gives
        /// 12:00:01.123456.
        /// </summary>
        internal static DateTime NextUploadRecordTime(DateTime current, DateTime previous)
        {
            const long rounding = 10;
            DateTime observed = new DateTime(current.Ticks - (current.Ticks % rounding), current.Kind);
            return observed <= previous ? previous.AddSeconds(1d) : observed;
        }

        /// <summary>
        /// Lists DIFFERENCE checks as scope/name(detail), filling in defaults for blank fields.
        /// Example: with 11 failures, the first 8 are joined by "；" and "；另有3项" is appended; with
        /// none, a fixed message is returned.
        /// </summary>
        internal static string ComparisonFailureSummary(NorravikPackageComparisonResult comparison)
        {
            IList<string> failures = comparison.Checks
                .Where(item => string.Equals(item.Status, "DIFFERENCE", StringComparison.Ordinal))
                .Select(item =>
                {
                    string scope = string.IsNullOrWhiteSpace(item.Scope) ? "UNKNOWN" : item.Scope.Trim();
                    string name = string.IsNullOrWhiteSpace(item.Name) ? "unnamed check" : item.Name.Trim();
                    string detail = string.IsNullOrWhiteSpace(item.Detail) ? "" : "（" + item.Detail.Trim() + "）";
                    return scope + "/" + name + detail;
                })
                .ToList();
            if (failures.Count == 0) return "比较器未提供失败检查项";
            string suffix = failures.Count > 8 ? "；另有" + (failures.Count - 8).ToString() + "项" : "";
            return string.Join("；", failures.Take(8)) + suffix;
        }

        private static void WriteQuoteXml(string path, string tenderPath, NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            CreateQuoteDocument(tenderPath, tender, manager).Save(path);
        }

        /// <summary>
        /// Emits one quote row per procurement row except the compile-date row. The value comes
        /// from QuoteValues by code (case-insensitive), or else from the row's srz. A manager row
        /// gets the manager's name and is followed by two extra rows carrying the ID number (sfzh)
        /// and the personnel ID (qyryid).
        /// </summary>
        internal static XDocument CreateQuoteDocument(string tenderPath, NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            if (tender == null || manager == null) throw new NorravikBidException("package", "YH_QUOTE_CONTEXT_MISSING", "报价XML缺少发包信息或项目负责人。");
            IDictionary<string, string> zb = QuoteValues(tender, manager);
            XElement root = new XElement("list");
            DateTime previousUpdate = DateTime.MinValue;
            foreach (IDictionary<string, string> item in ProcurementRows(tenderPath, tender))
            {
                string code = Get(item, "sxdm"); string title = Get(item, "sxmc");
                if (IsCompileDate(title, code)) continue;
                string value;
                if (!zb.TryGetValue(code, out value)) value = Get(item, "srz");
                bool managerRow = string.Equals(code, "xmjl", StringComparison.OrdinalIgnoreCase) || string.Equals(title, "项目负责人", StringComparison.Ordinal);
                AddQuote(root, tender.BlockId, item, title, code, managerRow ? manager.Name : value, ref previousUpdate);
                if (managerRow)
                {
                    AddQuote(root, tender.BlockId, item, "身份证号", "sfzh", manager.IdNumber, ref previousUpdate);
                    AddQuote(root, tender.BlockId, item, "企业人员id", "qyryid", manager.ApiId, ref previousUpdate);
                }
            }
            return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        }

        private static void AddQuote(XElement root, string blockId, IDictionary<string, string> source, string title, string code, string value, ref DateTime previous)
        {
            // xgsj comes from the clock at each call. If it has not moved past the previous row,
            // it is pushed 10 ticks (one microsecond) later so the audit's strict-increase rule
            // holds.
            DateTime updated = DateTime.Now;
            if (updated <= previous) updated = previous.AddTicks(10);
            previous = updated;
            root.Add(new XElement("cn.zhaotx.biz.entity.tb.Cgqdbj",
                E("id", ProtocolRandomName(32, true)), E("lrsj", Get(source, "lrsj"), new XAttribute("class", "sql-timestamp")), E("lrr", Get(source, "lrr")), E("xgsj", updated.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture), new XAttribute("class", "sql-timestamp")), E("bdId", blockId), E("sxmc", title), E("sxdm", code), E("sxh", Get(source, "sxh")), E("srz", value), E("hh", Get(source, "hh"))));
        }

        /// <summary>
        /// Builds the code → value map shared by the quote XML and the editable form state: project
        /// name, quote, manager name, construction worker and safety officer names and IDs,
        /// duration without its unit, and quality target.
        /// </summary>
        private static IDictionary<string, string> QuoteValues(NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            IDictionary<string, object> personnel = manager.PersonnelPayload;
            IDictionary<string, object> worker = NorravikValues.Dictionary(personnel, "construction_worker");
            IDictionary<string, object> safety = NorravikValues.Dictionary(personnel, "safety_officer");
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "xm", tender.ProjectName ?? "" }, { "tb", tender.Quote ?? "" }, { "xmjl", manager.Name ?? "" }, { "sgy", NorravikValues.String(worker, "name") }, { "sgysfz", PersonId(worker) }, { "aqy", NorravikValues.String(safety, "name") }, { "aqysfz", PersonId(safety) }, { "gq", NorravikTenderInfoExtractor.DurationWithoutUnit(tender.Duration) }, { "zlmb", tender.Quality ?? "" }
            };
        }

        private static string PersonId(IDictionary<string, object> person)
        {
            // Takes the ID from id_card_no or id_number through NorravikValues.First and
            // upper-cases it.
            return NorravikValues.First(NorravikValues.String(person, "id_card_no"), NorravikValues.String(person, "id_number")).ToUpperInvariant();
        }

        /// <summary>
        /// Starts from the tender's procurement parameters, copied into case-insensitive
        /// dictionaries. Then, for each row whose sxdm also appears in 采购清单.xml, it overwrites srz,
        /// lrsj, lrr, sxh and hh with that file's trimmed values. Without the file, the parameters
        /// are returned as they are.
        /// </summary>
        private static IList<IDictionary<string, string>> ProcurementRows(string tenderPath, NorravikTenderInfo tender)
        {
            var rows = new List<IDictionary<string, string>>();
            foreach (IDictionary<string, string> item in tender.ProcurementParameters ?? new List<IDictionary<string, string>>())
                rows.Add(new Dictionary<string, string>(item, StringComparer.OrdinalIgnoreCase));
            byte[] data = NorravikTenderInfoExtractor.ReadMember(tenderPath, "采购清单.xml");
            if (data == null || data.Length == 0) return rows;
            XDocument document;
            using (var stream = new MemoryStream(data, false)) document = XDocument.Load(stream);
            var sourceRows = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement row in document.Root == null ? Enumerable.Empty<XElement>() : document.Root.Elements())
            {
                IDictionary<string, string> values = row.Elements().ToDictionary(item => item.Name.LocalName, item => (item.Value ?? "").Trim(), StringComparer.OrdinalIgnoreCase);
                string code = Get(values, "sxdm"); if (code.Length == 0) continue;
                // A repeated sxdm in 采购清单.xml would make the overlay ambiguous, so it stops the
                // build.
                if (sourceRows.ContainsKey(code)) throw new NorravikBidException("package", "YH_QUOTE_SOURCE_AMBIGUOUS", "采购清单包含重复字段：" + code);
                sourceRows[code] = values;
            }
            foreach (IDictionary<string, string> row in rows)
            {
                IDictionary<string, string> source;
                if (!sourceRows.TryGetValue(Get(row, "sxdm"), out source)) continue;
                foreach (string field in new[] { "srz", "lrsj", "lrr", "sxh", "hh" }) row[field] = Get(source, field);
            }
            return rows;
        }

        /// <summary>
        /// Produces one value per procurement row, in row order. A compile-date row gets today's
        /// date in "yyyy-M-d" (no zero padding, e.g. 2025-3-7) and a manager row gets "name||ID".
        /// When no compile-date row exists, the date is appended as the last value.
        /// </summary>
        internal static object[] EditableFormValues(string tenderPath, NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            IDictionary<string, string> values = QuoteValues(tender, manager);
            var result = new List<object>(); bool compileDate = false;
            foreach (IDictionary<string, string> item in ProcurementRows(tenderPath, tender))
            {
                string code = Get(item, "sxdm"), title = Get(item, "sxmc"); string value;
                if (IsCompileDate(title, code)) { compileDate = true; result.Add(DateTime.Now.ToString("yyyy-M-d", CultureInfo.InvariantCulture)); }
                else if (string.Equals(code, "xmjl", StringComparison.OrdinalIgnoreCase) || string.Equals(title, "项目负责人", StringComparison.Ordinal)) result.Add(manager.Name + "||" + manager.IdNumber);
                else result.Add(values.TryGetValue(code, out value) ? value : Get(item, "srz"));
            }
            if (!compileDate) result.Add(DateTime.Now.ToString("yyyy-M-d", CultureInfo.InvariantCulture));
            return result.ToArray();
        }

        private static bool IsCompileDate(string title, string code)
        {
            // A row counts as the compile date by its exact title or by code bzrq or date,
            // ignoring case.
            return string.Equals(title, "编制日期", StringComparison.Ordinal) || string.Equals(code, "bzrq", StringComparison.OrdinalIgnoreCase) || string.Equals(code, "date", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the XMJL_DICT pool keyed by trimmed name plus upper-cased ID. It falls back to
        /// the selected manager when no candidate list was supplied.
        /// </summary>
        internal static IDictionary<string, object> ManagerState(NorravikManagerCandidate selected)
        {
            var roster = new Dictionary<string, object>(StringComparer.Ordinal);
            IList<NorravikManagerCandidate> candidates = selected.AvailableCandidates == null || selected.AvailableCandidates.Count == 0
                ? new[] { selected } : selected.AvailableCandidates;
            foreach (NorravikManagerCandidate candidate in candidates)
            {
                string name = (candidate.Name ?? "").Trim(), doc = (candidate.IdNumber ?? "").Trim().ToUpperInvariant();
                // Candidates missing a name or an ID are left out of the pool, while a repeated
                // name+ID key stops the build.
                if (name.Length == 0 || doc.Length == 0) continue;
                string key = name + doc;
                if (roster.ContainsKey(key)) throw new NorravikBidException("package", "YH_MANAGER_POOL_AMBIGUOUS", "项目负责人接口返回重复人员：" + name);
                roster[key] = new Dictionary<string, object>
                {
                    { "zjh", doc }, { "zt", candidate.Status ?? "" }, { "id", candidate.ApiId ?? "" }, { "xm", name }
                };
            }
            string selectedKey = (selected.Name ?? "").Trim() + (selected.IdNumber ?? "").Trim().ToUpperInvariant();
            // The selected manager is always present in the result, even if it was skipped above
            // for a blank field.
            if (!roster.ContainsKey(selectedKey))
                roster[selectedKey] = new Dictionary<string, object>
                {
                    { "zjh", (selected.IdNumber ?? "").Trim().ToUpperInvariant() }, { "zt", selected.Status ?? "" }, { "id", selected.ApiId ?? "" }, { "xm", (selected.Name ?? "").Trim() }
                };
            return roster;
        }

        /// <summary>
        /// Takes the WMI query as a delegate so hardware reads can be replaced. The MAC comes from
        /// the first IP-enabled adapter that has a default gateway, or else from the first adapter
        /// whose MAC is longer than five characters. Any query failure yields "INVALID", which
        /// EnsureHardwareValues then rejects.
        /// </summary>
        internal static IDictionary<string, string> CollectHardware(Func<string, IList<IDictionary<string, object>>> query)
        {
            if (query == null) throw new ArgumentNullException("query");
            string mac;
            try
            {
                mac = query("Win32_NetworkAdapterConfiguration")
                    .Where(item => IsTrue(ValueObject(item, "IPEnabled")) && NonEmptySequence(ValueObject(item, "DefaultIPGateway")))
                    .Select(item => Text(ValueObject(item, "MACAddress")))
                    .FirstOrDefault(item => item.Length > 0) ?? "";
                if (mac.Length == 0)
                    mac = query("Win32_NetworkAdapter").Select(item => Text(ValueObject(item, "MACAddress"))).FirstOrDefault(item => item.Length > 5) ?? "";
            }
            catch { mac = "INVALID"; }
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "cpu", FirstWmi(query, "Win32_Processor", "Name") },
                { "zb", FirstWmi(query, "Win32_BaseBoard", "Product") },
                { "mac", mac },
                { "yp", FirstWmi(query, "Win32_DiskDrive", "Caption") }
            };
        }

        /// <summary>
        /// Returns the first non-empty value of one property, "" when there is none, and "INVALID"
        /// when the query throws.
        /// </summary>
        private static string FirstWmi(Func<string, IList<IDictionary<string, object>>> query, string className, string property)
        {
            try { return query(className).Select(item => Text(ValueObject(item, property))).FirstOrDefault(item => item.Length > 0) ?? ""; }
            catch { return "INVALID"; }
        }

        private static IDictionary<string, string> ReadHardwareWithSystemManagement()
        {
            try
            {
                // Uses System.Management on Windows NT platforms and QueryHardwareMono elsewhere.
                // Non-NorravikBidException failures are wrapped with the hardware-query code.
                IDictionary<string, string> values = CollectHardware(Environment.OSVersion.Platform == PlatformID.Win32NT ? (Func<string, IList<IDictionary<string, object>>>)QueryHardwareWmi : QueryHardwareMono);
                EnsureHardwareValues(values);
                return values;
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex) { throw new NorravikBidException("package", "YH_HARDWARE_QUERY_FAILED", "无法读取主板、硬盘、CPU或MAC，已阻止生成包含INVALID的yjxx.xml。", ex); }
        }

        private static IList<IDictionary<string, object>> QueryHardwareWmi(string className)
        {
            string[] properties;
            // Each class has a fixed property list, so the WQL text is built only from these
            // names; any other class name throws.
            switch (className)
            {
                case "Win32_NetworkAdapterConfiguration": properties = new[] { "IPEnabled", "DefaultIPGateway", "MACAddress" }; break;
                case "Win32_NetworkAdapter": properties = new[] { "MACAddress" }; break;
                case "Win32_Processor": properties = new[] { "Name" }; break;
                case "Win32_BaseBoard": properties = new[] { "Product" }; break;
                case "Win32_DiskDrive": properties = new[] { "Caption" }; break;
                default: throw new ArgumentOutOfRangeException("className", className, "Unsupported hardware WMI class.");
            }
            var result = new List<IDictionary<string, object>>();
            using (var searcher = new ManagementObjectSearcher("SELECT " + string.Join(",", properties) + " FROM " + className))
            {
                // Bounds each WMI query at 30 seconds, and every returned ManagementObject is
                // disposed after its properties are copied.
                searcher.Options.Timeout = TimeSpan.FromSeconds(30);
                using (ManagementObjectCollection collection = searcher.Get())
                    foreach (ManagementObject item in collection)
                        using (item)
                        {
                            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            foreach (string property in properties) values[property] = item[property];
                            result.Add(values);
                        }
            }
            return result;
        }

        internal static void EnsureHardwareValues(IDictionary<string, string> values)
        {
            foreach (string name in new[] { "zb", "yp", "cpu", "mac" })
            {
                string value;
                // Each of the four fields must be present, non-blank and not "INVALID" in any
                // letter case.
                if (values == null || !values.TryGetValue(name, out value) || string.IsNullOrWhiteSpace(value) || string.Equals(value.Trim(), "INVALID", StringComparison.OrdinalIgnoreCase))
                    throw new NorravikBidException("package", "YH_HARDWARE_QUERY_FAILED", "WMI硬件字段为空或INVALID，已阻止生成yjxx.xml：" + name);
            }
        }

        private static object ValueObject(IDictionary<string, object> values, string key)
        {
            object value; return values != null && values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// DefaultIPGateway is a string array, so any non-blank element counts. A plain string is
        /// treated as a single value, not as a sequence of characters.
        /// </summary>
        private static bool NonEmptySequence(object value)
        {
            var enumerable = value as System.Collections.IEnumerable;
            if (enumerable == null || value is string) return Text(value).Length > 0;
            foreach (object item in enumerable) if (Text(item).Length > 0) return true;
            return false;
        }

        private static bool IsTrue(object value)
        {
            // Accepts a real bool or text that parses as true; null and unparsable values are
            // false.
            if (value is bool) return (bool)value;
            bool parsed;
            return bool.TryParse(Text(value), out parsed) && parsed;
        }

        private static string Text(object value)
        {
            return (Convert.ToString(value, CultureInfo.InvariantCulture) ?? "").Trim();
        }

        /// <summary>
        /// Copies the tender's section XML, removes every encryptcert and jyzxencryptcert element
        /// at any depth, and appends the bidder's name and organisation code to the root.
        /// </summary>
        private static void WriteTenderSection(string path, string tenderPath, string company, string orgCode)
        {
            byte[] data = NorravikTenderInfoExtractor.ReadMember(tenderPath, "标段信息.xml");
            if (data == null) throw new NorravikBidException("package", "YH_SECTION_XML_MISSING", "发包文件缺少标段信息.xml。");
            XDocument document;
            using (var stream = new MemoryStream(data)) document = XDocument.Load(stream);
            foreach (XElement item in document.Descendants().Where(item => item.Name.LocalName == "encryptcert" || item.Name.LocalName == "jyzxencryptcert").ToList()) item.Remove();
            document.Root.Add(new object[] { E("tbdwmc", company), E("tbdwjgdm", orgCode) });
            document.Save(path);
        }

        private static void WriteHardware(string path)
        {
            IDictionary<string, string> hardware = ReadHardwareWithSystemManagement();
            // Elements are written in the order ValidateHardwareProtocol requires, with jjrjsh
            // always empty.
            SaveXml(path, new XElement("cn.zhaotx.biz.entity.kb.Yjxx", E("zb", hardware["zb"]), E("yp", hardware["yp"]), E("cpu", hardware["cpu"]), E("mac", hardware["mac"]), E("jjrjsh", "")));
        }

        /// <summary>
        /// Lays out a temp tree with zbwj (the extracted tender), generate (the final PDFs), import
        /// (the raw import sources) and ztx_zb.db, then zips it into output. The temp tree is
        /// removed in every case, and deletion errors are ignored.
        /// </summary>
        internal void BuildEditable(string tenderPath, string output, IList<NorravikGeneratedDocument> documents, IDictionary<string, object> tbInfo, NorravikTenderInfo tender, NorravikManagerCandidate manager)
        {
            string root = Path.Combine(Path.GetTempPath(), "autobid-yh-editable-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(root); Directory.CreateDirectory(Path.Combine(root, "zbwj")); Directory.CreateDirectory(Path.Combine(root, "generate")); Directory.CreateDirectory(Path.Combine(root, "import"));
                using (ZipArchive archive = ZipFile.OpenRead(tenderPath)) NorravikSafeZip.ExtractTo(archive, Path.Combine(root, "zbwj"), "发包文件");
                // zbwj file times are set to currtime so their ZIP times pass the audit's zbwj
                // time check.
                SetTreeTimestamp(Path.Combine(root, "zbwj"), ParseUnixSeconds(Convert.ToString(tbInfo["currtime"], CultureInfo.InvariantCulture)));
                // Import plans are validated before any copy, so a document with a missing or
                // inconsistent capture stops the build early.
                IDictionary<string, NorravikEditableImportPlan> capturedImports =
                    CapturedImportStates(documents);
                IList<string> treeItems = EditableItemNames(tenderPath, documents.Select(item => item.DisplayName));
                var fileList = new List<string>();
                var filePaths = new Dictionary<string, object>(StringComparer.Ordinal);
                var fileStates = new Dictionary<string, object>(StringComparer.Ordinal);
                // file_dict starts with an empty state for every func.xml editfile item; imported
                // documents later replace their entry.
                foreach (string item in treeItems) fileStates[item] = new Dictionary<string, object> { { "import", "" }, { "name", "" } };
                foreach (NorravikGeneratedDocument document in documents)
                {
                    NorravikEditableImportPlan importPlan = null;
                    if (document.Imported && !capturedImports.TryGetValue(document.DisplayName, out importPlan))
                        throw new NorravikBidException("package", "YH_EDITABLE_IMPORT_CAPTURE_MISSING", "导入附件缺少预先固定的协议状态：" + document.DisplayName);
                    string importFileName = document.Imported ? importPlan.FileName : PhysicalPdfBasename(document.DisplayName) + ".pdf";
                    string originalBasename = OriginalUploadBasename(document);
                    string generated = Path.Combine(root, "generate", importFileName);
                    // The generated copy keeps the source PDF's write time, and ZipDirectory
                    // stores that time in the entry.
                    File.Copy(document.PdfPath, generated, true); File.SetLastWriteTime(generated, File.GetLastWriteTime(document.PdfPath));
                    fileList.Add(document.DisplayName);
                    filePaths[document.DisplayName] = new Dictionary<string, object> { { "name", originalBasename }, { "import", importFileName } };
                    if (!fileStates.ContainsKey(document.DisplayName)) fileStates[document.DisplayName] = new Dictionary<string, object> { { "import", "" }, { "name", "" } };
                    if (document.Imported)
                    {
                        // import is the sanitized on-disk temp filename; name is the original basename.
                        fileStates[document.DisplayName] = new Dictionary<string, object> { { "import", importFileName }, { "name", originalBasename } };
                        string imported = Path.Combine(root, "import", importFileName);
                        File.Copy(document.ImportSourcePath, imported, true);
                        // The raw import copy gets the captured Unix second as its write time,
                        // matching the ten digits in its name as the audit requires.
                        File.SetLastWriteTime(imported, UnixLocalTime(importPlan.UnixSeconds));
                    }
                }
                // The editable database gets all six tables. The table is created, dropped and
                // recreated once before insertion (rebuilds = 1).
                WriteDatabase(Path.Combine(root, "ztx_zb.db"), new Dictionary<string, object> { { "xmxx_dict", EditableFormValues(tenderPath, tender, manager) }, { "tb_info_dict", tbInfo }, { "XMJL_DICT", ManagerState(manager) }, { "file_dict", fileStates }, { "tbwj_file_list", fileList }, { "tbwj_file_dict", filePaths } }, 1);
                ZipDirectory(root, output);
            }
            finally { try { if (Directory.Exists(root)) Directory.Delete(root, true); } catch { } }
        }

        /// <summary>
        /// Checks each imported document's capture: the source file exists, the name has the import
        /// shape and ends with the captured seconds, the second is positive and unique, and the raw
        /// source differs from the final PDF by SHA-256. The plans are returned keyed by display
        /// name.
        /// </summary>
        private static IDictionary<string, NorravikEditableImportPlan> CapturedImportStates(IEnumerable<NorravikGeneratedDocument> documents)
        {
            var result = new Dictionary<string, NorravikEditableImportPlan>(StringComparer.Ordinal);
            var usedTimestamps = new HashSet<long>();
            foreach (NorravikGeneratedDocument document in documents.Where(item => item.Imported))
            {
                if (string.IsNullOrWhiteSpace(document.ImportSourcePath) || !File.Exists(document.ImportSourcePath) || string.IsNullOrWhiteSpace(document.ImportFileName) || document.ImportCapturedUnixSeconds <= 0L || document.ImportFileName != ImportFileNameShape(document.ImportFileName, document.ImportCapturedUnixSeconds) || !usedTimestamps.Add(document.ImportCapturedUnixSeconds))
                    throw new NorravikBidException("package", "YH_EDITABLE_IMPORT_CAPTURE_MISSING", "导入附件未在文档生成/签章前固定原始快照、随机名和时间：" + document.DisplayName);
                if (string.Equals(NorravikValues.HashFile(document.ImportSourcePath, SHA256.Create()), NorravikValues.HashFile(document.PdfPath, SHA256.Create()), StringComparison.OrdinalIgnoreCase))
                    throw new NorravikBidException("package", "YH_EDITABLE_IMPORT_NOT_DISTINCT", "导入附件原始快照与签章成品相同，不能构建可编辑工程：" + document.DisplayName);
                result[document.DisplayName] = new NorravikEditableImportPlan { FileName = document.ImportFileName, UnixSeconds = document.ImportCapturedUnixSeconds };
            }
            return result;
        }

        internal static IDictionary<string, NorravikEditableImportPlan> PrepareEditableImportPlan(IEnumerable<string> displayNames)
        {
            return PrepareEditableImportPlan(displayNames, () => DateTimeOffset.UtcNow.ToUnixTimeSeconds(), milliseconds => System.Threading.Thread.Sleep(milliseconds));
        }

        /// <summary>
        /// Gives every name its own Unix second. After the first name it waits 1050 ms, then polls
        /// every 50 ms until the clock passes the last value. Example: if the first name gets
        /// 1000000000 and the clock still reads that after the wait, polling continues until
        /// 1000000001. A repeated name keeps only its last plan.
        /// </summary>
        internal static IDictionary<string, NorravikEditableImportPlan> PrepareEditableImportPlan(IEnumerable<string> displayNames, Func<long> clock, Action<int> delay)
        {
            if (clock == null) throw new ArgumentNullException("clock");
            if (delay == null) throw new ArgumentNullException("delay");
            var result = new Dictionary<string, NorravikEditableImportPlan>(StringComparer.Ordinal);
            long lastUnixSeconds = 0L;
            foreach (string name in displayNames ?? Enumerable.Empty<string>())
            {
                if (lastUnixSeconds > 0L) delay(1050);
                long seconds = clock();
                while (seconds <= lastUnixSeconds)
                {
                    delay(50);
                    seconds = clock();
                }
                result[name] = new NorravikEditableImportPlan { FileName = ImportFileName(seconds), UnixSeconds = seconds };
                lastUnixSeconds = seconds;
            }
            return result;
        }

        /// <summary>
        /// Returns name unchanged when it has the nine-alphanumeric, ten-digit form and its digits
        /// equal unixSeconds; otherwise returns "", which never equals a real name.
        /// </summary>
        private static string ImportFileNameShape(string name, long unixSeconds)
        {
            Match match = Regex.Match(name ?? "", "^[A-Za-z0-9]{9}[0-9]{10}\\.pdf$",
                RegexOptions.CultureInvariant);
            if (!match.Success) return "";
            string expectedSuffix = unixSeconds.ToString(CultureInfo.InvariantCulture) + ".pdf";
            return name.EndsWith(expectedSuffix, StringComparison.Ordinal) ? name : "";
        }

        internal static string ImportFileName(long unixSeconds)
        {
            // Only ten-digit values are accepted, so the name is always nine random characters,
            // ten digits and ".pdf".
            if (unixSeconds < 1000000000L || unixSeconds > 9999999999L)
                throw new ArgumentOutOfRangeException("unixSeconds", "The original Norravik import-name protocol requires ten Unix-second digits.");
            return ProtocolRandomName(9, false) + unixSeconds.ToString(CultureInfo.InvariantCulture) + ".pdf";
        }

        /// <summary>
        /// Fills the result by rejection sampling from a cryptographic generator, drawing at least
        /// 16 or twice the length in bytes per round. With uppercase, each letter's two cases
        /// merge, so each letter becomes twice as likely as each digit.
        /// </summary>
        private static string ProtocolRandomName(int length, bool uppercase)
        {
            if (length <= 0) throw new ArgumentOutOfRangeException("length");
            var text = new StringBuilder(length);
            byte[] buffer = new byte[Math.Max(16, length * 2)];
            int allowedMaximum = 256 - (256 % ProtocolRandomAlphabet.Length);
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                while (text.Length < length)
                {
                    generator.GetBytes(buffer);
                    foreach (byte value in buffer)
                    {
                        if (value >= allowedMaximum) continue;
                        text.Append(ProtocolRandomAlphabet[value % ProtocolRandomAlphabet.Length]);
                        if (text.Length == length) break;
                    }
                }
            }
            string result = text.ToString();
            return uppercase ? result.ToUpperInvariant() : result;
        }

        /// <summary>
        /// Sorts documents by their position among func.xml editfile items. Documents not listed
        /// follow in type-code order 0,1,2,3,4,6 (e.g. type "2" with five listed items gets 5+2=7),
        /// then other types by 100 plus their input index. Ties keep input order.
        /// </summary>
        private static IList<NorravikGeneratedDocument> OrderDocuments(string tenderPath, IList<NorravikGeneratedDocument> documents)
        {
            IList<string> projectItems = EditableItemNames(tenderPath, new string[0]);
            var positions = projectItems.Select((name, index) => new { name, index }).ToDictionary(item => item.name, item => item.index, StringComparer.Ordinal);
            string[] fallbackOrder = { "0", "1", "2", "3", "4", "6" };
            var fallback = fallbackOrder.Select((value, index) => new { value, index }).ToDictionary(item => item.value, item => item.index, StringComparer.Ordinal);
            return documents.Select((document, index) => new { document, index, order = positions.ContainsKey(document.DisplayName) ? positions[document.DisplayName] : projectItems.Count + (fallback.ContainsKey(document.TypeCode) ? fallback[document.TypeCode] : 100 + index) })
                .OrderBy(item => item.order).ThenBy(item => item.index).Select(item => item.document).ToList();
        }

        /// <summary>
        /// The fallback names are used only when func.xml is absent or yields no qualifying item;
        /// OrderDocuments passes none, so it then sorts purely by type code.
        /// </summary>
        private static IList<string> EditableItemNames(string tenderPath, IEnumerable<string> fallback)
        {
            // Only report itemtype=editfile rows whose lx is not 5, preserving document order
            // and the first occurrence of each name.
            byte[] data = NorravikTenderInfoExtractor.ReadMember(tenderPath, "func.xml");
            var result = new List<string>();
            if (data != null && data.Length != 0)
            {
                XDocument document;
                using (var stream = new MemoryStream(data, false)) document = XDocument.Load(stream);
                foreach (XElement item in document.Descendants().Where(value => value.Name.LocalName == "item"))
                {
                    string itemType = (string)item.Attribute("itemtype") ?? "";
                    string itemLx = (string)item.Attribute("lx") ?? "";
                    string name = ((string)item.Attribute("name") ?? "").Trim();
                    if (itemType == "editfile" && itemLx != "5" && name.Length > 0 && !result.Contains(name)) result.Add(name);
                }
            }
            if (result.Count == 0) foreach (string name in fallback ?? Enumerable.Empty<string>()) if (!result.Contains(name)) result.Add(name);
            return result;
        }

        /// <summary>
        /// Returns the mapped physical basename, or the display name itself (or "" for null) when
        /// it is not in the map.
        /// </summary>
        private static string PhysicalPdfBasename(string displayName)
        {
            string mapped;
            return PhysicalPdfBasenames.TryGetValue(displayName ?? "", out mapped) ? mapped : displayName ?? "";
        }

        internal static string OriginalUploadName(NorravikGeneratedDocument item)
        {
            if (item == null) throw new ArgumentNullException("item");
            return OriginalUploadBasename(item) + ".pdf";
        }

        /// <summary>
        /// An explicit OriginalFileName wins, without its extension. Otherwise imported documents
        /// use their display name and fixed documents use the physical basename.
        /// </summary>
        private static string OriginalUploadBasename(NorravikGeneratedDocument item)
        {
            string explicitOriginal = Path.GetFileNameWithoutExtension(item.OriginalFileName ?? "");
            if (!string.IsNullOrWhiteSpace(explicitOriginal)) return explicitOriginal;
            return item.Imported ? item.DisplayName ?? "" : PhysicalPdfBasename(item.DisplayName);
        }

        /// <summary>
        /// Because the copy gets a fresh write time, each staged PDF's entry in tb.zip carries the
        /// time the stage was built rather than the source PDF's time.
        /// </summary>
        internal static void CopyFileLikePythonShutil(string source, string target)
        {
            // Copies bytes only, without the source's access/modification/creation metadata.
            // Do not use File.Copy here.
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                input.CopyTo(output);
        }

        private static double ParseUnixSeconds(string value)
        {
            double seconds;
            // Accepts digits with an optional decimal point only (no sign, exponent or separators)
            // and requires a value strictly between 0 and 10^10 seconds.
            if (!double.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds) || seconds <= 0 || seconds >= 10000000000d)
                throw new NorravikBidException("package", "YH_PACKAGE_TIMESTAMP_INVALID", "currtime不是有效的Unix秒数。");
            return seconds;
        }

        private static DateTime UnixLocalTime(double seconds)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The value is converted to the machine's local time because ZIP entry times and
            // File.SetLastWriteTime work in local time.
            return epoch.AddSeconds(seconds).ToLocalTime();
        }

        private static void SetTreeTimestamp(string directory, double seconds)
        {
            DateTime local = UnixLocalTime(seconds);
            // Every file in the tree, at any depth, gets the same write time; directories keep
            // their own.
            foreach (string path in Directory.GetFiles(directory, "*", SearchOption.AllDirectories)) File.SetLastWriteTime(path, local);
        }

        /// <summary>
        /// Requires a tender CA type of "B" or none, a tender encryption certificate, and center
        /// certificates whose serial set equals the center type set with every type "B". A random
        /// 16-character key is wrapped with the tender certificate, and that result is wrapped
        /// again per center certificate into JMMW. tb.zip is then encrypted under the key and
        /// followed by the footer.
        /// </summary>
        private EnvelopeAuditMaterial CreateFormalFiles(string tenderPath, string sourceZip, string formal, string rescue, NorravikTenderInfo tender, string company, string orgCode, string timestamp, string tenderHash)
        {
            string encryptCert = Get(tender.Section, "encryptcert"); string centerCerts = Get(tender.Section, "jyzxencryptcert"); string centerTypes = Get(tender.Section, "jyzxcatype");
            if (Get(tender.Section, "zbrcatype") != "" && Get(tender.Section, "zbrcatype") != "B") throw new NorravikBidException("package", "YH_CA_TYPE_UNSUPPORTED", "发包方证书不是天谷B类。");
            if (encryptCert.Length == 0 || centerCerts.Length == 0) throw new NorravikBidException("package", "YH_ENCRYPT_CERT_MISSING", "发包文件缺少正式响应文件加密证书。");
            var serializer = new JavaScriptSerializer();
            var certs = serializer.DeserializeObject(centerCerts) as IDictionary<string, object>; var types = serializer.DeserializeObject(centerTypes) as IDictionary<string, object> ?? new Dictionary<string, object>();
            if (certs == null || certs.Count == 0) throw new NorravikBidException("package", "YH_CENTER_CERT_INVALID", "交易中心证书配置无效。");
            // Every typed serial must have a certificate and be type "B"; the next line adds the
            // reverse check, so the two key sets must match exactly.
            foreach (string key in types.Keys) { if (!certs.ContainsKey(key)) throw new NorravikBidException("package", "YH_CENTER_CERT_MISMATCH", "交易中心证书类型包含未提供证书的序列号：" + key); if (Convert.ToString(types[key], CultureInfo.InvariantCulture) != "B") throw new NorravikBidException("package", "YH_CA_TYPE_UNSUPPORTED", "存在非天谷B类交易中心证书。"); }
            foreach (string requestedCenterKey in certs.Keys) if (!types.ContainsKey(requestedCenterKey)) throw new NorravikBidException("package", "YH_CENTER_CERT_MISMATCH", "交易中心证书缺少证书类型：" + requestedCenterKey);
            var key16 = RandomKey(16);
            CryptoResult sHead = PublicEncrypt(encryptCert, key16, false);
            var payload = new Dictionary<string, object>(); var certInfo = new Dictionary<string, object> { { "agency_certinfo", sHead.Info } }; int certIndex = 0;
            // Iterates the type map, so its key order sets the payload order and the numbering of
            // organization_certinfo0, 1, and so on.
            foreach (KeyValuePair<string, object> item in types)
            {
                CryptoResult crypto = PublicEncrypt(Convert.ToString(certs[item.Key], CultureInfo.InvariantCulture), sHead.Cipher, true);
                payload[item.Key] = crypto.Cipher; certInfo["organization_certinfo" + certIndex++] = crypto.Info;
                if (string.IsNullOrWhiteSpace(crypto.Cipher)) NorravikLogger.Warn("Center public encryption returned empty data and was retained for original-client parity. certificate=" + NorravikLogger.MaskIdentifier(item.Key));
            }
            // The footer starts with "\n", which VerifyEnvelope later expects as the boundary byte
            // right after the ciphertext.
            EncryptFile(sourceZip, formal, Encoding.ASCII.GetBytes(key16)); string footer = "\n<JMMW>" + ProtocolJson(payload) + "</JMMW><bh>" + XmlEscape(tender.SectionCode) + "</bh><Timestamp>" + timestamp + "</Timestamp><QZLX>CA</QZLX><QYDM>" + XmlEscape(orgCode) + "</QYDM><QYMC>" + XmlEscape(company) + "</QYMC><XH>B</XH><HASH>" + tenderHash + "</HASH><CERTINFO>" + ProtocolJson(certInfo) + "</CERTINFO>";
            File.AppendAllText(formal, footer, new UTF8Encoding(false));
            // Example: section "ABC" and org code "12345678901234" give "ABC||12345678901234", and
            // the key is its first 16 characters, "ABC||12345678901". Shorter seeds stop the
            // build.
            string rescueSeed = tender.SectionCode + "||" + orgCode; if (rescueSeed.Length < 16) throw new NorravikBidException("package", "YH_RESCUE_KEY_INVALID", "标段编号和企业代码不足以生成原客户端16字节补救密钥。");
            string rescueKey = rescueSeed.Substring(0, 16); byte[] rescueKeyBytes = Encoding.UTF8.GetBytes(rescueKey); EncryptFile(sourceZip, rescue, rescueKeyBytes);
            string rescueFooter = "\n<gdmm>" + Obfuscate(rescueKey) + "</gdmm><bh>" + XmlEscape(tender.SectionCode) + "</bh><Timestamp>" + timestamp + "</Timestamp><QZLX>CA</QZLX><QYDM>" + XmlEscape(orgCode) + "</QYDM><QYMC>" + XmlEscape(company) + "</QYMC><XH>B</XH><HASH>" + tenderHash + "</HASH>";
            File.AppendAllText(rescue, rescueFooter, new UTF8Encoding(false));
            return new EnvelopeAuditMaterial { FormalKey = Encoding.ASCII.GetBytes(key16), RescueKey = rescueKeyBytes, FormalFooter = footer, RescueFooter = rescueFooter, RecipientCount = payload.Count };
        }

        /// <summary>
        /// Passes the certificate and text to AutoBidTgComHost.exe through a temp JSON manifest. It
        /// reads the last non-empty output line as Base64 of a UTF-8 JSON result, returns its
        /// cipher and certificate details, and tags them as CA type B. Every failure becomes
        /// YH_PUBLIC_ENCRYPT_FAILED, and the manifest is always removed.
        /// </summary>
        private CryptoResult PublicEncrypt(string cert, string text, bool allowEmptyCipher)
        {
            string manifest = Path.Combine(Path.GetTempPath(), "autobid-yh-crypto-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                File.WriteAllText(manifest, NorravikValues.Json(new Dictionary<string, object> { { "sof_dll", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale", "天印签章PDF版", "TGSOFSignApi.dll") }, { "cert", cert }, { "text", text } }), new UTF8Encoding(false));
                string output = NorravikProcessRunner.Run(Path.Combine(_baseDir, "AutoBidTgComHost.exe"), "public-crypto --manifest " + NorravikProcessRunner.Quote(manifest), _baseDir, 120000, null);
                string result = Encoding.UTF8.GetString(Convert.FromBase64String(output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Last()));
                var data = new JavaScriptSerializer().DeserializeObject(result) as IDictionary<string, object>; string cipher = NorravikValues.String(data, "cipher");
                // An empty cipher is allowed only when the caller asks for it, as
                // CreateFormalFiles does for center certificates.
                if (!allowEmptyCipher && string.IsNullOrWhiteSpace(cipher)) throw new InvalidDataException("SOF_PubKeyEncrypt returned empty data.");
                return new CryptoResult { Cipher = cipher, Info = new Dictionary<string, object> { { "ca_type", "B" }, { "xlh", NorravikValues.String(data, "xlh") }, { "qymc", NorravikValues.String(data, "qymc") }, { "qydm", NorravikValues.String(data, "qydm") }, { "cert_after", NorravikValues.String(data, "cert_after") } } };
            }
            catch (Exception ex) { throw new NorravikBidException("package", "YH_PUBLIC_ENCRYPT_FAILED", "天谷证书公钥加密失败：" + ex.Message, ex); }
            finally { try { if (File.Exists(manifest)) File.Delete(manifest); } catch { } }
        }

        /// <summary>
        /// AES-128 in ECB mode with PKCS7 padding, so the key must be 16 bytes. The output is the
        /// input length rounded up to the next multiple of 16, always adding at least one byte; for
        /// example, 100 bytes give 112 and 96 bytes also give 112.
        /// </summary>
        private static void EncryptFile(string source, string target, byte[] key)
        {
            using (var aes = new AesManaged { KeySize = 128, BlockSize = 128, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7, Key = key })
            using (FileStream input = File.OpenRead(source)) using (FileStream output = File.Create(target)) using (var encrypted = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write)) input.CopyTo(encrypted);
        }

        private static string Obfuscate(string value)
        {
            var result = new StringBuilder();
            // Encodes the text as code page 936 (GBK), XORs each byte with 23 and writes two
            // letters from A–P: low nibble first, then high. Example: 'A' is 0x41, XOR gives 0x56
            // (86), and 86 % 16 = 6 and 86 / 16 = 5 give "GF".
            foreach (byte item in Encoding.GetEncoding(936).GetBytes(value)) { int number = item ^ 23; result.Append((char)(number % 16 + 65)); result.Append((char)(number / 16 + 65)); }
            return result.ToString();
        }

        private static string ProtocolJson(object value)
        {
            string raw = NorravikValues.Json(value);
            // Escape every non-ASCII character as a lowercase \uXXXX sequence, like Python's json.dumps.
            var result = new StringBuilder();
            foreach (char character in raw)
            {
                if (character > 0x7F) result.Append("\\u" + ((int)character).ToString("x4"));
                else result.Append(character);
            }
            return result.ToString();
        }
        /// <summary>
        /// Built from the 62-character ASCII alphabet, so ASCII encoding of a 16-character key
        /// yields exactly 16 AES key bytes.
        /// </summary>
        private static string RandomKey(int length) { return ProtocolRandomName(length, false); }
        /// <summary>
        /// Escapes &lt;, &gt;, &amp;, quotes and apostrophes for the footer fields; null becomes
        /// "".
        /// </summary>
        private static string XmlEscape(string value)
        {
            return global::System.Security.SecurityElement.Escape(value ?? "") ?? "";
        }
        /// <summary>
        /// Adds attributes first, then sets the text (null becomes ""), then appends any other
        /// content after the text. Setting Value after the other content would replace it.
        /// </summary>
        private static XElement E(string name, object value, params object[] content) { var result = new XElement(name); foreach (XAttribute item in content.OfType<XAttribute>()) result.Add(item); result.Value = Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""; foreach (object item in content.Where(item => !(item is XAttribute))) result.Add(item); return result; }
        /// <summary>
        /// Missing keys, null values and a null dictionary all read as "".
        /// </summary>
        private static string Get(IDictionary<string, string> values, string key) { string value; return values != null && values.TryGetValue(key, out value) ? value ?? "" : ""; }
        private static void SaveXml(string path, XElement root) { new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(path); }
        /// <summary>
        /// Creates or overwrites the database file, creates ztx_zb, drops and recreates it rebuilds
        /// times, then inserts one row per entry with its value serialized by ProtocolJson. Rows
        /// follow the dictionary's enumeration order.
        /// </summary>
        private static void WriteDatabase(string path, IDictionary<string, object> values, int rebuilds)
        {
            SQLiteConnection.CreateFile(path);
            using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                connection.Open(); CreateTable(connection);
                for (int index = 0; index < rebuilds; index++) { using (var drop = new SQLiteCommand("DROP TABLE ztx_zb", connection)) drop.ExecuteNonQuery(); CreateTable(connection); }
                foreach (KeyValuePair<string, object> item in values) using (var command = new SQLiteCommand("INSERT INTO ztx_zb(name,data) VALUES(@name,@data)", connection)) { command.Parameters.AddWithValue("@name", item.Key); command.Parameters.AddWithValue("@data", ProtocolJson(item.Value)); command.ExecuteNonQuery(); }
            }
        }

        private static void CreateTable(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("CREATE TABLE ztx_zb (id INTEGER PRIMARY KEY, name CHAR(50), data CHAR(100), create_time datetime default (datetime('now')))", connection)) command.ExecuteNonQuery();
        }

        /// <summary>
        /// Replaces target with a new archive whose entry names are relative, forward-slash paths.
        /// Each entry gets the file's local write time and st_mode-style external attributes. Files
        /// directly in a folder come before those in its subfolders.
        /// </summary>
        internal static void ZipDirectory(string source, string target)
        {
            if (File.Exists(target)) File.Delete(target);
            using (var archive = ZipFile.Open(target, ZipArchiveMode.Create))
            {
                foreach (string path in EnumerateProtocolFiles(source))
                {
                    string relative = path.Substring(source.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/');
                    ZipArchiveEntry entry = archive.CreateEntry(relative, CompressionLevel.Optimal);
                    entry.LastWriteTime = new DateTimeOffset(File.GetLastWriteTime(path));
                    SetOriginalClientFileAttributes(entry, path);
                    using (Stream input = File.OpenRead(path)) using (Stream output = entry.Open()) input.CopyTo(output);
                }
            }
        }

        /// <summary>Write Python os.stat().st_mode into the ZIP entry for protocol parity.</summary>
        private static void SetOriginalClientFileAttributes(ZipArchiveEntry entry, string sourcePath)
        {
            // ExternalAttributes is looked up by reflection because not every .NET runtime exposes
            // it. Without a writable property the build stops rather than writing archives without
            // these attributes.
            PropertyInfo property = entry.GetType().GetProperty(
                "ExternalAttributes",
                BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                throw new NorravikBidException(
                    "package",
                    "YH_ZIP_EXTERNAL_ATTR_UNSUPPORTED",
                    "当前.NET运行时不能写入原客户端ZIP external_attr。");
            // The regular-file bit shifted left 16 sets the sign bit, so the unchecked cast stores
            // a negative int with the same bit pattern.
            property.SetValue(entry, unchecked((int)PythonZipExternalAttributes(sourcePath)), null);
        }

        /// <summary>
        /// Examples: a writable .pdf gives 0x8000|0x124|0x92 = 0x81B6 (octal 100666), shifted to
        /// 0x81B60000. A read-only .exe gives 0x8000|0x124|0x49 = 0x816D, shifted to 0x816D0000.
        /// </summary>
        internal static uint PythonZipExternalAttributes(string sourcePath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
                throw new FileNotFoundException(
                    "ZIP源文件不存在，不能模拟Python os.stat().st_mode。",
                    sourcePath);

            uint permissions = PythonStatRegularFile | PythonStatReadPermissions;
            if ((File.GetAttributes(sourcePath) & FileAttributes.ReadOnly) == 0)
                permissions |= PythonStatWritePermissions;
            if (PythonTreatsAsExecutable(sourcePath))
                permissions |= PythonStatExecutePermissions;
            return permissions << 16;
        }

        private static bool PythonTreatsAsExecutable(string path)
        {
            string extension = Path.GetExtension(path) ?? "";
            // Only these four extensions, compared case-insensitively, add the execute bits.
            return extension.Equals(".exe", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".com", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".bat", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".cmd", StringComparison.OrdinalIgnoreCase);
        }

        internal static uint ReadZipExternalAttributes(ZipArchiveEntry entry)
        {
            PropertyInfo property = entry.GetType().GetProperty(
                "ExternalAttributes",
                BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanRead)
                throw new NorravikBidException(
                    "package_audit",
                    "YH_ZIP_EXTERNAL_ATTR_UNSUPPORTED",
                    "当前.NET运行时不能读取ZIP external_attr。");
            // Reinterprets the stored int as unsigned so values with the sign bit set compare
            // equal to the uint expectations.
            return unchecked((uint)Convert.ToInt32(
                property.GetValue(entry, null),
                CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each file entry must carry one of two values derived from its name: the read-only or the
        /// writable form, with execute bits when the name has an executable extension. Directory
        /// entries are skipped.
        /// </summary>
        private static void ValidateZipEntryAttributes(ZipArchive archive, string packageName)
        {
            foreach (ZipArchiveEntry entry in archive.Entries.Where(
                item => !item.FullName.EndsWith("/", StringComparison.Ordinal)))
            {
                uint actual = ReadZipExternalAttributes(entry);
                uint baseMode = PythonStatRegularFile | PythonStatReadPermissions;
                if (PythonTreatsAsExecutable(entry.FullName))
                    baseMode |= PythonStatExecutePermissions;
                uint expectedReadOnly = baseMode << 16;
                uint expectedWritable = (baseMode | PythonStatWritePermissions) << 16;
                if (actual != expectedReadOnly && actual != expectedWritable)
                    throw new NorravikBidException(
                        "package_audit",
                        "YH_ZIP_EXTERNAL_ATTR_INVALID",
                        packageName + "条目的external_attr不是Python os.stat().st_mode派生值：" + entry.FullName + "，实际值=0x"
                            + actual.ToString("X8", CultureInfo.InvariantCulture));
            }
        }

        private static IEnumerable<string> EnumerateProtocolFiles(string directory)
        {
            // Order comes from Directory.GetFiles and GetDirectories, which do not sort, so entry
            // order follows the file system's listing.
            foreach (string file in Directory.GetFiles(directory)) yield return file;
            foreach (string child in Directory.GetDirectories(directory)) foreach (string file in EnumerateProtocolFiles(child)) yield return file;
        }

        /// <summary>
        /// Deletes the folder with all contents if present, then creates it empty.
        /// </summary>
        private static void RecreateDirectory(string path) { if (Directory.Exists(path)) Directory.Delete(path, true); Directory.CreateDirectory(path); }

        /// <summary>
        /// Keys, footers and the JMMW recipient count that CreateFormalFiles used, handed to
        /// AuditPackages for the envelope checks.
        /// </summary>
        private sealed class EnvelopeAuditMaterial
        {
            public byte[] FormalKey; public byte[] RescueKey; public string FormalFooter; public string RescueFooter; public int RecipientCount;
        }

        /// <summary>
        /// Result of re-encrypting tb.zip for one package: ciphertext length, its SHA-256 as
        /// lowercase hex, and the footer text that follows, including its leading newline.
        /// </summary>
        private sealed class EnvelopeCheck
        {
            public long CipherLength; public string CipherSha256; public string Footer;
        }

        /// <summary>
        /// One public-key encryption result: the cipher text and the certificate details written
        /// into CERTINFO.
        /// </summary>
        private sealed class CryptoResult { public string Cipher; public IDictionary<string, object> Info; }
    }
}
