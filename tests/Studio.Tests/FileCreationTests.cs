using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using ReactiveUI;
using System.Reactive.Threading.Tasks;
using Studio.Views.Creation;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.Creation;
using Studio.ViewModels.ProjectScreen;
using Xunit;

namespace Studio.Tests;

public class FileCreationTests
{
    private static readonly string Folder = Directory.CreateTempSubdirectory("studio-new-").FullName;

    private static FileCreationHostViewModel NewHost() =>
        new(new ScriptTemplateManager(new System.IO.Abstractions.FileSystem()), new ProjectTemplateManager(), new ApplicationSettings());

    /// <summary>Create: emits the file it made, or nothing when it made none.</summary>
    private static async Task<string?> Create(FileCreationPageViewModel page) =>
        (await page.CreateCommand.Execute().ToList()).SingleOrDefault();

    private static async Task<T> WaitFor<T>(Func<T?> find) where T : class
    {
        for (int i = 0; i < 100; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (find() is { } found)
            {
                return found;
            }

            await Task.Delay(20);
        }

        throw new TimeoutException();
    }

    [AvaloniaFact]
    public async Task New_project_from_the_welcome_screen_creates_the_folder_and_opens_its_project_file()
    {
        var welcome = ((MainViewModel)StudioStart.CreateMainWindow().DataContext!).WelcomeScreenViewModel;
        string folder = Path.Combine(Folder, "projects");
        welcome.ShowFileCreationDialogInteraction.RegisterHandler(async context =>
        {
            var page = Assert.IsType<ProjectCreationPageViewModel>(context.Input.Router.GetCurrentViewModel());
            var tab = Assert.IsType<NewProjectCreationTabViewModel>(page.SelectedTab);
            Assert.Equal("Empty project", tab.SelectedProjectTemplate!.Model.Name);
            tab.ProjectName = "Demo";
            tab.DirectoryPath = folder;
            context.SetOutput(await Create(page) is not null);
        });

        await welcome.CreateNewProjectCommand.Execute();

        string projectFile = Path.Combine(folder, "Demo", "Demo.evdador");
        Assert.Equal(new[] { "Demo.evdador", "main.evvivio" }, Directory.GetFiles(Path.Combine(folder, "Demo")).Select(Path.GetFileName).Order());
        Assert.Equal(projectFile, ApplicationSettings.Default.RecentFiles[0]);
        var screen = Assert.IsType<ProjectScreenViewModel>(welcome.HostScreen.Router.GetCurrentViewModel());
        Assert.Equal("Demo", screen.ProjectTree!.Name);
        Assert.Equal(new[] { "main.evvivio" }, screen.ProjectTree.Files.Select(f => f.Title));
        Assert.Equal(Path.Combine(folder, "Demo", "main.evvivio"), screen.ActiveDocument!.Path);
        // The recent list is shared with the other tests.
        ApplicationSettings.Default.RecentFiles.Clear();
        ApplicationSettings.Default.Save();
    }

    [AvaloniaFact]
    public async Task New_script_from_the_project_screen_joins_the_open_project()
    {
        var window = StudioStart.CreateMainWindow();
        window.Show();
        var main = (MainViewModel)window.DataContext!;
        var templates = new ProjectTemplateManager();
        string projectFile = templates.CreateProject(templates.GetTemplates()[0], Path.Combine(Folder, "Joined"), "Joined");
        await main.OpenProjectScreen(projectFile);
        var screen = (ProjectScreenViewModel)main.Router.GetCurrentViewModel()!;
        // Ctrl+N on the project screen: the wizard opens over the Welcome screen, from its intro page.
        var run = main.CreateNew.Execute().ToTask();
        var dialog = await WaitFor(() => window.OwnedWindows.OfType<FileCreationHostWindow>().SingleOrDefault());
        var host = dialog.ViewModel!;
        await ((CreationIntroPageViewModel)host.Router.GetCurrentViewModel()!).NavigateToScriptPageCommand.Execute();
        var page = (ScriptCreationPageViewModel)host.Router.GetCurrentViewModel()!;
        var tab = (NewScriptCreationTabViewModel)page.SelectedTab!;
        Assert.True(tab.AddScriptToProject);
        Assert.True(host.IsDirectoryPathReadOnly);
        Assert.Equal(Path.Combine(Folder, "Joined"), tab.ScriptDirectoryPath);
        tab.ScriptName = "second";
        await page.CreateCommand.Execute();
        await run;

        Assert.False(dialog.IsVisible);
        Assert.Same(screen, main.Router.GetCurrentViewModel());
        Assert.Equal(new[] { "main.evvivio", "second.evvivio" }, screen.ProjectTree!.Files.Select(f => f.Title));
        Assert.True(screen.ProjectTree.IsChanged);
        Assert.Equal(Path.Combine(Folder, "Joined", "second.evvivio"), screen.ActiveDocument!.Path);
    }

