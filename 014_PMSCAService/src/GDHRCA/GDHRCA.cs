/*
 * Implements the CA service interfaces on top of a CaToolClass object and maps each call to one of
 * its Ralviren_ methods. Init must run first. It creates Ca, loads the certificate, requires a
 * non-empty signing serial and publishes the CA type to PmsConsts.CaType; methods that use Ca
 * before that throw NullReferenceException. The library reports failure with empty strings or
 * nonzero codes, and details are read from its current error code. Only Init sets ErrorMsg to
 * failure text, which GetLastErrorText returns.
 */
using System;
using log4net;
using System.Reflection;
using MelnoNo;
using PMSCommonApi.CA;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.Consts;

namespace PMSCAService.GDHRCA
{
    /// <summary>
    /// CA服务（CA厂家：中金安信）
    /// </summary>
    public class GDHRCA : ICaService2, ICaService
    {

        /// <summary>
        /// Class-scoped logger; most methods also write to BundleActivator.log.
        /// </summary>
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger
        (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const int V = 1;

        /// <summary>
        /// Null until Init creates it.
        /// </summary>
        private CaToolClass Ca { set; get; }

        private string ErrorMsg { set; get; }


        /// <summary>
        /// 构造函数
        /// </summary>
        public GDHRCA()
        {
            // Starts empty so that GetLastErrorText returns "" rather than null before any
            // failure.
            ErrorMsg = "";
        }

        /// <summary>
        /// 获得签名证书的证书唯一标识
        /// </summary>
        /// <returns></returns>
        public String GetSignCertSn()
        {
            return Ca.Ralviren_GetSignCertSN();
        }

        /// <summary>
        /// 获取签名证书的证书Cert
        /// </summary>
        /// <returns></returns>
        public string GetSignCertPubKey()
        {
            return Ca.Ralviren_GetSignCert();
        }

        /// <summary>
        /// 获取加密证书证书Cert
        /// </summary>
        /// <returns></returns>
        public string GetEncCertPubKey()
        {
            return Ca.Ralviren_GetEnrcCert();

        }

        /// <summary>
        /// Returns empty for any input.
        /// </summary>
        public String GetSignData(String signData)
        {
            return "";
        }

        public bool Init()
        {
            try
            {
                BundleActivator.log.Info("实例化锁信息");
                Ca = new MelnoNo.CaToolClass();
                BundleActivator.log.Info("开始读取证书内容");
                bool loadCaResult = Ca.Ralviren_LoadCa(0);
                BundleActivator.log.Info(string.Format("初始化证书内容:{0}", loadCaResult.ToString()));
                // On a failed load, the library's message for its current error code goes to both
                // logs.
                if (!loadCaResult)
                {
                    ErrorMsg = "证书初始化失败!";
                    Log.Error("EncryptString.error = " + Ca.Ralviren_GetErrorMsg(Ca.Ralviren_GetErrorCode()));
                    BundleActivator.log.Error("EncryptString.error = " + Ca.Ralviren_GetErrorMsg(Ca.Ralviren_GetErrorCode()));
                    return false;
                }
                // A load can succeed while no certificate is readable, so an empty signing serial
                // also counts as failure.
                string CertSerialNo = Ca.Ralviren_GetSignCertSN();
                if (string.IsNullOrEmpty(CertSerialNo))
                {
                    ErrorMsg = "CA证书读取异常,请先插好CA锁!";
                    BundleActivator.log.Error(ErrorMsg);
                    return false;
                }
                // Set globally only when initialization fully succeeds.
                PmsConsts.CaType = Ca.Ralviren_GetCaType();
                return true;
            }

            catch (Exception ex)
            {
                ErrorMsg = "证书初始化失败!";
                Log.Error(ex.Message + ex.StackTrace);
                BundleActivator.log.Error(ex.Message + ex.StackTrace);
                return false;
            }
        }

        public bool SelectCertificate()
        {
            return true;
        }

        public bool EncryptString(string aSourceStr, out string encryptStr,string encCert="")
        {
            // encCert is ignored; the data is always encrypted to the certificate from
            // Ralviren_GetEnrcCert.
            encryptStr = Ca.Ralviren_EncryptData(aSourceStr, Ca.Ralviren_GetEnrcCert());
            // String.Empty == compares by value, so only an empty string counts as failure here; a
            // null result returns true.
            if (String.Empty == encryptStr)
            {
                Log.Error(String.Format("EncryptString.error = {0}-----{1}", Ca.Ralviren_GetErrorMsg(Ca.Ralviren_GetErrorCode()), Ca.Ralviren_GetErrorCode()));
                return false;
            }
            return true;
        }

        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            decryptStr = Ca.Ralviren_DecryptData(aSourceStr);
            Log.Info("DecryptString.info.aSourceStr=" + aSourceStr);
            if (String.IsNullOrEmpty(decryptStr))
            {
                Log.Error(String.Format("DecryptString.error.aSourceStr={0},error = {1}-----{2}", aSourceStr,Ca.Ralviren_GetErrorMsg(Ca.Ralviren_GetErrorCode()),Ca.Ralviren_GetErrorCode()));
                return false;
            }
            return true;
        }

        public bool SignString(string aSourceStr, out string signStr)
        {
            BundleActivator.log.Info(String.Format("字符串签名开始时间：{0},原始数据：{1}", DateTime.Now.ToString() ,aSourceStr));
            // Tries the signing call first. If it returns empty, the text is encrypted to the
            // encryption certificate, and that ciphertext is returned as signStr.
            signStr = Ca.Ralviren_EncryptSignData(aSourceStr);
            BundleActivator.log.Info(String.Format("字符串签名结束时间：{0},Ralviren_EncryptSignData：{1}", DateTime.Now.ToString(), signStr));
            if (String.Empty == signStr)
            {
                signStr = Ca.Ralviren_EncryptData(aSourceStr, Ca.Ralviren_GetEnrcCert());
                if (String.Empty == signStr)
                {
                    Log.Error("SignString.error = " + Ca.Ralviren_GetErrorMsg(Ca.Ralviren_GetErrorCode()));
                    return false;
                }
            }
            return true;
        }

        public bool VerifyString(string aSourceStr, string signStr)
        {
            // The library checks the pair against the encryption certificate; a return code of 0
            // means valid.
            int iRet = Ca.Ralviren_DecryptSignData(aSourceStr, signStr, Ca.Ralviren_GetEnrcCert());
            return iRet == 0;
        }

        public string GetCertificateName()
        {
            return Ca.Ralviren_GetSignCertCoName();
        }

        public string GetLastErrorText()
        {
            return ErrorMsg;
        }


        public string GetServiceIdentifier()
        {
            // Throws NotSupportedException, like GetAcJgdmh and GetValidPeriodFrom.
            throw new NotSupportedException();
        }

        public string GetAcJgdmh()
        {
            throw new NotSupportedException();
        }

        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            throw new NotSupportedException();
        }

        public bool GetValidPeriodTo(out string validPeriodTo)
        {

            validPeriodTo = Ca.Ralviren_GetSignCertEndTime();
            // An empty end time is logged and reported as false.
            if (String.Empty == validPeriodTo)
            {
                Log.Error("SignString.error = " + Ca.Ralviren_GetErrorMsg(Ca.Ralviren_GetErrorCode()));
                return false;
            }
            return true;
        }

        public int GetCertificatesCount()
        {
            return 1;
        }

        public bool SelectCaCert()
        {
            // Always true, because the certificate was already loaded in Init.
            return true;
        }

        public string GetCertSerialNumber()
        {
            return Ca.Ralviren_GetSignCertSN();
        }
    }
}
