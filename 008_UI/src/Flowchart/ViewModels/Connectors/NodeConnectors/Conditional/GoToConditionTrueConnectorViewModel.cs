using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;

/// <summary>
/// The "true" connector of a conditional go-to: its arrow leads to the step named by Target.
/// </summary>
public sealed class GoToConditionTrueConnectorViewModel : NodeConnectorViewModel
{
    public GoToConditionTrueConnectorViewModel(NodeViewModel parentNode, FlowchartViewModel flowchart)
        : base(parentNode, NodeSide.Right, flowchart)
    {
    }
}
