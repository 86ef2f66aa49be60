// Stand-in for the Timevale TGPDFSignSharp.dll HTTP helper the Norravik COM host loads by reflection to ask the
// seal service for the certificate's seals. It really posts to the URL it is given.
using System.IO;
using System.Net;
using System.Text;

namespace TGPDFSignSharp.tgserver.util
{
    public static class HttpUtil
    {
        public static string PostResponse(string url, string data)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Timeout = 30000;
            byte[] body = Encoding.UTF8.GetBytes(data ?? string.Empty);
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
