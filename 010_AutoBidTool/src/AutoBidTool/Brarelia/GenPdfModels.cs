/*
 * Request and result models for generating a PDF from a template. FromDictionary reads the string
 * fields, turning a missing value into "", and takes an optional nested data object. Validate
 * requires a template, an output folder and either a fill-data file or non-empty data, then turns
 * the paths into full paths. ResolveProjectName picks a name from the explicit field, then from
 * data keys, then a fixed default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AutoBidTool.Brarelia {
    internal sealed class GenPdfException : Exception {
        public readonly string Code;

        public GenPdfException(string code, string message) : base(message) {
            Code = code;
        }

        public GenPdfException(string code, string message, Exception innerException) : base(message, innerException) {
            Code = code;
        }
    }

    internal sealed class GenPdfRequest {
        public string TemplateFile;
        public string FillDataFile;
        public string OutputDir;
        public string ProjectName;
        public IDictionary<string, object> Data = new Dictionary<string, object>();

        public static GenPdfRequest FromDictionary(IDictionary<string, object> dictionary) {
            var request = new GenPdfRequest();
            request.TemplateFile = GetString(dictionary, "template-file");
            request.FillDataFile = GetString(dictionary, "fill-data-file");
            request.OutputDir = GetString(dictionary, "out-dir");
            request.ProjectName = GetString(dictionary, "project-name");

            object dataValue;
            // An absent or null data value keeps the empty dictionary. Anything that is not an
            // object, such as an array or a string, throws. The nested dictionary is assigned by
            // reference.
            if (dictionary.TryGetValue("data", out dataValue) && dataValue != null) {
                var nestedData = dataValue as IDictionary<string, object>;
                if (nestedData == null) {
                    throw new GenPdfException("INVALID_REQUEST", "data must be a JSON object.");
                }
                request.Data = nestedData;
            }
            return request;
        }

        /// <summary>
        /// Rewrites the paths to full paths as a side effect; it does not check that any file
        /// exists.
        /// </summary>
        public void Validate() {
            if (string.IsNullOrWhiteSpace(TemplateFile)) {
                throw new GenPdfException("REQUIRED_FIELD_MISSING", "template-file is required.");
            }
            if (string.IsNullOrWhiteSpace(OutputDir)) {
                throw new GenPdfException("REQUIRED_FIELD_MISSING", "out-dir is required.");
            }
            if (string.IsNullOrWhiteSpace(FillDataFile) && (Data == null || Data.Count == 0)) {
                throw new GenPdfException("REQUIRED_FIELD_MISSING", "data or fill-data-file is required.");
            }

            try {
                OutputDir = System.IO.Path.GetFullPath(OutputDir);
                if (!string.IsNullOrWhiteSpace(TemplateFile)) TemplateFile = System.IO.Path.GetFullPath(TemplateFile);
                if (!string.IsNullOrWhiteSpace(FillDataFile)) FillDataFile = System.IO.Path.GetFullPath(FillDataFile);
            } catch (Exception ex) {
                throw new GenPdfException("INVALID_REQUEST", "Request contains invalid path.", ex);
            }
        }

        /// <summary>
        /// Whitespace-only values are skipped at each step: ProjectName, "工程名称", "招标工程名称",
        /// "project_name", then the default "未命名项目".
        /// </summary>
        public string ResolveProjectName() {
            if (!string.IsNullOrWhiteSpace(ProjectName)) {
                return ProjectName;
            }

            string projectName = GetDataString("工程名称");
            if (!string.IsNullOrWhiteSpace(projectName)) return projectName;

            projectName = GetDataString("招标工程名称");
            if (!string.IsNullOrWhiteSpace(projectName)) return projectName;
            
            projectName = GetDataString("project_name");
            if (!string.IsNullOrWhiteSpace(projectName)) return projectName;

            return "未命名项目";
        }

        private string GetDataString(string key) {
            object val;
            if (Data != null && Data.TryGetValue(key, out val) && val != null) {
                return Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture);
            }
            return "";
        }

        /// <summary>
        /// A missing or null key gives "", whereas GenBidRequest.GetString gives null.
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key) {
            object value;
            if (!dictionary.TryGetValue(key, out value) || value == null) return "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    internal sealed class GenPdfResult {
        public bool Success;
        public string Error;
        public string ErrorMessage;
        public string ProjectName = "";
        public DateTime Timestamp = DateTime.Now;
        public string JsonFile = "";
        public string DocxFile = "";
        public string PdfFile = "";
    }
}
