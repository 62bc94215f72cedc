using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.ViewModels.Connectors;

/// <summary>
/// One end of an arrow. Attached, it sits on its node (the start on the arrow's source connector,
/// the end on the top of the node it leads to); detached, it sits where it was dragged.
/// Dragging it over a node attaches it to that node.
/// </summary>
public sealed partial class ArrowConnectorViewModel : ConnectorViewModel
{
    private Vector2? _freePosition;

    public ArrowConnectorViewModel(ArrowViewModel arrow, bool isStart, FlowchartViewModel flowchart) : base(flowchart)
    {
        Arrow = arrow;
        IsStart = isStart;
        MoveOnDragCommand = ReactiveCommand.Create<Vector2>(MoveOnDrag);

        // An end draws above its arrow, whose head would otherwise cover it, so it can be grabbed.
        arrow.WhenAnyValue(x => x.ZIndex).Subscribe(zIndex => ZIndex = zIndex + 1);

        // A dropped end no longer marks the node under it.
        this.WhenAnyValue(x => x.IsDragging)
            .Where(isDragging => !isDragging && AttachedNode is not null)
            .Subscribe(_ => AttachedNode!.IsAnyConnectorAttachingToStep = false);
    }

    public event EventHandler<AttachedNodeChangedEventArgs>? AttachedNodeChanged;

    public ArrowViewModel Arrow { get; }
    public bool IsStart { get; }
    [Reactive] public partial NodeViewModel? AttachedNode { get; private set; }
    [Reactive] public partial bool IsDragging { get; set; }
    public ReactiveCommand<Vector2, Unit> MoveOnDragCommand { get; }

    public override Vector2 CenterPosOnCanvas
    {
        get
        {
            if (AttachedNode is null)
                return _freePosition ?? Arrow.SourceNodeConnector.CenterPosOnCanvas;

            if (IsStart)
                return Arrow.SourceNodeConnector.CenterPosOnCanvas;

            return new Vector2(AttachedNode.X + AttachedNode.Width / 2, AttachedNode.Y);
        }
    }

    public void Attach(NodeViewModel? node)
    {
        NodeViewModel? oldNode = AttachedNode;

        if (oldNode == node)
            return;

        if (oldNode is not null)
            oldNode.BoundsChanged -= HandleAttachedNodeBoundsChanged;

        if (node is not null)
            node.BoundsChanged += HandleAttachedNodeBoundsChanged;

        AttachedNode = node;
        AttachedNodeChanged?.Invoke(this, new AttachedNodeChangedEventArgs(oldNode, node));
        RaisePositionChanged();
    }

    internal override async Task RemoveFromFlowchartAsync()
    {
        await base.RemoveFromFlowchartAsync();

        if (AttachedNode is not null)
            AttachedNode.BoundsChanged -= HandleAttachedNodeBoundsChanged;
    }

    /// <summary>
    /// The end follows the pointer and attaches to the topmost node under it other than the
    /// arrow's own source. The start stays on the source.
    /// </summary>
    private void MoveOnDrag(Vector2 position)
    {
        if (IsStart)
            return;

        _freePosition = position;

        NodeViewModel? node = _flowchart.FindNodeAt(position, Arrow.SourceNodeConnector.ParentNode);

        if (node != AttachedNode)
        {
            if (AttachedNode is not null)
                AttachedNode.IsAnyConnectorAttachingToStep = false;

            if (node is not null)
                node.IsAnyConnectorAttachingToStep = true;

            Attach(node);
        }

        RaisePositionChanged();
    }

    private void HandleAttachedNodeBoundsChanged(object? sender, BoundsChangedEventArgs e) => RaisePositionChanged();
}
