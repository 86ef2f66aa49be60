/*
 * Provides the certificate service for one CA type by routing each operation either to a CATool
 * instance or to a mobile CA helper, chosen on every call from the static IsMobileCa flag. Init
 * must run first. In the non-mobile branch it creates the CATool, registers the license, opens the
 * client certificate and checks that a signing-certificate serial number can be read. Only then
 * does it record this CA type in PmsConsts.CaType. The other non-mobile paths call through the Ca
 * property that Init assigns, and failures are reported through return values, the log and the
 * ErrorMsg text that GetLastErrorText returns.
 */
using System;
using System.IO;
using log4net;
using PMSCommonApi;
using PMSCommonApi.CA;
using PMSFramework.Common;
using ServiceContract.drarolia.Const;
using ServiceContract.drarolia.Consts;
using XSCAToolLib;

namespace PMSCAService.DORTAZO
{
    public class Dortazo : ICaService2
    {
        public static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passed to CATool.AddLicense in Init before the client certificate is opened.
        /// </summary>
        private const string License = "YOUR_XSCATOOL_LICENSE";

        private const int V = 1;

        /// <summary>
        /// Assigned only by the non-mobile branch of Init, and every non-mobile path below calls
        /// through it, so those calls depend on Init having run first.
        /// </summary>
        private CATool Ca { set; get; }

        /// <summary>
        /// Set only by Init when it fails. It starts empty, so GetLastErrorText returns an empty
        /// string until an Init failure.
        /// </summary>
        private String ErrorMsg { get; set; }

        public Dortazo()
        {
            ErrorMsg = "";
        }


        /// <summary>
        /// Returns the signing certificate's serial number. GetCertSerialNumber below makes exactly
        /// the same calls and returns the same value.
        /// </summary>
        public string GetSignCertSn()
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSClientSignCertSN();
            else
                return mobileca.PublicMobileCAHelper.MobileCaHelper.GetSignCert();
        }

