using System.Collections.ObjectModel;
using System.Numerics;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.Arrow;

/// <summary>
/// Routes an arrow from its start connector to its end: an orthogonal path found by A* on a grid
/// over the flowchart, around every visible node except the containers that hold either end.
/// The path leaves the source connector in its direction and enters the end node from the top.
/// </summary>
public sealed class ArrowPathBuilder
{
    private const float CellSize = 10;
    private const float Clearance = 10;
    private const float Lead = 20;
    private const float TurnCost = 3;
    private static readonly (int X, int Y)[] Directions = { (1, 0), (0, 1), (-1, 0), (0, -1) };

    private List<Vector2> _path = new();

    public ArrowPathBuilder(ArrowConnectorViewModel start, ArrowConnectorViewModel end)
    {
        Path = _path.AsReadOnly();
    }

    public ReadOnlyCollection<Vector2> Path { get; private set; }

    public void RebuildPath(ArrowConnectorViewModel start, ArrowConnectorViewModel end, EventHandler<IEnumerable<Vector2>>? pathRecalculated)
    {
        ArrowViewModel arrow = start.Arrow;
        Vector2 direction = arrow.SourceNodeConnector.Direction;

        Vector2 startPoint = start.CenterPosOnCanvas;
        Vector2 startLead = startPoint + direction * Lead;
        Vector2 endPoint = end.CenterPosOnCanvas;
        Vector2 endLead = end.AttachedNode is null ? endPoint : endPoint - new Vector2(0, Lead);

        // A node less than two leads below a downward start (a container's first child off its header's centre) is
        // reached by a turn half way down, not by a lead that goes below the end's lead and back up.
        float gap = endPoint.Y - startPoint.Y;
        if (end.AttachedNode is not null && direction == Vector2.UnitY && gap > 0 && gap < 2 * Lead)
            startLead.Y = endLead.Y = startPoint.Y + gap / 2;

        NodeViewModel sourceNode = arrow.SourceNodeConnector.ParentNode;
        var excluded = sourceNode.EnumerateParents(false).ToHashSet();

        if (end.AttachedNode is not null)
        {
            excluded.UnionWith(end.AttachedNode.EnumerateParents(false));

            // A container's header arrow runs inside the container to its child.
            if (sourceNode.IsInSubtree(end.AttachedNode))
                excluded.Add(sourceNode);
        }

        var obstacles = start.Flowchart.Items.OfType<NodeViewModel>()
            .Where(x => x.Display && x.IsVisible && x.HasSize && !excluded.Contains(x))
            .Select(x => x.GetBounds().Inflate(Clearance))
            .ToList();

        List<Vector2> route = Route(startLead, endLead, obstacles, DirectionIndex(direction)) ?? new List<Vector2> { startLead, endLead };
        route.Insert(0, startPoint);
        route.Add(endPoint);

        SetPath(Simplify(route));
        pathRecalculated?.Invoke(this, Path);
    }

    public void AddToPosition(float xChange, float yChange, EventHandler<IEnumerable<Vector2>>? pathRecalculated)
    {
        var change = new Vector2(xChange, yChange);
        SetPath(_path.Select(x => x + change).ToList());
        pathRecalculated?.Invoke(this, Path);
    }

    private void SetPath(List<Vector2> path)
    {
        _path = path;
        Path = path.AsReadOnly();
    }

    private static int DirectionIndex(Vector2 direction) =>
        direction.X > 0 ? 0 : direction.Y > 0 ? 1 : direction.X < 0 ? 2 : 3;

