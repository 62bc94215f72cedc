/*
 * Copies an Avalonia PixelRect's integer X, Y, width and height unchanged into a System.Drawing
 * Rectangle.
 */
using Avalonia;
using SDrawing = System.Drawing;

namespace Studio.Extensions;

internal static class PixelRectExtensions
{
    internal static SDrawing.Rectangle ToRectangle(this PixelRect pixelRectganle)
    {
        return new SDrawing.Rectangle(pixelRectganle.X, pixelRectganle.Y, pixelRectganle.Width, pixelRectganle.Height);
    }
}
