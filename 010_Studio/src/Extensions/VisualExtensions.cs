using Avalonia;
using Avalonia.Controls;

namespace Studio;

public static class VisualExtensions
{
    /// <summary>
    /// The window that holds the control, or null while it is not in one.
    /// </summary>
    public static Window? GetWindow(this Visual visual) => TopLevel.GetTopLevel(visual) as Window;

    /// <summary>
    /// The application resource under the key for the current theme variant, or null.
    /// </summary>
    public static object? GetResource(this Application application, object key) =>
        application.TryGetResource(key, application.ActualThemeVariant, out var value) ? value : null;
}
