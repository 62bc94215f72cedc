using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using ObsaNex.Assemblies;
using Splat;
using UI.DragDrop;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using VALVINOR.BaseActivities;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using Xunit;

namespace UI.Tests;

/// <summary>
/// The flowchart of a script, loaded as the Studio's Flowchart control loads it.
/// </summary>
public class FlowchartTests
{
    private static readonly object s_sync = new();
    private static bool s_loaded;

    private static Script NewScript()
    {
        lock (s_sync)
        {
            if (!s_loaded)
            {
                if (Locator.Current.GetService<IAssemblyLoadContextService>() is null)
                    Locator.CurrentMutable.RegisterConstant<IAssemblyLoadContextService>(new AssemblyLoadContextService());
                ActivityManager.Reload();
                s_loaded = true;
            }
        }

        return new Script();
    }

    private static AbstractStep Add<T>(AbstractStep parent) where T : Activity
    {
        AbstractStep step = StepFactory.Create(typeof(T));
        parent.Add(step);
        return step;
    }

    // The steps of Flowchart.LoadInitialScript.
    private static async Task<FlowchartViewModel> LoadAsync(Script script)
    {
        var flowchart = new FlowchartViewModel { Script = script };
        var root = new ContainerNodeViewModel(null, script.RootStep, flowchart);
        root.Init();
        await root.GenerateChildNodesRecursiveAsync();
        root.RepositionChildNodesRecursive(false);
        root.GenerateArrowsRecursive();
        root.Activator.Activate();
        flowchart.Activator.Activate();
        return flowchart;
    }

    private static NodeViewModel Node(FlowchartViewModel flowchart, AbstractStep step) => flowchart.FindStepNode(step)!;

    private static string Name(NodeViewModel? node) => node?.Step is ExecutableStep step ? step.ActivityType.Name : node?.Step is null ? "start" : "?";

    private static string[] Arrows(FlowchartViewModel flowchart) =>
        flowchart.Items.OfType<ArrowViewModel>()
            .Select(x => $"{Name(x.SourceNodeConnector.ParentNode)}{(x.SourceNodeConnector is GoToConditionTrueConnectorViewModel ? "-true" : "")}->{Name(x.EndArrowConnector.AttachedNode)}")
            .OrderBy(x => x)
            .ToArray();

    private static RectangleBounds B(NodeViewModel node) => new(node.X, node.Y, node.Width, node.Height);

    private static bool Inside(RectangleBounds inner, RectangleBounds outer) =>
        inner.Left >= outer.Left && inner.Top >= outer.Top && inner.Right <= outer.Right && inner.Bottom <= outer.Bottom;

    private static bool Crosses(Vector2 a, Vector2 b, RectangleBounds r) =>
        Math.Max(a.X, b.X) > r.Left && Math.Min(a.X, b.X) < r.Right && Math.Max(a.Y, b.Y) > r.Top && Math.Min(a.Y, b.Y) < r.Bottom;

    [Fact]
    public async Task A_script_loads_into_one_node_per_step_with_containers_and_arrows()
    {
        Script script = NewScript();
        AbstractStep sleep = Add<Sleep>(script.RootStep);
        AbstractStep @if = Add<If>(script.RootStep);
        AbstractStep writeLog = Add<WriteLog>(script.RootStep);
        AbstractStep goTo = Add<ConditionalGoTo>(@if.Childs[0]);
        goTo.SetPropertyValue(nameof(GoToBase.Target), writeLog.Id);

        FlowchartViewModel flowchart = await LoadAsync(script);

        Assert.IsType<SingleNodeViewModel>(Node(flowchart, sleep));
        Assert.IsType<SingleNodeViewModel>(Node(flowchart, writeLog));
        var ifNode = Assert.IsType<ContainerNodeViewModel>(Node(flowchart, @if));
        Assert.Equal(new[] { typeof(IfTrue), typeof(IfFalse) }, ifNode.ChildNodes.Select(x => ((ExecutableStep)x.Step!).ActivityType));
        Assert.All(ifNode.ChildNodes, x => Assert.IsType<ContainerNodeViewModel>(x));
        Assert.Equal(7, flowchart.Items.OfType<NodeViewModel>().Count()); // start, 3 top-level steps, 2 branches, the go-to

        // Children lie inside their container, siblings one under the other, and the steps keep the places.
        NodeViewModel goToNode = Node(flowchart, goTo);
        Assert.True(Inside(B(goToNode), B(ifNode.ChildNodes[0])));
        Assert.True(Inside(B(ifNode.ChildNodes[1]), B(ifNode)));
        Assert.True(B(Node(flowchart, sleep)).Bottom < ifNode.Y && B(ifNode).Bottom < Node(flowchart, writeLog).Y);
        Assert.Equal(new Vector2(ifNode.X, ifNode.Y), @if.PositionOnFlowchart);

        Assert.Equal(
            new[] { "ConditionalGoTo-true->WriteLog", "If->IfTrue", "If->WriteLog", "IfTrue->ConditionalGoTo", "IfTrue->IfFalse", "Sleep->If", "start->Sleep" },
            Arrows(flowchart));

        // Collapsing the condition hides what it holds and the arrows inside it.
        ifNode.IsExpanded = false;
        Assert.False(goToNode.IsVisible);
        Assert.Equal(ContainerNodeViewModel.DefaultHeaderHeight, ifNode.Height);
        Assert.False(flowchart.Items.OfType<ArrowViewModel>().Single(x => x.EndArrowConnector.AttachedNode == ifNode.ChildNodes[1]).IsVisible);
        ifNode.IsExpanded = true;
        Assert.True(goToNode.IsVisible);
    }

