namespace Activities.Desktop.Enums;

/// <summary>
/// The direction in which an element's content is scrolled.
/// </summary>
public enum ScrollDirection
{
    Up,
    Down,
    Left,
    Right,
}
