using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;

namespace AutoBidNorravikComHost
{
    /// <summary>
    /// Norravik PDF signing host: sign-all --manifest JSON [--parent-pid PID].
    /// The PIN comes from the environment variable named by the manifest's pin_env.
    /// Progress on stdout as HEADLESS|STAGE|detail, last line YH_SIGN_ALL|DONE|files=N; exit 0 on success,
    /// 1 on failure (YH_COM_HOST_FAILED|... on stderr), 2 on bad arguments.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            string manifest = null;
            int parentPid = 0;
            bool valid = args.Length >= 3 && args.Length % 2 == 1 && args[0] == "sign-all";
            for (int index = 1; valid && index < args.Length; index += 2)
            {
                if (args[index] == "--manifest") manifest = args[index + 1];
                else if (args[index] == "--parent-pid") valid = int.TryParse(args[index + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out parentPid);
                else valid = false;
            }
            if (!valid || string.IsNullOrWhiteSpace(manifest))
            {
                Console.Error.WriteLine("YH_COM_HOST_USAGE|sign-all --manifest <json> [--parent-pid <pid>]");
                return 2;
            }

            ParentProcessMonitor monitor = null;
            try
            {
                if (parentPid > 0) monitor = new ParentProcessMonitor(parentPid);
                TgPdfSigner.SignAll(manifest);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Out.Flush();
                Console.Error.WriteLine("YH_COM_HOST_FAILED|" + ex.GetType().Name + "|" + ex.Message);
                return 1;
            }
            finally
            {
                if (monitor != null) monitor.Dispose();
            }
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

        internal static int Integer(IDictionary<string, object> values, string key, int defaultValue)
        {
            int result;
            string text = Value(values, key);
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>Reads the PIN from the named environment variable and removes it from the process.</summary>
        internal static string ReadEphemeralPin(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("The manifest names no PIN environment variable (pin_env).");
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
