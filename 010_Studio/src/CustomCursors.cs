using Avalonia.Input;

namespace Studio;

/// <summary>
/// The cursors shown while something can be grabbed and while it is dragged (the system's hand
/// and move cursors; the product's own cursor images are not in the repository).
/// </summary>
public static class CustomCursors
{
    public static Cursor GrabCursor { get; } = new(StandardCursorType.Hand);
    public static Cursor DragCursor { get; } = new(StandardCursorType.SizeAll);
}