    [Fact]
    public async Task Moving_a_node_keeps_its_place_on_the_step_and_routes_its_arrow_around_a_node_between()
    {
        Script script = NewScript();
        AbstractStep sleep = Add<Sleep>(script.RootStep);
        AbstractStep writeLog = Add<WriteLog>(script.RootStep);
        AbstractStep @if = Add<If>(script.RootStep);
        FlowchartViewModel flowchart = await LoadAsync(script);

        NodeViewModel ifNode = Node(flowchart, @if), writeLogNode = Node(flowchart, writeLog);
        ArrowViewModel arrow = flowchart.Items.OfType<ArrowViewModel>().Single(x => x.EndArrowConnector.AttachedNode == writeLogNode);
        List<Vector2>? recalculated = null;
        arrow.PathRecalculated += (_, path) => recalculated = path.ToList();

        int dragEvents = 0;
        flowchart.NodePositionChangedOnDrag += (_, _) => dragEvents++;
        int zIndex = writeLogNode.ZIndex;

        // Dragged as the node control drags: the node draws above all while the condition ends up
        // between the sleep and the log step.
        writeLogNode.IsDragging = true;
        Assert.True(flowchart.Items.OfType<NodeViewModel>().Where(x => x != writeLogNode).All(x => x.ZIndex < writeLogNode.ZIndex));
        writeLogNode.SetPosition(writeLogNode.X, ifNode.Y + ifNode.Height + 100);
        writeLogNode.IsDragging = false;
        Assert.Equal(zIndex, writeLogNode.ZIndex);
        Assert.Equal(1, dragEvents);

        Assert.Equal(new Vector2(writeLogNode.X, ifNode.Y + ifNode.Height + 100), writeLog.PositionOnFlowchart);
        Assert.NotNull(recalculated);
        Assert.Equal(arrow.Path, recalculated);
        RectangleBounds sleepBounds = B(Node(flowchart, sleep));
        Assert.Equal(new Vector2(sleepBounds.Left + sleepBounds.Width / 2, sleepBounds.Bottom), arrow.Path[0]);
        Assert.Equal(new Vector2(writeLogNode.X + writeLogNode.Width / 2, writeLogNode.Y), arrow.Path[^1]);
        for (int i = 1; i < arrow.Path.Count; i++)
        {
            Assert.False(Crosses(arrow.Path[i - 1], arrow.Path[i], B(ifNode)), $"segment {i} crosses the condition");
            Assert.True(arrow.Path[i - 1].X == arrow.Path[i].X || arrow.Path[i - 1].Y == arrow.Path[i].Y);
        }

        // Close below the sleep and off its centre, the arrow turns half way down and never goes back up.
        writeLogNode.SetPosition(sleepBounds.Left + 100, sleepBounds.Bottom + 25);
        Assert.Equal(new Vector2(writeLogNode.X + writeLogNode.Width / 2, writeLogNode.Y), arrow.Path[^1]);
        Assert.All(arrow.Path.Zip(arrow.Path.Skip(1)), segment => Assert.True(segment.Second.Y >= segment.First.Y));
    }

