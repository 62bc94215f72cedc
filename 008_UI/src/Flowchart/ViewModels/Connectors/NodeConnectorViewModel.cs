using System.Numerics;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UI.Flowchart.Enums;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.ViewModels.Connectors.NodeConnectors;

/// <summary>
/// The outgoing connector on a side of a node: the arrow from it leads to the step that follows.
/// Dragging away from it starts a new arrow whose end follows the pointer.
/// </summary>
public partial class NodeConnectorViewModel : ConnectorViewModel
{
    public NodeConnectorViewModel(NodeViewModel parentNode, NodeSide side, FlowchartViewModel flowchart) : base(flowchart)
    {
        ParentNode = parentNode;
        Side = side;
        BeginConnectionCreationCommand = ReactiveCommand.CreateFromTask(BeginConnectionCreationAsync);

        parentNode.BoundsChanged += (_, _) => RaisePositionChanged();
    }

    public NodeViewModel ParentNode { get; }
    [Reactive] public partial NodeSide Side { get; set; }
    [Reactive] public partial bool IsMouseDown { get; set; }
    public ReactiveCommand<Unit, Unit> BeginConnectionCreationCommand { get; }

    public override Vector2 CenterPosOnCanvas
    {
        get
        {
            RectangleBounds b = ParentNode.GetBounds();
            return Side switch
            {
                NodeSide.Top => new Vector2(b.Left + b.Width / 2, b.Top),
                NodeSide.Right => new Vector2(b.Right, b.Top + b.Height / 2),
                NodeSide.Left => new Vector2(b.Left, b.Top + b.Height / 2),
                _ => new Vector2(b.Left + b.Width / 2, b.Bottom)
            };
        }
    }

    /// <summary>
    /// Where the first segment of an arrow from this connector leads.
    /// </summary>
    internal virtual Vector2 Direction => Side switch
    {
        NodeSide.Top => -Vector2.UnitY,
        NodeSide.Right => Vector2.UnitX,
        NodeSide.Left => -Vector2.UnitX,
        _ => Vector2.UnitY
    };

    private async Task BeginConnectionCreationAsync()
    {
        IsMouseDown = false;

        var arrow = new ArrowViewModel(this, null, _flowchart, isEndBeingDragged: true);
        await arrow.AddToFlowchartAsync();
    }
}
