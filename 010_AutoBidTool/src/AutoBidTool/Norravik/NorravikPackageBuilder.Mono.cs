using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace AutoBidTool.Norravik
{
    internal sealed partial class NorravikPackageBuilder
    {
        /// <summary>
        /// Mono mend: WMI is not implemented off Windows; the same classes and properties are read from Linux
        /// (/proc/cpuinfo, /sys/class/dmi, /sys/block, the network interfaces).
        /// </summary>
        private static IList<IDictionary<string, object>> QueryHardwareMono(string className)
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            switch (className)
            {
                case "Win32_Processor":
                    row["Name"] = ReadLines("/proc/cpuinfo").Where(line => line.StartsWith("model name", StringComparison.Ordinal) || line.StartsWith("Model", StringComparison.Ordinal))
                        .Select(line => line.Substring(line.IndexOf(':') + 1).Trim()).FirstOrDefault() ?? "";
                    break;
                case "Win32_BaseBoard":
                    row["Product"] = new[] { "/sys/class/dmi/id/board_name", "/sys/class/dmi/id/product_name", "/proc/device-tree/model", "/etc/machine-id" }
                        .Select(path => ReadLines(path).FirstOrDefault() ?? "").Select(value => value.Trim('\0', ' ')).FirstOrDefault(value => value.Length > 0) ?? "";
                    break;
                case "Win32_DiskDrive":
                    string disk = Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block").Select(Path.GetFileName)
                        .Where(name => !name.StartsWith("loop", StringComparison.Ordinal) && !name.StartsWith("ram", StringComparison.Ordinal) && !name.StartsWith("zram", StringComparison.Ordinal))
                        .OrderBy(name => name, StringComparer.Ordinal).FirstOrDefault() : null;
                    row["Caption"] = disk == null ? "" : (ReadLines("/sys/block/" + disk + "/device/model").FirstOrDefault() ?? disk).Trim();
                    break;
                case "Win32_NetworkAdapterConfiguration":
                case "Win32_NetworkAdapter":
                    var result = new List<IDictionary<string, object>>();
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces().Where(item => item.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    {
                        byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();
                        if (address.Length == 0) continue;
                        result.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "IPEnabled", adapter.OperationalStatus == OperationalStatus.Up },
                            { "DefaultIPGateway", adapter.GetIPProperties().GatewayAddresses.Select(item => item.Address.ToString()).ToArray() },
                            { "MACAddress", string.Join(":", address.Select(item => item.ToString("X2"))) }
                        });
                    }
                    return result;
                default: throw new ArgumentOutOfRangeException("className", className, "Unsupported hardware WMI class.");
            }
            return new List<IDictionary<string, object>> { row };
        }

        private static IEnumerable<string> ReadLines(string path)
        {
            try { return File.Exists(path) ? File.ReadAllLines(path) : new string[0]; }
            catch (IOException) { return new string[0]; }
            catch (UnauthorizedAccessException) { return new string[0]; }
        }
    }
}
