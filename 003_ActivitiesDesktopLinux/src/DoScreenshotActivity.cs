/*
 * Captures the screen area covered by the located element into Result and, when ImagePath is set,
 * also writes it to a file. The picture is serialized into a memory stream, decoded by ImageSharp
 * and re-encoded in the format picked from the path's extension. File system and screen services
 * come from the constructor or, when null, from the Splat locator on first use.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Activities.Desktop.Linux.Properties;
using VALVINOR.Core.Attributes;
using VALVINOR.Extensions;
using Images.Core;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using Splat;
using Resources = Activities.Desktop.Linux.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizableScreenName(nameof(Resources.DoScreenshot_ScreenName), typeof(Resources))]
[LocalizableDescription(nameof(Resources.DoScreenshot_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.DoScreenshot_Option0), nameof(Resources.DoScreenshot_Option1))]
[PathIndex(50, 150)]
public class DoScreenshotActivity : LinuxDesktopBaseActivity
{
    [LocalizableScreenName(nameof(Resources.DoScreenshot_ImagePath_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.DoScreenshot_ImagePath_Description), typeof(Resources))]
    [IsFilePathChooser(true)]
    public string ImagePath { get; set; } = String.Empty;

    /// <summary>
    /// Both service fields are left out of serialization. The FileSystem and Screen properties fill
    /// them lazily with ??= and keep the resolved instance for later calls.
    /// </summary>
    [IgnoreDataMember]
    private IFileSystem _fileSystem;

    [IgnoreDataMember]
    private IVirtualScreen _screen;

    public DoScreenshotActivity() : this(null, null)
    { }

    public DoScreenshotActivity(IFileSystem fileSystem, IVirtualScreen screen)
    {
        _fileSystem = fileSystem;
        _screen = screen;
    }

    [LocalizableScreenName(nameof(Resources.DoScreenshot_Result_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.DoScreenshot_Result_Description), typeof(Resources))]
    [IsOut(true, false)]
    public Picture Result { get; set; }

    private IFileSystem FileSystem => _fileSystem ??= Locator.Current.GetRequiredService<IFileSystem>();

    private IVirtualScreen Screen => _screen ??= Locator.Current.GetRequiredService<IVirtualScreen>();

    protected override async Task ExecuteAsync()
    {
        ThrowIfElementIsNull();
        var rectangle = Element.GetRectangle();
        // Result is set before the path check, so the capture is available as output even when
        // nothing is saved.
        Result = Screen.GetScreenshot(rectangle);

        // A blank or whitespace-only path means capture only, and the method returns without
        // touching the file system.
        if (String.IsNullOrWhiteSpace(ImagePath))
        {
            return;
        }

        // For "shots/a.png" this yields "shots", which is created if missing. A bare "a.png"
        // yields an empty name, and no directory is created.
        var directoryNameFromFilePath = FileSystem.Path.GetDirectoryName(ImagePath);

        if (!String.IsNullOrEmpty(directoryNameFromFilePath))
        {
            FileSystem.Directory.CreateDirectory(directoryNameFromFilePath);
        }

        using var memoryStream = new MemoryStream();
        Result.Save(memoryStream);
        // Save leaves the stream positioned at its end; rewinding lets ImageSharp read the image
        // from the first byte.
        memoryStream.Position = 0;
        using var image = await SixLabors.ImageSharp.Image.LoadAsync(memoryStream).ConfigureAwait(false);
        // DetectEncoder picks the encoder from ImagePath's extension, so the saved format follows
        // the file name rather than the format Result.Save wrote.
        await image.SaveAsync(ImagePath, image.DetectEncoder(ImagePath)).ConfigureAwait(false);
    }

    public override string GetRepresentation(int? optionID)
    {
        return optionID switch
        {
            0 => Resources.DoScreenshot_Representation_Option0,
            1 => Resources.DoScreenshot_Representation_Option1,
            _ => String.Empty
        };
    }
}
