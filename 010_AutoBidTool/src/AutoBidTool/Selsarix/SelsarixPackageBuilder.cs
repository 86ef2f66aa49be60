/*
 * Builds three bid response files from a tender and its generated PDFs: an editable zip, a formal
 * package and a rescue package. Build first stages XML files, PDF copies and a SQLite record in
 * workspace.Package, then builds the editable zip and zips the staged directory into tb.zip. That
 * tb.zip is AES-encrypted twice: once under a random key and once under a key taken from the
 * section number and organisation code. A newline and a tag footer are appended after each
 * ciphertext. The random key is passed through the bidder and trading-centre certificates by the
 * TG client. Last, the editable zip is reopened to embed the staged tree and tb.zip, and Audit
 * re-encrypts tb.zip to check both payloads byte for byte.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace AutoBidTool.Selsarix
{
    internal sealed partial class SelsarixPackageBuilder
    {
        /// <summary>
        /// Shared serializer used only by ProtocolJson. The raised MaxJsonLength lets large
        /// dictionaries, such as the document lists, serialize without hitting the size limit.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        /// <summary>
        /// The order of steps matters. The staged package must be complete before tb.zip is zipped
        /// from it, and tb.zip must exist before either encryption and before FinalizeEditable
        /// copies it into the editable zip. Audit runs last because it needs all three outputs and
        /// the two keys. The returned MD5 is taken over the finished formal file, footer included.
        /// </summary>
        internal SelsarixPackageResult Build(SelsarixWorkspace workspace, SelsarixTenderModel tender,
            IList<SelsarixGeneratedDocument> documents, IDictionary<string, string> values,
            SelsarixPersonnelSelection personnel, string company, string orgCode,
            SelsarixCaCertificate certificate, SelsarixTgClient tg)
        {
            // A null or empty document list is rejected here, before any directory or file is
            // created.
            if (documents == null || documents.Count == 0)
                throw new SelsarixException("package", "LP_PACKAGE_DOCUMENTS_EMPTY", "临平投标文件文档清单为空。");

            Directory.CreateDirectory(workspace.Package);
            // One timestamp string, such as "1700000000.1234567", is used for tbInfo's currtime
            // and for both footers. This keeps the formal and rescue files consistent with the
            // editable database.
            var currentUnixSeconds = UnixSeconds();
            var sourceHash = SelsarixValues.HashFile(tender.TenderPath, SHA256.Create());
            var package = Path.Combine(workspace.Package, "ztx_zb.db");
            var tbInfo = new Dictionary<string, object>
            {
                { "tbr", company }, { "zzjgdm", orgCode }, { "currtime", currentUnixSeconds },
                { "certoptid", certificate.OptionId }, { "hash", sourceHash }, { "xlh", certificate.OptionId }
            };
            WriteStage(workspace.Package, tender, documents, values, company, orgCode, package, tbInfo);

            // packingTime is local time in yyyyMMddHHmmss form. All three artifact names share the
            // stem SafeFileName(section)(packingTime) and differ only in their extensions.
            var packingTime = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            var packageName = SelsarixValues.SafeFileName(tender.SectionNumber) + "(" + packingTime + ")";
            var editable = Path.Combine(workspace.Artifacts, packageName + ".kbjtbwj");
            CreateEditable(editable, workspace, tender, documents, tbInfo, values, personnel, company);
            // tb.zip goes to the temporary directory and not inside workspace.Package, so the zip
            // never contains itself.
            var tbZip = Path.Combine(workspace.Temporary, "tb.zip");
            ZipDirectory(workspace.Package, tbZip);

            // RandomKey draws 16 characters from an ASCII alphabet, so the key always encodes to
            // the 16 UTF-8 bytes that AesEncrypt and EncodeFormalKey require.
            var aesKey = RandomKey(16);
            var formal = Path.Combine(workspace.Artifacts, packageName + ".tbwj");
            AesEncrypt(tbZip, formal, aesKey);

            // Both section values are JSON objects with the same keys. One maps each centre key to
            // a certificate identifier, and the other maps it to a certificate type.
            var centerCerts = ParseObject(Get(tender.Section, "jyzxencryptcert"), "LP_CENTER_CERT_INVALID");
            var centerTypes = ParseObject(Get(tender.Section, "jyzxcatype"), "LP_CENTER_CERT_TYPE_INVALID");
            var bidderCert = Get(tender.Section, "encryptcert");
            // A missing zbrcatype counts as "B". The build stops when the bidder type is anything
            // else, when the bidder certificate string is empty, or when no centre certificates
            // are listed.
            if (Get(tender.Section, "zbrcatype", "B") != "B" || bidderCert.Length == 0 || centerCerts.Count == 0)
                throw new SelsarixException("package", "LP_ENCRYPT_CERT_MISSING", "临平发包文件缺少 B 类发包方或交易中心加密证书。");
            // The Base64 form of the random key goes to the bidder certificate call. Each centre
            // call then receives the bidder result's Cipher, not the raw key. This makes the
            // centre layer wrap the bidder layer.
            var base64Key = EncodeFormalKey(aesKey);
            var bidderCrypto = tg.PublicCrypto(bidderCert, base64Key, false, workspace.Temporary);
            var jmmw = new Dictionary<string, object>(StringComparer.Ordinal);
            var certInfo = new Dictionary<string, object>(StringComparer.Ordinal) { { "agency_certinfo", bidderCrypto.Info } };
            var centerIndex = 0;
            // Each centre type must be "B" and must have a matching key in centerCerts. Ciphers go
            // into jmmw under the centre's key. Info blobs go into certInfo as
            // organization_certinfo0, 1, … in enumeration order. If centerTypes is empty, no
            // centre entries are written even when certificates exist.
            foreach (var entry in centerTypes)
            {
                if (!string.Equals(Convert.ToString(entry.Value, CultureInfo.InvariantCulture), "B", StringComparison.Ordinal) ||
                    !centerCerts.ContainsKey(entry.Key))
                    throw new SelsarixException("package", "LP_CENTER_CERT_CONTRACT_INVALID", "临平交易中心证书类型或序列号映射不一致。");
                var centerCertId = Convert.ToString(centerCerts[entry.Key], CultureInfo.InvariantCulture);
                var centerCrypto = tg.PublicCrypto(centerCertId, bidderCrypto.Cipher, true, workspace.Temporary);
                jmmw[entry.Key] = centerCrypto.Cipher;
                certInfo["organization_certinfo" + centerIndex++] = centerCrypto.Info;
            }
            // The footer begins with '\n' so that Tail and VerifyEncryptedPayload can find where
            // it starts. Text values pass through SecurityElement escaping. The JSON comes from
            // ProtocolJson, so it holds only ASCII, which Audit checks.
            var formalFooter = "\n<JMMW>" + ProtocolJson(jmmw) + "</JMMW><bh>" + Escape(tender.SectionNumber) +
                "</bh><Timestamp>" + currentUnixSeconds + "</Timestamp><QZLX>CA</QZLX><QYDM>" + Escape(orgCode) +
                "</QYDM><QYMC>" + Escape(company) + "</QYMC><XH>B</XH><HASH>" + sourceHash + "</HASH><CERTINFO>" +
                ProtocolJson(certInfo) + "</CERTINFO>";
            // UTF8Encoding(false) appends without a byte-order mark. A BOM would sit between the
            // ciphertext and the '\n' separator and break the audit check.
            File.AppendAllText(formal, formalFooter, new UTF8Encoding(false));
            // Example: section "S-0001" and org code "ORG123456789" give "S-0001||ORG123456789",
            // and its first 16 characters are "S-0001||ORG12345". Combined text shorter than 16
            // characters fails here. Non-ASCII characters within the first 16 fail the byte count
            // below.
            var rescueRawKey = tender.SectionNumber + "||" + orgCode;
            if (rescueRawKey.Length < 16)
                throw new SelsarixException("package", "LP_RESCUE_KEY_INVALID", "临平标段编号和企业代码不足以生成原客户端 16 字节补救密钥。");
            var rescueKey = rescueRawKey.Substring(0, 16);
            if (Encoding.UTF8.GetByteCount(rescueKey) != 16)
                throw new SelsarixException("package", "LP_RESCUE_KEY_ENCODING_INVALID", "临平补救密钥不是 16 个 UTF-8 字节。");
            var rescue = Path.Combine(workspace.Artifacts, packageName + ".bjtbwj");
            // The rescue file encrypts the same tb.zip as the formal file, but its footer carries
            // the encoded key in <gdmm> instead of certificate data.
            AesEncrypt(tbZip, rescue, rescueKey);
            // Each byte of the key becomes two letters, so a 16-byte key gives a 32-character
            // <gdmm> value.
            var encodedRescueKey = ObfuscateRescueKey(rescueKey);
            var rescueFooter = "\n<gdmm>" + Escape(encodedRescueKey) + "</gdmm><bh>" + Escape(tender.SectionNumber) +
                "</bh><Timestamp>" + currentUnixSeconds + "</Timestamp><QZLX>CA</QZLX><QYDM>" +
                Escape(orgCode) + "</QYDM><QYMC>" + Escape(company) + "</QYMC><XH>B</XH><HASH>" + sourceHash + "</HASH>";
            File.AppendAllText(rescue, rescueFooter, new UTF8Encoding(false));

            // FinalizeEditable runs after both encryptions and before Audit. Audit requires the
            // tb/ and tbfile/ entries that this step adds.
            FinalizeEditable(editable, workspace, tbZip);
            Audit(editable, rescue, formal, tbZip, aesKey, rescueKey, workspace.Temporary);
            return new SelsarixPackageResult
            {
                EditablePath = editable,
                RescuePath = rescue,
                FormalPath = formal,
                FormalMd5 = SelsarixValues.HashFile(formal, MD5.Create())
            };
        }

        /// <summary>
        /// Fills the staging directory that later becomes tb.zip. The contents are the quote XML,
        /// an optional 综合文件.xml, a rewritten section XML, hardware info, one PDF per document under
        /// its type code, an upload manifest and the SQLite record. The tender must contain
        /// 标段信息.xml, because the dictionary indexer below throws when it is absent.
        /// </summary>
        private void WriteStage(string stage, SelsarixTenderModel tender, IList<SelsarixGeneratedDocument> documents,
            IDictionary<string, string> values, string company, string orgCode, string db,
            IDictionary<string, object> tbInfo)
        {
            WriteQuote(Path.Combine(stage, "采购清单报价.xml"), tender, values);
            byte[] overview;
            if (tender.XmlFiles.TryGetValue("综合文件.xml", out overview))
                File.WriteAllBytes(Path.Combine(stage, "综合文件.xml"), overview);
            WriteSectionXml(Path.Combine(stage, "投标标段.xml"), tender.XmlFiles["标段信息.xml"], company, orgCode);
            // MachineInfo throws if any of the four hardware values is empty or "INVALID", so
            // staging stops before any PDF is copied.
            var machine = MachineInfo();
            WriteClientXml(Path.Combine(stage, "yjxx.xml"), new XDocument(new XElement("cn.zhaotx.biz.entity.kb.Yjxx",
                new XElement("zb", machine["zb"]), new XElement("yp", machine["yp"]), new XElement("cpu", machine["cpu"]),
                new XElement("mac", machine["mac"]), new XElement("jjrjsh", ""))));
            var upload = new XElement("list");
            foreach (var document in documents)
            {
                // Each PDF is stored as <TypeCode>/<md5>.pdf. Two identical PDFs of the same type
                // therefore share one file, which is overwritten, while both still get a manifest
                // entry.
                var md5 = SelsarixValues.HashFile(document.PdfPath, MD5.Create());
                var targetDirectory = Path.Combine(stage, document.TypeCode);
                Directory.CreateDirectory(targetDirectory);
                var target = Path.Combine(targetDirectory, md5 + ".pdf");
                // The same instant is written to the file's last-write time and to the manifest's
                // lrsj, so the two agree to the microsecond format used there.
                var originalRecordTimestamp = DateTime.Now;
                File.Copy(document.PdfPath, target, true);
                File.SetLastWriteTime(target, originalRecordTimestamp);
                upload.Add(new XElement("cn.zhaotx.biz.entity.jc.Bizfiles",
                    new XElement("id", ""), new XElement("lrsj", new XAttribute("class", "sql-timestamp"),
                        originalRecordTimestamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff")),
                    new XElement("lrr", ""), new XElement("jdm", document.DisplayName), new XElement("lx", document.TypeCode),
                    new XElement("lj", document.TypeCode), new XElement("md5", md5), new XElement("dx", new FileInfo(target).Length),
                    new XElement("wjm", document.OriginalFileName), new XElement("zbrzt", "0"), new XElement("tbrzt", "1"),
                    new XElement("zbdlzt", "0"), new XElement("gsjgzt", "0"), new XElement("ptyzrzt", "0")));
            }
            // The manifest keeps the order of the documents list. dx is the size of the copied
            // target, measured after the copy.
            WriteClientXml(Path.Combine(stage, "上传文件.xml"), new XDocument(upload));
            WriteDb(db, new Dictionary<string, object> { { "tb_info_dict", tbInfo } });
        }

        /// <summary>
        /// Returns the processor name, baseboard product, first disk caption and gateway MAC. Each
        /// lookup returns "" when nothing matches and "INVALID" when the query throws. Both cases
        /// are collected and reported together by key, for example "cpu,mac".
        /// </summary>
        internal static IDictionary<string, string> MachineInfo()
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "cpu", FirstWmiValue("SELECT Name FROM Win32_Processor", "Name") },
                { "zb", FirstWmiValue("SELECT Product FROM Win32_BaseBoard", "Product") },
                { "yp", FirstWmiValue("SELECT Caption FROM Win32_DiskDrive", "Caption") },
                { "mac", FirstGatewayMac() }
            };
            var invalid = values.Where(pair => string.IsNullOrWhiteSpace(pair.Value) ||
                string.Equals(pair.Value, "INVALID", StringComparison.OrdinalIgnoreCase)).Select(pair => pair.Key).ToArray();
            if (invalid.Length > 0)
                throw new SelsarixException("package", "LP_MACHINE_INFO_INVALID", "临平正式包硬件信息采集失败：" + string.Join(",", invalid) + "。");
            return values;
        }

        /// <summary>
        /// On Windows this picks the first IP-enabled adapter that has a default gateway and a
        /// non-blank MAC. If none qualifies, it falls back to the first adapter that reports any
        /// MAC. Other platforms go through MonoGatewayMac.
        /// </summary>
        private static string FirstGatewayMac()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return MonoGatewayMac();
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT MACAddress,DefaultIPGateway FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=True"))
                    foreach (var adapter in searcher.Get())
                    {
                        var gateway = adapter["DefaultIPGateway"];
                        // Convert.ToString turns a null WMI property into "", so Trim is safe for
                        // adapters without a MAC.
                        var mac = Convert.ToString(adapter["MACAddress"], CultureInfo.InvariantCulture).Trim();
                        if (gateway != null && !string.IsNullOrWhiteSpace(mac)) return mac;
                    }
                return FirstWmiValue("SELECT MACAddress FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL", "MACAddress");
            }
            catch { return "INVALID"; }
        }

        /// <summary>
        /// Returns the first non-blank trimmed value of the property over all query results. A WMI
        /// failure is reported as "INVALID" rather than thrown, so that MachineInfo can name the
        /// failing key.
        /// </summary>
        private static string FirstWmiValue(string query, string property)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return MonoWmiValue(query, property);
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                    foreach (var item in searcher.Get())
                    {
                        var value = Convert.ToString(item[property], CultureInfo.InvariantCulture).Trim();
                        if (value.Length > 0) return value;
                    }
                return "";
            }
            catch { return "INVALID"; }
        }

        /// <summary>
        /// Builds the editable zip under Temporary/editable. The root is recreated on each call,
        /// and the tender is extracted into zbwj/ with every timestamp set to tbInfo's currtime.
        /// Each document PDF is copied into generate/, and imported documents are also copied into
        /// import/. The root database receives nine named rows that describe form values,
        /// personnel, files and their order.
        /// </summary>
        internal void CreateEditable(string target, SelsarixWorkspace workspace, SelsarixTenderModel tender,
            IList<SelsarixGeneratedDocument> documents, IDictionary<string, object> tbInfo,
            IDictionary<string, string> values, SelsarixPersonnelSelection personnel, string company)
        {
            var root = Path.Combine(workspace.Temporary, "editable");
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(root);
            var tenderRoot = Path.Combine(root, "zbwj");
            SelsarixTenderReader.ExtractSafe(tender.TenderPath, tenderRoot);
            // currtime is the seven-decimal Unix seconds string from Build. If it cannot be
            // parsed, UnixLocalTime falls back to the current local time.
            SetTreeLastWriteTime(tenderRoot, UnixLocalTime(SelsarixValues.String(tbInfo, "currtime")));
            var generateDirectory = Path.Combine(root, "generate");
            Directory.CreateDirectory(generateDirectory);
            var importDirectory = Path.Combine(root, "import");
            Directory.CreateDirectory(importDirectory);
            var fileOrder = new List<string>();
            // Every tender document name starts with empty import and name values. Only imported
            // documents whose DisplayName matches, or adds a key, get filled in below. Duplicate
            // tender document names throw in ToDictionary.
            var fileDict = tender.Documents.ToDictionary(item => item.Name, item => (object)new Dictionary<string, object>
            {
                { "import", "" }, { "name", "" }
            }, StringComparer.Ordinal);
            var tenderDict = new Dictionary<string, object>(StringComparer.Ordinal);
            // The starting value -1 makes the first random import name never wait. Later names are
            // forced into strictly later seconds.
            var timestampSeed = -1L;
            foreach (var document in documents)
            {
                var rawName = SelsarixValues.First(document.ImportOriginalName,
                    Path.GetFileNameWithoutExtension(document.OriginalFileName));
                // C# evaluates RandomImportPdfName before First is called. For every imported
                // document, a name is generated and the second-based wait may happen, even when
                // ImportFileName is set.
                var generatedFileName = document.Imported
                    ? SelsarixValues.First(document.ImportFileName, RandomImportPdfName(ref timestampSeed))
                    : document.OriginalFileName;
                if (string.IsNullOrWhiteSpace(generatedFileName))
                    throw new SelsarixException("package", "LP_EDITABLE_PDF_NAME_MISSING",
                        "临平可编辑工程文档缺少原客户端物理文件名：" + document.DisplayName + "。");
                // generate/ is flat, so two documents that resolve to the same file name overwrite
                // each other here. The last one copied wins.
                File.Copy(document.PdfPath, Path.Combine(generateDirectory, generatedFileName), true);
                if (document.Imported)
                {
                    File.Copy(SelsarixValues.First(document.ImportSourcePath, document.PdfPath),
                        Path.Combine(importDirectory, generatedFileName), true);
                    fileDict[document.DisplayName] = new Dictionary<string, object>
                    {
                        { "import", generatedFileName }, { "name", rawName }
                    };
                }
                fileOrder.Add(document.DisplayName);
                tenderDict[document.DisplayName] = new Dictionary<string, object>
                {
                    { "name", rawName },
                    { "import", generatedFileName },
                    { "lx", document.TypeCode }
                };
            }
            // Rows are inserted in this dictionary's enumeration order. Staff type "8" maps to
            // Safety and type "10" to Worker, in StaffState. SUPERVISION_DICT is always an empty
            // object.
            WriteDb(Path.Combine(root, "ztx_zb.db"), new Dictionary<string, object>
            {
                { "xmxx_dict", EditableFormValues(tender, values, company) },
                { "tb_info_dict", tbInfo },
                { "XMJL_DICT", ManagerState(personnel) },
                { "XMAQY_DICT", StaffState(personnel, "8") },
                { "XMSGY_DICT", StaffState(personnel, "10") },
                { "SUPERVISION_DICT", new Dictionary<string, object>() },
                { "file_dict", fileDict },
                { "tbwj_file_list", fileOrder },
                { "tbwj_file_dict", tenderDict }
            });
            ZipDirectory(root, target);
        }

        /// <summary>
        /// Reopens the editable zip and adds two snapshots: tb/ is a copy of the staging directory,
        /// and tbfile/tb.zip is the exact tb.zip. The rebuilt zip goes to a hidden
        /// ".name.final.tmp" file beside the target. It replaces the target only after the required
        /// entries exist and the embedded tb.zip matches the source byte for byte.
        /// </summary>
        internal static void FinalizeEditable(string target, SelsarixWorkspace workspace, string tbZip)
        {
            if (!File.Exists(target))
                throw new SelsarixException("package", "LP_EDITABLE_PACKAGE_MISSING", "临平可编辑包不存在，无法回写正式快照。");
            if (!File.Exists(tbZip))
                throw new SelsarixException("package", "LP_FORMAL_ZIP_MISSING", "临平正式 tb.zip 不存在，无法回写可编辑包。");
            var extractionDirectory = Path.Combine(workspace.Temporary, "editable-final");
            if (Directory.Exists(extractionDirectory)) Directory.Delete(extractionDirectory, true);
            Directory.CreateDirectory(extractionDirectory);
            var finalTarget = Path.Combine(Path.GetDirectoryName(target), "." + Path.GetFileName(target) + ".final.tmp");
            TryDeleteFile(finalTarget);
            try
            {
                using (var source = ZipFile.OpenRead(target))
                {
                    // Any entry name containing "..", even as part of a longer file name, stops
                    // the process before extraction.
                    if (source.Entries.FirstOrDefault(entry => entry.FullName.Contains("..")) != null)
                        throw new SelsarixException("package", "LP_EDITABLE_ENTRY_INVALID", "临平可编辑包包含非法路径。");
                    source.ExtractToDirectory(extractionDirectory);
                }
                var formalSnapshotDirectory = Path.Combine(extractionDirectory, "tb");
                // Any existing tb/ or tbfile/ folder is removed first, so running this again on an
                // already finalized zip gives the same layout.
                if (Directory.Exists(formalSnapshotDirectory)) Directory.Delete(formalSnapshotDirectory, true);
                var snapshotTime = DateTime.Now;
                CopyDirectory(workspace.Package, formalSnapshotDirectory, snapshotTime);
                var sourceSnapshotDirectory = Path.Combine(extractionDirectory, "tbfile");
                if (Directory.Exists(sourceSnapshotDirectory)) Directory.Delete(sourceSnapshotDirectory, true);
                Directory.CreateDirectory(sourceSnapshotDirectory);
                File.Copy(tbZip, Path.Combine(sourceSnapshotDirectory, "tb.zip"), true);
                ZipDirectory(extractionDirectory, finalTarget);
                using (var archive = ZipFile.OpenRead(finalTarget))
                {
                    foreach (var required in new[] { "tb/采购清单报价.xml", "tb/上传文件.xml", "tb/ztx_zb.db", "tbfile/tb.zip" })
                        if (archive.GetEntry(required) == null)
                            throw new SelsarixException("package", "LP_EDITABLE_FORMAL_SNAPSHOT_MISSING", "临平可编辑包缺少正式快照：" + required + "。");
                    using (var entry = archive.GetEntry("tbfile/tb.zip").Open())
                    using (var source = File.OpenRead(tbZip))
                        if (!StreamsEqual(entry, source))
                            throw new SelsarixException("package", "LP_EDITABLE_FORMAL_ZIP_MISMATCH", "临平可编辑包内 tbfile/tb.zip 与正式加密源不一致。");
                }
                // File.Replace consumes finalTarget, so the cleanup in finally only removes it
                // when an earlier step threw.
                File.Replace(finalTarget, target, null);
            }
            finally
            {
                try { if (Directory.Exists(extractionDirectory)) Directory.Delete(extractionDirectory, true); } catch { }
                TryDeleteFile(finalTarget);
            }
        }

        /// <summary>
        /// Copies recursively and stamps every file with one snapshot time. Each directory's time
        /// is set after its contents are copied.
        /// </summary>
        private static void CopyDirectory(string source, string target, DateTime snapshotTime)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                var destination = Path.Combine(target, Path.GetFileName(file));
                File.Copy(file, destination, true);
                File.SetLastWriteTime(destination, snapshotTime);
            }
            foreach (var directory in Directory.GetDirectories(source))
                CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)), snapshotTime);
            Directory.SetLastWriteTime(target, snapshotTime);
        }

        /// <summary>
        /// Loops until the buffer is full or the stream ends, because a single Read, notably on a
        /// zip entry stream, may return fewer bytes than asked. A short total means end of stream.
        /// </summary>
        private static int ReadFully(Stream stream, byte[] buffer)
        {
            var total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0) total += read;
            return total;
        }

        /// <summary>
        /// Compares block by block using ReadFully. Different read counts mean different lengths,
        /// so false is returned. Two zero-length reads mean both streams ended equal.
        /// </summary>
        private static bool StreamsEqual(Stream left, Stream right)
        {
            var first = new byte[81920];
            var second = new byte[81920];
            while (true)
            {
                int firstRead = ReadFully(left, first), secondRead = ReadFully(right, second);
                if (firstRead != secondRead) return false;
                if (firstRead == 0) return true;
                for (var index = 0; index < firstRead; index++)
                    if (first[index] != second[index]) return false;
            }
        }

        /// <summary>
        /// Produces the ordered form list for xmxx_dict. Compile-date fields become today's date in
        /// "yyyy-M-d" form, without zero padding. 项目负责人 becomes "xmjl||sfzh". The company is
        /// inserted at index 1, or at 0 when the list is empty. The date is appended when no
        /// compile-date field exists. Example: fields [A, 编制日期, B] give [a, company, date, b].
        /// </summary>
        internal static IList<string> EditableFormValues(SelsarixTenderModel tender, IDictionary<string, string> values,
            string company)
        {
            var output = new List<string>();
            var compileDateSeen = false;
            var currentDate = DateTime.Now.ToString("yyyy-M-d", CultureInfo.InvariantCulture);
            foreach (var field in tender.Fields)
            {
                if (IsCompileDate(field.Name, field.Code))
                {
                    compileDateSeen = true;
                    output.Add(currentDate);
                    continue;
                }
                var value = Value(values, field.Code, field.Value);
                if (field.Name == "项目负责人")
                    value = Value(values, "xmjl", "") + "||" + Value(values, "sfzh", "");
                output.Add(value);
            }
            output.Insert(Math.Min(1, output.Count), company ?? "");
            if (!compileDateSeen) output.Add(currentDate);
            return output;
        }
        /// <summary>
        /// Matches the title exactly, or the code "bzrq" or "date" ignoring case. WriteQuote's
        /// filter compares codes case-sensitively, so a field coded "BZRQ" is dated here but still
        /// quoted there.
        /// </summary>
        private static bool IsCompileDate(string title, string code)
        { return string.Equals(title, "编制日期", StringComparison.Ordinal) || string.Equals(code, "bzrq", StringComparison.OrdinalIgnoreCase) || string.Equals(code, "date", StringComparison.OrdinalIgnoreCase); }

        /// <summary>
        /// Keys are Name + IdNumber. Candidates are added first, then the selected manager if that
        /// key is not already present. A null selection or null candidate list gives an empty
        /// object.
        /// </summary>
        internal static IDictionary<string, object> ManagerState(SelsarixPersonnelSelection selection)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            foreach (var person in selection == null ? new List<SelsarixPerson>() : selection.ManagerCandidates ?? new List<SelsarixPerson>())
                AddPersonState(result, person, true);
            if (selection != null && selection.Manager != null && !result.ContainsKey(selection.Manager.Name + selection.Manager.IdNumber))
                AddPersonState(result, selection.Manager, true);
            return result;
        }

        /// <summary>
        /// Keeps only candidates whose TypeCode matches. The extra selected person is Worker for
        /// "10" and Safety for any other code. It is added only when its Name + IdNumber key is not
        /// already present.
        /// </summary>
        internal static IDictionary<string, object> StaffState(SelsarixPersonnelSelection selection, string typeCode)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            var people = selection == null ? new List<SelsarixPerson>() : selection.StaffCandidates ?? new List<SelsarixPerson>();
            foreach (var person in people.Where(item => item.TypeCode == typeCode))
                AddPersonState(result, person, false);
            var selected = selection == null ? null : (typeCode == "10" ? selection.Worker : selection.Safety);
            if (selected != null && !result.ContainsKey(selected.Name + selected.IdNumber))
                AddPersonState(result, selected, false);
            return result;
        }

        /// <summary>
        /// People without a name or ID number are skipped silently. An empty raw zt status becomes
        /// "(可选)" only for selectable people. Managers carry lxdh and no lx; staff carry lx and no
        /// lxdh. A later person with the same key overwrites an earlier one.
        /// </summary>
        private static void AddPersonState(IDictionary<string, object> target, SelsarixPerson person, bool manager)
        {
            if (person == null || string.IsNullOrWhiteSpace(person.Name) || string.IsNullOrWhiteSpace(person.IdNumber)) return;
            var status = SelsarixValues.String(person.Raw, "zt");
            if (status.Length == 0 && person.Selectable) status = "(可选)";
            var value = new Dictionary<string, object>();
            if (manager) value["lxdh"] = person.Phone ?? "";
            value["xm"] = person.Name;
            value["zjh"] = person.IdNumber;
            value["zt"] = status;
            value["id"] = person.ApiId ?? "";
            if (!manager) value["lx"] = person.TypeCode ?? "";
            target[person.Name + person.IdNumber] = value;
        }

        /// <summary>
        /// Produces nine random letters or digits, then the current Unix second, then ".pdf". When
        /// the second has not advanced past the previous one, the method sleeps, for example 1000
        /// ms when they are equal. The sleep is capped at 1100 ms and the second is read once more.
        /// </summary>
        private static string RandomImportPdfName(ref long previousSecond)
        {
            var second = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (second <= previousSecond)
            {
                Thread.Sleep((int)Math.Min(1100, Math.Max(1, ((previousSecond - second) + 1) * 1000)));
                second = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            }
            previousSecond = second;
            return RandomClientText(9) + second.ToString(CultureInfo.InvariantCulture) + ".pdf";
        }

        /// <summary>
        /// Recreates the SQLite file on every call. It creates the ztx_zb table and inserts one row
        /// per dictionary entry, with the key as name and the ProtocolJson text as data.
        /// create_time is left to the column default.
        /// </summary>
        private void WriteDb(string path, IDictionary<string, object> values)
        {
            if (File.Exists(path)) File.Delete(path);
            SQLiteConnection.CreateFile(path);
            using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"CREATE TABLE ztx_zb
                                                                (id INTEGER PRIMARY KEY ,
                                                                name CHAR(50),
                                                                data CHAR(100),
                                                                create_time datetime default (datetime('now')))";
                    command.ExecuteNonQuery();
                }
                foreach (var pair in values)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO ztx_zb(name,data) VALUES (@name,@data)";
                        command.Parameters.AddWithValue("@name", pair.Key);
                        command.Parameters.AddWithValue("@data", ProtocolJson(pair.Value));
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Cgqdbj row per field, skipping compile-date fields. 项目负责人 expands into three
        /// rows: xmjl, sfzh and qyryid. Each row gets a fresh 32-character uppercase id and the
        /// current xgsj. lrsj, lrr and sxh come from the field's persisted values, and hh defaults
        /// to "1".
        /// </summary>
        private static void WriteQuote(string path, SelsarixTenderModel tender, IDictionary<string, string> values)
        {
            var rows = new XElement("list");
            foreach (var field in tender.Fields.Where(item => item.Name != "编制日期" && item.Code != "bzrq" && item.Code != "date"))
            {
                var value = Value(values, field.Code, field.Value);
                foreach (var element in field.Name == "项目负责人"
                    ? new[] { Tuple.Create(field.Name, "xmjl", Value(values, "xmjl", "")),
                        Tuple.Create("身份证号", "sfzh", Value(values, "sfzh", "")),
                        Tuple.Create("企业人员id", "qyryid", Value(values, "qyryid", "")) }
                    : new[] { Tuple.Create(field.Name, field.Code, value) })
                {
                    rows.Add(new XElement("cn.zhaotx.biz.entity.tb.Cgqdbj",
                        new XElement("id", RandomClientText(32).ToUpperInvariant()),
                        new XElement("lrsj", new XAttribute("class", "sql-timestamp"), Get(field.Persisted, "lrsj", "")),
                        new XElement("lrr", Get(field.Persisted, "lrr", "")),
                        new XElement("xgsj", new XAttribute("class", "sql-timestamp"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff")),
                        new XElement("bdId", tender.BlockId), new XElement("sxmc", element.Item1), new XElement("sxdm", element.Item2),
                        new XElement("sxh", Get(field.Persisted, "sxh", "")), new XElement("srz", element.Item3),
                        new XElement("hh", Get(field.Persisted, "hh", "1"))));
                }
            }
            WriteClientXml(path, new XDocument(rows));
        }

        /// <summary>
        /// Rebuilds the section XML as a flat list: every root child except the two
        /// encryption-certificate elements, keeping its attributes. Nested children collapse to
        /// their combined text, and empty children are self-closed. Lines end in CRLF. The bidder
        /// name and organisation code are appended on the closing line. A null source loads as an
        /// empty stream, which XDocument.Load rejects.
        /// </summary>
        private static void WriteSectionXml(string path, byte[] source, string company, string orgCode)
        {
            XDocument original;
            using (var stream = new MemoryStream(source ?? new byte[0]))
                original = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
            var root = original.Root;
            if (root == null) throw new SelsarixException("package", "LP_SECTION_XML_INVALID", "临平标段信息 XML 缺少 root 节点。");
            var output = new StringBuilder("<?xml version='1.0' encoding='utf-8'?>\r\n<root>\r\n");
            foreach (var child in root.Elements().Where(item => item.Name.LocalName != "encryptcert" && item.Name.LocalName != "jyzxencryptcert"))
            {
                output.Append("  <").Append(child.Name.LocalName);
                foreach (var attribute in child.Attributes())
                    output.Append(' ').Append(attribute.Name.LocalName).Append("=\"")
                        .Append(Escape(attribute.Value)).Append('"');
                if (child.IsEmpty || child.Value.Length == 0)
                {
                    output.Append(" />\r\n");
                }
                else output.Append('>').Append(EscapeXmlText(child.Value)).Append("</")
                    .Append(child.Name.LocalName).Append(">\r\n");
            }
            output.Append("<tbdwmc>").Append(EscapeXmlText(company))
                .Append("</tbdwmc><tbdwjgdm>").Append(EscapeXmlText(orgCode))
                .Append("</tbdwjgdm></root>");
            File.WriteAllText(path, output.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Escapes only &amp;, &lt; and &gt;. Quotes stay literal, which is enough for element
        /// text. Attribute values use Escape instead.
        /// </summary>
        private static string EscapeXmlText(string value)
        {
            return (value ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Serializes without XDocument's own formatter. The declaration uses single quotes and
        /// '\n' line endings, and there is no byte-order mark.
        /// </summary>
        private static void WriteClientXml(string path, XDocument document)
        {
            if (document == null || document.Root == null) throw new ArgumentNullException("document");
            var output = new StringBuilder("<?xml version='1.0' encoding='UTF-8'?>\n");
            AppendClientElement(output, document.Root, 0);
            File.WriteAllText(path, output.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Uses a two-space indent per depth level. Elements with children put each child on its
        /// own line and the closing tag at the parent's indent. Leaf elements, including empty
        /// ones, are written as &lt;x&gt;text&lt;/x&gt;, never self-closed. Example: list→item→id
        /// gives "&lt;list&gt;\n  &lt;item&gt;\n    &lt;id&gt;&lt;/id&gt;\n
        /// &lt;/item&gt;\n&lt;/list&gt;\n".
        /// </summary>
        private static void AppendClientElement(StringBuilder output, XElement element, int depth)
        {
            var indent = new string(' ', depth * 2);
            output.Append(indent).Append('<').Append(element.Name.LocalName);
            foreach (var attribute in element.Attributes())
                output.Append(' ').Append(attribute.Name.LocalName).Append("=\"")
                    .Append(Escape(attribute.Value)).Append('"');
            output.Append('>');
            if (element.HasElements)
            {
                output.Append('\n');
                foreach (var child in element.Elements()) AppendClientElement(output, child, depth + 1);
                output.Append(indent);
            }
            else output.Append(Escape(element.Value));
            output.Append("</").Append(element.Name.LocalName).Append(">\n");
        }

        private static DateTime UnixLocalTime(string value)
        {
            double seconds;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return DateTime.Now;
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// Stamps all files first, then directories in order of longest path first, so children
        /// come before parents. The root is stamped last, after everything beneath it.
        /// </summary>
        private static void SetTreeLastWriteTime(string root, DateTime timestamp)
        {
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                File.SetLastWriteTime(file, timestamp);
            foreach (var directory in Directory.GetDirectories(root, "*", SearchOption.AllDirectories)
                .OrderByDescending(item => item.Length))
                Directory.SetLastWriteTime(directory, timestamp);
            Directory.SetLastWriteTime(root, timestamp);
        }

        /// <summary>
        /// The key must encode to exactly 16 UTF-8 bytes. The source is read in 768000-byte chunks,
        /// and only a final short chunk is padded. For example, 100 bytes get 12 bytes of value 12,
        /// and 32 bytes get a full block of value 16. A source whose length is an exact multiple of
        /// 768000 gets no padding block.
        /// </summary>
        private static void AesEncrypt(string source, string target, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
            if (keyBytes.Length != 16)
                throw new SelsarixException("package", "LP_AES_KEY_INVALID", "临平响应文件 AES 密钥必须是 16 字节。");
            using (var aes = Aes.Create())
            {
                aes.Key = keyBytes;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var input = File.OpenRead(source))
                using (var output = File.Create(target))
                using (var encryptor = aes.CreateEncryptor())
                {
                    var chunk = new byte[768000];
                    while (true)
                    {
                        var count = 0;
                        // Fills the chunk completely before encrypting, so a short read in the
                        // middle of the file cannot be mistaken for the final padded chunk.
                        while (count < chunk.Length)
                        {
                            var read = input.Read(chunk, count, chunk.Length - count);
                            if (read <= 0) break;
                            count += read;
                        }
                        if (count == 0) break;
                        // Only the final partial protocol chunk is padded; every full 768000-byte chunk
                        // remains a pure 16-byte multiple and must not receive an additional PKCS padding block.
                        var payload = chunk;
                        var payloadLength = count;
                        if (count < chunk.Length)
                        {
                            var padding = 16 - (count % 16);
                            payloadLength = count + padding;
                            payload = new byte[payloadLength];
                            Buffer.BlockCopy(chunk, 0, payload, 0, count);
                            for (var index = count; index < payloadLength; index++)
                                payload[index] = (byte)padding;
                        }
                        var encrypted = new byte[payloadLength];
                        var transformed = encryptor.TransformBlock(payload, 0, payloadLength, encrypted, 0);
                        output.Write(encrypted, 0, transformed);
                    }
                    // With PaddingMode.None and empty input, the final block yields no bytes, so
                    // nothing is written for it.
                    encryptor.TransformFinalBlock(new byte[0], 0, 0);
                }
            }
        }

        /// <summary>
        /// Entries are added by AddDirectory. The finished archive is then patched in place: every
        /// central directory entry's external attributes field, at offset 38, is set to the same
        /// fixed value.
        /// </summary>
        private static void ZipDirectory(string source, string target)
        {
            if (File.Exists(target)) File.Delete(target);
            using (var archive = ZipFile.Open(target, ZipArchiveMode.Create))
                AddDirectory(archive, source, source);
            var bytes = File.ReadAllBytes(target);
            foreach (var offset in CentralDirectoryOffsets(bytes))
                WriteUInt32(bytes, offset + 38, 2176188416u);
            File.WriteAllBytes(target, bytes);
        }

        /// <summary>
        /// Files are added before subdirectories, each sorted by ordinal name. Entry names are
        /// relative to the root and use '/' separators. Empty directories produce no entry.
        /// </summary>
        private static void AddDirectory(ZipArchive archive, string root, string directory)
        {
            foreach (var file in Directory.GetFiles(directory).OrderBy(item => Path.GetFileName(item), StringComparer.Ordinal))
            {
                var entryName = file.Substring(root.TrimEnd(Path.DirectorySeparatorChar).Length + 1)
                    .Replace('\\', '/');
                archive.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
            }
            foreach (var child in Directory.GetDirectories(directory).OrderBy(item => Path.GetFileName(item), StringComparer.Ordinal))
                AddDirectory(archive, root, child);
        }

        /// <summary>
        /// Reads back the same external-attributes field that ZipDirectory overwrites, in central
        /// directory order.
        /// </summary>
        internal static IList<uint> ZipExternalAttributes(string path)
        {
            var bytes = File.ReadAllBytes(path);
            return CentralDirectoryOffsets(bytes).Select(offset => ReadUInt32(bytes, offset + 38)).ToList();
        }

        /// <summary>
        /// The end-of-central-directory record is searched backward from 22 bytes before the end.
        /// The search covers the 22-byte record plus the largest possible comment. The entry count
        /// at +10 and the directory offset at +16 are read from that record. Each 46-byte header is
        /// then followed by its name, extra field and comment lengths at +28, +30 and +32.
        /// </summary>
        private static IList<int> CentralDirectoryOffsets(byte[] bytes)
        {
            var searchStart = Math.Max(0, bytes.Length - 65557);
            var eocd = -1;
            for (var offset = bytes.Length - 22; offset >= searchStart; offset--)
                if (ReadUInt32(bytes, offset) == 0x06054b50u) { eocd = offset; break; }
            if (eocd < 0) throw new InvalidDataException("ZIP EOCD 不存在。");
            var entryCount = ReadUInt16(bytes, eocd + 10);
            var cursor = checked((int)ReadUInt32(bytes, eocd + 16));
            var offsets = new List<int>(entryCount);
            for (var index = 0; index < entryCount; index++)
            {
                if (cursor < 0 || cursor + 46 > bytes.Length || ReadUInt32(bytes, cursor) != 0x02014b50u)
                    throw new InvalidDataException("ZIP 中央目录损坏。");
                offsets.Add(cursor);
                cursor += 46 + ReadUInt16(bytes, cursor + 28) + ReadUInt16(bytes, cursor + 30) + ReadUInt16(bytes, cursor + 32);
            }
            return offsets;
        }

        private static ushort ReadUInt16(byte[] bytes, int offset) { return (ushort)(bytes[offset] | (bytes[offset + 1] << 8)); }
        private static uint ReadUInt32(byte[] bytes, int offset)
        { return (uint)(bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16) | (bytes[offset + 3] << 24)); }
        private static void WriteUInt32(byte[] bytes, int offset, uint value)
        { bytes[offset] = (byte)value; bytes[offset + 1] = (byte)(value >> 8); bytes[offset + 2] = (byte)(value >> 16); bytes[offset + 3] = (byte)(value >> 24); }

        private string ProtocolJson(object value)
        {
            var json = _serializer.Serialize(value);
            var output = new StringBuilder(json.Length + 32);
            var inString = false;
            var escapeNext = false;
            foreach (var character in json)
            {
                if (!inString && (character == ':' || character == ','))
                {
                    output.Append(character).Append(' ');
                    continue;
                }
                if (character > 127) output.Append("\\u").Append(((int)character).ToString("x4", CultureInfo.InvariantCulture));
                else output.Append(character);
                if (inString && character == '\\' && !escapeNext) escapeNext = true;
                else
                {
                    if (character == '"' && !escapeNext) inString = !inString;
                    escapeNext = false;
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Null becomes "", and JSON that is not an object becomes an empty dictionary. Syntax
        /// errors are wrapped with the caller's error code.
        /// </summary>
        private static IDictionary<string, object> ParseObject(string value, string code)
        {
            try { return new JavaScriptSerializer().DeserializeObject(value ?? "") as IDictionary<string, object> ?? new Dictionary<string, object>(); }
            catch (Exception exception) { throw new SelsarixException("package", code, "临平发包文件的证书 JSON 无法解析。", exception); }
        }
        private static string RandomKey(int count) { return RandomClientText(count); }
        internal static string EncodeFormalKey(string key)
        {
            var output = Encoding.UTF8.GetBytes(key ?? "");
            if (output.Length != 16)
                throw new SelsarixException("package", "LP_AES_KEY_INVALID",
                    "临平正式响应文件密钥必须是 16 个 UTF-8 字节。");
            return Convert.ToBase64String(output);
        }
        /// <summary>
        /// Draws one random byte per character. Bytes of 248 or more are rejected, since 248 is the
        /// largest multiple of the 62-letter alphabet below 256. Every character is therefore
        /// equally likely.
        /// </summary>
        internal static string RandomClientText(int count)
        {
            if (count < 0) throw new ArgumentOutOfRangeException("count");
            const string alphabet = "AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsTtUuVvWwXxYyZz0123456789";
            var unbiasedLimit = 256 - (256 % alphabet.Length);
            var output = new StringBuilder(count);
            var randomByte = new byte[1];
            using (var generator = RandomNumberGenerator.Create())
                while (output.Length < count)
                {
                    generator.GetBytes(randomByte);
                    if (randomByte[0] >= unbiasedLimit) continue;
                    output.Append(alphabet[randomByte[0] % alphabet.Length]);
                }
            return output.ToString();
        }
        /// <summary>
        /// Each byte of the key, in code page 936, is XORed with 23 and written as two letters: the
        /// low nibble plus 'A', then the high nibble plus 'A'. For example, 'A' (0x41) becomes
        /// 0x56, written as "GF".
        /// </summary>
        private static string ObfuscateRescueKey(string value)
        {
            var output = new StringBuilder();
            foreach (var b in Encoding.GetEncoding(936).GetBytes(value ?? ""))
            {
                var xor = b ^ 23;
                output.Append((char)((xor % 16) + 'A'));
                output.Append((char)((xor / 16) + 'A'));
            }
            return output.ToString();
        }
        /// <summary>
        /// Fractional Unix seconds are formatted with exactly seven decimals and invariant culture,
        /// so the dot never depends on locale.
        /// </summary>
        private static string UnixSeconds() { return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds.ToString("0.0000000", CultureInfo.InvariantCulture); }
        private static string Escape(string value) { return SecurityElement.Escape(value ?? "") ?? ""; }
        private static string Value(IDictionary<string, string> values, string key, string fallback)
        { string value; return values != null && values.TryGetValue(key, out value) ? value ?? "" : fallback ?? ""; }
        private static string Get(IDictionary<string, string> values, string key, string fallback = "")
        { string value; return values != null && values.TryGetValue(key, out value) ? value ?? "" : fallback; }

        /// <summary>
        /// First checks that all three files exist and that the editable zip has the root database,
        /// two tender XMLs and both snapshots. It then checks that each footer, meaning the bytes
        /// after the last '\n', has its expected tags and that CERTINFO is ASCII-only. Finally it
        /// verifies both ciphertexts against a fresh encryption of tb.zip.
        /// </summary>
        private static void Audit(string editable, string rescue, string formal, string sourceZip, string formalKey, string rescueKey, string temporaryDirectory)
        {
            if (!File.Exists(editable) || !File.Exists(rescue) || !File.Exists(formal))
                throw new SelsarixException("package", "LP_PACKAGE_OUTPUT_MISSING", "临平三类响应文件没有全部生成。");
            using (var archive = ZipFile.OpenRead(editable))
                foreach (var required in new[] { "ztx_zb.db", "zbwj/标段信息.xml", "zbwj/项目信息.xml", "tb/采购清单报价.xml", "tb/上传文件.xml", "tb/ztx_zb.db", "tbfile/tb.zip" })
                    if (archive.GetEntry(required) == null) throw new SelsarixException("package", "LP_EDITABLE_PACKAGE_INVALID", "临平可编辑包缺少：" + required + "。");
            var formalTail = Tail(formal);
            var rescueTail = Tail(rescue);
            if (!formalTail.StartsWith("<JMMW>") || !formalTail.EndsWith("</CERTINFO>"))
                throw new SelsarixException("package", "LP_FORMAL_FOOTER_INVALID", "临平正式包尾部协议不完整。");
            if (!rescueTail.StartsWith("<gdmm>") || rescueTail.Contains("<JMMW>"))
                throw new SelsarixException("package", "LP_RESCUE_FOOTER_INVALID", "临平补救包尾部协议不完整。");
            var certInfo = Regex.Match(formalTail, "<CERTINFO>([\\s\\S]*?)</CERTINFO>", RegexOptions.CultureInvariant);
            if (!certInfo.Success || certInfo.Groups[1].Value.Any(character => character > 127))
                throw new SelsarixException("package", "LP_CERTINFO_ENCODING_INVALID", "临平 CERTINFO 未采用原客户端 Unicode 转义 JSON 格式。");
            VerifyEncryptedPayload(sourceZip, formal, formalKey, temporaryDirectory, "formal");
            VerifyEncryptedPayload(sourceZip, rescue, rescueKey, temporaryDirectory, "rescue");
        }

        /// <summary>
        /// ECB with a fixed key is deterministic. Re-encrypting the source must therefore reproduce
        /// the response's leading bytes exactly. The response must also be longer than that
        /// payload, and the next byte must be the '\n' that starts the footer.
        /// </summary>
        private static void VerifyEncryptedPayload(string source, string response, string key, string directory, string label)
        {
            var reference = Path.Combine(directory, "audit-" + label + "-" + Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                AesEncrypt(source, reference, key);
                var payloadLength = new FileInfo(reference).Length;
                if (payloadLength % 16 != 0 || new FileInfo(response).Length <= payloadLength)
                    throw new SelsarixException("package", "LP_AES_PAYLOAD_INVALID", "临平" + label + "包 AES 密文长度无效。");
                using (var expected = File.OpenRead(reference))
                using (var actual = File.OpenRead(response))
                {
                    var expectedBuffer = new byte[81920];
                    var actualBuffer = new byte[81920];
                    var remaining = payloadLength;
                    while (remaining > 0)
                    {
                        var wanted = (int)Math.Min(expectedBuffer.Length, remaining);
                        var expectedRead = expected.Read(expectedBuffer, 0, wanted);
                        var actualRead = actual.Read(actualBuffer, 0, wanted);
                        if (expectedRead != wanted || actualRead != wanted || !expectedBuffer.Take(wanted).SequenceEqual(actualBuffer.Take(wanted)))
                            throw new SelsarixException("package", "LP_AES_PAYLOAD_MISMATCH", "临平" + label + "包 AES 密文自检不一致。");
                        remaining -= wanted;
                    }
                    if (actual.ReadByte() != (int)'\n')
                        throw new SelsarixException("package", "LP_PACKAGE_FOOTER_SEPARATOR_INVALID", "临平" + label + "包密文与尾部协议之间缺少换行分隔。");
                }
            }
            finally { try { if (File.Exists(reference)) File.Delete(reference); } catch { } }
        }

        private static void TryDeleteFile(string path)
        { try { if (File.Exists(path)) File.Delete(path); } catch { } }

        /// <summary>
        /// Returns the UTF-8 text after the last newline byte, or "" when there is none. This
        /// yields the footer, because the footer itself contains no newline.
        /// </summary>
        private static string Tail(string path)
        { var bytes = File.ReadAllBytes(path); var index = Array.LastIndexOf(bytes, (byte)'\n'); return index >= 0 ? Encoding.UTF8.GetString(bytes, index + 1, bytes.Length - index - 1) : ""; }
    }
}
