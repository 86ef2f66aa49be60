/*
 * Turns a hex string into text in stages. The hex is parsed to bytes and an 8-byte prefix is
 * dropped. The remaining bytes are AES-128 ECB decrypted without padding and read as ASCII. Zero
 * characters are then removed, and the remaining Base64 is decoded with Encoding.Default.
 * AesDecrypt is the public entry to this chain, while Base64Decode can also be called on its own.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ServiceContract.drarolia.Public
{
    public class AesAnalysis
    {
        /// <summary>
        /// Base64Decode
        /// </summary>
        /// <param name="encodeType">编码</param>
        /// <param name="result">Base64字符串</param>
        /// <returns></returns>
        public static string Base64Decode(Encoding encodeType, string result)
        {
            var returnAsciiString = string.Empty;
            // Invalid Base64 throws here, outside the try, so only a failure of the character
            // decoding falls back to returning the input unchanged.
            var binaryData = Convert.FromBase64String(result);
            try
            {
                returnAsciiString = encodeType.GetString(binaryData);
            }
            catch
            {
                returnAsciiString = result;
            }

            return returnAsciiString;
        }



        /// <summary>
        /// 解密字符串
        /// 前台:CryptoJS.AES.encrypt(str,key,{mode: CryptoJS.mode.ECB, padding: CryptoJS.pad.NoPadding});
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string AesDecrypt(string str, string key = "AES_KEY_HERE")
        {
            // Without padding, any zero filler in the last 16-byte block comes through as '\0'
            // characters, and stripping them lets the Base64 decoder accept the text.
            return Base64Decode(Encoding.Default, DecryptPmAes(key, str).Replace("\0", ""));
        }

        /// <summary>
        /// 交易中心Aes解密方法
        /// 使用的是DecryptPmAesEcbKey128NoPadding
        /// </summary>
        /// <param name="key">接收参数密钥</param>
        /// <param name="cryptoGraph">要解密的密文，一般是sign</param>
        /// <returns></returns>
        private static string DecryptPmAes(string key, string cryptoGraph)
        {
            return DecryptPmAesEcbKey128NoPadding(key, cryptoGraph);
        }

        private static string DecryptPmAesEcbKey128NoPadding(string key, string cryptoGraph)
        {
            using (var aes = Aes.Create("AES"))
            {
                // Aes.Create with a name returns null when that name cannot be resolved, and then
                // the result is an empty string rather than an exception.
                if (aes == null)
                {
                    return string.Empty;
                }

                aes.Mode = CipherMode.ECB;
                // With no padding, the stripped ciphertext must be a whole number of 16-byte
                // blocks, or TransformFinalBlock throws.
                aes.Padding = PaddingMode.None;
                aes.Key = FillKey128(key);

                using (var decryptor = aes.CreateDecryptor())
                {
                    var pureCryptoGraphBytes = GetPureCryptoGraphDataBytes(cryptoGraph);
                    var binaryData = decryptor.TransformFinalBlock(pureCryptoGraphBytes, 0, pureCryptoGraphBytes.Length);

                    var pureBase64 = Encoding.ASCII.GetString(binaryData);
                    return pureBase64;
                }
            }
        }

        private static byte[] FillKey128(string key)
        {
            // Builds a 16-byte key: the key's ASCII bytes fill the front and the rest stay zero,
            // so "abc" gives 61 62 63 followed by 13 zero bytes; a key longer than 16 bytes makes
            // Array.Copy throw.
            const int ilenth = 16;
            var inputbtye = new byte[ilenth];
            for (var i = 0; i < inputbtye.Length; i++)
            {
                inputbtye[i] = 0;
            }

            var tmp = Encoding.ASCII.GetBytes(key);

            Array.Copy(tmp, inputbtye, tmp.Length);
            return inputbtye;
        }

        private static byte[] GetPureCryptoGraphDataBytes(string cryptoGraph)
        {
            // Splits off the first 8 bytes and returns only what follows them, so input shorter
            // than 8 bytes makes the copy throw.
            var tmp = HexStringToBytesLinq(cryptoGraph);
            var validLen = new byte[8];
            Array.Copy(tmp, validLen, 8);
            var validLenInt = BitConverter.ToInt64(validLen, 0);

            var purecryptoGraph = new byte[tmp.Length - 8];
            Array.Copy(tmp, Convert.ToInt64(8), purecryptoGraph, 0, tmp.Length - 8);
            return purecryptoGraph;
        }

        private static byte[] HexStringToBytesLinq(string sourceString)
        {
            // Dashes are removed so that "0A1B" and "0A-1B" parse alike; each pair of hex digits
            // becomes one byte, and an odd digit count makes the last Substring throw.
            var pureHexString = Regex.Replace(sourceString, "-", "");
            return
                Enumerable.Range(0, pureHexString.Length)
                    .Where(index => index % 2 == 0)
                    .Select(index => Convert.ToByte(pureHexString.Substring(index, 2), 16))
                    .ToArray();
        }
    }
}
