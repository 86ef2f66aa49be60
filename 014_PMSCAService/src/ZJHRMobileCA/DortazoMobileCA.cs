/*
 * Implements the CA service contracts through a phone app that scans QR codes. Init,
 * DecryptString, EncryptString, SignString and VerifyString each open a modal QrCodeView and read
 * the JSON reply it leaves in QrCodeRespone. Init caches the company name and expiry date, which
 * GetCertificateName and GetValidPeriodTo return afterwards, so those calls depend on a successful
 * Init. The phone does the signing and decryption. Encryption and verification run locally with
 * the COM CertificateX objects, using a certificate taken from a fresh scan. GetEncCertPubKey and
 * GetSignCertPubKey instead post a request to the local endpoint in PostUrl.
 */
using EpBztSDKComLib;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PMSCAService.ZJHRMobileCA;
using PMSCAService.ZJHRMobileCA.View;
using PMSCommonApi.CA;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;

namespace PMSCAService.ZJHRMobileCA
{
    public partial class DortazoMobileCA : ICaService2, ICaService, ICaService3
    {
        public static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used only by the two public-key getters. It is public and static, so changing it affects
        /// every instance.
        /// </summary>
        public static string PostUrl = "http://127.0.0.1:30000";
        /// <summary>
        /// The fixed count reported by GetCertificatesCount.
        /// </summary>
        private const int V = 1;
        /// <summary>
        /// Set by Init to the certificate object's decryptcert text from the scan reply.
        /// </summary>
        private String CaSn
        {
            get; set;
        }

        /// <summary>
        /// Set by Init from unitobject.danweiname. GetCertificateName returns it, or an empty
        /// string before Init has filled it.
        /// </summary>
        private String CaCompanyName
        {
            get; set;
        }

        private String EncCert
        {
            get; set;
        }
        private string SignCert
        {
            get; set;
        }

