/*
 * Implements ICaService by delegating to a TgSignControl created in Init. Every other method
 * dereferences Tgctr, so Init must run first. Encryption, signing and verifying all use the
 * certificate type SignCertType. Results are judged by a zero return code or a non-empty string.
 * Only SelectCaCert records error text for GetLastErrorText.
 */
using PMSCommonApi.CA;
using ServiceContract.drarolia.Public;
using System;
using PMSFramework.Client;
using PMSFramework.Model;
using log4net;
using TgSignLib;

namespace PMSCAService.TIMEVALEZJCA
{
    public class TIMEVALEZJCA : ICaService
    {
        /// <summary>
        /// Passed as the certificate type to GetBase64Cert, SignData and VerifyData.
        /// </summary>
        private const short SignCertType = 1;

        private TgSignControl Tgctr { set; get; }


        private String ErrMsg { set; get; }




        public bool Init()
        {
            Tgctr = new TgSignControlClass();
            // A constructor never returns null, so this is true unless construction throws.
            return Tgctr != null;
        }

        public string GetCertSerialNumber()
        {

            string CertSerialNo = Tgctr.GetCertSerialNumber();
            if (!string.IsNullOrEmpty(CertSerialNo))
            {
                return CertSerialNo;
            }
            else
            {
                return "";
            }
        }

        public bool SelectCertificate()
        {
            // A return code of 0 from GetCertData means success; nothing else is done on success.
            int retcode = Tgctr.GetCertData();
            if (retcode == 0)
            {

            }
            return retcode == 0;
        }

        public bool EncryptString(string aSourceStr, out string encryptStr,string encCert="")
        {
            // encCert is ignored; the data is encrypted to the Base64 certificate of type
            // SignCertType.
            encryptStr = Tgctr.Encrypt(aSourceStr, Tgctr.GetBase64Cert(SignCertType));
            BundleActivator.log.Info("加密字符串:" + encryptStr);
            return encryptStr.Length > 0;
        }

        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            decryptStr = Tgctr.Decrypt(aSourceStr);
            return decryptStr.Length > 0;
        }

        public bool SignString(string aSourceStr, out string signStr)
        {
            signStr = Tgctr.SignData(aSourceStr, SignCertType);
            
            return signStr.Length > 0;
        }

        public bool VerifyString(string aSourceStr, string signStr)
        {
            int VerifyDataResult = Tgctr.VerifyData(aSourceStr, signStr, SignCertType);
            // A return code of 0 from VerifyData means the signature is valid.
            return VerifyDataResult == 0;
        }

        public string GetCertificateName()
        {
            return Tgctr.GetCommonName();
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
            return Tgctr.GetJgdmh();
        }

        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            throw new NotSupportedException();
        }

        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            // Returns true whatever the control reports, including an empty date.
            validPeriodTo = Tgctr.GetCertEndDate(); 
            return true;
        }

        public int GetCertificatesCount()
        {
            throw new NotSupportedException();
        }

        public bool SelectCaCert()
        {
            // A result of 0 means a certificate was selected; any other code stores the failure
            // message.
            Int16 selCert = Tgctr.SelectOnlyOneCert("ZJCA");
            if (selCert != 0)
            {
                ErrMsg = "未能选择到证书!";
            }
            return selCert == 0;
        }
    }
}
