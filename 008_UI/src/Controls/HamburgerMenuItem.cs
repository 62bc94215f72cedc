using Avalonia;
using Avalonia.Controls;

namespace UI.Controls;

/// <summary>
/// An entry of a <see cref="HamburgerMenu"/>: a button with an <see cref="Icon"/>; its content (the
/// label) shows only while the menu is open.
/// </summary>
public class HamburgerMenuItem : Button
{
    public static readonly StyledProperty<object?> IconProperty =
        AvaloniaProperty.Register<HamburgerMenuItem, object?>(nameof(Icon));

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(HamburgerMenuItem);
}
