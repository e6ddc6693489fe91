/*
 * Gathers hardware, OS, locale and identity details of the machine once and exposes them as
 * read-only properties for reporting. The first read of Instance constructs the object and runs
 * ReadInfo, which queries WMI through ReadByWMI, reads the registry for MachineGuid, scans network
 * interfaces for a MAC address and reads a Guid.xml file from the temp folder. Failures in the
 * individual lookups are mostly caught and leave the matching property null, empty or zero.
 * Category and OS are fixed strings.
 */
using RecoverySetup.Help;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;

namespace RecoverySetup.Help
{
    public class LocalInfoReader
    {
        public string OSVersion { get; private set; } 
        public string DeviceBrand { get; private set; } 
        public string DeviceModels { get; private set; } 
        public string PhysicalMemory { get; private set; } 
        public int ScreenHeight { get; private set; } 
        public int ScreenWidth { get; private set; } 
        public string ScreenResolution { get; private set; } 
        public string Guid { get; private set; } 
        public string Uuid { get; private set; }

        public string MachineGUID { get; private set; } 
        public string CpuId { get; set; }
        #region 创建单例类
        private LocalInfoReader() { }
        
        private static LocalInfoReader localInfoReader;

        /// <summary>
        /// Created on first access; later reads return the same object, so its values reflect the
        /// machine as it was at that first access.
        /// </summary>
        public static LocalInfoReader Instance
        {
            get
            {
                if (localInfoReader == null)
                {
                    localInfoReader = new LocalInfoReader();
                    localInfoReader.ReadInfo();
                }
                return localInfoReader;
            }
        }
        #endregion

        #region 读取数据

        public string MACAddress { get; private set; }  
        public string IPAddress { get; private set; } 
        public string TimeZone { get; private set; } 
        public string Language { get; private set; } 
        public string Country { get; private set; }
        public long UpdateTime { get; private set; }  
        public long InstallTime { get; private set; }

        public string Category => "desk";

        public string OS => "Windows";
        #endregion

        /// <summary>
        /// Every WMI read goes through ReadByWMI, which returns default(T) on failure, so a missing
        /// value becomes null for strings and arrays and zero for numbers.
        /// </summary>
        private void ReadInfo()
        {
            var deviceBrand = ReadByWMI<string>("root\\cimv2", "Win32_Computersystem", "Manufacturer");
            var deviceModels = ReadByWMI<string>("root\\cimv2", "Win32_Computersystem", "Model");
            // TotalPhysicalMemory is reported in bytes.
            var physicalMemory = ReadByWMI<ulong>("root\\cimv2", "Win32_Computersystem", "TotalPhysicalMemory");
            var screenHeight = ReadByWMI<uint>("root\\cimv2", "Win32_DesktopMonitor", "ScreenHeight");
            var screenWidth = ReadByWMI<uint>("root\\cimv2", "Win32_DesktopMonitor", "ScreenWidth");
            var country = CultureInfo.CurrentUICulture.Name;
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // BaseUtcOffset ignores daylight saving; e.g. UTC+8 gives "08:00:00" and UTC-5 gives
            // "-05:00:00".
            var timeZone = TimeZoneInfo.Local.BaseUtcOffset.ToString();
            var osVersion = ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "Version");
            var osArchitecture = ReadByWMI<string>("root\\cimv2", "Win32_OperatingSystem", "OSArchitecture");
            // The condition limits the query to enabled adapters with a MAC; the property is an
            // array and only its first element is kept below.
            var ipAddress = ReadByWMI<string[]>("root\\cimv2", "Win32_NetworkAdapterConfiguration", "IPAddress", "IPEnabled  = true and MacAddress is not null");
            MACAddress = GetMacByNetworkInterface();
            // If the file is absent or unreadable, Guid stays null.
            if (File.Exists(Path.Combine(Path.GetTempPath(), "Guid.xml")))
            {
                try
                {
                    Guid = File.ReadAllText(Path.Combine(Path.GetTempPath(), "Guid.xml"));
                }
                catch (Exception e)
                {
                }
            }

            try
            {
                // Takes only the first product UUID; any error leaves Uuid null.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        using (item)
                        {
                            Uuid = item["UUID"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            MachineGUID = GetMachineGUID();
            CpuId = GetCPUId();
            if (ipAddress != null && ipAddress.Length>0)
            {
                IPAddress = ipAddress[0];
            }

            if (osVersion != null && osArchitecture != null)
            {
                // Version "V" and architecture "A" give "V-A"; if either part is missing,
                // OSVersion stays null.
                OSVersion = osVersion + "-" + osArchitecture;
            }
            TimeZone = timeZone;
            Language = language;
            Country = country;
            // Values come from the first monitor instance that reports them, or zero when none
            // does.
            ScreenHeight = (int)screenHeight;
            ScreenWidth = (int)screenWidth;
            // The first two divisions are integer divisions: 17,179,869,184 bytes → 16384 MB →
            // 16.0 → "16GB"; 8,500,000,000 bytes → 8106 MB → 7.916 → ceiling "8GB".
            PhysicalMemory = Math.Ceiling(physicalMemory / 1024 / 1024 / 1024.0) + "GB";
            DeviceModels = deviceModels;
            DeviceBrand = deviceBrand;

        }
        /// <summary>
        /// 获取电脑CPU 
        /// </summary>
        /// <returns></returns>
        public string GetCPUId()
        {
            try
            {
                // Only the first processor instance is read; an empty string comes back when there
                // is none or when any step throws, for example on a null ProcessorId.
                using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        using (mo)
                        {
                            return mo.Properties["ProcessorId"].Value.ToString();
                        }
                    }
                    return "";
                }
            }catch (Exception e)
            {
                return "";
            }
            
        }
        
