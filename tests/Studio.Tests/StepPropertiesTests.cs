using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Panels;
using VALVINOR.Logic.Savers;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Panels.Activities;
using VALVINOR.Core.Base;
using VALVINOR.Enums;
using VALVINOR.Logic;
using Xunit;

namespace Studio.Tests;

public class StepPropertiesTests
{
    private static IEnumerable<ActivityTreeItemViewModel> VisibleActivities(IEnumerable<ActivityTreeItemViewModel> items) =>
        items.Where(i => i.IsPassesFilters)
            .SelectMany(i => i.IsCategory ? VisibleActivities(i.Childs) : new[] { i });

    [AvaloniaFact]
    public void Palette_filter_Sleep_leaves_one_activity_and_adds_its_step()
    {
        var panel = new ActivityPanelViewModel();
        // The catalogue holds the built-in activities and the packs beside the engine.
        Assert.Contains(VisibleActivities(panel.ActivityTree), i => i.Activity!.GetType().Assembly.GetName().Name == "Activities.Files");

        panel.ApplyFilter("sleep");

        var sleep = Assert.Single(VisibleActivities(panel.ActivityTree));
        Assert.IsType<Sleep>(sleep.Activity);
        Assert.True(panel.ActivityTree.Single(c => c.IsPassesFilters).IsExpanded);

        AbstractStep? step = null;
        panel.ActivityToAddInScript.Execute(sleep).Subscribe(s => step = s);
        Assert.Equal(typeof(Sleep), Assert.IsType<ExecutableStep>(step).ActivityType);
    }

    [AvaloniaFact]
    public void A_favourite_is_kept_in_the_settings_and_listed_first()
    {
        var panel = new ActivityPanelViewModel();
        panel.ApplyFilter("sleep");
        VisibleActivities(panel.ActivityTree).Single().AddToFavorite.Execute().Subscribe();

        Assert.Contains(typeof(Sleep).FullName, ApplicationSettings.Default.FavoriteActivities);
        Assert.True(ApplicationSettings.TryLoad(out var saved));
        Assert.Contains(typeof(Sleep).FullName, saved.FavoriteActivities);
        var favorites = new ActivityPanelViewModel().ActivityTree[0];
        Assert.True(favorites.IsFavoriteHeader);
        Assert.IsType<Sleep>(Assert.Single(favorites.Childs).Activity);

        favorites.Childs[0].RemoveFromFavorite.Execute().Subscribe();
        Assert.Empty(ApplicationSettings.Default.FavoriteActivities);
        File.Delete(ApplicationSettings.FilePath);
    }

    [AvaloniaFact]
    public void An_expression_that_does_not_compile_is_reported_and_one_that_does_is_kept()
    {
        var step = (ExecutableStep)StepFactory.Create(typeof(WriteLog));
        var text = step.PropertyValues.Single(v => v.PropertyName == nameof(WriteLog.Text));
        var screen = PropertyEditorScreenViewModel.CreateExpressionOrXPathEditor(text, step, null, null);
        var editor = Assert.IsType<ExpressionPropertyEditorViewModel>(screen.Router.GetCurrentViewModel());
        string? shown = null;
        using var _ = MessageInteractions.Information.RegisterHandler(c => { shown = c.Input; c.SetOutput(Unit.Default); });

        editor.Expression = "\"n = \" + ";
        screen.AcceptChangesCommand.Execute().Subscribe();

        Assert.True(text.HaveErrors);
        Assert.Contains("CS1525", text.ErrorString);
        Assert.Equal(text.ErrorString, shown);

        editor.Expression = "\"n = \" + Math.Max(1, 2)";
        screen.AcceptChangesCommand.Execute().Subscribe();

        Assert.False(text.HaveErrors);
        Assert.Equal(StepPropertyValueDataType.Expression, text.DataType);
        Assert.Equal("\"n = \" + Math.Max(1, 2)", step.PropertyValues.Single(v => v.PropertyName == nameof(WriteLog.Text)).Expression);
    }

    [AvaloniaFact]
    public async Task Without_a_run_the_check_knows_the_scripts_variables_and_counts_lines_from_the_expression()
    {
        var (window, screen) = await OpenMainAsync();
        var doc = screen.ActiveDocument!;
        var step = doc.Script.RootStep.Childs.OfType<ExecutableStep>().First(s => s.ActivityType == typeof(WriteLog));
        var text = step.PropertyValues.Single(v => v.PropertyName == nameof(WriteLog.Text));
        doc.SelectedStep = step;

        // The pencil of the Text in the properties panel opens the editor's window; OK checks the expression.
        var view = await Until(() => window.GetVisualDescendants().OfType<DefaultStepPropertyView>().FirstOrDefault(v => v.ViewModel?.StepPropertyValue == text));
        await view.ViewModel!.EditProperty.Execute();
        var popup = await Until(() => window.OwnedWindows.FirstOrDefault());
        var editor = ((PropertyEditorScreenView)popup.Content!).ViewModel!;
        using var _ = MessageInteractions.Information.RegisterHandler(c => c.SetOutput(Unit.Default));
        await editor.AcceptChangesCommand.Execute();
        Assert.False(text.HaveErrors, text.ErrorString);

        ((ExpressionPropertyEditorViewModel)editor.Router.GetCurrentViewModel()!).Expression = "\"a\" + nosuchvar";
        await editor.AcceptChangesCommand.Execute();
        Assert.StartsWith("(1,7): error CS0103", Assert.Single(text.Errors));
        popup.Close();
    }

