/*
 * Models for a bid-generation call. GenBidRequest.FromDictionary reads a parsed JSON object,
 * accepts several spellings for the signing fields, collects the sign-rule strings and turns every
 * path into a full path. Validate checks the required fields, file existence and the sign engine.
 * ToOptions then builds a GenBidOptions, moving the TB_Prj_* values into Sets and parsing the
 * rules. GenBidOptions has its own Validate and creates the output folders. Failures are raised as
 * GenBidException with a code string, and GenBidResult carries the outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AutoBidTool.Brarelia {
    /// <summary>
    /// Code holds a machine-readable error code such as "REQUIRED_FIELD_MISSING", apart from the
    /// readable message.
    /// </summary>
    internal sealed class GenBidException : Exception {
        public string Code { get; private set; }

        public GenBidException(string code, string message) : base(message) {
            Code = code;
        }

        public GenBidException(string code, string message, Exception inner) : base(message, inner) {
            Code = code;
        }
    }

    internal sealed class GenBidOptions {
        public string ZbFile;
        public string BidPdf;
        public string Bidder;
        public string SignedPdfOutput;
        public string SignCertFilter;
        public string SignCreditCode;
        public string SignCertSerial;
        public string SignUKeySerial;
        public string SignEngine;
        public string SealSourcePdf;
        public string Output;
        public string OutputDir;
        /// <summary>
        /// The PIN is not a public field; it is read and written only through GetSignPin and
        /// SetSignPin.
        /// </summary>
        private string _signPin;
        /// <summary>
        /// Keys compare without regard to case, so "tb_prj_manager" and "TB_Prj_Manager" write the
        /// same entry.
        /// </summary>
        public IDictionary<string, string> Sets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<SignRule> SignRules = new List<SignRule>();

        /// <summary>
        /// File checks run before the required-field checks, so a missing zb-file reports
        /// ZB_FILE_NOT_FOUND even when other fields are also absent. SealSourcePdf is optional but
        /// must exist when given. The PIN only has to be non-empty, so unlike the other fields a
        /// whitespace PIN passes.
        /// </summary>
        public void Validate() {
            if (string.IsNullOrWhiteSpace(ZbFile) || !File.Exists(ZbFile)) {
                throw new GenBidException("ZB_FILE_NOT_FOUND", "zb-file not found: " + ZbFile);
            }
            if (string.IsNullOrWhiteSpace(BidPdf) || !File.Exists(BidPdf)) {
                throw new GenBidException("PDF_NOT_FOUND", "bid-pdf not found: " + BidPdf);
            }
            if (!string.IsNullOrWhiteSpace(SealSourcePdf) && !File.Exists(SealSourcePdf)) {
                throw new GenBidException("INVALID_REQUEST", "seal-source-pdf not found: " + SealSourcePdf);
            }

            if (string.IsNullOrWhiteSpace(Bidder))
                throw new GenBidException("REQUIRED_FIELD_MISSING", "bidder is required.");
            if (string.IsNullOrWhiteSpace(SignCreditCode))
                throw new GenBidException("REQUIRED_FIELD_MISSING", "sign-credit-code is required.");
            if (SignRules.Count == 0)
                throw new GenBidException("REQUIRED_FIELD_MISSING", "sign-rule is required.");
            if (string.IsNullOrEmpty(GetSignPin()))
                throw new GenBidException("REQUIRED_FIELD_MISSING", "ca-pin is required.");
            if (string.IsNullOrWhiteSpace(SignedPdfOutput))
                throw new GenBidException("REQUIRED_FIELD_MISSING", "signed-pdf-out is required.");
                
            if (string.IsNullOrWhiteSpace(OutputDir))
                throw new GenBidException("REQUIRED_FIELD_MISSING", "out-dir is required.");
        }

        /// <summary>
        /// A SignedPdfOutput with no directory part gives an empty parent, and then no folder is
        /// created for it.
        /// </summary>
        public void EnsureOutputDirectories() {
            string outputDir = GetRequestedOutputDirectory();
            if (!string.IsNullOrWhiteSpace(outputDir) && !Directory.Exists(outputDir)) {
                Logger.Info("Creating output directory: " + outputDir);
                Directory.CreateDirectory(outputDir);
            }

            string signedParent = Path.GetDirectoryName(SignedPdfOutput);
            if (!string.IsNullOrWhiteSpace(signedParent) && !Directory.Exists(signedParent)) {
                Logger.Info("Creating signed PDF directory: " + signedParent);
                Directory.CreateDirectory(signedParent);
            }
        }

        public string GetSignPin() {
            return _signPin;
        }

        public void SetSignPin(string pin) {
            _signPin = pin;
        }

        /// <summary>
        /// OutputDir wins, then Output, then the location of BidPdf (see PathHelper).
        /// </summary>
        public string GetRequestedOutputDirectory() {
            return PathHelper.GetRequestedOutputDirectory(Output, OutputDir, BidPdf);
        }

        public bool IsOutputDirectoryStyle() {
            return PathHelper.IsDirectoryOutput(Output);
        }
    }

    internal sealed class GenBidRequest {
        public string ZbFile;
        public string BidPdf;
        public string Bidder;
        public string ProjectManager;
        public string ProjectManagerIdNo;
        public string BidderDate;
        public string QualityTarget;
        public string AgentId;
        public string Bzr;
        public string Fhr;
        public string BzDate;
        public string SignEngine;
        public string SignPin;
        public string SignCertFilter;
        public string SignCreditCode;
        public string SignCertSerial;
        public string SignUKeySerial;
        public string SealSourcePdf;
        public string SignedPdfOut;
        public string OutDir;
        public List<string> SignRules = new List<string>();

        /// <summary>
        /// Null input throws INVALID_JSON. A missing key becomes a null field, except for the
        /// fields built with FirstNonEmpty, which become "" when no spelling has a value.
        /// </summary>
        public static GenBidRequest FromDictionary(IDictionary<string, object> json) {
            if (json == null) {
                throw new GenBidException("INVALID_JSON", "Request body is empty or invalid JSON.");
            }

            var request = new GenBidRequest {
                ZbFile = GetString(json, "zb-file"),
                BidPdf = GetString(json, "bid-pdf"),
                Bidder = GetString(json, "bidder"),
                ProjectManager = GetString(json, "TB_Prj_Manager"),
                ProjectManagerIdNo = GetString(json, "TB_Prj_Manager_IdNo"),
                BidderDate = GetString(json, "TB_Prj_BidderDate"),
                QualityTarget = GetString(json, "TB_Prj_Zlmb"),
                AgentId = GetString(json, "TB_Prj_AgentID"),
                Bzr = GetString(json, "TB_Prj_Bzr"),
                Fhr = GetString(json, "TB_Prj_Fhr"),
                BzDate = GetString(json, "TB_Prj_BzDate"),
                SignEngine = GetString(json, "sign-engine"),
                SignPin = GetString(json, "ca-pin"),
                SignCertFilter = FirstNonEmpty(
                    GetString(json, "sign-cert-filter"),
                    GetString(json, "sign_cert_filter"),
                    GetString(json, "cert-filter"),
                    GetString(json, "cert_filter")),
                SignCreditCode = FirstNonEmpty(
                    GetString(json, "sign-credit-code"),
                    GetString(json, "sign_credit_code"),
                    GetString(json, "unified-social-credit-code")),
                SignCertSerial = FirstNonEmpty(
                    GetString(json, "sign-cert-serial"),
                    GetString(json, "sign_cert_serial")),
                SignUKeySerial = FirstNonEmpty(
                    GetString(json, "sign-ukey-serial"),
                    GetString(json, "sign_ukey_serial")),
                SealSourcePdf = GetString(json, "seal-source-pdf"),
                SignedPdfOut = GetString(json, "signed-pdf-out"),
                OutDir = GetString(json, "out-dir")
            };
            // When no credit code was given, a cert filter that looks like one is reused. An
            // 18-character alphanumeric filter becomes SignCreditCode; a filter containing spaces
            // does not, and the field stays "".
            request.SignCreditCode = FirstNonEmpty(
                request.SignCreditCode,
                IsUnifiedSocialCreditCode(request.SignCertFilter) ? request.SignCertFilter : null);

            object rules;
            // sign-rule is optional here, but when present it must be a non-string collection.
            // Items are converted with the invariant culture, and blank or null items are dropped.
            if (json.TryGetValue("sign-rule", out rules)) {
                var enumerable = rules as System.Collections.IEnumerable;
                if (enumerable == null || rules is string) {
                    throw new GenBidException("SIGN_RULE_INVALID", "sign-rule must be an array.");
                }
                foreach (var item in enumerable) {
                    string value = Convert.ToString(item, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrWhiteSpace(value)) {
                        request.SignRules.Add(value);
                    }
                }
            }

            // Normalizing before returning means Validate and ToOptions only ever see cleaned,
            // full paths.
            request.Normalize();
            return request;
        }

        /// <summary>
        /// Checks run in this order: required fields, rule count, BidPdf existence, ZbFile
        /// existence, then engine. The engine is trimmed and lower-cased first, so " TG-V5-API " is
        /// accepted.
        /// </summary>
        public void Validate() {
            Require(ZbFile, "zb-file");
            Require(BidPdf, "bid-pdf");
            Require(Bidder, "bidder");
            Require(SignEngine, "sign-engine");
            Require(SignCreditCode, "sign-credit-code");
            Require(SignPin, "ca-pin");
            Require(SignedPdfOut, "signed-pdf-out");
            Require(OutDir, "out-dir");
            if (SignRules.Count == 0) {
                throw new GenBidException("REQUIRED_FIELD_MISSING", "sign-rule is required.");
            }
            if (!File.Exists(BidPdf)) {
                throw new GenBidException("PDF_NOT_FOUND", "bid-pdf not found: " + BidPdf);
            }
            if (!File.Exists(ZbFile)) {
                throw new GenBidException("ZB_FILE_NOT_FOUND", "zb-file not found: " + ZbFile);
            }
            if ((SignEngine ?? "").Trim().ToLowerInvariant() != "tg-v5-api") {
                throw new GenBidException("UNSUPPORTED_SIGN_ENGINE", "Unsupported sign-engine: " + SignEngine);
            }
        }

        /// <summary>
        /// Does not call Validate itself. Output and OutputDir both take OutDir, and SignCertFilter
        /// falls back to Bidder when blank.
        /// </summary>
        public GenBidOptions ToOptions() {
            var options = new GenBidOptions {
                ZbFile = ZbFile,
                BidPdf = BidPdf,
                Bidder = Bidder,
                SignedPdfOutput = SignedPdfOut,
                SignEngine = SignEngine,
                SealSourcePdf = SealSourcePdf,
                OutputDir = OutDir,
                Output = OutDir,
                SignCertFilter = FirstNonEmpty(SignCertFilter, Bidder),
                SignCreditCode = SignCreditCode,
                SignCertSerial = SignCertSerial,
                SignUKeySerial = SignUKeySerial
            };

            // Only non-blank values are copied, so a blank request field never adds or overwrites
            // an entry in Sets.
            AddSetIfNotEmpty(options.Sets, "TB_Prj_Manager", ProjectManager);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_Manager_IdNo", ProjectManagerIdNo);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_BidderDate", BidderDate);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_Zlmb", QualityTarget);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_AgentID", AgentId);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_BzDate", BzDate);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_Bzr", Bzr);
            AddSetIfNotEmpty(options.Sets, "TB_Prj_Fhr", Fhr);

            options.SignRules = ParseSignRules();
            options.SetSignPin(SignPin);
            return options;
        }

        /// <summary>
        /// Any parser exception becomes SIGN_RULE_INVALID, keeping its message and the original
        /// exception as the inner one.
        /// </summary>
        private List<SignRule> ParseSignRules() {
            try {
                return SignRuleParser.ParseRules(SignRules);
            } catch (Exception ex) {
                throw new GenBidException("SIGN_RULE_INVALID", ex.Message, ex);
            }
        }

        /// <summary>
        /// Each path is cleaned and then resolved against the current directory; any failure
        /// becomes INVALID_REQUEST. Blank paths stay as they are.
        /// </summary>
        private void Normalize() {
            try {
                if (!string.IsNullOrWhiteSpace(ZbFile)) ZbFile = Path.GetFullPath(CleanPath(ZbFile));
                if (!string.IsNullOrWhiteSpace(BidPdf)) BidPdf = Path.GetFullPath(CleanPath(BidPdf));
                if (!string.IsNullOrWhiteSpace(SignedPdfOut)) SignedPdfOut = Path.GetFullPath(CleanPath(SignedPdfOut));
                if (!string.IsNullOrWhiteSpace(SealSourcePdf)) SealSourcePdf = Path.GetFullPath(CleanPath(SealSourcePdf));
                if (!string.IsNullOrWhiteSpace(OutDir)) OutDir = Path.GetFullPath(CleanPath(OutDir));
            } catch (Exception ex) {
                throw new GenBidException("INVALID_REQUEST", "Request contains an invalid file path.", ex);
            }
        }

        private static void Require(string value, string field) {
            if (string.IsNullOrWhiteSpace(value)) {
                throw new GenBidException("REQUIRED_FIELD_MISSING", field + " is required.");
            }
        }

        private static string GetString(IDictionary<string, object> json, string key) {
            object value;
            if (!json.TryGetValue(key, out value) || value == null) {
                return null;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Argument order is the priority order. Returns "" rather than null when every value is
        /// blank.
        /// </summary>
        private static string FirstNonEmpty(params string[] values) {
            foreach (var value in values) {
                if (!string.IsNullOrWhiteSpace(value)) {
                    return value;
                }
            }
            return "";
        }

        private static void AddSetIfNotEmpty(IDictionary<string, string> sets, string token, string value) {
            if (!string.IsNullOrWhiteSpace(value)) {
                sets[token] = value;
            }
        }

        /// <summary>
        /// After trimming, it checks only for length 18 and ASCII letters or digits. Lowercase
        /// letters pass and no check digit is tested.
        /// </summary>
        private static bool IsUnifiedSocialCreditCode(string value) {
            if (string.IsNullOrWhiteSpace(value)) return false;
            value = value.Trim();
            if (value.Length != 18) return false;
            for (int i = 0; i < value.Length; i++) {
                char ch = value[i];
                bool digit = ch >= '0' && ch <= '9';
                bool upper = ch >= 'A' && ch <= 'Z';
                bool lower = ch >= 'a' && ch <= 'z';
                if (!digit && !upper && !lower) return false;
            }
            return true;
        }

        private static string CleanPath(string value) {
            if (string.IsNullOrWhiteSpace(value)) return value;
            var builder = new System.Text.StringBuilder(value.Length);
            string trimmed = value.Trim();
            for (int i = 0; i < trimmed.Length; i++) {
                char ch = trimmed[i];
                var category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch);
                if (category == System.Globalization.UnicodeCategory.Format ||
                    category == System.Globalization.UnicodeCategory.Control) {
                    continue;
                }
                builder.Append(ch);
            }
            return builder.ToString().Trim();
        }
    }

    internal sealed class GenBidResult {
        public bool Success;
        public string ProjectCode;
        public string ProjectName;
        public string SignedPdf;
        public string BidFile;
        public string Error;
        public string ErrorMessage;
        /// <summary>
        /// Set in local time when the result object is constructed.
        /// </summary>
        public DateTime Timestamp = DateTime.Now;
    }
}
