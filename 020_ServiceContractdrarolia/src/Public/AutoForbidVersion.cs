/*
 * Builds a signed, AES-protected login string and posts it with a JSON payload to two HTTP
 * endpoints, a version check and an error-log upload. ContrastVersion and CollectionLog read the
 * shared static Loginname and Password, so these must be set before either is called. Each passes
 * them through CreateSignText, which encrypts them with Encrypt, timestamps and SHA-1 signs them
 * in CreateLoginParams and CreateSha1_User, and URL-encodes the result. GetVersionInformation and
 * GetErrorcollect then append the URL-encoded JSON of an info or Errorinfo model, POST it to the
 * base Url from app settings, and map the reply's returnCode to a bool. The version check answers
 * true unless the server returns 1001, while the log upload answers true only on 1000.
 */
using System;
using Newtonsoft.Json;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;
using System.Web;
using log4net;

namespace ServiceContract.drarolia.Public
{
    public class AutoForbidVersion
    {
        /// <summary>
        /// log4net logger for this class; both HTTP methods write caught exceptions here at Warn
        /// level instead of rethrowing them.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// AppKey is sent in the query as app_key and is also part of the SHA-1 input; SignKey on
        /// the next line only enters the hash, as its first segment.
        /// </summary>
        public static readonly string AppKey = "YOUR_APP_KEY";
        public static readonly string SignKey = "YOUR_SIGN_KEY";
        /// <summary>
        /// Read as ASCII bytes and used directly as the AES key in Encrypt, so its length must be
        /// 16, 24 or 32 characters or assigning the key fails. Because it is a mutable static,
        /// changing it affects every later signature.
        /// </summary>
        public static string Aeskey = "YOUR_AES_KEY_16B";      //AES对称加密密钥
        /// <summary>
        /// 会员账号
        /// </summary>
        public static string Loginname = "";
        /// <summary>
        /// Loginname and Password are shared mutable statics read by ContrastVersion and
        /// CollectionLog on each call, so they must hold the member account before either is used.
        /// </summary>
        public static string Password = "";



        /// <summary>
        /// 版本校验方法名
        /// </summary>
        private static readonly string GetversionInformation = "webapi/forbid/";
        /// <summary>
        /// 上传方法名
        /// </summary>
        private static readonly string Geterrorcollect = "webapi/errorcollect/";
        #region 版本比对判断
        /// <summary>
        ///版本比对判断
        /// </summary>
        /// <param name="areaname">地区</param>
        /// <param name="areacode">地区编码</param>
        /// <param name="versionno">公告版本号</param>
        /// <param name="softinnerver">软件内部版本</param>
        /// <param name="softaliasname">软件显示版本名称</param>
        /// <param name="softexename">文件名</param>
        /// <param name="softvermd5">md5签名</param>
        /// <returns></returns>
        public static bool ContrastVersion(string areaname, string areacode, string versionno, string softinnerver, string softaliasname, string softexename, string softvermd5)
        {
            //1 取得用户会员账号和密码，使用 AES 加密
            string signText = CreateSignText(Loginname, Password);
            // A new signature is built on every call, so each request carries its own timestamp
            // from CreateLoginParams.
            return GetVersionInformation(signText, areaname, areacode, versionno, softinnerver, softaliasname, softexename, softvermd5);
        }

        #endregion
        #region 日志收集
        /// <summary>
        /// 错误日志收集
        /// </summary>
        /// <param name="areaname">地区</param>
        /// <param name="areacode">地区编码</param>
        /// <param name="versionno">公告版本号</param>
        /// <param name="softinnerver">软件内部版本</param>
        /// <param name="softaliasname">软件显示版本名称</param>
        /// <param name="softexename">文件名</param>
        /// <param name="ip">ip地址</param>
        /// <param name="mac">mac地址</param>
        /// <param name="bord">主板码</param>
        /// <param name="disk">硬盘码</param>
        /// <param name="systemver">操作系统版本</param>
        /// <param name="msg">异常信息</param>
        /// <returns></returns>
        public static bool CollectionLog(string areaname, string areacode, string versionno, string softinnerver, string softaliasname, string softexename, string ip, string mac, string bord, string disk, string systemver, string msg)
        {
            //1 取得用户会员账号和密码，使用 AES 加密
            string signText = CreateSignText(Loginname, Password);
            // Uses the same signing path as ContrastVersion; the result is true only when the
            // server replies with code 1000.
            return GetErrorcollect(signText, areaname, areacode, versionno, softinnerver, softaliasname, softexename, ip, mac, bord, disk, systemver, msg);
        }

