/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, deriving both key and IV
 * from a pass phrase. Encryption puts a fixed header in front of the text, encrypts its UTF-8
 * bytes through AesHelper and returns Base64. Decryption reverses those steps and returns the text
 * only if the header survives, so a wrong pass phrase gives an empty string rather than garbage.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PMSExtensions.Crypto.Hash;

namespace PMSExtensions.Crypto.AesCryptography;

public class AesEncryptDecrypt
{
    private const string PmsAesHeader = "PmsAes:::";

    private static bool GenerateKeyAndIv(string key, out byte[] keyBytes, out byte[] ivBytes)
    {
        // The pass phrase's SHA-256 digest, as 64 lowercase hex characters, is used as ASCII
        // bytes. Characters 0 to 31 form the 32-byte key, and characters 48 to 63 (64 minus 16)
        // form the 16-byte IV.
        keyBytes = new byte[32];
        ivBytes = new byte[16];
        var asciiKey = Sha2.Sha256StringNoHyphenLower(key);
        var asciiKeyBytes = Encoding.ASCII.GetBytes(asciiKey);
        Array.Copy(asciiKeyBytes, keyBytes, 32);
        Array.Copy(asciiKeyBytes, asciiKeyBytes.Length - 16, ivBytes, 0, 16);
        Array.Reverse(asciiKeyBytes);
        return true;
    }

    public static string PmsEncryptString(string planText, string key)
    {
        if (string.IsNullOrEmpty(planText)) throw new ArgumentNullException(planText);
        if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(key);
        if (!GenerateKeyAndIv(key, out var keyBytes, out var ivBytes)) return string.Empty;

        var plainTextWithHeader = PmsAesHeader + planText;
        var plainBytes = Encoding.UTF8.GetBytes(plainTextWithHeader);
        var encryptedBytes = AesHelper.AesEncrypt
            (keyBytes, plainBytes, CipherMode.CBC, PaddingMode.PKCS7, ivBytes);
        if (encryptedBytes is not { Length: > 0 }) return string.Empty;
        return Convert.ToBase64String(encryptedBytes);
    }

    public static string PmsDecryptString(string cipherText, string key)
    {
        if (string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(cipherText);
        if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(key);
        if (!GenerateKeyAndIv(key, out var keyBytes, out var ivBytes)) return string.Empty;
        // Text that isn't valid Base64 throws FormatException here, outside the catch below.
        var acceptBytes = Convert.FromBase64String(cipherText);
        byte[] decryptedBytes;
        try
        {
            decryptedBytes =
                AesHelper.AesDecrypt(keyBytes, acceptBytes, CipherMode.CBC, PaddingMode.PKCS7, ivBytes);
        }
        catch (CryptographicException)
        {
            return string.Empty;
        }
        var decryptedString = Encoding.UTF8.GetString(decryptedBytes);
        if (!decryptedString.StartsWith(PmsAesHeader)) return string.Empty;

        var result = decryptedString.Remove(0, PmsAesHeader.Length);
        return result;
    }
}
