using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;

namespace UI.Controls;

/// <summary>
/// Shows its content and, while <see cref="IsBusy"/>, covers it with an overlay holding
/// <see cref="BusyContent"/> and a progress bar styled by <see cref="ProgressBarTheme"/>.
/// </summary>
public class BusyIndicator : ContentControl
{
    public static readonly StyledProperty<bool> IsBusyProperty =
        AvaloniaProperty.Register<BusyIndicator, bool>(nameof(IsBusy));

    public static readonly StyledProperty<object?> BusyContentProperty =
        AvaloniaProperty.Register<BusyIndicator, object?>(nameof(BusyContent));

    public static readonly StyledProperty<ControlTheme?> ProgressBarThemeProperty =
        AvaloniaProperty.Register<BusyIndicator, ControlTheme?>(nameof(ProgressBarTheme));

    public bool IsBusy
    {
        get => GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public object? BusyContent
    {
        get => GetValue(BusyContentProperty);
        set => SetValue(BusyContentProperty, value);
    }

    public ControlTheme? ProgressBarTheme
    {
        get => GetValue(ProgressBarThemeProperty);
        set => SetValue(ProgressBarThemeProperty, value);
    }
}
