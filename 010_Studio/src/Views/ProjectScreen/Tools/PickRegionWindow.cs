using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Images.Core;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>
/// Picks a screen region: a full-screen, half-transparent overlay (or a still screenshot of the
/// screen under it) on which a drag draws the region; releasing the button takes it, Escape
/// cancels.
/// </summary>
public class PickRegionWindow : Window
{
    private readonly Canvas _canvas = new() { Background = new SolidColorBrush(Colors.Gray, 0.3), Cursor = new Cursor(StandardCursorType.Cross) };
    private readonly Rectangle _selection = new() { Stroke = Brushes.Red, StrokeThickness = 2, IsVisible = false };
    private Point _start;
    private PixelRect? _region;

    public PickRegionWindow()
    {
        SystemDecorations = SystemDecorations.None;
        WindowState = WindowState.FullScreen;
        Topmost = true;
        ShowInTaskbar = false;
        TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
        Background = Brushes.Transparent;
        _canvas.Children.Add(_selection);
        Content = _canvas;
    }

    /// <summary>Shows a still screenshot under the overlay.</summary>
    public void SetBackgroundImage(Picture picture)
    {
        using var stream = new MemoryStream();
        picture.Save(stream);
        if (stream.Length == 0)
        {
            return;
        }

        stream.Position = 0;
        Background = new ImageBrush(new Bitmap(stream)) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
    }

    /// <summary>The region drawn, in screen pixels; false when none was.</summary>
    public bool TryGetSelectedRegion(out PixelRect region)
    {
        region = _region ?? default;
        return _region is { Width: > 0, Height: > 0 };
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        _start = e.GetPosition(_canvas);
        _selection.IsVisible = true;
        Update(_start);
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        if (_selection.IsVisible)
        {
            Update(e.GetPosition(_canvas));
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        if (!_selection.IsVisible)
        {
            return;
        }

        var rect = Normalize(_start, e.GetPosition(_canvas));
        var topLeft = this.PointToScreen(rect.TopLeft);
        var bottomRight = this.PointToScreen(rect.BottomRight);
        _region = new PixelRect(topLeft, bottomRight);
        Close();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }

    private void Update(Point current)
    {
        var rect = Normalize(_start, current);
        Canvas.SetLeft(_selection, rect.X);
        Canvas.SetTop(_selection, rect.Y);
        _selection.Width = rect.Width;
        _selection.Height = rect.Height;
    }

    private static Rect Normalize(Point a, Point b) =>
        new(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
}
