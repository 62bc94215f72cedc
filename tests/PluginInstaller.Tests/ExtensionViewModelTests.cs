using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;

using ObsaNex.Helpers.Extensions;

using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;

using Splat;

using Xunit;

namespace PluginInstaller.Tests;

/// <summary>
/// The Firefox tile's install through its view model, as the window's click runs it.
/// </summary>
public class ExtensionViewModelTests
{
    [Fact]
    public async Task InstallRegistersTheExtensionWithFirefoxOnlyWhenFirefoxIsFound()
    {
        using var fake = new FakePrograms();
        Environment.SetEnvironmentVariable("HOME", fake.Home);
        Environment.SetEnvironmentVariable("PATH", fake.BinFolder);
        Locator.CurrentMutable.RegisterProcessFunctions();
        var shown = new List<InstallationResult>();
        var manifest = Path.Combine(fake.Home, ".mozilla", "native-messaging-hosts", "com.evvivio.webhost.json");

        var vm = new ExtensionViewModel(ExtensionTypes.Firefox);
        vm.ShowMessageInteraction.RegisterHandler(context =>
        {
            shown.Add(context.Input);
            context.SetOutput(Unit.Default);
        });
        await vm.InstallExtensionCommand.Execute();

        Assert.False(vm.IsInstalled);
        Assert.False(File.Exists(manifest));

        File.WriteAllText(Path.Combine(fake.BinFolder, "firefox-esr"), string.Empty);

        await vm.InstallExtensionCommand.Execute();

        Assert.True(vm.IsInstalled);
        Assert.Equal([false, true], shown.Select(result => result.IsInstalled));
        Assert.Equal("Firefox", shown[1].Caption);
        using var json = JsonDocument.Parse(File.ReadAllText(manifest));
        Assert.Equal("com.evvivio.webhost", json.RootElement.GetProperty("name").GetString());
        Assert.Equal(FirefoxExtensionProvider.ExtensionId, json.RootElement.GetProperty("allowed_extensions")[0].GetString());
        Assert.True(new ExtensionViewModel(ExtensionTypes.Firefox).IsInstalled);
    }
}
