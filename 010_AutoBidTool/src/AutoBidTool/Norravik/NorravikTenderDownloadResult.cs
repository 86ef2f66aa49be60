/*
 * Holds two field-only records: a project reference with number, name, three ID strings and a
 * participation flag, and a download result bundling a file path, that project and a certificate.
 */
namespace AutoBidTool.Norravik
{
    internal sealed class NorravikProjectReference
    {
        public string ProjectNumber;
        public string ProjectName;
        public string AnnouncementId;
        public string ProjectId;
        public string SectionId;
        public bool Participated;
    }

    internal sealed class NorravikTenderDownloadResult
    {
        public string FilePath;
        public bool ParticipationChanged;
        public NorravikProjectReference Project;
        public NorravikCaCertificate Certificate;
    }
}
