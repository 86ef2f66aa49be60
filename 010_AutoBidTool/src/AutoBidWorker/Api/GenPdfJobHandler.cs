/*
 * Runs one PDF-generation request from a JSON body and always answers with a hand-built JSON
 * status string instead of throwing. Handle sets up logging, parses and validates the request, and
 * records the resolved project name. It then replaces the whole result with the one
 * BrareliaPdfGenerator returns. Every exception is caught and turned into an error code and
 * message, so the caller only ever receives JSON. ToJson writes either a data block with
 * forward-slash file paths or an error_message, never both.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Brarelia;
using Logger = AutoBidTool.Brarelia.Logger;

namespace AutoBidWorker.Api
{
    internal sealed class GenPdfJobHandler
    {
        private readonly string _baseDir;

        public GenPdfJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        public string Handle(string body)
        {
            // Starting from a failed result means any exception below leaves Success false, and
            // the project name resolved before generation still appears in the error JSON if
            // generation throws.
            var result = new GenPdfResult {Success = false};
            try
            {
                Logger.Init(_baseDir);
                var request = ParseRequest(body);
                request.Validate();
                result.ProjectName = request.ResolveProjectName();

                var generator = new BrareliaPdfGenerator(_baseDir);
                result = generator.Generate(request);
            }
            catch (GenPdfException ex)
            {
                // GenPdfException carries its own code, such as INVALID_JSON from parsing, and
                // that code becomes the error field.
                result.Error = ex.Code;
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("gen_pdf failed. Code=" + ex.Code + ", Message=" + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as UNKNOWN with its raw message.
                result.Error = "UNKNOWN";
                result.ErrorMessage = ex.Message;
                AutoBidShared.Logger.Error("gen_pdf failed with unknown error.", ex);
            }

            return ToJson(result);
        }

        private static GenPdfRequest ParseRequest(string body)
        {
            // Null, empty and whitespace-only bodies are rejected before the serializer runs.
            if (string.IsNullOrWhiteSpace(body))
            {
                throw new GenPdfException("INVALID_JSON", "Request body is empty.");
            }

            try
            {
                var serializer = new JavaScriptSerializer();
                // A JSON array or a bare value does not deserialize to a dictionary, so the cast
                // yields null and the body is rejected as not an object.
                var raw = serializer.DeserializeObject(body) as IDictionary<string, object>;
                if (raw == null)
                {
                    throw new GenPdfException("INVALID_JSON", "JSON body must be an object.");
                }
                return GenPdfRequest.FromDictionary(raw);
            }
            catch (GenPdfException)
            {
                // Rethrown unchanged so that codes raised here or inside FromDictionary are not
                // replaced by the generic INVALID_JSON wrapper below.
                throw;
            }
            catch (Exception ex)
            {
                throw new GenPdfException("INVALID_JSON", "Invalid JSON body.", ex);
            }
        }

        private static string ToJson(GenPdfResult result)
        {
            // On success error is the bare JSON literal null; on failure a blank code is still
            // written as "UNKNOWN".
            var error = result.Success ? "null" : Quote(string.IsNullOrWhiteSpace(result.Error) ? "UNKNOWN" : result.Error);
            // The timestamp is written without a UTC offset.
            var json =
                "{" +
                "\"step\":\"gen_pdf\"," +
                "\"success\":" + (result.Success ? "true" : "false") + "," +
                "\"project_name\":" + Quote(result.ProjectName) + "," +
                "\"timestamp\":" + Quote(result.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss")) + "," +
                "\"error\":" + error;

            if (result.Success)
            {
                json +=
                    ",\"data\":{" +
                    "\"json_file\":" + Quote(NormalizePath(result.JsonFile)) + "," +
                    "\"docx_file\":" + Quote(NormalizePath(result.DocxFile)) + "," +
                    "\"pdf_file\":" + Quote(NormalizePath(result.PdfFile)) +
                    "}";
            }
            else
            {
                json += ",\"error_message\":" + Quote(result.ErrorMessage);
            }

            return json + "}";
        }

        private static string NormalizePath(string path)
        {
            // Null becomes an empty string; for example C:\out\a.pdf becomes C:/out/a.pdf.
            return (path ?? "").Replace('\\', '/');
        }

        private static string Quote(string value)
        {
            if (value == null)
            {
                value = "";
            }
            // Backslashes are escaped first, because escaping them after the quote step would
            // double the backslash added before each quote; for example a"b becomes "a\"b". Only
            // these four characters are escaped.
            return "\"" + value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n") + "\"";
        }
    }
}
