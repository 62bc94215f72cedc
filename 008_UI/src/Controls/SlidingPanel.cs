using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace UI.Controls;

/// <summary>
/// A panel laid over the window that is shown while <see cref="IsShowed"/> is true. The flag binds
/// two-way, so a view model learns when the panel is hidden.
/// </summary>
public class SlidingPanel : ContentControl
{
    public static readonly StyledProperty<bool> IsShowedProperty =
        AvaloniaProperty.Register<SlidingPanel, bool>(nameof(IsShowed), defaultBindingMode: BindingMode.TwoWay);

    public SlidingPanel()
    {
        IsVisible = false;
    }

    public bool IsShowed
    {
        get => GetValue(IsShowedProperty);
        set => SetValue(IsShowedProperty, value);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == IsShowedProperty)
            IsVisible = change.GetNewValue<bool>();
    }
}
