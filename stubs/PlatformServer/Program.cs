// Stand-in server for the outside web services the product talks to (see the README's Stand-ins).
// One HttpListener on 127.0.0.1; each outside site is one IPlatformSite class in its own file,
// registered in Program.CreateSites. Run: mono out/stubs/PlatformServer/PlatformServer.exe [--port N] [--name value ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace PlatformServer
{
    /// <summary>One outside site served by the stand-in.</summary>
    internal interface IPlatformSite
    {
        /// <summary>Handles the request when it belongs to this site; false leaves it to the next site.</summary>
        bool TryHandle(HttpListenerContext context);
    }

    /// <summary>Command-line options: --name value pairs.</summary>
    internal sealed class ServerOptions
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ServerOptions(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--", StringComparison.Ordinal)) continue;
                string name = args[i].Substring(2);
                _values[name] = i + 1 < args.Length && !args[i + 1].StartsWith("--", StringComparison.Ordinal) ? args[++i] : "true";
            }
        }

        public string BaseDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public string Get(string name, string defaultValue)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(Get(name, ""), out value) ? value : defaultValue;
        }
    }

    internal static class Program
    {
        private static List<IPlatformSite> CreateSites(ServerOptions options, string baseUrl)
        {
            return new List<IPlatformSite>
            {
                new CloudApiSite(options, baseUrl),
                new TimevaleSealSite(),
                new CommkeyLockPeriodSite(),
                new CaCenterSite(options),
                new SelsarixSite(options),
                new NorravikSite(options),
                new BrareliaSite(options),
                new ValtatoSite(options)
            };
        }

        private static int Main(string[] args)
        {
            var options = new ServerOptions(args);
            int port = options.GetInt("port", 8600);
            string baseUrl = "http://127.0.0.1:" + port + "/";
            List<IPlatformSite> sites;
            try
            {
                sites = CreateSites(options, baseUrl);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("PlatformServer: " + ex.Message);
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine("LISTENING " + baseUrl);
            Console.Out.Flush();
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { Serve(context, sites); });
            }
            return 0;
        }

        private static void Serve(HttpListenerContext context, List<IPlatformSite> sites)
        {
            try
            {
                foreach (IPlatformSite site in sites)
                {
                    if (site.TryHandle(context))
                    {
                        return;
                    }
                }
                Http.WriteText(context, 404, "text/plain", "Not found: " + context.Request.Url.AbsolutePath);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + ": " + ex);
                try { Http.WriteText(context, 500, "text/plain", ex.Message); } catch { }
            }
        }
    }

    /// <summary>Small request/response helpers shared by the sites.</summary>
    internal static class Http
    {
        public static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static IDictionary<string, object> ReadJsonBody(HttpListenerRequest request)
        {
            string body = ReadBody(request);
            if (string.IsNullOrWhiteSpace(body)) return new Dictionary<string, object>();
            return Json.DeserializeObject(body) as IDictionary<string, object> ?? new Dictionary<string, object>();
        }

        public static void WriteJson(HttpListenerContext context, int status, object value)
        {
            WriteText(context, status, "application/json; charset=utf-8", Json.Serialize(value));
        }

        public static void WriteText(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.OutputStream.Close();
        }

        public static string GetString(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value != null ? Convert.ToString(value).Trim() : "";
        }
    }
}
