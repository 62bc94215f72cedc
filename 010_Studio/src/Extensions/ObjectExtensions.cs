using Avalonia.Media;

namespace Studio.Extensions;

internal static class ObjectExtensions
{
    /// <summary>
    /// A transform of its own with the same matrix, for a shape that must not share its parent's.
    /// </summary>
    internal static Transform Copy(Transform transform) => new MatrixTransform(transform.Value);
}
