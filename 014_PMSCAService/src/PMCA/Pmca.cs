/*
 * Provides a CA service with no certificate at all. Encryption is DES in ECB mode with a key fixed
 * in the class, and the output is lowercase hex. Signing is the uppercase hex MD5 hash of the
 * text's Encoding.Default bytes. DesEncrypt and DesDecrypt are paired through ByteArrayToHexString
 * and FromHexString. VerifyString recomputes the hash with GetMd5WithString and compares it
 * without regard to case. Certificate queries return fixed values, such as an empty name, a count
 * of one and an end date of 2099-12-31.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using PMSCommonApi.CA;
using PMSFramework.Utils;
using PMSFramework.Client;

namespace PMSCAService.PMCA
{
    public class Pmca : ICaService
    {


        public bool Init()
        {
            return true;
        }

        public bool SelectCertificate()
        {
            return true;
        }

        public string GetCertSerialNumber()
        {
            return "";
        }

        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            // encCert is ignored, and every instance uses the same key. Each 8-byte block becomes
            // 16 hex characters; for example, "abc" is zero-padded to 8 bytes and yields 16
            // characters.
            encryptStr = DesEncrypt(aSourceStr, "XX-XX-XX");
            return encryptStr.Length > 0;
        }

        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            decryptStr = DesDecrypt(aSourceStr, "XX-XX-XX");
            return decryptStr.Length > 0;
        }

        public bool SignString(string aSourceStr, out string signStr)
        {
            signStr = "";
            // Encoding.Default depends on the runtime and the system settings. GetMd5WithString
            // uses the same encoding, so both sides hash identical bytes.
            byte[] sor = Encoding.Default.GetBytes(aSourceStr);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(sor);
            for (int i = 0; i < result.Length; i++)
            {
                // X2 gives two uppercase hex digits per byte, so the 16-byte MD5 hash becomes 32
                // characters and the check below always passes.
                signStr = signStr + result[i].ToString("X2");
            }

            return signStr.Length > 0;
        }

        public bool VerifyString(string aSourceStr, string signStr)
        {
            string signValue = GetMd5WithString(aSourceStr);
            // The comparison ignores case, so a lowercase hex signature also matches.
            return signValue.Equals(signStr, StringComparison.CurrentCultureIgnoreCase);
        }

        public string GetCertificateName()
        {
            return "";
        }

        public string GetLastErrorText()
        {
            return "";
        }


        public string GetServiceIdentifier()
        {
            return "";
        }

        public string GetAcJgdmh()
        {
            return "";
        }

        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            validPeriodFrom = "";
            return true;
        }

        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            validPeriodTo = "2099-12-31";
            return true;
        }

        public int GetCertificatesCount()
        {
            return 1;
        }

        public bool SelectCaCert()
        {

            return true;
        }

        /// <summary>
        /// 计算字符串MD5签名
        /// </summary>
        /// <param name="sDataIn"></param>
        /// <returns></returns>
        private static string GetMd5WithString(string sDataIn)
        {
            // The same computation as SignString, with the MD5 instance from MD5.Create.
            byte[] sor = Encoding.Default.GetBytes(sDataIn);
            MD5 md5 = MD5.Create();
            byte[] result = md5.ComputeHash(sor);
            int iLen = result.Length;
            StringBuilder strBuilder = new StringBuilder(32);
            for (int i = 0; i < iLen; i++)
            {
                strBuilder.Append(result[i].ToString("X2"));
            }
            return strBuilder.ToString();
        }


        /// <summary>
        /// Consumes two characters at a time. The write index byteLength - remaining/2 counts up
        /// from 0. Example: "0aff" has byteLength 2, writes 0x0a at index 0 while 4 characters
        /// remain, then 0xff at index 1. An odd length makes the final Substring(0, 2) throw, and a
        /// non-hex pair throws FormatException.
        /// </summary>
        private static byte[] FromHexString(string hexString)
        {
            int byteLength = hexString.Length / 2;
            byte[] bytes = new byte[byteLength];
            while (hexString.Length > 0)
            {
                int val = int.Parse(hexString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                bytes[byteLength - (hexString.Length / 2)] = (byte)val;
                hexString = hexString.Substring(2);
            }
            return bytes;
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                // Convert.ToString(b, 16) gives lowercase digits without a leading zero, so
                // PadLeft restores two digits; for example, 0x0a becomes "0a".
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 加密字符串。
        /// </summary>
        /// <param name="encryptString">准备加密的字符串。</param>
        /// <param name="key">密钥。</param>
        /// <returns></returns>
        public static string DesEncrypt(string encryptString, string key)
        {
            var keyBytes = Encoding.Default.GetBytes(key);
            // ECB mode does not use the IV; the array only fills the argument that CreateEncryptor
            // requires.
            var iv = new Byte[8];
            var buffer = Encoding.UTF8.GetBytes(encryptString);
            // Zero padding fills the last block with 0x00 bytes, which DesDecrypt later removes
            // with TrimEnd.
            var provider = new DESCryptoServiceProvider { Mode = CipherMode.ECB, Padding = PaddingMode.Zeros };
            using (var stream = new MemoryStream())
            {
                using (var cStream = new CryptoStream(stream, provider.CreateEncryptor(keyBytes, iv), CryptoStreamMode.Write))
                {
                    cStream.Write(buffer, 0, buffer.Length);
                    // FlushFinalBlock must come before ToArray, so that the padded last block is
                    // in the stream.
                    cStream.FlushFinalBlock();
                    return ByteArrayToHexString(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// 解密字符串。
        /// </summary>
        /// <param name="decryptString">准备解密的字符串。</param>
        /// <param name="key">密钥。</param>
        /// <returns></returns>
        static string DesDecrypt(string decryptString, string key)
        {
            var keyBytes = Encoding.Default.GetBytes(key);
            var iv = new Byte[8];
            var buffer = FromHexString(decryptString);
            // No padding mode on decryption, so the zero bytes added during encryption stay in the
            // output. The input must be a whole number of 8-byte blocks.
            var provider = new DESCryptoServiceProvider { Mode = CipherMode.ECB, Padding = PaddingMode.None };
            using (var stream = new MemoryStream())
            {
                using (var cStream = new CryptoStream(stream, provider.CreateDecryptor(keyBytes, iv), CryptoStreamMode.Write))
                {
                    cStream.Write(buffer, 0, buffer.Length);
                    cStream.FlushFinalBlock();
                    // Removes the padding zeros. Any genuine trailing NUL characters of the
                    // original text are removed too.
                    var ar2 = Encoding.UTF8.GetString(stream.ToArray()).TrimEnd('\0');
                    return ar2;
                }
            }
        }
    }
}