        /// <summary>
        /// MachineGuid字段
        /// </summary>
        /// <returns>String</returns>
        public string GetMachineGUID()
        {
            try
            {
                var machineGuid64bit = String.Empty;
                var machineGuid32bit = String.Empty;
                // Both registry views are opened so MachineGuid can be found whichever view holds
                // it; "default" is the fallback GetValue returns for a missing entry.
                Microsoft.Win32.RegistryKey localKey64bit = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                Microsoft.Win32.RegistryKey localKey32bit = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                Microsoft.Win32.RegistryKey key64bit = localKey64bit.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                Microsoft.Win32.RegistryKey key32bit = localKey32bit.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                machineGuid64bit = key64bit.GetValue("MachineGuid", "default").ToString();
                machineGuid32bit = key32bit.GetValue("MachineGuid", "default").ToString();
                key64bit.Close();
                key32bit.Close();
                localKey64bit.Close();
                localKey32bit.Close();
                key64bit.Dispose();
                key32bit.Dispose();
                localKey64bit.Dispose();
                localKey32bit.Dispose();
                key64bit = null;
                key32bit = null;
                localKey32bit = null;
                // The 64-bit value wins; if both entries are missing the result is an empty
                // string.
                if (machineGuid64bit != "default")
                {
                    return machineGuid64bit;
                }
                else if (machineGuid32bit != "default")
                {
                    return machineGuid32bit;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the address of the first up interface, as "AA:BB:CC:DD:EE:FF", whose first six
        /// hex digits are not in exceptlist; if none qualifies it falls back to the WMI product
        /// UUID, and on an exception returns whatever was found before it.
        /// </summary>
        public string GetMacByNetworkInterface()
        {
            string macAddress = string.Empty;
            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                string[] exceptlist = { "000569", "000C29", "005056", "001C14", "001C42", "0003FF", "000F4B", "00163E", "080027" };   //排除的虚拟网络地址部分
                foreach (NetworkInterface ni in interfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        // An empty physical address becomes "" here and is skipped by the check
                        // below.
                        macAddress = BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":");
                        if (!String.IsNullOrEmpty(macAddress))
                        {
                            // e.g. "00:0C:29:12:34:56" gives prefix "000C29", which is in
                            // exceptlist, so the loop moves on; BitConverter emits uppercase hex,
                            // matching the list.
                            string prefix = macAddress.Replace(":", "").Substring(0, 6);
                            if (!exceptlist.Contains(prefix))
                            {
                                break;
                            }
                            else
                            {
                                macAddress = string.Empty;
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(macAddress))
                {
                    // Same query as the Uuid read in ReadInfo, so MACAddress can end up holding a
                    // UUID instead of a MAC.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                    {
                        foreach (ManagementBaseObject item in searcher.Get())
                        {
                            using (item)
                            {
                                macAddress = item["UUID"].ToString();
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {}
             return macAddress;
        }
        #region WMI(Windows Management Instrumentation)

        /// <summary>
        /// Returns the first non-null value of the property cast to T, and default(T) when nothing
        /// matches, the query fails or the cast fails. The cast unboxes, so T must match the WMI
        /// type exactly: TotalPhysicalMemory must be read as ulong, and reading it as long would
        /// hit InvalidCastException.
        /// </summary>
        private T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null)
        {
            // e.g. ("root\\cimv2","Win32_OperatingSystem","Version") gives "Select Version FROM
            // Win32_OperatingSystem".
            string strWQL =
                string.IsNullOrWhiteSpace(condition)
                ? $"Select {wmiObjProperty} FROM {wmiObjName}"
                : $"Select {wmiObjProperty} FROM {wmiObjName} where {condition}";

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiScope, strWQL))
                using (ManagementObjectCollection queryCollection = searcher.Get())
                {
                    var searchValue = default(T);
                    foreach (ManagementObject mo in queryCollection)
                    {
                        var value = mo[wmiObjProperty];
                        if (value is null) continue;

                        searchValue = (T)value;
                        mo.Dispose();
                        return searchValue;
                    }
                    return searchValue;
                }
            }
            catch (ManagementException)
            {
                Console.WriteLine("查询失败");
                return default;
            }
            catch (InvalidCastException)
            {
                Console.WriteLine("转换值失败");
                return default;
            }
        }
        #endregion
    }
}
