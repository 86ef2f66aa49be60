using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// The tg-v5-api signing engine: seals a PDF through the local CA agent (TGCtrlApi) with the
    /// certificate's company seal (type 1) and legal-person seal (type 2). A rule with keyword "any"
    /// seals every page at fixed coordinates; other keywords are looked up in the text; position rules
    /// seal one page at the given coordinates.
    /// </summary>
    internal sealed class TgV5ApiSigner
    {
        private const string Url = "https://127.0.0.1:7688/TGCtrlApi";
        private const string GeneralServer = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";
        private const string PdfServer = "{7A289A3D-A2A4-439D-B021-DC9E0B65D4FE}";
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public void Sign(string sourcePdf, string signedPdf, IList<SignRule> rules, string pin, string certFilter)
        {
            if (string.IsNullOrEmpty(pin))
                throw new ArgumentException("--sign-pin or --sign-pin-env is required for tg-v5-api signing.");
            string serial = SelectCertificate(certFilter);
            Call("VerifyPin", new Dictionary<string, object> { { "certSN", serial }, { "pin", pin } }, GeneralServer);
            Logger.Info("tg-v5-api PIN verified.");
            IDictionary<int, string> seals = LoadSeals(serial);

            int pages;
            using (var reader = new iTextSharp.text.pdf.PdfReader(sourcePdf))
                pages = reader.NumberOfPages;
            string allPages = pages > 1 ? "1-" + pages.ToString(CultureInfo.InvariantCulture) : "1";

            string work = Path.Combine(Path.GetTempPath(), "tgv5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            try
            {
                string current = Path.Combine(work, "0.pdf");
                File.Copy(sourcePdf, current, true);
                int step = 0;
                foreach (SignRule rule in rules)
                {
                    string seal;
                    if (!seals.TryGetValue(rule.SealType, out seal))
                        throw new InvalidOperationException("No seal of type " + rule.SealType + " for the selected certificate.");
                    bool everyPage = !rule.UsePosition && string.Equals(rule.Keyword, "any", StringComparison.OrdinalIgnoreCase);
                    int x = rule.ShiftX != 0 || rule.UsePosition ? rule.ShiftX : (rule.SealType == 1 ? 100 : 300);
                    int y = rule.ShiftY != 0 || rule.UsePosition ? rule.ShiftY : 100;
                    string target = Path.Combine(work, (++step).ToString(CultureInfo.InvariantCulture) + ".pdf");
                    var args = new Dictionary<string, object>
                    {
                        { "srcFilePath", Path.GetFullPath(current) }, { "password", "" }, { "despFilePath", Path.GetFullPath(target) },
                        { "certSN", serial }, { "signType", rule.UsePosition || everyPage ? (rule.SignType > 0 ? rule.SignType : 1).ToString(CultureInfo.InvariantCulture) : "2" },
                        { "posPage", rule.UsePosition ? rule.Page : everyPage ? allPages : "" },
                        { "keyWord", rule.UsePosition || everyPage ? "" : rule.Keyword },
                        { "posX", x.ToString(CultureInfo.InvariantCulture) }, { "posY", y.ToString(CultureInfo.InvariantCulture) },
                        { "sealData", seal }
                    };
                    Call("SignPDF", new Dictionary<string, object> { { "signParam", _json.Serialize(args) } }, PdfServer);
                    if (!File.Exists(target))
                        throw new InvalidOperationException("The CA agent did not write the signed PDF for rule: " + rule);
                    Logger.Info("tg-v5-api signed: " + rule);
                    current = target;
                }
                string parent = Path.GetDirectoryName(Path.GetFullPath(signedPdf));
                if (!string.IsNullOrEmpty(parent))
                    Directory.CreateDirectory(parent);
                File.Copy(current, signedPdf, true);
            }
            finally
            {
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
        }

        private string SelectCertificate(string certFilter)
        {
            var list = Call("getCertList", new Dictionary<string, object> { { "algorithmType", 2 }, { "isCheckValid", 1 } }, GeneralServer) as IDictionary<string, object>;
            object rows = null;
            if (list != null)
                list.TryGetValue("certData", out rows);
            var certificates = ((rows as System.Collections.IEnumerable) ?? new object[0]).OfType<IDictionary<string, object>>().ToList();
            var matches = certificates.Where(row => string.IsNullOrWhiteSpace(certFilter)
                || Text(row, "certSubjectCn").IndexOf(certFilter, StringComparison.OrdinalIgnoreCase) >= 0
                || Text(row, "certSubjectO").IndexOf(certFilter, StringComparison.OrdinalIgnoreCase) >= 0
                || string.Equals(Text(row, "certSubjectOu"), certFilter, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Text(row, "certSerial"), certFilter, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count != 1)
                throw new InvalidOperationException("tg-v5-api: " + matches.Count + " certificate(s) match \"" + certFilter + "\"; exactly one is required.");
            string serial = Text(matches[0], "certSerial");
            Logger.Info("tg-v5-api certificate selected: " + Text(matches[0], "certSubjectCn"));
            return serial;
        }

        private IDictionary<int, string> LoadSeals(string serial)
        {
            var result = Call("TG_GetSealList", new Dictionary<string, object> { { "jsonParam", _json.Serialize(new Dictionary<string, object> { { "certSN", serial } }) } }, GeneralServer) as IDictionary<string, object>;
            object rows = null;
            if (result != null)
                result.TryGetValue("sealList", out rows);
            var seals = new Dictionary<int, string>();
            foreach (IDictionary<string, object> seal in ((rows as System.Collections.IEnumerable) ?? new object[0]).OfType<IDictionary<string, object>>())
            {
                string data = Text(seal, "sealData");
                int type;
                try
                {
                    XElement xml = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
                    XElement typeElement = xml.Descendants().FirstOrDefault(item => item.Name.LocalName == "type");
                    if (typeElement == null || !int.TryParse(typeElement.Value.Trim(), out type))
                        continue;
                }
                catch (FormatException) { continue; }
                catch (System.Xml.XmlException) { continue; }
                if (!seals.ContainsKey(type))
                    seals[type] = data;
            }
            return seals;
        }

        private object Call(string function, object parameters, string server)
        {
            string envelope = _json.Serialize(new Dictionary<string, object>
            {
                { "serverName", server }, { "funcName", function }, { "param", _json.Serialize(parameters) }
            });
            string text = Post(envelope, 120000);
            var reply = _json.DeserializeObject(text) as IDictionary<string, object>;
            string errorCode = Text(reply, "errorCode");
            if (reply == null || (errorCode != "0" && errorCode != "0.0"))
                throw new InvalidOperationException("CA agent refused " + function + ": " + Text(reply, "errorMsg") + " (" + errorCode + ")");
            object result;
            reply.TryGetValue("result", out result);
            string resultText = result as string;
            if (resultText != null && (resultText.TrimStart().StartsWith("{") || resultText.TrimStart().StartsWith("[")))
                return _json.DeserializeObject(resultText);
            return result;
        }

        /// <summary>POSTs one JSON envelope to the local CA agent and returns its reply text.</summary>
        internal static string Post(string envelope, int timeoutMilliseconds)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            request.Timeout = timeoutMilliseconds;
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri.IsLoopback;
            byte[] body = Encoding.UTF8.GetBytes(envelope);
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static string Text(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
        }
    }
}
