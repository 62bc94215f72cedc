/*
 * Draws a flowchart arrow from a source connector's node to an optional end node. It keeps the
 * routed path current as the ends move, and reports connection changes the user makes by dragging
 * the end. Two ArrowConnectorViewModel ends feed an ArrowPathBuilder, which raises
 * PathRecalculated whenever the path is rebuilt or shifted. While activated, the arrow listens to
 * both connectors and to whichever nodes they are attached to, rebinding as attachments change. A
 * drag of the end connector is bracketed: the attachments are snapshotted when the drag starts and
 * compared when it ends.
 */
using ReactiveUI;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Roy_T.AStar.Graphs;
using System.Reactive;
using System.ComponentModel;
using UI.Flowchart.Enums;
using System.Collections.ObjectModel;
using UI.Flowchart.Services.Arrow;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels;

public sealed partial class ArrowViewModel : FlowchartItemViewModel
{
    private const bool DisplayPathGraph = false;

    private readonly ArrowPathBuilder _arrowPathBuilder;
    /// <summary>
    /// Pool of view models for displaying routing-graph nodes, matched to graph nodes by index and
    /// reused between calls.
    /// </summary>
    private readonly List<PathGraphNodeViewModel> _pathGraphNodes;

    /// <summary>
    /// Replaceable after construction through UpdateSourceNodeConnector, which changes how
    /// IsAttachedNodesHasSameParent picks the start side's parent.
    /// </summary>
    private NodeConnectorViewModel _sourceNodeConnector;
    /// <summary>
    /// Snapshot of both attachments, taken when an end drag begins and compared when it ends.
    /// </summary>
    private NodeViewModel? _previousStartNode;
    private NodeViewModel? _previousEndNode;
    private ObservableAsPropertyHelper<bool>? _isAttachedNodesHasSameParent;

    public ArrowViewModel(NodeConnectorViewModel sourceNodeConnector, NodeViewModel? endNode, FlowchartViewModel flowchart, bool isEndBeingDragged) : base(flowchart)
    {
        _pathGraphNodes = new List<PathGraphNodeViewModel>();

        _sourceNodeConnector = sourceNodeConnector;

        // The start end is always attached to the source connector's parent node, while the end
        // end may stay free and be dragged.
        StartArrowConnector = new ArrowConnectorViewModel(this, isStart: true, _flowchart);
        EndArrowConnector = new ArrowConnectorViewModel(this, isStart: false, _flowchart) { IsDragging = isEndBeingDragged };

        StartArrowConnector.Attach(sourceNodeConnector.ParentNode);

        if (endNode is not null)
            EndArrowConnector.Attach(endNode);

        // Created after the connectors are attached so the builder starts from their final state,
        // and before RecalculateArrowPath, which needs it.
        _arrowPathBuilder = new ArrowPathBuilder(StartArrowConnector, EndArrowConnector);

        InvokeConnectionChangedCommand = ReactiveCommand.Create<bool>(CommandToInvokeConnectionChanged);

        RecalculateArrowPath();

        this.WhenActivated(d =>
        {
            StartArrowConnector.BoundsChanged += HandleArrowConnectorPositionChanged;
            EndArrowConnector.BoundsChanged += HandleArrowConnectorPositionChanged;

            StartArrowConnector.AttachedNodeChanged += HandleArrowConnectorAttachedNodeChanged;
            EndArrowConnector.AttachedNodeChanged += HandleArrowConnectorAttachedNodeChanged;

            SetAttachedNodeBindings(StartArrowConnector.AttachedNode);
            SetAttachedNodeBindings(EndArrowConnector.AttachedNode);

            this.WhenAnyValue(
                    x => x.StartArrowConnector.AttachedNode,
                    x => x.EndArrowConnector.AttachedNode,
                    (startNode, endNode) => (startNode, endNode, this))
                .Select(x =>
                {
                    // A free end has no parent to compare, so it never counts as sharing one.
                    if (x.startNode is null || x.endNode is null)
                        return false;

                    // From a container's internal header connector the arrow runs inside that
                    // container, so the start node itself acts as the parent. Otherwise the start
                    // node's own parent container is used.
                    NodeViewModel? sourceParent = x.Item3.SourceNodeConnector is InternalContainerHeaderConnectorViewModel
                        ? x.startNode
                        : x.startNode.ParentContainerNode;
                    ContainerNodeViewModel? endParent = x.endNode.ParentContainerNode;

                    return sourceParent == endParent;
                }).ToProperty(this, nameof(IsAttachedNodesHasSameParent), out _isAttachedNodesHasSameParent)
                .DisposeWith(d);

            // Skip(1) drops the current value reported on subscription, so only real drag start
            // and stop transitions reach the command.
            this.WhenAnyValue(x => x.EndArrowConnector.IsDragging)
                .Skip(1)
                .InvokeCommand(this, x => x.InvokeConnectionChangedCommand)
                .DisposeWith(d);

            UpdateZIndex();

            // Undoes the handlers and node bindings on deactivation, using whatever nodes are
            // attached at that moment.
            Disposable.Create(() =>
            {
                StartArrowConnector.BoundsChanged -= HandleArrowConnectorPositionChanged;
                EndArrowConnector.BoundsChanged -= HandleArrowConnectorPositionChanged;

                StartArrowConnector.AttachedNodeChanged -= HandleArrowConnectorAttachedNodeChanged;
                EndArrowConnector.AttachedNodeChanged -= HandleArrowConnectorAttachedNodeChanged;

                RemoveAttachedNodeBindings(StartArrowConnector.AttachedNode);
                RemoveAttachedNodeBindings(EndArrowConnector.AttachedNode);
            }).DisposeWith(d);
        });
    }

