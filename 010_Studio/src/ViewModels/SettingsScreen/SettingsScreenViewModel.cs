using System.Reactive;
using System.Reactive.Linq;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using ReactiveUI;
using Studio.Settings;
using VALVINOR.Engine.Enums;

namespace Studio.ViewModels.SettingsScreen;

/// <summary>
/// The Settings panel: edits a copy of the values and writes them to <see cref="ApplicationSettings"/>
/// (and its file) when the panel closes.
/// </summary>
public class SettingsScreenViewModel : ReactiveObject
{
    private readonly ApplicationSettings _settings;
    private bool _isShowed;
    private Language _language;
    private StatusLog _statusLog;
    private bool _enableAutoSave;
    private int _autoSaveIntervalSeconds;
    private bool _enableAutoProjectAnalysis;
    private ScriptViewVariant _scriptViewVariant;
    private StringsDisplayMode _stringsDisplayMode;
    private CollapseMode _collapseMode;
    private LogClearingMode _logClearingMode;
    private PauseOnScriptExceptionMode _pauseOnScriptException;
    private PauseOnScriptExceptionHandlingMode _pauseOnScriptExceptionHandlingMode;
    private UploadMasterFormatArchive _uploadMasterFormatArchive;
    private bool _enableHighliteOnDebug;
    private int _highlitingMilleconds;
    private CommentsDisplayMode _commentsDisplayMode;
    private int _commentsHeight;
    private string _scriptDefaultDirectoryPath;
    private string _projectDefaultDirectoryPath;

    public SettingsScreenViewModel(ApplicationSettings settings)
    {
        _settings = settings;
        ReadSettings();

        ReturnToPreviousScreen = ReactiveCommand.Create(() => { IsShowed = false; });
        SelectScriptDirectoryCommand = SelectDirectoryCommand(path => ScriptDefaultDirectoryPath = path);
        SelectProjectDirectoryCommand = SelectDirectoryCommand(path => ProjectDefaultDirectoryPath = path);

        // Opening the panel shows the saved values; closing it saves the edited ones.
        this.WhenAnyValue(x => x.IsShowed)
            .Skip(1)
            .Subscribe(isShowed =>
            {
                if (isShowed) ReadSettings();
                else WriteSettings();
            });
    }

    public bool IsShowed { get => _isShowed; set => this.RaiseAndSetIfChanged(ref _isShowed, value); }

    public Language Language { get => _language; set => this.RaiseAndSetIfChanged(ref _language, value); }
    public StatusLog StatusLog { get => _statusLog; set => this.RaiseAndSetIfChanged(ref _statusLog, value); }
    public bool EnableAutoSave { get => _enableAutoSave; set => this.RaiseAndSetIfChanged(ref _enableAutoSave, value); }
    public int AutoSaveIntervalSeconds { get => _autoSaveIntervalSeconds; set => this.RaiseAndSetIfChanged(ref _autoSaveIntervalSeconds, value); }
    public bool EnableAutoProjectAnalysis { get => _enableAutoProjectAnalysis; set => this.RaiseAndSetIfChanged(ref _enableAutoProjectAnalysis, value); }
    public ScriptViewVariant ScriptViewVariant { get => _scriptViewVariant; set => this.RaiseAndSetIfChanged(ref _scriptViewVariant, value); }
    public StringsDisplayMode StringsDisplayMode { get => _stringsDisplayMode; set => this.RaiseAndSetIfChanged(ref _stringsDisplayMode, value); }
    public CollapseMode CollapseMode { get => _collapseMode; set => this.RaiseAndSetIfChanged(ref _collapseMode, value); }
    public LogClearingMode LogClearingMode { get => _logClearingMode; set => this.RaiseAndSetIfChanged(ref _logClearingMode, value); }
    public PauseOnScriptExceptionMode PauseOnScriptException { get => _pauseOnScriptException; set => this.RaiseAndSetIfChanged(ref _pauseOnScriptException, value); }
    public PauseOnScriptExceptionHandlingMode PauseOnScriptExceptionHandlingMode { get => _pauseOnScriptExceptionHandlingMode; set => this.RaiseAndSetIfChanged(ref _pauseOnScriptExceptionHandlingMode, value); }
    public UploadMasterFormatArchive UploadMasterFormatArchive { get => _uploadMasterFormatArchive; set => this.RaiseAndSetIfChanged(ref _uploadMasterFormatArchive, value); }
    public bool EnableHighliteOnDebug { get => _enableHighliteOnDebug; set => this.RaiseAndSetIfChanged(ref _enableHighliteOnDebug, value); }
    public int HighlitingMilleconds { get => _highlitingMilleconds; set => this.RaiseAndSetIfChanged(ref _highlitingMilleconds, value); }
    public CommentsDisplayMode CommentsDisplayMode { get => _commentsDisplayMode; set => this.RaiseAndSetIfChanged(ref _commentsDisplayMode, value); }
    public int CommentsHeight { get => _commentsHeight; set => this.RaiseAndSetIfChanged(ref _commentsHeight, value); }
    public string ScriptDefaultDirectoryPath { get => _scriptDefaultDirectoryPath; set => this.RaiseAndSetIfChanged(ref _scriptDefaultDirectoryPath, value); }
    public string ProjectDefaultDirectoryPath { get => _projectDefaultDirectoryPath; set => this.RaiseAndSetIfChanged(ref _projectDefaultDirectoryPath, value); }

