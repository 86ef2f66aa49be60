/*
 * Reads hardware identifiers of the local machine through WMI queries: disk serials, processor
 * IDs, network adapter MAC and IP addresses, and the baseboard serial. Each method builds a WQL
 * query and runs it with ManagementObjectSearcher. It then takes either the first matching object
 * or all of them. No method lets an exception escape: the failure is logged, the single-value
 * methods return the placeholder "unknown", and the list methods return whatever was gathered
 * before the failure. The methods share no state beyond the static logger, so they can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Management ;
using PMSFramework;

namespace ServiceContract.drarolia.Public
{
    /// <summary>
    /// wmi 类库帮助类
    /// </summary>
    public class WmiHelper
    {
        /// <summary>
        /// Logger named after WmiHelper; every catch block in this class writes through it, either
        /// directly or via ErrorWrap.Log.
        /// </summary>
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region 去调wmi功能

        /// <summary>
        /// 获取硬盘id
        /// </summary>
        /// <param name="driverIndex">硬盘index</param>
        /// <returns></returns>
        public static string GetDiskDriverId(int driverIndex)
        {
            // The leading % makes this match a Tag that ends with PHYSICALDRIVE plus the index, so
            // driverIndex 0 asks for a Tag ending in PHYSICALDRIVE0.
            string wql = string.Format("Select * From Win32_PhysicalMedia Where Tag like '%PHYSICALDRIVE{0}'", driverIndex);
            // Stays the result when no disk matches or reading the serial fails, so callers must
            // treat "unknown" as a missing value.
            string diskDriverId = "unknown";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    // Only the first match is used; a null SerialNumber makes ToString throw,
                    // which lands in the catch and leaves "unknown".
                    diskDriverId = obj.Properties["SerialNumber"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取物理硬盘失败！{0}",ex));
            }
            return diskDriverId;
        }




        /// <summary>
        /// 获得CPU ID
        /// System.Management.ManagementObjectSearcher 
        /// </summary>
        /// <returns></returns>
        public static string GetCpuId(int cpuIndex = 0)
        {
            // The query expects DeviceId to be CPU followed by the index; the default 0 asks for
            // CPU0.
            string wql = string.Format("Select * From Win32_Processor Where DeviceId = 'CPU{0}'", cpuIndex);
            string cpuId = "unknown";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    cpuId = obj.Properties["ProcessorId"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取CPU失败！{0}",ex));
            }
            return cpuId;
        }


        /// <summary>
        /// 获取网卡Mac
        /// </summary>
        /// <param name="netWorkAdapterIndex">网卡index</param>
        /// <returns></returns>
        public static string GetMacAddress(int netWorkAdapterIndex = 0)
        {
            string macAddress = "unknown";
            try
            {
                // Only adapters that have a MAC and are IP-enabled are returned, so other adapters
                // never take up an index.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_NetWorkAdapterConfiguration Where (MACAddress Is Not NULL and IPEnabled=True)"))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    // Counts down through the matches: with netWorkAdapterIndex 2 the first two
                    // adapters are skipped and the third one's MAC is returned. If fewer adapters
                    // match, the loop ends and "unknown" is returned.
                    if (netWorkAdapterIndex != 0)
                    {
                        netWorkAdapterIndex--;
                    }
                    else
                    {
                        macAddress = obj.Properties["MACAddress"].Value.ToString().Trim();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取mac地址失败！{0}",ex));
            }
            return macAddress;
        }


        #region 自己的硬盘CPU网卡id号

        /// <summary>
        /// 获得CPU ID
        /// System.Management.ManagementObjectSearcher 
        /// </summary>
        /// <returns></returns>
        public static string GetOwnCpuId(int cpuIndex = 0)
        {
            // Same query and result rules as GetCpuId; only the failure is reported through
            // ErrorWrap.Log instead of a formatted Log.Error message.
            string wql = string.Format ("Select * From Win32_Processor Where DeviceId = 'CPU{0}'",cpuIndex);
            string cpuId = "unknown";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    cpuId = obj.Properties["ProcessorId"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception ex)
            {
                ErrorWrap.Log(Log, ex, "获取CPU失败！");
            }
            return cpuId;
        }

        


        /// <summary>
        /// 获取硬盘id
        /// </summary>
        /// <param name="driverIndex">硬盘index</param>
        /// <returns></returns>
        public static string GetOwnDiskDriverId(int driverIndex)
        {
            // Same query and result rules as GetDiskDriverId, with failures reported through
            // ErrorWrap.Log.
            string wql = string.Format("Select * From Win32_PhysicalMedia Where Tag like '%PHYSICALDRIVE{0}'", driverIndex);
            string diskDriverId = "unknown";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    diskDriverId = obj.Properties["SerialNumber"].Value.ToString().Trim();
                    break;
                }
            }
            catch (Exception ex)
            {
                ErrorWrap.Log(Log, ex, "获取物理硬盘失败！");
            }
            return diskDriverId;
        }



        /// <summary>
        /// 获取网卡Mac列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetMacAddressList()
        {
            List<string> lstRet = new List<string>();
            try
            {
                // Unlike GetMacAddress, this query has no IPEnabled filter, so every adapter with
                // a MAC is listed, in the order WMI returns them.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_NetWorkAdapterConfiguration Where (MACAddress Is Not NULL)"))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    var macAddress = obj.Properties["MACAddress"].Value.ToString().Trim();
                    lstRet.Add(macAddress);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the scan but keeps the MACs already added, so the returned
                // list may be partial.
                Log.Error(string.Format("获取mac地址失败！{0}", ex));
            }
            return lstRet;
        }

        /// <summary>
        /// 获取IP地址列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetIpAddressList()
        {
            List<string> lstRet = new List<string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_NetWorkAdapterConfiguration Where ( IPEnabled = True)"))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    // Only the first entry of each adapter's IPAddress array is taken, so an
                    // adapter with several addresses contributes one item.
                    var ipAddress = ((string[]) obj["IPAddress"])[0];
                    lstRet.Add(ipAddress);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取IP地址失败！{0}", ex));
            }
            return lstRet;
        }

        /// <summary>
        /// 获取主板编号
        /// </summary>
        /// <returns></returns>
        public static string GetBaseBoardSn()
        {
            // No filter: if several boards are reported, the loop keeps only the first serial.
            var wql = "Select * From Win32_BaseBoard";
            var boardSn = "unknown";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                   boardSn= obj.Properties["SerialNumber"].Value.ToString().Trim();
                   break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取主板编号失败！！{0}", ex));
            }
            return boardSn;
        }

        #endregion
        #endregion
    }
}
