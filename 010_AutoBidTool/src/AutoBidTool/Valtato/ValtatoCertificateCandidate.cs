/*
 * Parses one base64-encoded X.509 certificate into a flat record of the values used to pick a
 * signing certificate: normalized serial, subject and issuer simple names, organization, validity
 * window, a public-key hash and a social credit code. The credit code comes from two sources,
 * 18-character tokens in the subject and a certificate extension that may be wrapped in up to two
 * DER string layers. It is accepted only when both sources agree on a single value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using AutoBidShared;

namespace AutoBidTool.Valtato
{
    internal sealed class ValtatoCertificateCandidate
    {
        /// <summary>
        /// Only extensions whose OID equals this value, compared ordinally, are decoded for a
        /// credit code.
        /// </summary>
        internal const string SocialCreditCodeExtensionOid = "1.2.156.10260.4.1.3";

        /// <summary>
        /// Base64 keeps the input string exactly as passed to Parse.
        /// </summary>
        internal string Base64;
        internal string Serial;
        internal string SubjectName;
        internal string IssuerName;
        internal string Organization;
        /// <summary>
        /// Empty when no code was found, or when the subject and extensions yield more than one
        /// distinct code.
        /// </summary>
        internal string CreditCode;
        internal DateTime NotBefore;
        internal DateTime NotAfter;
        internal string PublicKeySha256;

        /// <summary>
        /// Any failure, such as bad base64, unreadable certificate bytes or an error from the hash
        /// helper, is rethrown as InvalidDataException with the original as inner exception.
        /// </summary>
        internal static ValtatoCertificateCandidate Parse(string base64)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(base64));
                string subject = certificate.Subject ?? "";
                return new ValtatoCertificateCandidate
                {
                    Base64 = base64,
                    Serial = NormalizeSerial(certificate.SerialNumber),
                    SubjectName = certificate.GetNameInfo(X509NameType.SimpleName, false) ?? "",
                    IssuerName = certificate.GetNameInfo(X509NameType.SimpleName, true) ?? "",
                    Organization = DistinguishedNameValue(subject, "O"),
                    CreditCode = ExtractSocialCreditCode(subject, certificate.Extensions),
                    NotBefore = certificate.NotBefore,
                    NotAfter = certificate.NotAfter,
                    PublicKeySha256 = CertificateSerialIdentity.PublicKeySha256(base64)
                };
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("The local Valtato certificate inventory returned an invalid certificate.", ex);
            }
        }

        internal static string ExtractSocialCreditCode(string subject, IEnumerable extensions)
        {
            HashSet<string> values = new HashSet<string>(StringComparer.Ordinal);
            // The lookarounds reject runs longer than 18 characters, so only standalone
            // 18-character tokens in the upper-cased subject count.
            foreach (Match match in Regex.Matches((subject ?? "").ToUpperInvariant(), @"(?<![0-9A-Z])[0-9A-Z]{18}(?![0-9A-Z])"))
            {
                values.Add(match.Value);
            }

            if (extensions != null)
            {
                foreach (X509Extension extension in extensions.OfType<X509Extension>())
                {
                    if (extension == null || extension.Oid == null ||
                        !string.Equals(extension.Oid.Value, SocialCreditCodeExtensionOid, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    string extensionValue = DecodeSocialCreditCodeExtension(extension.RawData);
                    if (extensionValue.Length > 0)
                    {
                        values.Add(extensionValue);
                    }
                }
            }

            // The set removes duplicates, so a subject token and an extension value that agree
            // count once, while two different codes give "" instead of guessing.
            return values.Count == 1 ? values.Single() : "";
        }

        /// <summary>
        /// Tries the bytes as plain ASCII, then strips one DER string header and tries again, for
        /// at most three attempts. For example, 0x0C 0x12 followed by 18 ASCII characters fails
        /// first, because those header bytes are not trimmed, and then matches once unwrapped.
        /// </summary>
        private static string DecodeSocialCreditCodeExtension(byte[] rawData)
        {
            byte[] value = rawData;
            for (int depth = 0; depth < 3 && value != null && value.Length > 0; depth++)
            {
                string text = Encoding.ASCII.GetString(value).Trim('\0', ' ', '\t', '\r', '\n').ToUpperInvariant();
                if (Regex.IsMatch(text, @"^[0-9A-Z]{18}$")) return text;
                if (!TryReadSingleDerString(value, out value)) break;
            }
            return "";
        }

        private static bool TryReadSingleDerString(byte[] value, out byte[] content)
        {
            content = null;
            if (value == null || value.Length < 2)
            {
                return false;
            }

            byte tag = value[0];
            // Only the ASN.1 PrintableString, UTF8String, OCTET STRING and IA5String tags are
            // accepted.
            if (tag != 0x13 && tag != 0x0C && tag != 0x04 && tag != 0x16)
            {
                return false;
            }

            int offset = 2;
            int length = value[1];
            // Long-form length uses 1 to 4 following bytes. For example, 0x04 0x81 0x14 gives
            // length 20 read from offset 3, so the buffer must be exactly 23 bytes.
            if ((length & 0x80) != 0)
            {
                int octets = length & 0x7F;
                if (octets == 0 || octets > 4 || value.Length < 2 + octets)
                {
                    return false;
                }
                length = 0;
                for (int i = 0; i < octets; i++)
                {
                    length = (length << 8) | value[offset++];
                }
            }
            // Length must cover the rest of the buffer exactly, so nested or trailing data is
            // rejected. A negative value comes from a 4-byte length with its high bit set.
            if (length < 0 || offset + length != value.Length)
            {
                return false;
            }

            content = new byte[length];
            Buffer.BlockCopy(value, offset, content, 0, length);
            return true;
        }

        internal static string NormalizeSerial(string value)
        {
            // Strips separators and leading zeros. For example, "00:0a:BC" becomes "0ABC", then
            // "ABC".
            string serial = Regex.Replace(value ?? "", @"[^0-9A-Fa-f]", "")
                .TrimStart('0')
                .ToUpperInvariant();
            // A serial of all zeros, or an empty one, normalizes to "0" rather than "".
            return serial.Length == 0 ? "0" : serial;
        }

        /// <summary>
        /// Takes the first key=value pair at the start or after a comma, matching the key
        /// case-insensitively; "O" does not match "OU" because '=' must follow. A quoted value has
        /// doubled quotes undone: O="A, ""B"" Ltd" gives A, "B" Ltd.
        /// </summary>
        private static string DistinguishedNameValue(string subject, string key)
        {
            Match match = Regex.Match(
                subject ?? "",
                @"(?:^|,\s*)" + Regex.Escape(key) + @"\s*=\s*(?:""(?<quoted>(?:[^""]|"""")*)""|(?<plain>[^,]*))",
                RegexOptions.IgnoreCase);
            if (!match.Success) return "";
            return (match.Groups["quoted"].Success
                ? match.Groups["quoted"].Value.Replace("\"\"", "\"")
                : match.Groups["plain"].Value).Trim();
        }
    }
}
