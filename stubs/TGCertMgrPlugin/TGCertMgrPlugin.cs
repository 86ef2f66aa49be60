// Stand-in for the Timevale certificate manager COM control (ProgID "TGCertMgrPlugin"): the members 005's CaPinVerifier
// calls late-bound (SetIsUseCachePin, TG_GetCAProviderList, TG_GetCertList, TG_VerifyPin; TG_GetSealList for HeadlessPdfSigner), answered from the soft test key
// of stubs/CaDevices (one provider, one certificate; a wrong PIN gets errorCode 10040). JSON strings in and out, as the control.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using CaStandIn;

namespace TGCertMgrPluginLib
{
    [ComVisible(true)]
    [ProgId("TGCertMgrPlugin")]
    public class TGCertMgrPlugin
    {
        public const string Provider = "AutoBid Test CA";
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private bool _cachePin;

        public void SetIsUseCachePin(short use) { _cachePin = use != 0; }

        public string TG_GetCAProviderList(string request)
        {
            return Reply(0, "成功", "CAProviderList", new[] { new Dictionary<string, object> { { "providerName", Provider }, { "CAType", 1 } } });
        }

        public string TG_GetCertList(string request)
        {
            var query = Parse(request);
            if (!string.Equals(Text(query, "providerName"), Provider, StringComparison.Ordinal))
                return Reply(0, "成功", "certData", new object[0]);
            var key = TestKey.Open();
            return Reply(0, "成功", "certData", new[]
            {
                new Dictionary<string, object> { { "certSerial", key.Serial }, { "ukeySN", key.UKeySerial }, { "certSubjectCn", key.Company }, { "certBase64", key.SignCertB64 } }
            });
        }

        public string TG_VerifyPin(string request)
        {
            var query = Parse(request);
            var key = TestKey.Open();
            if (!string.Equals(Text(query, "certSN"), key.Serial, StringComparison.OrdinalIgnoreCase))
                return Reply(10030, "未找到证书：" + Text(query, "certSN"), null, null);
            if (!key.CheckPin(Text(query, "pin")))
                return Reply(10040, "PIN码错误", null, null);
            return Reply(0, "成功", null, null);
        }

        /// <summary>The key's seals as the local CA agent stand-in lists them (sealList: sealName, sealType, sealData).</summary>
        public string TG_GetSealList(string request)
        {
            var envelope = _json.Serialize(new Dictionary<string, object>
            {
                { "serverName", "TGCtrlApi" }, { "funcName", "TG_GetSealList" }, { "param", _json.Serialize(new Dictionary<string, object> { { "jsonParam", request } }) }
            });
            var reply = Parse(new TgCtrlAgent().Handle(envelope));
            var result = Parse(Text(reply, "result"));
            return Reply(Convert.ToInt32(reply["errorCode"]), Text(reply, "errorMsg"), "sealList", result.ContainsKey("sealList") ? result["sealList"] : new object[0]);
        }

        private string Reply(int code, string message, string name, object value)
        {
            var reply = new Dictionary<string, object> { { "errorCode", code.ToString() }, { "errorMsg", message } };
            if (name != null) reply[name] = value;
            return _json.Serialize(reply);
        }

        private IDictionary<string, object> Parse(string request)
        {
            return (string.IsNullOrWhiteSpace(request) ? null : _json.DeserializeObject(request) as IDictionary<string, object>) ?? new Dictionary<string, object>();
        }

        private static string Text(IDictionary<string, object> values, string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : "";
        }
    }
}
