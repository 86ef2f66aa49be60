/*
 * Runs each platform operation in a fresh ValtatoPlatformSession through WithSession, which needs
 * BindIdentity first and records the chosen certificate's serial and key hashes. The PIN is loaded
 * once in the constructor. Downloads, previews and submission lookups go to announcement, response
 * and opening clients built on the session's Http. Submit, Withdraw and SignInAndPredecrypt catch
 * TimeoutException and re-read platform state instead of repeating the write. They return a
 * recovered result only when that read supports it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AutoBidShared;

namespace AutoBidTool.Valtato
{
    /// <summary>Client that opens one isolated CA session per protocol operation.</summary>
    internal sealed class ValtatoPlatformClient : IValtatoPlatformClient, IValtatoCertificateIdentitySource
    {
        /// <summary>
        /// Loaded once; the constructor throws if it is blank, so every instance has a PIN.
        /// </summary>
        private readonly string _pin;
        /// <summary>
        /// Set by BindIdentity; WithSession refuses to open a session while this or the credit code
        /// is blank.
        /// </summary>
        private string _companyName;
        private string _creditCode;

        /// <summary>
        /// Overwritten when each session opens, so it reflects the latest session even if that
        /// session's action threw.
        /// </summary>
        public string LastLoginCertificateSerial { get; private set; }
        public string LastLoginCertificatePublicKeySha256 { get; private set; }
        public string LastLoginCertificateInventoryPublicKeySha256s { get; private set; }

        internal ValtatoPlatformClient(string baseDir)
        {
            _pin = new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(baseDir)).LoadPin("valtato_ca");
            if (string.IsNullOrWhiteSpace(_pin))
                throw new ValtatoException("login", "BJ_REQUIRED_FIELD_MISSING", "valtato_ca PIN is not configured.");
        }

        public void BindIdentity(string companyName, string creditCode)
        {
            _companyName = ValtatoValues.Require(companyName, "company_name");
            // Stored in upper case whatever the input casing.
            _creditCode = ValtatoValues.Require(creditCode, "unified_social_credit_code").ToUpperInvariant();
        }

        public string DownloadTenderFile(string projectCode, string targetPath)
        {
            return WithSession(session => new ValtatoAnnouncementClient(session.Http)
                .Download(ValtatoValues.Require(projectCode, "projectCode"), targetPath));
        }

        public IList<ValtatoQualificationOption> GetQualificationOptions(string projectCode)
        {
            return WithSession(session => new ValtatoResponseClient(session.Http)
                .Preview(ValtatoValues.Require(projectCode, "projectCode")).Qualifications);
        }

        public ValtatoSubmissionRecord GetSubmission(string projectCode, string bidfinancingId)
        {
            return WithSession(session => new ValtatoResponseClient(session.Http)
                .GetSubmission(ValtatoValues.Require(projectCode, "projectCode"), bidfinancingId));
        }

        public ValtatoSubmitPlatformResult Submit(ValtatoSubmitRequest request, IList<string> qualificationCodes)
        {
            if (request == null) throw new ArgumentNullException("request");
            return WithSession(session =>
            {
                var client = new ValtatoResponseClient(session.Http);
                // State before the write; only with this can a timeout be judged afterwards.
                var originalState = client.Preview(request.ProjectCode);
                try
                {
                    return client.Submit(request, qualificationCodes);
                }
                catch (TimeoutException exception)
                {
                    // A timed-out submit is not retried; one status read decides whether it took
                    // effect.
                    var recovered = client.Preview(request.ProjectCode);
                    if (!StatusOnlyRecheckProvesSubmission(originalState, recovered))
                        throw new ValtatoException(
                            "submit",
                            "BJ_SUBMIT_VERIFY_FAILED",
                            originalState.State == 1
                                ? "Overwrite submit timed out; state 1 alone cannot prove that the new response file replaced the previous submission."
                                : "Submit timed out and the status-only recheck did not prove the same record in state 1.",
                            exception);
                    // The hash is the request's expected value, not one read back from the
                    // platform; Recovered marks that the result came from the recheck.
                    return new ValtatoSubmitPlatformResult
                    {
                        SavedState2 = true, SubmittedState1 = true, VerifiedState1 = true,
                        BidfinancingId = recovered.BidfinancingId, ProjectName = recovered.ProjectName,
                        ArtifactSha256 = request.ExpectedSha256, Recovered = true
                    };
                }
            });
        }

        /// <summary>
        /// True only if the prior state was not 1, the recovered state is 1 with a non-empty id,
        /// and the prior id was empty or is the same. Example: before state 2 id "X", after state 1
        /// id "X" gives true; any prior state 1 gives false, since an overwrite cannot be told from
        /// the old submission.
        /// </summary>
        internal static bool StatusOnlyRecheckProvesSubmission(
            ValtatoResponsePreview before, ValtatoResponsePreview recovered)
        {
            if (before == null || recovered == null || before.State == 1 ||
                recovered.State != 1 || recovered.BidfinancingId.Length == 0) return false;
            return before.BidfinancingId.Length == 0 ||
                string.Equals(before.BidfinancingId, recovered.BidfinancingId, StringComparison.Ordinal);
        }

        public bool HasClarification(string projectCode)
        {
            return WithSession(session => new ValtatoAnnouncementClient(session.Http)
                .HasClarification(ValtatoValues.Require(projectCode, "projectCode")));
        }

        public ValtatoSubmissionRecord Withdraw(string projectCode, string bidfinancingId, string artifactSha256)
        {
            return WithSession(session =>
            {
                var client = new ValtatoResponseClient(session.Http);
                try
                {
                    return client.Withdraw(projectCode, bidfinancingId, artifactSha256);
                }
                catch (TimeoutException)
                {
                    // On timeout, returns whatever record the lookup finds, or null if there is
                    // none; its State is not checked here.
                    var recovered = client.GetSubmission(projectCode, bidfinancingId);
                    return recovered == null ? null : new ValtatoSubmissionRecord
                    {
                        ProjectCode = projectCode, BidfinancingId = recovered.BidfinancingId,
                        State = recovered.State, ArtifactSha256 = artifactSha256
                    };
                }
            });
        }

        public ValtatoOpeningResult SignInAndPredecrypt(string projectCode, string companyName, string creditCode,
            string caPin, string bidfinancingId, string contact, string phone)
        {
            return WithSession(session =>
            {
                // The exact bidfinancingId must already be in state 1 before any opening write is
                // attempted.
                var submission = new ValtatoResponseClient(session.Http).GetSubmission(projectCode, bidfinancingId);
                if (submission == null || submission.State != 1)
                    throw new ValtatoException("opening", "BJ_SIGN_IN_FAILED", "The opening task does not belong to the exact submitted bidfinancingId.");
                // The opening client receives the certificate identity of the same session.
                var client = new ValtatoOpeningClient(session.Http, session.SelectedCertificateSerial,
                    session.SelectedCertificatePublicKeySha256,
                    session.CertificateInventoryPublicKeySha256s);
                try
                {
                    return client.SignInAndPredecrypt(projectCode, companyName, creditCode,
                        ValtatoValues.Require(caPin, "valtato_ca PIN"), contact, phone);
                }
                catch (TimeoutException exception)
                {
                    var status = client.Preview(projectCode);
                    // Only sign mark 1 together with decrypt state 2 counts as recovered success;
                    // DecodeSubmitted stays false.
                    if (status.SignMark == 1 && status.DecryptState == 2)
                        return new ValtatoOpeningResult { SignedIn = true, Decrypted = true,
                            DecodeSubmitted = false, State = status.DecryptState.ToString(CultureInfo.InvariantCulture) };
                    throw new ValtatoException("opening", "BJ_SIGN_IN_FAILED", "Opening operation timed out; status was rechecked without repeating the write.", exception);
                }
            });
        }

        /// <summary>
        /// Checks the bound identity, opens a session, records its certificate details and runs the
        /// action.
        /// </summary>
        private T WithSession<T>(Func<ValtatoPlatformSession, T> action)
        {
            if (string.IsNullOrWhiteSpace(_companyName) || string.IsNullOrWhiteSpace(_creditCode))
                throw new ValtatoException("login", "BJ_INVALID_REQUEST", "Valtato platform identity must be bound before CA login.");
            // The session is disposed whether the action returns or throws, so none outlives its
            // operation.
            using (var session = new ValtatoPlatformSession(_companyName, _creditCode, _pin))
            {
                LastLoginCertificateSerial = session.SelectedCertificateSerial;
                LastLoginCertificatePublicKeySha256 = session.SelectedCertificatePublicKeySha256;
                LastLoginCertificateInventoryPublicKeySha256s = session.CertificateInventoryPublicKeySha256s;
                return action(session);
            }
        }
    }
}
