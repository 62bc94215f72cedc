using System.Collections.ObjectModel;
using System.Numerics;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UI.Flowchart.Enums;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using VALVINOR.BaseActivities;
using VALVINOR.Logic;

namespace UI.Flowchart.ViewModels;

/// <summary>
/// The items of one script's flowchart: a node per step (the root container holds them), the
/// connectors of the nodes, and the arrows between them. Arrows are read from the script: each
/// step leads to the next one in its container, a container's header to its first child, and a
/// conditional go-to to its target. Connecting or dropping changes the script only where the
/// steps' Allowed* rules let it.
/// </summary>
public sealed partial class FlowchartViewModel : ReactiveObject, IActivatableViewModel
{
    private const float Margin = 100;

    public FlowchartViewModel()
    {
        Activator = new ViewModelActivator();
        Items = new ObservableCollection<FlowchartItemViewModel>();
        ItemsToDisplayProvider = GetItemsToDisplay;

        AlignStepsCommand = ReactiveCommand.Create(AlignSteps);
        DeselectAllCommand = ReactiveCommand.Create(() => DeselectAllExceptOneItem(null));
        DeleteSelectedStepsAndArrowsCommand = ReactiveCommand.Create(DeleteSelectedStepsAndArrows);
    }

    public event EventHandler? NodePositionChangedOnDrag;

    public ViewModelActivator Activator { get; }
    public ObservableCollection<FlowchartItemViewModel> Items { get; }

    /// <summary>
    /// The visible items that lie in (or near) the scrolled viewport.
    /// </summary>
    public Func<IEnumerable<FlowchartItemViewModel>> ItemsToDisplayProvider { get; }

    [Reactive] public partial Script? Script { get; set; }
    [Reactive] public partial double Width { get; private set; }
    [Reactive] public partial double Height { get; private set; }
    [Reactive] public partial bool IsDragOver { get; set; }
    public bool IsVisible { get; set; }

    public float ScrollHorizontalOffset { get; set; }
    public float ScrollVerticalOffset { get; set; }
    public float ScrollZoomLevel { get; set; } = 1;
    public float ScrollContentXOffset { get; set; }
    public float ScrollContentYOffset { get; set; }
    public float ScrollViewportWidth { get; set; }
    public float ScrollViewportHeight { get; set; }

    public ReactiveCommand<Unit, Unit> AlignStepsCommand { get; }
    public ReactiveCommand<Unit, Unit> DeselectAllCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteSelectedStepsAndArrowsCommand { get; }

    public ContainerNodeViewModel? RootNode { get; internal set; }

    public NodeViewModel? FindStepNode(AbstractStep step) => Items.OfType<NodeViewModel>().FirstOrDefault(x => x.Step == step);

    public NodeViewModel? FindStepNode(string? stepId) =>
        stepId is null ? null : Items.OfType<NodeViewModel>().FirstOrDefault(x => x.Step?.Id == stepId);

    public void SelectStep(AbstractStep step) => FindStepNode(step)?.Select();

    public void DeselectStep(AbstractStep step) => FindStepNode(step)?.Deselect();

    public void DeselectAllExceptOneItem(FlowchartItemViewModel? item)
    {
        foreach (FlowchartItemViewModel other in Items)
        {
            if (other != item)
                other.Deselect();
        }
    }

    public Task AddItemToFlowchartAsync(FlowchartItemViewModel item)
    {
        Items.Add(item);
        item.Activator.Activate();
        return Task.CompletedTask;
    }

    public Task RemoveItemFromFlowchartAsync(FlowchartItemViewModel item)
    {
        item.Activator.Deactivate();
        Items.Remove(item);
        return Task.CompletedTask;
    }

    internal void RaiseNodePositionChangedOnDrag() => NodePositionChangedOnDrag?.Invoke(this, EventArgs.Empty);

    internal void UpdateSize()
    {
        var nodes = Items.OfType<NodeViewModel>().ToList();
        Width = nodes.Count == 0 ? 0 : nodes.Max(x => x.X + x.Width) + Margin;
        Height = nodes.Count == 0 ? 0 : nodes.Max(x => x.Y + x.Height) + Margin;
    }

