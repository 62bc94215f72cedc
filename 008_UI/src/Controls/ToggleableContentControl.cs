using Avalonia;
using Avalonia.Controls.Primitives;

namespace UI.Controls;

/// <summary>
/// Shows <see cref="PrimaryContent"/>, or <see cref="SecondaryContent"/> while
/// <see cref="IsSecondaryContentActive"/>. Both stay in the tree, so the hidden one keeps its state.
/// </summary>
public class ToggleableContentControl : TemplatedControl
{
    public static readonly StyledProperty<object?> PrimaryContentProperty =
        AvaloniaProperty.Register<ToggleableContentControl, object?>(nameof(PrimaryContent));

    public static readonly StyledProperty<object?> SecondaryContentProperty =
        AvaloniaProperty.Register<ToggleableContentControl, object?>(nameof(SecondaryContent));

    public static readonly StyledProperty<bool> IsSecondaryContentActiveProperty =
        AvaloniaProperty.Register<ToggleableContentControl, bool>(nameof(IsSecondaryContentActive));

    public object? PrimaryContent
    {
        get => GetValue(PrimaryContentProperty);
        set => SetValue(PrimaryContentProperty, value);
    }

    public object? SecondaryContent
    {
        get => GetValue(SecondaryContentProperty);
        set => SetValue(SecondaryContentProperty, value);
    }

    public bool IsSecondaryContentActive
    {
        get => GetValue(IsSecondaryContentActiveProperty);
        set => SetValue(IsSecondaryContentActiveProperty, value);
    }
}
