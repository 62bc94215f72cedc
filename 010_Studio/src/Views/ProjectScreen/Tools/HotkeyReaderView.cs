using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using VALVINOR.Core;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>
/// Reads one hotkey: the first key pressed with its modifiers (a modifier alone waits for its
/// key). Escape closes it with no value.
/// </summary>
public class HotkeyReaderView : Window
{
    private readonly TextBlock _text = new()
    {
        Text = Localization.UIElements.HotkeyReader_PressKeys,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
        FontSize = 16
    };

    public HotkeyReaderView()
    {
        Width = 360;
        Height = 120;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Content = _text;
    }

    /// <summary>The hotkey read; HasValue is false when none was.</summary>
    public HotkeyArguments HotkeyArguments { get; } = new();

    protected override void OnKeyDown(KeyEventArgs e)
    {
        e.Handled = true;
        if (e.Key == Key.Escape && e.KeyModifiers == KeyModifiers.None)
        {
            Close();
            return;
        }

        HotkeyArguments.TypeCTRL = e.KeyModifiers.HasFlag(KeyModifiers.Control);
        HotkeyArguments.TypeALT = e.KeyModifiers.HasFlag(KeyModifiers.Alt);
        HotkeyArguments.TypeSHIFT = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        HotkeyArguments.TypeWIN = e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        _text.Text = HotkeyArguments.ToString();
        if (e.Key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
        {
            return;
        }

        HotkeyArguments.Key = e.Key.ToString().ToUpperInvariant();
        HotkeyArguments.InputKey = (int)e.Key;
        HotkeyArguments.HasValue = true;
        Close();
    }
}
