//---//---自定义命名空间存储类中的变量//---//---
namespace PMSCAService.ESignCA
{
    /// <summary>
    /// Has no members of its own; it only groups the request and response shapes, which are
    /// referred to as nested types such as ESignRequestData.GetRequestData.
    /// </summary>
    public class ESignRequestData
    {
        //---//---get方法请求返回方法//---//---
        public class GetRequestData
        {
            /// <summary>
            /// Generic call envelope with a server name, a function name and a single string param,
            /// so any structured arguments must be turned into text before they are placed here.
            /// </summary>
            public string serverName { get; set; }
            public string funcName { get; set; }
            public string param { get; set; }
        }

        //---//---get方法请求返回值//---//---
        public class GetResponseData
        {
            /// <summary>
            /// Reply to the envelope; errorCode is a long here, while the sign, verify and encrypt
            /// replies below carry it as a string, so success checks differ by type.
            /// </summary>
            public long errorCode { get; set; }
            public string errorMsg { get; set; }
            public string funcName { get; set; }
            /// <summary>
            /// The payload comes back as one string in result, next to the echoed serverName and
            /// funcName.
            /// </summary>
            public string result { get; set; }
            public string serverName { get; set; }
        }

        //---//---请求ESignCA服务器读卡器判断是否正确//---//---
        public class GetRequestselectCertDatainfo
        {
            /// <summary>
            /// The port is a string like ip, so no numeric check happens when it is set.
            /// </summary>
            public string serverType { get; set; }
            public string ip { get; set; }
            public string port { get; set; }
        }

        //---//---读卡器口数据里面证书返回来的传回界面解析数据//---//---
        public class GetselectCertDataInfo
        {
            /// <summary>
            /// Flat set of certificate fields, all strings and all without defaults, so any field
            /// that is not filled stays null.
            /// </summary>
            public string certData { get; set; }
            public string certBase64 { get; set; }
            public string encryptCertBase64 { get; set; }
            /// <summary>
            /// certAfter and certNotbefore are plain strings, so callers that compare validity
            /// dates must parse them first.
            /// </summary>
            public string certAfter { get; set; }
            public string certIssuerC { get; set; }
            public string certIssuerCn { get; set; }
            public string certIssuerDn { get; set; }
            public string certIssuerE { get; set; }
            public string certIssuerL { get; set; }
            public string certIssuerO { get; set; }
            public string certIssuerOu { get; set; }
            public string certIssuerS { get; set; }
            public string certNotbefore { get; set; }
            public string certSerial { get; set; }
            public string certSignalg { get; set; }
            public string certSubjectC { get; set; }
            public string certSubjectCn { get; set; }
            public string certSubjectDn { get; set; }
            public string certSubjectE { get; set; }
            public string certSubjectL { get; set; }
            public string certSubjectO { get; set; }
            public string certSubjectOu { get; set; }
            public string certSubjectS { get; set; }
            public string certVersion { get; set; }
            public string ukeySN { get; set; }
            public string localMac { get; set; }
            public string certIDNum { get; set; }
            public string certSCCode { get; set; }
        }

        //---//---请求ESignCA服务器签名的参数//---//---
        public class GetRequestSignInfoData
        {
            /// <summary>
            /// Sign request: certSN selects the certificate, and signType, originalB64 and hashOid
            /// use the same names as the verify request.
            /// </summary>
            public string certSN { get; set; }
            public string originalB64 { get; set; }
            public string signType { get; set; }
            public string hashOid { get; set; }
        }

        //---//---求ESignCA服务器签名后返回的参数//---//---
        public class GetReponSignInfoData
        {
            /// <summary>
            /// signCertB64 and signValueB64 match the verify request's fields, so a sign reply can
            /// supply those two values when the signature is checked.
            /// </summary>
            public string errorCode { get; set; }
            public string errorMsg { get; set; }
            public string signCertB64 { get; set; }
            public string signValueB64 { get; set; }
        }

        //---//---VerifySign请求参数//---//---
        public class GetRequestVerifySignDataInfo
        {
            /// <summary>
            /// For the signature value to match, originalB64 must carry the same content that was
            /// signed, and hashOid and signType must match the values used at signing.
            /// </summary>
            public string signCertB64 { get; set; }
            public string signType { get; set; }
            public string originalB64 { get; set; }
            public string signValueB64 { get; set; }
            public string hashOid { get; set; }

        }

        //--//--VerifySign响应数据参数//--//--
        public class GetResponVerifySignDataInfo
        {
            /// <summary>
            /// Verify reply reports errorCode as a string and echoes funcName.
            /// </summary>
            public string errorCode { get; set; }
            public string errorMsg { get; set; }
            public string funcName { get; set; }
            public string signValueB64 { get; set; }
            public string hashOid { get; set; }
        }

        //--//--Encrypt请求参数//--//--
        public class GetRequestEncryptData
        {
            /// <summary>
            /// Encrypt request carries the target certificate and the plain text, both as strings.
            /// </summary>
            public string certB64 { get; set; }
            public string plainTextB64 { get; set; }
        }

        //---//---Encrypt响应参数//---//---
        public class GetReponEncryptData
        {
            /// <summary>
            /// Encrypt reply uses the same four fields as the sign reply.
            /// </summary>
            public string errorCode { get; set; }
            public string errorMsg { get; set; }
            public string signCertB64 { get; set; }
            public string signValueB64 { get; set; }
        }

        //---//---Decrypt请求参数//---//---
        public class GetRequestDecryptData
        {
            /// <summary>
            /// Decrypt request carries only the cipher text; no certificate field is sent.
            /// </summary>
            public string cipherTextB64 { get; set; }
        }

        //---//---Decrypt响应参数//---//---
        public class GetResponDecryptData
        {
            public string cipherTextB64 { get; set; }
        }




    }

}