    [AvaloniaFact]
    public void A_picked_file_becomes_the_value_of_the_steps_property()
    {
        var step = (ExecutableStep)StepFactory.Create(typeof(ExecuteScript));
        var path = step.InPropertyValues.First(v => v.Property.IsFilePathChooser);
        var editor = new StepPropertyValueEditorViewModel(path, step, null, null, false, new StudioPlatformOptions());
        editor.ShowFileDialog.RegisterHandler(c => c.SetOutput(new FileInfo("/tmp/my \"script\".evvivio")));

        editor.EditProperty.Execute().Subscribe();

        Assert.Equal("@\"/tmp/my \"\"script\"\".evvivio\"", path.Expression);
        Assert.Equal(StepPropertyValueDataType.Expression, path.DataType);
    }

    [AvaloniaFact]
    public async Task A_WriteLog_added_from_the_palette_shows_its_properties_and_an_edit_is_saved()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("studio-properties-").FullName, "log.evvivio");
        VALVINOR.Core.ActivityManager.Reload();
        new FileSaver(path).SaveScript(new Script());
        var (window, main, screen) = await ProjectScreenTests.OpenAsync(path);
        var palette = (ActivityPanelViewModel)screen.ActivityPanel!;
        await palette.ActivityToAddInScript.Execute(VisibleActivities(palette.ActivityTree).First(i => i.Activity is WriteLog));
        var step = Assert.IsType<ExecutableStep>(screen.ActiveDocument!.SelectedStep);

        // The properties panel shows the step; its name and the message's editor write into it.
        var view = await Until(() => window.GetVisualDescendants().OfType<ExecutableStepPropertiesView>().SingleOrDefault());
        view.StepNameTextBox.Text = "Greeting";
        var editor = await Until(() => view.GetVisualDescendants().OfType<DefaultStepPropertyView>().FirstOrDefault());
        var text = step.PropertyValues.Single(v => v.PropertyName == nameof(WriteLog.Text));
        editor.PropertyValueEditor.Document.Text = "\"n = \" + 1";
        await Until(() => text.Expression == "\"n = \" + 1" && step.Text == "Greeting" ? step : null);
        Assert.True(screen.ActiveDocument.IsChanged);

        var doc = screen.ActiveDocument!;
        var jump = StepFactory.Create(typeof(VALVINOR.BaseActivities.ConditionalGoTo));
        doc.AddStep(jump);
        await Until(() => window.GetVisualDescendants().OfType<ExecutableStepPropertiesView>().SingleOrDefault(v => v.ViewModel == jump));
        await doc.StartTrackingHoveredStepCommand.Execute();
        doc.SelectedStep = step;
        await Until(() => jump.PropertyValues.Single(v => v.PropertyName == "Target").Value as string);
        Assert.Equal(step.Id, jump.PropertyValues.Single(v => v.PropertyName == "Target").Value);
        Assert.Same(jump, doc.SelectedStep);
        Assert.True(doc.IsExecutableStepWithIdPresent);
        doc.Script.RootStep.Childs.Remove(jump);
        await main.Save.Execute();
        var saved = new FileSaver(path).ReadScript(out _)!.RootStep.Childs.OfType<ExecutableStep>().Single();
        Assert.Equal("Greeting", saved.Text);
        Assert.Equal("\"n = \" + 1", saved.PropertyValues.Single(v => v.PropertyName == nameof(WriteLog.Text)).Expression);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_run_paused_at_a_breakpoint_shows_the_step_properties_with_its_context_and_a_running_one_hides_them()
    {
        var (window, screen) = await OpenMainAsync();
        var doc = screen.ActiveDocument!;
        var panel = (StepPropertiesPanelViewModel)screen.StepPropertiesPanel!;
        var assign = doc.Script.RootStep.Childs[0].Childs[0]; // inside the loop
        assign.HaveBreakPoint = true;

        screen.Run.Run.Execute().Subscribe();
        Assert.True(panel.IsContextDisabled);
        await Until(() => screen.Run.IsPaused ? panel : null);
        Assert.False(panel.IsContextDisabled);

        // The editor of a Write log's text offers the paused run's variables.
        doc.SelectedStep = doc.Script.RootStep.Childs.OfType<ExecutableStep>().First(s => s.ActivityType == typeof(WriteLog));
        var view = await Until(() => window.GetVisualDescendants().OfType<DefaultStepPropertyView>()
            .FirstOrDefault(v => v.ViewModel?.StepPropertyValue.PropertyName == nameof(WriteLog.Text) && v.PropertyValueEditor.ScriptContext is not null));
        Assert.Same(screen.Run.ContextVariables.Context, view.PropertyValueEditor.ScriptContext);
        Assert.True(view.IsEffectivelyVisible);

        assign.HaveBreakPoint = false;
        screen.Run.Continue.Execute().Subscribe();
        await Until(() => screen.Run.IsRunning ? null : panel);
        window.Close();
    }

    /// <summary>A copy of the engine example's main.evvivio, opened on the project screen.</summary>
    private static async Task<(Window, ProjectScreenViewModel)> OpenMainAsync()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("studio-properties-").FullName, "main.evvivio");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../../examples/ValvRun/samples/main.evvivio"), path);
        var (window, _, screen) = await ProjectScreenTests.OpenAsync(path);
        return (window, screen);
    }

    /// <summary>Runs the UI's jobs (the views' throttled bindings) until <paramref name="find"/> gives something.</summary>
    private static async Task<T> Until<T>(Func<T?> find) where T : class
    {
        for (var i = 0; i < 100; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (find() is { } found)
            {
                return found;
            }

            await Task.Delay(50);
        }

        throw new TimeoutException();
    }
}
