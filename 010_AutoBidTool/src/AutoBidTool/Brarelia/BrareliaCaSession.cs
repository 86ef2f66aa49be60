using System;
using System.Collections.Generic;

namespace AutoBidTool.Brarelia
{
    internal enum BrareliaCaSessionFailure
    {
        Pin,
        Certificate
    }

    internal sealed class BrareliaCaSessionException : Exception
    {
        public BrareliaCaSessionFailure Failure { get; private set; }

        public BrareliaCaSessionException(BrareliaCaSessionFailure failure, string message) : base(message)
        {
            Failure = failure;
        }

        public BrareliaCaSessionException(BrareliaCaSessionFailure failure, string message, Exception inner) : base(message, inner)
        {
            Failure = failure;
        }
    }

    internal interface ITgCertManagerInvoker : IDisposable
    {
        string GetCertList(string filterCondition);
        void EnablePinCache();
        string VerifyPin(string certificateSerial, string pin);
        string GetLastError();
    }

    internal interface ITgCertManagerInvokerFactory
    {
        ITgCertManagerInvoker Create();
    }

    /// <summary>One platform response: decoded text, raw bytes, and the headers the flows read.</summary>
    internal sealed class BrareliaHttpResponse
    {
        public string Text;
        public byte[] Body;
        public string ContentType;
        public string ContentDisposition;
        public Uri ResponseUri;
        public System.Net.HttpStatusCode StatusCode;
    }

    /// <summary>
    /// The one setting that points the Brarelia sites at another server: the environment variable
    /// AUTOBID_PLATFORM_BASE_URL (the platform setting the other regions read, e.g. http://127.0.0.1:8600).
    /// When set, https://host/path becomes {setting}/host/path; unset, the named host stays.
    /// </summary>
    internal static class BrareliaEndpoints
    {
        internal const string Variable = "AUTOBID_PLATFORM_BASE_URL";

        internal static string Resolve(string url)
        {
            string target = Environment.GetEnvironmentVariable(Variable);
            Uri uri;
            if (string.IsNullOrWhiteSpace(target) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsLoopback) return url;
            return target.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
        }
    }
}
