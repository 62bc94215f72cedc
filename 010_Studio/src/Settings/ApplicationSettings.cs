using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VALVINOR.Engine;
using UI.Interfaces;
using VALVINOR.Engine.Enums;

namespace Studio.Settings;

/// <summary>
/// The Studio's settings, kept as one JSON file in the user's config folder
/// (<c>$XDG_CONFIG_HOME/Studio/settings.json</c>, by default <c>~/.config</c>, on Linux). A missing or unreadable file gives the defaults.
/// </summary>
public class ApplicationSettings : IApplicationSettings, IUiSettings, IDebugHighliteInfo
{
    /// <summary>
    /// Most recent first; the Welcome screen lists these.
    /// </summary>
    public const int RecentFilesLimit = 20;

    private static ApplicationSettings _default;

    /// <summary>
    /// The settings loaded at start (<see cref="TryLoad"/>), or the defaults before that.
    /// </summary>
    public static ApplicationSettings Default => _default ??= new ApplicationSettings();

    [JsonIgnore]
    public static string FilePath =>
        // DoNotVerify: a config folder that doesn't exist yet is created on save, not replaced by the current folder.
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Studio", "settings.json");

    /// <summary>
    /// Raised after each <see cref="Save"/>.
    /// </summary>
    public event EventHandler SettingsUpdated;

    [JsonConverter(typeof(StringEnumConverter))] public AppTheme AppTheme { get; set; } = AppTheme.Light;
    [JsonConverter(typeof(StringEnumConverter))] public Language Language { get; set; } = Language.English;
    [JsonConverter(typeof(StringEnumConverter))] public StatusLog StatusLog { get; set; } = StatusLog.Info;
    public bool EnableAutoSave { get; set; }
    public int AutoSaveIntervalSeconds { get; set; } = 60;
    public bool EnableAutoProjectAnalysis { get; set; } = true;
    [JsonConverter(typeof(StringEnumConverter))] public ScriptViewVariant ScriptViewVariant { get; set; } = ScriptViewVariant.Flowchart;
    [JsonConverter(typeof(StringEnumConverter))] public StringsDisplayMode StringsDisplayMode { get; set; } = StringsDisplayMode.Full;
    [JsonConverter(typeof(StringEnumConverter))] public CollapseMode CollapseMode { get; set; } = CollapseMode.Minimize;
    [JsonConverter(typeof(StringEnumConverter))] public LogClearingMode LogClearingMode { get; set; } = LogClearingMode.Disabled;
    [JsonConverter(typeof(StringEnumConverter))] public PauseOnScriptExceptionMode PauseOnScriptException { get; set; } = PauseOnScriptExceptionMode.Disabled;
    [JsonConverter(typeof(StringEnumConverter))] public PauseOnScriptExceptionHandlingMode PauseOnScriptExceptionHandlingMode { get; set; } = PauseOnScriptExceptionHandlingMode.Ask;
    [JsonConverter(typeof(StringEnumConverter))] public UploadMasterFormatArchive UploadMasterFormatArchive { get; set; } = UploadMasterFormatArchive.Zip;
    public bool EnableHighliteOnDebug { get; set; } = true;
    public int HighlitingMilleconds { get; set; } = 300;
    [JsonConverter(typeof(StringEnumConverter))] public CommentsDisplayMode CommentsDisplayMode { get; set; } = CommentsDisplayMode.Auto;
    public int CommentsHeigth { get; set; } = 5;
    public bool HideWindowWhenXPathCheckIsActive { get; set; }
    public string ScriptDefaultDirectoryPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    public string ProjectDefaultDirectoryPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    public string MasterServerAddress { get; set; }
    public string MasterUserName { get; set; }
    /// <summary>Encrypted with the machine-bound key (MasterPasswordEncryption).</summary>
    public byte[] MasterPassword { get; set; }
    public bool AutoConnectToMaster { get; set; }
    /// <summary>The NuGet manager's feed: a v3 service index or a local folder of packages.</summary>
    public string NugetFeed { get; set; } = "https://api.nuget.org/v3/index.json";
    public List<string> RecentFiles { get; set; } = new();
    /// <summary>Full type names of the activities the palette lists first.</summary>
    public List<string> FavoriteActivities { get; set; } = new();

    /// <summary>
    /// Loads the settings file into <see cref="Default"/>. Returns false, with the defaults in
    /// <paramref name="settings"/>, when there is no file or it can't be read.
    /// </summary>
    public static bool TryLoad(out ApplicationSettings settings)
    {
        bool loaded = false;
        settings = new ApplicationSettings();
        try
        {
            if (File.Exists(FilePath))
            {
                JsonConvert.PopulateObject(File.ReadAllText(FilePath), settings,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                loaded = true;
            }
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            settings = new ApplicationSettings();
        }

        _default = settings;
        return loaded;
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        SettingsUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Puts <paramref name="path"/> first in <see cref="RecentFiles"/> and saves.
    /// </summary>
    public void AddRecentFile(string path)
    {
        RecentFiles.Remove(path);
        RecentFiles.Insert(0, path);
        if (RecentFiles.Count > RecentFilesLimit)
        {
            RecentFiles.RemoveRange(RecentFilesLimit, RecentFiles.Count - RecentFilesLimit);
        }

        Save();
    }
}