        #endregion
        #region 登录签名
        /// <summary>
        /// Returns a fully URL-encoded query string in which the '&amp;' and '=' separators become
        /// %26 and %3D. The request methods append their payload escaped the same way, so the whole
        /// form body is a single encoded string.
        /// </summary>
        public static string CreateSignText(string userName, string password)
        {
            //0 取得用户会员账号和密码，使用 AES 加密
            string encryptUserName = Encrypt(userName, Aeskey);
            string encryptPassword = Encrypt(password, Aeskey);

            //1 获取登录请求的参数
            string listParam = CreateLoginParams(encryptUserName, encryptPassword, "0");
            string signText = HttpUtility.UrlEncode(listParam);
            return signText;
        }
        //将字节数组转为16进制字符串
        /// <summary>
        /// 转换为16进制
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static string Hex_2To16(byte[] bytes)
        {
            // A null array yields an empty string rather than an exception.
            string hexStr = string.Empty;
            // Only the first 65535 bytes are converted; shorter arrays are converted in full.
            int length = 65535;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                if (bytes.Length < length)
                {
                    length = bytes.Length;
                }
                for (int i = 0; i < length; i++)
                {
                    // "X2" gives two uppercase hex digits per byte, so the bytes 0x0A, 0xFF become
                    // "0AFF".
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexStr = strB.ToString();
            }
            return hexStr;
        }
        /// <summary>
        /// 对称加密算法AES
        /// </summary>
        /// <param name="toEncrypt"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encrypt(string toEncrypt, string key)
        {
            // The key is taken as ASCII bytes, one byte per character.
            byte[] keyArray = Encoding.ASCII.GetBytes(key);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            var rDel = Aes.Create("AES");
            // No IV is used in ECB mode. PKCS7 always adds 1 to 16 bytes of padding, so a 5-byte
            // UTF-8 input becomes one 16-byte block (32 hex characters) and a 16-byte input
            // becomes two blocks (64 characters).
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            rDel.Key = keyArray;

            var cTransform = rDel.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);


            // The ciphertext is returned as uppercase hex, so the encrypted user and password
            // contain only 0-9 and A-F.
            string str = Hex_2To16(resultArray);

            // The hex text is ASCII, so on ASCII-compatible code pages this round trip through
            // Encoding.Default returns the same characters.
            byte[] bytes1 = System.Text.Encoding.UTF8.GetBytes(str);
            string dd = System.Text.Encoding.Default.GetString(bytes1);




            return dd;
        }
        /// <summary>
        /// 生成登录接口参数串，返回query字符串含义：sign=XX&app_key=XX&timestamp=XX&user=XX&password=XX&kickout=XX
        /// </summary>
        /// <param name="userName">会员账号，要求AES加密</param>
        /// <param name="password">会员密码，要求AES加密</param>
        /// <param name="kickout">是否可以将之前登录的账号清退，1=清退；0=不清退（默认），参与签名计算</param>
        /// <returns></returns>
        public static string CreateLoginParams(string userName, string password, string kickout = "0")
        {
            // Uses local time, not UTC, formatted as 14 digits from year down to second. The same
            // string is both hashed and sent, so both must come from this one value.
            var now = DateTime.Now;
            string strTimeNow = string.Format("{0:yyyyMMddHHmmss}", now);
            // Despite the variable name, this holds the 40-character lowercase SHA-1 hex from
            // CreateSha1_User.
            string md5Str = CreateSha1_User(userName, password, strTimeNow, kickout);
            // The sign field comes first and is not part of its own hash input. user and password
            // are the hex strings from Encrypt, so they need no escaping at this point.
            return string.Format("sign={0}&app_key={1}&timestamp={2}&user={3}&password={4}&kickout={5}",
                 md5Str, AppKey, strTimeNow, userName, password, kickout);
        }

