using System.Numerics;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.Connectors.NodeConnectors;

/// <summary>
/// The connector under a container's header, inside it: its arrow leads to the first child.
/// </summary>
public sealed class InternalContainerHeaderConnectorViewModel : NodeConnectorViewModel
{
    public InternalContainerHeaderConnectorViewModel(ContainerNodeViewModel container, FlowchartViewModel flowchart)
        : base(container, NodeSide.Bottom, flowchart)
    {
    }

    public override Vector2 CenterPosOnCanvas
    {
        get
        {
            var container = (ContainerNodeViewModel)ParentNode;
            return new Vector2(container.X + container.Width / 2, container.Y + container.HeaderHeight);
        }
    }
}
