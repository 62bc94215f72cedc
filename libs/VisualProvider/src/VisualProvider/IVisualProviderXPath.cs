using VALVINOR.XPath;

namespace VisualProvider;

/// <summary>
/// A visual provider that addresses its elements by XPath.
/// </summary>
public interface IVisualProviderXPath : IVisualProvider
{
    /// <summary>
    /// Turns what the picker returned into the XPath settings a step stores; null when the XPath
    /// does not parse.
    /// </summary>
    XPathSettings? ConvertElementDataToXPath(VisualElementData data);

    /// <summary>
    /// The first element the XPath selects, or null.
    /// </summary>
    Task<IVisualElement?> GetElementByXPathAsync(string xpath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every element the XPath selects; empty when none.
    /// </summary>
    Task<IReadOnlyCollection<IVisualElement>> GetElementsByXPathAsync(string xpath, CancellationToken cancellationToken = default);
}
