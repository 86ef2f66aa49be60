using System.Collections.Generic;

namespace AutoBidTool.Selsarix
{
    /// <summary>The response-file node of one project as the platform lists it (upload entry, grid rows, delete actions).</summary>
    internal sealed class SelsarixUploadSpec
    {
        internal SelsarixProject Project;
        internal SelsarixProcessState State;
        internal string UploadType, Layer, Extension, BidderUserId, GridHtml;
        internal int FileLimit, ExistingRows;
        internal string[] CurrentFileIds = new string[0], SupersededFileIds = new string[0];
        internal IList<SelsarixResponseDeleteTarget> DeleteTargets = new List<SelsarixResponseDeleteTarget>();
    }

    /// <summary>One row of the response-file grid: its deleteFj(section, record, attachment, type) arguments and status.</summary>
    internal sealed class SelsarixResponseDeleteTarget
    {
        internal string SectionId, RecordId, AttachmentId, FileType, Status;
    }

    internal sealed class SelsarixResponseDeleteResult
    {
        internal string ProjectNumber, ProjectName, ProjectId, SectionId, RecordId, AttachmentId;
        internal bool Changed, AlreadyAbsent, ReconciledAfterDeleteResponseFailure;
        internal int PreservedInvalidFileCount, RemainingListedRows;
    }

    internal sealed class SelsarixUploadResult
    {
        internal bool Registered, ReplacedExisting, AdvancedToResponseFile;
        internal string BidFile, FileMd5, RecordId, AttachmentId, ReceiptPath, ProjectId, SectionId;
        internal int UploadedChunks;
    }

    internal sealed class SelsarixGenerationResult
    {
        internal string ProjectName, ProjectNumber, SectionId, TenderPath, EditablePath, RescuePath, FormalPath, ValidationReportPath, FormalMd5, ContactName, ContactPhone;
        internal decimal Quote;
        internal bool QuoteReused, Participated, AdvancedToClarification;
    }

    /// <summary>The signing certificate and its company and legal-person seals (agent seal records).</summary>
    internal sealed class SelsarixTgSelection
    {
        internal SelsarixCaCertificate Certificate;
        internal IDictionary<string, object> CompanySeal, LegalSeal;
    }

    /// <summary>One PDF of the response file, named as the original client names it.</summary>
    internal sealed class SelsarixGeneratedDocument
    {
        internal string DisplayName, TypeCode, PdfPath, OriginalFileName, ImportSourcePath, ImportOriginalName, ImportFileName;
        internal bool Imported;
    }

    internal sealed class SelsarixCryptoResult
    {
        internal string Cipher;
        internal IDictionary<string, object> Info;
    }

    internal enum SelsarixAssetKind
    {
        Image,
        Pdf,
        Docx
    }

    /// <summary>A downloaded material or template file.</summary>
    internal sealed class SelsarixAsset
    {
        internal string Path, Name, Placeholder, Url;
        internal int Order;
        internal SelsarixAssetKind Kind;
    }
}
