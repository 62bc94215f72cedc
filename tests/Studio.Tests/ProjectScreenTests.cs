using System.Reactive;
using System.Windows.Input;
using System.Reactive.Linq;
using ReactiveUI;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Studio.Controls;
using Studio.Interactions;
using Studio.Project;
using Studio.Project.Helpers;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.WelcomeScreen;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using Xunit;

namespace Studio.Tests;

public class ProjectScreenTests
{
    private static readonly string Samples = Path.Combine(AppContext.BaseDirectory, "../../../../../examples/ValvRun/samples");

    /// <summary>A folder holding a copy of the example's main.evvivio and double.evvivio.</summary>
    private static string CopySamples()
    {
        var folder = Directory.CreateTempSubdirectory("studio-project-").FullName;
        foreach (var name in new[] { "main.evvivio", "double.evvivio" })
        {
            File.Copy(Path.Combine(Samples, name), Path.Combine(folder, name));
        }

        return folder;
    }

    internal static async Task<(Window window, MainViewModel main, ProjectScreenViewModel screen)> OpenAsync(string path)
    {
        var window = StudioStart.CreateMainWindow();
        window.Show();
        var main = (MainViewModel)window.DataContext!;
        await main.WelcomeScreenViewModel.Open(path);
        Assert.Equal(Path.GetFullPath(path), ApplicationSettings.Default.RecentFiles[0]);
        // The other tests start from an empty recent list.
        ApplicationSettings.Default.RecentFiles.Clear();
        ApplicationSettings.Default.Save();
        Dispatcher.UIThread.RunJobs();
        return (window, main, Assert.IsType<ProjectScreenViewModel>(main.Router.GetCurrentViewModel()));
    }

    private static List<string> StepIds(AbstractStep root) => root.Childs.Select(s => s.Id).ToList();

    [AvaloniaFact]
    public async Task Opened_script_shows_as_a_tree_and_an_edit_saves_round_trip()
    {
        var path = Path.Combine(CopySamples(), "main.evvivio");
        var (window, main, screen) = await OpenAsync(path);

        // The document shows the script's steps, nested as in the file, in the tree view of the dock's document.
        var document = screen.ActiveDocument!;
        var tree = window.GetVisualDescendants().OfType<ScriptTreeView>().Single();
        Assert.Same(document.Script.RootStep.Childs, tree.ItemsSource);
        Assert.Equal(4, document.Script.RootStep.Childs.Count);
        Assert.NotEmpty(document.Script.RootStep.Childs[0].Childs);
        Assert.Equal("main.evvivio", Assert.Single(screen.ProjectTree!.Files).Title);
        Assert.True(main.CanSave);

        var before = StepIds(document.Script.RootStep);
        document.SelectedStep = document.Script.RootStep.Childs[1];
        await document.MoveSelectedStepUp.Execute();
        Assert.Equal("main*", document.Title);

        await main.Save.Execute();
        Assert.False(document.IsChanged);
        var saved = new FileSaver(path).ReadScript(out _)!;
        Assert.Equal(new[] { before[1], before[0], before[2], before[3] }, StepIds(saved.RootStep));
        // The loop's nested step came back under it.
        Assert.NotEmpty(saved.RootStep.Childs[1].Childs);
        window.Close();
    }

    [AvaloniaFact]
    public async Task With_autosave_on_a_changed_script_is_saved_after_the_interval()
    {
        var path = Path.Combine(CopySamples(), "main.evvivio");
        var (window, _, screen) = await OpenAsync(path);
        var document = screen.ActiveDocument!;
        document.SelectedStep = document.Script.RootStep.Childs[3];
        await document.DeleteSelectedStep.Execute();
        ApplicationSettings.Default.EnableAutoSave = true;
        ApplicationSettings.Default.AutoSaveIntervalSeconds = 2;
        try
        {
            var until = DateTime.Now.AddSeconds(20);
            while (document.IsChanged && DateTime.Now < until)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(50);
            }
        }
        finally
        {
            ApplicationSettings.Default.EnableAutoSave = false;
        }

