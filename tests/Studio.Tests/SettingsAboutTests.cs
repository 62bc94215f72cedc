using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using QLicense;
using Studio.ViewModels;
using BR.Master.FormModels;
using PluginInstaller.InstallableExtension;
using ReactiveUI;
using Splat;
using Studio.Helpers;
using Studio.Interactions;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.ViewModels.SettingsScreen;
using VALVINOR.Core;
using VALVINOR.Enums;
using VALVINOR.Logic;
using Xunit;
using StudioFormats = Studio.Project.Helpers.DataFormats;

namespace Studio.Tests;

public class SettingsAboutTests
{
    [AvaloniaFact]
    public void Settings_are_saved_when_the_panel_closes_and_read_back_at_the_next_start()
    {
        // A config folder that isn't there yet (a new XDG_CONFIG_HOME) is the one written to.
        var home = Path.Combine(StudioStart.ConfigHome, "new-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        using var restore = Disposable.Create(() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", StudioStart.ConfigHome));
        ApplicationSettings.TryLoad(out var settings);
        var vm = new SettingsScreenViewModel(settings);
        var languageChanges = 0;
        vm.NotifyAboutLanguageChanges.RegisterHandler(context => { languageChanges++; context.SetOutput(Unit.Default); });

        vm.IsShowed = true;
        vm.Language = settings.Language == Language.English ? Language.Spanish : Language.English;
        vm.EnableAutoSave = true;
        vm.AutoSaveIntervalSeconds = 42;
        vm.CommentsHeight = 77;
        vm.IsShowed = false;

        Assert.True(File.Exists(Path.Combine(home, "Studio", "settings.json")));
        Assert.True(ApplicationSettings.TryLoad(out var loaded));
        Assert.Equal(vm.Language, loaded.Language);
        Assert.True(loaded.EnableAutoSave);
        Assert.Equal(42, loaded.AutoSaveIntervalSeconds);
        Assert.Equal(77, loaded.CommentsHeigth);
        Assert.Equal(1, languageChanges);

