/*
 * Decides whether a CA certificate matches an expected serial number or public-key fingerprint,
 * tolerating separators, letter case and leading zeros. Serial matching first compares the
 * reported serial string and decodes the base64 certificate only when that fails, through a loader
 * delegate so the internal overload can take any serial source. Fingerprints are SHA-256 hashes of
 * the certificate's public key written as uppercase hex. The matching methods turn parse or crypto
 * failures into false, while PublicKeySha256 lets them propagate.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace AutoBidShared
{
    /// <summary>
    /// Compares CA certificate serial identities across formatting variants.
    /// </summary>
    public static class CertificateSerialIdentity
    {
        public static bool Matches(
            string expectedSerial,
            string reportedSerial,
            string certificateBase64)
        {
            // The anonymous loader runs only when the reported serial does not already match; a
            // blank certificate yields "", which never equals a non-empty expected serial.
            return Matches(
                expectedSerial,
                reportedSerial,
                delegate
                {
                    if (string.IsNullOrWhiteSpace(certificateBase64))
                    {
                        return "";
                    }

                    var certificate = new X509Certificate2(
                        Convert.FromBase64String(certificateBase64));
                    try
                    {
                        return certificate.SerialNumber ?? "";
                    }
                    finally
                    {
                        // Reset releases the certificate's underlying handle once the serial text
                        // has been read.
                        certificate.Reset();
                    }
                });
        }

        internal static bool Matches(
            string expectedSerial,
            string reportedSerial,
            Func<string> certificateSerialLoader)
        {
            var expected = Normalize(expectedSerial);
            // An expected serial that normalizes to empty, such as null, "-" or "0000", never
            // matches anything.
            if (expected.Length == 0)
            {
                return false;
            }

            if (string.Equals(
                    Normalize(reportedSerial),
                    expected,
                    StringComparison.Ordinal))
            {
                return true;
            }

            if (certificateSerialLoader == null)
            {
                return false;
            }

            // Exceptions from the loader, such as invalid base64 or an undecodable certificate,
            // count as a mismatch.
            try
            {
                return string.Equals(
                    Normalize(certificateSerialLoader()),
                    expected,
                    StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps only hex digits, drops leading zeros and uppercases, so "00:1a 2B" and "1A2B" both
        /// become "1A2B".
        /// </summary>
        public static string Normalize(string value)
        {
            var normalized = Regex.Replace(value ?? "", "[^0-9A-Fa-f]", "")
                .TrimStart('0')
                .ToUpperInvariant();
            return normalized.Length == 0 ? "" : normalized;
        }

        /// <summary>
        /// Hashes the raw bytes from GetPublicKey and returns 64 uppercase hex characters without
        /// dashes; blank input returns "" and malformed input throws.
        /// </summary>
        public static string PublicKeySha256(string certificateBase64)
        {
            if (string.IsNullOrWhiteSpace(certificateBase64))
            {
                return "";
            }

            var certificate = new X509Certificate2(Convert.FromBase64String(certificateBase64));
            try
            {
                using (var sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    var hash = sha256.ComputeHash(certificate.GetPublicKey());
                    return BitConverter.ToString(hash).Replace("-", "");
                }
            }
            finally
            {
                certificate.Reset();
            }
        }

        public static bool PublicKeyMatches(
            string expectedSha256,
            string certificateBase64)
        {
            var expected = NormalizeFingerprint(expectedSha256);
            if (expected.Length == 0)
            {
                return false;
            }

            // PublicKeySha256 returns "" for a blank certificate, which cannot equal the non-empty
            // expected value, and its exceptions are reported here as false.
            try
            {
                var actual = NormalizeFingerprint(PublicKeySha256(certificateBase64));
                return string.Equals(expected, actual, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        public static bool HasRsaPublicKey(string certificateBase64)
        {
            if (string.IsNullOrWhiteSpace(certificateBase64))
            {
                return false;
            }

            try
            {
                var certificate = new X509Certificate2(
                    Convert.FromBase64String(certificateBase64));
                try
                {
                    // A missing public key or OID is treated as "" and so as not RSA.
                    var oid = certificate.PublicKey == null || certificate.PublicKey.Oid == null
                        ? ""
                        : certificate.PublicKey.Oid.Value;
                    return IsRsaPublicKeyOid(oid);
                }
                finally
                {
                    certificate.Reset();
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool IsRsaPublicKeyOid(string publicKeyOid)
        {
            // Null becomes "" and the trimmed text must equal the RSA public key OID exactly.
            return string.Equals(
                (publicKeyOid ?? "").Trim(),
                "1.2.840.113549.1.1.1",
                StringComparison.Ordinal);
        }

        /// <summary>
        /// Unlike Normalize it keeps leading zeros, since a fingerprint is a fixed-length hex
        /// string in which zeros are significant.
        /// </summary>
        public static string NormalizeFingerprint(string value)
        {
            return Regex.Replace(value ?? "", "[^0-9A-Fa-f]", "").ToUpperInvariant();
        }
    }
}
