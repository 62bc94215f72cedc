using System.ComponentModel;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UI.Flowchart.Enums;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using VALVINOR.BaseActivities;
using VALVINOR.Logic;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// A step on the flowchart. Its position (and, for single nodes, its size) is kept on the step;
/// its connectors lead to the steps that follow it.
/// </summary>
public abstract partial class NodeViewModel : FlowchartItemViewModel, IStepProvider
{
    /// <summary>Z-order steps between nesting levels; a node's connectors sit one above it.</summary>
    internal const int ZIndexPerLevel = 10;

    private readonly List<NodeConnectorViewModel> _connectors = new();

    protected NodeViewModel(ContainerNodeViewModel? parent, AbstractStep? step, FlowchartViewModel flowchart) : base(flowchart)
    {
        ParentContainerNode = parent;
        Step = step;
        AllowDrag = step is not null;
        DropCommand = ReactiveCommand.Create<Vector2>(position => _flowchart.DropNode(this, position));

        if (step is not null)
        {
            UpdateStepState();
            step.PropertyChanged += HandleStepPropertyChanged;
        }

        this.WhenAnyValue(x => x.IsDragging).Skip(1).Subscribe(isDragging => _flowchart.HandleNodeDraggingChanged(this, isDragging));
    }

    public AbstractStep? Step { get; }
    public ContainerNodeViewModel? ParentContainerNode { get; internal set; }
    public float X { get; private set; }
    public float Y { get; private set; }
    public float Width { get; protected set; }
    public float Height { get; protected set; }
    public float MinX => ParentContainerNode?.ContentLeft ?? 0;
    public float MinY => ParentContainerNode?.ContentTop ?? 0;
    public bool HasSize => Width > 0 && Height > 0;
    public IReadOnlyList<NodeConnectorViewModel> Connectors => _connectors;

    /// <summary>
    /// The connector whose arrow leads to the next step in the same container.
    /// </summary>
    public NodeConnectorViewModel? OutConnector { get; private set; }

    [Reactive] public partial bool IsDragging { get; set; }
    [Reactive] public partial bool IsResizing { get; set; }
    [Reactive] public partial bool AllowDrag { get; set; }
    [Reactive] public partial bool IsDraggingOverContainer { get; set; }
    [Reactive] public partial bool IsAnyConnectorAttachingToStep { get; set; }
    [Reactive] public partial bool IsEffectivelyEnabled { get; private set; }
    [Reactive] public partial bool HasErrors { get; private set; }
    [Reactive] public partial bool HasWarnings { get; private set; }
    [Reactive] public partial bool IsMouseWithinBounds { get; set; }
    [Reactive] public partial bool IsMouseNearStep { get; set; }

    /// <summary>
    /// Only steps that may be moved to another parent can be dropped onto a container.
    /// </summary>
    public bool AllowDragOverContainer => Step is { IsDragable: true, IsRoot: false };

    /// <summary>Drops this node at a canvas position: into the container under it.</summary>
    public ReactiveCommand<Vector2, Unit> DropCommand { get; }

    public void SetPosition(float x, float y)
    {
        x = Math.Max(x, MinX);
        y = Math.Max(y, MinY);

        float xChange = x - X;
        float yChange = y - Y;

        if (xChange == 0 && yChange == 0)
            return;

        AddToPosition(xChange, yChange);

        // Arrows between two nodes that move together are shifted, not routed again.
        foreach (ArrowViewModel arrow in _flowchart.Items.OfType<ArrowViewModel>().ToList())
        {
            if (IsInSubtree(arrow.StartArrowConnector.AttachedNode) && IsInSubtree(arrow.EndArrowConnector.AttachedNode))
                arrow.AddToPosition(xChange, yChange);
        }

        ParentContainerNode?.FitToChildren();
        _flowchart.UpdateSize();

        if (IsDragging)
            _flowchart.RaiseNodePositionChangedOnDrag();
    }

    public void SetSize(float width, float height)
    {
        if (width == Width && height == Height)
            return;

        Width = width;
        Height = height;
        Step?.SetFlowchartStepSize(width, height);
        RaiseBoundsChanged(new BoundsChangedEventArgs(false, true));

        ParentContainerNode?.FitToChildren();
        _flowchart.UpdateSize();

        if (IsResizing)
            _flowchart.RaiseNodePositionChangedOnDrag();
    }

