/*
 * Wraps the RuntimeInformation operating-system checks. CurrentPlatform tests Windows, Linux and
 * OSX in that order and otherwise returns a platform created with the name "Unknown".
 */
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Engine.Helper
{
    public static class PlatformHelper
    {
        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        public static bool IsOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        public static OSPlatform CurrentPlatform
        {
            get
            {
                if(IsWindows) return OSPlatform.Windows;
                if(IsLinux) return OSPlatform.Linux;
                if(IsOSX) return OSPlatform.OSX;

                return OSPlatform.Create("Unknown");
            }
        }
        /// <summary>
        /// Evaluated once on first use: Linux paths compare case-sensitively, while every other
        /// platform, OSX included, ignores case.
        /// </summary>
        private static readonly Lazy<StringComparison> _comparisonLazy =
            new Lazy<StringComparison>(() => IsLinux
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase);

        public static StringComparison PathComparison => _comparisonLazy.Value;
    }
}
