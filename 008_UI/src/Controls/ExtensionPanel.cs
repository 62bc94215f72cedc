using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace UI.Controls;

/// <summary>
/// The tile of an installable extension (the Studio's settings and the plug-in installer): the
/// icon at <see cref="IconPath"/>, the title, the short version text, or the long one while the
/// pointer is over the tile or <see cref="ForceShowLongVersionDesc"/> is set, and a mark while
/// <see cref="IsInstalled"/>. A click runs the button's Command (the install).
/// </summary>
public class ExtensionPanel : Button
{
    public static readonly StyledProperty<bool> IsInstalledProperty =
        AvaloniaProperty.Register<ExtensionPanel, bool>(nameof(IsInstalled));

    public static readonly StyledProperty<string?> IconPathProperty =
        AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(IconPath));

    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(Title));

    public static readonly StyledProperty<string?> ShortVersionDescProperty =
        AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(ShortVersionDesc));

    public static readonly StyledProperty<string?> LongVersionDescProperty =
        AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(LongVersionDesc));

    public static readonly StyledProperty<bool> ForceShowLongVersionDescProperty =
        AvaloniaProperty.Register<ExtensionPanel, bool>(nameof(ForceShowLongVersionDesc));

    private Image? _icon;

    public bool IsInstalled
    {
        get => GetValue(IsInstalledProperty);
        set => SetValue(IsInstalledProperty, value);
    }

    public string? IconPath
    {
        get => GetValue(IconPathProperty);
        set => SetValue(IconPathProperty, value);
    }

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? ShortVersionDesc
    {
        get => GetValue(ShortVersionDescProperty);
        set => SetValue(ShortVersionDescProperty, value);
    }

    public string? LongVersionDesc
    {
        get => GetValue(LongVersionDescProperty);
        set => SetValue(LongVersionDescProperty, value);
    }

    public bool ForceShowLongVersionDesc
    {
        get => GetValue(ForceShowLongVersionDescProperty);
        set => SetValue(ForceShowLongVersionDescProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(ExtensionPanel);

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        _icon = e.NameScope.Find<Image>("PART_Icon");
        UpdateIcon();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == IconPathProperty)
            UpdateIcon();
    }

    /// <summary>
    /// The views give an icon folder without a file name for a type that has no icon: that shows none.
    /// </summary>
    private void UpdateIcon()
    {
        if (_icon == null)
            return;
        var uri = string.IsNullOrEmpty(IconPath) ? null : new Uri(IconPath);
        _icon.Source = uri != null && AssetLoader.Exists(uri) ? new Bitmap(AssetLoader.Open(uri)) : null;
    }
}
