using System.Drawing;
using Activities.Desktop.Enums;
using Desktop.Core.Mouse;
using VisualProvider;

namespace Activities.Desktop.Core;

/// <summary>
/// A desktop element that the activities act on: each platform's provider derives its own.
/// </summary>
public abstract class UIElement : IVisualElement, IVisualElementBounds, IDisposable
{
    public abstract bool IsEnabled { get; }

    public abstract bool IsOffScreen { get; }

    /// <summary>
    /// The native window handle, 0 where the platform has none for the element.
    /// </summary>
    public abstract nint NWHandle { get; }

    /// <summary>
    /// Clicks the element; the offsets are a percentage of its width and height.
    /// </summary>
    public abstract void Click(MouseClickType clickType = MouseClickType.LeftClick, bool focusBeforeClick = true, int offsetX = 50, int offsetY = 50);

    public abstract void Focus();

    public abstract void HoverOn();

    public abstract bool Exist();

    public abstract string GetText();

    public abstract void EnterText(string text);

    public abstract void Highlight(int milliseconds = 0);

    public void Highlight(TimeSpan duration) => Highlight((int)duration.TotalMilliseconds);

    /// <summary>
    /// The element's bounds in screen coordinates.
    /// </summary>
    public abstract Rectangle GetRectangle();

    public abstract string GetXPathToElement();

    public abstract List<UIElement> GetChildElements();

    public abstract UIElement GetParent();

    public abstract void Scroll(ScrollDirection scrollDirection, double scrollPercent);

    public abstract void Dispose();

    protected abstract string GetPropertyValue(string propertyName);

    protected abstract IEnumerable<string> GetPropertyNames();
}
