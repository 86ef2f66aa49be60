/*
 * Encrypts secrets with Windows DPAPI in machine scope and marks the result with a text prefix, so
 * plain and protected values can share one setting. Both directions use the same fixed entropy
 * bytes, which must stay unchanged for stored values to remain readable. Any account on the same
 * machine can decrypt them; another machine cannot.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AutoBidShared
{
    /// <summary>
    /// Protects local file-store secrets with the Windows machine-level DPAPI key.
    /// </summary>
    public static class LocalSecretProtector
    {
        private const string Prefix = "dpapi-localmachine:v1:";
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes(
            "AutoBidCli.CA.CaPin.v1");

        public static string Protect(string value)
        {
            value = (value ?? "").Trim();
            if (value.Length == 0)
            {
                return "";
            }
            // Already-prefixed values pass through, so protecting twice does not encrypt twice.
            if (IsProtected(value))
            {
                return value;
            }

            var encrypted = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(value),
                Entropy,
                DataProtectionScope.LocalMachine);
            return Prefix + Convert.ToBase64String(encrypted);
        }

        public static string UnprotectIfProtected(string value)
        {
            // Surrounding quotes are stripped as well; values without the prefix come back as
            // plain text.
            value = (value ?? "").Trim().Trim('"');
            if (value.Length == 0 || !IsProtected(value))
            {
                return value;
            }

            var payload = value.Substring(Prefix.Length);
            try
            {
                var encrypted = Convert.FromBase64String(payload);
                var plain = ProtectedData.Unprotect(
                    encrypted,
                    Entropy,
                    DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(plain);
            }
            catch (FormatException)
            {
                return "";
            }
            catch (CryptographicException)
            {
                return "";
            }
        }

        public static bool IsProtected(string value)
        {
            // The prefix check ignores case.
            return (value ?? "").StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
