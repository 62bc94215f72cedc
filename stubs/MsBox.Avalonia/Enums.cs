// Stand-in for MessageBox.Avalonia's enums (the package is served only for Avalonia 12): the values
// the callers name.
namespace MsBox.Avalonia.Enums
{
    /// <summary>
    /// Which buttons the box shows.
    /// </summary>
    public enum ButtonEnum
    {
        Ok,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// The button the box was closed with; None when it was closed another way.
    /// </summary>
    public enum ButtonResult
    {
        None,
        Ok,
        Yes,
        No,
        Cancel
    }

    public enum Icon
    {
        None,
        Error,
        Warning
    }
}
