using VALVINOR.Logic;

namespace UI.Flowchart.Models;

/// <summary>
/// A flowchart item that shows a script step (the start node shows none).
/// </summary>
public interface IStepProvider
{
    AbstractStep? Step { get; }
}
