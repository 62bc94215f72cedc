namespace Images.Core;

using System.Drawing;

/// <summary>
/// Captures what the screen shows.
/// </summary>
public interface IVirtualScreen
{
    /// <summary>
    /// Captures a rectangle in screen coordinates, or the whole screen for null. The part of the
    /// rectangle that lies off the screen is left out.
    /// </summary>
    Picture GetScreenshot(Rectangle? rectangle = null);
}
