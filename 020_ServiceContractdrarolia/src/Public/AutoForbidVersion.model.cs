/*
 * Defines the data contracts for AutoForbidVersion's HTTP exchange plus two standalone helpers.
 * ReturnCode and ReturnCodeByLog hold the integer codes that GetVersionInformation and
 * GetErrorcollect compare against, ResponseMessage<T> is the JSON envelope both replies are read
 * into, and info and Errorinfo are the request payloads whose property names become JSON keys.
 * DataTableHelper<T> maps between typed lists and DataTable by reflecting over T's public
 * properties and matching columns by property name. DESEncrypt wraps DES with a shared static key
 * and offers a Base64 encryptor using provider defaults, a hex ECB encryptor with its matching
 * decryptor, and hex conversion helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace ServiceContract.drarolia.Public
{
    #region version包model
    /// <summary>
    /// GetVersionInformation compares only against ReturncodeError1001; any other code counts as
    /// success there.
    /// </summary>
    public class ReturnCode
    {
        public static readonly int ReturncodeCorrect1 = 1;
        public static readonly int ReturncodeCorrect1000 = 1000;
        public static readonly int ReturncodeError1001 = 1001;
    }  
    /// <summary>
    /// GetErrorcollect treats 1000 as success and treats 1001 and every other code as failure.
    /// </summary>
    public class ReturnCodeByLog
    {
        public static readonly int ReturncodeCorrect1000 = 1000;
        public static readonly int ReturncodeError1001 = 1001;
    }
    //泛型   在序列化以及反序列化时要声明具体的类型
    public class ResponseMessage<T>
    {
        // entity 在序列化以及反序列化时要声明具体的类型  即= T 里的类型；
        public T entity { get; set; }
        /// <summary>
        /// 编码 1000暂时表示成功
        /// </summary>
        public int returnCode { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string returnMessage { get; set; }
    }
    /// <summary>
    /// Serialized as the paramaters payload of the version check and used as the entity type of its
    /// reply. Newtonsoft uses these lowercase property names as keys, so renaming a property
    /// changes the wire format.
    /// </summary>
    public class info
    {
        /// <summary>
        /// 地区
        /// </summary>
        public string areaname { get; set; }
        /// <summary>
        /// 地区编码
        /// </summary>
        public string areacode { get; set; }
        /// <summary>
        /// 公告版本号
        /// </summary>
        public string versionno { get; set; }
        /// <summary>
        /// 软件内部版本
        /// </summary>
        public string softinnerver { get; set; }
        /// <summary>
        /// 软件显示版本名称
        /// </summary>
        public string softaliasname { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string softexename { get; set; }
        /// <summary>
        /// md5签名
        /// </summary>
        public string softvermd5 { get; set; }
    }
    #endregion
    #region logmodel
    /// <summary>
    /// Serialized as the error-upload payload under the same naming rule as info.
    /// </summary>
    public class Errorinfo
    {
        /// <summary>
        /// 地区
        /// </summary>
        public string areaname { get; set; }
        /// <summary>
        ///  地区编码
        /// </summary>
        public string areacode { get; set; }
        /// <summary>
        /// 公告版本号
        /// </summary>
        public string versionno { get; set; }
        /// <summary>
        /// 软件内部版本
        /// </summary>
        public string softinnerver { get; set; }
        /// <summary>
        /// 软件显示版本名称
        /// </summary>
        public string softaliasname { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string softexename { get; set; }
        /// <summary>
        /// ip地址
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// mac地址
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 主板码
        /// </summary>
        public string bord { get; set; }
        /// <summary>
        /// 硬盘码
        /// </summary>
        public string disk { get; set; }
        /// <summary>
        /// 操作系统版本
        /// </summary>
        public string systemver { get; set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string msg { get; set; }

    }
    #endregion
    /// <summary>
    /// 数据填充帮助类
    /// </summary>
    /// <typeparam name="T">泛型参数</typeparam>
    public static class DataTableHelper<T> where T : new()
    {
        /// <summary>
        /// IENumerable转换成DataTable
        /// </summary>
        /// <param name="enumerable">被转换的IEnumerable</param>
        /// <param name="tableName">被转换的DataTable名</param>
        public static DataTable EnumerableToDataTable(
            IEnumerable<T> enumerable, string tableName = "")
        {
            // The table is given a name only when tableName is non-empty.
            var table = string.IsNullOrEmpty(tableName) ?
                new DataTable() : new DataTable(tableName);

            // Every public instance property becomes a column of the property's type, in
            // reflection order. The same array also drives the row values below, which keeps each
            // value aligned with its column.
            var properties = (typeof(T)).GetProperties();
            table.Columns.AddRange(properties.Select(p =>
                                                       new DataColumn(p.Name, p.PropertyType)).ToArray());

            // An empty sequence leaves a table with columns but no rows; a null sequence throws
            // when enumerated.
            foreach (var item in enumerable)
            {
                var list = new ArrayList();
                foreach (var prop in properties)
                {
                    list.Add(prop.GetValue(item, null));
                }
                // 直接加载DataRow
                table.LoadDataRow(list.ToArray(), true);
            }
            return table;
        }
        /// <summary>
        /// DataTable转成List
        /// </summary>
        /// <param name="dataTable">dt数据</param>
        /// <returns>泛型集合</returns>
        public static IList<T> DataTableToList(DataTable dataTable)
        {
            var result = new List<T>();

            var oType = typeof(T);


            foreach (DataRow row in dataTable.Rows)
            {
               var o = new T();
                // Properties are looked up again for each row; the set is the same every time.
                var proerty = typeof(T).GetProperties();
                foreach (var p in proerty)
                {
                    var name = p.Name;//Column Name
                    if (!dataTable.Columns.Contains(name))
                        continue;
                    // Read-only properties are skipped. Properties with no column of the same name
                    // keep their default value, and columns with no matching property are ignored.
                    if (!p.CanWrite) continue;
                    var tempValue = row[name];
                    // DBNull leaves the property at its default value. Other values are assigned
                    // without conversion, so the column type must be assignable to the property
                    // type, or SetValue throws ArgumentException.
                    if (tempValue != DBNull.Value)
                       p.SetValue(o, tempValue, null);

                }
                result.Add(o);
            }
            return result;
        }
    }

    /// <summary>
    /// DES加密/解密类。
    /// </summary>
    public sealed class DESEncrypt
    {
        /// <summary>
        /// The private constructor leaves only the static members for use.
        /// </summary>
        private DESEncrypt() { }
        /// <summary>
        /// A single key is shared by all methods; setting Key replaces it for every later call.
        /// </summary>
        static string key = "YOUR_KEY";//密钥

        #region ========加密========

        /// <summary>
        /// 密钥，请自行修改
        /// </summary>
        public static string Key { get => key; set => key = value; }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="encryptString">需要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string DesEncrypt(string encryptString)
        {
            // Only the first 8 characters are used. The key must have at least 8 characters or
            // Substring throws, and they must be single-byte in UTF-8 so the DES key comes out at
            // exactly 8 bytes.
            byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            // The key bytes double as the IV.
            byte[] rgbIV = rgbKey;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            // The provider defaults apply here (CBC mode, PKCS7 padding), and the output is
            // Base64, so DesDecrypt, which expects hex ECB with zero padding, cannot read it.
            using (DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider())
            using (MemoryStream mStream = new MemoryStream())
            using (CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write))
            {
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the final padded block before the stream is read.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
        }

        #endregion

        #region ========加密========

        /// <summary>
        /// DesEncrypt的16进制版本
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public static string DesEncryptHex(string encryptString)
        {
            byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] rgbIV = rgbKey;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            var dCSP = new DESCryptoServiceProvider();
            // ECB mode ignores rgbIV. Zero padding fills only up to the next multiple of 8, so 5
            // bytes become 8 bytes (16 hex characters) and an 8-byte input gets no extra block.
            dCSP.Mode = CipherMode.ECB;
            dCSP.Padding = PaddingMode.Zeros;
            using (MemoryStream mStream = new MemoryStream())
            {
                using (CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    cStream.FlushFinalBlock();

                    // The output is lowercase hex from ByteArrayToHexString, the form DesDecrypt
                    // reads back.
                    return ByteArrayToHexString(mStream.ToArray());
                }
            }

        }
        /// <summary>
        /// 字节数据转16进制字符串
        /// </summary>
        /// <param name="data">字节数组</param>
        /// <returns>16进制字符串</returns>
        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                // Convert.ToString(b, 16) drops the leading zero and uses lowercase letters, and
                // PadLeft restores the zero: 0x0A becomes "a" and then "0a", while 0xFF becomes
                // "ff".
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hex string convert to UTF8 string
        /// </summary>
        /// <param name="hex">A hex string ("FF,EE,DD" or "8 C E F").</param>
        /// <returns>UTF8 string</returns>
        public static string UnHex(string hex)
        {
            if (hex == null) throw new ArgumentNullException("hex");
            // The separators are stripped, so "48,69" and "48 69" both become "4869".
            hex = hex.Replace(",", "");
            hex = hex.Replace("\n", "");
            hex = hex.Replace("\\", "");
            hex = hex.Replace(" ", "");
            // A string of odd length after stripping is rejected with ArgumentException.
            if (hex.Length % 2 != 0)
            {
                hex += "20";//空格
                throw new ArgumentException("hex is not a valid number!", "hex");
            }

            // 需要将 hex 转换成 byte 数组。 
            byte[] bytes = new byte[hex.Length / 2];

            // Each pair of characters becomes one byte: "4869" gives 0x48, 0x69, which decode as
            // "Hi". A non-hex pair raises ArgumentException.
            for (int i = 0; i < bytes.Length; i++)
            {
                try
                {
                    // 每两个字符是一个 byte。 
                    bytes[i] = byte.Parse(hex.Substring(i * 2, 2),
                    System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    // Rethrow an exception with custom message. 
                    throw new ArgumentException("hex is not a valid hex number!", "hex");
                }
            }
            // Invalid UTF-8 sequences decode to replacement characters instead of throwing.
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        #endregion

        #region ========解密========

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="decryptString">解密返回字符</param>
        /// <returns>解密返回字符</returns>
        public static string DesDecrypt(string decryptString)
        {
            // The same rule applies as in encryption: at least 8 single-byte characters of key.
            byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] rgbIV = rgbKey;
            // The input must be hex text, as produced by DesEncryptHex.
            byte[] inputByteArray = hexString2Bytes(decryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            // Mode and padding must match DesEncryptHex for the bytes to round-trip.
            dCSP.Mode = CipherMode.ECB;
            dCSP.Padding = PaddingMode.Zeros;
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();

            // Trailing NUL bytes left by zero padding are removed first, then whitespace at both
            // ends, so a plaintext that itself began or ended with spaces or NULs comes back
            // without them.
            return System.Text.Encoding.UTF8.GetString(mStream.ToArray()).TrimEnd('\0').Trim();
        }

        /// <summary>
        /// 16进-》2进
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] hexString2Bytes(string hex)
        {
            // Either letter case is accepted, so "0aFF" gives {0x0A, 0xFF}. On an odd length, the
            // last Substring(len - 1, 2) throws ArgumentOutOfRangeException.
            int len = hex.Length;
            byte[] result = new byte[len / 2];
            for (int i = 0; i < len; i += 2)
                result[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return result;
        }

        #endregion
    }
}
