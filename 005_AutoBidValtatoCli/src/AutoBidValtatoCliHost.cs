using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// The exe: the engine runs from its own folder (the runtime root). The AutoBidTool host form
    /// <c>package --runtime DIR --manifest M.json --pin-env VAR</c> runs the engine on the arguments of the manifest
    /// (<c>{data_directory, args[]}</c>) with the CA PIN handed over in the named environment variable; <c>convert</c> turns a DOCX into PDF.
    /// </summary>
    internal static class AutoBidValtatoCliHost
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length > 0 && string.Equals(args[0], "package", StringComparison.OrdinalIgnoreCase))
                return Package(args);
            if (args.Length > 0 && string.Equals(args[0], "convert", StringComparison.OrdinalIgnoreCase))
                return ConvertCommand.Run((Get(args, "--backend") ?? "").ToLowerInvariant(), Get(args, "--source"), Get(args, "--output"));
            return EngineEntry.Run(args, AppDomain.CurrentDomain.BaseDirectory);
        }

        private static int Package(string[] args)
        {
            string runtime = Get(args, "--runtime");
            string manifestPath = Get(args, "--manifest");
            string pinEnvironment = Get(args, "--pin-env");
            if (string.IsNullOrWhiteSpace(runtime) || string.IsNullOrWhiteSpace(manifestPath) || !File.Exists(manifestPath))
            {
                Console.Error.WriteLine("用法: AutoBidValtatoCli.exe package --runtime DIR --manifest M.json [--pin-env VAR]");
                return 2;
            }
            var manifest = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }
                .DeserializeObject(File.ReadAllText(manifestPath, System.Text.Encoding.UTF8)) as IDictionary<string, object>;
            object dataDirectory, rawArgs;
            if (manifest == null || !manifest.TryGetValue("args", out rawArgs) || !(rawArgs is IEnumerable) || rawArgs is string)
            {
                Console.Error.WriteLine("manifest 缺少 args 数组: " + manifestPath);
                return 2;
            }
            if (manifest.TryGetValue("data_directory", out dataDirectory) && !string.IsNullOrWhiteSpace(Convert.ToString(dataDirectory)))
                Environment.SetEnvironmentVariable("AUTOBID_VALTATO_DATA_DIR", Convert.ToString(dataDirectory));
            if (!string.IsNullOrWhiteSpace(pinEnvironment))
            {
                string pin = Environment.GetEnvironmentVariable(pinEnvironment);
                Environment.SetEnvironmentVariable(pinEnvironment, null);
                if (!string.IsNullOrEmpty(pin)) CaPinStore.HostPin = pin;
            }
            var engineArgs = new List<string>();
            foreach (object value in (IEnumerable)rawArgs) engineArgs.Add(Convert.ToString(value));
            return EngineEntry.Run(engineArgs.ToArray(), runtime);
        }

        private static string Get(string[] args, string name)
        {
            for (int i = 0; i + 1 < args.Length; i++)
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase)) return args[i + 1];
            return null;
        }
    }
}
