using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Studio.Assistive;

namespace Studio.Controls;

/// <summary>An underlined text that opens <see cref="Url"/> in the browser when clicked.</summary>
public class HyperLink : TextBlock
{
    public static readonly StyledProperty<string?> UrlProperty = AvaloniaProperty.Register<HyperLink, string?>(nameof(Url));

    public HyperLink()
    {
        Foreground = Brushes.Blue;
        TextDecorations = Avalonia.Media.TextDecorations.Underline;
        Cursor = new Cursor(StandardCursorType.Hand);
    }

    public string? Url
    {
        get => GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(TextBlock);

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (!string.IsNullOrEmpty(Url))
        {
            KnowledgeBaseManager.OpenInBrowser(Url);
        }
    }
}
