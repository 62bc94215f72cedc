using DesktopLinux.Tests;
using VALVINOR.Logic.Savers;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace DesktopActivities.Tests;

[Collection(AtSpiCollection.Name)]
public class ReadmeExampleTests
{
    [Fact]
    public void TheReadmeExampleScriptReadsTheLabel()
    {
        EnsureCatalogue();
        // Read with the desktop pack in the catalogue, so each of its property types is a known type of the file.
        var script = new FileSaver(Path.Combine(AppContext.BaseDirectory, "desktop-label.evvivio")).ReadScript(out var error);
        Assert.Null(error);

        var result = Run(script!);

        Assert.Empty(result.Errors);
        Assert.Equal(["label: Hello label"], result.Log);
    }
}
