/*
 * Reads Linux hardware identifiers from procfs and sysfs files. GetCpuId scans /proc/cpuinfo line
 * by line and returns the last space-separated token of the first microcode line. GetMotherboardId
 * returns the trimmed board_name file, or an empty string when that file is absent.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace VALVINOR.Engine.Fingerprint
{
    [SupportedOSPlatform("linux")]
    public sealed partial class FingerprintLinux : ISystemFingerprint
    {
        public string Cpu { get; set; }
        public string Motherboard { get; set; }
        public string OperatingSystem { get; set; }
        public string Username { get; set; }
        private const string MotherboardNameFilePath = "/sys/devices/virtual/dmi/id/board_name";
        private const string CpuInfoFilePath = "/proc/cpuinfo";

        public FingerprintLinux() { }

        public string GetCpuId()
        {

            // ReadLines throws if /proc/cpuinfo is missing, unlike ReadFile's existence check.
            foreach (var line in File.ReadLines(CpuInfoFilePath))
            {
                var match = GetCpuRegex().Match(line);
                if (match != null && match.Success)
                {
                    // Example: "microcode : 0xf0" trims and splits on spaces into three tokens,
                    // and the last one, "0xf0", is returned.
                    var parts = match.Value.Trim().Split(' ');
                    return parts[parts.Length - 1];
                }
            }
            // Reached when no line matches.
            return string.Empty;
        }

        public string GetMotherboardId()
        {  
            var data = ReadFile (MotherboardNameFilePath).Trim();
            return data;
        }

        private string ReadFile(string path)
        {
            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }
            return string.Empty;
        }

        /// <summary>
        /// Matches "microcode", optional whitespace, a colon and the rest of the line.
        /// </summary>
        [GeneratedRegex("microcode\\s*:.*", RegexOptions.Multiline)]
        private static partial Regex GetCpuRegex();
    }
}
