using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace UI.Controls;

/// <summary>
/// The kit's button: an optional <see cref="PathIcon"/> before the content. The icon takes the
/// space-separated style classes in <see cref="PathIconClasses"/> (for example "icon plus"), which
/// pick its geometry from the application's styles; without classes no icon is shown.
/// </summary>
public class EvvivioUiKitButton : Button
{
    public static readonly StyledProperty<string?> PathIconClassesProperty =
        AvaloniaProperty.Register<EvvivioUiKitButton, string?>(nameof(PathIconClasses));

    private PathIcon? _icon;

    public string? PathIconClasses
    {
        get => GetValue(PathIconClassesProperty);
        set => SetValue(PathIconClassesProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(EvvivioUiKitButton);

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        _icon = e.NameScope.Find<PathIcon>("PART_PathIcon");
        UpdateIcon();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == PathIconClassesProperty)
            UpdateIcon();
    }

    private void UpdateIcon()
    {
        if (_icon == null)
            return;
        var classes = (PathIconClasses ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        _icon.Classes.Replace(classes);
        _icon.IsVisible = classes.Length > 0;
    }
}
