/*
 * Builds a default archive path and runs the collection for the current operating system. The
 * Windows or Linux collector registers its directories on a DiagnosticSaver and exposes a
 * temporary folder. The saver then writes the zip, and the temporary folder is removed afterwards.
 */
using VALVINOR.Diagnostic;
using System;
using System.IO;
using System.IO.Abstractions;

namespace VALVINOR.Diagnostic
{
    public static class DiagnosticsCollectionManager
    {
        /// <summary>
        /// The name is the prefix, an underscore, the local time as yyyyMMdd_HHmmss and ".zip",
        /// placed in the user profile folder; two calls within one second give the same path.
        /// </summary>
        public static string GetUniqueName(string prefixSaveFileName="Studio")
        {
            var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var saveFileName = $"{prefixSaveFileName}_{DateTime.Now:yyyyMMdd_HHmmss}.zip";
            return Path.Combine(userProfilePath, saveFileName);
        }

        /// <summary>
        /// Uses the real disk for both collection and cleanup.
        /// </summary>
        public static void CollectDiagnostics(string savePath)
        {
            var fileSystem = new FileSystem();
            CollectDiagnostics(savePath, fileSystem);
        }
        public static void CollectDiagnostics(string savePath, IFileSystem fileSystem)
        {
            ArgumentException.ThrowIfNullOrEmpty(savePath);

            var saver = new DiagnosticSaver(savePath, fileSystem);
            string tempFilePath; 
            if (OperatingSystem.IsWindows())
            {
                var windowsDiagnosticsCollector = new WindowsDiagnosticsCollector();
                windowsDiagnosticsCollector.CollectDiagnostics(saver);
                tempFilePath = windowsDiagnosticsCollector.TempFilePath;
            }
            else if(OperatingSystem.IsLinux())
            {
                var linuxDiagnosticsCollector = new LinuxDiagnosticsCollector();
                linuxDiagnosticsCollector.CollectDiagnostics(saver);
                tempFilePath = linuxDiagnosticsCollector.TempFilePath;
            }
            else
            {
                // Any other operating system fails before a saver writes anything.
                throw new PlatformNotSupportedException();            
            }
            // The temp folder is deleted after SaveAsZip, whether or not zipping throws.
            try
            {
                saver.SaveAsZip();
            }
            finally
            {
                // Checked first because the collector may not have created the folder; the
                // recursive delete removes its contents too.
                if(fileSystem.Directory.Exists(tempFilePath))
                {
                    fileSystem.Directory.Delete(tempFilePath, true);
                }
            }
        }
    }
}
