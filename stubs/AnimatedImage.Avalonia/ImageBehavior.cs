// Stand-in for AnimatedImage.Avalonia (not served): the attached property the Studio's axaml sets.
// It shows the image (a GIF's first frame) without animating it.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

// The library's XML namespace, which one view names instead of the CLR one.
[assembly: Avalonia.Metadata.XmlnsDefinition("http://github.com/whistyun/AnimatedImage.Avalonia", "AnimatedImage.Avalonia")]

namespace AnimatedImage.Avalonia;

public static class ImageBehavior
{
    /// <summary>An <c>avares://</c> address of the image to show.</summary>
    public static readonly AttachedProperty<string?> AnimatedSourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("AnimatedSource", typeof(ImageBehavior));

    static ImageBehavior()
    {
        AnimatedSourceProperty.Changed.AddClassHandler<Image>((image, e) =>
        {
            if (e.NewValue is string { Length: > 0 } source)
            {
                using var stream = AssetLoader.Open(new Uri(source));
                image.Source = new Bitmap(stream);
            }
            else
            {
                image.Source = null;
            }
        });
    }

    public static string? GetAnimatedSource(Image image) => image.GetValue(AnimatedSourceProperty);

    public static void SetAnimatedSource(Image image, string? value) => image.SetValue(AnimatedSourceProperty, value);
}
