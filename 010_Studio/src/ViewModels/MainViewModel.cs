using System.Reactive;
using System.Reactive.Linq;
using ObsaNex.MasterConnection.MasterConnectors;
using ReactiveUI;
using Studio.Assistive;
using Studio.Interactions;
using Studio.MasterServer;
using Studio.Notifications;
using Studio.Notifications.Handlers;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels.Master;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces;
using Studio.ViewModels.SettingsScreen;
using Studio.ViewModels.WelcomeScreen;
using UI.Interfaces;

namespace Studio.ViewModels;

/// <summary>
/// The main window: the router (Welcome screen first), the menu commands and the two sliding panels.
/// </summary>
public class MainViewModel : ReactiveObject, IScreen
{
    private bool _canSave;
    private bool _canSaveAs;

    public MainViewModel(
        IStudioPlatformOptions platformOptions,
        IScriptVisualStateManager scriptVisualStateManager,
        ScriptTemplateManager scriptTemplateManager,
        ProjectTemplateManager projectTemplateManager,
        UserConnection userConnection,
        IStudioNotificationManager notificationManager,
        IStudioNotificationHandlerContainer notificationHandlerContainer,
        IRoslynPadHostProvider roslynPadHostProvider,
        ISolutionGenerator solutionGenerator,
        ILayoutSerializer layoutSerializer,
        IUiSettings uiSettings)
    {
        _platformOptions = platformOptions;
        _scriptVisualStateManager = scriptVisualStateManager;
        _scriptTemplateManager = scriptTemplateManager;
        _projectTemplateManager = projectTemplateManager;
        _userConnection = userConnection;
        _notificationManager = notificationManager;
        _notificationHandlerContainer = notificationHandlerContainer;
        _roslynPadHostProvider = roslynPadHostProvider;
        _solutionGenerator = solutionGenerator;
        _layoutSerializer = layoutSerializer;
        _uiSettings = uiSettings;

        SettingsScreenViewModel = new SettingsScreenViewModel(ApplicationSettings.Default);
        AboutProductViewModel = new AboutProductViewModel();
        WelcomeScreenViewModel = new WelcomeScreenViewModel(this, ApplicationSettings.Default);

        var notOnWelcome = Router.CurrentViewModel.Select(vm => vm is not WelcomeScreen.WelcomeScreenViewModel);
        NavigateToWelcomeScreen = ReactiveCommand.CreateFromObservable(
            () => Router.Navigate.Execute(WelcomeScreenViewModel).Select(_ => Unit.Default), notOnWelcome);
        ReturnToPreviousScreen = ReactiveCommand.CreateFromTask(ClosePanelOrGoBack);
        Router.CurrentViewModel.Subscribe(vm => CanSave = CanSaveAs = vm is ProjectScreenViewModel);
        Save = ReactiveCommand.CreateFromObservable(() => ((ProjectScreenViewModel)Router.GetCurrentViewModel()!).Save.Execute(), this.WhenAnyValue(x => x.CanSave));
        SaveAs = ReactiveCommand.CreateFromObservable(() => ((ProjectScreenViewModel)Router.GetCurrentViewModel()!).SaveAs.Execute(), this.WhenAnyValue(x => x.CanSaveAs));
        OpenFile = ReactiveCommand.CreateFromObservable(() => WelcomeScreenViewModel.OpenFile.Execute());
        CreateNew = ReactiveCommand.CreateFromObservable(() => WelcomeScreenViewModel.CreateNew.Execute(), WelcomeScreenViewModel.CreateNew.CanExecute);
        ConnectToMaster = ReactiveCommand.CreateFromObservable(() => ShowMasterConnectionDialog.Handle(new MasterConnectionHostViewModel()));
        OpenSettingsScreen = ReactiveCommand.Create(() => { SettingsScreenViewModel.IsShowed = true; });
        OpenAboutWindow = ReactiveCommand.Create(() => { AboutProductViewModel.IsShowed = true; });
        OpenHotkeyWindow = ReactiveCommand.CreateFromObservable(() => ShowHotckeyInformation.Handle(Unit.Default));
        OpenKnowledgeBase = ReactiveCommand.Create(KnowledgeBaseManager.OpenMainPage);

        Router.Navigate.Execute(WelcomeScreenViewModel).Subscribe();

        // Auto-connect with the stored credentials; a failure is told as a background connection error.
        if (ApplicationSettings.Default is { AutoConnectToMaster: true, MasterServerAddress: { } address, MasterUserName: { } user } settings
            && Uri.TryCreate(address, UriKind.Absolute, out var masterUri))
        {
            Observable.StartAsync(() => userConnection.ConnectAsync(masterUri, user, MasterPasswordEncryption.DecryptPassword(settings.MasterPassword)), RxApp.MainThreadScheduler)
                .Catch((Exception ex) => MessageInteractions.MasterBackgroundConnectionError.Handle(ex))
                .Subscribe();
        }
    }

