using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace AutoBidTool.Valtato
{
    /// <summary>Reading the platforms' JSON (JavaScriptSerializer objects: dictionaries, object arrays, numbers, strings).</summary>
    internal static class ValtatoJson
    {
        private static JavaScriptSerializer Serializer()
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 512 };
        }

        internal static object Parse(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : Serializer().DeserializeObject(text);
        }

        internal static string Serialize(object value) { return Serializer().Serialize(value); }

        /// <summary>The text as a JSON object; anything else is a platform error naming <paramref name="label"/>.</summary>
        internal static IDictionary<string, object> Object(string text, string label)
        {
            object parsed;
            try { parsed = Parse(text); }
            catch (Exception error) { throw new ValtatoException("platform", "BJ_UNKNOWN", label + " returned invalid JSON.", error); }
            var result = parsed as IDictionary<string, object>;
            if (result == null) throw new ValtatoException("platform", "BJ_UNKNOWN", label + " returned a non-object JSON result.");
            return result;
        }

        internal static object Value(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && key != null && values.TryGetValue(key, out value) ? value : null;
        }

        internal static string String(IDictionary<string, object> values, string key)
        {
            return Text(Value(values, key));
        }

        internal static string Text(object value)
        {
            if (value == null) return "";
            if (value is bool) return (bool)value ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        internal static IDictionary<string, object> Dictionary(object value)
        {
            var text = value as string;
            if (text != null && text.TrimStart().StartsWith("{", StringComparison.Ordinal)) value = Parse(text);
            return value as IDictionary<string, object>;
        }

        internal static IDictionary<string, object> Dictionary(IDictionary<string, object> values, string key)
        {
            return Dictionary(Value(values, key));
        }

        internal static IList<IDictionary<string, object>> Rows(object value)
        {
            var text = value as string;
            if (text != null && text.TrimStart().StartsWith("[", StringComparison.Ordinal)) value = Parse(text);
            var rows = new List<IDictionary<string, object>>();
            if (value == null || value is string || value is IDictionary<string, object>) return rows;
            var items = value as IEnumerable;
            if (items == null) return rows;
            foreach (object item in items)
            {
                var row = item as IDictionary<string, object>;
                if (row != null) rows.Add(row);
            }
            return rows;
        }

        internal static int Integer(IDictionary<string, object> values, string key)
        {
            return Integer(values, key, 0);
        }

        internal static int Integer(IDictionary<string, object> values, string key, int fallback)
        {
            string text = String(values, key);
            decimal number;
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return (int)number;
            return fallback;
        }

        internal static bool Boolean(IDictionary<string, object> values, string key)
        {
            object value = Value(values, key);
            if (value is bool) return (bool)value;
            string text = Text(value);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Reading task payloads and small value helpers shared by the Valtato flows and the worker.</summary>
    internal static class ValtatoValues
    {
        internal static string Require(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ValtatoException("input", "BJ_REQUIRED_FIELD_MISSING", "Required Valtato field is missing: " + name);
            return value.Trim();
        }

        internal static string First(params string[] values)
        {
            if (values == null) return "";
            foreach (string value in values)
                if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            return "";
        }

        internal static bool TryGet(IDictionary<string, object> values, string key, out object value)
        {
            value = null;
            if (values == null || key == null) return false;
            if (values.TryGetValue(key, out value)) return true;
            foreach (var pair in values)
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)) { value = pair.Value; return true; }
            return false;
        }

        internal static string String(IDictionary<string, object> values, string key)
        {
            object value;
            return TryGet(values, key, out value) ? ValtatoJson.Text(value) : "";
        }

        internal static bool Boolean(IDictionary<string, object> values, string key)
        {
            object value;
            if (!TryGet(values, key, out value)) return false;
            if (value is bool) return (bool)value;
            string text = ValtatoJson.Text(value);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        internal static IDictionary<string, object> AsDictionary(object value)
        {
            return ValtatoJson.Dictionary(value);
        }

        internal static IDictionary<string, object> Dictionary(IDictionary<string, object> values, string key)
        {
            object value;
            return TryGet(values, key, out value) ? AsDictionary(value) : null;
        }

        internal static IList<IDictionary<string, object>> Dictionaries(object value)
        {
            var single = AsDictionary(value);
            if (single != null) return new List<IDictionary<string, object>> { single };
            return ValtatoJson.Rows(value);
        }

        internal static IDictionary<string, object> FirstArrayDictionary(IDictionary<string, object> values, string key)
        {
            object value;
            if (!TryGet(values, key, out value)) return null;
            return Dictionaries(value).FirstOrDefault();
        }

        /// <summary>A money value in invariant form (e.g. "1234.50" stays "1234.50"); not a number is an input error.</summary>
        internal static string InvariantDecimal(string value, string name)
        {
            decimal number;
            if (!decimal.TryParse((value ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                throw new ValtatoException("input", "BJ_INVALID_REQUEST", "Valtato field is not a decimal number: " + name);
            return number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The company's qualification certificate names (bid_data.company.construction_qualifications[].cert_name).</summary>
        internal static IList<string> CertificateNames(IDictionary<string, object> payload)
        {
            var company = Dictionary(Dictionary(payload, "bid_data"), "company");
            object raw;
            if (!TryGet(company, "construction_qualifications", out raw)) raw = null;
            return Dictionaries(raw).Select(item => First(String(item, "cert_name"), String(item, "certificate_name")))
                .Where(name => name.Length > 0).Distinct(StringComparer.Ordinal).ToList();
        }

        internal static string Sha256File(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }
    }
}
