/*
 * Static helpers that gather hardware and operating-system descriptions as display strings. Most
 * values come from WMI queries through GetManagementInformation. Memory load comes from
 * GlobalMemoryStatus, uptime from a performance counter, and disk totals from DriveInfo. No state
 * is kept between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace Asgard3.Core {
    public static class SysInfo {
        [DllImport("kernel32.dll")]
        private static extern void GlobalMemoryStatus(out MemoryStatus stat);

        [DllImport("user32.dll")]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice,
            uint dwFlags);

        /// <summary>
        /// Concatenates every property value of every returned instance with no separator. Any
        /// exception is swallowed, leaving whatever was gathered, or null. Callers convert the
        /// result, and Convert.ToString turns null into "".
        /// </summary>
        private static object GetManagementInformation(string strTable, string strProperties) {
            string values = null;
            try {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + strProperties + " FROM " + strTable);
                foreach (ManagementObject instance in searcher.Get()) {
                    foreach (PropertyData p in instance.Properties) {
                        values += p.Value?.ToString();
                    }
                }
            }catch { }

            return values;
        }

        /// <summary>
        /// TotalVisibleMemorySize is in kilobytes, so dividing by 1000 gives roughly megabytes:
        /// 16,000,000 becomes 16000.
        /// </summary>
        private static ulong UInt64ToRam(ulong size) {
            return size/1000;
        }

        /// <summary>
        /// Integer division truncates to whole GiB: 500,107,862,016 bytes gives 465.
        /// </summary>
        private static long LongToHD(long size) {
            return size/1024/1024/1024;
        }

        /// <summary>
        /// Collapses runs of spaces to one and trims the ends, so "A  B   C" becomes "A B C".
        /// </summary>
        private static string RemoveExtraSpaces(string text) {
            string[] s = text.Split(' ');
            text = null;
            for (int i = 0; i != s.Length; i++) {
                if (s[i].Length > 0) text = text + s[i] + " ";
            }
            text = text.Trim();
            return text;
        }

        /// <summary>
        /// Lists each controller Description, except those containing "logmein" in any case. Each
        /// name is appended with ", ".
        /// </summary>
        public static string GetVideoInformation() {
            string str = "Video Cards: ";

            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(@"root\CIMV2",
                    "SELECT * FROM Win32_VideoController");

            foreach (ManagementBaseObject queryObj in searcher.Get()) {
                string name = queryObj["Description"] as string;
                if (name != null && !(name.ToLower().Contains("logmein"))) {
                    str = $"{str} {name}, ";
                }
            }

            if (str.Length <= 1) return "Video Card Detection Error";

            // Only the final space is removed, so one card X gives "Video Cards:  X,".
            return str.Substring(0, str.Length - 1);
        }

        /// <summary>
        /// Total comes from WMI. Usage is the MemoryLoad percentage, Used is Total times that
        /// fraction, and Free is the remainder. For example, Total 16000 at 37% gives Used 5920 and
        /// Free 10080.
        /// </summary>
        public static RamStatistics GetRamInformation() {
            MemoryStatus status;
            GlobalMemoryStatus(out status);

            RamStatistics statistics = new RamStatistics();
            statistics.Total =
                UInt64ToRam(Convert.ToUInt64(GetManagementInformation("Win32_OperatingSystem", "TotalVisibleMemorySize")));
            statistics.Usage = status.MemoryLoad;
            statistics.Used = System.Math.Round(statistics.Total*System.Math.Round(statistics.Usage/100, 4), 0);
            statistics.Free = statistics.Total - statistics.Used;

            return statistics;
        }

        /// <summary>
        /// Drops everything from the first '@': "Model X CPU @ 3.40GHz" becomes "Model X CPU ".
        /// </summary>
        public static string GetProcessorName() {
            string cpu = Convert.ToString(GetManagementInformation("Win32_Processor", "Name"));
            return RemoveExtraSpaces(cpu).Split('@')[0];
        }

        public static string GetOperatingSystemName() {
            string os = Convert.ToString(GetManagementInformation("Win32_OperatingSystem", "Caption"));
            // Strips the trademark and registered signs from the caption.
            return os.Replace("™", null).Replace("®", null);
        }

        public static string GetOperatingSystemArchitecture() {
            string os = Convert.ToString(GetManagementInformation("Win32_OperatingSystem", "OSArchitecture"));
            return os.Trim();
        }

        public static string GetProcessorDescription() {
            string cpu = Convert.ToString(GetManagementInformation("Win32_Processor", "Name"));
            return RemoveExtraSpaces(cpu);
        }

        /// <summary>
        /// Returns the same trimmed OSArchitecture text as GetOperatingSystemArchitecture.
        /// </summary>
        public static string GetOperatingSystemBit() {
            string os = Convert.ToString(GetManagementInformation("Win32_OperatingSystem", "OSArchitecture"));
            return os.Trim();
        }

        /// <summary>
        /// Reads CurrentClockSpeed, in MHz, for CPU0 only. The value is unboxed directly to uint.
        /// </summary>
        public static uint GetProcessorSpeed() {
            ManagementObject managementClass = new ManagementObject("Win32_Processor.DeviceID='CPU0'");
            uint mhz = (uint) managementClass["CurrentClockSpeed"];
            managementClass.Dispose();
            return mhz;
        }

        public static TimeSpan GetSystemUpTime() {
            using (var upTime = new PerformanceCounter("System", "System Up Time")) {
                // The first reading is discarded; the second, in seconds, is the one returned.
                upTime.NextValue();
                return TimeSpan.FromSeconds(upTime.NextValue());
            }
        }
        /// <summary>
        /// Sums ready fixed and removable drives. Each drive is truncated to whole GiB before
        /// summing, so Used is total minus free in those rounded units.
        /// </summary>
        public static string GetTotalDriveSpaceInformation() {

            DriveInfo[] info = DriveInfo.GetDrives();

            long freeSpace = 0;
            long totalSpace = 0;
            int drives = 0;

            foreach (DriveInfo d in info.Where(d => d.IsReady && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable))) {
               freeSpace += LongToHD(d.AvailableFreeSpace);
               totalSpace += LongToHD(d.TotalSize);
                drives++;
            }

            return $"Hard Drives ({drives}): (Total: {totalSpace}GB, Free: {freeSpace}GB, Used: {totalSpace-freeSpace}GB)";
        }
    }
}
