using System.Linq;
using System.Reactive.Linq;

using PluginInstaller.InstallableExtension;

using ReactiveUI;

namespace PluginInstaller.ViewModels;

/// <summary>
///     The window's tiles, one per extension; the window is busy while any of them installs.
/// </summary>
public class MainWindowViewModel : ReactiveObject
{
    private readonly ObservableAsPropertyHelper<bool> _isInstalling;

    public MainWindowViewModel()
    {
        ExtensionViewModel[] all =
        [
            GoogleChromeExtensionVM, MozillaFirefoxExtensionVM, YandexBrowserExtensionVM, JavaExtensionVM,
            SeleniumGoogleChromeExtensionVM, SeleniumMozillaFirefoxExtensionVM, SeleniumYandexExtensionVM,
            SeleniumEdgeChromiunExtensionVM, SeleniumEdgeExtensionVM, SeleniumInternetExplorerExtensionVM, SeleniumOperaExtensionVM,
            WindowsRdpExtensionVM, CitrixExtensionVM, CitrixRemoteExecutorExtensionVM,
        ];
        _isInstalling = all.Select(vm => vm.InstallExtensionCommand.IsExecuting)
            .CombineLatest(executing => executing.Any(isExecuting => isExecuting))
            .ToProperty(this, vm => vm.IsInstalling);
    }

    public bool IsInstalling => _isInstalling.Value;

    public ExtensionViewModel GoogleChromeExtensionVM { get; } = new(ExtensionTypes.Chrome);

    public ExtensionViewModel MozillaFirefoxExtensionVM { get; } = new(ExtensionTypes.Firefox);

    public ExtensionViewModel YandexBrowserExtensionVM { get; } = new(ExtensionTypes.Yandex);

    public ExtensionViewModel JavaExtensionVM { get; } = new(ExtensionTypes.Java);

    public ExtensionViewModel SeleniumGoogleChromeExtensionVM { get; } = new(ExtensionTypes.SeleniumChrome);

    public ExtensionViewModel SeleniumMozillaFirefoxExtensionVM { get; } = new(ExtensionTypes.SeleniumFirefox);

    public ExtensionViewModel SeleniumYandexExtensionVM { get; } = new(ExtensionTypes.SeleniumYandex);

    public ExtensionViewModel SeleniumEdgeChromiunExtensionVM { get; } = new(ExtensionTypes.SeleniumEdgeChromium);

    public ExtensionViewModel SeleniumEdgeExtensionVM { get; } = new(ExtensionTypes.SeleniumEdge);

    public ExtensionViewModel SeleniumInternetExplorerExtensionVM { get; } = new(ExtensionTypes.SeleniumInternetExplorer);

    public ExtensionViewModel SeleniumOperaExtensionVM { get; } = new(ExtensionTypes.SeleniumOpera);

    public ExtensionViewModel WindowsRdpExtensionVM { get; } = new(ExtensionTypes.WindowsRemoteDesktop);

    public ExtensionViewModel CitrixExtensionVM { get; } = new(ExtensionTypes.CitrixReceiver);

    public ExtensionViewModel CitrixRemoteExecutorExtensionVM { get; } = new(ExtensionTypes.CitrixVirtualDesktop);
}
