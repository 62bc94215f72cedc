using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Studio.Controls;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Documents;
using UI.DragDrop;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using Xunit;

namespace Studio.Tests;

/// <summary>
/// A script document shown as a flowchart (the default ScriptViewVariant) in a window, edited through the Flowchart
/// control and saved.
/// </summary>
public class FlowchartEditTests
{
    private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "samples", "flowchart.evvivio");

    private static (Window Window, ScriptDocumentViewModel Document, Flowchart Flowchart) Open()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("flowchart-").FullName, "flowchart.evvivio");
        File.Copy(Sample, path);
        var document = ScriptDocumentViewModel.Open(path);
        var window = new Window { Width = 1200, Height = 900, Content = new ScriptDocumentView { ViewModel = document } };
        window.Show();
        return (window, document, LoadedFlowchart(window));
    }

    /// <summary>The window's flowchart, once it has loaded its script.</summary>
    private static Flowchart LoadedFlowchart(Window window)
    {
        var flowchart = window.GetVisualDescendants().OfType<Flowchart>().Single();
        for (var i = 0; i < 50 && flowchart.RootContainerNode is null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }

        Dispatcher.UIThread.RunJobs();
        Assert.NotNull(flowchart.RootContainerNode);
        return flowchart;
    }

    private static AbstractStep StepOf<T>(Script script) => Flatten(script.RootStep).First(s => s is ExecutableStep e && e.ActivityType == typeof(T));

    private static IEnumerable<AbstractStep> Flatten(AbstractStep step) => step.Childs.SelectMany(Flatten).Prepend(step);

    [AvaloniaFact]
    public void A_node_moved_with_the_mouse_keeps_its_place_in_the_saved_script()
    {
        var (window, document, flowchart) = Open();
        var sleep = StepOf<Sleep>(document.Script);
        var node = flowchart.ViewModel.FindStepNode(sleep)!;
        var control = flowchart.GetVisualDescendants().OfType<SingleNode>().Single(x => x.ViewModel == node);
        var start = control.TranslatePoint(new Point(20, 10), window)!.Value;
        var (x, y) = (node.X, node.Y);

        Drag(window, start, start + new Point(300, 100));

        // The node follows the mouse exactly: the canvas growing under it must not shift it further.
        Assert.Equal((x + 300, y + 100), (node.X, node.Y));
        Assert.True(document.IsChanged);
        document.Save();

        var saved = new FileSaver(document.Path!).ReadScript(out _)!;
        var position = StepOf<Sleep>(saved).PositionOnFlowchart;
        Assert.Equal(new Vector2(node.X, node.Y), position);
        window.Close();
    }

    [AvaloniaFact]
    public void A_step_dropped_into_a_container_that_refuses_it_leaves_the_script_unchanged()
    {
        var (window, document, flowchart) = Open();
        document.Save(); // with the places the flowchart gave the steps
        var before = File.ReadAllText(document.Path!);
        var loop = (UI.Flowchart.ViewModels.StepNodes.Containers.ContainerNodeViewModel)flowchart.ViewModel.FindStepNode(StepOf<LoopFor>(document.Script))!;
        var drop = new Point(loop.X + loop.Width / 2, loop.Y + loop.Height - 10);
        var canvas = flowchart.GetVisualDescendants().OfType<VirtualContainer>().Single();
        var at = canvas.TranslatePoint(drop, flowchart)!.Value;

        // A case belongs in a switch: the loop refuses it, and nothing in the script changes.
        var data = new DataObject();
        data.Set("StepDragFormat", new StepDragData(new List<AbstractStep> { StepFactory.Create(typeof(Case)) }, null));
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DragOverEvent, data, flowchart, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.False(loop.IsDragOverValid);
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, flowchart, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();

        Assert.Single(loop.Step!.Childs);
        Assert.False(document.IsChanged);
        document.Save();
        Assert.Equal(before, File.ReadAllText(document.Path!));

        // A write-log step, in a new drag, may go there.
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DragLeaveEvent, data, flowchart, at, KeyModifiers.None));
        var writeLog = StepFactory.Create(typeof(WriteLog));
        data.Set("StepDragFormat", new StepDragData(new List<AbstractStep> { writeLog }, null));
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DragOverEvent, data, flowchart, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.True(loop.IsDragOverValid);
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, flowchart, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(writeLog, loop.Step!.Childs);
        Assert.True(document.IsChanged);

        // A drop ends the drag (no drag-leave follows it): the next drag is checked anew, and a case is refused again.
        data.Set("StepDragFormat", new StepDragData(new List<AbstractStep> { StepFactory.Create(typeof(Case)) }, null));
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DragOverEvent, data, flowchart, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.False(loop.IsDragOverValid);
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, flowchart, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(2, loop.Step!.Childs.Count);
        window.Close();
    }

    private static void Drag(Window window, Point from, Point to)
    {
        // The pointer comes near first, as a hand does: a node shows its connectors only then.
        window.MouseMove(from);
        Dispatcher.UIThread.RunJobs();
        window.MouseDown(from, MouseButton.Left);
        var steps = (int)Point.Distance(from, to) / 4 + 1;
        for (var i = 1; i <= steps; i++)
        {
            window.MouseMove(from + (to - from) * ((double)i / steps), RawInputModifiers.LeftMouseButton);
            Dispatcher.UIThread.RunJobs();
        }

        window.MouseUp(to, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Click(Window window, Point at)
    {
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void A_go_to_arrow_is_connected_and_moved_by_its_ends_and_deleted_with_the_selected_node()
    {
        var (window, document, flowchart) = Open();
        var canvas = flowchart.GetVisualDescendants().OfType<VirtualContainer>().Single();
        Point OnWindow(float x, float y) => canvas.TranslatePoint(new Point(x, y), window)!.Value;
        var goTo = StepFactory.Create(typeof(VALVINOR.BaseActivities.ConditionalGoTo));
        var data = new DataObject();
        data.Set("StepDragFormat", new StepDragData(new List<AbstractStep> { goTo }, null));
        var empty = canvas.TranslatePoint(new Point(600, 40), flowchart)!.Value;
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DragOverEvent, data, flowchart, empty, KeyModifiers.None));
        flowchart.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, flowchart, empty, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        var loop = flowchart.ViewModel.FindStepNode(StepOf<LoopFor>(document.Script))!;
        var @if = flowchart.ViewModel.FindStepNode(StepOf<If>(document.Script))!;

        // The go-to's true connector dragged onto the loop makes the loop its target.
        var source = flowchart.ViewModel.FindStepNode(goTo)!.Connectors.OfType<UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional.GoToConditionTrueConnectorViewModel>().Single();
        Drag(window, OnWindow(source.CenterPosOnCanvas.X, source.CenterPosOnCanvas.Y), OnWindow(loop.X + 20, loop.Y + 10));
        Assert.Equal(loop.Step!.Id, goTo.GoToTargetId);

        // Its end, grabbed where the arrow head lies over it, moves it to the if.
        var arrow = flowchart.ViewModel.Items.OfType<UI.Flowchart.ViewModels.ArrowViewModel>().Single(a => a.SourceNodeConnector == source);
        var end = arrow.EndArrowConnector.CenterPosOnCanvas;
        Drag(window, OnWindow(end.X, end.Y - 1), OnWindow(@if.X + 20, @if.Y + 10));
        Assert.Equal(@if.Step!.Id, goTo.GoToTargetId);
        arrow = flowchart.ViewModel.Items.OfType<UI.Flowchart.ViewModels.ArrowViewModel>().Single(a => a.SourceNodeConnector == source);

        // A click beside the thin line selects the arrow, and Delete drops the jump; the sleep clicked and Delete
        // drop its node from the canvas.
        Click(window, OnWindow((arrow.Path[0].X + arrow.Path[1].X) / 2 + 3, (arrow.Path[0].Y + arrow.Path[1].Y) / 2 + 3));
        Assert.True(arrow.IsSelected);
        window.KeyPress(Key.Delete, RawInputModifiers.None, PhysicalKey.Delete, null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(string.IsNullOrEmpty(goTo.GoToTargetId));
        var sleep = flowchart.ViewModel.FindStepNode(StepOf<Sleep>(document.Script))!;
        Click(window, OnWindow(sleep.X + 20, sleep.Y + 10));
        window.KeyPress(Key.Delete, RawInputModifiers.None, PhysicalKey.Delete, null);
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(sleep.Step, document.Script.RootStep.Childs);
        Assert.DoesNotContain(canvas.RealizedItems, c => ((UI.Flowchart.Models.IFlowchartItem)c).CurrentViewModel == sleep);
        window.Close();
    }

    [AvaloniaFact]
    public void Zooming_out_with_Ctrl_and_the_wheel_stops_at_the_least_zoom()
    {
        var (window, _, _) = Open();
        var panel = window.GetVisualDescendants().OfType<FlowchartScrollDragZoomPanel>().Single();
        var point = panel.TranslatePoint(new Point(100, 100), window)!.Value;

        window.KeyPress(Key.LeftCtrl, RawInputModifiers.Control, PhysicalKey.ControlLeft, null);
        for (var i = 0; i < 12; i++)
            window.MouseWheel(point, new Avalonia.Vector(0, -1), RawInputModifiers.Control);
        window.KeyRelease(Key.LeftCtrl, RawInputModifiers.None, PhysicalKey.ControlLeft, null);

        Assert.Equal(panel.MinZoomLevel, panel.ZoomLevel);
        window.Close();
    }

    [AvaloniaFact]
    public void A_closed_flowchart_is_not_held_by_its_Ctrl_key_handlers()
    {
        var panel = ClosedPanel();
        for (var i = 0; i < 5 && panel.IsAlive; i++)
        {
            Dispatcher.UIThread.RunJobs();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        Assert.False(panel.IsAlive);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static WeakReference ClosedPanel()
    {
        var (window, _, _) = Open();
        var panel = new WeakReference(window.GetVisualDescendants().OfType<FlowchartScrollDragZoomPanel>().Single());
        window.Close();
        return panel;
    }

    [AvaloniaFact]
    public void A_step_added_from_the_activity_panel_shows_on_the_flowchart()
    {
        var (window, document, flowchart) = Open();
        var canvas = flowchart.GetVisualDescendants().OfType<VirtualContainer>().Single();
        document.SelectedStep = StepOf<Sleep>(document.Script);
        Dispatcher.UIThread.RunJobs();
        var writeLog = StepFactory.Create(typeof(WriteLog));

        document.AddStep(writeLog);
        for (var i = 0; i < 50 && flowchart.ViewModel.FindStepNode(writeLog) is null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }

        Dispatcher.UIThread.RunJobs();
        var node = flowchart.ViewModel.FindStepNode(writeLog)!;
        Assert.True(node.IsSelected);
        Assert.Contains(canvas.RealizedItems, c => ((UI.Flowchart.Models.IFlowchartItem)c).CurrentViewModel == node);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_run_that_shows_steps_inside_a_Try_catch_leaves_the_script_unchanged()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("flowchart-").FullName, "trycatch.evvivio");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "samples", "trycatch.evvivio"), path);
        var saved = File.ReadAllBytes(path);
        Assert.True(ApplicationSettings.Default.EnableHighliteOnDebug);
        var (window, _, screen) = await ProjectScreenTests.OpenAsync(path);
        var flowchart = LoadedFlowchart(window);
        void RunToEnd()
        {
            screen.Run.Run.Execute().Subscribe();
            for (var i = 0; i < 3000 && screen.Run.IsRunning; i++)
            {
                if (screen.Run.IsPaused)
                    screen.Run.Continue.Execute().Subscribe();
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(10);
            }
        }

        // Highlighting shows each running step, the Assign in the Try and the Write log in the Catch among them; then a
        // run pauses at a breakpoint on the Assign.
        var document = screen.ActiveDocument!;
        var assign = Flatten(document.Script.RootStep).First(s => s is ExecutableStep { ActivityType: var t } && t == typeof(Assign));
        RunToEnd();
        assign.HaveBreakPoint = true;
        RunToEnd();

        Assert.Equal(2, screen.Run.Log.Logs.Count(l => l.Message == "caught: division by zero"));
        Assert.False(document.IsChanged);
        Assert.Null(assign.PositionOnFlowchart);
        Assert.Equal(saved, File.ReadAllBytes(path));

        // Shown from elsewhere (a search result, go to step), the Assign stays the document's step and no node is selected.
        var writeLog = flowchart.ViewModel.FindStepNode(document.Script.RootStep.Childs[1])!;
        document.SelectedStep = writeLog.Step;
        Dispatcher.UIThread.RunJobs();
        Assert.True(writeLog.IsSelected);
        screen.NavigateToStep(document.Script, assign);
        Dispatcher.UIThread.RunJobs();
        Assert.Same(assign, document.SelectedStep);
        Assert.Empty(flowchart.SelectedSteps);
        Assert.False(writeLog.IsSelected);
        window.Close();
    }
}