    public RoutingState Router { get; } = new();

    public WelcomeScreenViewModel WelcomeScreenViewModel { get; }

    public SettingsScreenViewModel SettingsScreenViewModel { get; }

    public AboutProductViewModel AboutProductViewModel { get; }

    // The project screen's services: kept for the project screen, which takes them when it joins.
    private readonly IStudioPlatformOptions _platformOptions;
    private readonly IScriptVisualStateManager _scriptVisualStateManager;
    internal readonly ScriptTemplateManager _scriptTemplateManager;
    internal readonly ProjectTemplateManager _projectTemplateManager;
    private readonly UserConnection _userConnection;
    private readonly IStudioNotificationManager _notificationManager;
    private readonly IStudioNotificationHandlerContainer _notificationHandlerContainer;
    private readonly IRoslynPadHostProvider _roslynPadHostProvider;
    private readonly ISolutionGenerator _solutionGenerator;
    private readonly ILayoutSerializer _layoutSerializer;
    private readonly IUiSettings _uiSettings;

    /// <summary>True while the current screen holds a file that can be saved.</summary>
    public bool CanSave { get => _canSave; set => this.RaiseAndSetIfChanged(ref _canSave, value); }

    public bool CanSaveAs { get => _canSaveAs; set => this.RaiseAndSetIfChanged(ref _canSaveAs, value); }

    public bool CanOpenFile => true;

    public bool CanCreateNew => true;

    public ReactiveCommand<Unit, Unit> NavigateToWelcomeScreen { get; }
    public ReactiveCommand<Unit, Unit> ReturnToPreviousScreen { get; }
    public ReactiveCommand<Unit, Unit> Save { get; }
    public ReactiveCommand<Unit, Unit> SaveAs { get; }
    public ReactiveCommand<Unit, Unit> OpenFile { get; }
    public ReactiveCommand<Unit, Unit> CreateNew { get; }
    public ReactiveCommand<Unit, Unit> ConnectToMaster { get; }
    public ReactiveCommand<Unit, Unit> OpenSettingsScreen { get; }
    public ReactiveCommand<Unit, Unit> OpenAboutWindow { get; }
    public ReactiveCommand<Unit, Unit> OpenHotkeyWindow { get; }
    public ReactiveCommand<Unit, Unit> OpenKnowledgeBase { get; }

    /// <summary>The main window shows the Master connection dialog and answers when it closes.</summary>
    public Interaction<MasterConnectionHostViewModel, Unit> ShowMasterConnectionDialog { get; } = new();

    /// <summary>The main window shows the hotkeys window (one at a time).</summary>
    public Interaction<Unit, Unit> ShowHotckeyInformation { get; } = new();

    /// <summary>
    /// Opens a project or script file on a new project screen, which takes the place of the open one (shown or under
    /// the Welcome screen). That one is asked first whether its changes are saved; on cancel nothing opens.
    /// </summary>
    public async Task OpenProjectScreen(string path)
    {
        if (Router.NavigationStack.OfType<ProjectScreenViewModel>().LastOrDefault() is { } current && !await current.SaveOrDiscardChanges.Execute())
        {
            return;
        }

        var screen = new ProjectScreenViewModel(this);
        screen.Open(path);
        await Router.NavigateAndReset.Execute(WelcomeScreenViewModel);
        await Router.Navigate.Execute(screen);
    }

    /// <summary>
    /// Esc: closes an open sliding panel, else goes back to the previous screen; the project screen asks first whether
    /// its changes are saved, and stays on cancel.
    /// </summary>
    private async Task ClosePanelOrGoBack()
    {
        if (AboutProductViewModel.IsShowed)
        {
            AboutProductViewModel.IsShowed = false;
        }
        else if (SettingsScreenViewModel.IsShowed)
        {
            SettingsScreenViewModel.IsShowed = false;
        }
        else if (Router.NavigationStack.Count > 1
                 && (Router.GetCurrentViewModel() is not ProjectScreenViewModel screen || await screen.SaveOrDiscardChanges.Execute()))
        {
            await Router.NavigateBack.Execute();
        }
    }
}
