using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace Studio;

/// <summary>
/// Message boxes over a window, modal to it when there is one.
/// </summary>
internal static class MessageBoxes
{
    internal static Task<ButtonResult> ShowAsync(Window? owner, string message, string caption = "", ButtonEnum buttons = ButtonEnum.Ok, Icon icon = Icon.None)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(caption, message, buttons, icon,
            owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen);

        return box.ShowWindowDialogAsync(owner);
    }

    /// <summary>A box over the dialog that asks (the dependency and NuGet windows).</summary>
    internal static Task<ButtonResult> ShowPopupAsync(Window? owner, string message, string caption, ButtonEnum buttons, Icon icon) =>
        ShowAsync(owner, message, caption, buttons, icon);

    internal static Task<ButtonResult> ShowErrorAsync(Window? owner, string message, string caption) =>
        ShowAsync(owner, message, caption, ButtonEnum.Ok, Icon.Error);
}
