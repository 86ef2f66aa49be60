/*
 * Reads a zipped tender package into a NorravikTenderInfo, checks bid personnel data against it,
 * and wraps a local HTTPS JSON service that lists CA certificates and verifies a PIN. Extract
 * validates the archive, loads five XML tables plus func.xml, and turns them into case-insensitive
 * string maps through Entity, Entities and Get. From those maps it derives the quote, duration,
 * quality and identifiers. ValidateRequiredPersonnel later reuses the parsed procurement rows and
 * the same lookup helpers. NorravikTgCtrlApi sends every call through one delegate, by default
 * Call, and errors surface as NorravikBidException carrying a stage and a code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using AutoBidTool.Norravik;

namespace AutoBidTool.Norravik
{
    /// <summary>
    /// Stateless helpers that turn tender XML into string maps and enforce the package's required
    /// fields and quote format.
    /// </summary>
    internal static class NorravikTenderInfoExtractor
    {
        /// <summary>
        /// Builds the tender model in one pass over an open archive; any failure ends in a
        /// NorravikBidException, so callers need to handle only that type.
        /// </summary>
        public static NorravikTenderInfo Extract(string path)
        {
            // A blank or missing path is rejected before opening the file, so ZipFile never sees
            // it.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                throw new NorravikBidException("tender", "YH_TENDER_FILE_UNAVAILABLE", "余杭发包文件不存在：" + path);
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(path))
                {
                    // The archive is validated before any member is read, so every ReadXml call
                    // below works on an archive that has already passed those checks.
                    NorravikSafeZip.Validate(archive, ".zbwj");
                    IDictionary<string, string> section = Entity(NorravikSafeZip.ReadXml(archive, "标段信息.xml", true));
                    IDictionary<string, string> project = Entity(NorravikSafeZip.ReadXml(archive, "项目信息.xml", true));
                    IList<IDictionary<string, string>> procurementParameters = Entities(NorravikSafeZip.ReadXml(archive, "采购参数.xml", true));
                    IList<IDictionary<string, string>> quantities = Entities(NorravikSafeZip.ReadXml(archive, "采购清单.xml", true));
                    IList<IDictionary<string, string>> methods = Entities(NorravikSafeZip.ReadXml(archive, "评标办法参数.xml", true));
                    IList<NorravikTenderDocument> documents = ReadDocuments(NorravikSafeZip.ReadXml(archive, "func.xml", true));
                    // The type code decides the quote mode and the quote checks, so a package
                    // without it stops here rather than guessing.
                    string typeCode = Get(project, "zblxlxm");
                    if (typeCode.Length == 0)
                        throw new NorravikBidException("quote", "YH_TENDER_TYPE_MISSING", "项目信息.xml缺少zblxlxm，不能判断报价模式。");
                    // Only the exact ordinal string "14" selects unified mode; " 14" cannot reach
                    // here with spaces because Get trims, but "014" would count as non-unified.
                    bool unifiedQuote = string.Equals(typeCode, "14", StringComparison.Ordinal);
                    // Both indexes throw on duplicate sxdm values, so a repeated tb row fails here
                    // instead of silently picking one.
                    var quantityByCode = IndexBy(quantities, "sxdm");
                    var procurementByCode = IndexBy(procurementParameters, "sxdm");
                    var unifiedMethod = methods.FirstOrDefault(item => Get(item, "csmc") == "统一响应报价");
                    var winningMethod = methods.FirstOrDefault(item =>
                        string.Equals(Get(item, "csdm"), "zbj", StringComparison.OrdinalIgnoreCase) ||
                        Get(item, "csmc") == "成交价");
                    // In unified mode a method named 统一响应报价 wins and the winning-price row is the
                    // fallback; otherwise only the winning-price row (csdm zbj or name 成交价) is
                    // used.
                    IDictionary<string, string> quoteMethod = unifiedQuote ? (unifiedMethod ?? winningMethod) : winningMethod;
                    // An empty map keeps the later Get calls working when no method row matched;
                    // QuoteUnit and the mrz fallback then read as empty strings.
                    if (quoteMethod == null) quoteMethod = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // The quote comes first from the srz field of the quantity row tb, and only
                    // when that is blank from the method's default mrz; quoteSource records which
                    // one was used.
                    string quote = GetIndexed(quantityByCode, "tb", "srz");
                    string quoteSource = "采购清单.xml:sxdm=tb:srz";
                    if (quote.Length == 0)
                    {
                        quote = Get(quoteMethod, "mrz");
                        quoteSource = "评标办法参数.xml:csdm=" + Get(quoteMethod, "csdm") + ":mrz";
                    }
                    // The field type is read from the procurement row tb, not the quantity row,
                    // and only the non-unified branch uses it for validation.
                    string quoteFieldType = GetIndexed(procurementByCode, "tb", "sxlx");
                    if (unifiedQuote)
                    {
                        // Unified packages are only required to carry some quote, with no format
                        // check, since their quote is fixed by the package.
                        if (quote.Length == 0)
                            throw new NorravikBidException("quote", "YH_UNIFIED_QUOTE_MISSING", "zblxlxm=14但发包文件没有统一响应报价。");
                    }
                    else
                    {
                        // Non-unified quotes must match the format named by the field type; an
                        // unknown or blank type is rejected there.
                        ValidateEditableQuote(quote, quoteFieldType);
                    }
                    string duration = Get(section, "FCGQ");
                    const string durationSource = "标段信息.xml:FCGQ";
                    string quality = Get(section, "FCZLYQ");
                    const string qualitySource = "标段信息.xml:FCZLYQ";

                    // Names and codes prefer 标段信息.xml and fall back to 项目信息.xml, while BlockId
                    // prefers the project's bdId; NorravikValues.First presumably returns the
                    // first non-empty argument.
                    var tender = new NorravikTenderInfo
                    {
                        IssuerName = Get(section, "FCZBRMC"),
                        ProjectName = NorravikValues.First(Get(section, "FCXMMC"), Get(project, "xmmc")),
                        SectionName = NorravikValues.First(Get(section, "FCBDMC"), Get(project, "bdmc")),
                        SectionCode = NorravikValues.First(Get(section, "FCBDBH"), Get(project, "bdbh")),
                        BlockId = NorravikValues.First(Get(project, "bdId"), Get(section, "FGBDID")),
                        TenderTypeCode = typeCode,
                        IsUnifiedQuote = unifiedQuote,
                        QuoteFieldType = quoteFieldType,
                        Quote = quote,
                        QuoteUnit = Get(quoteMethod, "hms"),
                        Duration = duration,
                        Quality = quality,
                        QuoteSource = quoteSource,
                        DurationSource = durationSource,
                        QualitySource = qualitySource,
                        PackageInitializedUnixSeconds = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000m).ToString("0.###", CultureInfo.InvariantCulture),
                        UsesLegacyTemplates = !section.ContainsKey("marketEntityRegion"),
                        Section = section,
                        Project = project,
                        ProcurementParameters = procurementParameters,
                        Documents = documents
                    };
                    // Required fields are checked after the model is built, so the error names the
                    // first missing one in this order.
                    Require(tender.ProjectName, "项目名称");
                    Require(tender.SectionCode, "标段编号");
                    Require(tender.BlockId, "标段ID");
                    Require(tender.Duration, "工期");
                    Require(tender.Quality, "质量要求");
                    return tender;
                }
            }
            catch (NorravikBidException) { throw; }
            catch (InvalidDataException ex)
            {
                throw new NorravikBidException("tender", "YH_TENDER_INVALID", "余杭发包文件不是安全有效的标准ZIP：" + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new NorravikBidException("tender", "YH_TENDER_PARSE_FAILED", "解析余杭发包文件失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads one member chosen by base name after the same archive validation as Extract; it
        /// does not wrap errors, so zip and lookup exceptions reach the caller as thrown.
        /// </summary>
        public static byte[] ReadMember(string path, string basename)
        {
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                NorravikSafeZip.Validate(archive, ".zbwj");
                return NorravikSafeZip.ReadEntry(NorravikSafeZip.FindUniqueByBaseName(archive, basename, false), 134217728L);
            }
        }

        /// <summary>
        /// Strips a day unit from a duration. With exactly one number that number is returned, so
        /// "90日历天" gives "90". Otherwise only unit words are removed: "90至120天" gives "90至120", and
        /// null or empty gives "".
        /// </summary>
        internal static string DurationWithoutUnit(string value)
        {
            string trimmed = (value ?? string.Empty).Trim();
            MatchCollection numbers = Regex.Matches(trimmed, "[0-9]+(?:\\.[0-9]+)?", RegexOptions.CultureInvariant);
            if (numbers.Count == 1) return numbers[0].Value;
            return Regex.Replace(trimmed, "\\s*(?:日历天|日历日|自然日|工作日|天|日)\\s*", "", RegexOptions.CultureInvariant).Trim();
        }

        /// <summary>
        /// Checks a non-unified quote against its field type after trimming; an empty quote fails
        /// before the type is looked at.
        /// </summary>
        internal static void ValidateEditableQuote(string value, string fieldType)
        {
            string trimmed = (value ?? string.Empty).Trim();
            if (trimmed.Length == 0)
                throw new NorravikBidException("quote", "YH_QUOTE_MISSING", "发包文件没有提供可填写的响应报价。");
            if (string.Equals(fieldType, "ffzs", StringComparison.Ordinal))
            {
                // ffzs accepts "0" or a whole number without leading zeros and with an optional
                // plus sign: "15" and "+15" pass, "015", "-1" and "1.5" fail.
                if (!Regex.IsMatch(trimmed, "^(0|\\+?[1-9][0-9]*)$", RegexOptions.CultureInvariant))
                    throw new NorravikBidException("quote", "YH_QUOTE_INVALID_INTEGER", "ffzs响应报价必须是非负整数。");
            }
            else if (string.Equals(fieldType, "ValidNumeric", StringComparison.Ordinal))
            {
                // ValidNumeric accepts digits with up to two decimals and no sign: "12", "12." and
                // "12.34" pass, while "12.345", ".5" and "+12" fail.
                if (!Regex.IsMatch(trimmed, "^[0-9]+(?:\\.[0-9]{0,2})?$", RegexOptions.CultureInvariant))
                    throw new NorravikBidException("quote", "YH_QUOTE_INVALID_DECIMAL", "ValidNumeric响应报价必须是最多两位小数的非负数字。");
            }
            else
            {
                throw new NorravikBidException("quote", "YH_QUOTE_FIELD_TYPE_UNSUPPORTED", "非14报价模式包含未识别的报价字段类型：" + (fieldType ?? string.Empty));
            }
        }

        /// <summary>
        /// Personnel rules come from the package: each of the codes sgy, sgysfz, aqy and aqysfz,
        /// when present as a procurement row, makes the matching name or ID required.
        /// </summary>
        internal static void ValidateRequiredPersonnel(NorravikTenderInfo tender, IDictionary<string, object> personnel)
        {
            if (tender == null) throw new NorravikBidException("bid_gen", "YH_PERSONNEL_CHECK_CONTEXT_MISSING", "施工员和安全员检查缺少发包文件上下文。");
            IDictionary<string, object> construction = NorravikValues.Dictionary(personnel, "construction_worker");
            IDictionary<string, object> safety = NorravikValues.Dictionary(personnel, "safety_officer");
            string constructionName = NorravikValues.String(construction, "name");
            // id_card_no is preferred over id_number, and upper-casing lets a lowercase x check
            // digit pass the ID test.
            string constructionIdNumber = NorravikValues.First(NorravikValues.String(construction, "id_card_no"), NorravikValues.String(construction, "id_number")).ToUpperInvariant();
            string safetyName = NorravikValues.String(safety, "name");
            string safetyIdNumber = NorravikValues.First(NorravikValues.String(safety, "id_card_no"), NorravikValues.String(safety, "id_number")).ToUpperInvariant();
            var missing = new List<string>();
            bool requireConstruction = HasProcurementParameter(tender, "sgy");
            bool requireConstructionCertificate = HasProcurementParameter(tender, "sgysfz");
            bool requireSafety = HasProcurementParameter(tender, "aqy");
            bool requireSafetyCertificate = HasProcurementParameter(tender, "aqysfz");
            if (requireConstruction && constructionName.Length == 0) missing.Add("施工员姓名(bid_data.personnel.construction_worker.name)");
            if (requireConstructionCertificate && constructionIdNumber.Length == 0) missing.Add("施工员身份证号(bid_data.personnel.construction_worker.id_card_no)");
            if (requireSafety && safetyName.Length == 0) missing.Add("安全员姓名(bid_data.personnel.safety_officer.name)");
            if (requireSafetyCertificate && safetyIdNumber.Length == 0) missing.Add("安全员身份证号(bid_data.personnel.safety_officer.id_card_no)");
            // Missing fields are all reported together before any ID is checked, so a blank ID
            // yields the missing-field error rather than an invalid-ID error.
            if (missing.Count > 0)
                throw new NorravikBidException("bid_gen", "YH_REQUIRED_PERSONNEL_MISSING", "发包文件的采购参数要求以下人员字段，但MQTT未提供：" + string.Join("、", missing));
            var invalid = new List<string>();
            if (requireConstructionCertificate && !IsValidChineseIdentityNumber(constructionIdNumber)) invalid.Add("施工员身份证号");
            if (requireSafetyCertificate && !IsValidChineseIdentityNumber(safetyIdNumber)) invalid.Add("安全员身份证号");
            if (invalid.Count > 0)
                throw new NorravikBidException("bid_gen", "YH_PERSONNEL_ID_INVALID", string.Join("、", invalid) + "必须是通过校验码检查的18位身份证号。");
        }

        /// <summary>
        /// Matches rows by sxdm case-insensitively; a null parameter list counts as no rows, so
        /// nothing is required.
        /// </summary>
        private static bool HasProcurementParameter(NorravikTenderInfo tender, string code)
        {
            return (tender.ProcurementParameters ?? new List<IDictionary<string, string>>())
                .Any(item => string.Equals(Get(item, "sxdm"), code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Validates an 18-character ID with the standard weighted mod-11 check digit. Each of the
        /// first 17 digits is multiplied by its weight, and the sum modulo 11 indexes the check
        /// table. For example, a remainder of 2 requires a final 'X', and a remainder of 0 requires
        /// '1'.
        /// </summary>
        internal static bool IsValidChineseIdentityNumber(string value)
        {
            string identityNumber = (value ?? string.Empty).Trim().ToUpperInvariant();
            // The format test runs first so the digit arithmetic below never sees a non-digit in
            // the first 17 positions.
            if (!Regex.IsMatch(identityNumber, "^[0-9]{17}[0-9X]$", RegexOptions.CultureInvariant)) return false;
            int[] weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            char[] checksums = { '1', '0', 'X', '9', '8', '7', '6', '5', '4', '3', '2' };
            int sum = 0;
            for (int index = 0; index < weights.Length; index++) sum += (identityNumber[index] - '0') * weights[index];
            return identityNumber[17] == checksums[sum % 11];
        }

        /// <summary>
        /// Returns the trimmed value, or an empty string for a null map, a missing key or a null
        /// value, so callers can test Length instead of null.
        /// </summary>
        internal static string Get(IDictionary<string, string> values, string key)
        {
            string value;
            return values != null && values.TryGetValue(key, out value) ? (value ?? string.Empty).Trim() : string.Empty;
        }

        private static void Require(string value, string label)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new NorravikBidException("tender", "YH_TENDER_FIELD_MISSING", "发包文件缺少" + label + "。");
        }

        /// <summary>
        /// Maps the root's direct children by local name; a missing document yields an empty
        /// case-insensitive map rather than null.
        /// </summary>
        private static IDictionary<string, string> Entity(XDocument document)
        {
            return document != null && document.Root != null ? DirectChildren(document.Root) : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns each child of the root into one row map, in document order; nested elements below
        /// a row's direct children are flattened to their text by DirectChildren.
        /// </summary>
        private static IList<IDictionary<string, string>> Entities(XDocument document)
        {
            var values = new List<IDictionary<string, string>>();
            if (document == null || document.Root == null) return values;
            foreach (XElement element in document.Root.Elements())
                values.Add(DirectChildren(element));
            return values;
        }

        /// <summary>
        /// Collects editable response documents from func.xml. Every item element at any depth
        /// whose itemtype is editfile and whose lx is not "5" is taken, each needing a name and
        /// type code.
        /// </summary>
        private static IList<NorravikTenderDocument> ReadDocuments(XDocument document)
        {
            var documents = new List<NorravikTenderDocument>();
            if (document == null || document.Root == null) return documents;

            foreach (XElement item in document.Descendants().Where(node => node.Name.LocalName == "item"))
            {
                string itemType = ((string)item.Attribute("itemtype") ?? string.Empty).Trim();
                string typeCode = ((string)item.Attribute("lx") ?? string.Empty).Trim();
                // Items that are not editfile, or that have lx "5", are skipped before validation,
                // so a bad name on a skipped item raises no error.
                if (!string.Equals(itemType, "editfile", StringComparison.Ordinal) || typeCode == "5") continue;

                string name = ((string)item.Attribute("name") ?? string.Empty).Trim();
                if (name.Length == 0 || typeCode.Length == 0)
                    throw new NorravikBidException("tender", "YH_FUNC_DOCUMENT_INVALID", "func.xml包含缺少名称或类型代码的响应文件节点。");
                // Names must be unique with an ordinal comparison, so "A" and "a" count as
                // different documents.
                if (documents.Any(value => value.Name == name))
                    throw new NorravikBidException("tender", "YH_FUNC_DOCUMENT_AMBIGUOUS", "func.xml响应文件名称不唯一：" + name + "。");

                // The required attribute takes precedence over bt; when both are absent the empty
                // value is not in the exclusion list, so the document counts as required.
                string required = ((string)item.Attribute("required") ?? (string)item.Attribute("bt") ?? string.Empty)
                    .Trim().ToLowerInvariant();
                documents.Add(new NorravikTenderDocument
                {
                    Name = name,
                    ItemType = itemType,
                    TypeCode = typeCode,
                    Required = required != "0" && required != "false" && required != "否"
                });
            }
            // A func.xml with no usable items fails here, so callers always receive at least one
            // document.
            if (documents.Count == 0)
                throw new NorravikBidException("tender", "YH_FUNC_DOCUMENT_MISSING", "func.xml没有可生成的响应文件节点。");
            return documents;
        }

        /// <summary>
        /// Repeated child names overwrite earlier ones, so the last element with a given name wins,
        /// and name lookups ignore case.
        /// </summary>
        private static IDictionary<string, string> DirectChildren(XElement element)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement child in element.Elements())
                values[child.Name.LocalName] = child.Value.Trim();
            return values;
        }

        /// <summary>
        /// Indexes rows by a key field case-insensitively. Rows with a blank key are skipped, and a
        /// repeated key throws rather than overwriting, so "TB" and "tb" collide.
        /// </summary>
        private static IDictionary<string, IDictionary<string, string>> IndexBy(IEnumerable<IDictionary<string, string>> rows, string key)
        {
            var values = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            foreach (IDictionary<string, string> row in rows)
            {
                string identifier = Get(row, key);
                if (identifier.Length == 0) continue;
                if (values.ContainsKey(identifier)) throw new NorravikBidException("tender", "YH_TENDER_FIELD_AMBIGUOUS", "发包文件字段重复：" + key + "=" + identifier);
                values[identifier] = row;
            }
            return values;
        }

        /// <summary>
        /// Looks up a row by key, then a field within it, giving an empty string when either is
        /// absent.
        /// </summary>
        private static string GetIndexed(IDictionary<string, IDictionary<string, string>> values, string key, string field)
        {
            IDictionary<string, string> row;
            return values.TryGetValue(key, out row) ? Get(row, field) : string.Empty;
        }
    }

    /// <summary>
    /// Client for a loopback HTTPS JSON service; every public operation goes through _call, so a
    /// delegate passed to the constructor replaces the network path entirely.
    /// </summary>
    internal sealed class NorravikTgCtrlApi
    {
        internal const string Url = "https://127.0.0.1:7688/TGCtrlApi";
        internal const string GeneralServer = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";
        internal const string PdfServer = "{7A289A3D-A2A4-439D-B021-DC9E0B65D4FE}";
        private readonly Func<string, object, string, object> _call;
        internal NorravikTgCtrlApi() : this(null) { }
        /// <summary>
        /// A null delegate falls back to Call. The _serializer initializer runs before this body
        /// despite being declared below it, so Call can use it.
        /// </summary>
        internal NorravikTgCtrlApi(Func<string, object, string, object> call) { _call = call ?? Call; }
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        /// <summary>
        /// Lists certificates and maps each row to a NorravikCaCertificate tagged B1; rows that are
        /// not objects, and certificates whose cleaned serial is empty, are dropped.
        /// </summary>
        internal IList<NorravikCaCertificate> Inventory()
        {
            IDictionary<string, object> response = _call("getCertList", CertificateListParameters(), GeneralServer) as IDictionary<string, object>;
            if (response == null) throw new NorravikBidException("ca", "YH_CA_B1_PROTOCOL_INVALID", "余杭 B1 CA 枚举结果不是有效对象。");
            return NorravikValues.Array(response, "certData")
                .Select(NorravikValues.AsDictionary)
                .Where(row => row != null)
                .Select(row =>
                {
                    // The serial serves as both OptionId and Serial, so the final filter on
                    // OptionId also removes entries without a serial.
                    string serial = CleanText(NorravikValues.String(row, "certSerial"));
                    return new NorravikCaCertificate
                    {
                        OptionId = serial,
                        Serial = serial,
                        ExchangeSerial = CleanText(NorravikValues.String(row, "encCertConName")),
                        Company = CleanText(NorravikValues.First(NorravikValues.String(row, "certSubjectCn"), NorravikValues.String(row, "certSubjectO"))),
                        OrgCode = CleanOrgCode(NorravikValues.First(NorravikValues.String(row, "certSCCode"), NorravikValues.String(row, "certIDNum"))),
                        ValidTo = CleanText(NorravikValues.String(row, "certAfter")),
                        SignCertificate = CleanText(NorravikValues.String(row, "certBase64")),
                        ExchangeCertificate = CleanText(NorravikValues.String(row, "encryptCertBase64")),
                        CaType = "B1"
                    };
                }).Where(item => item.OptionId.Length > 0).ToList();
        }

        /// <summary>
        /// Checks the inputs locally, then sends the serial and PIN; the return value is ignored,
        /// so a rejected PIN shows up only as the exception raised by the call.
        /// </summary>
        internal void VerifyPin(NorravikCaCertificate certificate, string pin)
        {
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.Serial)) throw new NorravikBidException("ca", "YH_CA_NOT_SELECTED", "尚未选择余杭 B1 CA 证书。");
            if (string.IsNullOrWhiteSpace(pin)) throw new NorravikBidException("ca", "YH_CA_PIN_MISSING", "尚未配置 norravik_ca PIN。");
            _call("VerifyPin", new Dictionary<string, object> { { "certSN", certificate.Serial }, { "pin", pin } }, GeneralServer);
        }

        internal object Invoke(string function, object parameters, string server) { return _call(function, parameters, server); }

        internal static IDictionary<string, object> CertificateListParameters()
        {
            return new Dictionary<string, object> { { "algorithmType", 2 }, { "isCheckValid", 1 } };
        }

        private object Call(string function, object parameters, string server)
        {
            // The envelope nests the parameters as a JSON string inside JSON: a string parameter
            // is passed through as-is, and anything else is serialized first.
            string envelope = _serializer.Serialize(new Dictionary<string, object> {
                { "serverName", server }, { "funcName", function },
                { "param", parameters is string ? (string)parameters : _serializer.Serialize(parameters) }
            });
            try
            {
                string response = NorravikLoopbackTlsHttp.PostJson(Url, envelope, 60000);
                var body = _serializer.DeserializeObject(response) as IDictionary<string, object>;
                string errorCode = NorravikValues.String(body, "errorCode");
                // The call counts as successful only for errorCode "0" or "0.0"; a missing or
                // non-object body is also rejected, with errorMsg included in the message.
                if (body == null || (errorCode != "0" && errorCode != "0.0"))
                    throw new NorravikBidException("ca", "YH_CA_B1_CALL_REJECTED", "本机余杭 B1 CA 服务拒绝 " + function + " 调用：" + NorravikValues.String(body, "errorMsg") + "。");
                object result; NorravikValues.TryGet(body, "result", out result);
                // A string result that looks like a JSON object or array is parsed a second time,
                // so callers get dictionaries or arrays; any other result is returned unchanged.
                if (result is string && ((string)result).TrimStart().StartsWith("{") || result is string && ((string)result).TrimStart().StartsWith("["))
                {
                    try { return _serializer.DeserializeObject((string)result); }
                    catch (Exception ex) { throw new NorravikBidException("ca", "YH_CA_B1_PROTOCOL_INVALID", "本机余杭 B1 CA 服务 result 无法解析。", ex); }
                }
                return result;
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex) { throw new NorravikBidException("ca", "YH_CA_B1_CALL_FAILED", "连接本机余杭 B1 CA 服务执行 " + function + " 失败。", ex); }
        }

        /// <summary>
        /// Removes every control character anywhere in the string, then trims surrounding
        /// whitespace; null becomes empty.
        /// </summary>
        private static string CleanText(string value) { return new string((value ?? "").Where(character => !char.IsControl(character)).ToArray()).Trim(); }
        /// <summary>
        /// Extracts the first run of 18 upper-case letters or digits, falling back to the cleaned
        /// text. For example, "x-123456789012345678" upper-cases and yields "123456789012345678".
        /// </summary>
        private static string CleanOrgCode(string value) { string text = CleanText(value).ToUpperInvariant(); Match match = Regex.Match(text, "[0-9A-Z]{18}"); return match.Success ? match.Value : text; }
    }
}
