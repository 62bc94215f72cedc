using VALVINOR.Core;
using VALVINOR.Logic;
using Xunit;

namespace Activities.Tests;

/// <summary>The packs as the engine's catalogue loads them: every text key resolves and every icon is there.</summary>
public class CatalogueTests
{
    [Fact]
    public void Every_pack_activity_loads_with_its_texts_and_icon()
    {
        ScriptRun.Run();
        var packs = ActivityManager.List.Where(a => a.FullName.StartsWith("Activities.")).ToList();

        Assert.Equal((11, 7, 5), (packs.Count(a => a.FullName.StartsWith("Activities.Files.")),
            packs.Count(a => a.FullName.StartsWith("Activities.FTP.")), packs.Count(a => a.FullName.StartsWith("Activities.Email."))));
        foreach (var activity in packs)
        {
            var step = (ExecutableStep)StepFactory.Create(activity.GetType());
            var texts = new[] { activity.ScreenName, activity.Description, activity.ActivityPath }
                .Concat(activity.OptionList).Concat(activity.OptionsDescriptions)
                .Concat(step.Properties.SelectMany(p => new[] { p.ScreenName, p.Description }));
            // A key missing from the resources comes back as the key itself (Type_Member_ScreenName).
            Assert.All(texts, text => Assert.False(string.IsNullOrEmpty(text) || text.Contains('_'), activity.FullName + ": " + text));
            Assert.NotEmpty(activity.ImageData);
        }
    }
}
