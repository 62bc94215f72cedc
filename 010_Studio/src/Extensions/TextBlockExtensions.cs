/*
 * Reports whether a TextBlock shows less than its text needs. It compares the laid-out bounds plus
 * margins with the size the block asks for when measured with unlimited space.
 */
using Avalonia;
using Avalonia.Controls;

namespace Studio.Extensions;

internal static class TextBlockExtensions
{
    public static bool IsTrimmed(this TextBlock textBlock)
    {
        textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var width = textBlock.Bounds.Width + textBlock.Margin.Left + textBlock.Margin.Right;
        var height = textBlock.Bounds.Height + textBlock.Margin.Top + textBlock.Margin.Bottom;

        return width < textBlock.DesiredSize.Width || height < textBlock.DesiredSize.Height ? true : false;
    }
}
