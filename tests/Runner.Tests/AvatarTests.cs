using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Runner.Tests;

public class AvatarTests
{
    [Fact]
    public void IconSymbols_TakeTwoLetters_FromTwoWords_WithoutNumbers_OrFromAnInnerCapital()
    {
        Assert.Equal("JS", IconHelper.GetIconSymbols("John Smith"));
        Assert.Equal("An", IconHelper.GetIconSymbols("Anna (2)"));
        Assert.Equal("MD", IconHelper.GetIconSymbols("McDonald"));
    }

    [Fact]
    public void Icon_IsA192PngOfWhiteLettersOnTheChosenColour_AndASwatchHasNoLetters()
    {
        var style = new DisplayStyle { DisplayName = "John Smith", IconLetters = "JS", IconBackground = IconHelper.GetListOfColors()[5].ToString() };

        using var icon = Image.Load<Rgba32>(IconHelper.GetIcon(style));
        using var swatch = Image.Load<Rgba32>(IconHelper.GetArrayByteColors()[5]);

        Assert.Equal((192, 192), (icon.Width, icon.Height));
        Assert.Equal(IconHelper.GetListOfColors()[5].ToPixel<Rgba32>(), icon[0, 0]);
        Assert.True(WhitePixels(icon) > 500);
        Assert.Equal(0, WhitePixels(swatch));
    }

    [Fact]
    public void Icon_FromAPicture_IsScaledToFit192()
    {
        var file = Path.Combine(Path.GetTempPath(), $"avatar-{Guid.NewGuid():N}.png");
        using (var picture = new Image<Rgba32>(400, 200, new Rgba32(10, 20, 30)))
            picture.SaveAsPng(file);

        using var icon = Image.Load(IconHelper.GetIcon(new DisplayStyle { IconPath = file }));
        File.Delete(file);

        Assert.Equal((192, 96), (icon.Width, icon.Height));
    }

    [Fact]
    public void MessageImage_ShrinksToTheMessageBox_AsJpeg_AndASmallOneStaysAsItIs()
    {
        using var wide = new Image<Rgba32>(1556, 311);
        using var stream = new MemoryStream();
        wide.SaveAsPng(stream);

        var shrunk = ImageHelper.ResizeMessageImage(stream.ToArray());
        using var result = Image.Load(shrunk, out var format);

        Assert.Equal((778, 155, "JPEG"), (result.Width, result.Height, format.Name));
        Assert.Same(shrunk, ImageHelper.ResizeMessageImage(shrunk));
    }

    [Fact]
    public void TaskStatus_EachChangeIsAnnounced()
    {
        var task = new LocalTaskContact();
        var seen = new List<Runner.Core.Statuses.TaskStatus>();
        task.StatusChanged += (_, status) => seen.Add(status);

        task.SetWaitingStatus();
        task.SetRunningStatus();
        task.SetFailedStatus();

        Assert.Equal([Runner.Core.Statuses.TaskStatus.Waiting, Runner.Core.Statuses.TaskStatus.Running, Runner.Core.Statuses.TaskStatus.Failed], seen);
        Assert.Equal(Runner.Core.Statuses.TaskStatus.Failed, task.Status);
    }

    private static int WhitePixels(Image<Rgba32> image)
    {
        int count = 0;
        image.ProcessPixelRows(rows =>
        {
            for (int y = 0; y < rows.Height; y++)
                foreach (var pixel in rows.GetRowSpan(y))
                    if (pixel is { R: > 240, G: > 240, B: > 240 })
                        count++;
        });
        return count;
    }
}
