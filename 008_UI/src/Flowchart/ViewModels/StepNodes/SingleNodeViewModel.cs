using VALVINOR.Logic;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// A step without children, or the start node of the script (no step). Its size is the user's.
/// </summary>
public class SingleNodeViewModel : NodeViewModel
{
    public const float DefaultWidth = 200;
    public const float DefaultHeight = 60;

    public SingleNodeViewModel(ContainerNodeViewModel? parent, AbstractStep? step, FlowchartViewModel flowchart)
        : base(parent, step, flowchart)
    {
    }
}
