namespace Desktop.Core.Mouse;

using System.Drawing;

/// <summary>
/// The click a mouse emulator performs.
/// </summary>
public enum MouseClickType
{
    LeftClick,
    RightClick,
    MiddleClick,
    DoubleClick,
}

/// <summary>
/// Moves the real pointer and clicks at its position.
/// </summary>
public interface IMouseEmulator
{
    /// <summary>
    /// Moves the pointer to a point in screen coordinates.
    /// </summary>
    void MoveCursorTo(Point point);

    /// <summary>
    /// Clicks at the current pointer position.
    /// </summary>
    void Click(MouseClickType clickType);
}