        /// <summary>
        /// 返回 Sha1(SignKey+"&app_key="+AppKey+"&timestamp="+timestamp+"&user="+user+"&password="+password+"&kickout="+kickout)
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="timestamp"></param>
        /// <param name="kickout"></param>
        /// <returns></returns>
        private static string CreateSha1_User(string userName, string password, string timestamp, string kickout = "0")
        {
            try
            {
                // The field order in the hashed text is fixed (SignKey, app_key, timestamp, user,
                // password, kickout); reordering it changes the signature.
                string userData = string.Format("user={0}&password={1}&kickout={2}", userName, password, kickout);
                string time = "timestamp=" + timestamp;

                string signValue;
                // The text has the form "K&app_key=A&timestamp=T&user=U&password=P&kickout=0",
                // where K and A are SignKey and AppKey. SignKey appears with no field name.
                var sourceText = string.Format("{0}&app_key={1}&{2}&{3}", SignKey, AppKey, time, userData);
                signValue = Sha1(sourceText, Encoding.UTF8);
                return signValue;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the message plus a
                // marker; the original exception is not attached as InnerException.
                throw new Exception(ex.Message + ",fun:CreateSha1Str");
            }
        }

        /// <summary>
        /// 按指定编码类型进行 Sha1加密计算
        /// </summary>
        /// <param name="content">密文</param>
        /// <param name="encode">编码类型</param>
        /// <returns></returns>
        public static string Sha1(string content, Encoding encode)
        {
            try
            {
                SHA1 sha1 = new SHA1CryptoServiceProvider();
                byte[] bytes_in = encode.GetBytes(content);
                byte[] bytes_out = sha1.ComputeHash(bytes_in);
                sha1.Dispose();
                // BitConverter produces "AB-CD-..."; removing the dashes and lowercasing leaves 40
                // lowercase hex characters for the 20-byte hash.
                string result = BitConverter.ToString(bytes_out);
                result = result.Replace("-", "").ToLower();
                return result;
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps only the prefixed message text.
                throw new Exception("SHA1加密出错：" + ex.Message);
            }
        }
        #endregion
        #region HTTP POST请求
        /// <summary>
        /// version包请求
        /// </summary>
        /// <param name="signText"></param>
        /// <param name="areaname"></param>
        /// <param name="areacode"></param>
        /// <param name="versionno"></param>
        /// <param name="softinnerver"></param>
        /// <param name="softaliasname"></param>
        /// <param name="softexename"></param>
        /// <param name="softvermd5"></param>
        /// <returns></returns>
        public static bool GetVersionInformation(string signText, string areaname, string areacode, string versionno, string softinnerver, string softaliasname, string softexename, string softvermd5)
        {
            // The "Url" setting is concatenated directly with "webapi/forbid/", so it needs its
            // trailing slash. If the setting is missing, only the relative path remains;
            // WebRequest.Create rejects it, and the catch blocks handle the failure.
            string url = ConfigurationManager.AppSettings["Url"];
            string forbidVersionUrl = url + GetversionInformation;
            info model = new info();
            model.areaname = areaname;
            model.areacode = areacode;
            model.versionno = versionno;
            model.softinnerver = softinnerver;
            model.softaliasname = softaliasname;
            model.softexename = softexename;
            model.softvermd5 = softvermd5;
            try
            {
                Stream reqStream;
                // Newtonsoft writes the info property names as JSON keys and writes unset fields
                // as null.
                string param = JsonConvert.SerializeObject(model);
                //1 取得签名状态字符串，并连接请求参数
                string formData = signText + HttpUtility.UrlEncode("&paramaters=");
                formData += HttpUtility.UrlEncode(param);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(forbidVersionUrl);
                //最大连接时间3秒
                req.Timeout = 3000;
                // ASCII is sufficient because every character is ASCII after UrlEncode;
                // ContentLength must equal this byte count.
                byte[] postdatabyte = Encoding.ASCII.GetBytes(formData);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = postdatabyte.Length;
                reqStream = req.GetRequestStream();
                reqStream.Write(postdatabyte, 0, postdatabyte.Length);
                // The request stream must be closed before GetResponse, which sends the body.
                reqStream.Close();

                // GetResponse throws WebException on HTTP error statuses and on exceeding the 3000
                // ms timeout; the catch blocks below handle it.
                HttpWebResponse webResponse = req.GetResponse() as HttpWebResponse;
                System.IO.Stream stream = webResponse.GetResponseStream();
                //11 读 response 的流
                if (stream != null)
                {
                    StreamReader readStream = new StreamReader(stream, Encoding.UTF8);

                    string result = readStream.ReadToEnd();
                    JsonSerializerSettings setting = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Include
                    };
                    // returnCode is an int, so a reply without that field deserializes to 0.
                    ResponseMessage<info> responseResult = JsonConvert.DeserializeObject<ResponseMessage<info>>(result, setting);
                    // Only 1001 counts as a refusal: {"returnCode":1001} gives false, while 1000,
                    // 1 or any other code gives true.
                    if (responseResult.returnCode == ReturnCode.ReturncodeError1001)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (WebException ex)
            {
                Log.Warn(ex.ToString());
            }
            catch (Exception ex)
            {
                Log.Warn(ex.ToString());
            }
            // Reached after any exception or a null response stream, and answers true, so a failed
            // request never yields false.
            return true;
        }
        #region 日志收集
        /// <summary>
        /// 异常日志收集
        /// </summary>
        /// <param name="signText"></param>
        /// <param name="areaname"></param>
        /// <param name="areacode"></param>
        /// <param name="versionno"></param>
        /// <param name="softinnerver"></param>
        /// <param name="softaliasname"></param>
        /// <param name="softexename"></param>
        /// <param name="ip"></param>
        /// <param name="mac"></param>
        /// <param name="bord"></param>
        /// <param name="disk"></param>
        /// <param name="systemver"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool GetErrorcollect(string signText, string areaname, string areacode, string versionno, string softinnerver, string softaliasname, string softexename, string ip, string mac, string bord, string disk, string systemver, string msg)
        {
            // The same trailing-slash rule applies, here joined with "webapi/errorcollect/".
            string url = ConfigurationManager.AppSettings["Url"];
            string errorcollectUrl = url + Geterrorcollect;
            Errorinfo model = new Errorinfo();
            model.areaname = areaname;
            model.areacode = areacode;
            model.versionno = versionno;
            model.softinnerver = softinnerver;
            model.softaliasname = softaliasname;
            model.softexename = softexename;
            model.ip = ip;
            model.mac = mac;
            model.bord = bord;
            model.disk = disk;
            model.systemver = systemver;
            model.msg = msg;
            try
            {
                Stream reqStream;
                // The JSON includes msg, which from ErrorWrap carries the message followed by the
                // stack trace.
                string param = JsonConvert.SerializeObject(model);
                //1 取得签名状态字符串，并连接请求参数
                string formData = signText + HttpUtility.UrlEncode("&paramaters=");
                formData += HttpUtility.UrlEncode(param);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(errorcollectUrl);
                //最大连接时间3秒
                req.Timeout = 3000;
                byte[] postdatabyte = Encoding.ASCII.GetBytes(formData);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = postdatabyte.Length;
                reqStream = req.GetRequestStream();
                reqStream.Write(postdatabyte, 0, postdatabyte.Length);
                reqStream.Close();

                HttpWebResponse webResponse = req.GetResponse() as HttpWebResponse;
                System.IO.Stream stream = webResponse.GetResponseStream();
                //11 读 response 的流
                if (stream != null)
                {
                    StreamReader readStream = new StreamReader(stream, Encoding.UTF8);

                    string result = readStream.ReadToEnd();
                    JsonSerializerSettings setting = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Include
                    };
                    ResponseMessage<Errorinfo> responseResult = JsonConvert.DeserializeObject<ResponseMessage<Errorinfo>>(result, setting);
                    // The reader and the response are closed before the code is examined.
                    readStream.Close();
                    webResponse.Close();
                    // 1001 gives false, 1000 gives true, and any other code gives false, so unlike
                    // the version check an unknown code counts as failure.
                    if (responseResult.returnCode == ReturnCodeByLog.ReturncodeError1001)
                    {
                        return false;
                    }
                    else if (responseResult.returnCode == ReturnCodeByLog.ReturncodeCorrect1000)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                Log.Warn(ex.ToString());
            }
            catch (Exception ex)
            {
                Log.Warn(ex.ToString());
            }
            // Exceptions and a null stream both end here with false, so ErrorWrap writes no
            // success entry.
            return false;
        }

        #endregion

        #endregion
    }
}