    /// <summary>
    /// The topmost visible step node at a canvas position.
    /// </summary>
    internal NodeViewModel? FindNodeAt(Vector2 position, NodeViewModel? except) =>
        Items.OfType<NodeViewModel>()
            .Where(x => x != except && x.Step is not null && x.IsVisible && x.BoundsContains(position))
            .OrderByDescending(x => x.ZIndex)
            .FirstOrDefault();

    /// <summary>
    /// A dragged node (and what it holds) draws above everything; dropped, it goes back to its level.
    /// </summary>
    internal void HandleNodeDraggingChanged(NodeViewModel node, bool isDragging)
    {
        int top = isDragging ? Items.Max(x => x.ZIndex) + 1 : 0;

        foreach (NodeViewModel item in Subtree(node))
        {
            int level = item.Level * NodeViewModel.ZIndexPerLevel;
            item.SetZIndex(isDragging ? top + level - node.Level * NodeViewModel.ZIndexPerLevel : level);
        }
    }

    /// <summary>
    /// Applies an arrow whose end was dropped: a go-to's "true" arrow sets its target, or clears
    /// it when pulled off it; any other arrow makes the step it now leads to follow its source, if
    /// the rules allow. The arrows are then read again from the script, so a refused connection
    /// springs back.
    /// </summary>
    internal void ApplyConnection(ConnectionChangedEventArgs args)
    {
        ArrowViewModel arrow = args.ArrowConnector.Arrow;
        NodeConnectorViewModel source = arrow.SourceNodeConnector;
        NodeViewModel? target = arrow.EndArrowConnector.AttachedNode;

        if (source is GoToConditionTrueConnectorViewModel)
        {
            if (target?.Step is not null && target != source.ParentNode)
                source.ParentNode.Step!.SetPropertyValue(nameof(GoToBase.Target), target.Step.Id);
            else if (target is null && args.Action == ConnectionAction.Disconnected)
                source.ParentNode.Step!.SetPropertyValue(nameof(GoToBase.Target), null!);
        }
        else if (target?.Step is not null && RootNode is not null)
        {
            ContainerNodeViewModel container;
            int index;

            if (source is InternalContainerHeaderConnectorViewModel)
                (container, index) = ((ContainerNodeViewModel)source.ParentNode, 0);
            else if (source.ParentNode.Step is null)
                (container, index) = (RootNode, 0);
            else
                (container, index) = (source.ParentNode.ParentContainerNode!, source.ParentNode.Step.Index + 1);

            MoveNode(target, container, index);
        }

        RebuildArrows();
    }

    /// <summary>
    /// A node dropped onto a container moves into it where it was dropped (or else at the end), if
    /// the rules allow.
    /// </summary>
    internal void DropNode(NodeViewModel node, Vector2 position)
    {
        ContainerNodeViewModel? container = Items.OfType<ContainerNodeViewModel>()
            .Where(x => x.IsVisible && x.IsExpanded && !node.IsInSubtree(x) && x.BoundsContains(position))
            .OrderByDescending(x => x.ZIndex)
            .FirstOrDefault() ?? RootNode;

        if (container is null || container == node.ParentContainerNode)
            return;

        if (MoveNode(node, container, container.IndexAt(position.Y)) || MoveNode(node, container, container.Step!.Childs.Count))
            RebuildArrows();
    }

    /// <summary>
    /// Whether a step may stand at an index among a parent's children: the step must be movable,
    /// and the parent's and step's Allowed* lists must admit each other and the new neighbours.
    /// </summary>
    internal static bool CanPlace(AbstractStep parent, int index, AbstractStep step)
    {
        if (!step.IsDragable || step == parent || step.IsAncestorOf(parent) || !parent.CanHasChilds)
            return false;

        Type? type = TypeOf(step);

        if (!Allows(parent.AllowedChildren, type) || !Allows(step.AllowedParents, TypeOf(parent)))
            return false;

        var siblings = parent.Childs.ToList();
        int oldIndex = siblings.IndexOf(step);

        if (oldIndex >= 0)
        {
            siblings.RemoveAt(oldIndex);

            if (oldIndex < index)
                index--;
        }

        AbstractStep? previous = index > 0 ? siblings[index - 1] : null;
        AbstractStep? next = index < siblings.Count ? siblings[index] : null;

        if (previous is not null && (!Allows(step.AllowedPrecedingSiblings, TypeOf(previous)) || !Allows(previous.AllowedSubsequentSiblings, type)))
            return false;

        return next is null || (Allows(step.AllowedSubsequentSiblings, TypeOf(next)) && Allows(next.AllowedPrecedingSiblings, type));
    }

