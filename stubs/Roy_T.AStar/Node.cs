// Stand-in for the Roy_T.AStar package (not served): the graph node 008's ArrowViewModel names, a
// point of a path graph. The routing itself is UI.Flowchart.Services.Arrow.ArrowPathBuilder.
using System.Numerics;

namespace Roy_T.AStar.Graphs;

public sealed class Node
{
    public Node(Vector2 position) => Position = position;

    public Vector2 Position { get; }
}
