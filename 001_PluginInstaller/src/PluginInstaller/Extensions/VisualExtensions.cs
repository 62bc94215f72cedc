using Avalonia.Controls;

namespace PluginInstaller.Extensions;

public static class VisualExtensions
{
    /// <summary>
    ///     The window that holds the control, or null.
    /// </summary>
    public static Window? GetWindow(this Control control) => TopLevel.GetTopLevel(control) as Window;
}
