using System.Numerics;
using UI.Flowchart.Models;

namespace UI.Flowchart.ViewModels.Connectors;

/// <summary>
/// A small handle on the canvas whose control is centred on CenterPosOnCanvas.
/// </summary>
public abstract class ConnectorViewModel : FlowchartItemViewModel
{
    private const float Size = 10;

    protected ConnectorViewModel(FlowchartViewModel flowchart) : base(flowchart)
    {
    }

    public abstract Vector2 CenterPosOnCanvas { get; }

    internal override RectangleBounds GetBounds(float xOffsetAddition = 0, float yOffsetAddition = 0) =>
        new(CenterPosOnCanvas.X - Size / 2 + xOffsetAddition, CenterPosOnCanvas.Y - Size / 2 + yOffsetAddition, Size, Size);

    /// <summary>
    /// Connectors follow what they are attached to; they only tell their control to move.
    /// </summary>
    internal override void AddToPosition(float xChange, float yChange) => RaisePositionChanged();

    internal void RaisePositionChanged() => RaiseBoundsChanged(new BoundsChangedEventArgs(true, false));
}
