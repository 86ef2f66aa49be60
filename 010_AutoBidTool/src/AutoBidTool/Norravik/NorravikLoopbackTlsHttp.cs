using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace AutoBidTool.Norravik {
    internal static class NorravikLoopbackTlsHttp {
        internal static string PostJson(string url, string json, int timeoutMilliseconds, string origin = null) {
            Uri uri = new Uri(url);
            if (!string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(uri.Host, "127.0.0.1", StringComparison.OrdinalIgnoreCase) || uri.Port != 7688) {
                throw new InvalidOperationException("余杭本机 CA 托管 TLS 只允许访问 https://127.0.0.1:7688。");
            }
            using (TcpClient client = new TcpClient(AddressFamily.InterNetwork)) {
                client.SendTimeout = timeoutMilliseconds;
                client.ReceiveTimeout = timeoutMilliseconds;
                // The connect wait is capped at 5000 ms while reads and writes get the full
                // timeout; with 30000 the connect waits at most 5000 and each socket read may wait
                // 30000.
                IAsyncResult connect = client.BeginConnect(uri.Host, uri.Port, null, null);
                try {
                    if (!connect.AsyncWaitHandle.WaitOne(Math.Min(timeoutMilliseconds, 5000))) {
                        throw new TimeoutException("连接余杭本机 CA 服务超时。");
                    }
                    // EndConnect rethrows a connection failure such as a refused port that
                    // happened during the wait.
                    client.EndConnect(connect);
                } finally {
                    // The wait handle is closed in finally, whether the wait succeeded, timed out
                    // or threw.
                    connect.AsyncWaitHandle.Close();
                }
                using (NetworkStream raw = client.GetStream()) {
                    // The TLS layer reads and writes through this NetworkStream, so these timeouts
                    // bound each record read and write after the handshake.
                    raw.ReadTimeout = timeoutMilliseconds;
                    raw.WriteTimeout = timeoutMilliseconds;
                    Org.BouncyCastle.Tls.TlsClientProtocol protocol = new Org.BouncyCastle.Tls.TlsClientProtocol(raw);
                    try {
                        // The handshake must finish before protocol.Stream carries data, and the
                        // request must be fully written and flushed before Receive starts reading
                        // to end of stream.
                        protocol.Connect(new LoopbackTlsClient());
                        Send(protocol.Stream, uri, json ?? "", origin ?? NorravikTradingWorkflow.BaseUrl);
                        return Receive(protocol.Stream);
                    } finally {
                        // Errors from Close are swallowed so they cannot replace the returned body
                        // or the exception already in flight.
                        try { protocol.Close(); } catch { }
                    }
                }
            }
        }

        /// <summary>
        /// The body is UTF-8 without a BOM, so Content-Length matches the bytes written; for json
        /// "{}" it is 2. Host is fixed because PostJson admits only that address, and Referer is
        /// the origin followed by /toplogin.
        /// </summary>
        private static void Send(Stream stream, Uri uri, string json, string origin) {
            byte[] body = new UTF8Encoding(false).GetBytes(json);
            // An empty path and query fall back to "/" so the request line stays valid.
            string target = string.IsNullOrWhiteSpace(uri.PathAndQuery) ? "/" : uri.PathAndQuery;
            string head = "POST " + target + " HTTP/1.1\r\n" +
                "Host: 127.0.0.1:7688\r\n" +
                "Content-Type: application/json; charset=UTF-8\r\n" +
                "Accept: application/json, text/javascript, */*; q=0.01\r\n" +
                "Origin: " + origin + "\r\n" +
                "Referer: " + origin + "/toplogin\r\n" +
                "Connection: close\r\n" +
                "Content-Length: " + body.Length.ToString() + "\r\n\r\n";
            // Only the header block is ASCII; any non-ASCII JSON text travels in the separately
            // written UTF-8 body.
            byte[] requestHead = Encoding.ASCII.GetBytes(head);
            stream.Write(requestHead, 0, requestHead.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        /// <summary>
        /// The whole response is buffered in memory before anything is parsed. The missing
        /// close_notify is tolerated only when some bytes arrived; with an empty buffer that
        /// exception propagates.
        /// </summary>
        private static string Receive(Stream stream) {
            byte[] all;
            using (MemoryStream buffer = new MemoryStream()) {
                byte[] chunk = new byte[8192];
                int count;
                // Mono mend: a Mono SslStream server closes without a TLS close_notify; the length checks below still catch a cut answer.
                try { while ((count = stream.Read(chunk, 0, chunk.Length)) > 0) buffer.Write(chunk, 0, count); }
                catch (Org.BouncyCastle.Tls.TlsNoCloseNotifyException) when (buffer.Length > 0) { }
                all = buffer.ToArray();
            }
            // Headers end at the first CRLF CRLF and the body starts 4 bytes after it.
            int split = Find(all, new byte[] { 13, 10, 13, 10 });
            if (split < 0) throw new InvalidDataException("余杭本机 CA 服务未返回完整 HTTP 响应头。");
            string[] lines = Encoding.ASCII.GetString(all, 0, split).Split(new[] { "\r\n" }, StringSplitOptions.None);
            // For "HTTP/1.1 204 No Content" the code 204 passes; for "HTTP/1.1 404 Not Found" the
            // message carries 404; a status line with no space reports "unknown".
            string[] status = lines[0].Split(' ');
            int code;
            if (status.Length < 2 || !int.TryParse(status[1], out code) || code < 200 || code >= 300) {
                throw new InvalidDataException("余杭本机 CA 服务返回 HTTP " + (status.Length < 2 ? "unknown" : status[1]) + "。");
            }
            // Header names compare case-insensitively, a repeated header keeps its last value, and
            // lines with no colon or a leading colon are skipped.
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1)) {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            byte[] encoded = all.Skip(split + 4).ToArray();
            string encoding;
            // Any Transfer-Encoding value containing "chunked" in any case switches to chunk
            // decoding, and Content-Length is then ignored.
            bool chunked = headers.TryGetValue("Transfer-Encoding", out encoding) && encoding.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
            if (chunked) encoded = DecodeChunked(encoded);
            string contentLength;
            int expected;
            // A body shorter than a parseable Content-Length throws; a longer one is trimmed
            // below. For Content-Length 10 with 12 bytes received, the first 10 are returned, and
            // an unparseable Content-Length keeps every byte.
            if (!chunked && headers.TryGetValue("Content-Length", out contentLength) && int.TryParse(contentLength, out expected) && encoded.Length < expected) {
                throw new InvalidDataException("余杭本机 CA 服务响应体不完整。");
            }
            int bodyLength = !chunked && headers.ContainsKey("Content-Length") && int.TryParse(headers["Content-Length"], out expected)
                ? Math.Min(expected, encoded.Length)
                : encoded.Length;
            // The body is decoded as UTF-8 whatever charset the headers name.
            return Encoding.UTF8.GetString(encoded, 0, bodyLength);
        }

        /// <summary>
        /// Walks size line, data and CRLF for each chunk and stops at a zero-size chunk, ignoring
        /// anything after it. For "3\r\nabc\r\n0\r\n\r\n" the size line ends at 1, offset moves to
        /// 3, "abc" is written, and the CRLF at 6 is checked. The loop then steps to 8, where size
        /// 0 ends decoding with output "abc".
        /// </summary>
        private static byte[] DecodeChunked(byte[] encoded) {
            using (MemoryStream output = new MemoryStream()) {
                // The += 2 steps over the CRLF that the previous pass verified after the chunk
                // data.
                for (int offset = 0; offset < encoded.Length; offset += 2) {
                    int line = Find(encoded, new byte[] { 13, 10 }, offset);
                    if (line < 0) throw new InvalidDataException("余杭本机 CA chunked 响应无效。");
                    int length;
                    // Chunk extensions after ';' are dropped; the size is hex, so "1A" gives 26.
                    string size = Encoding.ASCII.GetString(encoded, offset, line - offset).Split(';')[0];
                    // HexNumber parsing can wrap, for example "FFFFFFFF" parses as -1, which is
                    // why a negative length is rejected here.
                    if (!int.TryParse(size, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out length) || length < 0) {
                        throw new InvalidDataException("余杭本机 CA chunk 长度无效。");
                    }
                    offset = line + 2;
                    if (length == 0) break;
                    // The check also covers the two terminator bytes, so the index reads after the
                    // data stay inside the buffer.
                    if (offset + length + 2 > encoded.Length) throw new InvalidDataException("余杭本机 CA chunk 数据不完整。");
                    output.Write(encoded, offset, length);
                    offset += length;
                    if (encoded[offset] != 13 || encoded[offset + 1] != 10) throw new InvalidDataException("余杭本机 CA chunk 终止符无效。");
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Plain forward byte search from start, negative starts clamped to 0; it returns the first
        /// match index or -1 when the pattern does not fit or is absent.
        /// </summary>
        private static int Find(byte[] source, byte[] value, int start = 0) {
            for (int i = Math.Max(0, start); i <= source.Length - value.Length; i++) {
                bool match = true;
                for (int j = 0; j < value.Length; j++) if (source[i + j] != value[j]) { match = false; break; }
                if (match) return i;
            }
            return -1;
        }

        /// <summary>
        /// Restricts the handshake to TLS 1.2 with BouncyCastle's own crypto and offers no client
        /// certificate, since GetClientCredentials returns null.
        /// </summary>
        private sealed class LoopbackTlsClient : Org.BouncyCastle.Tls.DefaultTlsClient {
            internal LoopbackTlsClient() : base(new Org.BouncyCastle.Tls.Crypto.Impl.BC.BcTlsCrypto()) { }
            public override Org.BouncyCastle.Tls.TlsAuthentication GetAuthentication() { return new LoopbackAuthentication(); }
            protected override Org.BouncyCastle.Tls.ProtocolVersion[] GetSupportedVersions() {
                return Org.BouncyCastle.Tls.ProtocolVersion.TLSv12.Only();
            }
        }

        private sealed class LoopbackAuthentication : Org.BouncyCastle.Tls.TlsAuthentication {
            /// <summary>
            /// The handshake fails only when the server presents no certificate or an empty one;
            /// the certificate's issuer, validity and name are not inspected here.
            /// </summary>
            public void NotifyServerCertificate(Org.BouncyCastle.Tls.TlsServerCertificate serverCertificate) {
                if (serverCertificate == null || serverCertificate.Certificate == null || serverCertificate.Certificate.IsEmpty) {
                    throw new IOException("余杭本机 CA TLS 服务未提供证书。");
                }
            }
            public Org.BouncyCastle.Tls.TlsCredentials GetClientCredentials(Org.BouncyCastle.Tls.CertificateRequest certificateRequest) { return null; }
        }
    }
}
