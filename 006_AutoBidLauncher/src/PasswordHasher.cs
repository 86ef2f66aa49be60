/*
 * Turns a password into a lowercase hexadecimal MD5 digest. The text is encoded as UTF-8, with
 * null treated as empty, then hashed, and each of the 16 digest bytes is written as two hex
 * digits, so the result is always 32 characters. The encoded input and the raw digest are both
 * zeroed in finally blocks, whether or not formatting throws.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AutoBidLauncher
{
    internal static class PasswordHasher
    {
        /// <summary>将本机密码转换为 32 字符小写 MD5 十六进制摘要。</summary>
        public static string ComputeMd5(string password)
        {
            byte[] input = Encoding.UTF8.GetBytes(password ?? string.Empty);
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(input);
                    try
                    {
                        StringBuilder builder = new StringBuilder(hash.Length * 2);
                        for (int index = 0; index < hash.Length; index++)
                        {
                            // Invariant culture keeps the hex digits the same whatever the
                            // thread's locale is.
                            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
                        }
                        return builder.ToString();
                    }
                    finally
                    {
                        Array.Clear(hash, 0, hash.Length);
                    }
                }
            }
            finally
            {
                Array.Clear(input, 0, input.Length);
            }
        }
    }
}
