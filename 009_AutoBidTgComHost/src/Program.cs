using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using AutoBidNorravikComHost;

namespace AutoBidTgComHost
{
    /// <summary>
    /// CA-key host process over the Timevale TGSOFSignApi COM:
    ///   verify-pin --sof-dll DLL --account ID --pin-env VAR   -> TG_CA_PIN_OK
    ///   public-crypto --manifest JSON{sof_dll, cert, text}    -> last line base64 JSON {cipher, xlh, qymc, qydm, cert_after}
    ///   cert-info --manifest JSON{sof_dll, cert}              -> last line base64 JSON {xlh, qymc, qydm, cert_after}
    ///   inventory --sof-dll DLL                               -> last line base64 JSON [{option_id, serial, exchange_serial, company, org_code, valid_to, sign_cert, exchange_cert}]
    /// All take --parent-pid PID. Exit 0 on success, 1 on failure (message on stderr), 2 on bad arguments.
    /// </summary>
    internal static class Program
    {
        private const string SofClassId = "{1246FA8B-41FD-4B45-90B8-47ED9772A1CD}";
        private const short CertSerial = 2;
        private const short CertSubject = 7;
        private const short CertSubjectCn = 0x31;
        private const short CertNotAfter = 0x36;
        private static readonly Dictionary<string, string[]> RequiredOptions = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "verify-pin", new[] { "sof-dll", "account", "pin-env" } }, { "public-crypto", new[] { "manifest" } },
            { "cert-info", new[] { "manifest" } }, { "inventory", new[] { "sof-dll" } }
        };

        [STAThread]
        private static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Dictionary<string, string> options;
            string command;
            try
            {
                options = ParseArguments(args, out command);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine("TG_COM_HOST_USAGE|" + ex.Message);
                return 2;
            }

            ParentProcessMonitor monitor = null;
            try
            {
                string parent;
                if (options.TryGetValue("parent-pid", out parent))
                    monitor = new ParentProcessMonitor(int.Parse(parent, CultureInfo.InvariantCulture));
                switch (command)
                {
                    case "verify-pin":
                        VerifyPin(Required(options, "sof-dll"), Required(options, "account"), Required(options, "pin-env"));
                        break;
                    case "public-crypto":
                        PublicCrypto(ReadObject(Required(options, "manifest")), true);
                        break;
                    case "cert-info":
                        PublicCrypto(ReadObject(Required(options, "manifest")), false);
                        break;
                    case "inventory":
                        Inventory(Required(options, "sof-dll"));
                        break;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("TG_COM_HOST_FAILED|" + command + "|" + ex.GetType().Name + "|" + ex.Message);
                return 1;
            }
            finally
            {
                if (monitor != null) monitor.Dispose();
            }
        }

        private static Dictionary<string, string> ParseArguments(string[] args, out string command)
        {
            if (args.Length == 0) throw new ArgumentException("missing command");
            command = args[0];
            if (!RequiredOptions.ContainsKey(command))
                throw new ArgumentException("unknown command: " + command);
            var options = new Dictionary<string, string>(StringComparer.Ordinal);
            for (int index = 1; index < args.Length; index++)
            {
                if (!args[index].StartsWith("--", StringComparison.Ordinal) || index + 1 >= args.Length)
                    throw new ArgumentException("expected --name value at: " + args[index]);
                options[args[index].Substring(2)] = args[++index];
            }
            foreach (string name in RequiredOptions[command])
                Required(options, name);
            return options;
        }

        private static string Required(IDictionary<string, string> options, string name)
        {
            string value;
            if (!options.TryGetValue(name, out value) || string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("--" + name + " is required.");
            return value;
        }

        private static void VerifyPin(string sofDll, string account, string pinEnv)
        {
            string pin = ReadEphemeralPin(pinEnv);
            object sof = null;
            try
            {
                sof = CreateSof(sofDll);
                dynamic api = sof;
                api.SOF_SetSignWayAndDll(3, "");
                int login = Convert.ToInt32(api.SOF_Login(account, pin), CultureInfo.InvariantCulture);
                if (login != -1)
                    throw new InvalidOperationException("SOF_Login failed, code=" + login + ", detail=" +
                        Convert.ToString(api.SOF_GetErrorMessage(), CultureInfo.InvariantCulture));
                api.SOF_Logout(account);
                Console.WriteLine("TG_CA_PIN_OK");
            }
            finally
            {
                pin = null;
                ReleaseCom(sof);
            }
        }

        private static void PublicCrypto(IDictionary<string, object> manifest, bool encrypt)
        {
            string cert = Value(manifest, "cert");
            if (string.IsNullOrWhiteSpace(cert)) throw new InvalidDataException("The manifest has no certificate.");
            object sof = null;
            try
            {
                sof = CreateSof(Value(manifest, "sof_dll"));
                dynamic api = sof;
                api.SOF_SetSignWayAndDll(3, "");
                var result = CertificateInfo(api, cert);
                if (encrypt)
                    result["cipher"] = Convert.ToString(api.SOF_PubKeyEncrypt(cert, Value(manifest, "text")), CultureInfo.InvariantCulture) ?? string.Empty;
                WriteResult(result);
            }
            finally
            {
                ReleaseCom(sof);
            }
        }

        private static void Inventory(string sofDll)
        {
            object sof = null;
            try
            {
                sof = CreateSof(sofDll);
                dynamic api = sof;
                api.SOF_SetSignWayAndDll(3, "");
                string users = Convert.ToString(api.SOF_GetUserList(), CultureInfo.InvariantCulture) ?? string.Empty;
                var rows = new List<object>();
                foreach (string user in users.Split(new[] { "&&&" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = user.IndexOf("||", StringComparison.Ordinal);
                    string container = (separator < 0 ? user : user.Substring(separator + 2)).Trim();
                    if (container.Length == 0) continue;
                    string sign = Convert.ToString(api.SOF_ExportUserCert(container), CultureInfo.InvariantCulture) ?? string.Empty;
                    string exchange = Convert.ToString(api.SOF_ExportExChangeUserCert(container), CultureInfo.InvariantCulture) ?? string.Empty;
                    if (sign.Length == 0) continue;
                    var info = CertificateInfo(api, sign);
                    rows.Add(new Dictionary<string, object>
                    {
                        { "option_id", container },
                        { "serial", info["xlh"] },
                        { "exchange_serial", exchange.Length == 0 ? string.Empty : Convert.ToString(api.SOF_GetCertInfo(exchange, CertSerial), CultureInfo.InvariantCulture) },
                        { "company", info["qymc"] },
                        { "org_code", info["qydm"] },
                        { "valid_to", info["cert_after"] },
                        { "sign_cert", sign },
                        { "exchange_cert", exchange }
                    });
                }
                WriteResult(rows);
            }
            finally
            {
                ReleaseCom(sof);
            }
        }

        private static Dictionary<string, object> CertificateInfo(dynamic api, string cert)
        {
            string serial = Convert.ToString(api.SOF_GetCertInfo(cert, CertSerial), CultureInfo.InvariantCulture) ?? string.Empty;
            if (serial.Length == 0)
                throw new InvalidDataException("SOF_GetCertInfo returned no serial: " + Convert.ToString(api.SOF_GetErrorMessage(), CultureInfo.InvariantCulture));
            string subject = Convert.ToString(api.SOF_GetCertInfo(cert, CertSubject), CultureInfo.InvariantCulture) ?? string.Empty;
            Match orgCode = Regex.Match(subject.ToUpperInvariant(), "[0-9A-Z]{18}");
            return new Dictionary<string, object>
            {
                { "xlh", serial },
                { "qymc", Convert.ToString(api.SOF_GetCertInfo(cert, CertSubjectCn), CultureInfo.InvariantCulture) ?? string.Empty },
                { "qydm", orgCode.Success ? orgCode.Value : string.Empty },
                { "cert_after", Convert.ToString(api.SOF_GetCertInfo(cert, CertNotAfter), CultureInfo.InvariantCulture) ?? string.Empty }
            };
        }

        private static object CreateSof(string sofDll)
        {
            if (string.IsNullOrWhiteSpace(sofDll) || !File.Exists(sofDll))
                throw new FileNotFoundException("Configured TGSOFSignApi.dll was not found.", sofDll);
            return NativeComFactory.Create(sofDll, SofClassId);
        }

        private static void WriteResult(object value)
        {
            string json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value);
            Console.WriteLine(Convert.ToBase64String(new UTF8Encoding(false).GetBytes(json)));
            Console.Out.Flush();
        }

        internal static IDictionary<string, object> ReadObject(string path)
        {
            var value = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as IDictionary<string, object>;
            if (value == null) throw new InvalidDataException("The manifest is not a JSON object: " + path);
            return value;
        }

        internal static string Value(IDictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : string.Empty;
        }

        /// <summary>Reads the PIN from the named environment variable and removes it from the process.</summary>
        internal static string ReadEphemeralPin(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("The PIN environment variable name is missing.");
            string pin = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(name, null, EnvironmentVariableTarget.Process);
            if (string.IsNullOrEmpty(pin)) throw new InvalidOperationException("The PIN environment variable is empty: " + name);
            return pin;
        }

        internal static void ReleaseCom(object value)
        {
            if (value != null && Marshal.IsComObject(value)) Marshal.FinalReleaseComObject(value);
        }
    }
}