    public event EventHandler<IEnumerable<Vector2>>? PathRecalculated;

    public ArrowConnectorViewModel StartArrowConnector { get; private set; }
    public ArrowConnectorViewModel EndArrowConnector { get; private set; }
    public ReadOnlyCollection<Vector2> Path => _arrowPathBuilder.Path;
    public NodeConnectorViewModel SourceNodeConnector => _sourceNodeConnector;
    /// <summary>
    /// Reads false until activation has created the helper.
    /// </summary>
    internal bool IsAttachedNodesHasSameParent => _isAttachedNodesHasSameParent?.Value ?? false;
    private ReactiveCommand<bool, Unit> InvokeConnectionChangedCommand { get; set; }

    internal override void AddToPosition(float xChange, float yChange)
    {
        // The builder shifts the existing path only when IsPathCalculationAllowed returns false,
        // which happens when both ends have a dragging ancestor. Otherwise nothing is moved here,
        // and the path is rebuilt from node events instead.
        if (IsPathCalculationAllowed())
            return;

        _arrowPathBuilder.AddToPosition(xChange, yChange, PathRecalculated);
    }

    internal override RectangleBounds GetBounds(float xOffsetAddition = 0, float yOffsetAddition = 0)
    {
        // Path must be non-empty, because Min and Max throw on an empty sequence. Example: points
        // (10,20) and (40,5) give x 10, y 5, width 30 and height 15, before the offsets are added.
        float minX = Path.Min(p => p.X);
        float minY = Path.Min(p => p.Y);
        float maxX = Path.Max(p => p.X);
        float maxY = Path.Max(p => p.Y);

        return new RectangleBounds(
            minX + xOffsetAddition,
            minY + yOffsetAddition,
            maxX - minX,
            maxY - minY);
    }

    internal override void Hide()
    {
        NodeViewModel? startNode = StartArrowConnector.AttachedNode;
        NodeViewModel? endNode = EndArrowConnector.AttachedNode;

        // The arrow hides only when both ends sit inside the same collapsed container. In every
        // other case a Hide call leaves it visible.
        if (startNode is null || endNode is null || !IsAttachedNodesContainsInSameTopLevelCollapsedContainer(startNode, endNode))
            return;

        IsVisible = false;

        EndArrowConnector.Hide();
    }

    internal override void Show()
    {
        IsVisible = true;

        // Show is unconditional, unlike Hide.
        EndArrowConnector.Show();
    }

    internal override async Task AddToFlowchartAsync()
    {
        await base.AddToFlowchartAsync();

        await StartArrowConnector.AddToFlowchartAsync();
        await EndArrowConnector.AddToFlowchartAsync();
    }

