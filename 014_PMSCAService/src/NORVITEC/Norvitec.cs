/*
 * Wraps a COM certificate tool from XSCAToolLib behind ICaService2 and turns its sign, verify,
 * envelope-encrypt and decrypt calls into a bool result with an out string. Init creates the tool,
 * registers the license, loads the CA module list and certificate requirement, and reads the
 * client signing certificate. Ca is assigned only there, so Init must run before any other member.
 * Most operations count a non-empty string from the tool as success and write the tool's error
 * text to the log on failure. ErrorMsg is set only by Init, so GetLastErrorText reports the last
 * Init failure rather than errors from later calls.
 */
using System;
using System.Reflection;
using PMSCommonApi;
using PMSCommonApi.CA;
using log4net;

namespace PMSCAService.NORVITEC
{
    internal class Norvitec : ICaService2
    {
        private const string License = "YOUR_LICENSE_KEY";

        /// <summary>
        /// One static logger for the class, named after the declaring type found by reflection.
        /// </summary>
        public static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private XSCAToolLib.CATool Ca { get; set; }
        /// <summary>
        /// Set only by the constructor and Init; it stays empty after a successful Init.
        /// </summary>
        private string ErrorMsg { get; set; }
        private const int V = 1;

        public Norvitec()
        {
            ErrorMsg = "";
        }

        #region ICaService Members

        /// <summary>
        /// Passes straight through to the tool and, like every member that reads Ca, needs a prior
        /// Init.
        /// </summary>
        public string GetSignCertSn()
        {
            return Ca.ESSClientSignCertSN();
        }

        public string GetSignCertPubKey()
        {
            return Ca.ESSSignCert();
        }

        public string GetEncCertPubKey()
        {
            return Ca.ESSEncCert();
        }

        public string GetSignData(string signData)
        {
            // Makes the same call as SignString but returns the raw result, without logging or a
            // success flag.
            return Ca.ESSSignData(signData, Ca.ESSSignCert(), 0, 1);
        }

        public bool Init()
        {
            try
            {
                // All setup steps run inside one try, so an exception at any of them lands in the
                // catch and leaves ErrorMsg set.
                Ca = new XSCAToolLib.CAToolClass();
                Ca.AddLicense(License);
                Ca.GetCAModule("http://203.0.113.10:8080/calist/CaList");
                // The requirement is passed as an encoded string with flag 0; its content is not
                // interpreted here.
                Ca.SetCertRequirement("PHJlcXVpcmVtZW50cz48cmVxdWlyZW1lbnQ+PGRldGFpbD5DPUNOLCBTPbCyu9UsIEw9us+3ysrQLCBPPUFIQ0EsIE9VPUFIQ0EsIENOPUFIQ0FSU0E8L2RldGFpbD48dHlwZT4yPC90eXBlPjwvcmVxdWlyZW1lbnQ+PHJlcXVpcmVtZW50PjxkZXRhaWw+Qz1DTiwgUz1Bbkh1aSwgTD1IZUZlaSwgTz1Bbkh1aSBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eSwgT1U9QUhDQSwgQ049QUhDQVNNMjwvZGV0YWlsPjx0eXBlPjI8L3R5cGU+PC9yZXF1aXJlbWVudD48cmVxdWlyZW1lbnQ+PGRldGFpbD5DPUNOLCBPPUNoaW5hIEZpbmFuY2lhbCBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eSwgQ049Q0ZDQSBURVNUIE9DQTE8L2RldGFpbD48dHlwZT4yPC90eXBlPjwvcmVxdWlyZW1lbnQ+PHJlcXVpcmVtZW50PjxkZXRhaWw+Qz1DTiwgTz1DRkNBIFNNMiBPQ0ExPC9kZXRhaWw+PHR5cGU+MjwvdHlwZT48L3JlcXVpcmVtZW50PjxyZXF1aXJlbWVudD48ZGV0YWlsPkM9Q04sIE89Q0ZDQSBPQ0ExPC9kZXRhaWw+PHR5cGU+MjwvdHlwZT48L3JlcXVpcmVtZW50PjxyZXF1aXJlbWVudD48ZGV0YWlsPkM9Q04sIE89Q0ZDQSBPcGVyYXRpb24gQ0EyPC9kZXRhaWw+PHR5cGU+MjwvdHlwZT48L3JlcXVpcmVtZW50PjxyZXF1aXJlbWVudD48ZGV0YWlsPkM9Q04sIENOPbCyu9VjYbLiytTO5TwvZGV0YWlsPjx0eXBlPjI8L3R5cGU+PC9yZXF1aXJlbWVudD48cmVxdWlyZW1lbnQ+PGRldGFpbD5DPUNOLCBPPUNGQ0EgVEVTVCBDQTwvZGV0YWlsPjx0eXBlPjI8L3R5cGU+PC9yZXF1aXJlbWVudD48L3JlcXVpcmVtZW50cz4=", 0);
                // A false result means the client certificate could not be initialised; the tool's
                // own error text goes to the log, while ErrorMsg gets the user-facing message.
                var ret = Ca.ESSInitClientCert();
                if (!ret)
                {
                    this.ErrorMsg = "证书初始化失败!";
                    Log.Error("EncryptString.error = " + Ca.GetErrorInfo());
                    return false;
                }


                // Reading the signing serial confirms that a certificate is available; a null or
                // empty serial is reported as the key not being inserted.
                var signInfo = Ca.ESSClientSignCertSN();

                if (string.IsNullOrEmpty(signInfo))
                {
                    this.ErrorMsg = "CA证书读取异常,请先插好CA锁!";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = "证书初始化失败!";
                // The message and stack trace are logged together; the caller only sees the
                // generic ErrorMsg.
                Log.Error(ex.Message + ex.StackTrace);
                return false;
            }
        }

        public bool SelectCertificate()
        {
            return true;
        }

        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            // Envelope-encrypts for the encryption certificate returned by ESSEncCert; an empty
            // result counts as failure.
            encryptStr = Ca.ESSEnvelopEncData(aSourceStr, Ca.ESSEncCert(), 0);
            if (string.Empty != encryptStr)
                return true;
            // GetErrorCode is read both for the message lookup and for the code itself.
            Log.Error(string.Format("EncryptString.error,error = {0}-----{1}", Ca.GetErrorMsg(Ca.GetErrorCode()), Ca.GetErrorCode()));
            return false;
        }

        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            // Only the cipher text and a 0 flag are passed; an empty result counts as failure, and
            // the input is logged with the error.
            decryptStr = Ca.ESSEnvelopDecData(aSourceStr, 0);
            if (string.Empty != decryptStr)
                return true;
            Log.Error(string.Format("DecryptString.error.aSourceStr={0},error = {1}-----{2}", aSourceStr, Ca.GetErrorMsg(Ca.GetErrorCode()), Ca.GetErrorCode()));
            return false;
        }

