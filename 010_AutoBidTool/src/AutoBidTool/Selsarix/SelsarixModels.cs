/*
 * Shared helpers for the Selsarix code: an exception that carries a stage and an error code forced
 * into an "LP_" form, readers for loosely typed JSON dictionaries, and a plain holder for quote
 * figures. Every dictionary reader goes through TryGet, which matches keys case-insensitively. As
 * a result, a null map, a missing key and a null value all come back as null, "" or an empty
 * sequence instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace AutoBidTool.Selsarix
{
    internal sealed class SelsarixException : Exception
    {
        internal SelsarixException(string stage, string code, string message) : base(message)
        {
            Stage = stage ?? "selsarix";
            Code = NormalizeCode(code);
        }

        internal SelsarixException(string stage, string code, string message, Exception inner) : base(message, inner)
        {
            Stage = stage ?? "selsarix";
            Code = NormalizeCode(code);
        }

        internal string Stage { get; private set; }
        internal string Code { get; private set; }

        /// <summary>
        /// Stage falls back to "selsarix" when null. The code is trimmed and upper-cased, and
        /// anything not starting with "LP_" becomes "LP_UNKNOWN". For example, " lp_ca_x " becomes
        /// "LP_CA_X", while "CA_X" or null becomes "LP_UNKNOWN".
        /// </summary>
        private static string NormalizeCode(string code)
        {
            code = (code ?? "").Trim().ToUpperInvariant();
            return code.StartsWith("LP_", StringComparison.Ordinal) ? code : "LP_UNKNOWN";
        }
    }

    internal static class SelsarixValues
    {
        internal static IDictionary<string, object> Dictionary(IDictionary<string, object> values, string key)
        {
            object value;
            if (!TryGet(values, key, out value)) return null;
            return value as IDictionary<string, object>;
        }

        /// <summary>
        /// Strings are rejected because a string is itself an IEnumerable of chars. A missing, null
        /// or non-enumerable value yields an empty sequence, so callers can iterate without checks.
        /// </summary>
        internal static IEnumerable<object> Array(IDictionary<string, object> values, string key)
        {
            object value;
            if (!TryGet(values, key, out value) || value == null || value is string) return Enumerable.Empty<object>();
            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null) return enumerable.Cast<object>();
            return Enumerable.Empty<object>();
        }

        internal static IDictionary<string, object> AsDictionary(object value)
        {
            return value as IDictionary<string, object>;
        }

        /// <summary>
        /// Returns "" for a missing key or a null value; anything else is converted with the
        /// invariant culture and trimmed.
        /// </summary>
        internal static string String(IDictionary<string, object> values, string key)
        {
            object value;
            return TryGet(values, key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture).Trim() : "";
        }

        /// <summary>
        /// Only "1" or "true" in any letter case count as true; "yes", "0", "" and a missing key
        /// all give false.
        /// </summary>
        internal static bool Boolean(IDictionary<string, object> values, string key)
        {
            string text = String(values, key);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first argument that is not blank, trimmed, or "" when every argument is
        /// blank.
        /// </summary>
        internal static string First(params string[] values)
        {
            foreach (string value in values) if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            return "";
        }

        internal static string Require(string value, string field)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new SelsarixException("validate", "LP_REQUIRED_FIELD_MISSING", "临平任务缺少必填字段：" + field + "。");
            return value.Trim();
        }

        internal static string HashFile(string path, HashAlgorithm algorithm)
        {
            // The passed algorithm is disposed here, so callers must hand in a fresh instance. The
            // hash comes back as lowercase hex without dashes.
            using (algorithm) using (FileStream stream = File.OpenRead(path)) return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Each character invalid in a file name becomes '_' before trimming; a null or all-blank
        /// value gives "selsarix".
        /// </summary>
        internal static string SafeFileName(string value)
        {
            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars());
            string safe = new string((value ?? "").Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray()).Trim();
            return safe.Length == 0 ? "selsarix" : safe;
        }

        /// <summary>
        /// Linear scan in enumeration order. If two keys differ only by case, the first one met
        /// wins.
        /// </summary>
        internal static bool TryGet(IDictionary<string, object> values, string key, out object value)
        {
            if (values != null) foreach (var pair in values)
            {
                if (!string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)) continue;
                value = pair.Value;
                return true;
            }
            value = null;
            return false;
        }
    }

    internal sealed class SelsarixQuoteResult
    {
        internal string Mode, Source;
        internal decimal BaseAmount, Amount, HighMaximumRate, LowMinimumRate;
        internal long MinimumIntegerAmount, MaximumIntegerAmount;
        internal bool Reused;
    }
}