        Assert.False(document.IsChanged);
        Assert.Equal(3, new FileSaver(path).ReadScript(out _)!.RootStep.Childs.Count);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Script_tree_copies_pastes_deletes_and_keeps_steps_in_place()
    {
        var (window, _, screen) = await OpenAsync(Path.Combine(CopySamples(), "main.evvivio"));
        var document = screen.ActiveDocument!;
        var root = document.Script.RootStep;
        var loop = root.Childs[0];

        // The first step can't move up, the last not down; nothing selected, nothing to delete.
        Assert.False(((ICommand)document.DeleteSelectedStep).CanExecute(null));
        document.SelectedStep = loop;
        Assert.False(((ICommand)document.MoveSelectedStepUp).CanExecute(null));
        document.SelectedStep = root.Childs[3];
        Assert.False(((ICommand)document.MoveSelectedStepDown).CanExecute(null));

        // A copy of the loop, with its nested step and new ids, goes after the selected step.
        document.SelectedStep = loop;
        await document.CopySelectedStep.Execute();
        document.SelectedStep = root.Childs[2];
        await document.PasteStep.Execute();
        var copy = root.Childs[3];
        Assert.Same(copy, document.SelectedStep);
        Assert.NotEqual(loop.Id, copy.Id);
        Assert.Equal(loop.Childs.Count, copy.Childs.Count);
        Assert.NotEqual(loop.Childs[0].Id, copy.Childs[0].Id);
        Assert.Same(root, copy.Parent);

        await document.DeleteSelectedStep.Execute();
        Assert.Equal(4, root.Childs.Count);
        Assert.DoesNotContain(copy, root.Childs);
        Assert.True(document.IsChanged);
        using var discard = MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(c => c.SetOutput(false));
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_copied_step_pastes_into_another_script_through_the_clipboard()
    {
        var folder = CopySamples();
        var (window, _, screen) = await OpenAsync(Path.Combine(folder, "main.evvivio"));
        var main = screen.ActiveDocument!;
        var log = main.SelectedStep = main.Script.RootStep.Childs[1];
        await main.CopySelectedStep.Execute();
        // The clipboard holds the step as text, the form the shared buffer hands to another Studio.
        Assert.Single(Assert.IsType<List<string>>(await SystemInteractions.GetClipboardData.Handle(Studio.Project.Helpers.DataFormats.CopyStepFormat)));

        var other = screen.OpenScript(Path.Combine(folder, "double.evvivio"));
        other.SelectedStep = other.Script.RootStep.Childs[0];
        await other.PasteStep.Execute();
        other.Save();
        var pasted = new FileSaver(other.Path!).ReadScript(out _)!.RootStep.Childs[1];
        static string? Text(AbstractStep step) => step.PropertyValues.Single(v => v.PropertyName == "Text").Expression;
        Assert.NotEqual(log.Id, pasted.Id);
        Assert.Equal(Text(log), Text(pasted));
        using var discard = MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(c => c.SetOutput(false));
        window.Close();
    }

    [AvaloniaFact]
    public async Task Closing_with_changes_asks_and_saves_drops_or_cancels()
    {
        var path = Path.Combine(CopySamples(), "main.evvivio");
        var original = File.ReadAllText(path);
        var (window, _, screen) = await OpenAsync(path);

        bool? answer = null;
        var asked = 0;
        using var handler = MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(context =>
        {
            asked++;
            context.SetOutput(answer);
        });

        // A script opened and not edited (nor its new project) has no changes: no question.
        Assert.True(await screen.SaveOrDiscardChanges.Execute());
        Assert.Equal(0, asked);

        var document = screen.ActiveDocument!;
        document.SelectedStep = document.Script.RootStep.Childs[3];
        await document.DeleteSelectedStep.Execute();

        // Cancel: the main window stays open and nothing is written.
        window.Close();
        Assert.True(window.IsVisible);
        Assert.Equal(1, asked);
        Assert.Equal(original, File.ReadAllText(path));

        // No: the changes are dropped.
        answer = false;
        Assert.True(await screen.SaveOrDiscardChanges.Execute());
        Assert.Equal(original, File.ReadAllText(path));

        // Yes: the changes are saved.
        answer = true;
        Assert.True(await screen.SaveOrDiscardChanges.Execute());
        Assert.Equal(3, new FileSaver(path).ReadScript(out _)!.RootStep.Childs.Count);
        Assert.False(screen.HasChanges);
        window.Close();
        Assert.False(window.IsVisible);
    }

    private static async Task WaitUntil(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }

        Assert.True(done());
    }

