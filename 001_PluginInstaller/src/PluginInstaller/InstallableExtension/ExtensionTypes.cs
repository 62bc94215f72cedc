namespace PluginInstaller.InstallableExtension;

/// <summary>
///     The extensions the installer knows. Chrome and Chromium are one browser on Linux.
/// </summary>
public enum ExtensionTypes
{
    Chrome,
    Chromium,
    Firefox,
    Yandex,
    Java,
    SeleniumChrome,
    SeleniumFirefox,
    SeleniumYandex,
    SeleniumEdgeChromium,
    SeleniumEdge,
    SeleniumInternetExplorer,
    SeleniumOpera,
    WindowsRemoteDesktop,
    CitrixReceiver,
    CitrixVirtualDesktop,
}
