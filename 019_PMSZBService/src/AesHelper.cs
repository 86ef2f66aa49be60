/*
 * Encrypts and decrypts strings with AES: text is UTF-8 encoded, transformed in ECB mode with
 * PKCS7 padding under a Base64-decoded key, and carried as Base64. The two methods reverse each
 * other when given the same key.
 */
using System;
using System.Security.Cryptography;

namespace PMSZBService
{
    internal class AesHelper
    {
        /// <summary>  
        /// AES加密  
        /// </summary>  
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input returns null, not ciphertext; AesDecrypt does the same.
            if (string.IsNullOrEmpty(str)) return null;

            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(str);
            // The key must decode from Base64 to 16, 24 or 32 bytes (AES-128/192/256); any other
            // length makes the Key setter throw.
            var rijndaelCipher = new RijndaelManaged
            {
                Key = Convert.FromBase64String(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            var transform = rijndaelCipher.CreateEncryptor();

            var cipherBytes = transform.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);

            return Convert.ToBase64String(cipherBytes, 0, cipherBytes.Length);

        }

        /// <summary>  
        /// AES解密  
        /// </summary>  
        public static string AesDecrypt(string str, string key)
        {
            if (string.IsNullOrEmpty(str)) return null;
            // Non-Base64 input throws FormatException here.
            var cipherTextBytes = Convert.FromBase64String(str);
            RijndaelManaged rijndaelCipher = new RijndaelManaged
            {
                Key = Convert.FromBase64String(key),
                Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7
            };

            var transform = rijndaelCipher.CreateDecryptor();

            var cipherBytes = transform.TransformFinalBlock(cipherTextBytes, 0, cipherTextBytes.Length);

            return System.Text.Encoding.UTF8.GetString(cipherBytes);
        }
    }
}
