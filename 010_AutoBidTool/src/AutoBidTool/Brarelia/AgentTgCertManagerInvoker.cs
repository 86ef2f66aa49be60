using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// Mono mend for ComTgCertManagerInvokerFactory: off Windows the TG certificate manager control is
    /// called through the local CA agent (https://127.0.0.1:7688/TGCtrlApi, posted as 011's tg-v5-api signer does), which serves the same
    /// control's functions under its class id; the replies are the strings the COM methods return.
    /// </summary>
    internal sealed class AgentTgCertManagerInvoker : ITgCertManagerInvoker
    {
        private readonly string _server;
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private string _lastError = "";

        public AgentTgCertManagerInvoker(string server)
        {
            _server = server;
        }

        public string GetCertList(string filterCondition)
        {
            return Call("getCertList", filterCondition ?? "");
        }

        public void EnablePinCache()
        {
        }

        public string VerifyPin(string certificateSerial, string pin)
        {
            return Call("VerifyPin", _json.Serialize(new Dictionary<string, object> { { "certSN", certificateSerial }, { "pin", pin } }));
        }

        public string GetLastError()
        {
            return _lastError;
        }

        public void Dispose()
        {
        }

        private string Call(string function, string parameters)
        {
            string envelope = _json.Serialize(new Dictionary<string, object> { { "serverName", _server }, { "funcName", function }, { "param", parameters } });
            string text = TgV5ApiSigner.Post(envelope, 60000);
            var reply = _json.DeserializeObject(text) as IDictionary<string, object>;
            object code, result;
            string errorCode = reply != null && reply.TryGetValue("errorCode", out code) ? Convert.ToString(code) : "";
            if (errorCode != "0")
            {
                _lastError = errorCode;
                return text;
            }
            _lastError = "0";
            return reply.TryGetValue("result", out result) && result != null ? Convert.ToString(result) : "";
        }
    }
}
