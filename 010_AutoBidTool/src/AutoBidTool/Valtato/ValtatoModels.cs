using System;
using System.Collections.Generic;

namespace AutoBidTool.Valtato
{
    /// <summary>A Valtato flow failure: the stage it happened in and the code the worker reports.</summary>
    internal sealed class ValtatoException : Exception
    {
        internal ValtatoException(string stage, string code, string message) : this(stage, code, message, null) { }

        internal ValtatoException(string stage, string code, string message, Exception inner) : base(message, inner)
        {
            Stage = stage ?? "";
            Code = code ?? "BJ_UNKNOWN";
        }

        internal string Stage { get; private set; }
        internal string Code { get; private set; }
    }

    /// <summary>The platform operations the worker's Valtato handlers use.</summary>
    internal interface IValtatoPlatformClient
    {
        void BindIdentity(string companyName, string creditCode);
        string DownloadTenderFile(string projectCode, string targetPath);
        IList<ValtatoQualificationOption> GetQualificationOptions(string projectCode);
        ValtatoSubmissionRecord GetSubmission(string projectCode, string bidfinancingId);
        ValtatoSubmitPlatformResult Submit(ValtatoSubmitRequest request, IList<string> qualificationCodes);
        bool HasClarification(string projectCode);
        ValtatoSubmissionRecord Withdraw(string projectCode, string bidfinancingId, string artifactSha256);
        ValtatoOpeningResult SignInAndPredecrypt(string projectCode, string companyName, string creditCode, string caPin, string bidfinancingId, string contact, string phone);
    }

    /// <summary>The certificate the last CA login used (the response file must be made with the same one).</summary>
    internal interface IValtatoCertificateIdentitySource
    {
        string LastLoginCertificateSerial { get; }
        string LastLoginCertificatePublicKeySha256 { get; }
        string LastLoginCertificateInventoryPublicKeySha256s { get; }
    }

    internal sealed class ValtatoSubmitRequest
    {
        internal IDictionary<string, object> Payload;
        internal string ProjectCode;
        internal string ProjectName;
        internal string BidFile;
        internal string ExpectedSha256;
        internal string CompanyName;
        internal string CreditCode;
        internal string Contact;
        internal string Phone;
        internal string ResponsePrice;
        internal string Duration;
        internal IList<string> CertificateNames = new List<string>();
        internal string PlanRootId;
        internal string GenerationId;
        internal DateTime Deadline;
    }

    internal sealed class ValtatoSubmitPlatformResult
    {
        internal bool SavedState2;
        internal bool SubmittedState1;
        internal bool VerifiedState1;
        internal string BidfinancingId;
        internal string ProjectName;
        internal string ArtifactSha256;
        internal bool Recovered;
    }

    internal sealed class ValtatoSubmissionRecord
    {
        internal string ProjectCode;
        internal string BidfinancingId;
        internal int State;
        internal string ArtifactSha256;
    }

    internal sealed class ValtatoQualificationOption
    {
        internal string CertificateName;
        internal string QualificationLevel;
        internal string ProjectName;
        internal string EntityName;
    }

    internal sealed class ValtatoResponsePreview
    {
        internal string ProjectCode;
        internal string ProjectName;
        internal string BidId;
        internal string BidfinancingId = "";
        internal string SectionNum;
        internal int? State;
        internal IList<ValtatoQualificationOption> Qualifications = new List<ValtatoQualificationOption>();
    }

    internal sealed class ValtatoOpeningResult
    {
        internal bool SignedIn;
        internal bool Decrypted;
        internal bool DecodeSubmitted;
        internal string State;
    }
}
