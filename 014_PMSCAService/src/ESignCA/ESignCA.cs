/*
 * Implements the CA service interfaces by sending each operation as a JSON POST to a local signing
 * agent at postURL. Each request wraps a function name and a JSON-serialized param string in an
 * envelope that carries serverNameString in braces. The agent replies with a GetResponseData whose
 * errorCode is checked and whose result string, for selection, signing and verifying, holds
 * further JSON that is deserialized again. SelectCaCert must succeed before signing, verifying or
 * reading certificate details, because it fills the private certificate fields that those methods
 * and the default encryption target read. ESignHttpHelper performs the HTTP POST and hands back
 * the response body as text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PMSFramework.Client;
using PMSCAService.TIMEVALEZJMobileCA;
using PMSCommonApi.CA;
using System;
using System.Text;
using System.Net;
using ServiceContract.drarolia.Public;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using log4net;
using static PMSCAService.ESignCA.ESignRequestData;



namespace PMSCAService.ESignCA
{
    /// <summary>
    /// Each instance caches one selected certificate. Every field below starts empty and only
    /// SelectCaCert fills it, so the getters return empty strings until that call succeeds.
    /// </summary>
    class ESignCA : ICaService2, ICaService, ICaService3
    {
        /// <summary>
        /// Every request in this class, including Init and SelectCaCert, goes through this one
        /// helper.
        /// </summary>
        ESignHttpHelper eSignHttpHelper = new ESignHttpHelper();
        /// <summary>
        /// Public and mutable, so a caller can point requests at another endpoint before the first
        /// call.
        /// </summary>
        public string postURL = "https://localhost:7688/TGCtrlApi";
        /// <summary>
        /// Wrapped in braces when placed in serverName. SelectCaCert sends its own literal request
        /// and does not read this field, so changing it does not affect certificate selection.
        /// </summary>
        public string serverNameString = "0DADE507-64D6-4306-956A-2ED144FF0ED1";
        private string certSerial = string.Empty;     //证书序列号
        private string certBase64 = string.Empty;     //证书Base64
        private string certSubjectCn = string.Empty;  //使用者名称
        private string certIssuerDn = string.Empty;   //颁发者名称                                            
        private string encryptCertBase64 = string.Empty; //加密证书Base64
        /// <summary>
        /// Validity end text exactly as the agent returns it; GetValidPeriodTo treats an empty
        /// value as not loaded.
        /// </summary>
        private string certAfter = string.Empty;  //证书结束时间

        /// <summary>
        /// 初始化证书
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Checks that the agent answers, using GetVersionInfo with an empty param object.
            GetRequestData getRequestString = new GetRequestData
            {
                serverName = "{" + serverNameString + "}",
                funcName = "GetVersionInfo",
                param = "{}"
            };
            //将对象转成json格式字符串
            string jSonString = JsonConvert.SerializeObject(getRequestString);
            string postResult = eSignHttpHelper.getPostUrl(postURL, jSonString);
            // Init has no try block. An empty response makes JObject.Parse throw, and a missing
            // errorMsg key makes the indexer return null so ToString throws.
            JObject o = JObject.Parse(postResult);
            // Success depends only on errorMsg matching the agent's success text; errorCode is not
            // read here.
            if(o["errorMsg"].ToString().Equals("成功"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the agent to select a certificate and caches its serial, subject, issuer, validity
        /// end and both Base64 certificates. Returns false on an agent error, an empty result, a
        /// null payload or any exception inside the try.
        /// </summary>
        public bool SelectCaCert()
        {
            // Prebuilt request: param is a JSON string whose filterCondition is itself a JSON
            // string, which is why each level of nesting doubles the escaping.
            string jSonString1 = "{\"funcName\":\"selectCert\",\"param\":\"{\\\"filterCondition\\\":\\\"{\\\\\\\"checkOwner\\\\\\\":{\\\\\\\"serverType\\\\\\\":\\\\\\\"Agent\\\\\\\",\\\\\\\"ip\\\\\\\":\\\\\\\"tsign.tseal.cn\\\\\\\",\\\\\\\"port\\\\\\\":9999}}\\\"}\",\"serverName\":\"{0DADE507-64D6-4306-956A-2ED144FF0ED1}\"}";
            // The POST sits outside the try, so a network failure reaches the caller as an
            // exception instead of a false return.
            string postResult = eSignHttpHelper.getPostUrl(postURL, jSonString1);
            try
            {
                GetResponseData response = new GetResponseData();
                response = JsonConvert.DeserializeObject<GetResponseData>(postResult);
                // A nonzero errorCode or an empty result stops here before any field changes, so
                // an earlier successful selection stays cached.
                if (response.errorCode != 0 || string.IsNullOrEmpty(response.result))
                {
                    return false;
                }
                GetselectCertDataInfo result = new GetselectCertDataInfo();
                // result carries the certificate as a second JSON document. A literal JSON null
                // deserializes to null, which the else branch reports as empty data.
                result = JsonConvert.DeserializeObject<GetselectCertDataInfo>(response.result);
                BundleActivator.log.Info("获取锁信息接口返回成功！");
                if (result != null)
                {
                    certSerial = result.certSerial;
                    certSubjectCn = result.certSubjectCn;
                    certIssuerDn = result.certIssuerDn;
                    certAfter = result.certAfter;
                    certBase64 = result.certBase64;
                    encryptCertBase64 = result.encryptCertBase64;
                    return true;
                }
                else
                {
                    BundleActivator.log.Info("获取锁信息接口返回数据为空！");
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                BundleActivator.log.Info(string.Format("E签宝接口请求出现异常：{0}", ex));
                return false;
            }
        }

        /// <summary>
        /// 选择证书
        /// </summary>
        /// <returns></returns>
        public bool SelectCertificate()
        {
           
            // Always true; the agent request that actually selects a certificate is SelectCaCert.
            return true;
        }

        /// <summary>
        /// 按加密证书公钥进行原文加密
        /// </summary>
        /// <param name="aSourceStr">aSourceStr</param>
        /// <param name="encryptStr">encryptStr </param> 
        /// <param name="encCert">对端加密证书</param>
        /// <returns></returns>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            // Forwards with an empty catype; the four-argument overload does not read catype.
            return EncryptString(aSourceStr, out encryptStr, encCert, "");
        }

        /// <summary>
        /// Base64-encodes the text and asks the agent to encrypt it with encCert. When encCert is
        /// empty, the cached encryption certificate from SelectCaCert is used instead. The agent's
        /// result string is returned unchanged as the ciphertext.
        /// </summary>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "", string catype = "")
        {
            string shuju = aSourceStr;
            //进行Base64编码
            string shujubase64Str = Base64Helper.EncodeBase64(shuju);
            //获取加密证书
            GetRequestEncryptData getRequestEncryptData = new GetRequestEncryptData
            {
                certB64 = string.IsNullOrEmpty(encCert) ? encryptCertBase64 : encCert,
                plainTextB64 = shujubase64Str
            };
            // Serialized on its own so that param travels as a JSON string inside the outer
            // envelope, the shape every agent call here uses.
            String getRequestEncryptDataJson = JsonConvert.SerializeObject(getRequestEncryptData);
            GetRequestData getRequestString = new GetRequestData
            {
                serverName = "{" + serverNameString + "}",
                funcName = "PubKeyEncrypt",
                param = getRequestEncryptDataJson
            };
            //将对象转成json格式字符串
            string jSonString = JsonConvert.SerializeObject(getRequestString);
            string postResult = eSignHttpHelper.getPostUrl(postURL, jSonString);
            GetResponseData result = JsonConvert.DeserializeObject<GetResponseData>(postResult);
            // Only errorCode decides the outcome. A response with errorCode 0 and an empty result
            // still returns true with an empty ciphertext.
            if (result.errorCode != 0)
            {
                encryptStr = "";
                return false;                
            }
            else
            {
                string passWordBase64 = result.result;
                encryptStr = passWordBase64;
                return true;
            }
        }

        /// <summary>
        /// Inverse of EncryptString. Sends the ciphertext unchanged to PriKeyDecrypt; no
        /// certificate is passed, because the agent decrypts with its own private key.
        /// </summary>
        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            string passWord = aSourceStr;
            GetRequestDecryptData getRequestDecryptData = new GetRequestDecryptData
            {
                cipherTextB64 = passWord
            };
            String GetRequestDecryptDataJson = JsonConvert.SerializeObject(getRequestDecryptData);
            GetRequestData getRequestString = new GetRequestData
            {
                serverName = "{" + serverNameString + "}",
                funcName = "PriKeyDecrypt",
                param = GetRequestDecryptDataJson
            };
            //将对象转成json格式字符串
            string jSonString = JsonConvert.SerializeObject(getRequestString);
            string postResult = eSignHttpHelper.getPostUrl(postURL, jSonString);
            GetResponseData result = JsonConvert.DeserializeObject<GetResponseData>(postResult);
            if (result.errorCode != 0)
            {
                decryptStr = "";
                return false;
            }
            else
            {
                // Reverses the Base64 step that EncryptString applied before encryption, so the
                // caller gets back the original text.
                string passWordBase64 = Base64Helper.DecodeBase64(result.result);
                decryptStr = passWordBase64;
                return true;
            }
        }

        /// <summary>
        /// Signs the UTF-8 bytes of the text with the certificate named by the cached serial, so
        /// SelectCaCert must have succeeded first. Example: "ab" gives bytes 0x61 0x62, and
        /// originalB64 is "YWI=".
        /// </summary>
        public bool SignString(string aSourceStr, out string signStr)
        {
            string jmResultBase64 = aSourceStr;
            byte[] jmResultData = System.Text.Encoding.UTF8.GetBytes(jmResultBase64);
            string BasejmResultData = Convert.ToBase64String(jmResultData);
            // VerifyString sends the same signType and the same empty hashOid.
            GetRequestSignInfoData getRequestSignData = new GetRequestSignInfoData
            {
                certSN = this.certSerial,
                originalB64 = BasejmResultData,
                signType = "65536",
                hashOid = ""
            };
            String getRequestSignJsonString = JsonConvert.SerializeObject(getRequestSignData);
            GetRequestData getRequestString = new GetRequestData
            {
                serverName = "{" + serverNameString + "}",
                funcName = "SignData",
                param = getRequestSignJsonString
            };
            //将对象转成json格式字符串
            string jSonString = JsonConvert.SerializeObject(getRequestString);
            string postResult = eSignHttpHelper.getPostUrl(postURL, jSonString);
            GetResponseData resultSignInfo = JsonConvert.DeserializeObject<GetResponseData>(postResult);
            // A null response, a nonzero errorCode or an empty result all give false with an empty
            // signature.
            if (resultSignInfo == null || resultSignInfo.errorCode != 0 || string.IsNullOrEmpty(resultSignInfo.result))
            {
                signStr = "";
                return false;
            }
            // result is another JSON object; only its signValueB64 is handed back.
            GetReponSignInfoData getResultSignInfoDataResult = JsonConvert.DeserializeObject<GetReponSignInfoData>(resultSignInfo.result);
            string strResultMacByBase64String = getResultSignInfoDataResult.signValueB64;
            signStr = strResultMacByBase64String;
            return true;
        }

        /// <summary>
        /// Encodes the text exactly as SignString does and asks the agent to check signStr against
        /// the cached signing certificate. The outer errorCode only shows that the call ran. The
        /// verdict is the inner errorCode string, which must equal "0".
        /// </summary>
        public bool VerifyString(string aSourceStr, string signStr)
        {
            string jmResultBase64 = aSourceStr;
            string strResultMacByBase64String = signStr;
            byte[] jmResultData = System.Text.Encoding.UTF8.GetBytes(jmResultBase64);
            string BasejmResultData = Convert.ToBase64String(jmResultData);
            GetRequestVerifySignDataInfo getRequestVerifySignData = new GetRequestVerifySignDataInfo
            {
                signCertB64 = certBase64,
                signType = "65536",
                originalB64 = BasejmResultData,
                signValueB64 = strResultMacByBase64String,
                hashOid = ""
            };
            String getRequestVerifyJsonString = JsonConvert.SerializeObject(getRequestVerifySignData);
            GetRequestData getRequestString = new GetRequestData
            {
                serverName = "{" + serverNameString + "}",
                funcName = "VerifyData",
                param = getRequestVerifyJsonString
            };
            string verifyJSonString = JsonConvert.SerializeObject(getRequestString);
            string verifyPostResult = eSignHttpHelper.getPostUrl(postURL, verifyJSonString);
            GetResponseData verifyResult = JsonConvert.DeserializeObject<GetResponseData>(verifyPostResult);
            if (verifyResult == null || verifyResult.errorCode != 0 || string.IsNullOrEmpty(verifyResult.result))
            {
                return false;
            }
            // If the inner object has no errorCode, strReturnCode is null and the Equals call
            // below throws.
            GetResponVerifySignDataInfo verifySignDataInfoResult = JsonConvert.DeserializeObject<GetResponVerifySignDataInfo>(verifyResult.result);
            string strReturnCode = verifySignDataInfoResult.errorCode;
            if (strReturnCode.Equals("0"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string GetCertificateName()
        {
            // Empty until SelectCaCert has succeeded.
            return this.certSubjectCn;
        }

        public string GetLastErrorText()
        {
            // This class records no error text, so this is always empty.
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
            // Reports success with an empty start date, because only the end date is cached.
            validPeriodFrom = "";
            return true;
        }

        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            // Empty means SelectCaCert has not filled the field, or the agent sent no end date.
            if (string.IsNullOrEmpty(certAfter))
            {
                validPeriodTo = "";
                return false;
            }
            else
            {
                validPeriodTo = certAfter;
                return true;
            }
        }

        public int GetCertificatesCount()
        {
            // Fixed at one, since only a single selected certificate is cached.
            return 1;
        }


        public string GetCertSerialNumber()
        {
            return certSerial;
        }

        /// <summary>
        /// 获得签名证书的唯一标识
        /// </summary>
        /// <returns></returns>
        public string GetSignCertSn()
        {
            // Returns empty; the cached serial is exposed through GetCertSerialNumber.
            return "";
        }

        /// <summary>
        /// 获得签名证书的公钥证书，Base64格式的证书字符串
        /// </summary>
        /// <returns></returns>
        public string GetSignCertPubKey()
        {
            return certBase64;
        }

        /// <summary>
        /// 获得加密证书的公钥证书，Base64格式的证书字符串
        /// </summary>
        /// <returns></returns>
        public string GetEncCertPubKey()
        {
            return encryptCertBase64;
        }

        /// <summary>
        /// Always true and makes no request, unlike Init, which contacts the agent.
        /// </summary>
        public Boolean Inits()
        {
            return true;
        }
    }

    //http相关
    public class ESignHttpHelper
    {
        /// <param name="url">接口请求的url</param>
        /// <param name="requestString">请求的参数</param>
        /// <returns></returns>
        public string getPostUrl(string url, string requestString)
        {
            // Sends requestString as a UTF-8 JSON POST body and returns the whole response body,
            // or "" when it is empty. Nothing is caught here, so HTTP errors and timeouts reach
            // callers as WebException from GetResponse.
            string requestUrl = url;
            string responseString = string.Empty;

            //发送的二进制数据
            byte[] b = System.Text.UTF8Encoding.UTF8.GetBytes(requestString);

            //指定Framework使用的安全策略    
           System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
            System.Net.HttpWebRequest request = System.Net.WebRequest.Create(requestUrl) as System.Net.HttpWebRequest;
            // 30000 ms, so each call waits at most 30 seconds.
            request.Timeout = 30000;
            request.Method = "POST";
            // Set from the UTF-8 byte count. This matches what StreamWriter writes, because its
            // default encoding is UTF-8 without a byte order mark.
            request.ContentLength = b.Length;
            request.ContentType = "application/json";
            // Each call opens its own connection instead of reusing one.
            request.KeepAlive = false;
            // Disposing the writer flushes the body and closes the request stream, which must
            // happen before GetResponse is called.
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
            {
                writer.Write(requestString);
            }
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                using (Stream reader = response.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(reader);
                    string content = sr.ReadToEnd();
                    responseString = content;
                }
            }
            if (!string.IsNullOrEmpty(responseString))
            {
                return responseString;
            }
            return "";
        }
    }
}
