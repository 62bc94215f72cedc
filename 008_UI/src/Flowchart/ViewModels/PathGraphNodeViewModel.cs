using System.Numerics;
using Roy_T.AStar.Graphs;
using UI.Flowchart.Models;

namespace UI.Flowchart.ViewModels;

/// <summary>
/// A point of an arrow's path graph, drawn for debugging the routing.
/// </summary>
public sealed class PathGraphNodeViewModel : FlowchartItemViewModel
{
    private const float Size = 4;

    public PathGraphNodeViewModel(Node node, FlowchartViewModel flowchart) : base(flowchart) => Position = node.Position;

    public Vector2 Position { get; private set; }

    internal void Reset(Node node)
    {
        Position = node.Position;
        RaiseBoundsChanged(new BoundsChangedEventArgs(true, false));
    }

    internal override RectangleBounds GetBounds(float xOffsetAddition = 0, float yOffsetAddition = 0) =>
        new(Position.X - Size / 2 + xOffsetAddition, Position.Y - Size / 2 + yOffsetAddition, Size, Size);

    internal override void AddToPosition(float xChange, float yChange)
    {
        Position += new Vector2(xChange, yChange);
        RaiseBoundsChanged(new BoundsChangedEventArgs(true, false));
    }
}
