// Stand-in for the other local CA agent the CA bundle's ZJHRCAIWebPort adapter calls (the "iWeb" port, HTTPS, JSON
// {"body":{"qrinfo":{"qrcodetype":...}}}), on the same TLS listener and soft test key as the TGCtrlApi stand-in:
// CA type and init, certificate name/serial/validity, sign and encryption certificates, encrypt, decrypt, sign, verify.
using System;
using System.Collections.Generic;
using System.Text;

namespace CaStandIn
{
    public sealed partial class TgCtrlAgent
    {
        public const int DefaultIWebPort = 21345;

        public static TgCtrlAgent StartIWeb(int port = DefaultIWebPort)
        {
            var agent = new TgCtrlAgent { Port = port, _tls = TlsCertificate.LoadOrMake() };
            agent._handler = agent.HandleIWeb;
            TestKey.Open();
            agent.Listen(System.Net.IPAddress.Loopback);
            try { agent.Listen(System.Net.IPAddress.IPv6Loopback); } catch (System.Net.Sockets.SocketException) { }
            return agent;
        }

        /// <summary>One iWeb request: the qrinfo in, the same qrinfo with the results (and qrstatus "1" on success) out.</summary>
        public string HandleIWeb(string request)
        {
            var body = (IDictionary<string, object>)((IDictionary<string, object>)_json.DeserializeObject(request))["body"];
            var qrinfo = (IDictionary<string, object>)body["qrinfo"];
            TestKey key = TestKey.Open();
            string status = "1";
            qrinfo["platformcode"] = "107";
            switch (Text(qrinfo, "qrcodetype"))
            {
                case "CAType": qrinfo["catype"] = "1"; break;
                case "CAInit": break;
                case "ClientSignCertCN": qrinfo["certobject"] = new Dictionary<string, object> { { "cn", key.Company } }; break;
                case "ClientSignCertSN": qrinfo["certobject"] = new Dictionary<string, object> { { "sn", key.Serial } }; break;
                case "SignCert": qrinfo["certobject"] = new Dictionary<string, object> { { "signcert", key.SignCertB64 } }; break;
                case "EncCert": qrinfo["certobject"] = new Dictionary<string, object> { { "decryptcert", key.EncCertB64 } }; break;
                case "CertYouXiaoQi": qrinfo["certobject"] = new Dictionary<string, object> { { "yxq", key.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") } }; break;
                case "Encrypt":
                    foreach (IDictionary<string, object> item in (object[])qrinfo["decryptobjects"])
                        item["encryed"] = Convert.ToBase64String(TestKey.Encrypt(key.EncCert.GetEncoded(), Encoding.UTF8.GetBytes(Text(item, "org"))));
                    break;
                case "Decrypt":
                    foreach (IDictionary<string, object> item in (object[])qrinfo["decryptobjects"])
                    {
                        byte[] plain = key.Decrypt(Base64OrEmpty(Text(item, "encryed")));
                        if (plain == null) status = "0";
                        item["org"] = plain == null ? "" : Encoding.UTF8.GetString(plain);
                    }
                    break;
                case "SignData":
                    foreach (IDictionary<string, object> item in (object[])qrinfo["signatureobjects"])
                        item["signed"] = Convert.ToBase64String(key.Sign(Encoding.UTF8.GetBytes(Text(item, "org"))));
                    break;
                case "VerifyData":
                    foreach (IDictionary<string, object> item in (object[])qrinfo["signatureobjects"])
                    {
                        bool valid = TestKey.Verify(Base64OrEmpty(Text(item, "cert")), Encoding.UTF8.GetBytes(Text(item, "org")), Base64OrEmpty(Text(item, "signed")));
                        if (!valid) status = "0";
                        item["desc"] = valid ? "验签成功" : "验签失败";
                    }
                    break;
                default:
                    status = "0";
                    break;
            }
            body["qrstatus"] = status;
            return _json.Serialize(new Dictionary<string, object> { { "body", body } });
        }
    }
}
