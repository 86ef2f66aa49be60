/*
 * Field-only data holders passed between the document generator and its helpers, with no behaviour
 * of their own.
 */
using System.Collections.Generic;

namespace AutoBidTool.Norravik
{
    internal sealed class NorravikManagerCandidate
    {
        public string Name;
        public string IdNumber;
        public string ApiId;
        public string Status;
        public IDictionary<string, object> Payload;
        public IDictionary<string, object> PersonnelPayload;
        public IList<NorravikManagerCandidate> AvailableCandidates;
    }

    internal sealed class NorravikMaterial
    {
        public string Key;
        public string DisplayName;
        public string Url;
        /// <summary>
        /// Ordering key for materials; the business licence download uses -1.
        /// </summary>
        public int Order;
    }

    /// <summary>
    /// The Import fields are filled only for imported documents; fixed-template documents leave
    /// them at their defaults, with Imported false.
    /// </summary>
    internal sealed class NorravikGeneratedDocument
    {
        public string DisplayName;
        public string TypeCode;
        public string PdfPath;
        public string OriginalFileName;
        public bool Imported;
        public string ImportSourcePath;
        public string ImportFileName;
        public long ImportCapturedUnixSeconds;
    }

    internal sealed class NorravikEditableImportPlan
    {
        public string FileName;
        public long UnixSeconds;
    }
}
