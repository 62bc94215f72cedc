namespace Images.Core;

/// <summary>
/// A picture held as PNG data.
/// </summary>
public sealed class Picture
{
    private readonly byte[] _png;

    public Picture(byte[] png)
    {
        _png = png ?? [];
    }

    public static Picture Empty { get; } = new([]);

    public bool IsEmpty => _png.Length == 0;

    /// <summary>
    /// Writes the PNG data to the stream at its current position and leaves the stream after it.
    /// </summary>
    public void Save(Stream stream) => stream.Write(_png);
}
