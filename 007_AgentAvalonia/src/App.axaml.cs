/*
 * Sets up the Avalonia desktop app so that only one instance runs at a time, using a named system
 * mutex. When another instance already holds the mutex, it shows a message box and shuts down with
 * exit code 1. Otherwise it registers services with the Splat locator, starts logging, reads
 * connection options from the command line and builds the view models.
 * OnFrameworkInitializationCompleted depends on settingsViewModel having been created in
 * Initialize. Interaction handlers let the app view model show the settings window or exit without
 * touching views itself.
 */
using Agent.Avalonia.Views;
using Agent.Core;
using Agent.Core.RDP;
using Agent.Exceptions;
using Agent.Helpers;
using Agent.Interactions;
using Agent.Logging;
using Agent.Properties;
using Agent.Rdp;
using Agent.Rdp.FreeRdp;
using Agent.Rdp.Support.Extensions;
using Agent.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using VALVINOR.Extensions;
using CodeContractor.FeatureManagement;
using CommandLine;
using Desktop.Core.Extensions;
using Images.Core.Extensions;
using MsBox.Avalonia;
using MsBox.Avalonia.Models;
using EVVIVIO.FeatureFlags;
using ObsaNex.Assemblies;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using ReactiveUI;
using Splat;
using OperatingSystem = System.OperatingSystem;
using System.Runtime.Versioning;
using Activities.Interactive;
using VALVINOR.Core;
using VALVINOR.Core.ScriptEnvironment;
using ObsaNex.Helpers.Pipes.Services;

