// Stand-in for the Timevale PDF seal controls (COM ProgIDs "TGPDFPluginV5" and "TGPDFSignLibV5.TGPDFSign") that 005's
// HeadlessPdfSigner calls late-bound: SignPDF(json), TG_GetLastError, TG_GetErrorMsg; GetPDFSignInfo (the <signinfo> XML)
// and SearchKeyword ("page,x,y|..."). Signing and reading signatures are done by the local CA agent stand-in
// (CaStandIn.TgCtrlAgent, soft test key), one signature per page; keyword hits are found with PdfPig.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using CaStandIn;

namespace TGPDFPluginV5Lib
{
    [ComVisible(true)]
    [ProgId("TGPDFPluginV5")]
    public class TGPDFPluginV5
    {
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private long _lastError;
        private string _lastMessage = "";

        /// <summary>signType 1/2: the seal at (posX, posY) on every page of posPage ("1-3,5"); 4: centred on every hit of keyWord, moved by (posX, posY).</summary>
        public string SignPDF(string request)
        {
            var args = (IDictionary<string, object>)_json.DeserializeObject(request);
            string source = Text(args, "srcFilePath");
            int x = int.Parse(Text(args, "posX"), CultureInfo.InvariantCulture), y = int.Parse(Text(args, "posY"), CultureInfo.InvariantCulture);
            var places = new List<float[]>();
            if (Text(args, "signType") == "4")
            {
                foreach (var hit in TGPDFSign.Hits(source, Text(args, "keyWord")))
                    places.Add(new[] { hit[0], hit[1] - 50 + x, hit[2] - 50 + y });
                if (places.Count == 0) return Fail(10062, "未找到盖章关键字：" + Text(args, "keyWord"));
            }
            else
            {
                foreach (string part in Text(args, "posPage").Split(','))
                {
                    string[] bounds = part.Split('-');
                    for (int page = int.Parse(bounds[0]); page <= int.Parse(bounds[bounds.Length - 1]); page++) places.Add(new float[] { page, x, y });
                }
            }
            foreach (var place in places)
            {
                var one = new Dictionary<string, object>(args);
                one["posPage"] = place[0].ToString(CultureInfo.InvariantCulture);
                one["posX"] = place[1].ToString(CultureInfo.InvariantCulture);
                one["posY"] = place[2].ToString(CultureInfo.InvariantCulture);
                one["srcFilePath"] = source;
                var reply = Agent("SignPDF", "signParam", _json.Serialize(one));
                long code = Convert.ToInt64(reply["errorCode"]);
                if (code != 0) return Fail(code, Convert.ToString(reply["errorMsg"]));
                source = Text(args, "despFilePath");
            }
            _lastError = 0;
            _lastMessage = "";
            return _json.Serialize(new Dictionary<string, object> { { "errorCode", 0 }, { "errorMsg", "成功" } });
        }

        public string TG_GetLastError() { return _lastError.ToString(CultureInfo.InvariantCulture); }

        public string TG_GetErrorMsg(int code) { return code == _lastError ? _lastMessage : ""; }

        private string Fail(long code, string message)
        {
            _lastError = code;
            _lastMessage = message;
            return _json.Serialize(new Dictionary<string, object> { { "errorCode", code }, { "errorMsg", message } });
        }

        internal static IDictionary<string, object> Agent(string function, string name, string value)
        {
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            string envelope = json.Serialize(new Dictionary<string, object>
            {
                { "serverName", "TGCtrlApi" }, { "funcName", function }, { "param", json.Serialize(new Dictionary<string, object> { { name, value } }) }
            });
            return (IDictionary<string, object>)json.DeserializeObject(new TgCtrlAgent().Handle(envelope));
        }

        internal static string Text(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
        }
    }

    [ComVisible(true)]
    [ProgId("TGPDFSignLibV5.TGPDFSign")]
    public class TGPDFSign
    {
        /// <summary>The agent's signature records, each with its page, rectangle and seal name, and the page count (totalPage).</summary>
        public string GetPDFSignInfo(string path, string password, int a, int b, int c)
        {
            var reply = TGPDFPluginV5.Agent("GetPDFSignInfo", "filePath", path);
            if (Convert.ToInt64(reply["errorCode"]) != 0) throw new InvalidOperationException(Convert.ToString(reply["errorMsg"]));
            var infos = XElement.Parse(Convert.ToString(reply["result"]));
            var reader = new iTextSharp.text.pdf.PdfReader(path);
            try
            {
                var fields = reader.AcroFields;
                foreach (var info in infos.Elements("signInfo"))
                {
                    string name = (string)info.Element("name");
                    var box = fields.GetFieldPositions(name); // page, llx, lly, urx, ury
                    info.Add(new XElement("sealName", fields.VerifySignature(name).Reason ?? ""),
                        new XElement("pageNo", (int)box[0]),
                        new XElement("posx", box[1].ToString(CultureInfo.InvariantCulture)),
                        new XElement("posy", box[2].ToString(CultureInfo.InvariantCulture)),
                        new XElement("posw", (box[3] - box[1]).ToString(CultureInfo.InvariantCulture)),
                        new XElement("posh", (box[4] - box[2]).ToString(CultureInfo.InvariantCulture)));
                }
                infos.AddFirst(new XElement("totalPage", reader.NumberOfPages));
            }
            finally
            {
                reader.Close();
            }
            return infos.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Every hit of the keyword: "page,x,y" (the keyword's centre) joined by '|'.</summary>
        public string SearchKeyword(string path, string password, string keyword, int ignoreCase)
        {
            var records = new List<string>();
            foreach (var hit in Hits(path, keyword))
                records.Add(hit[0].ToString(CultureInfo.InvariantCulture) + "," + hit[1].ToString(CultureInfo.InvariantCulture) + "," + hit[2].ToString(CultureInfo.InvariantCulture));
            return string.Join("|", records.ToArray());
        }

        internal static List<float[]> Hits(string path, string keyword)
        {
            var hits = new List<float[]>();
            if (string.IsNullOrEmpty(keyword)) return hits;
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
            {
                foreach (var page in document.GetPages())
                {
                    var letters = page.Letters;
                    var text = new StringBuilder();
                    foreach (var letter in letters) text.Append(letter.Value.Length == 1 ? letter.Value : "\uFFFD");
                    for (int index = text.ToString().IndexOf(keyword, StringComparison.Ordinal); index >= 0;
                        index = text.ToString().IndexOf(keyword, index + keyword.Length, StringComparison.Ordinal))
                    {
                        var first = letters[index].GlyphRectangle;
                        var last = letters[index + keyword.Length - 1].GlyphRectangle;
                        hits.Add(new[] { page.Number, (float)((first.Left + last.Right) / 2), (float)((first.Bottom + first.Top) / 2) });
                    }
                }
            }
            return hits;
        }
    }
}
