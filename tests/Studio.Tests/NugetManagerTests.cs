using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CodeContractor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using Studio.Views.ProjectScreen.Tools.DependencyManager;
using VALVINOR.Core.Base;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Studio.Tests;

public class NugetManagerTests
{
    /// <summary>
    /// A local folder feed: Tiny.Core 1.0.0 (its licence must be accepted) and Tiny.Text 1.0.0 and 1.1.0 (which adds
    /// Wave), which depend on it; each holds one small assembly compiled here, all of assembly version 0.0.0.0.
    /// </summary>
    private static string CreateFeed()
    {
        var feed = Directory.CreateTempSubdirectory("nuget-feed-").FullName;
        var core = Compile("Tiny.Core", "namespace Tiny.Core { public static class Words { public static string Hello => \"hello\"; } }");
        WritePackage(feed, "Tiny.Core", "1.0.0", core, "<requireLicenseAcceptance>true</requireLicenseAcceptance><licenseUrl>https://example.org/license</licenseUrl>");
        foreach (var version in new[] { "1.0.0", "1.1.0" })
        {
            var wave = version == "1.1.0" ? "public static string Wave(string name) => Greet(name) + \"!\"; " : "";
            var text = Compile("Tiny.Text", "namespace Tiny.Text { public static class Greeter { public static string Greet(string name) => Tiny.Core.Words.Hello + \" \" + name; " + wave + "} }",
                MetadataReference.CreateFromImage(core));
            WritePackage(feed, "Tiny.Text", version, text,
                "<dependencies><group targetFramework=\"net8.0\"><dependency id=\"Tiny.Core\" version=\"1.0.0\" /></group></dependencies>");
        }

        return feed;
    }

