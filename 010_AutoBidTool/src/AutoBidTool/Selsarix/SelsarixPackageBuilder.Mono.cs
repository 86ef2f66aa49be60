using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace AutoBidTool.Selsarix
{
    internal sealed partial class SelsarixPackageBuilder
    {
        /// <summary>
        /// Mono mend: WMI is not implemented off Windows; the same values are read from Linux (/proc/cpuinfo,
        /// /sys/class/dmi, /sys/block). An empty answer stays empty, as WMI's would.
        /// </summary>
        private static string MonoWmiValue(string query, string property)
        {
            if (query.IndexOf("Win32_Processor", StringComparison.OrdinalIgnoreCase) >= 0)
                return ReadLines("/proc/cpuinfo").Where(line => line.StartsWith("model name", StringComparison.Ordinal) || line.StartsWith("Model", StringComparison.Ordinal))
                    .Select(line => line.Substring(line.IndexOf(':') + 1).Trim()).FirstOrDefault() ?? "";
            if (query.IndexOf("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase) >= 0)
                return new[] { "/sys/class/dmi/id/board_name", "/sys/class/dmi/id/product_name", "/proc/device-tree/model", "/etc/machine-id" }
                    .Select(path => (ReadLines(path).FirstOrDefault() ?? "").Trim('\0', ' ')).FirstOrDefault(value => value.Length > 0) ?? "";
            if (query.IndexOf("Win32_DiskDrive", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string disk = Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block").Select(Path.GetFileName)
                    .Where(name => !name.StartsWith("loop", StringComparison.Ordinal) && !name.StartsWith("ram", StringComparison.Ordinal) && !name.StartsWith("zram", StringComparison.Ordinal))
                    .OrderBy(name => name, StringComparer.Ordinal).FirstOrDefault() : null;
                return disk == null ? "" : (ReadLines("/sys/block/" + disk + "/device/model").FirstOrDefault() ?? disk).Trim();
            }
            if (query.IndexOf("Win32_NetworkAdapter", StringComparison.OrdinalIgnoreCase) >= 0) return Mac(false);
            return "INVALID";
        }

        /// <summary>Mono mend for Win32_NetworkAdapterConfiguration: the MAC of an adapter with a gateway, else of any adapter.</summary>
        private static string MonoGatewayMac()
        {
            try { return Mac(true).Length > 0 ? Mac(true) : Mac(false); }
            catch { return "INVALID"; }
        }

        private static string Mac(bool withGateway)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(item => item.NetworkInterfaceType != NetworkInterfaceType.Loopback && item.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .Where(item => !withGateway || item.OperationalStatus == OperationalStatus.Up && item.GetIPProperties().GatewayAddresses.Count > 0)
                .Select(item => string.Join(":", item.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))).FirstOrDefault() ?? "";
        }

        private static string[] ReadLines(string path)
        {
            try { return File.Exists(path) ? File.ReadAllLines(path) : new string[0]; }
            catch (IOException) { return new string[0]; }
            catch (UnauthorizedAccessException) { return new string[0]; }
        }
    }
}