    private static Type? TypeOf(AbstractStep step) => (step as ExecutableStep)?.ActivityType;

    private static bool Allows(IReadOnlyCollection<Type>? allowed, Type? type) =>
        allowed is null || type is null || allowed.Any(x => x.IsAssignableFrom(type));

    private static IEnumerable<NodeViewModel> Subtree(NodeViewModel node) =>
        node is ContainerNodeViewModel container
            ? container.EnumerateNestedChildItems().OfType<NodeViewModel>().Prepend(node)
            : new[] { node };

    /// <summary>
    /// Moves a node's step to an index in a container's step, and the node with it.
    /// </summary>
    internal bool MoveNode(NodeViewModel node, ContainerNodeViewModel container, int index)
    {
        AbstractStep step = node.Step!;
        AbstractStep parent = container.Step!;

        if (index < parent.Childs.Count && parent.Childs[index] == step)
            return false;

        if (!CanPlace(parent, index, step))
            return false;

        parent.Insert(index, new[] { step });

        node.ParentContainerNode?.RemoveChild(node);
        container.InsertChild(parent.Childs.IndexOf(step), node);
        HandleNodeDraggingChanged(node, false);
        node.SetPosition(node.X, node.Y);
        return true;
    }

    internal void RebuildArrows()
    {
        foreach (ArrowViewModel arrow in Items.OfType<ArrowViewModel>().ToList())
            _ = arrow.RemoveFromFlowchartAsync();

        RootNode?.GenerateArrowsRecursive();
    }

    private void AlignSteps()
    {
        RootNode?.RepositionChildNodesRecursive(true);
    }

    /// <summary>
    /// Removes the selected steps that may be deleted (with what they hold) from the script, and
    /// clears the target of each selected go-to arrow.
    /// </summary>
    private void DeleteSelectedStepsAndArrows()
    {
        var nodes = Items.OfType<NodeViewModel>()
            .Where(x => x.IsSelected && x.Step is { CanBeDeleted: true, IsRoot: false })
            .ToList();

        foreach (NodeViewModel node in nodes.Where(x => !x.EnumerateParents(false).Any(nodes.Contains)))
        {
            AbstractStep parent = node.Step!.Parent;
            parent.Childs.Remove(node.Step);
            parent.RecalculateHaveChilds();
            parent.RecalculateLastNestedChildGlobalIndex();

            foreach (NodeViewModel item in Subtree(node).ToList())
                _ = item.RemoveFromFlowchartAsync();

            node.ParentContainerNode?.RemoveChild(node);
        }

        foreach (ArrowViewModel arrow in Items.OfType<ArrowViewModel>().Where(x => x.IsSelected && x.SourceNodeConnector is GoToConditionTrueConnectorViewModel).ToList())
            arrow.SourceNodeConnector.ParentNode.Step!.SetPropertyValue(nameof(GoToBase.Target), null!);

        RebuildArrows();
        UpdateSize();
    }

    private IEnumerable<FlowchartItemViewModel> GetItemsToDisplay()
    {
        var items = Items.Where(x => x.Display && x.IsVisible);

        if (ScrollViewportWidth <= 0 || ScrollViewportHeight <= 0)
            return items.ToList();

        float zoom = ScrollZoomLevel > 0 ? ScrollZoomLevel : 1;
        RectangleBounds viewport = new RectangleBounds(
            (ScrollHorizontalOffset - ScrollContentXOffset) / zoom,
            (ScrollVerticalOffset - ScrollContentYOffset) / zoom,
            ScrollViewportWidth / zoom,
            ScrollViewportHeight / zoom).Inflate(Margin);

        return items.Where(x => x.HighDisplayPriorityOnAddition || viewport.Intersects(x.GetBounds(0, 0))).ToList();
    }
}
