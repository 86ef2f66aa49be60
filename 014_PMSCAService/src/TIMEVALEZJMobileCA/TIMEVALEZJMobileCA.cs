/*
 * Implements ICaService through a PDF plug-in object whose methods exchange JSON strings. Init
 * reads appId and host from Config.ini in the application directory, initializes the plug-in, then
 * calls SelectCertificate. SelectCertificate caches the certificate list and the first
 * certificate's user info. EncryptString, GetValidPeriodTo and the name getters later read those
 * cached values. Encryption builds a digital envelope for the first certificate's encryption key,
 * and decryption decodes the plug-in's Base64 output to text. Signing and verifying only copy and
 * compare strings.
 */
using System;
using PMSCommonApi.CA;
using Newtonsoft.Json;
using PMSFramework.Utils;
using PMSFramework.Client;
using PlugInLib;

namespace PMSCAService.TIMEVALEZJMobileCA
{
    /// <summary>
    /// Shape of the JSON that TG_DecryptData returns; only outDataB64 is read.
    /// </summary>
    public class DecryptDataReq
    {
        [JsonProperty(PropertyName = "errorCode")]
        public string errorCode { get; set; }

        [JsonProperty(PropertyName = "errorMsg")]
        public string errorMsg { get; set; }

        [JsonProperty(PropertyName = "outDataB64")]
        public string outDataB64 { get; set; }

    }
    public class TIMEVALEZJMobileCA : ICaService
    {
        /// <summary>
        /// Created in Init. Every plug-in call goes through it, so it is null before Init.
        /// </summary>
        private PlugInLib.IPDF pdf { set; get; }


        private String ErrMsg { set; get; }
        private CertReqData certData { set; get; }
        private userInfo userInfoData { set; get; }



        public bool Init()
        {
            // Repeated Init calls skip the plug-in entirely once a certificate list and its user
            // info are cached.
            if (certData != null && userInfoData != null)
                return true;
            Ini cfgIni = new Ini(ServiceContract.drarolia.Public.AppHelper.AppDir + @"\Config.ini");
            var appId = cfgIni.ReadValue("appId", "TIMEVALEZJMobileCA");
            var host = cfgIni.ReadValue("host", "TIMEVALEZJMobileCA");
            pdf = new PlugInLib.PDF();
            InitCAReqData requestInfo = new InitCAReqData(host);
            requestInfo.CAType = 1;
            requestInfo.providerName = "招签宝";
            requestInfo.appId = appId;
            string initData = JsonConvert.SerializeObject(requestInfo);
            string jsonActionData = pdf.TG_InitCAPlugin(initData);
            BundleActivator.log.Info("初始化控件返回Json:" + jsonActionData);
            // The return value depends only on this errorCode. Whether SelectCertificate found a
            // certificate does not change it.
            InitRet result1 = JsonConvert.DeserializeObject<InitRet>(jsonActionData);
            SelectCertificate();

            return result1.errorCode == 0;
        }

        public string GetCertSerialNumber()
        {
            return "";
        }

        public bool SelectCertificate()
        {
            GetCaCert getCaCert = new GetCaCert();
            string json = JsonConvert.SerializeObject(getCaCert);
            string responseData = pdf.TG_GetCertList(json);
            BundleActivator.log.Info("获取签名和加密证书信息列表返回Json:" + responseData);
            certData = JsonConvert.DeserializeObject<CertReqData>(responseData);
            // An empty list returns false without touching userInfoData, so user info from an
            // earlier selection stays cached.
            if (certData.CertDataList.Count <= 0)
            {
                return false;
            }

            // userInfo arrives as a JSON string inside the list entry, so it is deserialized
            // separately. Only the first certificate is used.
            userInfoData = JsonConvert.DeserializeObject<userInfo>(certData.CertDataList[0].userInfo);

            // userInfoData is already set even when errorCode is nonzero.
            return certData.errorCode == 0;
        }

        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {

            // The plug-in takes its input as Base64.
            string sourceDataB64 = Base64Helper.EncodeBase64(aSourceStr);
            EnBaseData reqJsonDic = new EnBaseData();
            reqJsonDic.version = 6;
            // The envelope has one receiver: the first cached certificate's encryption key.
            // encCert is ignored.
            reqJsonDic.Receivers.Add(new Receiver()
            {
                CAType = "1",
                providerName = "招签宝",
                encPubKeyB64 = certData.CertDataList[0].encPubKeyB64
            });
            var reqJson = JsonConvert.SerializeObject(reqJsonDic);
            BundleActivator.log.Info("加密请求参数:Json:" + reqJson);
            string jsonActionData = pdf.TG_EncryptData(sourceDataB64, reqJson);
            BundleActivator.log.Info("加密返回Json:" + jsonActionData);
            EnReqData responseData = JsonConvert.DeserializeObject<EnReqData>(jsonActionData);

            encryptStr = responseData.digitalEnvelopeB64;
            return !string.IsNullOrEmpty(encryptStr);
        }

        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            string iDecResponseString = "";
            try
            {
                // Any failure in the call, the parsing or the decoding is logged and turns into an
                // empty result and false.
                iDecResponseString = pdf.TG_DecryptData(aSourceStr, "");
                DecryptDataReq decResponseObj = JsonConvert.DeserializeObject<DecryptDataReq>(iDecResponseString);
                decryptStr = Base64Helper.DecodeBase64(decResponseObj.outDataB64);
            }
            catch (Exception ex)
            {
                BundleActivator.log.Error(ex);
                decryptStr = "";
            }
            return decryptStr.Length > 0;
        }

        public bool SignString(string aSourceStr, out string signStr)
        {

            // No cryptography is involved: the signature is the text itself, so VerifyString
            // succeeds only when both strings are exactly equal.
            signStr = aSourceStr;
            return signStr.Length > 0;
        }

        public bool VerifyString(string aSourceStr, string signStr)
        {
            return string.Equals(aSourceStr, signStr);
        }

        public string GetCertificateName()
        {
            // Null-conditional, so this is null when no user info is cached.
            return userInfoData?.orgName;
        }

        public string GetLastErrorText()
        {
            return ErrMsg;
        }


        public string GetServiceIdentifier()
        {
            throw new NotSupportedException();
        }

        public string GetAcJgdmh()
        {
            return userInfoData?.orgCertNo;
        }

        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            throw new NotSupportedException();
        }

        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            // Reads the first cached certificate, so SelectCertificate must have found at least
            // one.
            validPeriodTo = certData.CertDataList[0].certAfter;
            return true;
        }

        public int GetCertificatesCount()
        {
            throw new NotSupportedException();
        }

        public bool SelectCaCert()
        {

            // Succeeds only after SelectCertificate has cached user info; this method makes no
            // plug-in call of its own.
            if (userInfoData == null)
                return false;
            else
                return true;
        }
    }
}
