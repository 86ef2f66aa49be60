/*
 * A plain data holder for one template export: its id, output path and counts of sections,
 * paragraphs and tables.
 */
namespace AutoBidBrareliaCli
{
    internal sealed class TemplateExportResult
    {
        public string TemplateId { set; get; }
        public string OutputPath { set; get; }
        public int SectionCount { set; get; }
        public int ParagraphCount { set; get; }
        public int TableCount { set; get; }
    }
}