    [AvaloniaFact]
    public async Task Esc_on_the_project_screen_asks_and_stays_on_cancel_or_saves_and_goes_back()
    {
        var path = Path.Combine(CopySamples(), "main.evvivio");
        var original = File.ReadAllText(path);
        var (window, main, screen) = await OpenAsync(path);
        var document = screen.ActiveDocument!;
        document.SelectedStep = document.Script.RootStep.Childs[3];
        await document.DeleteSelectedStep.Execute();
        bool? answer = null;
        var asked = 0;
        using var handler = MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(context =>
        {
            asked++;
            context.SetOutput(answer);
        });

        window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
        await WaitUntil(() => asked == 1);
        Dispatcher.UIThread.RunJobs();
        Assert.Same(screen, main.Router.GetCurrentViewModel());
        Assert.Equal(original, File.ReadAllText(path));

        answer = true;
        window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
        await WaitUntil(() => main.Router.GetCurrentViewModel() is WelcomeScreenViewModel);
        Assert.Equal(2, asked);
        Assert.Equal(3, new FileSaver(path).ReadScript(out _)!.RootStep.Childs.Count);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Ctrl_O_on_the_project_screen_asks_about_the_open_project_and_opens_the_chosen_file_in_its_place()
    {
        var folder = CopySamples();
        var path = Path.Combine(folder, "main.evvivio");
        var original = File.ReadAllText(path);
        var (window, main, screen) = await OpenAsync(path);
        var document = screen.ActiveDocument!;
        document.SelectedStep = document.Script.RootStep.Childs[3];
        await document.DeleteSelectedStep.Execute();
        var asked = 0;
        using var discard = MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(c => { asked++; c.SetOutput(false); });
        // The file dialog is the Welcome view's: its handler is registered as the view activates (after the view model
        // does); this one comes after it, before the dialog is asked for.
        var welcome = main.WelcomeScreenViewModel;
        var second = Path.Combine(folder, "double.evvivio");
        using var picked = welcome.Activator.Activated.Take(1).Subscribe(_ => Dispatcher.UIThread.Post(
            () => welcome.ShowSingleFileSelectionDialogInteraction.RegisterHandler(c => c.SetOutput(second)), DispatcherPriority.Send));

        window.KeyPress(Key.O, RawInputModifiers.Control, PhysicalKey.O, "o");
        await WaitUntil(() => (main.Router.GetCurrentViewModel() as ProjectScreenViewModel)?.ActiveDocument?.Path == second);
        Assert.Equal(1, asked);
        Assert.Equal(original, File.ReadAllText(path));
        // The old project is closed: under the new one lies the Welcome screen alone.
        Assert.Equal(2, main.Router.NavigationStack.Count);
        Assert.DoesNotContain(screen, main.Router.NavigationStack);
        ApplicationSettings.Default.RecentFiles.Clear();
        ApplicationSettings.Default.Save();
        window.Close();
    }

    [AvaloniaFact]
    public async Task Project_tree_adds_renames_sets_main_and_saves_the_project_file()
    {
        var folder = CopySamples();
        var outside = Path.Combine(Directory.CreateTempSubdirectory().FullName, "other.evvivio");
        File.Copy(Path.Combine(folder, "double.evvivio"), outside);
        var (window, main, screen) = await OpenAsync(Path.Combine(folder, "main.evvivio"));
        var content = screen.ProjectTreePanel.MainContent;

        // A file outside the project's folder is refused.
        IEnumerable<string>? picked = new[] { outside };
        var refused = 0;
        using var d1 = content.ShowOpenFileDialog.RegisterHandler(c => c.SetOutput(picked));
        using var d2 = content.FileNotInCurrentDirectoryError.RegisterHandler(c => { refused++; c.SetOutput(Unit.Default); });
        await content.AddFiles.Execute();
        Assert.Equal(1, refused);
        Assert.Single(screen.ProjectTree!.Files);

        picked = new[] { Path.Combine(folder, "double.evvivio") };
        await content.AddFiles.Execute();
        var added = screen.ProjectTree.Files.Single(f => f.Title == "double.evvivio");
        content.SelectedItem = added;
        await content.OpenFile.Execute();
        Assert.Equal(added.FullPath, screen.ActiveDocument!.Path);
        Assert.Equal(2, screen.Documents.Count);

        // Rename: the new name may not be taken; the file moves on disk.
        using var d3 = content.ShowRenameFileDialog.RegisterHandler(async c =>
        {
            c.Input.NewFileName = "main.evvivio";
            Assert.False(((ICommand)c.Input.Rename).CanExecute(null));
            c.Input.NewFileName = "twice.evvivio";
            await c.Input.Rename.Execute();
            c.SetOutput(true);
        });
        content.SelectedItem = added;
        await content.RenameFile.Execute();
        Assert.True(File.Exists(Path.Combine(folder, "twice.evvivio")));
        Assert.False(File.Exists(Path.Combine(folder, "double.evvivio")));
        var renamed = screen.ProjectTree.Files.Single(f => f.Title == "twice.evvivio");

        content.SelectedItem = renamed;
        await content.SetAsMain.Execute();
        Assert.True(screen.ProjectTree.Files.Single(f => f.Title == "twice.evvivio").IsMain);

        // The filter hides what doesn't match.
        content.FilteredText = "twi";
        Assert.Equal(new[] { "twice.evvivio" }, screen.ProjectTree.Files.Where(f => f.IsVisible).Select(f => f.Title));
        content.FilteredText = string.Empty;

        // The project's name is edited in the properties page; Save writes <name>.evdador.
        await content.EditProjectProperties.Execute();
        var properties = Assert.IsType<ProjectTreePropertyContentViewModel>(screen.ProjectTreePanel.Router.GetCurrentViewModel());
        properties.ProjectName = "Bills";
        await properties.Confirm.Execute();
        await main.Save.Execute();
        window.Close();

        var project = RobotizationProject.Load(Path.Combine(folder, "Bills.evdador"));
        Assert.Equal("twice.evvivio", project.MainScript);
        Assert.Equal(new[] { "main.evvivio", "twice.evvivio" }, project.Files.Order());

        // Reopened, the project opens its main script; removing a file leaves it on disk.
        var (window2, _, screen2) = await OpenAsync(Path.Combine(folder, "Bills.evdador"));
        Assert.Equal(Path.Combine(folder, "twice.evvivio"), screen2.ActiveDocument!.Path);
        var content2 = screen2.ProjectTreePanel.MainContent;
        content2.SelectedItem = screen2.ProjectTree!.Files.Single(f => f.IsMain);
        await content2.RemoveFile.Execute();
        Assert.Null(screen2.ProjectTree.Project.MainScript);
        Assert.True(File.Exists(Path.Combine(folder, "twice.evvivio")));
        Assert.True(screen2.HasChanges);
        using var discard = MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(c => c.SetOutput(false));
        window2.Close();
    }
}
