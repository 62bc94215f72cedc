using VALVINOR.XPath;

namespace EVVIVIO.Recorder.Picker;

/// <summary>
/// Element information.
/// </summary>
/// <param name="Name">The element name.</param>
/// <param name="XPathSettings">The XPath.</param>
public sealed record ElementInformation(string Name, XPathSettings XPathSettings);
