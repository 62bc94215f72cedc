namespace VisualProvider;

/// <summary>
/// What the element picker returns: the XPath of the picked element and, when one was taken, a
/// PNG screenshot of it in base64.
/// </summary>
public sealed class VisualElementData
{
    public VisualElementData(string xpath)
    {
        XPath = xpath;
    }

    public string XPath { get; }

    public string? ScreenShotBase64 { get; init; }
}
