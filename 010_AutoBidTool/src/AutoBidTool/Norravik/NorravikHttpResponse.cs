/*
 * Holds one HTTP response's status code, body as text and bytes, content headers and final URI.
 */
using System;

namespace AutoBidTool.Norravik
{
    internal sealed class NorravikHttpResponse
    {
        public int StatusCode;
        public string Text;
        public byte[] Bytes;
        public string ContentType;
        public string ContentDisposition;
        public Uri FinalUri;
    }
}
