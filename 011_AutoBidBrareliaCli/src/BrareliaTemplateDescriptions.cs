/*
 * Defines the JSON shape of a document template's formatting as opt-in Newtonsoft contracts:
 * paragraph format, tab stops, runs with fonts, and tables with rows, cells and borders.
 * Enum-typed members use Aspose.Words enums and are written by name. Tables nest rows, rows nest
 * cells, and cells nest paragraph descriptions and border lists, so a whole table is read or
 * written as one tree. TemplateDescriptionJson is the entry point. Load reads a file, deserializes
 * it with strict settings, wraps JSON errors as InvalidDataException and runs
 * TemplateDescriptionValidator before returning. Serialize runs the same validator before writing,
 * and both use one settings factory so reading and writing follow the same rules.
 */
using Aspose.Words;
using Aspose.Words.Tables;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using TableAlignment = Aspose.Words.Tables.TableAlignment;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// Paragraph-level formatting. OptIn means only members carrying JsonProperty are read or
    /// written, and every member here is Required.Always, so an absent key fails deserialization
    /// instead of silently becoming zero or false.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateParagraphFormatDescription
    {
        /// <summary>
        /// StringEnumConverter writes the enum member's name, such as "Center", rather than its
        /// number; a string that names no member of ParagraphAlignment fails on read.
        /// </summary>
        [JsonProperty("alignment", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public ParagraphAlignment Alignment { get; set; }

        [JsonProperty("leftIndent", Required = Required.Always)]
        public double LeftIndent { get; set; }

        [JsonProperty("rightIndent", Required = Required.Always)]
        public double RightIndent { get; set; }

        [JsonProperty("firstLineIndent", Required = Required.Always)]
        public double FirstLineIndent { get; set; }

        [JsonProperty("spaceBefore", Required = Required.Always)]
        public double SpaceBefore { get; set; }

        [JsonProperty("spaceAfter", Required = Required.Always)]
        public double SpaceAfter { get; set; }

        [JsonProperty("lineSpacing", Required = Required.Always)]
        public double LineSpacing { get; set; }

        [JsonProperty("lineSpacingRule", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public LineSpacingRule LineSpacingRule { get; set; }

        [JsonProperty("keepTogether", Required = Required.Always)]
        public bool KeepTogether { get; set; }

        [JsonProperty("keepWithNext", Required = Required.Always)]
        public bool KeepWithNext { get; set; }

        [JsonProperty("pageBreakBefore", Required = Required.Always)]
        public bool PageBreakBefore { get; set; }

        [JsonProperty("widowControl", Required = Required.Always)]
        public bool WidowControl { get; set; }

        [JsonProperty("bidi", Required = Required.Always)]
        public bool Bidi { get; set; }

        /// <summary>
        /// Stored by enum name like the other enum members, so the JSON carries the OutlineLevel
        /// member name rather than a numeric level.
        /// </summary>
        [JsonProperty("outlineLevel", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public OutlineLevel OutlineLevel { get; set; }

        [JsonProperty("suppressAutoHyphens", Required = Required.Always)]
        public bool SuppressAutoHyphens { get; set; }

        [JsonProperty("farEastLineBreakControl", Required = Required.Always)]
        public bool FarEastLineBreakControl { get; set; }

        [JsonProperty("wordWrap", Required = Required.Always)]
        public bool WordWrap { get; set; }

        [JsonProperty("addSpaceBetweenFarEastAndAlpha", Required = Required.Always)]
        public bool AddSpaceBetweenFarEastAndAlpha { get; set; }

        [JsonProperty("addSpaceBetweenFarEastAndDigit", Required = Required.Always)]
        public bool AddSpaceBetweenFarEastAndDigit { get; set; }

        [JsonProperty("hangingPunctuation", Required = Required.Always)]
        public bool HangingPunctuation { get; set; }

        /// <summary>
        /// Required.Always rejects an absent or null list, but an empty array passes, which gives a
        /// paragraph with no tab stops.
        /// </summary>
        [JsonProperty("tabStops", Required = Required.Always)]
        public IList<TemplateTabStopDescription> TabStops { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateTabStopDescription
    {
        /// <summary>
        /// One tab stop: its position plus the alignment and leader enums, all three required.
        /// </summary>
        [JsonProperty("position", Required = Required.Always)] public double Position { get; set; }
        [JsonProperty("alignment", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public TabAlignment Alignment { get; set; }

        [JsonProperty("leader", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public TabLeader Leader { get; set; }
    }

    /// <summary>
    /// A run of text with its font; Text must be present and non-null, though an empty string
    /// satisfies the attribute.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateRunDescription
    {
        [JsonProperty("text", Required = Required.Always)] public string Text { get; set; }
        [JsonProperty("font", Required = Required.Always)] public TemplateFontDescription Font { get; set; }
    }

    /// <summary>
    /// Character formatting for a run. The five name fields and the three color strings are the
    /// only optional members: an absent key leaves them null, and because the settings ignore
    /// nulls, they are omitted again when serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateFontDescription
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("nameAscii")] public string NameAscii { get; set; }
        [JsonProperty("nameFarEast")] public string NameFarEast { get; set; }
        [JsonProperty("nameOther")] public string NameOther { get; set; }
        [JsonProperty("nameBi")] public string NameBi { get; set; }
        /// <summary>
        /// Size, Bold and Italic each have a separate Bi counterpart, and both of each pair are
        /// required, so a file must state both even when they match.
        /// </summary>
        [JsonProperty("size", Required = Required.Always)] public double Size { get; set; }
        [JsonProperty("sizeBi", Required = Required.Always)] public double SizeBi { get; set; }
        [JsonProperty("bold", Required = Required.Always)] public bool Bold { get; set; }
        [JsonProperty("boldBi", Required = Required.Always)] public bool BoldBi { get; set; }
        [JsonProperty("italic", Required = Required.Always)] public bool Italic { get; set; }
        [JsonProperty("italicBi", Required = Required.Always)] public bool ItalicBi { get; set; }
        [JsonProperty("underline", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public Underline Underline { get; set; }
        [JsonProperty("color")] public string Color { get; set; }
        [JsonProperty("underlineColor")] public string UnderlineColor { get; set; }
        [JsonProperty("highlightColor")] public string HighlightColor { get; set; }
        [JsonProperty("strikeThrough", Required = Required.Always)] public bool StrikeThrough { get; set; }
        [JsonProperty("doubleStrikeThrough", Required = Required.Always)] public bool DoubleStrikeThrough { get; set; }
        [JsonProperty("superscript", Required = Required.Always)] public bool Superscript { get; set; }
        [JsonProperty("subscript", Required = Required.Always)] public bool Subscript { get; set; }
        [JsonProperty("hidden", Required = Required.Always)] public bool Hidden { get; set; }
        [JsonProperty("allCaps", Required = Required.Always)] public bool AllCaps { get; set; }
        [JsonProperty("smallCaps", Required = Required.Always)] public bool SmallCaps { get; set; }
        [JsonProperty("spacing", Required = Required.Always)] public double Spacing { get; set; }
        [JsonProperty("position", Required = Required.Always)] public double Position { get; set; }
        /// <summary>
        /// Scaling is an int while Spacing, Position and Kerning are doubles, so a fractional
        /// scaling value in the JSON will not bind to it.
        /// </summary>
        [JsonProperty("scaling", Required = Required.Always)] public int Scaling { get; set; }
        [JsonProperty("kerning", Required = Required.Always)] public double Kerning { get; set; }
        /// <summary>
        /// The three locale identifiers are plain integers with no enum conversion, so they are
        /// written as numbers.
        /// </summary>
        [JsonProperty("localeId", Required = Required.Always)] public int LocaleId { get; set; }
        [JsonProperty("localeIdFarEast", Required = Required.Always)] public int LocaleIdFarEast { get; set; }
        [JsonProperty("localeIdBi", Required = Required.Always)] public int LocaleIdBi { get; set; }
        [JsonProperty("noProofing", Required = Required.Always)] public bool NoProofing { get; set; }
        [JsonProperty("complexScript", Required = Required.Always)] public bool ComplexScript { get; set; }
        [JsonProperty("bidi", Required = Required.Always)] public bool Bidi { get; set; }
    }

    /// <summary>
    /// Table-level formatting plus its full row tree. Style is a required string, and both Borders
    /// and Rows must be present, though either may be an empty array.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateTableDescription
    {
        [JsonProperty("style", Required = Required.Always)] public string Style { get; set; }
        [JsonProperty("alignment", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public TableAlignment Alignment { get; set; }

        /// <summary>
        /// A nested object rather than a bare number, so the width's unit travels with its value.
        /// </summary>
        [JsonProperty("preferredWidth", Required = Required.Always)] public TemplatePreferredWidthDescription PreferredWidth { get; set; }
        [JsonProperty("allowAutoFit", Required = Required.Always)] public bool AllowAutoFit { get; set; }
        [JsonProperty("leftIndent", Required = Required.Always)] public double LeftIndent { get; set; }
        [JsonProperty("cellSpacing", Required = Required.Always)] public double CellSpacing { get; set; }
        [JsonProperty("borders", Required = Required.Always)] public IList<TemplateBorderDescription> Borders { get; set; }
        [JsonProperty("rows", Required = Required.Always)] public IList<TemplateRowDescription> Rows { get; set; }
    }
    /// <summary>
    /// Pairs a PreferredWidthType name with a number; how Value is read depends on Type, so the two
    /// must be kept consistent when either is edited.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplatePreferredWidthDescription
    {
        [JsonProperty("type", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public PreferredWidthType Type { get; set; }

        [JsonProperty("value", Required = Required.Always)]
        public double Value { get; set; }
    }


    /// <summary>
    /// One table row: its height, how that height is applied, page-break and heading flags, and the
    /// required list of cells.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateRowDescription
    {
        [JsonProperty("height", Required = Required.Always)] public double Height { get; set; }
        [JsonProperty("heightRule", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public HeightRule HeightRule { get; set; }

        [JsonProperty("allowBreakAcrossPages", Required = Required.Always)] public bool AllowBreakAcrossPages { get; set; }
        [JsonProperty("heading", Required = Required.Always)] public bool Heading { get; set; }
        [JsonProperty("cells", Required = Required.Always)] public IList<TemplateCellDescription> Cells { get; set; }
    }

    /// <summary>
    /// A cell carries both a PreferredWidth object and a plain Width number, and both are required.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateCellDescription
    {
        [JsonProperty("preferredWidth", Required = Required.Always)] public TemplatePreferredWidthDescription PreferredWidth { get; set; }
        [JsonProperty("width", Required = Required.Always)] public double Width { get; set; }
        [JsonProperty("verticalAlignment", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public CellVerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Horizontal and vertical merge states are separate CellMerge names, letting a cell take
        /// part in merges in either direction.
        /// </summary>
        [JsonProperty("horizontalMerge", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public CellMerge HorizontalMerge { get; set; }

        [JsonProperty("verticalMerge", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public CellMerge VerticalMerge { get; set; }

        /// <summary>
        /// The four paddings are independent required doubles; none defaults from the table.
        /// </summary>
        [JsonProperty("leftPadding", Required = Required.Always)] public double LeftPadding { get; set; }
        [JsonProperty("rightPadding", Required = Required.Always)] public double RightPadding { get; set; }
        [JsonProperty("topPadding", Required = Required.Always)] public double TopPadding { get; set; }
        [JsonProperty("bottomPadding", Required = Required.Always)] public double BottomPadding { get; set; }
        [JsonProperty("borders", Required = Required.Always)] public IList<TemplateBorderDescription> Borders { get; set; }
        /// <summary>
        /// Paragraphs close the nesting: table to rows to cells to paragraph descriptions, all
        /// deserialized in one pass.
        /// </summary>
        [JsonProperty("paragraphs", Required = Required.Always)] public IList<TemplateParagraphDescription> Paragraphs { get; set; }
    }

    /// <summary>
    /// One border line, used both in a table's list and in each cell's list; Type says which edge
    /// it applies to.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateBorderDescription
    {
        [JsonProperty("type", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public BorderType Type { get; set; }

        [JsonProperty("lineStyle", Required = Required.Always), JsonConverter(typeof(StringEnumConverter))]
        public LineStyle LineStyle { get; set; }

        [JsonProperty("lineWidth", Required = Required.Always)] public double LineWidth { get; set; }
        /// <summary>
        /// Color is the only optional border member, so an absent color stays null and is dropped
        /// on serialization.
        /// </summary>
        [JsonProperty("color")] public string Color { get; set; }
        [JsonProperty("distanceFromText", Required = Required.Always)] public double DistanceFromText { get; set; }
        [JsonProperty("shadow", Required = Required.Always)] public bool Shadow { get; set; }
    }

    /// <summary>
    /// Static entry point pairing strict loading with validated saving.
    /// </summary>
    internal static class TemplateDescriptionJson
    {
        /// <summary>
        /// Builds fresh settings on each call. MissingMemberHandling.Error turns an unknown key,
        /// such as a misspelled "leftIndnt", into an error rather than skipping it.
        /// DateParseHandling.None keeps date-looking strings as raw strings, so text fields are not
        /// reparsed. The StringEnumConverter here covers any enum member without its own converter
        /// attribute.
        /// </summary>
        private static JsonSerializerSettings CreateSettings()
        {
            return new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Error,
                NullValueHandling = NullValueHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                Converters = { new StringEnumConverter() }
            };
        }

        public static TemplateDescription Load(string path)
        {
            // Rejects null, empty or whitespace paths before touching the file system; the message
            // names the command-line option the path comes from.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("--template-json is required.");
            }

            // FileNotFoundException carries the path, so the caller can report which file was
            // missing.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Template JSON not found.", path);
            }

            TemplateDescription description;
            try
            {
                // Reading is not inside any handler for I/O errors, so exceptions from
                // File.ReadAllText, such as access denied, propagate unwrapped.
                description = JsonConvert.DeserializeObject<TemplateDescription>(
                    File.ReadAllText(path),
                    CreateSettings());
            }
            catch (JsonException exception)
            {
                // JsonReaderException and JsonSerializationException both derive from
                // JsonException, so malformed syntax, unknown keys, missing required keys and bad
                // enum names all surface as InvalidDataException, with the original kept as the
                // inner exception.
                throw new InvalidDataException("Invalid template JSON: " + exception.Message, exception);
            }

            // Validation runs only after parsing succeeds, so structural rules beyond the JSON
            // contract are checked on the fully built tree.
            TemplateDescriptionValidator.Validate(description);
            return description;
        }

        public static string Serialize(TemplateDescription description)
        {
            // Validating before writing means a description the validator rejects never reaches
            // output, which keeps Serialize and Load symmetric.
            TemplateDescriptionValidator.Validate(description);
            // Indented output with the shared settings; null optional strings such as font names
            // and colors are left out rather than written as null.
            return JsonConvert.SerializeObject(description, Formatting.Indented, CreateSettings());
        }
    }
}