    private static byte[] Compile(string name, string code, params MetadataReference[] references)
    {
        var runtime = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Where(p => Path.GetFileName(p) is "System.Runtime.dll" or "System.Private.CoreLib.dll")
            .Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(code) }, runtime.Concat(references),
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        using var stream = new MemoryStream();
        Assert.True(compilation.Emit(stream).Success);
        return stream.ToArray();
    }

    private static void WritePackage(string feed, string id, string version, byte[] assembly, string metadata)
    {
        using var zip = ZipFile.Open(Path.Combine(feed, $"{id}.{version}.nupkg"), ZipArchiveMode.Create);
        using (var nuspec = new StreamWriter(zip.CreateEntry(id + ".nuspec").Open()))
        {
            nuspec.Write($"<?xml version=\"1.0\"?><package xmlns=\"http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd\"><metadata>" +
                         $"<id>{id}</id><version>{version}</version><authors>tests</authors><description>{id} for the tests</description>{metadata}</metadata></package>");
        }

        using var dll = zip.CreateEntry($"lib/net8.0/{id}.dll").Open();
        dll.Write(assembly);
    }

    private static RobotizationProject CreateProject()
    {
        var project = new RobotizationProject { Name = "packaged", Directory = Directory.CreateTempSubdirectory("nuget-project-").FullName };
        project.Save();
        return project;
    }

    /// <summary>The manager on the project, its interactions answered as the window does; the errors it shows are collected.</summary>
    private static NugetManagerViewModel CreateManager(RobotizationProject project, List<string> errors, List<NugetLicenseConfirmModel>? licenses = null)
    {
        var manager = new NugetManagerViewModel();
        manager.SetRobotizationProject(project);
        manager.ShowErrorInteraction.RegisterHandler(context =>
        {
            errors.Add(context.Input.Message);
            context.SetOutput(Unit.Default);
        });
        manager.SelectVersionInteraction.RegisterHandler(context =>
        {
            manager.SelectedVersion = manager.Versions.FirstOrDefault(v => v.Version.OriginalVersion == context.Input) ?? manager.Versions.First();
            context.SetOutput(manager.SelectedVersion.Version.OriginalVersion!);
        });
        manager.ConfirmLicensesInteraction.RegisterHandler(context =>
        {
            licenses?.AddRange(context.Input);
            context.SetOutput(licenses != null);
        });
        return manager;
    }

    private static async Task SelectAsync(NugetManagerViewModel manager, string id, string? version = null)
    {
        manager.SelectedNugetModel = manager.NugetManagerModels.Single(m => m.Metadata.Identity.Id == id);
        for (var i = 0; i < 100 && (manager.SelectedVersion is null || manager.Title != id); i++)
        {
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }

        if (version != null)
        {
            manager.SelectedVersion = manager.Versions.Single(v => v.Version.OriginalVersion == version);
            for (var i = 0; i < 100 && manager.CurrentVersion != version; i++)
            {
                await Task.Delay(20);
                Dispatcher.UIThread.RunJobs();
            }
        }
    }

    /// <summary>Compiles code and holds its object in the box; the weak reference to its assembly.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference Evaluate(string code, string className, StrongBox<object?> script)
    {
        script.Value = new CSExpressionExecutor().EvaluateCode(code, className);
        return new WeakReference(script.Value.GetType().Assembly);
    }

    /// <summary>Collects until the script's assembly, which nothing holds any more, is unloaded with its context.</summary>
    private static void Collect(WeakReference script)
    {
        for (var i = 0; i < 100 && script.IsAlive; i++)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        Assert.False(script.IsAlive);
    }

    [AvaloniaFact]
    public async Task Search_install_with_its_dependency_update_and_remove_a_package_the_scripts_then_use()
    {
        ApplicationSettings.Default.NugetFeed = CreateFeed();
        var project = CreateProject();
        var errors = new List<string>();
        var licenses = new List<NugetLicenseConfirmModel>();
        var manager = CreateManager(project, errors, licenses);

        // The search runs once the text rests (so no later search of the text comes between the steps below).
        var searched = manager.SelectSearch.Take(1).ToTask();
        manager.Search = "Tiny.Text";
        await searched;
        Assert.Equal("Tiny.Text", Assert.Single(manager.NugetManagerModels).Title);
        await SelectAsync(manager, "Tiny.Text", "1.0.0");
        Assert.Equal(new[] { "1.1.0", "1.0.0" }, manager.Versions.Select(v => v.Version.OriginalVersion));
        var dependency = Assert.Single(Assert.Single(manager.PackageDependencies).Dependencies);
        Assert.Equal("Tiny.Core (>= 1.0.0)", dependency.Id + " " + dependency.VersionRange!.PrettyPrint());
        Assert.True(manager.CanInstallPackage);

        // A script compiled before the install, held until the update (below).
        var earlier = new StrongBox<object?>();
        var earlierAssembly = Evaluate("public class B { }", "B", earlier);

        // The dependency's licence is asked for; both packages land in the project's folder, the project records the one asked for.
        await manager.DownloadPackage.Execute();
        Assert.Equal("Tiny.Core", Assert.Single(licenses).PackageId);
        var packages = Path.Combine(project.Directory, ProjectPackages.Folder);
        Assert.True(File.Exists(Path.Combine(packages, "Tiny.Text.1.0.0", "Tiny.Text.dll")));
        Assert.True(File.Exists(Path.Combine(packages, "Tiny.Core.1.0.0", "Tiny.Core.dll")));
        Assert.Equal("1.0.0", RobotizationProject.Load(project.FilePath).NugetPackages["Tiny.Text"]);
        Assert.True(manager.NugetManagerModels.Single().IsInstalled);
        // A script's code compiles against the package and runs.
        var code = "public class C { public override string ToString() => Tiny.Text.Greeter.Greet(\"world\"); }";
        Assert.Equal("hello world", new CSExpressionExecutor().EvaluateCode(code, "C").ToString());
        // Once the GC has unloaded the scripts, the runtime puts the next assembly it loads into a freed slot of
        // AppDomain.GetAssemblies(): the update then stands ahead of the version loaded before it.
        earlier.Value = null;
        Collect(earlierAssembly);

        await SelectAsync(manager, "Tiny.Text", "1.1.0");
        Assert.True(manager.CanUpdatePackage);
        await manager.DownloadPackage.Execute();
        Assert.Equal("1.1.0", RobotizationProject.Load(project.FilePath).NugetPackages["Tiny.Text"]);
        Assert.Equal(new[] { "Tiny.Core.1.0.0", "Tiny.Text.1.1.0" }, Directory.GetDirectories(packages).Select(Path.GetFileName).Order());
        // A step runs against the updated package, in the same session: its new member.
        var run = Run(Script(Step<WriteLog>(("Text", "=Tiny.Text.Greeter.Wave(\"world\")"))));
        Assert.Empty(run.Errors.Select(e => e.Exception.Message));
        Assert.Equal(["hello world!"], run.Log);

        await manager.SelectInstalled.Execute();
        await SelectAsync(manager, "Tiny.Text");
        await manager.RemovePackage.Execute();
        Assert.Empty(RobotizationProject.Load(project.FilePath).NugetPackages);
        Assert.Empty(Directory.GetDirectories(packages));
        Assert.Empty(manager.NugetManagerModels);
        Assert.Empty(errors);
    }

    [AvaloniaFact]
    public async Task A_search_that_finds_nothing_and_a_feed_out_of_reach_say_so()
    {
        var errors = new List<string>();
        ApplicationSettings.Default.NugetFeed = CreateFeed();
        var manager = CreateManager(CreateProject(), errors);
        var searched = manager.SelectSearch.Take(1).ToTask();
        manager.Search = "nothing-like-this";
        await searched;
        Assert.Equal("No package matches \"nothing-like-this\".", Assert.Single(errors));
        Assert.False(manager.CanRetrySearch);

        // A port nobody listens on.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ApplicationSettings.Default.NugetFeed = $"http://127.0.0.1:{port}/v3/index.json";
        manager = CreateManager(CreateProject(), errors);
        await manager.SelectSearch.Execute();
        Assert.StartsWith($"The feed http://127.0.0.1:{port}/v3/index.json can't be reached", errors.Last());
        Assert.True(manager.CanRetrySearch);
    }

    [AvaloniaFact]
    public async Task A_project_opened_without_its_packages_offers_to_restore_them()
    {
        ApplicationSettings.Default.NugetFeed = CreateFeed();
        var project = CreateProject();
        project.NugetPackages["Tiny.Text"] = "1.0.0";
        project.Files.Add("main.evvivio");
        project.Save();
        var window = StudioStart.CreateMainWindow();
        window.Show();
        await ((MainViewModel)window.DataContext!).OpenProjectScreen(project.FilePath);
        Dispatcher.UIThread.RunJobs();

        var restore = Assert.Single(window.OwnedWindows.OfType<RestorePackageView>());
        await restore.ViewModel!.LoadCommand.Execute();
        var packages = Path.Combine(project.Directory, ProjectPackages.Folder);
        Assert.True(File.Exists(Path.Combine(packages, "Tiny.Text.1.0.0", "Tiny.Text.dll")));
        Assert.True(File.Exists(Path.Combine(packages, "Tiny.Core.1.0.0", "Tiny.Core.dll")));
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(window.OwnedWindows);
        Assert.False(new ProjectPackages(project).HasMissing);
        window.Close();
    }
}
