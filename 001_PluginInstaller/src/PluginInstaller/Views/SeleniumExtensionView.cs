namespace PluginInstaller.Views;

/// <summary>
///     The tile of a Selenium driver: the extension view, whose view model always shows the driver's path.
/// </summary>
public class SeleniumExtensionView : ExtensionView
{
}