    [Fact]
    public async Task Deleting_the_selected_nodes_removes_their_steps_unless_they_may_not_be_deleted()
    {
        Script script = NewScript();
        AbstractStep sleep = Add<Sleep>(script.RootStep);
        AbstractStep @if = Add<If>(script.RootStep);
        AbstractStep writeLog = Add<WriteLog>(script.RootStep);
        FlowchartViewModel flowchart = await LoadAsync(script);

        await Node(flowchart, writeLog).SelectCommand.Execute(false);
        await Node(flowchart, @if.Childs[0]).SelectCommand.Execute(true);
        await flowchart.DeleteSelectedStepsAndArrowsCommand.Execute();

        Assert.Equal(new[] { sleep, @if }, script.RootStep.Childs);
        Assert.Equal(2, @if.Childs.Count); // IfTrue is not for the user to delete
        Assert.Null(flowchart.FindStepNode(writeLog));
        Assert.DoesNotContain("If->WriteLog", Arrows(flowchart));
    }

    [Fact]
    public async Task A_connection_is_made_only_where_the_steps_rules_allow_it()
    {
        Script script = NewScript();
        AbstractStep sleep = Add<Sleep>(script.RootStep);
        AbstractStep @if = Add<If>(script.RootStep);
        AbstractStep elseIf = StepFactory.Create(typeof(ElseIf));
        @if.Insert(1, new[] { elseIf });
        AbstractStep writeLog = Add<WriteLog>(script.RootStep);
        FlowchartViewModel flowchart = await LoadAsync(script);
        string[] arrowsBefore = Arrows(flowchart);

        async Task ConnectSleepTo(AbstractStep target)
        {
            await Node(flowchart, sleep).OutConnector!.BeginConnectionCreationCommand.Execute();
            ArrowViewModel arrow = flowchart.Items.OfType<ArrowViewModel>().Single(x => x.EndArrowConnector.IsDragging);
            NodeViewModel targetNode = Node(flowchart, target);
            await arrow.EndArrowConnector.MoveOnDragCommand.Execute(new Vector2(targetNode.X + 5, targetNode.Y + 5));
            Assert.Equal(targetNode, arrow.EndArrowConnector.AttachedNode);
            arrow.EndArrowConnector.IsDragging = false;
        }

        // An else-if may only follow the true branch or another else-if.
        await ConnectSleepTo(elseIf);
        Assert.Equal(new[] { sleep, @if, writeLog }, script.RootStep.Childs);
        Assert.Equal(3, @if.Childs.Count);
        Assert.Equal(arrowsBefore, Arrows(flowchart));

        await ConnectSleepTo(writeLog);
        Assert.Equal(new[] { sleep, writeLog, @if }, script.RootStep.Childs);
        Assert.Contains("Sleep->WriteLog", Arrows(flowchart));
        Assert.Contains("WriteLog->If", Arrows(flowchart));
    }

    [Fact]
    public async Task A_step_dragged_from_the_activities_drops_into_a_container_that_may_hold_it()
    {
        Script script = NewScript();
        AbstractStep @if = Add<If>(script.RootStep);
        AbstractStep writeLog = Add<WriteLog>(@if.Childs[0]);
        FlowchartViewModel flowchart = await LoadAsync(script);
        var ifTrue = (ContainerNodeViewModel)Node(flowchart, @if.Childs[0]);
        NodeViewModel writeLogNode = Node(flowchart, writeLog);

        // As the Flowchart control does on drag over and drop.
        var @case = new StepDragData(new List<AbstractStep> { StepFactory.Create(typeof(Case)) }, null);
        await ifTrue.ValidateDragOverCommand.Execute(@case);
        Assert.False(ifTrue.IsDragOverValid); // a case belongs in a switch

        AbstractStep sleep = StepFactory.Create(typeof(Sleep));
        var drag = new StepDragData(new List<AbstractStep> { sleep }, null) { DropPositionOnFlowchart = new Vector2(writeLogNode.X, writeLogNode.Y - 5) };
        await ifTrue.ValidateDragOverCommand.Execute(drag);
        Assert.True(ifTrue.IsDragOverValid);
        await ifTrue.DropStepCommand.Execute(drag);

        Assert.Equal(new[] { sleep, writeLog }, @if.Childs[0].Childs);
        NodeViewModel sleepNode = Node(flowchart, sleep);
        Assert.Equal(ifTrue, sleepNode.ParentContainerNode);
        Assert.True(Inside(B(sleepNode), B(ifTrue)));
        Assert.Contains("Sleep->WriteLog", Arrows(flowchart));
        Assert.Contains("IfTrue->Sleep", Arrows(flowchart));
    }
}
