/*
 * Selects a CA certificate through the TGCertMgrPlugin control and verifies its PIN, retrying some
 * failures. TgCertManagerClient runs each attempt under a shared CA mutex. Each attempt gets a
 * fresh invoker from the factory, calls getCertList with the filter, parses the JSON reply and
 * picks the first candidate that has certSerial, certBase64 and encryptCertBase64. It then enables
 * the PIN cache and calls VerifyPin on that same invoker before disposing it.
 * ComTgCertManagerInvokerFactory builds a COM-backed invoker on Windows or an agent-backed one
 * elsewhere. Logs record lengths, SHA-256 hashes and serial suffixes rather than raw replies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace AutoBidTool.Brarelia
{
    internal sealed class TgCertManagerClient
    {
        /// <summary>
        /// Counts the first call as well, so there are at most three retries, each preceded by the
        /// matching pause in RetryDelaysMilliseconds.
        /// </summary>
        internal const int TotalSelectAttempts = 4;

        /// <summary>
        /// Indexed by attempt minus one after a failed attempt. Attempt 4 throws before any lookup,
        /// so three entries cover four attempts: pauses of 1 s, 2 s and 5 s.
        /// </summary>
        private static readonly int[] RetryDelaysMilliseconds = new int[] { 1000, 2000, 5000 };

        private readonly ITgCertManagerInvokerFactory _factory;
        /// <summary>
        /// Receives the pause length in milliseconds. The public constructor passes Thread.Sleep,
        /// so retries block the calling thread.
        /// </summary>
        private readonly Action<int> _delay;
        /// <summary>
        /// Used only for getCertList replies. The constructor lifts its length limit so a large
        /// certData array is not rejected.
        /// </summary>
        private readonly System.Web.Script.Serialization.JavaScriptSerializer _serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        public TgCertManagerClient() : this(new ComTgCertManagerInvokerFactory(), Thread.Sleep)
        {
        }

        internal TgCertManagerClient(ITgCertManagerInvokerFactory factory, Action<int> delay)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            if (delay == null) throw new ArgumentNullException("delay");
            _factory = factory;
            _delay = delay;
            _serializer.MaxJsonLength = int.MaxValue;
        }

        /// <summary>
        /// Runs the whole select-and-verify sequence through GlobalCaMutex.Execute, passing a label
        /// and the Info and Warn loggers, and returns the chosen certificate dictionary.
        /// </summary>
        public IDictionary<string, object> SelectAndVerifyPin(string filterCondition, string pin)
        {
            return AutoBidShared.Concurrency.GlobalCaMutex.Execute(
                "select certificate and verify PIN",
                Logger.Info,
                Logger.Warn,
                delegate
                {
                    return SelectAndVerifyPinCore(filterCondition, pin);
                });
        }

        private IDictionary<string, object> SelectAndVerifyPinCore(string filterCondition, string pin)
        {
            // Input checks run before any COM call and are never retried. A blank filter is a
            // Certificate failure, while a blank PIN is a Pin failure.
            if (string.IsNullOrWhiteSpace(filterCondition))
            {
                throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, "CA certificate filter is required.");
            }
            if (string.IsNullOrWhiteSpace(pin))
            {
                throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Pin, "CA PIN is required.");
            }

            Exception lastFailure = null;
            for (int attempt = 1; attempt <= TotalSelectAttempts; attempt++)
            {
                // A new invoker is created for every attempt and released in the finally block, so
                // no COM instance is shared across attempts.
                ITgCertManagerInvoker invoker = null;
                try
                {
                    Logger.Info(
                        "CA COM getCertList attempt=" + attempt.ToString() +
                        "/" + TotalSelectAttempts.ToString() + ".");
                    invoker = _factory.Create();
                    string raw = invoker.GetCertList(filterCondition);
                    LogResultSummary(attempt, raw);
                    // GetLastError is read right after getCertList so that SelectFirstCertificate
                    // can attach it to invalid-data messages, which also decides whether the
                    // failure is retried.
                    IDictionary<string, object> certificate = SelectFirstCertificate(raw, invoker.GetLastError());
                    // The PIN is verified on the same instance that produced the list, before the
                    // finally block disposes it.
                    VerifyPin(invoker, certificate, pin);
                    Logger.Info("CA COM certificate selected and PIN verified: cert_suffix=" + Suffix(GetString(certificate, "certSerial")) + ".");
                    return certificate;
                }
                catch (BrareliaCaSessionException exception)
                {
                    // Pin failures always propagate at once. Retrying could repeat a wrong PIN
                    // against the device.
                    if (exception.Failure == BrareliaCaSessionFailure.Pin)
                    {
                        throw;
                    }
                    lastFailure = exception;
                    // Only Certificate failures that IsRetryableCertificateFailure accepts loop
                    // again. Every other failure is rethrown unchanged.
                    if (!IsRetryableCertificateFailure(exception))
                    {
                        throw;
                    }
                }
                catch (Exception exception)
                {
                    lastFailure = exception;
                    // Exceptions other than the listed COM codes are wrapped as Certificate
                    // failures and end the loop. Retryable ones are stored as lastFailure for the
                    // log and for Exhausted.
                    if (!IsRetryableException(exception))
                    {
                        throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, "CA COM getCertList failed: " + SafeException(exception), exception);
                    }
                }
                finally
                {
                    if (invoker != null)
                    {
                        invoker.Dispose();
                    }
                }

                // After the fourth failed attempt, the last failure is wrapped with the attempt
                // count instead of pausing again.
                if (attempt >= TotalSelectAttempts)
                {
                    throw Exhausted(lastFailure);
                }
                // For example, after attempt 2 fails, the delay is entry 1 (2000 ms) and the log
                // shows delay_seconds=2.
                int delayMilliseconds = RetryDelaysMilliseconds[attempt - 1];
                Logger.Warn(
                    "CA COM getCertList will retry. attempt=" + attempt.ToString() +
                    "/" + TotalSelectAttempts.ToString() +
                    ", delay_seconds=" + (delayMilliseconds / 1000).ToString() +
                    ", error=" + SafeException(lastFailure) + ".");
                _delay(delayMilliseconds);
            }

            throw Exhausted(lastFailure);
        }

        /// <summary>
        /// Turns on the PIN cache, then checks the PIN against the selected certificate's serial.
        /// Every failure, thrown or reported, becomes a Pin failure, so the caller does not retry
        /// it.
        /// </summary>
        private void VerifyPin(ITgCertManagerInvoker invoker, IDictionary<string, object> certificate, string pin)
        {
            try
            {
                invoker.EnablePinCache();
                string result = invoker.VerifyPin(GetString(certificate, "certSerial"), pin);
                if (LooksFailed(result))
                {
                    throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Pin, "CA VerifyPin failed: " + ResultCodeSummary(result));
                }
            }
            catch (BrareliaCaSessionException)
            {
                // Rethrows its own Pin exception as is, so the general catch below does not wrap
                // it a second time.
                throw;
            }
            catch (Exception exception)
            {
                throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Pin, "CA VerifyPin failed: " + SafeException(exception), exception);
            }
        }

        /// <summary>
        /// Checks the raw reply in order: blank, bare nonzero integer, a non-JSON cancel or
        /// no-device message, JSON parse, error code, certData array, and then the first complete
        /// candidate.
        /// </summary>
        private IDictionary<string, object> SelectFirstCertificate(string raw, string lastError)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                throw InvalidCertificateData("empty result", lastError);
            }

            int numeric;
            // A bare integer such as "5" is treated as an error code. "0" passes this check but
            // then parses to a number rather than an object, so it fails as "result is not a JSON
            // object".
            if (int.TryParse(raw.Trim(), out numeric) && numeric != 0)
            {
                throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, "CA COM getCertList returned errorCode=" + numeric.ToString() + ".");
            }

            string trimmedStart = raw.TrimStart();
            // A non-JSON reply that mentions cancellation or a missing device becomes a
            // Certificate failure without the invalid-data wording, so it is not retried.
            if (trimmedStart.StartsWith("{", StringComparison.Ordinal) == false &&
                ContainsNonRetryableCertificateError(raw))
            {
                throw new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, "CA COM getCertList was cancelled or no certificate device is available.");
            }

            IDictionary<string, object> result;
            try
            {
                // DeserializeObject yields a dictionary for a JSON object and other types for
                // scalars or arrays, which the cast turns into null.
                result = _serializer.DeserializeObject(raw) as IDictionary<string, object>;
            }
            catch (Exception exception)
            {
                throw InvalidCertificateData("invalid JSON", lastError, exception);
            }

            if (result == null)
            {
                throw InvalidCertificateData("result is not a JSON object", lastError);
            }

            // errorCode is checked before code, and errorMsg before message. A blank code or "0"
            // means success; for example, errorCode "1001" throws with the message cut to 160
            // characters.
            string errorCode = FirstNonEmpty(GetString(result, "errorCode"), GetString(result, "code"));
            string message = FirstNonEmpty(GetString(result, "errorMsg"), GetString(result, "message"));
            if (string.IsNullOrWhiteSpace(errorCode) == false &&
                string.Equals(errorCode, "0", StringComparison.OrdinalIgnoreCase) == false)
            {
                throw new BrareliaCaSessionException(
                    BrareliaCaSessionFailure.Certificate,
                    "CA COM getCertList returned errorCode=" + errorCode +
                    ", error=" + Shorten(FirstNonEmpty(message, "unknown"), 160) + ".");
            }

            object value;
            // The serializer returns JSON arrays as object[], so a missing certData key, or one
            // that is not an array, counts as invalid data.
            object[] certificates = result.TryGetValue("certData", out value) ? value as object[] : null;
            if (certificates == null)
            {
                throw InvalidCertificateData("missing certData array", lastError);
            }

            Logger.Info(
                "CA COM filtered certificate candidates=" + certificates.Length.ToString() +
                ", selection=first-valid.");
            // An empty array means the filter matched nothing. The message lacks the invalid-data
            // wording, so this case is not retried.
            if (certificates.Length == 0)
            {
                throw new BrareliaCaSessionException(
                    BrareliaCaSessionFailure.Certificate,
                    "CA COM getCertList returned no certificate matching the Web validity and checkOwner filters.");
            }

            // Candidates that are not objects or lack a required field are logged with a 1-based
            // index and skipped. The first complete one is returned.
            for (int index = 0; index < certificates.Length; index++)
            {
                IDictionary<string, object> candidate = certificates[index] as IDictionary<string, object>;
                string missing = candidate == null ? "certificate object" : MissingRequiredField(candidate);
                if (string.IsNullOrEmpty(missing) == false)
                {
                    Logger.Warn(
                        "CA COM candidate skipped: index=" + (index + 1).ToString() +
                        ", missing=" + missing + ".");
                    continue;
                }
                Logger.Info(
                    "CA COM candidate selected: index=" + (index + 1).ToString() +
                    "/" + certificates.Length.ToString() +
                    ", cert_suffix=" + Suffix(GetString(candidate, "certSerial")) + ".");
                return candidate;
            }
            throw InvalidCertificateData("no candidate contains all required login fields", lastError);
        }

        /// <summary>
        /// Every message includes "invalid certificate data". last_error is appended only when the
        /// COM error is non-blank and not "0", which turns off retrying. With lastError "" the
        /// reason "empty result" stays retryable.
        /// </summary>
        private static BrareliaCaSessionException InvalidCertificateData(string reason, string lastError, Exception inner = null)
        {
            string message = "CA COM getCertList returned invalid certificate data: " + reason;
            if (string.IsNullOrWhiteSpace(lastError) == false && lastError != "0")
            {
                message += ", last_error=" + Shorten(lastError, 160);
            }
            message += ".";
            if (inner != null)
            {
                return new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, message, inner);
            }
            return new BrareliaCaSessionException(BrareliaCaSessionFailure.Certificate, message);
        }

        private static BrareliaCaSessionException Exhausted(Exception lastFailure)
        {
            return new BrareliaCaSessionException(
                BrareliaCaSessionFailure.Certificate,
                "CA COM getCertList failed after " + TotalSelectAttempts.ToString() + " attempts: " + SafeException(lastFailure),
                lastFailure);
        }

        /// <summary>
        /// Decides retries by message text: only invalid-data failures that carry no last_error are
        /// retried.
        /// </summary>
        private static bool IsRetryableCertificateFailure(BrareliaCaSessionException exception)
        {
            if (exception == null || exception.Failure != BrareliaCaSessionFailure.Certificate)
            {
                return false;
            }
            string message = exception.Message ?? "";
            return message.IndexOf("invalid certificate data", StringComparison.OrdinalIgnoreCase) >= 0 &&
                message.IndexOf("last_error=", StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>
        /// Walks the InnerException chain, and the first COMException found decides the result.
        /// Only its four listed HRESULT values count as retryable.
        /// </summary>
        private static bool IsRetryableException(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                System.Runtime.InteropServices.COMException comException = current as System.Runtime.InteropServices.COMException;
                if (comException != null)
                {
                    // ErrorCode is a signed int, so the unchecked cast lets failure HRESULTs
                    // compare equal to the unsigned hex literals.
                    uint code = unchecked((uint)comException.ErrorCode);
                    return code == 0x80010001 ||
                        code == 0x80010108 ||
                        code == 0x8001010A ||
                        code == 0x800706BA;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first missing field name in a fixed order, or "" when all three are present.
        /// </summary>
        private static string MissingRequiredField(IDictionary<string, object> certificate)
        {
            if (string.IsNullOrWhiteSpace(GetString(certificate, "certSerial"))) return "certSerial";
            if (string.IsNullOrWhiteSpace(GetString(certificate, "certBase64"))) return "certBase64";
            if (string.IsNullOrWhiteSpace(GetString(certificate, "encryptCertBase64"))) return "encryptCertBase64";
            return "";
        }

        /// <summary>
        /// Decides whether a VerifyPin reply means failure. A blank reply fails; an integer fails
        /// unless it is 0; a boolean fails when false. JSON is checked through errorCode, then
        /// code, then success. For example, "0", "true" and {"errorCode":0} all pass.
        /// </summary>
        private static bool LooksFailed(string result)
        {
            if (string.IsNullOrWhiteSpace(result)) return true;
            int numeric;
            if (int.TryParse(result, out numeric)) return numeric != 0;
            bool boolean;
            if (bool.TryParse(result, out boolean)) return boolean == false;

            // JSON parse errors are swallowed. JSON that has none of the recognised keys also
            // falls through to the text scan below.
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                IDictionary<string, object> dictionary = serializer.DeserializeObject(result) as IDictionary<string, object>;
                if (dictionary != null)
                {
                    object value;
                    if (dictionary.TryGetValue("errorCode", out value) && value != null)
                        return string.Equals(Convert.ToString(value), "0", StringComparison.OrdinalIgnoreCase) == false;
                    if (dictionary.TryGetValue("code", out value) && value != null)
                        return string.Equals(Convert.ToString(value), "0", StringComparison.OrdinalIgnoreCase) == false;
                    if (dictionary.TryGetValue("success", out value) && value != null)
                    {
                        bool success;
                        if (bool.TryParse(Convert.ToString(value), out success)) return success == false;
                    }
                }
            }
            catch
            {
            }
            // Text fallback: the reply fails when it has no success marker, or when it has any
            // negative marker. For example, "unsuccessful" contains "success" but also
            // "unsuccess", so it fails.
            return (result.IndexOf("\"errorCode\":0", StringComparison.OrdinalIgnoreCase) < 0 &&
                result.IndexOf("\"code\":0", StringComparison.OrdinalIgnoreCase) < 0 &&
                result.IndexOf("success", StringComparison.OrdinalIgnoreCase) < 0 &&
                result.IndexOf("成功", StringComparison.OrdinalIgnoreCase) < 0) ||
                result.IndexOf("unsuccess", StringComparison.OrdinalIgnoreCase) >= 0 ||
                result.IndexOf("not success", StringComparison.OrdinalIgnoreCase) >= 0 ||
                result.IndexOf("不成功", StringComparison.Ordinal) >= 0 ||
                result.IndexOf("未成功", StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Builds a failure summary from the code, length and SHA-256 only, never the raw reply
        /// text.
        /// </summary>
        private static string ResultCodeSummary(string result)
        {
            if (string.IsNullOrWhiteSpace(result)) return "empty result";
            int numeric;
            if (int.TryParse(result, out numeric)) return "code=" + numeric.ToString();
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                IDictionary<string, object> dictionary = serializer.DeserializeObject(result) as IDictionary<string, object>;
                if (dictionary != null)
                {
                    string code = FirstNonEmpty(GetString(dictionary, "errorCode"), GetString(dictionary, "code"), "unknown");
                    return "code=" + code + ", length=" + result.Length.ToString() + ", sha256=" + Hash(result);
                }
            }
            catch
            {
            }
            return "length=" + result.Length.ToString() + ", sha256=" + Hash(result);
        }

        /// <summary>
        /// Lower-cases with the invariant culture before ordinal matching. This folds the English
        /// markers, while the Chinese markers are unaffected.
        /// </summary>
        private static bool ContainsNonRetryableCertificateError(string value)
        {
            string lower = (value ?? "").ToLowerInvariant();
            return lower.IndexOf("cancel", StringComparison.Ordinal) >= 0 ||
                lower.IndexOf("取消", StringComparison.Ordinal) >= 0 ||
                lower.IndexOf("未检测", StringComparison.Ordinal) >= 0 ||
                lower.IndexOf("未插", StringComparison.Ordinal) >= 0 ||
                lower.IndexOf("no cert", StringComparison.Ordinal) >= 0 ||
                lower.IndexOf("no ukey", StringComparison.Ordinal) >= 0;
        }

        private static void LogResultSummary(int attempt, string raw)
        {
            Logger.Info(
                "CA COM getCertList result attempt=" + attempt.ToString() +
                "/" + TotalSelectAttempts.ToString() +
                ", length=" + (raw == null ? 0 : raw.Length).ToString() +
                ", sha256=" + Hash(raw) + ".");
        }

        /// <summary>
        /// Returns 64 lowercase hex digits of the UTF-8 SHA-256, or "-" for null or empty input.
        /// </summary>
        private static string Hash(string value)
        {
            if (string.IsNullOrEmpty(value)) return "-";
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte item in hash) builder.Append(item.ToString("x2"));
                return builder.ToString();
            }
        }

        /// <summary>
        /// Returns "" for a null dictionary, a missing key or a null value. Other values go through
        /// Convert.ToString, so a number 0 becomes "0".
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary == null || dictionary.TryGetValue(key, out value) == false || value == null) return "";
            return Convert.ToString(value);
        }

        /// <summary>
        /// Returns the first argument that is not null or whitespace, or "" if there is none.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (string value in values)
            {
                if (string.IsNullOrWhiteSpace(value) == false) return value;
            }
            return "";
        }

        /// <summary>
        /// Formats the type name, the HResult as 8 hex digits and at most 240 characters of the
        /// message. A null exception gives "unknown".
        /// </summary>
        private static string SafeException(Exception exception)
        {
            if (exception == null) return "unknown";
            return exception.GetType().Name + "(hresult=0x" + exception.HResult.ToString("X8") + "): " + Shorten(exception.Message, 240);
        }

        /// <summary>
        /// Keeps the last six characters, for example "1234567890" becomes "...567890". Values of
        /// six characters or fewer are kept whole.
        /// </summary>
        private static string Suffix(string value)
        {
            value = value ?? "";
            return value.Length <= 6 ? value : "..." + value.Substring(value.Length - 6);
        }

        /// <summary>
        /// Cuts to the given length and appends "..." only when something was cut. Null becomes "".
        /// </summary>
        private static string Shorten(string value, int maximum)
        {
            value = value ?? "";
            return value.Length <= maximum ? value : value.Substring(0, maximum) + "...";
        }
    }

    /// <summary>
    /// Chooses the invoker for the platform. The bitness and apartment checks apply only on the
    /// Windows path, because the earlier return skips them.
    /// </summary>
    internal sealed class ComTgCertManagerInvokerFactory : ITgCertManagerInvokerFactory
    {
        private const string ProgId = "TGCertMgrPlugin";
        private const string ClassId = "{0DADE507-64D6-4306-956A-2ED144FF0ED1}";

        public ITgCertManagerInvoker Create()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Mono mend: no COM activation off Windows; the same control is reached through the local CA agent.
                return new AgentTgCertManagerInvoker(ClassId);
            }
            // Checked before activation so that a 64-bit or non-STA caller gets a clear message
            // instead of a COM activation error.
            if (Environment.Is64BitProcess)
            {
                throw new InvalidOperationException("TGCertMgrPlugin requires an x86 process.");
            }
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                throw new InvalidOperationException("TGCertMgrPlugin requires an STA thread.");
            }
            // Logs runtime details before activation, so they appear even if the ProgID lookup or
            // CreateInstance fails.
            LogRuntime();
            Type type = Type.GetTypeFromProgID(ProgId);
            if (type == null)
            {
                throw new InvalidOperationException("COM ProgID not registered: " + ProgId + ".");
            }
            // The Type is kept next to the instance because every call goes through
            // Type.InvokeMember late binding.
            return new ComTgCertManagerInvoker(type, Activator.CreateInstance(type));
        }

        /// <summary>
        /// Logs bitness, apartment, and the registered DLL's path, version and hash. Any error
        /// while reading the file is swallowed and leaves "-" in those fields.
        /// </summary>
        private static void LogRuntime()
        {
            string dllPath = ReadComDllPath();
            string version = "-";
            string sha256 = "-";
            try
            {
                if ((string.IsNullOrWhiteSpace(dllPath) == false) && File.Exists(dllPath))
                {
                    version = System.Diagnostics.FileVersionInfo.GetVersionInfo(dllPath).FileVersion ?? "-";
                    using (System.Security.Cryptography.SHA256 provider = System.Security.Cryptography.SHA256.Create())
                    using (FileStream stream = File.OpenRead(dllPath))
                    {
                        byte[] hash = provider.ComputeHash(stream);
                        StringBuilder builder = new StringBuilder(hash.Length * 2);
                        foreach (byte value in hash) builder.Append(value.ToString("x2"));
                        sha256 = builder.ToString();
                    }
                }
            }
            catch
            {
            }
            Logger.Info(
                "CA COM runtime prog_id=" + ProgId +
                ", process_bitness=" + (Environment.Is64BitProcess ? "x64" : "x86") +
                ", apartment=" + Thread.CurrentThread.GetApartmentState().ToString() +
                ", dll_path=" + (string.IsNullOrWhiteSpace(dllPath) ? "-" : dllPath) +
                ", dll_version=" + version +
                ", dll_sha256=" + sha256 + ".");
        }

        /// <summary>
        /// Reads the default value of the InprocServer32 key under ClassId. It returns "" when the
        /// key is absent or the registry read throws.
        /// </summary>
        private static string ReadComDllPath()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID\\" + ClassId + "\\InprocServer32"))
                {
                    return key == null ? "" : Convert.ToString(key.GetValue(null));
                }
            }
            catch
            {
                return "";
            }
        }
    }

    internal sealed class ComTgCertManagerInvoker : ITgCertManagerInvoker, IDisposable
    {
        private readonly Type _type;
        /// <summary>
        /// Not readonly because Dispose clears it, which makes later Dispose calls do nothing.
        /// </summary>
        private object _instance;

        public ComTgCertManagerInvoker(Type type, object instance)
        {
            _type = type;
            _instance = instance;
        }

        public string GetCertList(string filterCondition)
        {
            return Convert.ToString(Invoke("getCertList", filterCondition));
        }

        public void EnablePinCache()
        {
            // The flag is passed as a 16-bit integer.
            Invoke("SetIsUseCachePin", (short)1);
        }

        public string VerifyPin(string certificateSerial, string pin)
        {
            return Convert.ToString(Invoke("VerifyPin", certificateSerial, pin));
        }

        /// <summary>
        /// Never throws. Any failure gives "", which InvalidCertificateData treats as no COM error.
        /// </summary>
        public string GetLastError()
        {
            try
            {
                return Convert.ToString(Invoke("GetLastError"));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Unwraps TargetInvocationException so callers see the COM-side exception directly, which
        /// is what IsRetryableException inspects.
        /// </summary>
        private object Invoke(string method, params object[] args)
        {
            try
            {
                return _type.InvokeMember(method, BindingFlags.InvokeMethod, null, _instance, args);
            }
            catch (TargetInvocationException exception)
            {
                throw exception.InnerException ?? exception;
            }
        }
        /// <summary>
        /// Clears the field before releasing, so a second call returns at once. A release failure
        /// is only logged, because Dispose runs inside the retry loop's finally.
        /// </summary>
        public void Dispose()
        {
            object instance = _instance;
            _instance = null;
            if (instance == null) return;
            try
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(instance))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(instance);
            }
            catch (Exception exception)
            {
                Logger.Warn("Failed to release TGCertMgrPlugin COM object: " + exception.Message);
            }
        }
    }
}