        /// <summary>
        /// Set by Init from unitobject.yyzzenddate. While it is empty, GetValidPeriodTo reports
        /// false.
        /// </summary>
        private String CaValidPeriodTo
        {
            get; set;
        }
        /// <summary>
        /// Posts the bytes as a JSON body and reads the whole reply as UTF-8. Any exception is
        /// logged and turned into an empty string, and that includes the WebException GetResponse
        /// raises for a non-success status. Callers therefore get "" both for a failure and for an
        /// empty reply.
        /// </summary>
        public static string PostMsg(string url, byte[] data)
        {
            try
            {
                HttpWebRequest r = HttpWebRequest.Create(url) as HttpWebRequest;
                r.Method = "POST";
                r.ContentType = "application/json";
                r.ContentLength = data.Length;
                var wr = r.GetRequestStream();
                wr.Write(data, 0, data.Length);
                wr.Close();
                HttpWebResponse resp = r.GetResponse() as HttpWebResponse;
                StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8);
                string Results = sr.ReadToEnd();
                if (string.IsNullOrEmpty(Results)) return "";
                return Results;
            }
            catch (Exception e)
            {
                Log.Error($"{e}");
                return "";
            }
        }
        /// <summary>
        /// Decrypts on the phone. A type "5" QR carries the ciphertext, and after a successful scan
        /// the plaintext is read from custom.qrinfo.decryptobjects[0].org. The dialog runs through
        /// the WPF dispatcher, so it can be started from a non-UI thread. Invoke blocks until the
        /// dialog closes, which guarantees CaCertStr is set before it is tested. A cancelled or
        /// timed-out scan leaves it empty and returns false.
        /// </summary>
        public bool DecryptString(string aSourceStr, out string decryptStr)
        {
            decryptStr = "";
            try
            {

                String CaCertStr = "";
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    QrCodeView qrCodeView = new QrCodeView("5", aSourceStr);
                    qrCodeView.ShowDialog();
                    if (qrCodeView.Result)
                    {
                        CaCertStr = qrCodeView.QrCodeRespone;
                    }
                }));
                if (!string.IsNullOrEmpty(CaCertStr))
                {
                    string ret = CaCertStr;
                    JObject userInfo = (JObject)JsonConvert.DeserializeObject(ret);
                    decryptStr = userInfo["custom"]["qrinfo"]["decryptobjects"][0]["org"].ToString();
                    // An empty org counts as failure. If a key in the path is missing, ToString
                    // throws, the exception is logged in the catch, and the method returns false.
                    if (string.Empty != decryptStr)
                    {
                        return true;
                    }
                    Log.Error("EncryptString.error.aSourceStr=" + aSourceStr + ".");
                    return false;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception e)
            {
                Log.Error("EncryptString.error.aSourceStr=" + aSourceStr + ".");
                BundleActivator.log.Error(String.Format("获取加密信息失败！原因：{0}", e));
                return false;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="aSourceStr"></param>
        /// <param name="encryptStr"></param>
        /// <param name="encCert"></param>
        /// <param name="catype">0:证书加密1:密码加密</param>
        /// <returns></returns>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "", string catype = "")
        {
            encryptStr = "";
            try
            {
                // Encrypts locally. A type "8" scan returns the user's certificate object, and its
                // decryptcert is loaded into a CertificateX and used for PublicEncryptExt on the
                // source text; GetEncCertPubKey reads decryptcert as the encryption certificate
                // too. The dialog is shown directly rather than through the dispatcher, so the
                // caller must be on a thread that can own a WPF window.
                QrCodeView qrCodeView = new QrCodeView("8", aSourceStr);
                qrCodeView.ShowDialog();
                if (qrCodeView.Result)
                {
                    string ret = qrCodeView.QrCodeRespone;
                    JObject userInfo = (JObject)JsonConvert.DeserializeObject(ret);
                    string encCertp = userInfo["custom"]["qrinfo"]["certobject"]["decryptcert"].ToString();

                    CertificateCollectionX certCollectionX = new EpBztSDKComLib.CertificateCollectionXClass();
                    CertificateX certificateX = certCollectionX.CreateCertificateBase64(encCertp);
                    encryptStr = certificateX.PublicEncryptExt(aSourceStr);
                    // An empty result from PublicEncryptExt is a failure. Exceptions from the COM
                    // calls or the JSON lookups end in the catch and return false.
                    if (string.Empty != encryptStr) return true;
                    Log.Error("EncryptString.error.");
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error("EncryptString.error.");
                BundleActivator.log.Error(String.Format("获取加密信息失败！原因：{0}", e));
                return false;
            }
        }

        /// <summary>
        /// Shorter overload; it forwards to the full version with an empty catype.
        /// </summary>
        public bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "")
        {
            return EncryptString(aSourceStr, out encryptStr, encCert, "");
        }

        public string GetCertificateName()
        {
            if (string.IsNullOrEmpty(CaCompanyName))
            {
                return "";
            }
            return CaCompanyName;
        }
        /// <summary>
        /// Always reports one certificate, whatever the phone holds.
        /// </summary>
        public int GetCertificatesCount()
        {

            return V;

        }
        public string GetCertSerialNumber()
        {
            return "";
        }
        /// <summary>
        /// Posts an EncCert request to PostUrl. It returns body.qrinfo.certobject.decryptcert only
        /// when the reply's platformcode equals the "107" sent, and an empty string otherwise. If
        /// PostMsg returns "", JObject.Parse throws, and the exception reaches the caller.
        /// </summary>
        public string GetEncCertPubKey()
        {
            string BankAssignedFirstSubSystemID = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"EncCert\",\"platformcode\":\"107\"}}}";
            String dat = PostMsg(PostUrl, Encoding.UTF8.GetBytes(BankAssignedFirstSubSystemID));
            JObject dat1 = JObject.Parse(dat);
            string PubKey = "";
            if (dat1["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                PubKey = dat1["body"]["qrinfo"]["certobject"]["decryptcert"].ToString();
            }
            else
            {
                PubKey = "";
            }
            return PubKey;
        }
        /// <summary>
        /// The same exchange as GetEncCertPubKey, except it requests SignCert and returns the
        /// signcert field.
        /// </summary>
        public string GetSignCertPubKey()
        {
            string BankAssignedFirstSubSystemID = "{\"body\":{\"qrinfo\":{\"qrcodetype\":\"SignCert\",\"platformcode\":\"107\"}}}";
            String dat = PostMsg(PostUrl, Encoding.UTF8.GetBytes(BankAssignedFirstSubSystemID));
            JObject dat1 = JObject.Parse(dat);
            string PubKey = "";
            if (dat1["body"]["qrinfo"]["platformcode"].ToString().Equals("107"))
            {
                PubKey = dat1["body"]["qrinfo"]["certobject"]["signcert"].ToString();
            }
            else
            {
                PubKey = "";
            }
            return PubKey;
        }
        public string GetSignCertSn()
        {
            return "";
        }
        /// <summary>
        /// Always succeeds, with an empty start date.
        /// </summary>
        public bool GetValidPeriodFrom(out string validPeriodFrom)
        {
            validPeriodFrom = "";
            return true;
        }
        /// <summary>
        /// Returns the expiry cached by Init. If Init has not filled it, the result is false with
        /// an empty string.
        /// </summary>
        public bool GetValidPeriodTo(out string validPeriodTo)
        {
            if (!string.IsNullOrEmpty(CaValidPeriodTo))
            {
                validPeriodTo = CaValidPeriodTo;
                return true;
            }
            validPeriodTo = "";
            return false;
        }
        /// <summary>
        /// Shows a type "8" QR on the UI dispatcher and blocks until the dialog closes. A
        /// successful scan fills CaSn, CaCompanyName and CaValidPeriodTo from the reply. The method
        /// returns false on a cancel or timeout, and also when a key is missing: the lookup throws,
        /// the error is logged, and false is returned.
        /// </summary>
        public bool Init()
        {
            try
            {

                String CaCertStr = "";
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    QrCodeView qrCodeView = new QrCodeView("8", "");
                    qrCodeView.ShowDialog();
                    if (qrCodeView.Result)
                    {
                        CaCertStr = qrCodeView.QrCodeRespone;
                    }
                }));
                if (!string.IsNullOrEmpty(CaCertStr))
                {
                    string ret = CaCertStr;
                    if (string.IsNullOrEmpty(ret)) return false;
                    JObject userInfo = (JObject)JsonConvert.DeserializeObject(ret);
                    CaSn = userInfo["custom"]["qrinfo"]["certobject"]["decryptcert"].ToString();
                    CaCompanyName = userInfo["custom"]["qrinfo"]["unitobject"]["danweiname"].ToString();
                    CaValidPeriodTo = userInfo["custom"]["qrinfo"]["unitobject"]["yyzzenddate"].ToString();
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception e)
            {
                BundleActivator.log.Error(String.Format("证书初始化失败！原因：{0}", e));
                return false;
            }
        }
        /// <summary>
        /// Inits, SelectCaCert and SelectCertificate succeed unconditionally.
        /// </summary>
        public bool Inits()
        {
            return true;
        }
        public bool SelectCaCert()
        {
            return true;
        }
        public bool SelectCertificate()
        {
            return true;
        }
        /// <summary>
        /// Signs on the phone. A type "2" QR carries the source text, which the view model
        /// Base64-encodes, and the signature is read from custom.qrinfo.signatureobjects[0].signed.
        /// Like EncryptString, it shows the dialog without the dispatcher, so it needs a thread
        /// that can own a WPF window.
        /// </summary>
        public bool SignString(string aSourceStr, out string signStr)
        {
            signStr = "";
            try
            {
                QrCodeView qrCodeView = new QrCodeView("2", aSourceStr);
                qrCodeView.ShowDialog();
                if (qrCodeView.Result)
                {
                    string ret = qrCodeView.QrCodeRespone;
                    JObject userInfo = (JObject)JsonConvert.DeserializeObject(ret);
                    var signed = userInfo["custom"]["qrinfo"]["signatureobjects"][0]["signed"];
                    // An empty signed value falls out of the try block to the final check. signStr
                    // is still empty there, so the failure is logged and false is returned.
                    if (!string.IsNullOrEmpty(signed.ToString()))
                    {
                        signStr = signed.ToString();
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                BundleActivator.log.Error(String.Format("证书初始化失败！原因：{0}", e));
                return false;
            }
            if (string.Empty != signStr) return true;
            Log.Error("SignString.error.aSourceStr=" + aSourceStr + ".");
            return false;
        }
        /// <summary>
        /// Verifies locally. A type "8" scan supplies the user's signcert, which is loaded into a
        /// CertificateX and checked with PKCS1VerifyExt against the source text and the signature.
        /// Only a result whose string form is "0" counts as valid. An empty input, a cancelled scan
        /// or any exception returns false.
        /// </summary>
        public bool VerifyString(string aSourceStr, string signStr)
        {
            try
            {
                String CaCertStr = "";
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    QrCodeView qrCodeView = new QrCodeView("8", "");
                    qrCodeView.ShowDialog();
                    if (qrCodeView.Result)
                    {
                        CaCertStr = qrCodeView.QrCodeRespone;
                    }
                }));
                if (!string.IsNullOrEmpty(CaCertStr))
                {
                    string ret = CaCertStr;
                    JObject userInfo = (JObject)JsonConvert.DeserializeObject(ret);
                    var signCert = userInfo["custom"]["qrinfo"]["certobject"]["signcert"].ToString();
                    string originalText = aSourceStr;        //原文
                    string certText = signCert;        //签名证书
                    string outSignText = signStr;  //签名值

                    if (!string.IsNullOrEmpty(originalText) && !string.IsNullOrEmpty(certText) && !string.IsNullOrEmpty(outSignText))
                    {
                        CertificateCollectionX certCollectionX1 = new CertificateCollectionX();


                        CertificateX certificateX1 = certCollectionX1.CreateCertificateBase64(certText);
                        Object SignText = certificateX1.PKCS1VerifyExt(outSignText, originalText);
                        if (SignText.ToString() == "0")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
