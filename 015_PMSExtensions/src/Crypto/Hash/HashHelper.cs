/*
 * Hashes a file's contents or a string's encoded bytes with a HashAlgorithm that the caller
 * supplies, owns and disposes. Any exception, such as a missing file or a null string, yields an
 * empty byte array, and the string variants then return an empty string. Otherwise they return
 * uppercase hex pairs joined by hyphens, as in "AB-01-FF".
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PMSExtensions.Crypto.Hash;

internal static class HashHelper
{
    public static byte[] ComputeFileHashBytes(string filePath, HashAlgorithm hashAlgorithm)
    {
        try
        {
            using var stream1 = File.OpenRead(filePath);
            return hashAlgorithm.ComputeHash(stream1);
        }
        catch (Exception)
        {
            return new byte[] { };
        }
    }

    public static byte[] ComputeStringHashBytes(string planText, HashAlgorithm hashAlgorithm, Encoding encoding = null)
    {
        // Without an encoding, the text is hashed as UTF-8.
        if (encoding == null) encoding = Encoding.UTF8;
        try
        {
            var buffer = encoding.GetBytes(planText);
            return hashAlgorithm.ComputeHash(buffer);
        }
        catch (Exception)
        {
            return new byte[] { };
        }
    }

    public static string ComputeFileHashString(string filePath, HashAlgorithm hashAlgorithm)
    {
        var byteResult = ComputeFileHashBytes(filePath, hashAlgorithm);
        return BitConverter.ToString(byteResult);
    }

    public static string ComputeStringHashString(string planText, HashAlgorithm hashAlgorithm, Encoding encoding = null)
    {
        var byteResult = ComputeStringHashBytes(planText, hashAlgorithm, encoding);
        return BitConverter.ToString(byteResult);
    }
}
