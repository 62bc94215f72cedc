using VALVINOR.Enums;

namespace VisualProvider;

/// <summary>
/// A source of visual elements with an interactive picker.
/// </summary>
public interface IVisualProvider : IDisposable
{
    /// <summary>
    /// Set by the caller before a pick; a provider may consult it to drop the user's selection.
    /// </summary>
    bool IgnoreSelection { get; set; }

    /// <summary>
    /// Waits for the user to pick an element; null when the pick is cancelled or nothing is found.
    /// </summary>
    Task<VisualElementData?> SelectElementAsync(ElementSelectorOptions options = default, CancellationToken cancellationToken = default);

    /// <summary>
    /// One element for each top of the visual tree (for accessibility, each application).
    /// </summary>
    Task<IReadOnlyList<IVisualElement>> GetVisualTreeRootsAsync(CancellationToken cancellationToken = default);
}
