using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using System.Reactive.Linq;
using Studio.Interactions;
using Studio.Notifications;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Panels.Notifications;
using Studio.ViewModels.ProjectScreen.Search.Result;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Panels;
using VALVINOR.Core;
using VALVINOR.Engine.Enums;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using Xunit;

namespace Studio.Tests;

/// <summary>Run and debug the engine example's script through the run commands and the debug panels.</summary>
public class DebugTests
{
    private static Script ReadSample(string name = "main.evvivio")
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Automation.sln")))
        {
            dir = dir.Parent!;
        }

        ActivityManager.Reload();
        var script = new FileSaver(Path.Combine(dir.FullName, "examples/ValvRun/samples", name)).ReadScript(out var error);
        return script ?? throw error!;
    }

    private static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.Now.AddSeconds(60);
        while (!condition())
        {
            Assert.True(DateTime.Now < until, "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    [AvaloniaFact]
    public void Run_pauses_on_a_breakpoint_shows_the_context_computes_a_watch_steps_and_continues_to_the_end()
    {
        var script = ReadSample();
        var assign = script.RootStep.Childs[0].Childs[0]; // sum = sum + i, inside the loop
        assign.HaveBreakPoint = true;
        var shown = new List<AbstractStep>();
        var run = new ScriptRunViewModel(() => script, new StudioNotificationManager(), (_, step) => shown.Add(step));
        run.Watch.Items.Add(new WatchPanelItemViewModel { Expression = "sum + 1" });

        run.Run.Execute().Subscribe();
        WaitFor(() => run.IsPaused);
        Assert.Same(assign, run.CurrentStep);
        Assert.Same(assign, shown.Last());
        Assert.Equal(0, run.ContextVariables.Variables.Single(v => v.Name == "sum").Value);
        Assert.Equal(1, run.ContextVariables.Variables.Single(v => v.Name == "i").Value);
        Assert.Equal(1, run.Watch.Items[0].ComputedValue);

        // Step runs the assignment and pauses before the next step: the same one, in the second round.
        run.Step.Execute().Subscribe();
        WaitFor(() => run.IsPaused);
        Assert.Equal(1, run.ContextVariables.Variables.Single(v => v.Name == "sum").Value);
        Assert.Equal(2, run.Watch.Items[0].ComputedValue);

        assign.HaveBreakPoint = false;
        run.Continue.Execute().Subscribe();
        WaitFor(() => !run.IsRunning);
        Assert.Equal(new[] { "sum of 1..3 = 6", "double: 12", "result = 12" }, run.Log.Logs.Select(l => l.Message));
        Assert.Empty(run.ContextVariables.Variables);
    }

    [AvaloniaFact]
    public void A_second_run_takes_the_parameter_default_as_edited_not_the_first_runs_value()
    {
        var script = ReadSample();
        var n = script.Params.Single(p => p.Name == "n");
        var run = new ScriptRunViewModel(() => script, new StudioNotificationManager(), (_, _) => { });
        foreach (var (value, sum) in new[] { ("4", "sum of 1..4 = 10"), ("2", "sum of 1..2 = 3"), ("2", "sum of 1..2 = 3") })
        {
            n.DefaultValueExpression = value;
            run.Log.Logs.Clear();
            run.Run.Execute().Subscribe();
            WaitFor(() => !run.IsRunning);
            Assert.Equal(sum, run.Log.Logs.First().Message);
        }
    }

    [AvaloniaFact]
    public void Pause_holds_the_run_before_the_next_step_and_stop_ends_it()
    {
        var script = ReadSample();
        var loop = script.RootStep.Childs[0];
        loop.HaveBreakPoint = true;
        var run = new ScriptRunViewModel(() => script, new StudioNotificationManager(), (_, _) => { });
        run.Run.Execute().Subscribe();
        WaitFor(() => run.IsPaused);

        run.Continue.Execute().Subscribe();
        run.Pause.Execute().Subscribe();
        WaitFor(() => run.IsPaused);
        Assert.NotSame(loop, run.CurrentStep);

        run.Stop.Execute().Subscribe();
        WaitFor(() => !run.IsRunning);
        Assert.DoesNotContain(run.Log.Logs, l => l.Message.StartsWith("sum of"));
    }

    [AvaloniaFact]
    public void With_log_clearing_on_a_new_run_empties_the_log_first()
    {
        var script = ReadSample();
        var run = new ScriptRunViewModel(() => script, new StudioNotificationManager(), (_, _) => { });
        ApplicationSettings.Default.LogClearingMode = LogClearingMode.OnNewDebug;
        try
        {
            run.Run.Execute().Subscribe();
            WaitFor(() => !run.IsRunning);
            run.Run.Execute().Subscribe();
            WaitFor(() => !run.IsRunning);
        }
        finally
        {
            ApplicationSettings.Default.LogClearingMode = LogClearingMode.Disabled;
        }

        Assert.Equal(new[] { "sum of 1..3 = 6", "double: 12", "result = 12" }, run.Log.Logs.Select(l => l.Message));
    }

    [AvaloniaFact]
    public void A_script_error_shows_in_the_log_and_as_a_notification_whose_action_goes_to_the_step()
    {
        var script = ReadSample();
        var assign = script.RootStep.Childs[0].Childs[0];
        assign.PropertyValues.Single(v => v.PropertyName == "Value").Expression = "sum / (i - i)";
        var notifications = new StudioNotificationManager();
        var shown = new List<AbstractStep>();
        var run = new ScriptRunViewModel(() => script, notifications, (_, step) => shown.Add(step));
        var panel = new NotificationPanelViewModel(notifications);

        run.Run.Execute().Subscribe();
        WaitFor(() => !run.IsRunning);
        var error = run.Log.Logs.Last();
        Assert.Equal(VALVINOR.Core.Base.LogLevel.Error, error.Level);
        Assert.Same(assign, error.Step);
        var item = Assert.Single(panel.Notifications);
        Assert.Equal(StudioNotificationType.Error, item.Type);
        Assert.Equal(error.Message, item.Message);

        shown.Clear(); // the steps the run showed while highlighting
        item.ExecuteActionCommand.Execute().Subscribe();
        Assert.Same(assign, Assert.Single(shown));
        Assert.Empty(panel.Notifications);
    }

    [AvaloniaFact]
    public void With_pause_on_exception_a_failing_step_pauses_the_run_asks_and_stops_or_goes_on_as_set()
    {
        var script = ReadSample();
        var assign = script.RootStep.Childs[0].Childs[0];
        assign.PropertyValues.Single(v => v.PropertyName == "Value").Expression = "sum / (i - i)";
        var shown = new List<AbstractStep>();
        var run = new ScriptRunViewModel(() => script, new StudioNotificationManager(), (_, step) => shown.Add(step));
        var answers = new System.Reactive.Subjects.Subject<bool>();
        string? question = null;
        using var handler = MessageInteractions.ConfirmContinueAfterScriptException.RegisterHandler(context =>
        {
            question = context.Input;
            return answers.Take(1).Do(context.SetOutput);
        });
        var settings = ApplicationSettings.Default;
        settings.PauseOnScriptException = PauseOnScriptExceptionMode.Unhandled;
        try
        {
            // Ask, answered No: the run waits on the step, then stops without going on to the error's end.
            run.Run.Execute().Subscribe();
            WaitFor(() => question != null);
            Assert.True(run.IsPaused);
            Assert.Same(assign, run.CurrentStep);
            Assert.Same(assign, shown.Last());
            Assert.Contains("divide by zero", question);
            answers.OnNext(false);
            WaitFor(() => !run.IsRunning);
            Assert.Empty(run.Log.Logs);

            // Continue: the run goes on by itself, and the error ends it as without the pause.
            settings.PauseOnScriptExceptionHandlingMode = PauseOnScriptExceptionHandlingMode.Continue;
            question = null;
            run.Run.Execute().Subscribe();
            WaitFor(() => !run.IsRunning);
            Assert.Null(question);
            Assert.Same(assign, run.Log.Logs.Last().Step);
        }
        finally
        {
            settings.PauseOnScriptException = PauseOnScriptExceptionMode.Disabled;
            settings.PauseOnScriptExceptionHandlingMode = PauseOnScriptExceptionHandlingMode.Ask;
        }
    }

    [AvaloniaFact]
    public void Search_finds_a_step_by_its_expression_and_a_parameter_and_goes_to_them()
    {
        var script = ReadSample();
        var shown = new List<object>();
        var search = new SearchResultViewModel("SUM + i", () => new[] { script },
            (_, step) => shown.Add(step), (_, parameter) => shown.Add(parameter));

        var step = Assert.IsType<SearchResultStep>(Assert.Single(search.Grouping!.Single(g => g.Key == ResultKind.Step)));
        Assert.Same(script.RootStep.Childs[0].Childs[0], step.StepSearchData.Step);
        step.NavigateTo();
        Assert.Same(step.StepSearchData.Step, shown.Single());

        search = new SearchResultViewModel("result", () => new[] { script }, (_, _) => { }, (_, parameter) => shown.Add(parameter));
        var parameter = Assert.IsType<SearchResultParameter>(Assert.Single(search.Grouping!.Single(g => g.Key == ResultKind.Parameter)));
        parameter.NavigateTo();
        Assert.Equal("result", Assert.IsType<Parameter>(shown.Last()).Name);
    }

    [AvaloniaFact]
    public async Task A_search_on_the_project_screen_lists_the_found_step_in_the_search_tool()
    {
        var window = StudioStart.CreateMainWindow();
        window.Show();
        var main = (MainViewModel)window.DataContext!;
        await main.WelcomeScreenViewModel.Open(Path.Combine(AppContext.BaseDirectory, "../../../../../examples/ValvRun/samples/main.evvivio"));
        var screen = Assert.IsType<ProjectScreenViewModel>(main.Router.GetCurrentViewModel());

        await screen.Search.Execute("SUM + i");
        Dispatcher.UIThread.RunJobs();
        var panel = window.GetVisualDescendants().OfType<SearchResultPanelView>().Single();
        Assert.True(panel.stepsExpander.IsVisible);
        var found = Assert.IsType<SearchResultStep>(Assert.Single(panel.stepsDataGrid.ItemsSource!.Cast<object>()));
        Assert.Same(screen.ActiveDocument!.Script.RootStep.Childs[0].Childs[0], found.StepSearchData.Step);
    }

    [AvaloniaFact]
    public void A_double_click_on_a_breakpoints_cell_selects_its_row_and_goes_to_its_step_at_once()
    {
        var script = ReadSample();
        var steps = new[] { script.RootStep.Childs[0], script.RootStep.Childs[1] };
        foreach (var step in steps)
        {
            step.HaveBreakPoint = true;
        }

        var shown = new List<AbstractStep>();
        var panel = new BreakpointsPanelViewModel(_ => new[] { script }, (_, step) => shown.Add(step));
        panel.Update();
        panel.SelectedBreakpoint = panel.Breakpoints[0];
        var view = new BreakpointsPanelView { ViewModel = panel };
        var window = new Window { Width = 1000, Height = 400, Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        // The other row's last cell (its step index), a read-only text box.
        var cell = view.breakpointsDataGrid.GetVisualDescendants().OfType<TextBox>().Last(t => t.DataContext == panel.Breakpoints[1]);
        var at = cell.TranslatePoint(new Point(4, cell.Bounds.Height / 2), window)!.Value;
        for (var i = 0; i < 2; i++)
        {
            window.MouseDown(at, MouseButton.Left);
            window.MouseUp(at, MouseButton.Left);
        }

        Assert.Same(panel.Breakpoints[1], panel.SelectedBreakpoint);
        Assert.Same(steps[1], Assert.Single(shown));
        window.Close();
    }

    [AvaloniaFact]
    public void Go_to_step_by_index_gives_the_step_and_refuses_an_index_out_of_range()
    {
        var script = ReadSample();
        var goTo = new GoToStepIndexViewModel(script) { StepIndex = "2" };
        AbstractStep? found = null;
        goTo.ConfirmCommand.Subscribe(step => found = step);
        goTo.ConfirmCommand.Execute().Subscribe();
        Assert.Same(script.RootStep.Childs[0].Childs[0], found);

        goTo.StepIndex = (goTo.MaxIndex + 1).ToString();
        Assert.False(goTo.ConfirmCommand.CanExecute.FirstAsync().Wait());
    }
}
