/*
 * Holds a UTF-8 Base64 helper and the JSON shapes exchanged with a mobile CA service. These cover
 * initialisation requests and replies, certificate queries with the certificate records they
 * return, and digital-envelope requests and replies. The data classes carry no logic beyond
 * default values. Newtonsoft.Json maps each property to the key named in its JsonProperty
 * attribute, so renaming a C# property leaves the wire format unchanged, while editing the
 * attribute changes it. Several keys differ from their property names or only by case, such as
 * certData for CertDataList and ProviderName inside CertData.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace PMSCAService.TIMEVALEZJMobileCA
{
    //call by ：string Base64String = Base64Helper.DecodeBase64(Base64EncodeString);
    public static class Base64Helper
    {
        /// <summary>
        /// Base64加密，采用utf8编码方式加密
        /// </summary>
        public static string EncodeBase64(string code)
        {
            string encode = "";
            // Encoding to bytes happens outside the try, so a null argument throws from GetBytes
            // to the caller instead of reaching the fallback.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(code);
            try
            {
                // For example, "ab" becomes the bytes 0x61 0x62, which encode to "YWI=".
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                // On a conversion failure the input comes back unencoded.
                encode = code;
            }
            return encode;
        }
        /// <summary>
        /// Base64解密，采用utf8编码方式解密
        /// </summary>
        public static string DecodeBase64(string code)
        {
            string decode = "";
            // Base64 parsing is outside the try, so malformed input throws FormatException to the
            // caller and only the UTF-8 step is guarded. For example, "YWI=" decodes back to "ab".
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                // Falls back to returning the Base64 text unchanged.
                decode = code;
            }
            return decode;
        }
    }
    /// <summary>
    /// Request body for initialising the mobile CA service.
    /// </summary>
    public class InitCAReqData
    {
        /// <summary>
        /// initInfo is itself JSON text carried as a string value. The constructor fixes
        /// BatchFileTimeOut at 10, AuthCodeTime at 600 and useDoubleCertFlag at 0, so host "h"
        /// yields {"Host":"h","BatchFileTimeOut":10,"AuthCodeTime":600,"useDoubleCertFlag":0}.
        /// </summary>
        public InitCAReqData(string host)
        {
            initInfo = "{\"Host\":\"" + host + "\",\"BatchFileTimeOut\":10,\"AuthCodeTime\":600,\"useDoubleCertFlag\":0}";
        }
        /// <summary>
        /// 1证书认证 2实名认证 
        /// </summary>
        [JsonProperty("CAType")]
        public int CAType { get; set; }
        //CA证书服务厂商，请选择智能密码钥匙提供商的名称
        [JsonProperty("providerName")]
        public string providerName { get; set; }
        /// <summary>
        /// Set by the constructor, and assigning it later replaces the whole init string.
        /// </summary>
        [JsonProperty("initInfo")]
        public string initInfo { get; set; }
        [JsonProperty("appId")]
        public string appId { get; set; }
        /// <summary>
        /// 调用者的登录信息 例，系统账户、用户模块账户等
        /// </summary>
        [JsonProperty("loginInfo")]
        public string loginInfo { get; set; }


    }
    /// <summary>
    /// Holds the same four settings and defaults as the string built in InitCAReqData, as an object
    /// that can be serialised instead of concatenated.
    /// </summary>
    public class InitInfoDataParam
    {
        [JsonProperty("Host")]
        public string Host { get; set; } = "smltapi.tsign.cn/webserver";
        [JsonProperty("BatchFileTimeOut")]
        public int BatchFileTimeOut { get; set; } = 10;
        [JsonProperty("AuthCodeTime")]
        public int AuthCodeTime { get; set; } = 600;
        [JsonProperty("useDoubleCertFlag")]
        public int useDoubleCertFlag { get; set; } = 0;
    }
    /// <summary>
    /// Reply to initialisation. errorCode is numeric here, whereas EnReqData carries it as a
    /// string.
    /// </summary>
    public class InitRet
    {
        [JsonProperty("errorCode")]
        public int errorCode { get; set; }
        [JsonProperty("errorMsg")]
        public string errorMsg { get; set; }
    }
    /// <summary>
    /// Certificate query with defaults of a fixed provider name and CAType 1, which the comment on
    /// InitCAReqData.CAType lists as certificate authentication.
    /// </summary>
    public class GetCaCert
    {
        //CA证书服务厂商，请选择智能密码钥匙提供商的名称
        [JsonProperty("providerName")]
        public string providerName { get; set; } = "招签宝";
        [JsonProperty("CAType")]
        public int CAType { get; set; } = 1;
    }
    /// <summary>
    /// Reply to a certificate query, with the records under the certData key.
    /// </summary>
    public class CertReqData
    {
        [JsonProperty("errorCode")]
        public int errorCode { get; set; }
        [JsonProperty("errorMsg")]
        public string errorMsg { get; set; }
        /// <summary>
        /// Initialised to an empty list, so a reply without certData leaves an empty list rather
        /// than null.
        /// </summary>
        [JsonProperty("certData")]
        public List<CertData> CertDataList { get; set; } = new List<CertData>();
    }

    /// <summary>
    /// One certificate record. CAType is a string here but an int in the request classes, and
    /// ProviderName is capitalised on the wire, unlike providerName elsewhere.
    /// </summary>
    public class CertData
    {
        /* 
         1 认证
        2 实名认证
         */
        [JsonProperty("CAType")]
        public string CAType { get; set; }
        /// <summary>
        /// 如：招签宝
        /// </summary>
        [JsonProperty("ProviderName")]
        public string ProviderName { get; set; }
        [JsonProperty("certAfter")]
        public string certAfter { get; set; }
        [JsonProperty("certBase64")]
        public string certBase64 { get; set; }
        [JsonProperty("certDerPubkey")]
        public string certDerPubkey { get; set; }
        [JsonProperty("certIDNum")]
        public string certIDNum { get; set; }
        [JsonProperty("certIssuerC")]
        public string certIssuerC { get; set; }
        [JsonProperty("certIssuerCn")]
        public string certIssuerCn { get; set; }
        [JsonProperty("certIssuerDn")]
        public string certIssuerDn { get; set; }
        [JsonProperty("certIssuerE")]
        public string certIssuerE { get; set; }
        [JsonProperty("certIssuerL")]
        public string certIssuerL { get; set; }
        [JsonProperty("certIssuerO")]
        public string certIssuerO { get; set; }
        [JsonProperty("certIssuerOu")]
        public string certIssuerOu { get; set; }
        [JsonProperty("certIssuerS")]
        public string certIssuerS { get; set; }
        [JsonProperty("certNotbefore")]
        public string certNotbefore { get; set; }
        [JsonProperty("certSCCode")]
        public string certSCCode { get; set; }
        [JsonProperty("certSerial")]
        public string certSerial { get; set; }
        [JsonProperty("certSignalg")]
        public string certSignalg { get; set; }
        [JsonProperty("certSubjectC")]
        public string certSubjectC { get; set; }
        [JsonProperty("certSubjectCn")]
        public string certSubjectCn { get; set; }
        [JsonProperty("certSubjectDn")]
        public string certSubjectDn { get; set; }
        [JsonProperty("certSubjectE")]
        public string certSubjectE { get; set; }
        [JsonProperty("certSubjectGn")]
        public string certSubjectGn { get; set; }
        [JsonProperty("certSubjectL")]
        public string certSubjectL { get; set; }
        [JsonProperty("certSubjectO")]
        public string certSubjectO { get; set; }
        [JsonProperty("certSubjectOu")]
        public string certSubjectOu { get; set; }
        [JsonProperty("certSubjectPh")]
        public string certSubjectPh { get; set; }
        [JsonProperty("certSubjectS")]
        public string certSubjectS { get; set; }
        [JsonProperty("certVersion")]
        public string certVersion { get; set; }
        /// <summary>
        /// Uses the same key name as Receiver.encPubKeyB64.
        /// </summary>
        [JsonProperty("encPubKeyB64")]
        public string encPubKeyB64 { get; set; }
        /// <summary>
        /// Whatever userInfo JSON follows stays a plain string after deserialisation and must be
        /// parsed separately.
        /// </summary>
        [JsonProperty("encryptCertBase64")]
        public string encryptCertBase64 { get; set; }
        /* json格式，组装证书人的身份信息 可变 */
        [JsonProperty("userInfo")]
        public string userInfo { get; set; }

    }
    /// <summary>
    /// Identity fields for a certificate holder. CertData.userInfo arrives as a JSON string, so it
    /// has to be parsed before fields like these can be read.
    /// </summary>
    public class userInfo
    {
        /// <summary>
        /// 身份证
        /// </summary>
        [JsonProperty("idNo")]
        public string idNo { get; set; }
        /// <summary>
        /// 登陆账户
        /// </summary>
        [JsonProperty("loginAccount")]
        public string loginAccount { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("name")]
        public string name { get; set; }
        /// <summary>
        /// 用户单位社会统一信用代码
        /// </summary>
        [JsonProperty("orgCertNo")]
        public string orgCertNo { get; set; }
        /// <summary>
        /// 用户单位机构代码
        /// </summary>
        [JsonProperty("orgId")]
        public string orgId { get; set; }
        /// <summary>
        /// 用户单位名称
        /// </summary>
        [JsonProperty("orgName")]
        public string orgName { get; set; }
        [JsonProperty("ouid")]
        public string ouid { get; set; }
    }
    /// <summary>
    /// Request body for building a digital envelope: a protocol version plus one Receiver per
    /// recipient, serialised under receiverList.
    /// </summary>
    public class EnBaseData
    {
        /// <summary>
        /// 当前传输协议的版本
        /// </summary>
        [JsonProperty("version")]
        public int version { get; set; }
        /// <summary>
        /// 接受方的类型
        /// </summary>
        [JsonProperty("receiverList")]
        public List<Receiver> Receivers { get; set; } = new List<Receiver>();
    }
    /// <summary>
    /// Identifies one recipient by provider, CA type and Base64 encryption public key.
    /// </summary>
    public class Receiver
    {
        //CA证书服务厂商，请选择智能密码钥匙提供商的名称
        [JsonProperty("providerName")]
        public string providerName { get; set; }
        [JsonProperty("CAType")]
        public string CAType { get; set; }
        [JsonProperty("encPubKeyB64")]
        public string encPubKeyB64 { get; set; }
    }
    /// <summary>
    /// Reply carrying the Base64 envelope. errorCode is a string here, unlike in InitRet and
    /// CertReqData.
    /// </summary>
    public class EnReqData
    {
        [JsonProperty("digitalEnvelopeB64")]
        public string digitalEnvelopeB64 { get; set; }
        [JsonProperty("errorCode")]
        public string errorCode { get; set; }
        [JsonProperty("errorMsg")]
        public string errorMsg { get; set; }
    }
}
