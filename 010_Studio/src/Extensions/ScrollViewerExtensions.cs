/*
 * Scrolls a ScrollViewer along one axis. Offset is set as a single vector, so each call rebuilds
 * it and keeps the other axis's current value.
 */
using Avalonia;
using Avalonia.Controls;

namespace Studio.Extensions;

internal static class ScrollViewerExtensions
{
    internal static void ScrollToHorizontalOffset(this ScrollViewer scrollViewer, double horizontalOffset)
    {
        scrollViewer.Offset = new Vector(horizontalOffset, scrollViewer.Offset.Y);
    }

    internal static void ScrollToVerticalOffset(this ScrollViewer scrollViewer, double verticalOffset)
    {
        scrollViewer.Offset = new Vector(scrollViewer.Offset.X, verticalOffset);
    }
}
