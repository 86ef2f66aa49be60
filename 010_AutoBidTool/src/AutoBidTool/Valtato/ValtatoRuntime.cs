using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoBidTool.Valtato
{
    /// <summary>The Valtato entry points the worker's handlers use.</summary>
    internal static class ValtatoRuntime
    {
        internal static IValtatoPlatformClient CreatePlatformClient(string baseDir)
        {
            return new ValtatoPlatformClient(baseDir);
        }

        /// <summary>The submit-time package check: sidecar, fingerprint and the engine's re-inspection of the response file.</summary>
        internal static void PackageValidator(string baseDir, ValtatoSubmitRequest request)
        {
            ValtatoPackagePreflight.Validate(baseDir, request);
        }
    }

    /// <summary>Picks the platform qualification options that the company holds (by certificate name); their levels are the codes submitted.</summary>
    internal static class ValtatoQualificationResolver
    {
        internal static IList<string> Resolve(IList<string> certificateNames, IList<ValtatoQualificationOption> options)
        {
            var names = new HashSet<string>((certificateNames ?? new List<string>()).Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name.Trim()), StringComparer.Ordinal);
            var selected = (options ?? new List<ValtatoQualificationOption>())
                .Where(option => option != null && names.Contains((option.CertificateName ?? "").Trim()) && !string.IsNullOrWhiteSpace(option.QualificationLevel))
                .Select(option => option.QualificationLevel.Trim()).Distinct(StringComparer.Ordinal).ToList();
            if (selected.Count == 0)
                throw new ValtatoException("qualification", "BJ_QUALIFICATION_NOT_MATCHED",
                    "None of the company's qualification certificates is offered for this bid.");
            return selected;
        }
    }

    /// <summary>
    /// Signature headers of the trading platform's dataflow API. The platform's own algorithm is not in the code; this is
    /// a plain one (SHA-256 over the sorted parameters, the JSON body, nonce and time) that the stand-in server checks.
    /// </summary>
    internal static class ValtatoRequestSigning
    {
        internal static IDictionary<string, string> Headers(IDictionary<string, object> parameters, object body, string nonce, long unixMilliseconds)
        {
            string timestamp = unixMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "X-Nonce", nonce }, { "X-Timestamp", timestamp }, { "X-Sign", Sign(parameters, body == null ? "" : ValtatoJson.Serialize(body), nonce, timestamp) }
            };
        }

        internal static string Sign(IDictionary<string, object> parameters, string bodyJson, string nonce, string timestamp)
        {
            string canonical = string.Join("&", (parameters ?? new Dictionary<string, object>())
                .OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Key + "=" + ValtatoJson.Text(pair.Value)).ToArray())
                + "\n" + (bodyJson ?? "") + "\n" + nonce + "\n" + timestamp;
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(canonical))).Replace("-", "").ToLowerInvariant();
        }
    }
}
