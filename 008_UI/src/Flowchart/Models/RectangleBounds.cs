using System.Numerics;

namespace UI.Flowchart.Models;

/// <summary>
/// An axis-aligned rectangle on the flowchart canvas.
/// </summary>
public readonly struct RectangleBounds
{
    public RectangleBounds(float left, float top, float width, float height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
    }

    public float Left { get; }
    public float Top { get; }
    public float Width { get; }
    public float Height { get; }
    public float Right => Left + Width;
    public float Bottom => Top + Height;

    public bool Contains(Vector2 point, float margin = 0) =>
        point.X >= Left - margin && point.X <= Right + margin && point.Y >= Top - margin && point.Y <= Bottom + margin;

    public bool Intersects(RectangleBounds other) =>
        Left < other.Right && other.Left < Right && Top < other.Bottom && other.Top < Bottom;

    public RectangleBounds Inflate(float margin) => new(Left - margin, Top - margin, Width + 2 * margin, Height + 2 * margin);
}
