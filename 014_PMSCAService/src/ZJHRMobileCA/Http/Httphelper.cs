/*
 * Sends a JSON string by HTTP POST and returns the response text, or null when anything throws.
 * QrCodeViewModel uses it for every request to the remote QR service.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace PMSCAService.ZJHRMobileCA.Http
{
    public class Httphelper
    {
        public string HttpPost(string Url, string postDataStr)
        {
            try
            {
                HttpWebRequest r = HttpWebRequest.Create(Url) as HttpWebRequest;
                r.Method = "POST";
                r.ContentType = "application/json;charset=utf-8";
                // The body is written as ASCII, one byte per character, which keeps ContentLength
                // equal to postDataStr.Length. A non-ASCII character is sent as '?'.
                r.ContentLength = postDataStr.Length;
                using (StreamWriter writer = new StreamWriter(r.GetRequestStream(), Encoding.ASCII))
                {
                    writer.Write(postDataStr);
                    writer.Flush();
                }
                using (HttpWebResponse resp = r.GetResponse() as HttpWebResponse)
                {
                    // The reply is decoded with the encoding named in Content-Encoding, falling
                    // back to UTF-8 when that header is missing or empty.
                    String encoding = resp.ContentEncoding;
                    if (encoding == null || encoding.Length < 1)
                    {
                        encoding = "UTF-8"; //默认编码  
                    }
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.GetEncoding(encoding)))
                    {
                        string Results = sr.ReadToEnd();
                        return Results;
                    }
                }
            }
            catch (Exception)
            {
                // Null covers every failure, including the WebException for a non-success status.
                // The view model's empty checks treat null as no reply.
                return null;
            }
        }

    }
}
