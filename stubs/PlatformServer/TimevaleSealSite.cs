// Stand-in for the Timevale seal service (default tsign.tseal.cn:80) that the Norravik COM host asks for a
// certificate's seals: POST /tgsign/rest/seal-rest!SOF_GetCertSeals.xml with <inDatas><userCert>B64</userCert></inDatas>.
// It reads the posted certificate and answers its company seal (type 1) and legal-representative seal (type 2),
// each a <Seal> document bound to the certificate serial; an unreadable or expired certificate is refused.
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace PlatformServer
{
    internal sealed class TimevaleSealSite : IPlatformSite
    {
        private const string Path = "/tgsign/rest/seal-rest!SOF_GetCertSeals.xml";

        public bool TryHandle(HttpListenerContext context)
        {
            if (!string.Equals(context.Request.Url.AbsolutePath, Path, StringComparison.Ordinal)) return false;
            Match match = Regex.Match(Http.ReadBody(context.Request), "<userCert>\\s*([A-Za-z0-9+/=\\s]+?)\\s*</userCert>");
            X509Certificate2 cert = null;
            try { if (match.Success) cert = new X509Certificate2(Convert.FromBase64String(Regex.Replace(match.Groups[1].Value, "\\s", ""))); }
            catch (Exception) { cert = null; }
            if (cert == null || cert.NotAfter < DateTime.Now)
            {
                Http.WriteText(context, 200, "text/xml; charset=utf-8", "<outDatas><retcode>1001</retcode><message>certificate invalid</message></outDatas>");
                return true;
            }
            string holder = cert.GetNameInfo(X509NameType.SimpleName, false);
            var body = new StringBuilder("<outDatas><retcode>0</retcode><message>ok</message><seallist>");
            body.Append(Seal(cert.SerialNumber, "1", holder + "公章"));
            body.Append(Seal(cert.SerialNumber, "2", holder + "法定代表人"));
            body.Append("</seallist></outDatas>");
            Http.WriteText(context, 200, "text/xml; charset=utf-8", body.ToString());
            return true;
        }

        private static string Seal(string serial, string type, string name)
        {
            string seal = "<Seal><Header><Version>1</Version></Header><PropertyInfo><type>" + type + "</type><cert>" + serial +
                "</cert><sealName>" + SecurityElement.Escape(name) + "</sealName></PropertyInfo></Seal>";
            return "<seal><sealData>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(seal)) + "</sealData></seal>";
        }
    }
}