    /// <summary>
    /// A* over (cell, heading) states: each step costs 1, each turn TurnCost more. Null when the
    /// target cannot be reached.
    /// </summary>
    private static List<Vector2>? Route(Vector2 from, Vector2 to, List<RectangleBounds> obstacles, int heading)
    {
        // The grid spans both ends and every node near the straight way between them, so a
        // detour around those nodes fits; nodes farther off cannot be in the way.
        float minX = Math.Min(from.X, to.X), minY = Math.Min(from.Y, to.Y);
        float maxX = Math.Max(from.X, to.X), maxY = Math.Max(from.Y, to.Y);
        RectangleBounds near = new RectangleBounds(minX, minY, maxX - minX, maxY - minY).Inflate(10 * CellSize);

        foreach (RectangleBounds r in obstacles.Where(x => x.Intersects(near)))
        {
            minX = Math.Min(minX, r.Left);
            minY = Math.Min(minY, r.Top);
            maxX = Math.Max(maxX, r.Right);
            maxY = Math.Max(maxY, r.Bottom);
        }

        var origin = new Vector2(minX - 2 * CellSize, minY - 2 * CellSize);
        int columns = (int)MathF.Ceiling((maxX - origin.X) / CellSize) + 3;
        int rows = (int)MathF.Ceiling((maxY - origin.Y) / CellSize) + 3;
        var blocked = new bool[columns * rows];

        foreach (RectangleBounds r in obstacles)
        {
            int left = Math.Max(0, (int)MathF.Ceiling((r.Left - origin.X) / CellSize));
            int right = Math.Min(columns - 1, (int)MathF.Floor((r.Right - origin.X) / CellSize));
            int top = Math.Max(0, (int)MathF.Ceiling((r.Top - origin.Y) / CellSize));
            int bottom = Math.Min(rows - 1, (int)MathF.Floor((r.Bottom - origin.Y) / CellSize));

            for (int y = top; y <= bottom; y++)
                for (int x = left; x <= right; x++)
                    blocked[y * columns + x] = true;
        }

        (int X, int Y) Cell(Vector2 p) => ((int)MathF.Round((p.X - origin.X) / CellSize), (int)MathF.Round((p.Y - origin.Y) / CellSize));

        (int X, int Y) startCell = Cell(from), endCell = Cell(to);
        int startIndex = startCell.Y * columns + startCell.X, endIndex = endCell.Y * columns + endCell.X;
        blocked[startIndex] = blocked[endIndex] = false;

        var cost = new float[columns * rows * 4];
        var cameFrom = new int[columns * rows * 4];
        Array.Fill(cost, float.PositiveInfinity);

        var open = new PriorityQueue<int, float>();
        int first = startIndex * 4 + heading;
        cost[first] = 0;
        cameFrom[first] = -1;
        open.Enqueue(first, 0);

        while (open.TryDequeue(out int state, out float priority))
        {
            int cell = state / 4, dir = state % 4;
            int cx = cell % columns, cy = cell / columns;

            if (cell == endIndex)
                return Reconstruct(state, cameFrom, columns, origin);

            if (priority - Math.Abs(cx - endCell.X) - Math.Abs(cy - endCell.Y) > cost[state])
                continue;

            for (int d = 0; d < 4; d++)
            {
                if (d == (dir + 2) % 4)
                    continue;

                int nx = cx + Directions[d].X, ny = cy + Directions[d].Y;

                if (nx < 0 || ny < 0 || nx >= columns || ny >= rows || blocked[ny * columns + nx])
                    continue;

                int next = (ny * columns + nx) * 4 + d;
                float nextCost = cost[state] + 1 + (d == dir ? 0 : TurnCost);

                if (nextCost >= cost[next])
                    continue;

                cost[next] = nextCost;
                cameFrom[next] = state;
                open.Enqueue(next, nextCost + Math.Abs(nx - endCell.X) + Math.Abs(ny - endCell.Y));
            }
        }

        return null;
    }

    private static List<Vector2> Reconstruct(int state, int[] cameFrom, int columns, Vector2 origin)
    {
        var points = new List<Vector2>();

        for (; state >= 0; state = cameFrom[state])
        {
            int cell = state / 4;
            points.Add(origin + new Vector2(cell % columns, cell / columns) * CellSize);
        }

        points.Reverse();
        return points;
    }

    /// <summary>
    /// Makes every segment horizontal or vertical (a corner where both coordinates change), then
    /// drops repeated points and points in the middle of a straight run.
    /// </summary>
    private static List<Vector2> Simplify(List<Vector2> route)
    {
        var orthogonal = new List<Vector2> { route[0] };

        foreach (Vector2 point in route.Skip(1))
        {
            Vector2 last = orthogonal[^1];

            if (last.X != point.X && last.Y != point.Y)
                orthogonal.Add(new Vector2(point.X, last.Y));

            orthogonal.Add(point);
        }

        var result = new List<Vector2>();

        foreach (Vector2 point in orthogonal)
        {
            if (result.Count > 0 && result[^1] == point)
                continue;

            if (result.Count > 1 && IsStraight(result[^2], result[^1], point))
                result[^1] = point;
            else
                result.Add(point);
        }

        return result;
    }

    private static bool IsStraight(Vector2 a, Vector2 b, Vector2 c) =>
        (a.X == b.X && b.X == c.X && (b.Y - a.Y) * (c.Y - b.Y) >= 0) ||
        (a.Y == b.Y && b.Y == c.Y && (b.X - a.X) * (c.X - b.X) >= 0);
}
