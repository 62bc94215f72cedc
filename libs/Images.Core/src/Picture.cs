using System.Runtime.Serialization;

namespace Images.Core;

/// <summary>
/// A picture held as PNG data. A data contract, as the engine's script files know every property type of the activities.
/// </summary>
[DataContract]
public sealed class Picture
{
    [DataMember(Name = "Png")]
    private readonly byte[] _png;

    public Picture(byte[] png)
    {
        _png = png ?? [];
    }

    public static Picture Empty { get; } = new([]);

    /// <summary>
    /// Writes the PNG data to the stream at its current position and leaves the stream after it.
    /// </summary>
    public void Save(Stream stream) => stream.Write(_png);
}
