using System.Text;

namespace VALVINOR.Diagnostic
{
    /// <summary>
    /// Base of the per-system collectors: writes the system facts into a fresh temp folder
    /// (TempFilePath, removed by DiagnosticsCollectionManager after zipping) and registers that
    /// folder and the program's recent log files on the saver.
    /// </summary>
    public abstract class DiagnosticsCollector
    {
        /// <summary>How many of the newest log files go into the archive.</summary>
        public const int LogFileLimit = 20;

        /// <summary>The program's log folder: "logs" beside the program.</summary>
        public static string LogsDirectory => Path.Combine(AppContext.BaseDirectory, "logs");

        public string TempFilePath { get; } = Path.Combine(Path.GetTempPath(), "diagnostics_" + Guid.NewGuid().ToString("N"));

        public void CollectDiagnostics(DiagnosticSaver saver)
        {
            Directory.CreateDirectory(TempFilePath);

            var facts = new StringBuilder();
            facts.AppendLine($"Date: {DateTime.Now:O}");
            facts.AppendLine($"OS: {Environment.OSVersion} ({System.Runtime.InteropServices.RuntimeInformation.OSDescription})");
            facts.AppendLine($"Architecture: {System.Runtime.InteropServices.RuntimeInformation.OSArchitecture}");
            facts.AppendLine($".NET: {Environment.Version}");
            facts.AppendLine($"Machine: {Environment.MachineName}");
            facts.AppendLine($"User: {Environment.UserDomainName}\\{Environment.UserName}");
            facts.AppendLine($"Processors: {Environment.ProcessorCount}");
            facts.AppendLine($"Program: {Environment.ProcessPath} {AppContext.BaseDirectory}");
            facts.AppendLine($"Working set: {Environment.WorkingSet}");
            AppendSystemFacts(facts);
            File.WriteAllText(Path.Combine(TempFilePath, "system.txt"), facts.ToString());

            CopySystemFiles(TempFilePath);

            saver.AddDirectory(TempFilePath, "system");
            saver.AddDirectory(LogsDirectory, "logs", "*.log", LogFileLimit);
        }

        /// <summary>Facts of this system added to system.txt.</summary>
        protected abstract void AppendSystemFacts(StringBuilder facts);

        /// <summary>Copies system files worth reading into the temp folder.</summary>
        protected virtual void CopySystemFiles(string tempFolder)
        {
        }
    }
}
