using UI.Flowchart.ViewModels;

namespace UI.Flowchart.Models;

/// <summary>
/// A flowchart control that is recycled across item view models: realized with one, virtualized
/// when it leaves the view.
/// </summary>
public interface IFlowchartItem
{
    FlowchartItemViewModel? CurrentViewModel { get; }
    FlowchartItemViewModel? PreviousViewModel { get; }
    void SetRealizedState(FlowchartItemViewModel newViewModel);
    void SetVirtualizedState();
}