        public string GetCertSerialNumber()
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSClientSignCertSN();
            else
                return mobileca.PublicMobileCAHelper.MobileCaHelper.GetSignCert();
        }

        public string GetSignCertPubKey()
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSSignCert();
            else
                return mobileca.PublicMobileCAHelper.MobileCaHelper.GetSignCertPublicKey();
        }

        public string GetEncCertPubKey()
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSEncCert();
            else
                return mobileca.PublicMobileCAHelper.MobileCaHelper.GetEncCertPublicKey();
        }

        /// <summary>
        /// Signs with the client's own signing certificate, fetched again on each call. In mobile
        /// mode no signing is done and the empty string is returned.
        /// </summary>
        public string GetSignData(string signData)
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSSignData(signData, Ca.ESSSignCert(), (int)InputType.IN_STR, 1);
            else
                return "";
        }

        /// <summary>
        /// Prepares the selected backend and reports whether it is usable. In the non-mobile branch
        /// a false result leaves ErrorMsg set for GetLastErrorText.
        /// </summary>
        public bool Init()
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
            {
                try
                {
                    Ca = new CAToolClass();
                    Ca.AddLicense(License);
                    // Opening the client certificate must succeed before any serial number or key
                    // can be read. On failure the library's own error text goes to the log.
                    bool initialFlag = Ca.ESSInitClientCert();
                    if (!initialFlag)
                    {
                        ErrorMsg = "证书初始化失败!";
                        Log.Error("EncryptString.error = " + Ca.GetErrorInfo());
                        return false;
                    }

                    // An empty serial number is taken to mean no key is plugged in, so Init fails
                    // with the insert-key message even though the certificate opened.
                    string errorInfo = Ca.ESSClientSignCertSN();
                    if (string.IsNullOrEmpty(errorInfo))
                    {
                        ErrorMsg = "CA证书读取异常,请先插好CA锁!";
                        return false;
                    }

                    // Recorded only after both checks pass, so a failed Init leaves whatever CA
                    // type was already stored.
                    PmsConsts.CaType = (int)CaTypeList.DORTAZO;
                    return true;
                }
                catch (Exception e)
                {
                    // Any exception from creating or using CATool becomes the same failure message
                    // and a false result, with the stack trace logged.
                    ErrorMsg = "证书初始化失败!";
                    Log.Error(e.Message + e.StackTrace);
                    return false;
                }
            }
            else
            {
                // The mobile CA is initialised from a folder under TbPath. This branch neither
                // sets ErrorMsg nor updates PmsConsts.CaType.
                var mobileCaDirPath = Path.Combine(ConstantsDefinedHelper.TbPath,
                  mobileca.PublicMobileCAHelper.PublicStaticParameter.MobileCaDirName);
                return mobileca.PublicMobileCAHelper.MobileCaHelper.InitCert(mobileCaDirPath);
            }



        }

        public bool SelectCertificate()
        {
            return true;
        }

        /// <summary>
        /// Builds an envelope for encCert, or for the client's own encryption certificate when
        /// encCert is empty. Success is judged by the result differing from the empty string.
        /// </summary>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
            {
                if (string.IsNullOrEmpty(encCert))
                {
                    encCert = Ca.ESSEncCert();
                }
                encryptStr = Ca.ESSEnvelopEncData(aSourceStr, encCert, (int)InputType.IN_STR);
                if (string.Empty != encryptStr)
                    return true;

                Log.Error("EncryptString.error = " + Ca.GetErrorInfo());
                return false;
            }
            else
            {
                encryptStr = mobileca.PublicMobileCAHelper.MobileCaHelper.EncryptString(aSourceStr);
                if (string.IsNullOrEmpty(encryptStr))
                    return false;
                return true;
            }


        }

        /// <summary>
        /// Opens an envelope with the client's key. On failure the input text is written to the log
        /// together with the library error.
        /// </summary>
        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
            {
                decryptStr = Ca.ESSEnvelopDecData(aSourceStr, (int)InputType.IN_STR);
                if (string.Empty != decryptStr)
                    return true;

                Log.Error("DecryptString.error.aSourceStr=" + aSourceStr + ",error = " + Ca.GetErrorInfo());
                return false;
            }
            else
            {
                decryptStr = mobileca.PublicMobileCAHelper.MobileCaHelper.DecryptString(aSourceStr);
                if (string.IsNullOrEmpty(decryptStr))
                    return false;
                return true;
            }

        }

        /// <summary>
        /// In the mobile branch the signature is the source text itself, and VerifyString's mobile
        /// branch checks it by plain string equality. For example, signing "abc" yields "abc",
        /// which then verifies as true.
        /// </summary>
        public bool SignString(string aSourceStr, out string signStr)
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
            {

                // Start and end times around the CATool call go to BundleActivator.log, which
                // gives the duration of each signature.
                BundleActivator.log.Info(string.Format("字符串签名开始时间：{0}", DateTime.Now.ToString()));
                signStr = Ca.ESSSignData(aSourceStr, Ca.ESSSignCert(), (int)InputType.IN_STR, 1);
                BundleActivator.log.Info(string.Format("字符串签名结束时间：{0}", DateTime.Now.ToString()));
                if (string.Empty != signStr)
                    return true;

                Log.Error("SignString.error = " + Ca.GetErrorInfo());
                return false;
            }
            else
            {
                signStr = aSourceStr;
                if (string.Empty != signStr)
                    return true;

                Log.Error("SignString.error = mobile CA source string is empty");
                return false;
            }

        }

        /// <summary>
        /// Non-mobile verification is delegated to CATool with the string input type. Mobile
        /// verification only compares the two strings.
        /// </summary>
        public bool VerifyString(string aSourceStr, string signStr)
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSVerifyData(aSourceStr, signStr, (int)InputType.IN_STR);
            else
                return string.Equals(aSourceStr, signStr);
        }

        public string GetCertificateName()
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
                return Ca.ESSClientSignCertCN();
            else
                return mobileca.PublicMobileCAHelper.MobileCaHelper.GetTbdw();
        }

        public string GetLastErrorText()
        {
            return ErrorMsg;
        }

        /// <summary>
        /// This member and the next two are not available for this CA type and throw
        /// NotSupportedException.
        /// </summary>
        public string GetServiceIdentifier()
        {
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

        /// <summary>
        /// Reads the certificate's end date. An empty string from either backend counts as failure
        /// and is logged.
        /// </summary>
        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            if (!mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa)
            {
                validPeriodTo = Ca.ESSGetCertDeadline();
                if (string.Empty != validPeriodTo)
                    return true;
                Log.Error("SignString.error = " + Ca.GetErrorInfo());
                return false;
            }
            else
            {
                validPeriodTo = mobileca.PublicMobileCAHelper.MobileCaHelper.GetEndTime();
                if (string.Empty != validPeriodTo)
                    return true;
                Log.Error("SignString.error = mobile CA end time is empty");
                return false;
            }

        }

        /// <summary>
        /// Always reports one certificate. SelectCertificate and SelectCaCert likewise return true
        /// without choosing anything.
        /// </summary>
        public int GetCertificatesCount()
        {
            return 1;
        }

        public bool SelectCaCert()
        {
            return true;
        }
    }
}
