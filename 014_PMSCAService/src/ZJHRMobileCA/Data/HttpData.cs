/*
 * Plain property classes shaped like parts of the mobile CA service's JSON replies: a status
 * block, a custom block with QR id and state, QR info, and a certificate object. The lowercase
 * names mirror the JSON keys used elsewhere, such as qrcodeid, qrstatus and certobject.
 */
namespace PMSCAService.ZJHRMobileCA.Data
{
    public class HttpData
    {
        /// <summary>
        /// Wraps only the status block of a reply.
        /// </summary>
        public class GetQrCodeData
        {
            public status status { get; set; }
        }
        public class status
        {
            public string code { get; set; }
            public string text { get; set; }
            public string timestamp { get; set; }
        }
        public class custom
        {
            public string qrcodeid { get; set; }
            public string qrstatus { get; set; }
            public qrinfo qrinfo { get; set; }
        }

        public class qrinfo
        {
            public string platformcode { get; set; }
            public string qrcodetype { get; set; }
            public string timestamp { get; set; }
        }
        public class certobject
        {
            public string devicenum { get; set; }
            public string signcert { get; set; }
            public string dognum { get; set; }
            public string decryptcert { get; set; }
        }
    }
}