    /// <summary>The browser-extension tiles, installed through the plug-in installer's providers.</summary>
    public ExtensionViewModel GoogleChromeExtensionVM { get; } = new(ExtensionTypes.Chromium);
    public ExtensionViewModel MozillaFirefoxExtensionVM { get; } = new(ExtensionTypes.Firefox);
    public ExtensionViewModel YandexBrowserExtensionVM { get; } = new(ExtensionTypes.Yandex);
    public SeleniumExtensionProviderViewModel SeleniumExtensionVM { get; } = new();

    public ReactiveCommand<Unit, Unit> ReturnToPreviousScreen { get; }
    public ReactiveCommand<Unit, Unit> SelectScriptDirectoryCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectProjectDirectoryCommand { get; }

    /// <summary>The view asks for a folder; null when cancelled.</summary>
    public Interaction<Unit, string?> ShowSelectDirectoryDialogInteraction { get; } = new();

    /// <summary>Raised when the language changed: it applies at the next start.</summary>
    public Interaction<Unit, Unit> NotifyAboutLanguageChanges { get; } = new();

    /// <summary>
    /// Asks the view for a folder and hands a chosen one to <paramref name="setPath"/>.
    /// </summary>
    private ReactiveCommand<Unit, Unit> SelectDirectoryCommand(Action<string> setPath) =>
        ReactiveCommand.CreateFromObservable(() =>
            ShowSelectDirectoryDialogInteraction.Handle(Unit.Default)
                .Where(path => !string.IsNullOrEmpty(path))
                .Do(setPath)
                .Select(_ => Unit.Default)
                .DefaultIfEmpty(Unit.Default));

    private void ReadSettings()
    {
        SeleniumExtensionVM?.Refresh();
        Language = _settings.Language;
        StatusLog = _settings.StatusLog;
        EnableAutoSave = _settings.EnableAutoSave;
        AutoSaveIntervalSeconds = _settings.AutoSaveIntervalSeconds;
        EnableAutoProjectAnalysis = _settings.EnableAutoProjectAnalysis;
        ScriptViewVariant = _settings.ScriptViewVariant;
        StringsDisplayMode = _settings.StringsDisplayMode;
        CollapseMode = _settings.CollapseMode;
        LogClearingMode = _settings.LogClearingMode;
        PauseOnScriptException = _settings.PauseOnScriptException;
        PauseOnScriptExceptionHandlingMode = _settings.PauseOnScriptExceptionHandlingMode;
        UploadMasterFormatArchive = _settings.UploadMasterFormatArchive;
        EnableHighliteOnDebug = _settings.EnableHighliteOnDebug;
        HighlitingMilleconds = _settings.HighlitingMilleconds;
        CommentsDisplayMode = _settings.CommentsDisplayMode;
        CommentsHeight = _settings.CommentsHeigth;
        ScriptDefaultDirectoryPath = _settings.ScriptDefaultDirectoryPath;
        ProjectDefaultDirectoryPath = _settings.ProjectDefaultDirectoryPath;
    }

    private void WriteSettings()
    {
        bool languageChanged = _settings.Language != Language;
        _settings.Language = Language;
        _settings.StatusLog = StatusLog;
        _settings.EnableAutoSave = EnableAutoSave;
        _settings.AutoSaveIntervalSeconds = AutoSaveIntervalSeconds;
        _settings.EnableAutoProjectAnalysis = EnableAutoProjectAnalysis;
        _settings.ScriptViewVariant = ScriptViewVariant;
        _settings.StringsDisplayMode = StringsDisplayMode;
        _settings.CollapseMode = CollapseMode;
        _settings.LogClearingMode = LogClearingMode;
        _settings.PauseOnScriptException = PauseOnScriptException;
        _settings.PauseOnScriptExceptionHandlingMode = PauseOnScriptExceptionHandlingMode;
        _settings.UploadMasterFormatArchive = UploadMasterFormatArchive;
        _settings.EnableHighliteOnDebug = EnableHighliteOnDebug;
        _settings.HighlitingMilleconds = HighlitingMilleconds;
        _settings.CommentsDisplayMode = CommentsDisplayMode;
        _settings.CommentsHeigth = CommentsHeight;
        _settings.ScriptDefaultDirectoryPath = ScriptDefaultDirectoryPath;
        _settings.ProjectDefaultDirectoryPath = ProjectDefaultDirectoryPath;
        _settings.Save();

        if (languageChanged)
        {
            NotifyAboutLanguageChanges.Handle(Unit.Default).Subscribe();
        }
    }
}
