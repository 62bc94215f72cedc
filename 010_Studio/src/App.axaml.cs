/*
 * Sets up the desktop application: Initialize loads settings, logging, culture and theme,
 * registers services with the Splat locator, and connects each ReactiveUI interaction (clipboard,
 * new window, message boxes, confirmations, dialogs) to a handler.
 * OnFrameworkInitializationCompleted then builds the main window and its view model from those
 * registered services and opens a file passed on the command line. The two methods share the
 * _clipboard field and the main window. Clipboard handlers check _clipboard for null, and dialog
 * handlers check the main window, so a request made before either exists completes without showing
 * or copying anything.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Activities.Interactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Styling;
using VALVINOR.Core;
using VALVINOR.Core.ScriptEnvironment;
using VALVINOR.Engine;
using VALVINOR.Engine.Helper;
using VALVINOR.Extensions;
using Desktop.Core.Extensions;
using Desktop.InputHooks;
using Images.Core.Extensions;
using KeyboardLayouts;
using MsBox.Avalonia.Enums;
using ObsaNex.Assemblies;
using ObsaNex.Helpers.Pipes.Services;
using ObsaNex.Helpers.Extensions;
using QLicense;
using ReactiveUI;
using Splat;
using Studio.Assistive;
using Studio.GPT.JsonProvider;
using Studio.GPT.Serializer;
using Studio.Helpers;
using Studio.Interactions;
using Studio.Localization;
using Studio.Logging;
using Studio.MasterServer;
using Studio.Notifications;
using Studio.Notifications.Handlers;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces;
using Studio.Views;
using UI.Interfaces;
using AppTheme = Studio.Settings.AppTheme;

namespace Studio;

/// <summary>
/// Avalonia calls Initialize first and OnFrameworkInitializationCompleted after it, so every
/// registration and interaction handler is in place before the main window and its view model are
/// created.
/// </summary>
public class App : Application
{
    /// <summary>
    /// Used as the caption for unhandled observable errors and inside the message thrown when a new
    /// window can't be opened on the current platform.
    /// </summary>
    public static string Title { get; } = "EVVIVIO Studio";

    /// <summary>
    /// Set at the end of Initialize and possibly again once the main window exists; null means no
    /// clipboard is available, and every clipboard handler falls back to doing nothing or returning
    /// null or false.
    /// </summary>
    private IStudioClipboard _clipboard;

    public override void Initialize()
    {
        // Loading the XAML first fills Application.Current.Resources, which SetAppTheme reads a
        // few lines below.
        AvaloniaXamlLoader.Load(this);

        ApplicationSettings.TryLoad(out var settings);
        StudioLogging.Configure();
        // Logging is configured once now and again on every later settings change, so edits to
        // settings take effect without a restart.
        settings.SettingsUpdated += (_, _) => StudioLogging.Configure();

        // The Language enum value is used directly as a culture identifier for the UI thread's
        // culture.
        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo((int)settings.Language);
        SetAppTheme(settings.AppTheme);
        var scriptVariantEnvironment = new ScriptVariantEnvironment();

        // Constant registrations are bound at once; lazy singletons are built on their first
        // resolve and then shared. One ScriptVariantEnvironment instance backs both the run mode
        // getter and setter, so a mode set through one is read through the other, and the settings
        // object also serves as IDebugHighliteInfo.
        Locator.CurrentMutable
            .RegisterConstantAnd<IApplicationSettings>(settings)
            .RegisterConstantAnd<IUiSettings>(settings)
            .RegisterFingerprint()
            .RegisterFileSystem()
            .RegisterScriptVisualStateManager()
            .RegisterStudioPlatformOptions()
            .RegisterNotificationManager()
            .RegisterNotificationHandlerContainer()
            .RegisterProcessFunctions()
            .RegisterSolutionGenerator()
            .RegisterLayoutSerializer()
            .RegisterHookEventListener()
            .RegisterLazySingletonAnd<IGptJsonProvider>(() => new GptJsonProvider())
            .RegisterLazySingletonAnd<IGptSerializer>(() => new GptSerializer())
            .RegisterLazySingletonAnd<IRoslynPadHostProvider>(() => new EmptyRoslynPadHostProvider())
            .RegisterLazySingletonAnd<IWebHostMessageService>(() => new WebHostMessageService())
            .RegisterXdo()
            .RegisterBlockInputProvider()
            .RegisterKeyboardEmulator()
            .RegisterMouseEmulator()
            .RegisterVirtualScreen()
            .RegisterImageMatcher()
#pragma warning disable CA1416 // This call site (project ref to Interactive services) is reachable on all platforms. 'InputBox' is unsupported on: 'macOS'
            .RegisterLazySingletonAnd<IMessage<MessageBox>>(() => new Interactive.Avalonia.MessageBox())
            .RegisterLazySingletonAnd<IMessage<InputBox>>(() => new Interactive.Avalonia.InputBox())
#pragma warning restore CA1416 // Validate platform compatibility
            .RegisterLazySingletonAnd<IRunModeGetter>(() => scriptVariantEnvironment)
            .RegisterLazySingletonAnd<IRunModeSetter>(() => scriptVariantEnvironment)
            .RegisterLazySingletonAnd<IDebugHighliteInfo>(() => settings)
            .RegisterLazySingletonAnd<IKeyboardLayoutsWorker>(() =>
            {
                // The keyboard layout worker is picked by OS on first resolve: Windows and Linux
                // get their own worker, and any other platform gets the empty one.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return new WindowsKeyboardLayoutsWorker();
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return new LinuxKeyboardLayoutsWorker();
                return new EmptyKeyboardLayoutsWorker();
            })
            .SplatRegistrationsServices()
            .SplatRegistrationsViewModels()
            .BuildsSplatRegistrations()
            .RegisterClipboardListener()
            .RegisterViewsForViewModels(typeof(App).Assembly);

        // Output is set even without a clipboard, so a caller awaiting the interaction always gets
        // an answer.
        SystemInteractions.CopyText.RegisterHandler(async interaction =>
        {
            if (_clipboard != null) await _clipboard.SetTextAsync(interaction.Input);
            interaction.SetOutput(Unit.Default);
        });

        SystemInteractions.ClipboardContainsData.RegisterHandler(async interaction =>
        {
            // With no clipboard, the result is false without querying anything.
            bool result = _clipboard != null && await _clipboard.GetDataAsync(interaction.Input) is not null;
            interaction.SetOutput(result);
        });

        SystemInteractions.GetClipboardData.RegisterHandler(async interaction =>
        {
            object data = _clipboard != null
                ? await _clipboard.GetDataAsync(interaction.Input)
                : null;

            // Script parameters and variables can come back as raw bytes; they are decoded as
            // UTF-16 and trailing NULs are cut. For example, bytes 41 00 00 00 decode to "A\0",
            // which becomes "A".
            if (interaction.Input == Project.Helpers.DataFormats.ScriptParameters ||
                interaction.Input == Project.Helpers.DataFormats.ScriptVariables)
            {
                if (data is byte[] dataBytes)
                {
                    data = Encoding.Unicode.GetString(dataBytes).TrimEnd('\0');
                }
            }

            interaction.SetOutput(data);
        });

        SystemInteractions.GetClipboardText.RegisterHandler(async interaction =>
        {
            string data = _clipboard != null
                ? await _clipboard.GetTextAsync()
                : null;

            interaction.SetOutput(data);
        });

        SystemInteractions.SetClipboardData.RegisterHandler(async interaction =>
        {
            if (_clipboard != null)
            {
                (string key, object data) = interaction.Input;
                // The key and value pair is wrapped in a DataObject so it is stored under that
                // format key.
                var dataObject = new DataObject();
                dataObject.Set(key, data);
                await _clipboard.SetDataObjectAsync(dataObject);
            }

            interaction.SetOutput(Unit.Default);
        });

        SystemInteractions.OpenInNewStudioWindow.RegisterHandler(interaction =>
        {
            // The assembly location names the managed DLL, so it is turned into the launcher path:
            // Studio.dll becomes Studio.exe on Windows, or Studio with no extension on Linux.
            string fileName = typeof(App).Assembly.Location;

            if (PlatformHelper.IsWindows)
            {
                fileName = Path.ChangeExtension(fileName, "exe");
            }
            else if (PlatformHelper.IsLinux)
            {
                fileName = Path.ChangeExtension(fileName, null);
            }
            else
            {
                // Other platforms throw here, before any process is started.
                throw new NotImplementedException($"Can't open new {Title} instance on this platform ({PlatformHelper.CurrentPlatform}).");
            }

            var processStartInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = fileName,
                Arguments = $"\"{interaction.Input}\"",
            };

            System.Diagnostics.Process.Start(processStartInfo);
            interaction.SetOutput(Unit.Default);
        });

        // Every message handler follows the same pattern: FromAsync defers showing the box until
        // subscription, SubscribeOn runs that subscription on the UI thread, and the button result
        // is reduced to Unit before being passed to SetOutput.
        MessageInteractions.Information.RegisterHandler(interaction =>
        {
            return Observable.FromAsync(() => MessageBoxes.ShowAsync(MainWindow, interaction.Input, string.Empty, ButtonEnum.Ok, Icon.None))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.Error.RegisterHandler(interaction =>
        {
            string message;
            string caption;
            // A FileLoadException gets the localized script-open caption and has its message
            // placed in a formatted body. Any other exception gets the fixed caption "Error" and
            // its full message.
            if (interaction.Input is FileLoadException)
            {
                caption = Messages.MessageBox_OpenScriptFileException_Title;
                message = string.Format(Messages.MessageBox_RuntimerException_BodyStart, interaction.Input.Message);
            }
            else
            {
                caption = "Error";
                message = interaction.Input.GetFullMessage();
            }

            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, message, caption))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.UnhandledObservableError.RegisterHandler(interaction =>
        {
            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, interaction.Input, Title))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.FileSaveError.RegisterHandler(interaction =>
        {
            var message = string.Format(Messages.MessageBox_FileSaveError_MessageFormat, interaction.Input.Message);

            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, message, Messages.MessageBox_FileSaveError_Caption))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.MasterBackgroundConnectionError.RegisterHandler(interaction =>
        {
            // The first matching arm wins. Because FileLoadException and other IOException
            // subtypes match the IOException arm, they show the read error text instead of their
            // own message.
            string message = interaction.Input switch {
                CryptographicException _ => Messages.MessageBox_MasterConnection_DecryptError,
                IOException _ => Messages.MessageBox_MasterConnection_ReadError,
                _ => interaction.Input.Message
            };

            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, message, Messages.MessageBox_MasterConnection_Title))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.MasterProjectUploadError.RegisterHandler(interaction =>
        {
            var ex = interaction.Input;
            // The inner exception's message is shown when there is one, and otherwise the
            // exception's own message.
            var message = string.Format(Messages.MessageBox_MasterUpload_ErrorMessageFormat, (ex.InnerException ?? ex).Message);

            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, message, Messages.MessageBox_MasterUpload_ErrorTitle))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.MasterProjectGetInfoError.RegisterHandler(interaction =>
        {
            var ex = interaction.Input;
            var message = string.Format(Messages.MessageBox_MasterGetProjectInfo_ErrorMessageFormat, (ex.InnerException ?? ex).Message);

            // This handler uses the same title as the upload error box, with its own message
            // format.
            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, message, Messages.MessageBox_MasterUpload_ErrorTitle))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.CompetitiveLicenseError.RegisterHandler(interaction =>
        {
            // The license is checked again when the error is shown. EmptyFiles leads to the hint
            // about using a local license, and any other status leads to the demo hint.
            var licenseInfo = Validate.ValidateLicenseByPath(null);

            var message = licenseInfo.Status == LicenseStatus.EmptyFiles
                ? Messages.MessageBox_NoCompetitiveLicense_UseLocal
                : Messages.MessageBox_NoCompetitiveLicense_UseDemo;

            // The input message comes first and the hint follows, joined by a single space.
            message = interaction.Input.Message + " " + message;

            return Observable.FromAsync(() => MessageBoxes.ShowErrorAsync(MainWindow, message, string.Empty))
                // Avalonia Dispatcher.UIThread.InvokeAsync can selectively retrieve already scheduled operations, weird bugs can be avoided
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(interaction =>
        {
            // Yes, No and Cancel become true, false and null through ToConfirmationResult, so a
            // caller can tell cancel apart from no.
            return Observable.FromAsync(() => MessageBoxes.ShowAsync(MainWindow, Messages.MessageBox_MainWindowClosing, UIElements.MessageBoxes_ConfirmAction, ButtonEnum.YesNoCancel))
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(ToConfirmationResult)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.ConfirmContinueAfterScriptException.RegisterHandler(interaction =>
        {
            return Observable.FromAsync(() => MessageBoxes.ShowAsync(MainWindow, string.Format(Messages.MessageBox_PauseOnScriptException_Question, interaction.Input), UIElements.MessageBoxes_ConfirmAction, ButtonEnum.YesNo))
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(result => result == ButtonResult.Yes)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.ConfirmOpeningTemporaryFile.RegisterHandler(interaction =>
        {
            return Observable
                .FromAsync(() => MessageBoxes.ShowAsync(MainWindow, string.Format(Messages.MessageBox_TempFilesExists, interaction.Input), UIElements.MessageBoxes_ConfirmAction, ButtonEnum.YesNoCancel))
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(ToConfirmationResult)
                .Do(interaction.SetOutput);
        });

        MessageInteractions.ConfirmOpeningTemporaryFiles.RegisterHandler(interaction =>
        {
            // The file names are joined with a comma and a newline, so ["a.tmp", "b.tmp"] becomes
            // "a.tmp," then "b.tmp" on the next line, and that text fills the same message format
            // used for a single file.
            return Observable
                .FromAsync(() => MessageBoxes.ShowAsync(MainWindow, string.Format(Messages.MessageBox_TempFilesExists, string.Join(string.Concat(",", Environment.NewLine), interaction.Input)), UIElements.MessageBoxes_ConfirmAction, ButtonEnum.YesNoCancel))
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(ToConfirmationResult)
                .Do(interaction.SetOutput);
        });

        DialogInteractions.ShowDialogInteraction.RegisterHandler(interaction =>
        {
            return Observable.Start(() =>
            {
                // The input is a type resolved through the locator. Nothing is shown unless it
                // resolves to a Window and a main window exists, yet output is still set either
                // way. The task from ShowDialog is not awaited, so output is set once the dialog
                // opens, not when it closes.
                if (Locator.Current.GetService(interaction.Input) is Window dialog)
                {
                    if (MainWindow != null)
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // HACK ShowInTaskbar to true will lead to focus problem for dialog
                        dialog.ShowInTaskbar = false;

                        dialog.ShowDialog(MainWindow);
                    }
                }

                interaction.SetOutput(Unit.Default);
            },
                RxApp.MainThreadScheduler
            );
        });

        DialogInteractions.ShowActivationDialog.RegisterHandler(interaction =>
        {
            var observableFromAsync = Observable.FromAsync(async () =>
            {
                // Output is set inside the async body after the dialog closes. The result is false
                // when there is no main window to own the dialog, and otherwise the bool the
                // dialog returns.
                var activationWindow = new ActivationWindow {ViewModel = interaction.Input};

                bool result = MainWindow is null 
                    ? false 
                    : await activationWindow.ShowDialog<bool>(MainWindow);

                interaction.SetOutput(result);
            })
                .SubscribeOn(RxApp.MainThreadScheduler);

            return observableFromAsync;
        });
        

        // The resolver is hooked only when the service is registered; without it the default
        // assembly resolution stays in place.
        if (Locator.Current.GetService<IAssemblyLoadContextService>() is { } service)
        {
            AppDomain.CurrentDomain.AssemblyResolve += service.AssemblyResolver;
        }

        // Linux always uses the replacement clipboard. On other platforms the main window is
        // normally not created yet, so _clipboard can stay null here until
        // OnFrameworkInitializationCompleted fills it.
        _clipboard = OperatingSystem.IsLinux()
            ? ReplacementClipboard.GetReplacementClipboard()
            : MainWindow?.Clipboard is { } clipboard ? new TopLevelClipboard(clipboard) : null;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Both template managers are created here for this view model, not resolved from the
            // locator.
            var scriptTemplateManager = new ScriptTemplateManager(new FileSystem());
            var projectTemplateManager = new ProjectTemplateManager();
            
            // Apart from the template managers and UserConnection.Instance, every dependency comes
            // from the registrations made in Initialize, so this must run after Initialize.
            desktop.MainWindow = new MainWindow
            {
                ViewModel = new MainViewModel(
                    Locator.Current.GetRequiredService<IStudioPlatformOptions>(),
                    Locator.Current.GetRequiredService<IScriptVisualStateManager>(),
                    scriptTemplateManager,
                    projectTemplateManager,
                    UserConnection.Instance, 
                    Locator.Current.GetRequiredService<IStudioNotificationManager>(),
                    Locator.Current.GetRequiredService<IStudioNotificationHandlerContainer>(),
                    Locator.Current.GetRequiredService<IRoslynPadHostProvider>(),
                    Locator.Current.GetRequiredService<ISolutionGenerator>(),
                    Locator.Current.GetRequiredService<ILayoutSerializer>(),
                    Locator.Current.GetRequiredService<IUiSettings>()
                )
            };

            // Now that the main window exists, non-Linux platforms take their clipboard from it;
            // Linux keeps the replacement set in Initialize.
            if (!OperatingSystem.IsLinux() && desktop.MainWindow.Clipboard is { } clipboard)
            {
                _clipboard = new TopLevelClipboard(clipboard);
            }
            // A file named on the command line opens on the project screen.
            if (desktop.Args is { Length: > 0 } args)
            {
                // Only the first argument is used and the returned result is discarded; further
                // arguments are ignored.
                _ = ((MainWindow)desktop.MainWindow).ViewModel!.WelcomeScreenViewModel.Open(args[0]);
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    public static void SetAppTheme(AppTheme value)
    {
        // Only Light and Dark are accepted; any other value throws before any resource dictionary
        // is touched.
        Application.Current.RequestedThemeVariant = value switch
        {
            AppTheme.Light => ThemeVariant.Light,
            AppTheme.Dark => ThemeVariant.Dark,
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        };

        // Avalonia 11 looks a StaticResource up in the Default theme dictionary only, so the views'
        // static brushes take the chosen variant's from there.
        var themes = Application.Current.Resources.ThemeDictionaries;
        // The entries are copied into a new dictionary rather than reusing the variant's own, so
        // the Light and Dark dictionaries stay unchanged. Each call replaces Default again, so
        // switching Light, then Dark, then Light works. The indexer throws if the chosen variant
        // has no dictionary, and the cast throws if that dictionary is not a ResourceDictionary.
        var chosen = new ResourceDictionary();
        foreach (var resource in (ResourceDictionary)themes[Application.Current.RequestedThemeVariant])
        {
            chosen[resource.Key] = resource.Value;
        }

        themes[ThemeVariant.Default] = chosen;
    }

    /// <summary>
    /// Yes, No and Cancel map to true, false and null. Any other result, such as closing the box,
    /// maps to null as well.
    /// </summary>
    internal static bool? ToConfirmationResult(ButtonResult result)
    {
        return result switch
        {
            ButtonResult.Yes => true,
            ButtonResult.No => false,
            ButtonResult.Cancel => null,
            _ => null
        };
    }

    /// <summary>
    /// This is null when the lifetime is not a classic desktop one, or before
    /// OnFrameworkInitializationCompleted assigns the window. The message box handlers pass it
    /// through as is, while the dialog handlers check it first.
    /// </summary>
    private Window MainWindow => (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
}
