using System.Collections.Generic;

namespace AutoBidTool.Norravik
{
    /// <summary>One CA container as listed by the local CA service or the TG host (B1 = TGCtrlApi, B = Timevale SOF).</summary>
    internal sealed class NorravikCaCertificate
    {
        public string OptionId = "";
        public string Serial = "";
        public string ExchangeSerial = "";
        public string Company = "";
        public string OrgCode = "";
        public string ValidTo = "";
        public string SignCertificate = "";
        public string ExchangeCertificate = "";
        public string CaType = "";
    }

    internal sealed class NorravikUploadSpec
    {
        public string UploadType = "";
        public string Layer = "";
        public int FileLimit;
        public int ExistingRows;
        public List<string> CurrentIds = new List<string>();
        public List<string> SupersededIds = new List<string>();
        public List<NorravikResponseDeleteTarget> DeleteTargets = new List<NorravikResponseDeleteTarget>();
    }

    internal sealed class NorravikResponseDeleteTarget
    {
        public string SectionId = "";
        public string RecordId = "";
        public string AttachmentId = "";
        public string FileType = "";
        public string Status = "";
    }

    internal sealed class NorravikUploadResult
    {
        public string ProjectNumber, ProjectName, ProjectId, SectionId, BidFile, FileMd5, AttachmentId, ReceiptPath, ReplacedAttachmentId;
        public int UploadedChunks;
        public bool Registered, Idempotent, ReplacedExisting, AdvancedToResponseFile;
    }

    internal sealed class NorravikResponseDeleteResult
    {
        public string ProjectNumber, ProjectName, ProjectId, SectionId, RecordId, AttachmentId;
        public bool Changed, AlreadyAbsent, ReconciledAfterDeleteResponseFailure;
        public int PreservedInvalidFileCount, RemainingListedRows;
    }

    internal sealed class NorravikOpeningProject
    {
        public string ProjectNumber = "", SectionId = "", Name = "", OpeningAt = "", Status = "", TenderMethod = "", VenueId = "";
    }

    internal sealed class NorravikOpeningPage
    {
        public int? Total;
        public readonly List<NorravikOpeningProject> Projects = new List<NorravikOpeningProject>();
    }

    internal sealed class NorravikOpeningSearchResult
    {
        public string ProjectNumber, ProjectName, SectionId, Status, StatusName, OpeningAt;
        public bool Matched;
    }
}
