/*
 * Returns SHA-256 or SHA-512 digests of a file or a string as lowercase hex without separators, so
 * "AB-01" becomes "ab01". Each call creates and disposes its own algorithm instance and passes the
 * hashing to HashHelper. A missing file, a null or empty string, or a hashing failure all give an
 * empty string, so the result alone can't tell these cases apart.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PMSExtensions.Crypto.Hash;

public static class Sha2
{
    public static string Sha256NoHyphenLower(string filePath)
    {
        if (!File.Exists(filePath)) return string.Empty;
        using var sha256 = SHA256.Create();
        var result = HashHelper.ComputeFileHashString(filePath, sha256);
        return result.Replace("-", "").ToLower();
    }

    public static string Sha512NoHyphenLower(string filePath)
    {
        if (!File.Exists(filePath)) return string.Empty;
        using var sha512 = SHA512.Create();
        var result = HashHelper.ComputeFileHashString(filePath, sha512);
        return result.Replace("-", "").ToLower();
    }

    public static string Sha256StringNoHyphenLower(string planText)
    {
        if (string.IsNullOrEmpty(planText)) return string.Empty;
        using var sha256 = SHA256.Create();
        var result = HashHelper.ComputeStringHashString(planText, sha256, Encoding.UTF8);
        return result.Replace("-", "").ToLower();
    }

    public static string Sha512StringNoHyphenLower(string planText)
    {
        if (string.IsNullOrEmpty(planText)) return string.Empty;
        using var sha512 = SHA512.Create();
        var result = HashHelper.ComputeStringHashString(planText, sha512, Encoding.UTF8);
        return result.Replace("-", "").ToLower();
    }
}
