/*
 * Plain data holders for HTTP traffic: a response with its status, text, raw bytes, content
 * headers and final URI, and a request specification.
 */
using System;
using System.Collections.Generic;

namespace AutoBidTool.Selsarix
{
    internal sealed class SelsarixHttpResponse
    {
        internal int StatusCode;
        internal string Text;
        internal byte[] Bytes;
        internal string ContentType;
        internal string ContentDisposition;
        internal Uri FinalUri;
    }

    internal sealed class SelsarixRequestSpec
    {
        internal string Method;
        internal Uri Uri;
        /// <summary>
        /// Header names are compared ignoring case, so "Accept" and "accept" share one entry.
        /// </summary>
        internal IDictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal byte[] Body;
        internal string ContentType;
        internal bool Navigation;
    }
}
