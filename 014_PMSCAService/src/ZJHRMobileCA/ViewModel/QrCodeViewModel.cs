/*
 * Builds and sends the requests to the remote QR service and carries the QR id between them. Each
 * Create method sets the prompt bound to the view. It then posts a createQR request whose head
 * holds the platform code, a millisecond timestamp and a CreateToken token. It keeps the returned
 * qrcodeid in QrId and returns custom.content as the text for the QR image. QueryQRResult later
 * posts that QrId, so a Create call must come first.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PMSCAService.ZJHRMobileCA.Http;
using DevExpress.Mvvm;
using PMSCAService.ZJHRMobileCA.Data;
using ZXing;

namespace PMSCAService.ZJHRMobileCA.ViewModel
{
    class QrCodeViewModel : ViewModelBase
    {
        private string _QrCodeViewText { get; set; }
        /// <summary>
        /// The setter raises PropertyChanged so the window's bound prompt text updates.
        /// </summary>
        public string QrCodeViewText
        {
            get
            {
                return _QrCodeViewText;
            }
            set
            {
                _QrCodeViewText = value;
                this.RaisePropertyChanged("QrCodeViewText");
            }
        }
        /// <summary>
        /// 请求url
        /// </summary>
        private string ReuqestUrl{ get; set; }
        /// <summary>
        /// platformcode goes into every request head and token, and appsecret is the HMAC key in
        /// CreateToken.
        /// </summary>
        private string platformcode = "YOUR_PLATFORM_CODE";
        private string appsecret = "YOUR_APP_SECRET";
        private string appkey = "YOUR_APP_KEY";
        /// <summary>
        /// Set by each Create method from the reply and sent by QueryQRResult. It stays empty until
        /// a Create call succeeds.
        /// </summary>
        public string QrId = "";
        public QrCodeViewModel()
        {
            // Endpoint paths are appended with no separator, so this setting must end with '/'.
            ReuqestUrl = ConfigurationManager.AppSettings["DORTAZOMobileCARequestIP"];
        } 
        /// <summary>
        /// Requests a QR of the given type with an empty certificate object and empty signature and
        /// decryption lists. A failed post returns an empty string. A reply without custom.content
        /// or custom.qrcodeid throws to the caller.
        /// </summary>
        public string CreateQR(string QrCodeType)
        {
            QrCodeViewText = "请使用【浙江互认】APP扫码选择证书";
            Httphelper helper = new Httphelper();
            long timestamp  = GetTimeStamp();
            string token = CreateToken(appsecret, platformcode);
            string aa = "{\"head\":{\"platformcode\": \"" + platformcode + "\",\"timestamp\": \"" + timestamp + "\",\"token\":\"" + token + "\"},\"params\": {\"qrinfo\":{\"platformcode\": \"" + platformcode + "\",\"qrcodetype\": \"" + QrCodeType + "\",\"timestamp\": \"" + timestamp + "\",\"certobject\": {\"devicenum\": \"\",\"signcert\": \"\",\"dognum\": \"\",\"decryptcert\": \"\"},\"decryptobjects\": [],\"signatureobjects\": []}}}";
            string url = ReuqestUrl + "EpMCertServiceTest/rest/mcert/frame/qrinfo/createQR";
            string dat = helper.HttpPost(url, aa);
            if(string.IsNullOrEmpty(dat))
            {
                return "";
            }
            JObject userInfo = (JObject)JsonConvert.DeserializeObject(dat);
            var content = userInfo["custom"]["content"].ToString();
            QrId = userInfo["custom"]["qrcodeid"].ToString();
            return content;
        }
        /// <summary>
        /// 返回字符串 用来生成二维码
        /// </summary>
        /// <returns></returns>
        public string CreateSignQR(string QrCodeType, string aSourceStr)
        {
            // Sends one signature object whose org is the source text encoded in the system
            // default code page and then Base64. For example, "ab" becomes bytes 0x61 0x62 and
            // then "YWI=".
            QrCodeViewText = "请使用【浙江互认】APP扫码签名";
            string oriStr = aSourceStr;
            byte[] originalInput = Encoding.Default.GetBytes(oriStr);
            oriStr = Convert.ToBase64String(originalInput);
            Httphelper helper = new Httphelper();
            long timestamp = GetTimeStamp();
            string token = CreateToken(appsecret, platformcode);
            string aa = "{\"head\":{\"platformcode\": \"" + platformcode + "\",\"timestamp\": \"" + timestamp + "\",\"token\":\"" + token + "\"},\"params\": {\"qrinfo\":{\"platformcode\": \"" + platformcode + "\",\"qrcodetype\": \"" + QrCodeType + "\",\"timestamp\": \"" + timestamp + "\",\"certobject\": {\"devicenum\": \"\",\"signcert\": \"\",\"dognum\": \"\",\"decryptcert\": \"\"},\"decryptobjects\": [],\"signatureobjects\": [{\"oid\": \"\",\"org\": \"" + oriStr + "\",\"signed\": \"\",\"desc\": \"\"}]}}}";
            string url = ReuqestUrl+ "EpMCertServiceTest/rest/mcert/frame/qrinfo/createQR";
            string dat = helper.HttpPost(url, aa);
            if (string.IsNullOrEmpty(dat))
            {
                return "";
            }
            JObject userInfo = (JObject)JsonConvert.DeserializeObject(dat);
            var content = userInfo["custom"]["content"].ToString();
            QrId = userInfo["custom"]["qrcodeid"].ToString();
            return content;
        }
        /// <summary>
        /// 返回字符串 用来生成二维码
        /// </summary>
        /// <param name="QrCodeType"></param>
        /// <param name="aSourceStr"></param>
        /// <returns></returns>
        public string CreateDecQR(string QrCodeType, string aSourceStr)
        {
            // Sends one decryption object whose encryed field holds the ciphertext exactly as
            // passed in, without re-encoding. DecryptString later reads the plaintext from org.
            QrCodeViewText = "请使用【浙江互认】APP扫码解密";
            Httphelper helper = new Httphelper();
            long timestamp = GetTimeStamp();
            string token = CreateToken(appsecret, platformcode);
            string aa = "{\"head\":{\"platformcode\": \"" + platformcode + "\",\"timestamp\": \"" + timestamp + "\",\"token\":\"" + token + "\"},\"params\": {\"qrinfo\":{\"platformcode\": \"" + platformcode + "\",\"qrcodetype\": \"" + QrCodeType + "\",\"timestamp\": \"" + timestamp + "\",\"certobject\": {\"devicenum\": \"\",\"signcert\": \"\",\"dognum\": \"\",\"decryptcert\": \"\"},\"decryptobjects\": [{\"oid\": \"\",\"org\": \"\",\"encryed\": \"" + aSourceStr + "\",\"desc\": \"\",\"result\":\"\"}],\"signatureobjects\": []}}}";
            string url = ReuqestUrl + "EpMCertServiceTest/rest/mcert/frame/qrinfo/createQR";
            string dat = helper.HttpPost(url, aa);
            if (string.IsNullOrEmpty(dat))
            {
                return "";
            }
            JObject userInfo = (JObject)JsonConvert.DeserializeObject(dat);
            var content = userInfo["custom"]["content"].ToString();
            QrId = userInfo["custom"]["qrcodeid"].ToString();
            return content;
        }
        /// <summary>
        /// Posts the current QrId and returns the raw reply, or null when the post fails. The view
        /// polls this and reads custom.qrstatus.
        /// </summary>
        public string QueryQRResult()
        {
            Httphelper helper = new Httphelper();
            long timestamp = GetTimeStamp();
            string token = CreateToken(appsecret, platformcode);
            string aa = "{\"head\":{\"platformcode\": \"" + platformcode + "\",\"timestamp\": \"" + timestamp + "\",\"token\":\"" + token + "\"},\"params\": {\"qrcodeid\":\"" + QrId + "\"}}";
            string url = ReuqestUrl + "EpMCertServiceTest/rest/mcert/frame/qrinfo/queryQRResult";
            string dat = helper.HttpPost(url, aa);
            return dat;
        }

        //生成token
        public static string CreateToken(string AppSecret,string platformcode)
        {
            //5分钟后的过期时间
            string timestamp = ConvertDataTimeToLong(DateTime.Now.AddMinutes(5)).ToString();
            // The token has the form platformcode@signature@timestamp. The timestamp is the Base64
            // of the decimal expiry in seconds, five minutes from now. The signature is the
            // HMAC-SHA1 of that Base64 text, keyed with the UTF-8 bytes of the secret.
            byte[] originalInput = Encoding.Default.GetBytes(timestamp);
            var Base64timestamp = Convert.ToBase64String(originalInput);
            //UTF8编码
            UTF8Encoding utf8 = new UTF8Encoding();
            //将密钥转为byte
            byte[] key = utf8.GetBytes(AppSecret);
            //将待加密文本转为utf8的byte
            HMACSHA1 myHmacsha1 = new HMACSHA1(key); //建立HMACSHA1加密对象
            byte[] data2 = utf8.GetBytes(Base64timestamp);
            //用HMACSHA1加密文本得到byte数组
            byte[] resultBytes = myHmacsha1.ComputeHash(data2);
            string resultSignText = Convert.ToBase64String(resultBytes);
            // Replacing '+' and '/' with '-' and '_' makes the signature URL-safe, while the '='
            // padding stays. A 20-byte SHA-1 digest gives 28 characters ending in one '='.
            resultSignText = resultSignText.Replace('+', '-').Replace('/', '_');
            string token = platformcode + "@" + resultSignText + "@" + Base64timestamp;
            return token;
        }
        /// <summary>
        ///  转换日期格式为int64
        /// </summary>
        /// <param name="dt">待转换的日期</param>
        /// <returns>返回转换后的</returns>
        public static long ConvertDataTimeToLong(DateTime dt)
        {
            // The epoch is moved to local time, so subtracting a local DateTime gives time since
            // the Unix epoch. The ticks (100 ns units) lose their last four digits to become
            // milliseconds, then are divided by 1000. For example, 17000000000000000 ticks becomes
            // 1700000000000 ms and then 1700000000 seconds.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan toNow = dt.Subtract(dtStart);
            long timeStamp = toNow.Ticks;
            timeStamp = long.Parse(timeStamp.ToString().Substring(0, timeStamp.ToString().Length - 4));
            return timeStamp / 1000;
        }
        /// <summary>  
        /// 获取时间戳  
        /// </summary>  
        /// <returns></returns>  
        public static long GetTimeStamp()
        {
            // Uses the same local epoch as ConvertDataTimeToLong, but returns the current time in
            // whole milliseconds. That value is the timestamp in every request head.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long timeStamp = (long)(DateTime.Now - dtStart).TotalMilliseconds;
            return timeStamp;
        }
    }
}