    [AvaloniaFact]
    public async Task New_script_through_the_intro_page_is_written_from_its_template()
    {
        var host = NewHost().StartAtIntro();
        await ((CreationIntroPageViewModel)host.Router.GetCurrentViewModel()!).NavigateToScriptPageCommand.Execute();
        var page = Assert.IsType<ScriptCreationPageViewModel>(host.Router.GetCurrentViewModel());
        var tab = Assert.IsType<NewScriptCreationTabViewModel>(page.SelectedTab);
        Assert.False(tab.CanAddScriptToProject);
        tab.ScriptName = "invoice";
        tab.ScriptDirectoryPath = Path.Combine(Folder, "scripts");

        string path = Path.Combine(Folder, "scripts", "invoice.evvivio");
        Assert.Equal(path, await Create(page));
        Assert.Equal(path, host.CreatedFilePath);
        Assert.Equal(File.ReadAllText(tab.SelectedScriptTemplate!.Path), File.ReadAllText(path));
    }

    [AvaloniaFact]
    public async Task An_existing_project_folder_is_told_and_left_and_an_existing_script_is_replaced_only_on_yes()
    {
        var projectPage = (ProjectCreationPageViewModel)NewHost().StartAtProjectPage().Router.GetCurrentViewModel()!;
        var projectTab = (NewProjectCreationTabViewModel)projectPage.SelectedTab!;
        Directory.CreateDirectory(Path.Combine(Folder, "Taken"));
        projectTab.ProjectName = "Taken";
        projectTab.DirectoryPath = Folder;
        string? told = null;
        projectPage.NotifyDirectoryExistsInteraction.RegisterHandler(context => { told = context.Input; context.SetOutput(Unit.Default); });

        Assert.Null(await Create(projectPage));
        Assert.Equal(Path.Combine(Folder, "Taken"), told);
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Folder, "Taken")));

        var scriptPage = (ScriptCreationPageViewModel)NewHost().StartAtScriptPage().Router.GetCurrentViewModel()!;
        var scriptTab = (NewScriptCreationTabViewModel)scriptPage.SelectedTab!;
        string path = Path.Combine(Folder, "old.evvivio");
        File.WriteAllText(path, "old");
        scriptTab.ScriptName = "old.evvivio";
        scriptTab.ScriptDirectoryPath = Folder;
        bool answer = false;
        scriptPage.ConfirmOverwriteInteraction.RegisterHandler(context => context.SetOutput(answer));

        Assert.Null(await Create(scriptPage));
        Assert.Equal("old", File.ReadAllText(path));
        answer = true;
        Assert.Equal(path, await Create(scriptPage));
        Assert.NotEqual("old", File.ReadAllText(path));
    }

    [AvaloniaFact]
    public async Task An_empty_or_disallowed_name_is_refused()
    {
        var page = (ScriptCreationPageViewModel)NewHost().StartAtScriptPage().Router.GetCurrentViewModel()!;
        var tab = (NewScriptCreationTabViewModel)page.SelectedTab!;
        tab.ScriptDirectoryPath = Folder;
        foreach (var name in new[] { "", "  ", "a/b", ".." })
        {
            tab.ScriptName = name;
            Assert.False(await page.CreateCommand.CanExecute.FirstAsync(), name);
        }

        tab.ScriptName = "ok";
        Assert.True(await page.CreateCommand.CanExecute.FirstAsync());
    }
}
