namespace Studio.Settings;

/// <summary>
/// The Studio's settings as the services see them; <see cref="ApplicationSettings"/> is the one instance.
/// </summary>
public interface IApplicationSettings
{
    AppTheme AppTheme { get; set; }
    Language Language { get; set; }
    string ScriptDefaultDirectoryPath { get; set; }
    string ProjectDefaultDirectoryPath { get; set; }
    List<string> RecentFiles { get; }
    void Save();
}
