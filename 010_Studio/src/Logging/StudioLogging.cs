using NLog;
using NLog.Config;
using NLog.Targets;
using Studio.Settings;
using VALVINOR.Diagnostic;

namespace Studio.Logging;

/// <summary>
/// NLog set-up of the Studio: one file a day, <c>studio-yyyy-MM-dd.log</c>, in the program's <c>logs/</c>
/// folder (<see cref="DiagnosticsCollector.LogsDirectory"/>, the folder the diagnostics archive collects),
/// from the level the <c>StatusLog</c> setting names (Info, Debug or Trace) up.
/// </summary>
public static class StudioLogging
{
    public static void Configure()
    {
        var config = new LoggingConfiguration();
        var file = new FileTarget("file")
        {
            FileName = Path.Combine(DiagnosticsCollector.LogsDirectory, "studio-${shortdate}.log"),
            Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}",
        };
        config.AddRule(LogLevel.FromString(ApplicationSettings.Default.StatusLog.ToString()), LogLevel.Fatal, file);
        LogManager.Configuration = config;
    }
}
