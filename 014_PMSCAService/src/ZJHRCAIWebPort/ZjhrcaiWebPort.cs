/*
 * Implements the certificate service by handing each operation to a local HTTP endpoint. Each call
 * builds a JSON body whose body.qrinfo.qrcodetype names the operation, posts it through PostMsg
 * and reads the answer from the parsed reply. Success is recognised either by the reply echoing
 * platformcode "107" under body.qrinfo or by body.qrstatus being "1". PostUrl is shared static
 * state that Init, or the identical Inits, may replace from the iweburl and iwebnetport app
 * settings, so Init should run before the other calls. Network failures surface as an empty reply,
 * which JObject.Parse rejects with an exception that only the initialisation methods catch.
 */
using System;
using Newtonsoft.Json.Linq;
using PMSCommonApi.CA;
using ServiceContract.drarolia.Const;
using ServiceContract.drarolia.Consts;
using log4net;
using System.Net;
using System.IO;
using System.Text;
using System.Configuration;

namespace PMSCAService.ZJHRCAIWebPort
{
    class ZjhrcaiWebPort : ICaService2, ICaService3
    {
        public static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        private const int V = 1;


        /// <summary>
        /// Default endpoint. Init or Inits overwrite it process-wide when both app settings are
        /// present.
        /// </summary>
        public static string PostUrl = "https://iweb.example:21345"; //IWeb端口
        /// <summary>
        /// Posts data as JSON and returns the response body read as UTF-8. Any failure, including a
        /// timeout, is logged and returned as the empty string, the same value an empty body gives.
        /// </summary>
        public static string PostMsg(string url, byte[] data)
        {
            try
            {
                HttpWebRequest request;
                request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                // The value is in milliseconds, so a request waits about three seconds.
                request.Timeout = 3000;
                Stream newStream = request.GetRequestStream();
                newStream.Write(data, 0, data.Length);
                newStream.Close();
                HttpWebResponse hwr = (HttpWebResponse)request.GetResponse();
                StreamReader myStreamReader = new StreamReader(hwr.GetResponseStream(), Encoding.UTF8);
                string msg = myStreamReader.ReadToEnd();
                if (String.IsNullOrEmpty(msg))
                    return "";
                return msg;
            }
            catch (Exception ex)
            {
                Log.Error($"{ex}");
                return "";
            }
        }

        /// <summary>
        /// 数据接受方私钥解密
        /// </summary>
        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            decryptStr = "";
            var encrypt = aSourceStr;
            var data = "{\"body\":{\"qrinfo\":{ \"decryptobjects\":[{ \"encryed\": \"" + encrypt
                                              + "\" }],\"qrcodetype\":\"Decrypt\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            var coditions = JArray.Parse((jsonRoot["body"]["qrinfo"]["decryptobjects"]).ToString());
            string org = "";
            // Each pass overwrites org, so when several objects come back only the last one's
            // value is kept. An empty array leaves the result empty, and the method then returns
            // false.
            foreach (var codition in coditions)
            {
                org = codition["org"].ToString();
            }
            decryptStr = org;

            if (string.Empty != decryptStr)
                return true;

            Log.Error("DecryptString.error.aSourceStr=" + aSourceStr + ",error = " + decryptStr);
            return false;
        }

        /// <summary>
        /// 数据提供方私钥用接收方公钥加密
        /// </summary>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "", string catype = "")
        {
            encryptStr = "";
            var encrypt = aSourceStr;
            var data = "{\"body\":{\"qrinfo\":{ 'ext': { \"CertPath\": \"\" },\"decryptobjects\":[{ \"org\": \"" + encrypt
                                              + "\" }],\"qrcodetype\":\"Encrypt\",\"platformcode\":\"107\"}}}";
            Log.Info($"Url：{PostUrl},Data：{data}");
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            Log.Info($"req：{req}");
            var jsonRoot = (JObject)JObject.Parse(req);
            var coditions = JArray.Parse((jsonRoot["body"]["qrinfo"]["decryptobjects"]).ToString());
            string org = "";
            // As in DecryptString, the last returned object supplies the result, and an empty
            // result logs the whole reply.
            foreach (var codition in coditions)
            {
                encryptStr = codition["encryed"].ToString();
            }

            if (string.Empty != encryptStr)
                return true;

            Log.Error("EncryptString.error = " + req);
            return false;
        }

