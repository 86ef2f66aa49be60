/*
 * Turns a raw task body into a JSON object and finds its source type, which must be one of the
 * four accepted constants. Deserialize runs first. RequireSourceType, or IsRegionEnabled, which
 * calls it and then asks RegionalCaCredentialStore whether that region is on, comes next.
 * BuildFailure serializes an error reply from the same payload. All key lookups go through
 * TryGetValue, which ignores key case and treats a null dictionary as empty. That lets the helpers
 * chain through nested objects that may be missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidWorker.Api {
    internal static class RegionalTaskDispatch {
        /// <summary>
        /// These four constants are the only source types accepted. Input is trimmed and
        /// upper-cased, then compared ordinally.
        /// </summary>
        internal const string Brarelia = "XSXEJY";
        internal const string Norravik = "YHXEJY";
        internal const string Valtato = "BJXEJY";
        internal const string Selsarix = "LPXEJY";

        internal static IDictionary<string, object> Deserialize(string body) {
            if (String.IsNullOrWhiteSpace(body)) throw new InvalidDataException("Task payload is empty.");
            IDictionary<string, object> payload;
            try { payload = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(body) as IDictionary<string, object>; }
            catch (Exception ex) { throw new InvalidDataException("Task payload is not valid JSON.", ex); }
            if (payload == null) throw new InvalidDataException("Task payload must be a JSON object.");
            return payload;
        }

        internal static string RequireSourceType(IDictionary<string, object> payload) {
            // Locations are tried in this order: top-level snake_case, top-level camelCase,
            // project, bid_data, then bid_data.project_info. The first non-blank value wins. For
            // example, {"sourceType":" lpxejy "} trims to "lpxejy", upper-cases to "LPXEJY" and
            // matches Selsarix.
            string raw = FirstNonEmpty(
                GetString(payload, "source_type"), GetString(payload, "sourceType"),
                GetString(GetDictionary(payload, "project"), "source_type"), GetString(GetDictionary(payload, "project"), "sourceType"),
                GetString(GetDictionary(payload, "bid_data"), "source_type"),
                GetString(GetDictionary(GetDictionary(payload, "bid_data"), "project_info"), "source_type"));
            // There is no default region. A source type that is missing everywhere fails with
            // SOURCE_TYPE_REQUIRED.
            if (String.IsNullOrWhiteSpace(raw)) throw new RegionalDispatchException("SOURCE_TYPE_REQUIRED", "source_type is required; regional tasks never fall back to Brarelia.");
            string value = raw.Trim().ToUpperInvariant();
            if (!String.Equals(value, Brarelia, StringComparison.Ordinal) && !String.Equals(value, Norravik, StringComparison.Ordinal) &&
                !String.Equals(value, Valtato, StringComparison.Ordinal) && !String.Equals(value, Selsarix, StringComparison.Ordinal))
                throw new RegionalDispatchException("SOURCE_TYPE_UNSUPPORTED", "Unsupported source_type: " + value);
            return value;
        }

        internal static string BuildFailure(string step, IDictionary<string, object> payload, string code, string message) {
            // Only top-level keys are read here, so a source type given in camelCase or in a
            // nested object appears as "". A null payload yields "" for every field. The timestamp
            // is local time with no offset.
            return new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Serialize(new Dictionary<string, object> {
                { "step", step ?? "" }, { "success", false }, { "source_type", GetString(payload, "source_type") },
                { "task_id", GetString(payload, "task_id") }, { "company_code", GetString(payload, "company_code") },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") }, { "error", code ?? "REGIONAL_DISPATCH_FAILED" },
                { "error_message", message ?? "" }
            });
        }

        internal static bool IsRegionEnabled(string dataDirectory, IDictionary<string, object> payload, out string sourceType) {
            // If the source type is missing or unsupported, this throws RegionalDispatchException
            // before the credential store is consulted.
            sourceType = RequireSourceType(payload);
            return new RegionalCaCredentialStore(dataDirectory).IsRegionEnabled(sourceType);
        }

        internal static IDictionary<string, object> GetDictionary(IDictionary<string, object> values, string key) {
            object raw;
            if (!TryGetValue(values, key, out raw)) return null;
            return raw as IDictionary<string, object>;
        }

        internal static string GetString(IDictionary<string, object> values, string key) {
            object raw;
            // A missing key or a null value gives "". Other values go through Convert.ToString and
            // Trim, so the number 42 becomes "42".
            if (!TryGetValue(values, key, out raw) || raw == null) return "";
            return Convert.ToString(raw).Trim();
        }

        private static bool TryGetValue(IDictionary<string, object> values, string key, out object value) {
            // This is a linear scan. If keys differ only in case, the first one enumerated wins.
            if (values != null) foreach (KeyValuePair<string, object> item in values) if (String.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase)) { value = item.Value; return true; }
            value = null; return false;
        }

        private static string FirstNonEmpty(params string[] values) {
            foreach (string value in values) if (!String.IsNullOrWhiteSpace(value)) return value;
            return "";
        }
    }

    /// <summary>
    /// Code holds the machine-readable error code, and the base message holds the human-readable
    /// text.
    /// </summary>
    internal sealed class RegionalDispatchException : Exception {
        internal RegionalDispatchException(string code, string message) : base(message) { Code = code; }
        internal string Code { get; private set; }
    }
}
