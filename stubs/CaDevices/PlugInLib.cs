// Stand-in for the TIMEVALE CA plug-in control (PlugInLib.IPDF / PDF) as the mobile-certificate adapter uses it
// (init, certificate list, digital envelope encrypt/decrypt, JSON in and out), over the soft test key (TestKey).
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using CaStandIn;

namespace PlugInLib
{
    public interface IPDF
    {
        string TG_InitCAPlugin(string initJson);
        string TG_GetCertList(string queryJson);
        string TG_EncryptData(string sourceDataB64, string receiversJson);
        string TG_DecryptData(string envelopeB64, string options);
    }

    public class PDF : IPDF
    {
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private TestKey _key;

        private string Result(object code, string message, string name = null, string value = null)
        {
            var result = new Dictionary<string, object> { { "errorCode", code }, { "errorMsg", message } };
            if (name != null) result[name] = value;
            return _json.Serialize(result);
        }

        public string TG_InitCAPlugin(string initJson)
        {
            _key = TestKey.Open();
            return Result(0, "成功");
        }

        public string TG_GetCertList(string queryJson)
        {
            if (_key == null) return _json.Serialize(new Dictionary<string, object> { { "errorCode", 1 }, { "errorMsg", "未初始化" }, { "certData", new object[0] } });
            string user = _json.Serialize(new Dictionary<string, object> { { "orgName", _key.Company }, { "orgCertNo", _key.OrgCode }, { "name", _key.Company } });
            var cert = new Dictionary<string, object>
            {
                { "CAType", "1" }, { "ProviderName", "招签宝" }, { "certSerial", _key.Serial }, { "certSubjectCn", _key.Company },
                { "certSCCode", _key.OrgCode }, { "certBase64", _key.SignCertB64 }, { "encryptCertBase64", _key.EncCertB64 },
                { "encPubKeyB64", _key.EncCertB64 }, { "certAfter", _key.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") },
                { "userInfo", user }
            };
            return _json.Serialize(new Dictionary<string, object> { { "errorCode", 0 }, { "errorMsg", "成功" }, { "certData", new[] { cert } } });
        }

        /// <summary>A digital envelope for the first receiver (its encPubKeyB64 is the receiver's encryption certificate).</summary>
        public string TG_EncryptData(string sourceDataB64, string receiversJson)
        {
            try
            {
                var request = (IDictionary<string, object>)_json.DeserializeObject(receiversJson);
                var receiver = (IDictionary<string, object>)((object[])request["receiverList"])[0];
                byte[] envelope = TestKey.Encrypt(Convert.FromBase64String((string)receiver["encPubKeyB64"]), Convert.FromBase64String(sourceDataB64));
                return Result(0, "成功", "digitalEnvelopeB64", Convert.ToBase64String(envelope));
            }
            catch (Exception error)
            {
                return Result(2, "加密失败：" + error.Message, "digitalEnvelopeB64", "");
            }
        }

        public string TG_DecryptData(string envelopeB64, string options)
        {
            byte[] plain = null;
            try { plain = (_key ?? TestKey.Open()).Decrypt(Convert.FromBase64String(envelopeB64 ?? "")); } catch (FormatException) { }
            return plain == null ? Result("3", "解密失败", "outDataB64", "") : Result("0", "成功", "outDataB64", Convert.ToBase64String(plain));
        }
    }
}
