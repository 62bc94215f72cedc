namespace VisualProvider;

/// <summary>
/// An element of some visual tree (an accessible, a window, a web node) that a visual provider
/// hands out. Callers cast it to the element type of their provider, such as UIElement.
/// </summary>
public interface IVisualElement
{
    /// <summary>
    /// Marks the element on the screen for the given time (the XPath editor's check).
    /// </summary>
    void Highlight(TimeSpan duration);
}
