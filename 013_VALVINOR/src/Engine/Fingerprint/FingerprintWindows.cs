/*
 * Reads Windows hardware identifiers through WMI. Each getter queries one WMI class and returns
 * one property of the first instance that can be read, as a string.
 */
using System;
using System.Management;
using System.Runtime.Versioning;

namespace VALVINOR.Engine.Fingerprint
{
    [SupportedOSPlatform("windows")]
    public sealed class FingerprintWindows : ISystemFingerprint
    {
        public string Cpu { get; set; }
        public string Motherboard { get; set; }
        public string OperatingSystem { get; set; }
        public string Username { get; set; }

        public FingerprintWindows()
        {

        }

        public string GetCpuId()
        {
            return SearchInfo("Win32_processor", "ProcessorId");
        }

        public string GetMotherboardId()
        {
            return SearchInfo("Win32_BaseBoard", "SerialNumber");
        }

        /// <summary>
        /// An instance whose property is missing or null throws here and is skipped. When no
        /// instance yields a value, the result is an empty string.
        /// </summary>
        private static string SearchInfo(string searchPlace, string propertyName)
        {
            foreach (ManagementObject mo in new ManagementObjectSearcher(new SelectQuery(searchPlace)).Get())
            {
                try
                {
                    var result = mo.GetPropertyValue(propertyName).ToString();
                    return result;
                }
                catch
                {
                    continue;
                }
            }

            return string.Empty;
        }
    }
}
