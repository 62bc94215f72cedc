using System.Collections.Generic;
using System.Numerics;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Rendering;
using Avalonia.Media;

namespace Studio.Controls.Shapes;

/// <summary>
/// A polyline through <see cref="Points"/> with an arrow head at its last point. Callers fill the
/// points, then call <see cref="Update"/> to redraw.
/// </summary>
public sealed class Arrow : Shape, ICustomHitTest
{
    public static readonly StyledProperty<double> HeadSizeProperty =
        AvaloniaProperty.Register<Arrow, double>(nameof(HeadSize), 8);

    public List<Vector2> Points { get; } = new();

    public double HeadSize
    {
        get => GetValue(HeadSizeProperty);
        set => SetValue(HeadSizeProperty, value);
    }

    public void Update() => InvalidateGeometry();

    /// <summary>A press within a few pixels of the thin line hits it, so an arrow can be clicked to select it.</summary>
    public bool HitTest(Point point) => DefiningGeometry?.StrokeContains(new Pen(Brushes.Transparent, 8), point) == true;

    protected override Geometry? CreateDefiningGeometry()
    {
        var geometry = new StreamGeometry();
        if (Points.Count < 2)
            return geometry;

        using var context = geometry.Open();
        context.BeginFigure(ToPoint(Points[0]), false);
        for (var i = 1; i < Points.Count; i++)
            context.LineTo(ToPoint(Points[i]));
        context.EndFigure(false);

        var end = Points[^1];
        var direction = Vector2.Normalize(end - Points[^2]);
        var normal = new Vector2(-direction.Y, direction.X);
        var size = (float)HeadSize;
        var back = end - direction * size;
        context.BeginFigure(ToPoint(back + normal * size / 2), true);
        context.LineTo(ToPoint(end));
        context.LineTo(ToPoint(back - normal * size / 2));
        context.EndFigure(true);
        return geometry;
    }

    private static Point ToPoint(Vector2 v) => new(v.X, v.Y);
}