    public bool BoundsContains(Vector2 point, float margin = 0) => GetBounds().Contains(point, margin);

    /// <summary>
    /// This node (when includeSelf) and then its containers, nearest first, up to the root.
    /// </summary>
    public IEnumerable<NodeViewModel> EnumerateParents(bool includeSelf)
    {
        if (includeSelf)
            yield return this;

        for (NodeViewModel? parent = ParentContainerNode; parent is not null; parent = parent.ParentContainerNode)
            yield return parent;
    }

    internal override RectangleBounds GetBounds(float xOffsetAddition = 0, float yOffsetAddition = 0) =>
        new(X + xOffsetAddition, Y + yOffsetAddition, Width, Height);

    internal override void AddToPosition(float xChange, float yChange)
    {
        X += xChange;
        Y += yChange;
        Step?.SetFlowchartStepPosition(new Vector2(X, Y));
        RaiseBoundsChanged(new BoundsChangedEventArgs(true, false));
    }

    internal override void Hide()
    {
        base.Hide();

        foreach (NodeConnectorViewModel connector in _connectors)
            connector.Hide();
    }

    internal override void Show()
    {
        base.Show();

        foreach (NodeConnectorViewModel connector in _connectors)
            connector.Show();
    }

    internal override async Task AddToFlowchartAsync()
    {
        await base.AddToFlowchartAsync();

        foreach (NodeConnectorViewModel connector in _connectors)
            await connector.AddToFlowchartAsync();
    }

    internal override async Task RemoveFromFlowchartAsync()
    {
        await base.RemoveFromFlowchartAsync();

        foreach (NodeConnectorViewModel connector in _connectors)
            await connector.RemoveFromFlowchartAsync();
    }

    /// <summary>
    /// Places the node at the position kept on its step, or else at the given default.
    /// </summary>
    internal void InitBounds(Vector2 defaultPosition, float defaultWidth, float defaultHeight)
    {
        Vector2 position = Step?.PositionOnFlowchart ?? defaultPosition;
        X = position.X;
        Y = position.Y;
        Width = Step?.WidthOnFlowchart ?? defaultWidth;
        Height = Step?.HeightOnFlowchart ?? defaultHeight;
    }

    /// <summary>
    /// Moves the node to a new place and stores it on the step, as a drag does.
    /// </summary>
    internal void MoveTo(float x, float y) => AddToPosition(x - X, y - Y);

    internal void ResizeTo(float width, float height)
    {
        Width = width;
        Height = height;
        RaiseBoundsChanged(new BoundsChangedEventArgs(false, true));
    }

    internal int Level => EnumerateParents(false).Count();

    internal void SetZIndex(int zIndex)
    {
        ZIndex = zIndex;

        foreach (NodeConnectorViewModel connector in _connectors)
            connector.ZIndex = zIndex + 1;
    }

    /// <summary>
    /// Every step gets an outgoing connector at the bottom; a conditional go-to also gets its
    /// "true" connector on the right.
    /// </summary>
    internal virtual void CreateConnectors()
    {
        OutConnector = new NodeConnectorViewModel(this, NodeSide.Bottom, _flowchart);
        _connectors.Add(OutConnector);

        if (Step is ExecutableStep { ActivityType: var type } && type == typeof(ConditionalGoTo))
            _connectors.Add(new GoToConditionTrueConnectorViewModel(this, _flowchart));
    }

    private protected void AddConnector(NodeConnectorViewModel connector) => _connectors.Add(connector);

    internal void InvokeConnectionChangedByUser(ConnectionChangedEventArgs args) => _flowchart.ApplyConnection(args);

    internal bool IsInSubtree(NodeViewModel? node) => node is not null && node.EnumerateParents(true).Contains(this);

    private void UpdateStepState()
    {
        IsEffectivelyEnabled = (Step as ExecutableStep)?.IsEffectivelyEnabled ?? true;
        HasErrors = Step!.HaveErrors;
        HasWarnings = Step.HasWarnings;
    }

    private void HandleStepPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ExecutableStep.IsEffectivelyEnabled) or nameof(AbstractStep.HaveErrors) or nameof(AbstractStep.HasWarnings))
            UpdateStepState();
    }
}