namespace Agent.Avalonia
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the owned mutex stays referenced while the process runs.
        /// </summary>
        private static Mutex _syncObject;
        /// <summary>
        /// Every process uses this same name, so each can see whether another already owns it.
        /// </summary>
        private const string _syncObjectName = "{F2BB6342-1341-4B37-B1F9-27F31F4D6780}";

        private SettingsViewModel settingsViewModel { get; set; }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);

            // Asks for initial ownership; createdNew is false when another process had already
            // created the named mutex.
            _syncObject = new(true, _syncObjectName, out bool createdNew);

            if (!createdNew)
            {
                // The box is shown on the UI scheduler, and Shutdown(1) runs only after the user
                // dismisses it.
                Observable
                    .FromAsync(() => MessageBoxManager
                        .GetMessageBoxStandard("EVVIVIO Agent", "Agent is already running.")
                        .ShowAsync(), RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                        {
                            lifetime.Shutdown(1);
                        }
                    });
            }
            else
            {
                // One instance backs both the getter and setter registrations, so a run mode set
                // through one is read back through the other.
                ScriptVariantEnvironment scriptVarientEnvirement = new ScriptVariantEnvironment();
                // Lazy singletons are created on first resolve, not at registration.
                Locator.CurrentMutable
              .RegisterFingerprint()
              .RegisterLazySingletonAnd<IAssemblyLoadContextService>(() => new AssemblyLoadContextService())
              .RegisterFileSystem()
              .RegisterXdo()
              .BuildsDesktopSplatRegistrations()
              .RegisterBlockInputProvider()
              .RegisterKeyboardEmulator()
              .RegisterMouseEmulator()
              .RegisterVirtualScreen()
              .RegisterImageMatcher()
              .RegisterLazySingletonAnd<IMessage<MessageBox>>(() => new Interactive.Avalonia.MessageBox())
              .RegisterLazySingletonAnd<IMessage<InputBox>>(() => new Interactive.Avalonia.InputBox())
              .RegisterLazySingletonAnd<IRunModeGetter>(() => scriptVarientEnvirement)
              .RegisterLazySingletonAnd<IRunModeSetter>(() => scriptVarientEnvirement)
              .RegisterLazySingletonAnd<IWebHostMessageService>(() => new WebHostMessageService());
                LogHelper.ConfigurateLog("AgentLogger");
                AgentLogger.Info("Application started");

                // SetOutput is called only after the box closes, so whoever raised the interaction
                // waits for the user.
                MessageInteractions.ConnectionError.RegisterHandler(context =>
                    Observable.StartAsync(async () =>
                    {
                        var errorMessage = MessageBoxManager
                            .GetMessageBoxStandard("Agent", context.Input);
                        await errorMessage.ShowAsync();
                        context.SetOutput(Unit.Default);
                    }, RxApp.MainThreadScheduler));

                // Polls every 500 ms until the lifetime has a main window and keeps only the first
                // one found. It then emits true while that window is hidden and false while it is
                // visible. StartWith(true) supplies a value before any window exists.
                var showMainWindow = Observable
                    .Interval(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                    .Select(_ => ApplicationLifetime)
                    .OfType<IClassicDesktopStyleApplicationLifetime>()
                    .Select(desktop => desktop.MainWindow)
                    .WhereNotNull()
                    .Take(1)
                    .SelectMany(window => window.WhenAnyValue(w => w.IsVisible, isVisible => !isVisible))
                    .StartWith(true);


                // Defaults stay in effect unless the arguments parse into ConnectOptions.
                IConnectionSettings options = ClientSettings.Default;

                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                {
                    Parser.Default.ParseArguments<ConnectOptions>(lifetime.Args)
                        .WithParsed(o => options = o);
                }

                // The transporter and the settings view model receive the same options object.
                var transporter = new Transporter(GetRdpClientFactory(), options);
                settingsViewModel = new SettingsViewModel(transporter, options);

                var appViewModel = new AppViewModel(showMainWindow, settingsViewModel);

                RegisterApplicationInteractionHandlers(appViewModel);

                DataContext = appViewModel;

                // The null check skips hooking assembly resolution when no load-context service is
                // registered.
                var service = Locator.Current.GetService<IAssemblyLoadContextService>();
                if (service is not null)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += service.AssemblyResolver;
                }
            }
        }


        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Uses the view model built in Initialize. Closing this window shuts down the
                // whole application.
                desktop.MainWindow = new SettingsView
                {
                    DataContext = settingsViewModel,
                };
                desktop.MainWindow.Closed += (s, e) =>
                    desktop.Shutdown();
            }
            base.OnFrameworkInitializationCompleted();
        }

        private void RegisterApplicationInteractionHandlers(AppViewModel appViewModel)
        {
            // Creates a window only when none exists and otherwise reuses the current one.
            // SetOutput completes the interaction for the caller.
            appViewModel.ShowWindowInteraction.RegisterHandler(context =>
            {
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    if (desktop.MainWindow == null)
                    {
                        desktop.MainWindow = new SettingsView
                        {
                            ViewModel = context.Input,
                        };
                    }
                    desktop.MainWindow.Show();
                }

                context.SetOutput(Unit.Default);
            });

            // Completes the interaction even when there is no desktop lifetime to shut down.
            appViewModel.ExitInteraction.RegisterHandler(context =>
            {
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    desktop.Shutdown();
                }

                context.SetOutput(Unit.Default);
            });
        }

        private static IRdpClientFactory GetRdpClientFactory()
        {
            // The empty factory is chosen only when use_vnc is enabled and the OS is Linux. For
            // example, with the flag on under Windows, the FreeRDP factory is returned.
            return RpaFeatureManager.IsEnabled(Features.use_vnc) && OperatingSystem.IsLinux()
                   ? GetEmptyRdpClientFactory()
                   : GetFreeRdpClientFactory();
        }

        [Feature(Features.use_vnc, true)]
        private static IRdpClientFactory GetEmptyRdpClientFactory()
        {
            return new EmptyRdpClientFactory();
        }

        [SupportedOSPlatform("windows")]
        private static IRdpClientFactory GetFreeRdpClientFactory()
        {
            // Combines two locators and a session waiter into the process-based FreeRDP factory.
            return new ProcessFreeRdpClientFactory(
                new AgentFreeRdpClientLocator(),
                new AgentWFreeRdpLocator(),
                new WtsSessionWaiter());
        }
    }
}
