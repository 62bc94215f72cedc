using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace UI.Controls;

/// <summary>
/// Shows <see cref="Button"/>; a click on it opens <see cref="OverlayContent"/> in a popup laid over
/// the button's top-left corner, shifted by <see cref="PopupOffsetX"/> and <see cref="PopupOffsetY"/>.
/// A click on a button inside the overlay, a click outside it or a second click on the button
/// closes it.
/// </summary>
public class DropDownView : TemplatedControl
{
    public static readonly StyledProperty<object?> ButtonProperty =
        AvaloniaProperty.Register<DropDownView, object?>(nameof(Button));

    public static readonly StyledProperty<object?> OverlayContentProperty =
        AvaloniaProperty.Register<DropDownView, object?>(nameof(OverlayContent));

    public static readonly StyledProperty<double> PopupOffsetXProperty =
        AvaloniaProperty.Register<DropDownView, double>(nameof(PopupOffsetX));

    public static readonly StyledProperty<double> PopupOffsetYProperty =
        AvaloniaProperty.Register<DropDownView, double>(nameof(PopupOffsetY));

    private Popup? _popup;

    public object? Button
    {
        get => GetValue(ButtonProperty);
        set => SetValue(ButtonProperty, value);
    }

    public object? OverlayContent
    {
        get => GetValue(OverlayContentProperty);
        set => SetValue(OverlayContentProperty, value);
    }

    public double PopupOffsetX
    {
        get => GetValue(PopupOffsetXProperty);
        set => SetValue(PopupOffsetXProperty, value);
    }

    public double PopupOffsetY
    {
        get => GetValue(PopupOffsetYProperty);
        set => SetValue(PopupOffsetYProperty, value);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        _popup?.RemoveHandler(Avalonia.Controls.Button.ClickEvent, OnOverlayClick);
        base.OnApplyTemplate(e);
        _popup = e.NameScope.Find<Popup>("PART_Popup");
        _popup?.AddHandler(Avalonia.Controls.Button.ClickEvent, OnOverlayClick);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ButtonProperty)
        {
            if (change.OldValue is Avalonia.Controls.Button oldButton)
                oldButton.Click -= OnButtonClick;
            if (change.NewValue is Avalonia.Controls.Button newButton)
                newButton.Click += OnButtonClick;
        }
    }

    private void OnButtonClick(object? sender, RoutedEventArgs e)
    {
        if (_popup != null)
            _popup.IsOpen = !_popup.IsOpen;
    }

    private void OnOverlayClick(object? sender, RoutedEventArgs e)
    {
        if (_popup != null)
            _popup.IsOpen = false;
    }
}
