/*
 * Checks a generated Valtato response file before it is uploaded, and supplies a platform client
 * that refuses live calls. Validate first runs local checks: the file exists, has the .响应文件
 * extension, is at least 16 bytes and matches the expected SHA-256, and its JSON sidecar agrees
 * with the request. Only then does ReopenAndValidate start an external host process that
 * re-inspects the package. It hands that process a temporary manifest, and the PIN in a randomly
 * named environment variable. It then reads the report the host writes, confirms the sidecar
 * fields appear in it, and hashes the artifact again.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace AutoBidTool.Valtato
{
    internal static class ValtatoPackagePreflight
    {
        internal static void Validate(string baseDir, ValtatoSubmitRequest request)
        {
            if (request == null) { throw new ArgumentNullException("request"); }
            // A blank path and a missing file both produce BJ_ARTIFACT_MISSING.
            if (string.IsNullOrWhiteSpace(request.BidFile) || !System.IO.File.Exists(request.BidFile))
            {
                throw new ValtatoException("preflight", "BJ_ARTIFACT_MISSING", "The generated Valtato response file does not exist.");
            }
            // Path.GetExtension includes the leading dot, and letter case is ignored.
            if (!string.Equals(System.IO.Path.GetExtension(request.BidFile), ".响应文件", StringComparison.OrdinalIgnoreCase))
            {
                throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "The Valtato upload artifact must use the .响应文件 extension.");
            }
            var info = new System.IO.FileInfo(request.BidFile);
            // Files shorter than 16 bytes are rejected before any hashing is done.
            if (info.Length < 16L)
            {
                throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "The generated Valtato response file is too short.");
            }
            string hash = ValtatoValues.Sha256File(request.BidFile);
            // The comparison ignores case, so upper- and lower-case hex both match. This same hash
            // is later checked against the sidecar and passed on as expectedHash.
            if (!string.Equals(hash, request.ExpectedSha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new ValtatoException("preflight", "BJ_ARTIFACT_HASH_MISMATCH", "The response file hash differs from the gen_pdf_bid artifact fingerprint.");
            }
            // The sidecar sits next to the artifact, for example a.响应文件 pairs with
            // a.响应文件.autobid.json.
            string sidecarPath = request.BidFile + ".autobid.json";
            if (!System.IO.File.Exists(sidecarPath))
            {
                throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "The generated response package inspection sidecar is missing.");
            }
            var serializer = new JavaScriptSerializer();
            // Only a JSON object deserializes to a dictionary; an array or a scalar becomes null
            // through the as cast and fails the check below.
            var manifest = serializer.DeserializeObject(System.IO.File.ReadAllText(sidecarPath, System.Text.Encoding.UTF8)) as IDictionary<string, object>;
            if (manifest == null || !ValtatoValues.Boolean(manifest, "container_checked") || !ValtatoValues.Boolean(manifest, "signature_checked"))
            {
                throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "The response container and signature were not re-opened and verified.");
            }
            // The project code, price and duration must match exactly, while the hash again
            // ignores case.
            if (!string.Equals(ValtatoValues.String(manifest, "project_code"), request.ProjectCode, StringComparison.Ordinal)
                || !string.Equals(ValtatoValues.String(manifest, "artifact_sha256"), hash, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(ValtatoValues.String(manifest, "response_price"), request.ResponsePrice, StringComparison.Ordinal)
                || !string.Equals(ValtatoValues.String(manifest, "duration"), request.Duration, StringComparison.Ordinal))
            {
                throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "The package inspection sidecar does not match the current project, quote, duration, or artifact.");
            }
            // This step is reached only after every local check has passed.
            ReopenAndValidate(baseDir, request, manifest, hash);
        }

        /// <summary>
        /// Runs the host in inspect-response mode, then checks its report and the artifact hash.
        /// All temporary files are removed in finally.
        /// </summary>
        private static void ReopenAndValidate(string baseDir, ValtatoSubmitRequest request, IDictionary<string, object> manifest, string expectedHash)
        {
            var credentialStore = new AutoBidShared.RegionalCaCredentialStore(AutoBidShared.RuntimePaths.GetDataDirectory(baseDir));
            string pin = credentialStore.LoadPin("valtato_signing_ca");
            pin = ValtatoValues.Require(pin, "滨江 CA 签章 PIN");
            // Each call gets its own folder under the data directory, named by a 32-character GUID
            // with no hyphens.
            string temporaryRoot = System.IO.Path.Combine(AutoBidShared.RuntimePaths.GetDataDirectory(baseDir), "valtato-preflight", Guid.NewGuid().ToString("N"));
            string inspectionDirectory = System.IO.Path.Combine(temporaryRoot, "inspection");
            // The manifest goes in the system temp folder, separate from temporaryRoot, and is
            // deleted on its own in finally.
            string manifestPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "autobid-bj-preflight-" + Guid.NewGuid().ToString("N") + ".json");
            // The PIN travels only in this per-call environment variable. Neither the command line
            // nor the manifest carries it; they hold only the variable's name.
            string pinEnvironmentName = "AUTOBID_VALTATO_PREFLIGHT_PIN_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            // The certificate fields are read before the try block, so if one fails here nothing
            // has been created yet that needs cleanup.
            string certificateSerial = ValtatoValues.Require(ValtatoValues.String(manifest, "certificate_serial"), "滨江响应文件证书序列号");
            string certificateKey = ValtatoValues.Require(ValtatoValues.String(manifest, "certificate_public_key_sha256"), "滨江响应文件证书公钥指纹");
            string inventoryKeys = ValtatoValues.Require(ValtatoValues.String(manifest, "certificate_inventory_public_key_sha256s"), "滨江 OAuth 证书清单公钥指纹");
            try
            {
                System.IO.Directory.CreateDirectory(temporaryRoot);
                // The manifest is written as UTF-8 without a BOM. It holds the data directory and
                // the argument list for the host's inspection.
                System.IO.File.WriteAllText(manifestPath, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "data_directory", AutoBidShared.RuntimePaths.GetDataDirectory(baseDir) },
                    { "args", new[] { "--inspect-response", request.BidFile, "--inspect-out", inspectionDirectory, "--cert-serial", certificateSerial, "--cert-public-key-sha256", certificateKey, "--oauth-cert-public-key-sha256s", inventoryKeys } }
                }), new System.Text.UTF8Encoding(false));
                string host = ValtatoHostPath.Resolve(baseDir);
                string arguments = "package --runtime " + ValtatoProcessRunner.Quote(System.IO.Path.Combine(baseDir, "Valtato"))
                    + " --manifest " + ValtatoProcessRunner.Quote(manifestPath)
                    + " --pin-env " + pinEnvironmentName;
                // The timeout is 600000 ms, which is ten minutes. The dictionary adds the PIN
                // variable to the child process's environment.
                ValtatoProcessRunner.Run(
                    host,
                    arguments,
                    baseDir,
                    600000,
                    new Dictionary<string, string> { { pinEnvironmentName, pin } });
                // The host is expected to write filled-fields.txt into inspectionDirectory.
                string report = System.IO.Path.Combine(inspectionDirectory, "filled-fields.txt");
                if (!System.IO.File.Exists(report))
                {
                    throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "Submit-time response inspection report is missing.");
                }
                // All whitespace is stripped, so values broken across lines or spacing still
                // match.
                string normalizedText = System.Text.RegularExpressions.Regex.Replace(System.IO.File.ReadAllText(report, System.Text.Encoding.UTF8), "\\s+", string.Empty);
                foreach (string key in new[] { "project_code", "project_name", "response_price", "duration" })
                {
                    // Expected values are stripped the same way. For example, a price of "1
                    // 200.00" becomes "1200.00" and must appear as a substring of the report.
                    string expected = System.Text.RegularExpressions.Regex.Replace(ValtatoValues.String(manifest, key), "\\s+", string.Empty);
                    // An empty sidecar value fails. project_name is checked only here, not in
                    // Validate.
                    if (expected.Length == 0 || normalizedText.IndexOf(expected, StringComparison.Ordinal) < 0)
                    {
                        throw new ValtatoException("preflight", "BJ_PACKAGE_PREFLIGHT_FAILED", "Submit-time response inspection does not confirm sidecar field: " + key);
                    }
                }
                // The artifact is hashed again after the external process, so any change made
                // during inspection is caught.
                if (!string.Equals(ValtatoValues.Sha256File(request.BidFile), expectedHash, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ValtatoException("preflight", "BJ_ARTIFACT_HASH_MISMATCH", "The response artifact changed during submit-time reinspection.");
                }
            }
            finally
            {
                // Deletion errors are swallowed so that cleanup cannot replace an exception
                // already thrown by the try block.
                pin = null;
                try { if (System.IO.File.Exists(manifestPath)) { System.IO.File.Delete(manifestPath); } } catch { }
                try { if (System.IO.Directory.Exists(temporaryRoot)) { System.IO.Directory.Delete(temporaryRoot, true); } } catch { }
            }
        }
    }

    /// <summary>
    /// Every member throws BJ_LIVE_CLIENT_UNAVAILABLE except BindIdentity, which does nothing.
    /// </summary>
    internal sealed class ValtatoUnavailablePlatformClient : IValtatoPlatformClient
    {
        private static ValtatoException Error()
        {
            return new ValtatoException("platform", "BJ_LIVE_CLIENT_UNAVAILABLE", "Valtato live platform transport is unavailable in this build; no write was attempted.");
        }
        public System.Collections.Generic.IList<ValtatoQualificationOption> GetQualificationOptions(string projectCode) { throw Error(); }
        /// <summary>
        /// This method returns without error, so callers that bind an identity carry on until their
        /// next platform call.
        /// </summary>
        public void BindIdentity(string companyName, string creditCode) { }
        public string DownloadTenderFile(string projectCode, string targetPath) { throw Error(); }
        public ValtatoSubmissionRecord GetSubmission(string projectCode, string bidfinancingId) { throw Error(); }
        public ValtatoSubmitPlatformResult Submit(ValtatoSubmitRequest request, System.Collections.Generic.IList<string> qualificationCodes) { throw Error(); }
        public bool HasClarification(string projectCode) { throw Error(); }
        public ValtatoSubmissionRecord Withdraw(string projectCode, string bidfinancingId, string artifactSha256) { throw Error(); }
        public ValtatoOpeningResult SignInAndPredecrypt(string projectCode, string companyName, string creditCode, string caPin, string bidfinancingId, string contact, string phone) { throw Error(); }
    }

}
