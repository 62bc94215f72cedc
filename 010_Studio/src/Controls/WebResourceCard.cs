using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Studio.Assistive;

namespace Studio.Controls;

/// <summary>
/// A card with an icon, a title and a description that opens its web address when clicked.
/// </summary>
public class WebResourceCard : Button
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<WebResourceCard, string>(nameof(Title));

    public static readonly StyledProperty<string> DescriptionProperty =
        AvaloniaProperty.Register<WebResourceCard, string>(nameof(Description));

    public static readonly StyledProperty<string> PathIconClassesProperty =
        AvaloniaProperty.Register<WebResourceCard, string>(nameof(PathIconClasses));

    public static readonly StyledProperty<string> WebReferenceProperty =
        AvaloniaProperty.Register<WebResourceCard, string>(nameof(WebReference));

    private readonly PathIcon _icon = new() { Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
    private readonly TextBlock _title = new() { Classes = { "medium", "size-16" } };
    private readonly TextBlock _description = new() { Classes = { "size-14" }, TextWrapping = TextWrapping.Wrap };

    public WebResourceCard()
    {
        Background = Brushes.Transparent;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        HorizontalContentAlignment = HorizontalAlignment.Left;
        Cursor = new Cursor(StandardCursorType.Hand);
        var text = new StackPanel { Children = { _title, _description } };
        DockPanel.SetDock(_icon, Avalonia.Controls.Dock.Left);
        Content = new DockPanel { Children = { _icon, text } };
    }

    protected override Type StyleKeyOverride => typeof(Button);

    public string Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public string Description { get => GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

    public string PathIconClasses { get => GetValue(PathIconClassesProperty); set => SetValue(PathIconClassesProperty, value); }

    public string WebReference { get => GetValue(WebReferenceProperty); set => SetValue(WebReferenceProperty, value); }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == TitleProperty) _title.Text = Title;
        else if (change.Property == DescriptionProperty) _description.Text = Description;
        else if (change.Property == PathIconClassesProperty) _icon.Classes.Replace((PathIconClasses ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (!string.IsNullOrEmpty(WebReference))
        {
            KnowledgeBaseManager.OpenInBrowser(WebReference);
        }
    }
}