    internal override async Task RemoveFromFlowchartAsync()
    {
        await base.RemoveFromFlowchartAsync();

        await StartArrowConnector.RemoveFromFlowchartAsync();
        await EndArrowConnector.RemoveFromFlowchartAsync();

        // Any routing-graph display nodes are removed too, and the pool is emptied so a later
        // display starts fresh.
        foreach (PathGraphNodeViewModel pathGraphNodeViewModel in _pathGraphNodes)
            await pathGraphNodeViewModel.RemoveFromFlowchartAsync();

        _pathGraphNodes.Clear();
    }

    internal void UpdateSourceNodeConnector(NodeConnectorViewModel nodeConnector) => _sourceNodeConnector = nodeConnector;

    internal void RecalculateArrowPath()
    {
        if (IsPathCalculationAllowed())
            _arrowPathBuilder.RebuildPath(StartArrowConnector, EndArrowConnector, PathRecalculated);
    }

    private void SetAttachedNodeBindings(NodeViewModel? attachedNode)
    {
        if (attachedNode is not null)
        {
            attachedNode.BoundsChanged += HandleAttachedNodeBoundsChanged;
            attachedNode.PropertyChanged += HandleAttachedNodePropertyChanged;
        }
    }

    private void RemoveAttachedNodeBindings(NodeViewModel? attachedNode)
    {
        if (attachedNode is not null)
        {
            attachedNode.BoundsChanged -= HandleAttachedNodeBoundsChanged;
            attachedNode.PropertyChanged -= HandleAttachedNodePropertyChanged;
        }
    }

    private void HandleArrowConnectorPositionChanged(object? sender, BoundsChangedEventArgs e)
    {
        // An attached connector moves with its node, and HandleAttachedNodeBoundsChanged already
        // rebuilds the path for that, so only a free end triggers a rebuild here.
        if (((ArrowConnectorViewModel)sender!).AttachedNode is not null)
            return;

        if (e.IsPositionChanged)
            RecalculateArrowPath();
    }

    private void HandleAttachedNodeBoundsChanged(object? sender, BoundsChangedEventArgs e)
    {
        NodeViewModel? nodeViewModel = (NodeViewModel)sender!;

        // Nodes without a size yet are skipped, since no path can be routed around them.
        if (nodeViewModel is null || !nodeViewModel.HasSize)
            return;

        RecalculateArrowPath();
    }