        public bool SignString(string aSourceStr, out string signStr)
        {
            // Start and end times bracket the signing call in the shared BundleActivator log, so
            // its duration can be read from the log.
            BundleActivator.log.Info(string.Format("字符串签名开始时间：{0}", DateTime.Now.ToString()));
            signStr = Ca.ESSSignData(aSourceStr, Ca.ESSSignCert(), 0, 1);
            BundleActivator.log.Info(string.Format("字符串签名结束时间：{0}", DateTime.Now.ToString()));
            if (string.Empty != signStr)
                return true;
            Log.Error("SignString.error = " + Ca.GetErrorInfo());
            return false;
        }

        public bool VerifyString(string aSourceStr, string signStr)
        {
            // Returns the tool's result directly; a failed verification is not logged.
            return Ca.ESSVerifyData(aSourceStr, signStr, 0);
        }

        public string GetCertificateName()
        {
            return Ca.ESSClientSignCertCN();
        }

        public string GetLastErrorText()
        {
            // Reflects only Init failures; errors from encryption, decryption and signing go to
            // the log instead.
            return ErrorMsg;
        }

        #endregion

        public string GetServiceIdentifier()
        {
            throw new NotImplementedException();
        }

        public string GetAcJgdmh()
        {
            throw new NotImplementedException();
        }

        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            throw new NotImplementedException();
        }

        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            // The expiry comes from ESSGetCertDeadline; an empty value counts as failure.
            validPeriodTo = Ca.ESSGetCertDeadline();
            if (string.Empty != validPeriodTo)
                return true;
            Log.Error("SignString.error = " + Ca.GetErrorInfo());
            return false;
        }

        /// <summary>
        /// Reports a single certificate without asking the tool; SelectCertificate and SelectCaCert
        /// likewise return true without a call.
        /// </summary>
        public int GetCertificatesCount()
        {
            return 1;
        }

        public bool SelectCaCert()
        {
            return true;
        }

        public string GetCertSerialNumber()
        {
            return "";
        }
    }
}
