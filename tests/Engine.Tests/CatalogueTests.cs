using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using Xunit;

namespace Engine.Tests;

/// <summary>
/// The activity catalogue: ActivityManager.Reload with the assembly loader the host registers.
/// </summary>
public class CatalogueTests
{
    private static readonly object s_lock = new();

    private static void Reload()
    {
        lock (s_lock)
        {
            // The loader is registered once, under RunHelpers' lock: a second registration could
            // write the shared locator while another test's run reads it.
            RunHelpers.EnsureCatalogue();
            ActivityManager.Reload(true);
        }
    }

    [Fact]
    public void Reload_lists_the_built_in_activities_with_names_paths_and_icons()
    {
        Reload();

        foreach (var type in new[] { typeof(If), typeof(Assign), typeof(LoopFor), typeof(TryCatch), typeof(Sleep), typeof(WriteLog) })
        {
            var activity = ActivityManager.List.Single(a => a.GetType() == type);
            Assert.False(string.IsNullOrWhiteSpace(activity.ScreenName));
            Assert.False(string.IsNullOrWhiteSpace(activity.ActivityPath));
            Assert.NotEmpty(activity.PathIndex);
            Assert.NotEmpty(activity.ImageData!);
        }

        var loopFor = ActivityManager.List.OfType<LoopFor>().Single();
        Assert.Equal("Loop for", loopFor.ScreenName);
        Assert.Equal("Base/Loops", loopFor.ActivityPath);
        Assert.Equal(new[] { 10, 50, 10 }, loopFor.PathIndex);
        Assert.Equal(VALVINOR.Enums.ImageKind.Bitmap, ActivityManager.List.OfType<IfTrue>().Single().ImageKind);
        Assert.Equal(2, ActivityManager.List.OfType<Sleep>().Single().OptionList.Count);
        // Every concrete built-in activity is constructed; one whose attributes fail would be skipped silently.
        var engine = typeof(Activity).Assembly;
        Assert.Equal(engine.GetTypes().Count(t => !t.IsAbstract && t.IsSubclassOf(typeof(Activity))),
            ActivityManager.List.Count(a => a.GetType().Assembly == engine));
        Assert.Contains(typeof(int), ActivityManager.Types);
    }

    [Fact]
    public void Properties_carry_the_flags_of_their_attributes()
    {
        var loopFor = new LoopFor().Properties;
        Assert.Equal(new[] { "From", "To", "Index" }, loopFor.Select(p => p.Name));
        var index = loopFor.Single(p => p.Name == nameof(LoopFor.Index));
        Assert.True(index.IsRequired);
        Assert.True(index.IsOut);
        Assert.True(index.OnlyForChild);
        var from = loopFor.Single(p => p.Name == nameof(LoopFor.From));
        Assert.True(from.IsIn);
        Assert.Empty(from.Options);
        Assert.Equal("From", from.ScreenName);

        var to = new Assign().Properties.Single(p => p.Name == nameof(Assign.To));
        Assert.True(to.IsOut);
        Assert.False(to.OnlyForChild);
        Assert.False(to.IsRequired);
        Assert.True(to.IsDynamicType);
        Assert.Equal(nameof(Assign.Value), to.DynamicTypeSource);

        var throwText = new ThrowException().Properties.Single(p => p.Name == nameof(ThrowException.Text));
        Assert.Equal(new[] { 0 }, throwText.Options);
    }

    [Fact]
    public void An_activities_dll_beside_the_engine_adds_its_activities()
    {
        const string source = """
            using VALVINOR.Core;
            using VALVINOR.Core.Attributes;
            namespace Activities.CatalogueProbe;
            [ScreenName("Probe activity")]
            public class ProbeActivity : Activity
            {
                [IsOut] public int Result { get; set; }
                public override void Execute(int? optionID) => Result = 42;
            }
            """;
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!)
            .Split(Path.PathSeparator)
            .Append(typeof(Activity).Assembly.Location)
            .Select(path => MetadataReference.CreateFromFile(path));
        var compilation = CSharpCompilation.Create("Activities.CatalogueProbe",
            new[] { CSharpSyntaxTree.ParseText(source) }, references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var engineDirectory = Path.GetDirectoryName(typeof(Activity).Assembly.Location)!;
        var dll = Path.Combine(engineDirectory, "Activities.CatalogueProbe.dll");
        // Unlinked first, so a copy some other reload has mapped is never overwritten in place.
        File.Delete(dll);
        try
        {
            var emit = compilation.Emit(dll);
            Assert.True(emit.Success, string.Join("\n", emit.Diagnostics));

            Reload();

            var probe = ActivityManager.List.Single(a => a.FullName == "Activities.CatalogueProbe.ProbeActivity");
            Assert.Equal("Probe activity", probe.ScreenName);
            Assert.True(probe.Properties.Single().IsOut);
        }
        finally
        {
            File.Delete(dll);
        }
    }
}