    private void HandleAttachedNodePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The arrow's z-order follows its nodes, so a z-index change on either attached node
        // reorders the arrow.
        if (e.PropertyName == nameof(ZIndex))
            UpdateZIndex();
    }

    /// <summary>
    /// Slot i reuses pooled view model i when one exists. A null graph node hides its slot, and a
    /// missing slot gets a new view model built from the node and added to the flowchart. Pooled
    /// entries beyond the graph's count are hidden, not removed.
    /// </summary>
    private async Task DisplayPathGraphNodesAsync(IEnumerable<Node>? pathGraphNodes)
    {
        if (pathGraphNodes is null)
            return;

        for (int i = 0; i < pathGraphNodes.Count(); i++)
        {
            Node? pathGraphNode = pathGraphNodes.ElementAt(i);
            PathGraphNodeViewModel? pathGraphNodeViewModel = null;

            if (_pathGraphNodes.Count > i)
                pathGraphNodeViewModel = _pathGraphNodes[i];

            if (pathGraphNode is null)
            {
                pathGraphNodeViewModel?.Hide();
                continue;
            }

            if (pathGraphNodeViewModel is null)
            {
                pathGraphNodeViewModel = new PathGraphNodeViewModel(pathGraphNode, _flowchart);
                _pathGraphNodes.Add(pathGraphNodeViewModel);

                await pathGraphNodeViewModel.AddToFlowchartAsync();

                continue;
            }

            pathGraphNodeViewModel.Reset(pathGraphNode);
            pathGraphNodeViewModel.Show();
        }

        for (int i = pathGraphNodes.Count(); i < _pathGraphNodes.Count; i++)
            _pathGraphNodes[i].Hide();
    }

    private void UpdateZIndex()
    {
        NodeViewModel? startNode = StartArrowConnector.AttachedNode;
        NodeViewModel? endNode = EndArrowConnector.AttachedNode;

        // A free end counts as one above the highest item in the flowchart. Example: start node at
        // 3, free end, highest item at 5, so the arrow gets 6.
        int startZIndex = startNode?.ZIndex ?? Flowchart.Items.Max(x => x.ZIndex) + 1;
        int endZIndex = endNode?.ZIndex ?? Flowchart.Items.Max(x => x.ZIndex) + 1;

        ZIndex = Math.Max(startZIndex, endZIndex);
    }

    private bool IsPathCalculationAllowed()
    {
        IEnumerable<NodeViewModel>? startParents = StartArrowConnector.AttachedNode?.EnumerateParents(false);
        IEnumerable<NodeViewModel>? endParents = EndArrowConnector.AttachedNode?.EnumerateParents(false);

        // Returns false only when both ends are attached and each has a dragging node among its
        // parents.
        if (startParents is not null &&
            !startParents.All(n => !n.IsDragging) &&
            endParents is not null &&
            !endParents.All(n => !n.IsDragging))
        {
            return false;
        }

        return true;
    }

    private bool IsAttachedNodesContainsInSameTopLevelCollapsedContainer(NodeViewModel startNode, NodeViewModel endNode)
    {
        // Uses the last collapsed, non-root container in the order EnumerateParents(true) yields
        // them for the start node. The end node must then be found among that container's nested
        // items or be the container itself.
        ContainerNodeViewModel? parent = startNode.EnumerateParents(true).OfType<ContainerNodeViewModel>()
            .LastOrDefault(x => !x.IsRoot && !x.IsExpanded);

        if (parent is null)
            return false;

        IEnumerable<FlowchartItemViewModel> flowchartItems =
            parent.EnumerateNestedChildItems().Concat(Enumerable.Repeat(parent, 1));

        bool containsStartNode = false;
        bool containsEndNode = false;

        foreach (FlowchartItemViewModel item in flowchartItems)
        {
            if (item == startNode)
                containsStartNode = true;

            if (item == endNode)
                containsEndNode = true;
        }

        return containsStartNode && containsEndNode;
    }

    private void CommandToInvokeConnectionChanged(bool isEndDragging)
    {
        NodeViewModel? startNode = StartArrowConnector.AttachedNode;
        NodeViewModel? endNode = EndArrowConnector.AttachedNode;

        // When a drag begins, the attachments are only recorded, so changes made during the drag
        // are judged against this state.
        if (isEndDragging)
        {
            _previousStartNode = startNode;
            _previousEndNode = endNode;
            return;
        }

        // The start side reports Connected on its new node, or Disconnected on its previous node
        // when it is now free.
        if (startNode != _previousStartNode)
        {
            var args =
                new ConnectionChangedEventArgs(
                    startNode is null ? ConnectionAction.Disconnected : ConnectionAction.Connected,
                    startNode is null ? _previousStartNode! : startNode,
                    StartArrowConnector);
            (startNode is null ? _previousStartNode : startNode)?.InvokeConnectionChangedByUser(args);
        }

        if (endNode != _previousEndNode)
        {
            // The end side builds Connected arguments naming the new end node, or Disconnected
            // arguments naming the previous end node.
            var args =
                new ConnectionChangedEventArgs(
                    endNode is null ? ConnectionAction.Disconnected : ConnectionAction.Connected,
                    endNode is null ? _previousEndNode! : endNode,
                    EndArrowConnector);
            _previousStartNode?.InvokeConnectionChangedByUser(args);
        }

        // Refreshed so the next comparison starts from the current attachments.
        _previousStartNode = startNode;
        _previousEndNode = endNode;
    }

    private void HandleArrowConnectorAttachedNodeChanged(object? sender, AttachedNodeChangedEventArgs e)
    {
        // Handlers move from the old node to the new one before the rebuild, so only the current
        // node drives later updates.
        RemoveAttachedNodeBindings(e.OldAttachedNode);
        SetAttachedNodeBindings(e.NewAttachedNode);

        RecalculateArrowPath();
    }
}
