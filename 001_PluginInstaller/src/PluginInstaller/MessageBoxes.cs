using System.Threading.Tasks;

using Avalonia.Controls;

using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace PluginInstaller;

internal static class MessageBoxes
{
    /// <summary>
    /// Shown as a popup over the owner rather than as a modal dialog window.
    /// </summary>
    internal static Task<ButtonResult> ShowPopupAsync(Window? owner, string message, string caption, ButtonEnum buttons, Icon icon = default)
    {
        return MessageBoxManager
            .GetMessageBoxStandard(caption, message, buttons, icon, owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen)
            .ShowAsPopupAsync(owner);
    }

    /// <summary>
    /// With an owner the box is centred on it, otherwise on the screen.
    /// </summary>
    internal static Task<ButtonResult> ShowAsync(Window? owner, string message, string caption, ButtonEnum buttons, Icon icon = default)
    {
        return MessageBoxManager
            .GetMessageBoxStandard(caption, message, buttons, icon, owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen)
            .ShowWindowDialogAsync(owner);
    }

    /// <summary>
    /// Error variant: a single OK button and the error icon, shown as a dialog.
    /// </summary>
    internal static Task<ButtonResult> ShowErrorAsync(Window? owner, string message, string caption) =>
        MessageBoxManager.GetMessageBoxStandard(caption, message, ButtonEnum.Ok, Icon.Error, owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen).ShowWindowDialogAsync(owner);
}