        // Opening and closing again changes no language, so the user is not told again.
        vm.IsShowed = true;
        vm.IsShowed = false;
        Assert.Equal(1, languageChanges);
        File.Delete(ApplicationSettings.FilePath);
    }

    public FormFieldModel Form { get; set; }

    [AvaloniaFact]
    public void Duplicate_keys_block_accept_until_one_is_renamed()
    {
        var property = new StepPropertyValue(new Property(GetType().GetProperty(nameof(Form))!, null));
        var model = new FormFieldModel { Fields = { new FormField { Id = "name" } } };
        var vm = new FormFieldQueueViewModel(property, null, null, model);
        var closed = false;
        vm.CloseViewInteraction.RegisterHandler(context => { closed = true; context.SetOutput(Unit.Default); });
        bool CanAccept() => vm.AcceptChangesCommand.CanExecute.FirstAsync().Wait();

        vm.AddParameterCommand.Execute().Subscribe();
        vm.SelectedParameter!.Id = "name";
        Assert.Equal(["name"], vm.DuplicatedKeys);
        Assert.False(CanAccept());

        vm.SelectedParameter.Id = "city";
        Assert.Empty(vm.DuplicatedKeys);
        Assert.True(CanAccept());

        vm.AddParameterCommand.Execute().Subscribe();
        vm.SelectedParameter.Id = "city";
        Assert.False(CanAccept());
        vm.RemoveSelectedParameterCommand.Execute().Subscribe();
        Assert.True(CanAccept());

        vm.AcceptChangesCommand.Execute().Subscribe();
        Assert.True(closed);
        Assert.Equal(["name", "city"], ((FormFieldModel)property.Value!).Fields.Select(field => field.Id));
    }

    [AvaloniaFact]
    public void Activate_copies_the_chosen_licence_file_and_the_licence_check_refuses_it()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "not a licence");
        var owner = new Window();
        owner.Show();
        var window = new ActivationWindow { ViewModel = new ActivationViewModel { LicenseFilePath = file } };
        var result = window.ShowDialog<bool>(owner);
        var button = window.FindControl<Button>("ActivateButton")!;
        var point = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();

        Assert.True(result.IsCompleted);
        Assert.Equal(File.ReadAllText(file), File.ReadAllText(AboutProductViewModel.LicenseFilePath));
        var about = new AboutProductViewModel();
        Assert.Equal(LicenseStatus.Invalid, about.LicenseInfo.Status);
        Assert.True(about.CanDeleteLicense);
        File.Delete(AboutProductViewModel.LicenseFilePath);
        owner.Close();
    }

    [AvaloniaFact]
    public void A_run_log_goes_to_the_log_file_and_the_exported_zip_holds_it()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Automation.sln")))
        {
            dir = dir.Parent!;
        }

        ActivityManager.Reload();
        var script = new VALVINOR.Logic.Savers.FileSaver(Path.Combine(dir.FullName, "examples/ValvRun/samples/main.evvivio")).ReadScript(out _)!;
        var run = new Studio.ViewModels.ProjectScreen.ScriptRunViewModel(() => script, new Studio.Notifications.StudioNotificationManager(), (_, _) => { });
        run.Run.Execute().Subscribe();
        var until = DateTime.Now.AddSeconds(60);
        while (run.IsRunning && DateTime.Now < until)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }

        NLog.LogManager.Flush();
        var zip = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs.zip");
        var about = new AboutProductViewModel();
        about.ShowSaveFileDialogInteraction.RegisterHandler(i => i.SetOutput(zip));
        var done = false;
        about.UnloadingLogsCommand.Execute().Subscribe(_ => done = true);
        while (!done && DateTime.Now < until)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }

        using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
        var log = archive.Entries.Single(e => e.FullName.StartsWith("logs/studio-"));
        using var reader = new StreamReader(log.Open());
        Assert.Contains("result = 12", reader.ReadToEnd());
    }

    [AvaloniaFact]
    public async Task Data_copied_in_another_Studio_process_is_pasted_here()
    {
        var text = "parameters " + Guid.NewGuid();
        var child = Process.Start("dotnet", ["exec", typeof(SettingsAboutTests).Assembly.Location, ClipboardChild.Command, text])!;
        await child.WaitForExitAsync();
        Assert.Equal(0, child.ExitCode);

        object? pasted = null;
        for (var i = 0; i < 50 && !Equals(pasted, text); i++)
        {
            await Task.Delay(100);
            pasted = await SystemInteractions.GetClipboardData.Handle(StudioFormats.ScriptParameters);
        }

        Assert.Equal(text, pasted);
    }

    [AvaloniaFact]
    public async Task A_web_driver_is_installed_from_the_machine_updated_and_uninstalled()
    {
        var bin = Directory.CreateTempSubdirectory("drivers-bin-").FullName;
        var source = Path.Combine(bin, "chromedriver");
        File.WriteAllText(source, "#!/bin/sh\necho 'ChromeDriver 1.2.3'\n");
        File.SetUnixFileMode(source, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            var vm = new WebDriverManagerViewModel(Path.Combine(bin, "installed"));
            var messages = new List<InstallationResult>();
            vm.ShowMessageInteraction.RegisterHandler(context => { messages.Add(context.Input); context.SetOutput(Unit.Default); });
            vm.SelectedDriver = vm.WebDrivers.Single(driver => driver.Type == ExtensionTypes.SeleniumChrome);
            var installed = vm.DriverPath(vm.SelectedDriver);

            await vm.Install.Execute();
            Assert.True(vm.SelectedDriver.IsInstalled);
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(installed));
            Assert.Contains("ChromeDriver 1.2.3", messages.Single().Message);
            Assert.False(await vm.Install.CanExecute.FirstAsync());

            File.AppendAllText(source, "# 1.2.4\n");
            await vm.Update.Execute();
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(installed));

            await vm.Uninstall.Execute();
            Assert.False(File.Exists(installed));
            Assert.False(vm.SelectedDriver.IsInstalled);
            Assert.False(await vm.Update.CanExecute.FirstAsync());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
    }
}

/// <summary>
/// The second Studio process of the clipboard test: the test assembly run with <see cref="Command"/> copies
/// the text as script parameters through the Studio's Linux clipboard, as a Studio does, and exits.
/// </summary>
public static class ClipboardChild
{
    public const string Command = "clipboard-copy";

    public static async Task<int> Main(string[] args)
    {
        if (args is not [Command, var text])
        {
            return 1;
        }

        Locator.CurrentMutable.RegisterClipboardListener();
        var data = new DataObject();
        data.Set(StudioFormats.ScriptParameters, text);
        var clipboard = ReplacementClipboard.GetReplacementClipboard();
        await clipboard.SetDataObjectAsync(data);
        // Stops polling before the process ends, so no exit happens while this process holds the shared mutex
        // (the other Studios' polling would end on the abandoned mutex).
        clipboard.Dispose();
        await Task.Delay(200);
        return 0;
    }
}
