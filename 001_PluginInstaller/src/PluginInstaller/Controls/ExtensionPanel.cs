namespace PluginInstaller.Controls;

/// <summary>
///     The UI kit's extension tile (008), with its template: a click runs the install command.
/// </summary>
public class ExtensionPanel : UI.Controls.ExtensionPanel
{
}
