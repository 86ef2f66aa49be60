/*
 * Describes a document template as a Newtonsoft.Json object graph. A TemplateDescription holds
 * styles and sections; each section holds page settings and a list of blocks, and each block
 * carries a paragraph or a table. Every class is opt-in, so only members marked with JsonProperty
 * are read or written. Required.Always members must appear in the JSON with non-null values, or
 * deserialisation throws. Aspose.Words enums are stored by name through StringEnumConverter.
 */
using Aspose.Words;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// Root object. Every property is required, so a JSON file missing, for example, styles or
    /// sections cannot be loaded.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateDescription
    {
        [JsonProperty("schemaVersion", Required = Required.Always)]
        public int SchemaVersion { get; set; }

        [JsonProperty("templateId", Required = Required.Always)]
        public string TemplateId { get; set; }

        [JsonProperty("defaultTabStop", Required = Required.Always)]
        public double DefaultTabStop { get; set; }

        /// <summary>
        /// Maps each compatibility option name to its on/off value.
        /// </summary>
        [JsonProperty("compatibilityOptions", Required = Required.Always)]
        public IDictionary<string, bool> CompatibilityOptions { get; set; }

        [JsonProperty("styles", Required = Required.Always)]
        public IList<TemplateStyleDescription> Styles { get; set; }

        [JsonProperty("sections", Required = Required.Always)]
        public IList<TemplateSectionDescription> Sections { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateStyleDescription
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Stored as the StyleType name rather than its number, so reordering the enum does not
        /// change the JSON.
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public StyleType Type { get; set; }

        /// <summary>
        /// BaseStyle, Font and Paragraph are optional and may be absent or null, unlike Name and
        /// Type.
        /// </summary>
        [JsonProperty("baseStyle")]
        public string BaseStyle { get; set; }

        [JsonProperty("font")]
        public TemplateFontDescription Font { get; set; }

        [JsonProperty("paragraph")]
        public TemplateParagraphFormatDescription Paragraph { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateSectionDescription
    {
        [JsonProperty("page", Required = Required.Always)]
        public TemplatePageDescription Page { get; set; }

        [JsonProperty("blocks", Required = Required.Always)]
        public IList<TemplateBlockDescription> Blocks { get; set; }
    }

    /// <summary>
    /// Only Type is required. Paragraph and Table are both optional, and nothing here checks that
    /// the filled member matches Type.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateBlockDescription
    {
        [JsonProperty("type", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public TemplateBlockType Type { get; set; }

        [JsonProperty("paragraph")]
        public TemplateParagraphDescription Paragraph { get; set; }

        [JsonProperty("table")]
        public TemplateTableDescription Table { get; set; }
    }

    /// <summary>
    /// Every page setting is required, including header and footer options and page numbering.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplatePageDescription
    {
        [JsonProperty("width", Required = Required.Always)]
        public double Width { get; set; }

        [JsonProperty("height", Required = Required.Always)]
        public double Height { get; set; }

        [JsonProperty("topMargin", Required = Required.Always)]
        public double TopMargin { get; set; }

        [JsonProperty("rightMargin", Required = Required.Always)]
        public double RightMargin { get; set; }

        [JsonProperty("bottomMargin", Required = Required.Always)]
        public double BottomMargin { get; set; }

        [JsonProperty("leftMargin", Required = Required.Always)]
        public double LeftMargin { get; set; }

        [JsonProperty("headerDistance", Required = Required.Always)]
        public double HeaderDistance { get; set; }

        [JsonProperty("footerDistance", Required = Required.Always)]
        public double FooterDistance { get; set; }

        [JsonProperty("gutter", Required = Required.Always)]
        public double Gutter { get; set; }

        /// <summary>
        /// Orientation, SectionStart, SectionLayoutMode and PageVerticalAlignment are all written
        /// as Aspose.Words enum names.
        /// </summary>
        [JsonProperty("orientation", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Orientation Orientation { get; set; }

        [JsonProperty("sectionStart", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SectionStart SectionStart { get; set; }

        [JsonProperty("layoutMode", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SectionLayoutMode LayoutMode { get; set; }

        [JsonProperty("charactersPerLine", Required = Required.Always)]
        public int CharactersPerLine { get; set; }

        [JsonProperty("linesPerPage", Required = Required.Always)]
        public int LinesPerPage { get; set; }

        [JsonProperty("linePitch", Required = Required.Always)]
        public double LinePitch { get; set; }

        [JsonProperty("characterSpace", Required = Required.Always)]
        public int CharacterSpace { get; set; }

        [JsonProperty("verticalAlignment", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public PageVerticalAlignment VerticalAlignment { get; set; }

        [JsonProperty("differentFirstPageHeaderFooter", Required = Required.Always)]
        public bool DifferentFirstPageHeaderFooter { get; set; }

        [JsonProperty("oddAndEvenPagesHeaderFooter", Required = Required.Always)]
        public bool OddAndEvenPagesHeaderFooter { get; set; }

        [JsonProperty("restartPageNumbering", Required = Required.Always)]
        public bool RestartPageNumbering { get; set; }

        [JsonProperty("pageStartingNumber", Required = Required.Always)]
        public int PageStartingNumber { get; set; }
    }

    /// <summary>
    /// All four members are required. An empty runs list is accepted, but null is not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class TemplateParagraphDescription
    {
        [JsonProperty("style", Required = Required.Always)]
        public string Style { get; set; }

        [JsonProperty("format", Required = Required.Always)]
        public TemplateParagraphFormatDescription Format { get; set; }

        [JsonProperty("paragraphBreakFont", Required = Required.Always)]
        public TemplateFontDescription ParagraphBreakFont { get; set; }

        [JsonProperty("runs", Required = Required.Always)]
        public IList<TemplateRunDescription> Runs { get; set; }
    }
}
