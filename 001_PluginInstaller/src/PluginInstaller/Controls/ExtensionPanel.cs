using System;
using System.Reactive.Linq;
using System.Windows.Input;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

using PluginInstaller.Resources;

namespace PluginInstaller.Controls;

/// <summary>
///     An extension's tile: icon, title, install state, version text and the button that runs <see cref="Command"/>.
///     The long version text shows when forced, else the short one (the long one as its tooltip).
/// </summary>
public class ExtensionPanel : UserControl
{
    public static readonly StyledProperty<bool> IsInstalledProperty = AvaloniaProperty.Register<ExtensionPanel, bool>(nameof(IsInstalled));
    public static readonly StyledProperty<string?> IconPathProperty = AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(IconPath));
    public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(Title));
    public static readonly StyledProperty<string?> ShortVersionDescProperty = AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(ShortVersionDesc));
    public static readonly StyledProperty<string?> LongVersionDescProperty = AvaloniaProperty.Register<ExtensionPanel, string?>(nameof(LongVersionDesc));
    public static readonly StyledProperty<bool> ForceShowLongVersionDescProperty = AvaloniaProperty.Register<ExtensionPanel, bool>(nameof(ForceShowLongVersionDesc));
    public static readonly StyledProperty<ICommand?> CommandProperty = AvaloniaProperty.Register<ExtensionPanel, ICommand?>(nameof(Command));

    public ExtensionPanel()
    {
        var icon = new Image { Width = 48, Height = 48, Margin = new Thickness(0, 0, 8, 0) };
        icon.Bind(Image.SourceProperty, this.GetObservable(IconPathProperty).Select(LoadIcon));
        var title = new TextBlock { FontWeight = FontWeight.Medium, TextWrapping = TextWrapping.Wrap };
        title.Bind(TextBlock.TextProperty, this.GetObservable(TitleProperty));
        var state = new TextBlock();
        state.Bind(TextBlock.TextProperty, this.GetObservable(IsInstalledProperty).Select(installed => installed ? UIElements.ExtensionPanel_Installed : UIElements.ExtensionPanel_NotInstalled));
        state.Bind(TextBlock.ForegroundProperty, this.GetObservable(IsInstalledProperty).Select(installed => installed ? Brushes.Green : Brushes.Gray));
        var version = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap };
        version.Bind(TextBlock.TextProperty, this.GetObservable(ForceShowLongVersionDescProperty).CombineLatest(
            this.GetObservable(ShortVersionDescProperty), this.GetObservable(LongVersionDescProperty), (force, shortDesc, longDesc) => force ? longDesc : shortDesc));
        version.Bind(ToolTip.TipProperty, this.GetObservable(LongVersionDescProperty));
        var button = new Button { Content = UIElements.ExtensionPanel_Install, Margin = new Thickness(0, 6, 0, 0) };
        button.Bind(Button.CommandProperty, this.GetObservable(CommandProperty));

        Content = new Border
        {
            Width = 240,
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            BorderBrush = Brushes.LightGray,
            Child = new DockPanel
            {
                Children =
                {
                    icon,
                    new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { title, state, version, button } },
                },
            },
        };
    }

    public bool IsInstalled { get => GetValue(IsInstalledProperty); set => SetValue(IsInstalledProperty, value); }

    public string? IconPath { get => GetValue(IconPathProperty); set => SetValue(IconPathProperty, value); }

    public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public string? ShortVersionDesc { get => GetValue(ShortVersionDescProperty); set => SetValue(ShortVersionDescProperty, value); }

    public string? LongVersionDesc { get => GetValue(LongVersionDescProperty); set => SetValue(LongVersionDescProperty, value); }

    public bool ForceShowLongVersionDesc { get => GetValue(ForceShowLongVersionDescProperty); set => SetValue(ForceShowLongVersionDescProperty, value); }

    public ICommand? Command { get => GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    // A type without an icon maps to the icon folder itself, which is no asset.
    private static IImage? LoadIcon(string? path) =>
        Uri.TryCreate(path, UriKind.Absolute, out var uri) && AssetLoader.Exists(uri) ? new Bitmap(AssetLoader.Open(uri)) : null;
}
