/*
 * Code-behind for the main studio window. Once the window is activated, it wires the hamburger
 * menu items, keyboard shortcuts and the settings and about panels to commands and properties of
 * MainViewModel. The routed view host shows the view model's router, and the current routed page
 * decides whether the sidebar is visible. Menu item tooltips are cleared while the menu is open,
 * and the master connection item follows UserConnection.Instance.Status in its tooltip, icon,
 * colour and text. Two interactions raised by the view model open the master connection dialog and
 * a single shared hotkeys window, and closing the window first asks the topmost project screen to
 * save or discard its changes.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BR.Master.Enum;
using Studio.Localization;
using Studio.MasterServer;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.WelcomeScreen;
using Studio.Views.Master;
using Studio.Views.ProjectScreen.Tools;
using Studio.Views.SettingsScreen;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using ReactiveUI;
using UI.Controls;

namespace Studio.Views
{
    [SingleInstanceView]
    public partial class MainWindow : ReactiveWindow<MainViewModel>
    {
        #region  Fields

        /// <summary>
        /// Static, so one value is shared by every MainWindow. It is stored in the hotkeys window's
        /// Tag so HandleShowHotkeyInformation can find an already open one among OwnedWindows
        /// instead of opening a second.
        /// </summary>
        private static readonly Guid _hotkeyWindowTag = Guid.NewGuid();

        #endregion
        #region  Constructors and Destructors
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainWindow"/>
        /// </summary>
        public MainWindow()
        {
            // Loads the XAML and creates the named controls, such as RoutedViewHost and
            // StudioHamburgerMenu, that the bindings below refer to.
            InitializeComponent();
            // Each subscription passed to DisposeWith(d) is disposed when the view deactivates, so
            // those bindings are rebuilt on every activation.
            this.WhenActivated(
                d =>
                    {
                        // Hands the view model's RoutingState to the host, which then displays the
                        // view for whichever view model sits on top of the navigation stack.
                        this.OneWayBind(this.ViewModel, vm => vm.Router, v => v.RoutedViewHost.Router)
                            .DisposeWith(d);

                        this.BindCommand(this.ViewModel, vm => vm.NavigateToWelcomeScreen, v => v.BackToHomeButton)
                            .DisposeWith(d);
                        // The back button is hidden, not just disabled, whenever the command's
                        // CanExecute is false.
                        this.WhenAnyObservable(v => v.ViewModel.NavigateToWelcomeScreen.CanExecute)
                            .BindTo(this, v => v.BackToHomeButton.IsVisible)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.BackToHomeButton, UIElements.MainWindow_HamburgerMenu_BackToWelcomeScreen)
                            .DisposeWith(d);
                        
                        // Each file item follows the same pattern: a command binding, IsEnabled
                        // driven by a separate Can* property of the view model, and a fixed
                        // tooltip that is cleared while the menu is open.
                        this.BindCommand(this.ViewModel, vm => vm.Save, v => v.SaveHamburgerItem)
                            .DisposeWith(d);
                        this.OneWayBind(this.ViewModel, vm => vm.CanSave, v => v.SaveHamburgerItem.IsEnabled)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.SaveHamburgerItem, UIElements.MainWindow_Save)
                            .DisposeWith(d);
                        
                        this.BindCommand(this.ViewModel, vm => vm.SaveAs, v => v.SaveAsHamburgerItem)
                            .DisposeWith(d);
                        this.OneWayBind(this.ViewModel, vm => vm.CanSaveAs, v => v.SaveAsHamburgerItem.IsEnabled)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.SaveAsHamburgerItem, UIElements.MainWindow_SaveAs)
                            .DisposeWith(d);
                        
                        this.BindCommand(this.ViewModel, vm => vm.OpenFile, v => v.OpenFileHamburgerItem)
                            .DisposeWith(d);
                        this.OneWayBind(this.ViewModel, vm => vm.CanOpenFile, v => v.OpenFileHamburgerItem.IsEnabled)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.OpenFileHamburgerItem, UIElements.MainWindow_Open)
                            .DisposeWith(d);
                        
                        this.BindCommand(this.ViewModel, vm => vm.CreateNew, v => v.CreateNewHamburgerItem)
                            .DisposeWith(d);
                        this.OneWayBind(this.ViewModel, vm => vm.CanCreateNew, v => v.CreateNewHamburgerItem.IsEnabled)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.CreateNewHamburgerItem, UIElements.MainWindow_New)
                            .DisposeWith(d);

                        this.BindCommand(this.ViewModel, vm => vm.ConnectToMaster, v => v.MasterConnectionHamburgerItem)
                            .DisposeWith(d);

                        // Replay(1) keeps the latest status and RefCount shares one underlying
                        // subscription. Values are delivered on the main thread scheduler, so
                        // ToolTip.SetTip below runs on the UI thread.
                        var connectionStatus = UserConnection.Instance
                            .WhenAnyValue(x => x.Status)
                            .Replay(1, RxApp.MainThreadScheduler)
                            .RefCount();
                        // CombineLatest emits only after both the menu state and the status have
                        // produced a value, then again on each change of either.
                        this.WhenAnyValue(v => v.StudioHamburgerMenu.IsOpen)
                            .CombineLatest(connectionStatus, (isOpen, status) => (isOpen, status))
                            .Select(state =>
                            {
                                // An open menu shows the item's text label, so the tooltip is
                                // removed by setting it to null.
                                if (state.isOpen == true)
                                {
                                    return null;
                                }
                                switch (state.status)
                                {
                                    // Подключен к Master
                                    case ConnectionStatus.Connected:
                                        return UIElements.MainWindow_ConnectedMasterStatus;
                                    case ConnectionStatus.Connecting:
                                        return UIElements.MainWindow_ConnectingMasterStatus;
                                    case ConnectionStatus.Fail:
                                        return UIElements.MainWindow_DisconnectedMasterStatus;
                                    default:
                                        // Any other status value falls back to the enum member's
                                        // name as tooltip text.
                                        return state.status.ToString();
                                }
                            })
                            .Subscribe(toolTip => ToolTip.SetTip(this.MasterConnectionHamburgerItem, toolTip))
                            .DisposeWith(d);

                        this.BindCommand(this.ViewModel, vm => vm.OpenSettingsScreen, v => v.OpenSettingsHamburgerItem)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.OpenSettingsHamburgerItem, UIElements.MainWindow_Settings)
                            .DisposeWith(d);

                        this.BindCommand(this.ViewModel, vm => vm.OpenHotkeyWindow, v => v.OpenHotkeyInfoHamburgerItem)
                            .DisposeWith(d);
                        BindMenuItemToolTip(this.OpenHotkeyInfoHamburgerItem, UIElements.EvvivioHotkeys_Title)
                            .DisposeWith(d);

                        // Two-way bindings: a change of IsShowed in the panel is written back to
                        // the child view model, and a change in the view model opens or closes the
                        // panel.
                        this.Bind(this.ViewModel, vm => vm.SettingsScreenViewModel.IsShowed, v => v.SettingsPanel.IsShowed)
                            .DisposeWith(d);
                        this.Bind(this.ViewModel, vm => vm.SettingsScreenViewModel, v => v.SettingsView.ViewModel)
                            .DisposeWith(d);
                        this.Bind(this.ViewModel, vm => vm.AboutProductViewModel.IsShowed, v => v.AboutProductPanel.IsShowed)
                            .DisposeWith(d);
                        this.Bind(this.ViewModel, vm => vm.AboutProductViewModel, v => v.AboutProductView.ViewModel)
                            .DisposeWith(d);

                        // Null values are skipped, so the sidebar keeps its last state when the
                        // router has no current view model.
                        this.WhenAnyObservable(v => v.ViewModel.Router.CurrentViewModel)
                            .Where(currentViewModel => currentViewModel != null)
                            .Subscribe(currentViewModel =>
                            {
                                // The sidebar is hidden on the welcome screen and shown for every
                                // other routed page.
                                if (currentViewModel is WelcomeScreenViewModel)
                                {
                                    this.StudioHamburgerMenu.IsSidebarVisible = false;
                                }
                                else
                                {
                                    this.StudioHamburgerMenu.IsSidebarVisible = true;
                                }
                            })
                            .DisposeWith(d);
                        
                        // One stream of key presses raised directly on the window or bubbling up
                        // from its children. Each shortcut below filters it, and InvokeCommand
                        // executes the command only when its CanExecute is currently true.
                        var keyDown = this.GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble);
                        // Escape and F1 are matched regardless of modifier keys.
                        keyDown
                            .Where(args => args.Key == Key.Escape)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.ReturnToPreviousScreen)
                            .DisposeWith(d);
                        keyDown
                            .Where(args => args.Key == Key.F1)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.OpenKnowledgeBase)
                            .DisposeWith(d);
                        // Ctrl+Shift+S requires exactly these two modifiers. Because the Ctrl
                        // stream below compares for Control alone, the same press does not also
                        // trigger Save.
                        keyDown
                            .Where(args => args.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift) && args.Key == Key.S)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.SaveAs)
                            .DisposeWith(d);
                        // Exact comparison: Ctrl+Alt+O, for example, matches none of the Ctrl
                        // shortcuts.
                        var ctrlKeyDown = keyDown
                            .Where(args => args.KeyModifiers == KeyModifiers.Control);
                        ctrlKeyDown
                            .Where(args => args.Key == Key.I)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.OpenAboutWindow)
                            .DisposeWith(d);
                        ctrlKeyDown
                            .Where(args => args.Key == Key.S)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.Save)
                            .DisposeWith(d);
                        ctrlKeyDown
                            .Where(args => args.Key == Key.O)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.OpenFile)
                            .DisposeWith(d);
                        ctrlKeyDown
                            .Where(args => args.Key == Key.N)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.CreateNew)
                            .DisposeWith(d);
                        ctrlKeyDown
                            .Where(args => args.Key == Key.H)
                            .Select(_ => Unit.Default)
                            .InvokeCommand(this, x => x.ViewModel.OpenHotkeyWindow)
                            .DisposeWith(d);

                        // The view model awaits this handler. The dialog is modal, settings are
                        // saved only after it closes, and SetOutput then hands the interaction its
                        // result.
                        this.BindInteraction(
                                this.ViewModel, 
                                vm => vm.ShowMasterConnectionDialog,
                                async context =>
                                {
                                    // Centred on this window, sized to its content with a 540
                                    // minimum width, not resizable and kept out of the taskbar.
                                    var window = new MasterConnectionWindow
                                    {
                                        ViewModel = context.Input,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        MinWidth = 540,
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        ShowInTaskbar = false,
                                        CanResize = false,
                                    };
                                    await window.ShowDialog(this);
                                    ApplicationSettings.Default.Save();
                                    context.SetOutput(Unit.Default);
                                })
                            .DisposeWith(d);

                        this.BindInteraction(
                            this.ViewModel,
                            vm => vm.ShowHotckeyInformation,
                            HandleShowHotkeyInformation)
                            .DisposeWith(d);

                        // Closing gives the topmost open project a chance to save or discard
                        // unsaved work, and can cancel the close.
                        this.Closing += (s, e) => {
                            var router = ViewModel.Router;
                            // Walks the stack from the top, so the most recently pushed project
                            // screen is asked first. The break stops after the first match, so at
                            // most one project screen is asked.
                            for (var i = router.NavigationStack.Count - 1; i >= 0; i--) {
                                var viewmodel = router.NavigationStack[i] as ProjectScreenViewModel;
                                if (viewmodel != null) {
                                    var task = viewmodel.SaveOrDiscardChanges.Execute();
                                    // The Closing event needs its answer synchronously. A nested
                                    // dispatcher frame keeps processing UI work, including any
                                    // dialog the command shows, until the command reports back.
                                    var frame = new DispatcherFrame();
                                    task.Take(1).Subscribe((result) =>
                                    {
                                        // A true result lets the close proceed. A false result, or
                                        // an error from the command, keeps the window open.
                                        e.Cancel = !result;
                                        frame.Continue = false;
                                    },
                                    (error) =>
                                    {
                                        e.Cancel = true;
                                        frame.Continue = false;
                                    });
                                    // Returns only after one of the callbacks above sets
                                    // frame.Continue to false.
                                    Dispatcher.UIThread.PushFrame(frame);
                                    break;
                                }
                            }
                        };
                        
                        // The colors of the MasterConnection indicator are taken from the App resources
                        var masterOfflineBrush = Application.Current.GetResource("MasterConnection.Offline") as IBrush;
                        // The brushes are looked up once per activation. If a key is missing or
                        // the resource is not an IBrush, the cast yields null.
                        var masterOnlineBrush = Application.Current.GetResource("MasterConnection.Online") as IBrush;

                        // Both icons are created once and reused on every status change. Their
                        // classes let the styles choose each icon's appearance.
                        var pathIconOffline = new PathIcon
                        {
                            Classes = { "icon", "offline" }
                        };

                        var pathIconOnline = new PathIcon
                        {
                            Classes = { "icon", "online" }
                        };

                        // Separate from the tooltip stream above. It subscribes to Status on its
                        // own and moves to the main thread before touching the control.
                        UserConnection.Instance
                            .WhenAnyValue(x => x.Status)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(status =>
                            {
                                // Status values other than these three leave the item's icon,
                                // colour and text unchanged.
                                if (status == ConnectionStatus.Fail)
                                {
                                    MasterConnectionHamburgerItem.Icon = pathIconOffline;
                                    MasterConnectionHamburgerItem.Foreground = masterOfflineBrush;
                                    MasterConnectionHamburgerItem.Content = UIElements.WelcomeScreen_MasterStatus_NotConnected;
                                }
                                else if (status == ConnectionStatus.Connecting)
                                {
                                    // Connecting reuses the offline icon, with a fixed orange
                                    // foreground instead of a resource brush.
                                    MasterConnectionHamburgerItem.Icon = pathIconOffline;
                                    MasterConnectionHamburgerItem.Foreground = Brushes.Orange;
                                    MasterConnectionHamburgerItem.Content = UIElements.WelcomeScreen_MasterStatus_Connecting;
                                }
                                else if (status == ConnectionStatus.Connected)
                                {
                                    MasterConnectionHamburgerItem.Icon = pathIconOnline;
                                    MasterConnectionHamburgerItem.Foreground = masterOnlineBrush;
                                    MasterConnectionHamburgerItem.Content = UIElements.WelcomeScreen_MasterStatus_Connected;
                                }
                            })
                            .DisposeWith(d);
                    });
        }

        /// <summary>
        /// Fixed-content overload: the tooltip is set to content whenever IsOpen is anything other
        /// than true, and to null when the menu is open. For example, opening and then closing the
        /// menu sets null and then content again.
        /// </summary>
        private IDisposable BindMenuItemToolTip(HamburgerMenuItem item, object content) =>
             this.WhenAnyValue(v => v.StudioHamburgerMenu.IsOpen)
                .Select(isOpen =>
                {
                    if (isOpen == true)
                    {
                        return null;
                    }

                    return content;
                })
                .Subscribe(toolTip => ToolTip.SetTip(item, toolTip));

        /// <summary>
        /// Overload for changing content. Each time IsOpen becomes false, Switch subscribes afresh
        /// to content and forwards its values as the tooltip. Each time IsOpen becomes true, a null
        /// is merged in to clear the tooltip.
        /// </summary>
        private IDisposable BindMenuItemToolTip(HamburgerMenuItem item, IObservable<object> content)
        {
            // Меню открыто - скрываем контент
            var isOpenedAndEmpty = this.WhenAnyValue(v => v.StudioHamburgerMenu.IsOpen)
                .Where(isOpen => isOpen == true)
                .Select(_ => null as object);

            // Меню закрыто - показываем контент
            var isClosed = this.WhenAnyValue(v => v.StudioHamburgerMenu.IsOpen)
                .Where(isOpen => isOpen == false)
                .Select(_ => content)
                .Switch()
                .Merge(isOpenedAndEmpty);

            // The caller owns the returned subscription and disposes it with the activation scope.
            return isClosed.Subscribe(toolTip => ToolTip.SetTip(item, toolTip));
        }

        /// <summary>
        /// Handles show information about hotkeys
        /// </summary>
        /// <param name="interaction">Interaction context</param>
        private IObservable<Unit> HandleShowHotkeyInformation(IInteractionContext<Unit, Unit> interaction)
        {
            // Observable.Start with the main thread scheduler runs the body on the UI thread,
            // where windows must be created and shown. The returned observable completes once the
            // body has run.
            return Observable.Start(() =>
            {
                // The static Equals also copes with owned windows whose Tag is null.
                var existWindow = this.OwnedWindows.FirstOrDefault(x => Equals(x.Tag, _hotkeyWindowTag));
                if (existWindow is null)
                {
                    var hotkeysWindow = new HotkeysInfoWindow
                    {
                        Tag = _hotkeyWindowTag,
                        Title = UIElements.EvvivioHotkeys_Title,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    };

                    hotkeysWindow.Show(this);
                }
                else
                {
                    // A minimised window is restored to normal before it is brought to the front.
                    if (existWindow.WindowState == WindowState.Minimized)
                    {
                        existWindow.WindowState = WindowState.Normal;
                    }

                    existWindow.Activate();
                }
                
                // The output is set on both paths, whether a new window was opened or an existing
                // one was activated, so the view model's awaiting call always gets its result.
                interaction.SetOutput(Unit.Default);
            }, RxApp.MainThreadScheduler);
        }
        #endregion
    }
}
