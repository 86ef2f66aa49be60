// Stand-in part of Aspose.Words: maps an enum value to its WordprocessingML attribute value and back.
using System;
using System.Collections.Generic;

namespace Aspose.Words
{
    internal sealed class NameMap<T> where T : struct
    {
        private readonly Dictionary<T, string> _toXml = new Dictionary<T, string>();
        private readonly Dictionary<string, T> _fromXml = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        private readonly T _fallback;

        /// <param name="pairs">"Member=xmlValue" pairs; the first pair of a member is the one written.</param>
        internal NameMap(string pairs, T fallback)
        {
            _fallback = fallback;
            foreach (string pair in pairs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                T value = (T)Enum.Parse(typeof(T), parts[0]);
                if (!_toXml.ContainsKey(value))
                    _toXml[value] = parts[1];
                _fromXml[parts[1]] = value;
            }
        }

        internal string ToXml(T value)
        {
            string xml;
            return _toXml.TryGetValue(value, out xml) ? xml : _toXml[_fallback];
        }

        internal T FromXml(string xml)
        {
            T value;
            return xml != null && _fromXml.TryGetValue(xml, out value) ? value : _fallback;
        }
    }
}
