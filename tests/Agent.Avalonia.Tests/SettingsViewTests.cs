using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using Agent.Avalonia;
using Agent.Avalonia.Tests;
using Agent.Avalonia.Views;
using Agent.Core;
using Agent.Properties;
using Agent.Rdp;
using Agent.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CommandLine;
using Master.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace Agent.Avalonia.Tests;

/// <summary>
/// The Agent's own App on the headless platform, with its settings file in a fresh config folder.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("agent-config").FullName);
        return AppBuilder.Configure<App>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

/// <summary>
/// The settings window over its view model and a Transporter, against the stand-in Master.
/// </summary>
public class SettingsViewTests
{
    private static async Task Until(Func<bool> condition, string what, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition())
                return;
            Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for: " + what);
            await Task.Delay(50);
        }
    }

    private static SettingsView Show(string url, string uid, out SettingsViewModel viewModel, params string[] more)
    {
        var options = Parser.Default.ParseArguments<ConnectOptions>(["--url", url, "--uid", uid, .. more]).Value;
        viewModel = new SettingsViewModel(new Transporter(new EmptyRdpClientFactory(), options), options);
        var window = new SettingsView { ViewModel = viewModel };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    private static string Status(SettingsView window) => window.FindControl<TextBlock>("ConnectionStatusTextBlock")!.Text!;

    private static string ButtonText(SettingsView window) => (string)window.FindControl<Button>("ConnectButton")!.Content!;

    private static IBrush Dot(SettingsView window) => window.FindControl<Ellipse>("ConnectionStatusImage")!.Fill!;

    private static void Press(SettingsView window) => window.FindControl<Button>("ConnectButton")!.Command!.Execute(null);

    [AvaloniaFact]
    public async Task StatusDotAndButtonFollowConnectAndDisconnect()
    {
        using var server = new StandIn();
        var window = Show(server.Address.ToString(), Guid.NewGuid().ToString(), out _);

        Assert.Equal(("Disconnected", "Connect"), (Status(window), ButtonText(window)));
        Assert.Equal(Brushes.Red, Dot(window));
        Assert.True(window.FindControl<TextBox>("ConnectionUrlTextBox")!.IsEnabled);

        Press(window);
        await Until(() => Status(window) == "Connected", "Connected");
        Assert.Equal("Disconnect", ButtonText(window));
        Assert.Equal(Brushes.Green, Dot(window));
        Assert.False(window.FindControl<TextBox>("ConnectionUrlTextBox")!.IsEnabled);

        Press(window);
        await Until(() => Status(window) == "Disconnected", "Disconnected");
        await Until(() => ButtonText(window) == "Connect" && window.FindControl<Button>("ConnectButton")!.Command!.CanExecute(null), "the Connect button");
        window.Close();
    }

    [AvaloniaFact]
    public async Task AutoConnectConnectsAtStart()
    {
        using var server = new StandIn();
        var window = Show(server.Address.ToString(), Guid.NewGuid().ToString(), out _, "--autoconnect");

        await Until(() => Status(window) == "Connected", "Connected without a press");
        Press(window);
        await Until(() => Status(window) == "Disconnected", "Disconnected");
        window.Close();
    }

    [AvaloniaFact]
    public async Task WrongUrlShowsTheConnectionErrorOverTheWindow()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var window = Show($"http://127.0.0.1:{closedPort}/", Guid.NewGuid().ToString(), out _);

        Press(window);
        await Until(() => window.OwnedWindows.Count == 1, "the connection-error box");
        var box = window.OwnedWindows[0];
        Assert.Contains("refused", box.GetLogicalDescendants().OfType<SelectableTextBlock>().Single().Text);
        Assert.Equal(("Disconnected", "Connect"), (Status(window), ButtonText(window)));

        box.Close();
        await Until(() => window.FindControl<Button>("ConnectButton")!.Command!.CanExecute(null), "Connect again once the box is closed");
        window.Close();
    }

    [AvaloniaFact]
    public void SettingsAreSavedAndReadBackUnderTheCommandLine()
    {
        var window = Show("http://127.0.0.1:1/", "", out _);
        window.FindControl<TextBox>("ConnectionUrlTextBox")!.Text = "http://127.0.0.1:5/";
        window.FindControl<TextBox>("AgentUidTextBox")!.Text = "agent-7";
        window.FindControl<CheckBox>("AutoConnectCheckBox")!.IsChecked = true;
        Dispatcher.UIThread.RunJobs();
        window.Close();

        var saved = ClientSettings.Load();
        Assert.Equal(("http://127.0.0.1:5/", "agent-7", true), (saved.ConnectionUrl, saved.AgentUid, saved.AutoConnectOnStartup));

        // An option given on the command line wins; the others keep the saved values.
        var options = Parser.Default.ParseArguments<ConnectOptions>(["--url", "http://127.0.0.1:6/"]).Value;
        Assert.Equal(("http://127.0.0.1:6/", "agent-7", true), (options.ConnectionUrl, options.AgentUid, options.AutoConnectOnStartup));
    }

    [AvaloniaFact]
    public async Task ExportLogsZipsTheAgentLogIntoTheChosenFile()
    {
        var window = Show("http://127.0.0.1:1/", "", out var viewModel);
        string target = System.IO.Path.Combine(Directory.CreateTempSubdirectory("agent-logs").FullName, "logs.zip");
        string? suggested = null;
        using var handler = viewModel.ShowSaveFileDialogInteraction.RegisterHandler(context =>
        {
            suggested = context.Input;
            context.SetOutput(target);
        });

        await viewModel.UnloadLogsCommand.Execute();

        Assert.EndsWith(".zip", suggested);
        using var zip = ZipFile.OpenRead(target);
        Assert.Contains(zip.Entries, e => e.FullName == "logs/AgentLogger.log");
        window.Close();
    }
}
