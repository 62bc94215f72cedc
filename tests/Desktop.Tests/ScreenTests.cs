using System.Drawing;
using Images.Core;
using Images.Core.Extensions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Splat;
using Xunit;

namespace Desktop.Tests;

public class ScreenTests
{
    private static IVirtualScreen Screen()
    {
        var resolver = new ModernDependencyResolver();
        resolver.RegisterVirtualScreen();
        return resolver.GetService<IVirtualScreen>()!;
    }

    [Fact]
    public void CaptureOfARectangleIsAPngOfItsSizeWithTheColoursShown()
    {
        using var window = new TestWindow();
        var area = new System.Drawing.Rectangle(window.Bounds.X + 50, window.Bounds.Y + 150, 200, 100);

        var picture = Screen().GetScreenshot(area);

        using var stream = new MemoryStream();
        picture.Save(stream);
        stream.Position = 0;
        using var image = SixLabors.ImageSharp.Image.Load<Rgb24>(stream);
        Assert.Equal((200, 100), (image.Width, image.Height));
        Assert.Equal(new Rgb24(255, 0, 0), image[100, 50]);
    }

    [Fact]
    public void PartOffTheScreenIsLeftOut()
    {
        var picture = Screen().GetScreenshot(new System.Drawing.Rectangle(-50, -20, 150, 70));

        using var stream = new MemoryStream();
        picture.Save(stream);
        stream.Position = 0;
        var info = SixLabors.ImageSharp.Image.Identify(stream);
        Assert.Equal((100, 50), (info.Width, info.Height));
    }
}
