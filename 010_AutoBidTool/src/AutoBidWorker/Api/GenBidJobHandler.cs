/*
 * Handles the gen_bid step. It sets up logging and assembly resolution, then parses and validates
 * the JSON body into a request. Next it creates the output directories, converts the request to
 * options, and runs the Brarelia bid workflow. The result starts out as failed, and every
 * exception type is caught and mapped to an error code, so Handle returns JSON rather than
 * throwing. ToJson builds that JSON by concatenating strings, using Quote for escaping and forward
 * slashes in paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidTool.Brarelia;
using AutoBidShared;

namespace AutoBidWorker.Api
{
    internal sealed class GenBidJobHandler
    {
        private readonly string _baseDir;

        public GenBidJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        public string Handle(string body)
        {
            // If anything throws before the workflow returns, the catch blocks fill in only the
            // error fields on this failed result.
            GenBidResult result = new GenBidResult { Success = false };
            try
            {
                AutoBidTool.Brarelia.Logger.Init(_baseDir);
                AssemblyResolver.Init(_baseDir);
                GenBidRequest request = ParseRequest(body);
                request.Validate();
                EnsureOutputDirectory(request);

                GenBidOptions options = request.ToOptions();
                options.Validate();
                options.EnsureOutputDirectories();

                var workflow = new BrareliaBidWorkflow(_baseDir);
                result = workflow.GenerateBid(options);
            }
            catch (GenBidException ex)
            {
                // A GenBidException whose inner chain holds a FileNotFoundException with a file
                // name reports DEPENDENCY_MISSING instead of its own code.
                result.Error = ContainsAssemblyLoadFailure(ex) ? "DEPENDENCY_MISSING" : ex.Code;
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("gen_bid failed. Code=" + ex.Code + ", Message=" + ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                // A FileNotFoundException that names a file is treated as a missing dependency;
                // one without a file name is treated as a bad request.
                result.Error = IsAssemblyLoadFailure(ex) ? "DEPENDENCY_MISSING" : "INVALID_REQUEST";
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("gen_bid file validation failed.", ex);
            }
            catch (TimeoutException ex)
            {
                result.Error = "TIMEOUT";
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("gen_bid timeout.", ex);
            }
            catch (Exception ex)
            {
                result.Error = ContainsAssemblyLoadFailure(ex) ? "DEPENDENCY_MISSING" : "UNKNOWN";
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("gen_bid failed with unknown error.", ex);
            }
            return ToJson(result);
        }

        /// <summary>
        /// An empty body fails at once. If the first parse fails, it is retried once with every
        /// backslash inside strings doubled. If the retry also fails, the error reported carries
        /// the first parse exception. A body that is valid JSON but not an object also takes the
        /// retry path before failing.
        /// </summary>
        private static GenBidRequest ParseRequest(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                throw new GenBidException("INVALID_JSON", "Request body is empty.");
            }
            IDictionary<string, object> values;
            try
            {
                values = DeserializeObject(body);
            }
            catch (Exception ex)
            {
                try
                {
                    values = DeserializeObject(EscapeBackslashesInJsonStrings(body));
                }
                catch
                {
                    throw new GenBidException("INVALID_JSON", "Invalid JSON body. Use JSON format and escape Windows paths as D:/dir/file or D:\\\\dir\\\\file.", ex);
                }
            }
            return GenBidRequest.FromDictionary(values);
        }

        private static IDictionary<string, object> DeserializeObject(string body)
        {
            var serializer = new JavaScriptSerializer();
            var values = serializer.DeserializeObject(body) as IDictionary<string, object>;
            if (values == null)
            {
                throw new GenBidException("INVALID_JSON", "JSON body must be an object.");
            }
            return values;
        }

        /// <summary>
        /// Doubles every backslash found between quote characters, so raw Windows paths become
        /// valid JSON escapes. Example: {"p":"D:\dir"} becomes {"p":"D:\\dir"}. Quote characters
        /// toggle the in-string state, and characters outside strings are copied as they are.
        /// </summary>
        private static string EscapeBackslashesInJsonStrings(string json)
        {
            var sb = new StringBuilder(json.Length + 32);
            bool inString = false;
            foreach (char c in json)
            {
                if (!inString)
                {
                    sb.Append(c);
                    if (c == '"') inString = true;
                    continue;
                }

                if (c == '\\')
                {
                    sb.Append(@"\\");
                    continue;
                }

                sb.Append(c);
                if (c == '"') inString = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates OutDir and the signed PDF's parent folder if they are missing. A signed PDF path
        /// with no directory part yields a blank name, which is skipped. Any failure here becomes
        /// OUTPUT_DIR_INVALID.
        /// </summary>
        private static void EnsureOutputDirectory(GenBidRequest request)
        {
            try
            {
                if (!Directory.Exists(request.OutDir))
                {
                    Directory.CreateDirectory(request.OutDir);
                }
                string signedDir = Path.GetDirectoryName(request.SignedPdfOut);
                if (!string.IsNullOrWhiteSpace(signedDir) && !Directory.Exists(signedDir))
                {
                    Directory.CreateDirectory(signedDir);
                }
            }
            catch (Exception ex)
            {
                throw new GenBidException("OUTPUT_DIR_INVALID", "Failed to create output directory.", ex);
            }
        }

        /// <summary>
        /// On success, error is the JSON literal null and a data object holds signed_pdf and
        /// bid-file. On failure, error falls back to "UNKNOWN" when blank, and error_message is
        /// added.
        /// </summary>
        private static string ToJson(GenBidResult result)
        {
            string error = result.Success ? "null" : Quote(string.IsNullOrWhiteSpace(result.Error) ? "UNKNOWN" : result.Error);
            string json = "{" +
                "\"step\":\"gen_bid\"" +
                ",\"success\":" + (result.Success ? "true" : "false") +
                ",\"project_code\":" + Quote(result.ProjectCode) +
                ",\"project_name\":" + Quote(result.ProjectName) +
                ",\"timestamp\":" + Quote(result.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss")) +
                ",\"error\":" + error;
            if (result.Success)
            {
                json += ",\"data\":{" +
                    "\"signed_pdf\":" + Quote(NormalizeJsonPath(result.SignedPdf)) +
                    ",\"bid-file\":" + Quote(NormalizeJsonPath(result.BidFile)) +
                    "}";
            }
            else
            {
                json += ",\"error_message\":" + Quote(result.ErrorMessage);
            }
            json += "}";
            return json;
        }

        private static string NormalizeJsonPath(string path)
        {
            return (path ?? "").Replace('\\', '/');
        }

        /// <summary>
        /// Backslashes are escaped first so that the escapes added next are not doubled. Null is
        /// written as an empty string.
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null) value = "";
            return "\"" + value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n") + "\"";
        }

        /// <summary>
        /// A FileNotFoundException carrying a file name is taken as an assembly load failure.
        /// </summary>
        private static bool IsAssemblyLoadFailure(FileNotFoundException ex)
        {
            return !string.IsNullOrWhiteSpace(ex.FileName);
        }

        /// <summary>
        /// Walks the exception and its InnerException chain, stopping at the first match.
        /// </summary>
        private static bool ContainsAssemblyLoadFailure(Exception ex)
        {
            while (ex != null)
            {
                var fileEx = ex as FileNotFoundException;
                if (fileEx != null && IsAssemblyLoadFailure(fileEx))
                {
                    return true;
                }
                ex = ex.InnerException;
            }
            return false;
        }
    }
}
