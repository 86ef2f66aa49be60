/*
 * Declares mutable records made only of fields, with no methods or validation, so every field
 * starts as null, false or zero until a caller sets it. Download and clarification records each
 * hold a project record, and a clarification also holds a process-state record, so a change made
 * through one reference is seen by every holder of that object.
 */
using System;

namespace AutoBidTool.Selsarix
{
    internal sealed class SelsarixProject
    {
        internal string ProjectNumber;
        internal string ProjectName;
        internal string AnnouncementId;
        internal string ProjectId;
        internal string SectionId;
        internal string Role;
        internal bool Participated;
        internal string Action;
    }

    internal sealed class SelsarixProcessState
    {
        internal string ProjectId;
        internal string NodeId;
        internal string Path;
        internal string NodeKey;
        internal string NodeName;
    }

    internal sealed class SelsarixTenderDownload
    {
        internal SelsarixProject Project;
        internal SelsarixCaCertificate Certificate;
        internal string FilePath;
        internal string AttachmentId;
        internal bool ParticipationChanged;
        internal bool AdvancedToClarification;
    }

    internal sealed class SelsarixClarification
    {
        internal SelsarixProject Project;
        internal SelsarixProcessState Current;
        internal bool HasClarification;
        internal bool HasFile;
        internal int Count;
        /// <summary>
        /// Nothing ties this array's length to Count, so readers should not assume the two match.
        /// </summary>
        internal string[] FileNames;
        internal bool AdvancedToResponse;
    }

    internal sealed class SelsarixOpeningResult
    {
        /// <summary>
        /// Defaults to false, so a result that is never filled in reads as unmatched.
        /// </summary>
        internal bool Matched;
        internal string RowId;
        internal string ProjectNumber;
        internal string ProjectName;
        internal string OpeningAt;
        internal string Status;
        internal string OpeningUrl;
    }
}
