using System.Drawing;

namespace VisualProvider;

/// <summary>
/// An element that knows its bounds in screen coordinates.
/// </summary>
public interface IVisualElementBounds
{
    Rectangle GetRectangle();
}

/// <summary>
/// An element whose bounds are given in physical pixels on a scaled screen.
/// </summary>
public interface IDpiAwareVisualElementBounds
{
    Rectangle GetDpiAwareRectangle();
}
