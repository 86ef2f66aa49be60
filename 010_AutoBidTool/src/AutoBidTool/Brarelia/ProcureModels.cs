using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AutoBidTool.Brarelia
{
    internal sealed class SignInException : Exception
    {
        public string Code { get; private set; }

        public SignInException(string code, string message) : base(message)
        {
            Code = code;
        }

        public SignInException(string code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }
    }

    internal sealed class SubmitBidException : Exception
    {
        public string Code { get; private set; }

        public SubmitBidException(string code, string message) : base(message)
        {
            Code = code;
        }

        public SubmitBidException(string code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }
    }

    internal sealed class SignInRequest
    {
        public string ProjectCode;
        public string CaPin;
        public string ContactName;
        public string ContactPhone;

        public static SignInRequest FromDictionary(IDictionary<string, object> json)
        {
            if (json == null)
                throw new SignInException("INVALID_JSON", "Request body is empty or invalid JSON.");
            return new SignInRequest
            {
                ProjectCode = RequestValues.Get(json, "project-code"),
                CaPin = RequestValues.Get(json, "ca-pin"),
                ContactName = RequestValues.Get(json, "contact-name"),
                ContactPhone = RequestValues.Get(json, "contact-phone")
            };
        }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(ProjectCode))
                throw new SignInException("REQUIRED_FIELD_MISSING", "project-code is required.");
            if (string.IsNullOrWhiteSpace(CaPin))
                throw new SignInException("REQUIRED_FIELD_MISSING", "ca-pin is required.");
        }
    }

    internal sealed class SubmitBidRequest
    {
        public string ProjectCode;
        public string CaPin;
        public string BidFile;

        public static SubmitBidRequest FromDictionary(IDictionary<string, object> json)
        {
            if (json == null)
                throw new SubmitBidException("INVALID_JSON", "Request body is empty or invalid JSON.");
            return new SubmitBidRequest
            {
                ProjectCode = RequestValues.Get(json, "project-code"),
                CaPin = RequestValues.Get(json, "ca-pin"),
                BidFile = RequestValues.Get(json, "bid-file")
            };
        }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(ProjectCode))
                throw new SubmitBidException("REQUIRED_FIELD_MISSING", "project-code is required.");
            if (string.IsNullOrWhiteSpace(CaPin))
                throw new SubmitBidException("REQUIRED_FIELD_MISSING", "ca-pin is required.");
            if (string.IsNullOrWhiteSpace(BidFile))
                throw new SubmitBidException("REQUIRED_FIELD_MISSING", "bid-file is required.");
            if (!File.Exists(BidFile))
                throw new SubmitBidException("BID_FILE_NOT_FOUND", "bid-file not found: " + BidFile);
        }
    }

    internal sealed class SignInResult
    {
        public bool Success;
        public string ProjectCode;
        public string ProjectName;
        public string Error;
        public string ErrorMessage;
        public DateTime Timestamp = DateTime.Now;
    }

    internal sealed class SubmitBidResult
    {
        public bool Success;
        public string ProjectCode;
        public string ProjectName;
        public string Error;
        public string ErrorMessage;
        public DateTime Timestamp = DateTime.Now;
    }

    internal static class RequestValues
    {
        public static string Get(IDictionary<string, object> json, string key)
        {
            object value;
            if (json == null || !json.TryGetValue(key, out value) || value == null)
            {
                value = null;
                if (json == null || !json.TryGetValue(key.Replace('-', '_'), out value) || value == null)
                    return null;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }
    }
}
