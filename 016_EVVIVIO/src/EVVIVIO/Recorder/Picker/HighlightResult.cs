using FluentAssertions;

namespace EVVIVIO.Recorder.Picker;

/// <summary>
/// Highlights the result.
/// </summary>
public sealed class HighlightResult
{
    private readonly int _elementCount;

    /// <summary>
    /// Gets the element count.
    /// </summary>
    public required int ElementCount
    {
        get => _elementCount;
        init
        {
            // A negative count fails the assertion and throws during initialization. Zero is
            // accepted.
            value.Should().BeGreaterThanOrEqualTo(0);
            _elementCount = value;
        }
    }

    /// <summary>
    /// Gets an optional base 64 encoded image copy.
    /// </summary>
    public string? ScreenshotBase64 { get; init; }
}
