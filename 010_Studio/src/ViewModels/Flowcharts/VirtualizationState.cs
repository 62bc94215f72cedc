namespace Studio.ViewModels.Flowcharts;

/// <summary>
/// Whether a recycled flowchart control shows a view model (realized) or waits for reuse.
/// </summary>
public enum VirtualizationState
{
    Virtualized,
    Realized
}
