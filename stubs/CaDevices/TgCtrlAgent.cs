// Stand-in for the local CA agent (TGCtrlApi, https://127.0.0.1:7688/TGCtrlApi) that the CA bundle's ESignCA adapter,
// the Valtato CLI and the worker's platform flows call: JSON {serverName, funcName, param} in, {errorCode, errorMsg,
// result} out. It serves the functions those callers use with the soft test key (TestKey): certificate list and
// selection, PIN check, sign/verify data, public-key encrypt / private-key decrypt, seal list, sign a PDF and read its
// signatures. TLS uses a loopback certificate it makes and, like the real agent's installer, adds to the user's trust store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace CaStandIn
{
    public sealed partial class TgCtrlAgent : IDisposable
    {
        public const int DefaultPort = 7688;
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private Func<string, string> _handler;
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private System.Security.Cryptography.X509Certificates.X509Certificate2 _tls;
        private volatile bool _stopped;
        private static readonly object SharedLock = new object();
        private static TgCtrlAgent _shared;
        private static int _sharedUsers;

        public int Port { get; private set; }

        public static TgCtrlAgent Start(int port = DefaultPort)
        {
            var agent = new TgCtrlAgent { Port = port, _tls = TlsCertificate.LoadOrMake() };
            agent._handler = agent.Handle;
            TestKey.Open();
            agent.Listen(IPAddress.Loopback);
            try { agent.Listen(IPAddress.IPv6Loopback); } catch (SocketException) { }
            return agent;
        }

        /// <summary>One agent per process on the default port, shared by callers; each Release ends one use.</summary>
        public static IDisposable Acquire()
        {
            lock (SharedLock)
            {
                if (_sharedUsers == 0)
                {
                    // An agent another process runs (TgCtrlAgent.exe) on the port serves the callers as well.
                    try { _shared = Start(); }
                    catch (SocketException error) when (error.SocketErrorCode == SocketError.AddressAlreadyInUse) { _shared = null; }
                }
                _sharedUsers++;
                return new Release();
            }
        }

        private sealed class Release : IDisposable
        {
            private int _done;
            public void Dispose()
            {
                if (Interlocked.Exchange(ref _done, 1) != 0) return;
                lock (SharedLock)
                {
                    if (--_sharedUsers == 0 && _shared != null) { _shared.Dispose(); _shared = null; }
                }
            }
        }

        private void Listen(IPAddress address)
        {
            var listener = new TcpListener(address, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listeners.Add(listener);
            new Thread(() => Accept(listener)) { IsBackground = true, Name = "TgCtrlAgent " + address }.Start();
        }

        private void Accept(TcpListener listener)
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream(), false))
                {
                    client.ReceiveTimeout = client.SendTimeout = 30000;
                    ssl.AuthenticateAsServer(_tls, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                    string head = ReadHead(ssl);
                    if (head == null) return;
                    int length = 0;
                    foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
                    {
                        int colon = line.IndexOf(':');
                        if (colon <= 0) continue;
                        string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                        if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) int.TryParse(value, out length);
                        if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase)) Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = new byte[length];
                    for (int read = 0, n; read < length; read += n)
                    {
                        n = ssl.Read(body, read, length - read);
                        if (n <= 0) return;
                    }
                    byte[] reply = Encoding.UTF8.GetBytes(_handler(Encoding.UTF8.GetString(body)));
                    Write(ssl, "HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(reply, 0, reply.Length);
                    ssl.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        private static string ReadHead(Stream stream)
        {
            var buffer = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                buffer.WriteByte((byte)b);
                byte[] data = buffer.GetBuffer();
                long n = buffer.Length;
                if (n >= 4 && data[n - 4] == '\r' && data[n - 3] == '\n' && data[n - 2] == '\r' && data[n - 1] == '\n')
                    return Encoding.ASCII.GetString(data, 0, (int)n);
            }
            return null;
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>One request: the JSON envelope in, the JSON envelope out.</summary>
        public string Handle(string request)
        {
            string function = "", server = "";
            try
            {
                var envelope = (IDictionary<string, object>)_json.DeserializeObject(request);
                function = Text(envelope, "funcName");
                server = Text(envelope, "serverName");
                string param = Text(envelope, "param");
                var args = param.Length == 0 ? new Dictionary<string, object>() : (IDictionary<string, object>)_json.DeserializeObject(param);
                object result = Call(function, args);
                return Reply(0, "成功", function, server, result is string ? (string)result : _json.Serialize(result));
            }
            catch (AgentError error)
            {
                return Reply(error.Code, error.Message, function, server, "");
            }
            catch (Exception error)
            {
                return Reply(10001, "参数错误：" + error.Message, function, server, "");
            }
        }

        private string Reply(long code, string message, string function, string server, string result)
        {
            return _json.Serialize(new Dictionary<string, object>
            {
                { "errorCode", code }, { "errorMsg", message }, { "funcName", function }, { "serverName", server }, { "result", result }
            });
        }

        private sealed class AgentError : Exception
        {
            public readonly long Code;
            public AgentError(long code, string message) : base(message) { Code = code; }
        }

        private static string Text(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : "";
        }

        private object Call(string function, IDictionary<string, object> args)
        {
            TestKey key = TestKey.Open();
            switch (function)
            {
                case "GetVersionInfo":
                    return new Dictionary<string, object> { { "version", "stand-in 1.0" } };
                case "selectCert":
                    return CertInfo(key);
                case "getCertList":
                    return new Dictionary<string, object> { { "certData", new[] { CertInfo(key) } } };
                case "VerifyPin":
                    Own(key, Text(args, "certSN"));
                    if (!key.CheckPin(Text(args, "pin"))) throw new AgentError(10040, "PIN码错误");
                    return new Dictionary<string, object> { { "errorCode", "0" } };
                case "SignData":
                    Own(key, Text(args, "certSN"));
                    return new Dictionary<string, object>
                    {
                        { "errorCode", "0" }, { "signCertB64", key.SignCertB64 },
                        { "signValueB64", Convert.ToBase64String(key.Sign(Convert.FromBase64String(Text(args, "originalB64")))) }
                    };
                case "VerifyData":
                    bool valid = TestKey.Verify(Convert.FromBase64String(Text(args, "signCertB64")), Convert.FromBase64String(Text(args, "originalB64")), Base64OrEmpty(Text(args, "signValueB64")));
                    return new Dictionary<string, object> { { "errorCode", valid ? "0" : "10051" }, { "errorMsg", valid ? "成功" : "验签失败" } };
                case "PubKeyEncrypt":
                    return Convert.ToBase64String(TestKey.Encrypt(Convert.FromBase64String(Text(args, "certB64")), Convert.FromBase64String(Text(args, "plainTextB64"))));
                case "PriKeyDecrypt":
                    if (Text(args, "certSN").Length > 0) Own(key, Text(args, "certSN"));
                    byte[] plain = key.Decrypt(Base64OrEmpty(Text(args, "cipherTextB64")));
                    if (plain == null) throw new AgentError(10052, "解密失败：密文不是发给本证书的");
                    return Convert.ToBase64String(plain);
                case "TG_GetSealList":
                    var query = (IDictionary<string, object>)_json.DeserializeObject(Text(args, "jsonParam"));
                    Own(key, Text(query, "certSN"));
                    return new Dictionary<string, object> { { "sealList", Seals(key) } };
                case "SignPDF":
                    SignPdf(key, (IDictionary<string, object>)_json.DeserializeObject(Text(args, "signParam")));
                    return "";
                case "GetPDFSignInfo":
                    return PdfSignInfo(Text(args, "filePath"));
                default:
                    throw new AgentError(10002, "不支持的接口：" + function);
            }
        }

        private static byte[] Base64OrEmpty(string text)
        {
            try { return Convert.FromBase64String(text); }
            catch (FormatException) { return new byte[0]; }
        }

        private static void Own(TestKey key, string serial)
        {
            if (!string.Equals(serial, key.Serial, StringComparison.OrdinalIgnoreCase)) throw new AgentError(10030, "未找到证书：" + serial);
        }

        private static IDictionary<string, object> CertInfo(TestKey key)
        {
            return new Dictionary<string, object>
            {
                { "certSerial", key.Serial }, { "certSN", key.Serial }, { "certBase64", key.SignCertB64 }, { "encryptCertBase64", key.EncCertB64 },
                { "encCertConName", key.EncCert.SerialNumber.ToString(16).ToUpperInvariant() },
                { "certSubjectCn", key.Company }, { "certSubjectO", key.Company }, { "certSubjectOu", key.OrgCode }, { "certSubjectC", "CN" },
                { "certSubjectDn", key.SignCert.SubjectDN.ToString() }, { "certIssuerDn", key.SignCert.IssuerDN.ToString() }, { "certIssuerCn", "AutoBid Test CA" },
                { "certNotbefore", key.SignCert.NotBefore.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") },
                { "certAfter", key.SignCert.NotAfter.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") },
                { "certSignalg", "SHA256withRSA" }, { "certVersion", "3" }, { "certSCCode", key.OrgCode }, { "certIDNum", key.OrgCode },
                { "ukeySN", key.UKeySerial }, { "CAType", 1 }, { "ProviderName", "AutoBid Test CA" }
            };
        }

        public void Dispose()
        {
            _stopped = true;
            foreach (var listener in _listeners) listener.Stop();
            _listeners.Clear();
        }
    }
}
