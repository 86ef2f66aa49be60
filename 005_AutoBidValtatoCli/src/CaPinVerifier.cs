/*
 * Checks a CA PIN without a window by late-binding calls into the TGCertMgrPlugin COM component.
 * The first Verify creates the plugin from its ProgID, passes it to the second overload and always
 * releases it. The second overload checks its inputs and, when the certificate has no provider
 * name, resolves one. To do so it lists the providers, queries each provider's certificates and
 * requires exactly one match. It then enables the cached-PIN setting, sends a JSON request to
 * TG_VerifyPin and judges the reply with LooksFailed. The remaining helpers turn the plugin's
 * replies, either dictionaries or JSON strings, into rows and string values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

namespace AutoBidValtatoCli
{
    internal static class CaPinVerifier
    {
        public static void Verify(ESignResult certificate, string pin)
        {
            Type type = ComProgId.GetType("TGCertMgrPlugin");
            // A null type stops here before any instance is created.
            if (type == null) throw new InvalidOperationException("未注册 32 位 TGCertMgrPlugin，无法无窗口验证 CA PIN。");
            object plugin = null;
            try
            {
                plugin = Activator.CreateInstance(type);
                Verify(type, plugin, certificate, pin);
            }
            finally
            {
                // Releases the COM object whether or not verification threw. Release errors are
                // swallowed so they cannot replace the verification exception.
                if (plugin != null && Marshal.IsComObject(plugin))
                {
                    try
                    {
                        Marshal.FinalReleaseComObject(plugin);
                    }
                    catch
                    {
                    }
                }
                pin = null;
            }
        }

        /// <summary>
        /// This overload does not release the plugin it receives.
        /// </summary>
        public static void Verify(Type type, object plugin, ESignResult certificate, string pin)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (plugin == null) throw new ArgumentNullException("plugin");
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.Serial))
                throw new InvalidOperationException("未锁定 CA 证书序列号。");
            if (string.IsNullOrEmpty(pin)) throw new InvalidOperationException("CA PIN 为空。");
            try
            {
                // Must run before building the request, because the request reads
                // certificate.ProviderName, which this may fill in.
                ResolveProvider(type, plugin, certificate);
                // The argument is boxed as a short, so the COM call receives a 16-bit integer.
                Invoke(type, plugin, "SetIsUseCachePin", new object[] { (short)1 });
                Dictionary<string, object> request = new Dictionary<string, object>();
                request["providerName"] = certificate.ProviderName ?? "";
                request["CAType"] = certificate.CAType;
                request["certSN"] = certificate.Serial;
                request["pin"] = pin;
                // Sends providerName ("" when null), CAType, certSN and pin. The return value is
                // converted to a string whatever its type.
                string payload = new JavaScriptSerializer().Serialize(request);
                string result = Convert.ToString(Invoke(type, plugin, "TG_VerifyPin", new object[] { payload }));
                if (LooksFailed(result)) throw new InvalidOperationException(
                    "CA PIN 验证失败；TG_VerifyPin返回=" + ResultSummary(result));
                // Only the last six characters of the serial are logged.
                Logger.Info("CA PIN verified through TGCertMgrPlugin.TG_VerifyPin: cert_suffix=" + Suffix(certificate.Serial)
                            + ", provider=" + (string.IsNullOrWhiteSpace(certificate.ProviderName) ? "<not-returned>" : certificate.ProviderName)
                            + ", ca_type=" + certificate.CAType);
            }
            finally
            {
                pin = null;
            }
        }

        private static void ResolveProvider(Type type, object plugin, ESignResult certificate)
        {
            if (!string.IsNullOrWhiteSpace(certificate.ProviderName)) return;
            // The raised limit keeps large certificate lists from exceeding the serializer's
            // default JSON size.
            JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            Dictionary<string, object> providerRequest = new Dictionary<string, object>();
            providerRequest["CAType"] = certificate.CAType;
            string providerPayload = serializer.Serialize(providerRequest);
            IDictionary<string, object> providerResult = ParseResult(
                serializer, "TG_GetCAProviderList", Invoke(type, plugin, "TG_GetCAProviderList", new object[] { providerPayload }));
            EnsureSuccess("TG_GetCAProviderList", providerResult);
            List<string> matches = new List<string>();
            // Providers with blank names are skipped. A non-zero errorCode from any provider's
            // certificate query aborts the whole resolution.
            foreach (IDictionary<string, object> provider in Rows(Value(providerResult, "CAProviderList")))
            {
                string providerName = Get(provider, "providerName").Trim();
                if (providerName.Length == 0) continue;
                Dictionary<string, object> certRequest = new Dictionary<string, object>();
                certRequest["providerName"] = providerName;
                certRequest["CAType"] = certificate.CAType;
                certRequest["filterCondition"] = "";
                string certPayload = serializer.Serialize(certRequest);
                IDictionary<string, object> certResult = ParseResult(
                    serializer, "TG_GetCertList",
                    Invoke(type, plugin, "TG_GetCertList", new object[] { certPayload }));
                EnsureSuccess("TG_GetCertList(" + providerName + ")", certResult);
                foreach (IDictionary<string, object> cert in Rows(Value(certResult, "certData")))
                {
                    // Comparison is trimmed and upper-cased, so " ab12 " matches "AB12". The UKey
                    // serial is checked only when the certificate has one.
                    if (Normalize(Get(cert, "certSerial")) != Normalize(certificate.Serial)) continue;
                    if (!string.IsNullOrWhiteSpace(certificate.UKeySerial)
                        && Normalize(Get(cert, "ukeySN")) != Normalize(certificate.UKeySerial)) continue;
                    // A provider is added once per matching certificate, so two matches under one
                    // provider also give a count of 2 and fail.
                    matches.Add(providerName);
                }
            }
            if (matches.Count != 1)
                throw new InvalidOperationException(
                    "所选示范 CA 证书必须唯一归属于一个实体 CA 服务商；实际匹配 " + matches.Count + " 项。");
            // Writing the name back onto the certificate means later calls skip this lookup.
            certificate.ProviderName = matches[0];
            Logger.Info("Resolved CA provider by exact certificate and UKey identity: provider="
                        + certificate.ProviderName + ", cert_suffix=" + Suffix(certificate.Serial)
                        + ", ukey_suffix=" + Suffix(certificate.UKeySerial));
        }

        private static IDictionary<string, object> ParseResult(
            JavaScriptSerializer serializer, string function, object value)
        {
            // The plugin may return a dictionary directly or a JSON string. A string whose JSON is
            // not an object leaves result null and fails.
            IDictionary<string, object> result = value as IDictionary<string, object>;
            if (result == null) result = serializer.DeserializeObject(Convert.ToString(value)) as IDictionary<string, object>;
            if (result == null) throw new InvalidOperationException(function + " 返回了无效 JSON。");
            return result;
        }

        private static void EnsureSuccess(string function, IDictionary<string, object> result)
        {
            // A missing errorCode yields "", which fails. A numeric 0 from parsed JSON converts to
            // "0" and passes.
            string code = Get(result, "errorCode");
            if (code != "0") throw new InvalidOperationException(
                function + " 失败：" + code + " " + Get(result, "errorMsg"));
        }

        private static IList<IDictionary<string, object>> Rows(object value)
        {
            List<IDictionary<string, object>> rows = new List<IDictionary<string, object>>();
            IEnumerable values = value as IEnumerable;
            // Strings are excluded because they are enumerable as characters. Null or non-list
            // values give no rows, and items that are not objects are skipped.
            if (values == null || value is string) return rows;
            foreach (object item in values)
            {
                IDictionary<string, object> row = item as IDictionary<string, object>;
                if (row != null) rows.Add(row);
            }
            return rows;
        }

        private static object Value(IDictionary<string, object> values, string key)
        {
            object value;
            // Returns null for a null dictionary or a missing key.
            return values != null && values.TryGetValue(key, out value) ? value : null;
        }

        private static string Get(IDictionary<string, object> values, string key)
        {
            object value = Value(values, key);
            return value == null ? "" : Convert.ToString(value);
        }

        private static string Normalize(string value)
        {
            return (value ?? "").Trim().ToUpperInvariant();
        }

        private static object Invoke(Type type, object instance, string method, params object[] args)
        {
            try
            {
                // InvokeMember wraps exceptions thrown by the COM method in
                // TargetInvocationException. Rethrowing the inner one surfaces the plugin's own
                // error.
                return type.InvokeMember(method, BindingFlags.InvokeMethod, null, instance, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// Checks run in order: blank means failure, an integer fails unless it is 0, and
        /// "true"/"false" map directly. A JSON object is judged by errorCode, then code, then
        /// success, so {"code":"0"} passes. Anything else, including text that cannot be parsed,
        /// counts as failure.
        /// </summary>
        private static bool LooksFailed(string result)
        {
            if (string.IsNullOrWhiteSpace(result)) return true;
            int code;
            if (Int32.TryParse(result, out code)) return code != 0;
            bool success;
            if (Boolean.TryParse(result, out success)) return !success;
            try
            {
                IDictionary<string, object> payload = new JavaScriptSerializer().DeserializeObject(result) as IDictionary<string, object>;
                if (payload != null)
                {
                    object value;
                    if (payload.TryGetValue("errorCode", out value) && value != null) return !String.Equals(Convert.ToString(value), "0", StringComparison.OrdinalIgnoreCase);
                    if (payload.TryGetValue("code", out value) && value != null) return !String.Equals(Convert.ToString(value), "0", StringComparison.OrdinalIgnoreCase);
                    if (payload.TryGetValue("success", out value) && value != null && Boolean.TryParse(Convert.ToString(value), out success)) return !success;
                }
            }
            catch
            {
            }
            return true;
        }

        private static string ResultSummary(string result)
        {
            result = (result ?? "").Replace('\r', ' ').Replace('\n', ' ').Trim();
            // Newlines are flattened and the reply is capped at 300 characters for the exception
            // message.
            return result.Length <= 300 ? result : result.Substring(0, 300);
        }

        private static string Suffix(string value)
        {
            value = value ?? "";
            // Values of six characters or fewer are returned whole; "1234567890" becomes
            // "...567890", and null gives "".
            return value.Length <= 6 ? value : "..." + value.Substring(value.Length - 6);
        }
    }
}
