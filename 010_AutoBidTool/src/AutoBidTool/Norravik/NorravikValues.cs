/*
 * Null-tolerant readers for loosely typed dictionaries, such as deserialized JSON, plus file-name,
 * hashing and serialization helpers. Every keyed lookup goes through TryGet, a case-insensitive
 * linear scan. The typed readers return null, an empty array or an empty string instead of
 * throwing when the data is missing or of the wrong type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AutoBidShared.Json;
using AutoBidShared.Net;

namespace AutoBidTool.Norravik
{
    internal static class NorravikValues
    {
        public static IDictionary<string, object> Dictionary(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && TryGet(values, key, out value)
                ? value as IDictionary<string, object>
                : null;
        }

        /// <summary>
        /// Accepts object[] or ArrayList values; anything else, including a null value or a missing
        /// key, gives an empty array.
        /// </summary>
        public static object[] Array(IDictionary<string, object> values, string key)
        {
            object value;
            if (values == null || !TryGet(values, key, out value) || value == null)
            {
                return new object[0];
            }
            var direct = value as object[];
            if (direct != null)
            {
                return direct;
            }
            var list = value as ArrayList;
            return list == null ? new object[0] : list.ToArray();
        }

        /// <summary>
        /// A single dictionary yields itself, and any other enumerable yields its dictionary
        /// elements while skipping the rest. Strings are excluded explicitly because a string
        /// enumerates its characters.
        /// </summary>
        public static IEnumerable<IDictionary<string, object>> Dictionaries(object value)
        {
            var one = value as IDictionary<string, object>;
            if (one != null)
            {
                yield return one;
                yield break;
            }
            var many = value as IEnumerable;
            if (many == null || value is string)
            {
                yield break;
            }
            foreach (object item in many)
            {
                var dictionary = item as IDictionary<string, object>;
                if (dictionary != null)
                {
                    yield return dictionary;
                }
            }
        }

        /// <summary>
        /// Values are converted with the invariant culture and trimmed; a missing key or null value
        /// gives an empty string.
        /// </summary>
        public static string String(IDictionary<string, object> values, string key)
        {
            object value;
            return values == null || !TryGet(values, key, out value) || value == null
                ? string.Empty
                : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// Scans every entry with OrdinalIgnoreCase, so each lookup takes linear time, and when
        /// keys differ only by case the first one enumerated wins.
        /// </summary>
        public static bool TryGet(IDictionary<string, object> values, string key, out object value)
        {
            if (values != null)
            {
                foreach (KeyValuePair<string, object> entry in values)
                {
                    if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = entry.Value;
                        return true;
                    }
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Returns the first non-blank argument, trimmed, or empty when every argument is null or
        /// blank.
        /// </summary>
        public static string First(params string[] values)
        {
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }
            return string.Empty;
        }

        public static IDictionary<string, object> AsDictionary(object value)
        {
            return value as IDictionary<string, object>;
        }

        public static string SanitizeFileName(string value)
        {
            // Blank input gets a new random GUID name, so a blank name gives a different file name
            // on each call.
            string result = string.IsNullOrWhiteSpace(value) ? Guid.NewGuid().ToString("N") : value.Trim();
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                result = result.Replace(invalid, '_');
            }
            return result;
        }

        /// <summary>
        /// The algorithm object is disposed after hashing, so each call needs a new instance.
        /// </summary>
        public static string HashFile(string path, HashAlgorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }
            using (algorithm)
            using (FileStream stream = File.OpenRead(path))
            {
                return Hex(algorithm.ComputeHash(stream));
            }
        }

        public static string HashBytes(byte[] bytes, HashAlgorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }
            using (algorithm)
            {
                return Hex(algorithm.ComputeHash(bytes ?? new byte[0]));
            }
        }

        public static string Json(object value)
        {
            // MaxJsonLength is raised to int.MaxValue so large payloads are not rejected by the
            // serializer's default length limit.
            return new System.Web.Script.Serialization.JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            }.Serialize(value);
        }

        private static string Hex(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes)
            {
                // Lowercase two-digit hex per byte, so a 32-byte digest gives 64 characters.
                result.Append(value.ToString("x2", CultureInfo.InvariantCulture));
            }
            return result.ToString();
        }
    }
}