        /// <summary>
        /// Forwards to the four-argument overload with catype set to the empty string.
        /// </summary>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            return EncryptString(aSourceStr, out encryptStr, encCert, "");
        }

        public string GetAcJgdmh()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Asks for the signing certificate's common name and returns certobject.cn. Returns the
        /// empty string when platformcode is not echoed.
        /// </summary>
        public string GetCertificateName()
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"ClientSignCertCN\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                var cert = jsonRoot["body"]["qrinfo"]["certobject"]["cn"];
                return cert.ToString();
            }

            return "";
        }

        public int GetCertificatesCount()
        {
            return V;
        }
        //获取签名证书的序列号
        public string GetCertSerialNumber()
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"ClientSignCertSN\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                var cert = jsonRoot["body"]["qrinfo"]["certobject"]["sn"];
                return cert.ToString();
            }

            return "";
        }

        /// <summary>
        /// Returns certobject.decryptcert as the encryption certificate's public key. Returns empty
        /// when the reply lacks the platformcode echo.
        /// </summary>
        public string GetEncCertPubKey()
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"EncCert\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            string sn = "";
            if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                sn = jsonRoot["body"]["qrinfo"]["certobject"]["decryptcert"].ToString();
            }
            else
            {
                sn = "";
            }
            return sn;
        }

        /// <summary>
        /// Fixed text, returned whatever the last failure was.
        /// </summary>
        public string GetLastErrorText()
        {
            return "初始化CA失败！";
        }

        /// <summary>
        /// Returns the empty string rather than throwing, unlike GetAcJgdmh and GetValidPeriodFrom.
        /// </summary>
        public string GetServiceIdentifier()
        {
            return "";
        }

        /// <summary>
        /// Returns certobject.signcert. VerifyString calls this to attach the certificate to each
        /// verification request.
        /// </summary>
        public string GetSignCertPubKey()
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"SignCert\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                var cert = jsonRoot["body"]["qrinfo"]["certobject"]["signcert"];
                return cert.ToString();
            }

            return "";
        }

        public string GetSignCertSn()
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"ClientSignCertSN\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                var cert = jsonRoot["body"]["qrinfo"]["certobject"]["sn"];
                return cert.ToString();
            }

            return "";
        }

        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Reads the end date from certobject.yxq. A reply without the platformcode echo gives
        /// false and an empty string.
        /// </summary>
        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"CertYouXiaoQi\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                var cert = jsonRoot["body"]["qrinfo"]["certobject"]["yxq"];
                validPeriodTo = cert.ToString();
                return true;
            }
            else
            {
                validPeriodTo = "";
                return false;

            }

        }

        /// <summary>
        /// Points PostUrl at the configured endpoint, probes it with a CAType request and then runs
        /// CAInit. PmsConsts.CaType is set only when both succeed.
        /// </summary>
        public bool Init()
        {
            try
            {
                //设置iweb对应端口
                string strurl = ConfigurationManager.AppSettings["iweburl"];
                string strport = ConfigurationManager.AppSettings["iwebnetport"];
                // Both settings are required, and with only one set the previous PostUrl stays.
                // For example, settings "A" and "8080" give "A:8080".
                if (!string.IsNullOrEmpty(strurl) && !string.IsNullOrEmpty(strport))
                {
                    PostUrl = strurl + ":" + strport;
                }
                var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"CAType\",\"platformcode\":\"107\"}}}";
                var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
                var jsonRoot = (JObject) JObject.Parse(req);
                // The echoed platformcode shows the endpoint answered in this protocol. Any other
                // value returns false without running CAInit.
                if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
                {
                    if (CAInit())
                    {
                        PmsConsts.CaType = (int)CaTypeList.ZJHRCAIWEB;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Parse failures from an empty or malformed reply land here and become false,
                // including those raised inside CAInit.
                Log.Error(string.Format("证书初始化失败！原因：{0}", ex));
                return false;
            }
        }


        /// <summary>
        /// Sends CAInit and succeeds only when body.qrstatus equals "1". That field sits beside
        /// qrinfo rather than inside it.
        /// </summary>
        private bool CAInit()
        {
            var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"CAInit\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            if (jsonRoot["body"]["qrstatus"].ToString().Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Runs the same steps as Init, with the same effects on PostUrl and PmsConsts.CaType.
        /// </summary>
        public bool Inits()
        {
            try
            {
                //设置iweb对应端口
                string strurl = ConfigurationManager.AppSettings["iweburl"];
                string strport = ConfigurationManager.AppSettings["iwebnetport"];
                if (!string.IsNullOrEmpty(strurl) && !string.IsNullOrEmpty(strport))
                {
                    PostUrl = strurl + ":" + strport;
                }
                var data = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"CAType\",\"platformcode\":\"107\"}}}";
                var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
                var jsonRoot = (JObject)JObject.Parse(req);
                if (jsonRoot["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
                {
                    if (CAInit())
                    {
                        PmsConsts.CaType = (int)CaTypeList.ZJHRCAIWEB;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("证书初始化失败！原因：{0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Both selection methods return true without contacting the endpoint.
        /// </summary>
        public bool SelectCaCert()
        {
            return true;
        }

        public bool SelectCertificate()
        {
            return true;
        }

        /// <summary>
        /// 数据提供方私钥签名
        /// </summary>
        public bool SignString(string aSourceStr, out string signStr)
        {
            signStr = "";
            var encrypt = aSourceStr;
            var data = "{\"body\":{\"qrinfo\":{\"signatureobjects\":[{ \"org\": \"" + encrypt
                                              + "\" }],\"qrcodetype\":\"SignData\",\"platformcode\":\"107\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));
            var jsonRoot = (JObject)JObject.Parse(req);
            var coditions = JArray.Parse((jsonRoot["body"]["qrinfo"]["signatureobjects"]).ToString());
            foreach (var codition in coditions)
            {
                signStr = codition["signed"].ToString();
            }

            if (string.Empty != signStr)
                return true;

            Log.Error("SignString.error = " + req);
            return false;
        }

        /// <summary>
        /// 数据提供方私钥签名验名
        /// </summary>
        public bool VerifyString(string aSourceStr, string signStr)
        {
            var encrypt = aSourceStr;
            var sign = signStr;
            var cert = GetSignCertPubKey();
            // Unlike the other requests, this body carries no platformcode, and the result is read
            // from body.qrstatus instead of the echo.
            var data = "{\"body\":{\"qrinfo\":{\"signatureobjects\":[{ \"org\": \"" + encrypt
                                              + "\",\"signed\": \"" + sign + "\",\"cert\": \"" + cert + "\" }],\"qrcodetype\":\"VerifyData\"}}}";
            var req = PostMsg(PostUrl, System.Text.Encoding.UTF8.GetBytes(data));

            var jsonRoot = (JObject)JObject.Parse(req);
            var coditions = JArray.Parse((jsonRoot["body"]["qrinfo"]["signatureobjects"]).ToString());
            string org = "";
            // The desc of the last returned object is kept only for the failure log.
            foreach (var codition in coditions)
            {
                org = codition["desc"].ToString();
            }

            var status = jsonRoot["body"]["qrstatus"];
            // Because of the null check, a reply without qrstatus counts as failure instead of
            // throwing.
            if (status != null && status.ToString().Equals("1"))
                return true;

            Log.Error("VerifyString.error.aSourceStr=" + aSourceStr + ",error = " + org);
            return false;
        }
    }
}
