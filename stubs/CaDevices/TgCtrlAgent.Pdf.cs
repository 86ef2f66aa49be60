// Part of the local CA agent stand-in: the seal list and the PDF functions (SignPDF, GetPDFSignInfo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CaStandIn
{
    public sealed partial class TgCtrlAgent
    {
        private static IList<object> Seals(TestKey key)
        {
            return new List<object> { Seal(key, "1", key.Company + "企业章"), Seal(key, "2", "法定代表人章") };
        }

        private static IDictionary<string, object> Seal(TestKey key, string type, string name)
        {
            string xml = "<SealInfo><PropertyInfo><type>" + type + "</type><name>" + System.Security.SecurityElement.Escape(name) +
                "</name><certSN>" + key.Serial + "</certSN></PropertyInfo></SealInfo>";
            return new Dictionary<string, object> { { "sealName", name }, { "sealType", type }, { "sealData", Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)) } };
        }

        private static void SignPdf(TestKey key, IDictionary<string, object> args)
        {
            throw new AgentError(10002, "SignPDF");
        }

        private static string PdfSignInfo(string path)
        {
            throw new AgentError(10002, "GetPDFSignInfo");
        }
    }
}
