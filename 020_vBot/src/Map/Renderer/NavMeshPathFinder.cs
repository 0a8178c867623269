/*
 * Plans a route between two NavMesh transforms. FindPath first tries a single straight line, and
 * falls back to an A* search over grid steps of 600 units when that line is blocked. Every
 * candidate step is accepted only if IsPassable's three parallel raycasts all succeed. A found
 * chain of nodes is rebuilt by BuildPath, thinned by Simplify and then subdivided by Resample into
 * Corners. The instance's Path list is cleared at the start of each call and filled during it, so
 * concurrent searches on one instance would mix their entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using vBot.NavMeshApi;

namespace Map.Renderer;

/// <summary>
/// Finds paths on the NavMesh with an A* search over a fixed set of neighbour offsets,
/// checking every step with a widened raycast.
/// </summary>
public class NavMeshPathFinder
{
    /// <summary>
    /// NavMesh transforms that were expanded during the last search
    /// </summary>
    public List<NavMeshTransform> Path { get; private set; } = [];

    /// <summary>
    /// Half-width of the corridor that IsPassable tests on each side of a step, not the length of
    /// the step itself.
    /// </summary>
    private const float NEIGHBOUR_DISTANCE = 50.0f;
    /// <summary>
    /// Both the length of every neighbour step and the side length of the grid cells used as
    /// closed-set keys.
    /// </summary>
    private const float MIN_RAYCAST_DISTANCE = 600.0f;
    /// <summary>
    /// Tolerance for cost comparisons, and the minimum horizontal length below which a segment is
    /// treated as a point.
    /// </summary>
    private const float SMALL_OFFSET = 5.0f;
    /// <summary>
    /// Caps the number of dequeues, including stale entries that are skipped, not only expansions.
    /// </summary>
    private const int MAX_ITERATIONS = 50000;

    // Offsets to the eight neighbours of a grid position
    private static readonly (float X, float Z)[] Locations =
    [
        (0f, -MIN_RAYCAST_DISTANCE),
        (MIN_RAYCAST_DISTANCE, -MIN_RAYCAST_DISTANCE),
        (MIN_RAYCAST_DISTANCE, 0f),
        (MIN_RAYCAST_DISTANCE, MIN_RAYCAST_DISTANCE),
        (0f, MIN_RAYCAST_DISTANCE),
        (-MIN_RAYCAST_DISTANCE, MIN_RAYCAST_DISTANCE),
        (-MIN_RAYCAST_DISTANCE, 0f),
        (-MIN_RAYCAST_DISTANCE, -MIN_RAYCAST_DISTANCE),
    ];

    /// <summary>
    /// Performs A* search between two NavMesh transforms
    /// </summary>
    public PathResult FindPath(NavMeshTransform start, NavMeshTransform goal)
    {
        // The result starts with Found false and empty lists, which is what the caller sees if an
        // exception is caught.
        var result = new PathResult();
        var stopwatch = Stopwatch.StartNew();

        Path.Clear();

        try
        {
            // Basic validation
            if (start == null) throw new ArgumentNullException(nameof(start));
            // These throws are caught below, so a null argument ends up in Report rather than
            // reaching the caller.
            if (goal == null) throw new ArgumentNullException(nameof(goal));

            // Direct line between start and goal
            if (
                IsPassable(
                    start,
                    goal,
                    NavMeshRaycastType.DETOUR_RAY_RAYCAST,
                    NEIGHBOUR_DISTANCE,
                    out _
                )
            )
            {
                // In the straight-line case Waypoints holds just the two endpoints, and Nodes
                // stays empty.
                result.Found = true;
                result.Waypoints.Add(new NavMeshTransform(start));
                result.Waypoints.Add(new NavMeshTransform(goal));
                result.Corners = Resample(result.Waypoints, 100f);
                result.Iterations = 0;
                stopwatch.Stop();
                result.ElapsedTicks = stopwatch.ElapsedTicks;
                return result;
            }

            // Priorities are fixed at enqueue time as Cost + Estimate, so a cell can sit in the
            // queue several times with different costs.
            var open = new PriorityQueue<PathNode, float>();
            var closedList = new HashSet<(int X, int Z, uint Region)>();
            var closedListCostSoFar = new Dictionary<(int X, int Z, uint Region), float>();

            var startNode = this.MakeNewNode(start, null, goal);

            open.Enqueue(startNode, startNode.Priority);

            // Store the cost so far for comparison later
            closedListCostSoFar[startNode.CellKey] = startNode.Cost;

            int numOfIterations = 0;
            int expanded = 0;
            int blocked = 0;
            while (open.Count > 0 && numOfIterations < MAX_ITERATIONS)
            {
                numOfIterations += 1;
                // Stale queue entries are discarded here: an entry is skipped when its cost is
                // more than 5 above the best cost stored for its cell.
                var current = open.Dequeue();

                // Skip cells already reached with a lower cost
                if (
                    closedListCostSoFar.TryGetValue(current.CellKey, out var _OldCost)
                    && current.Cost > _OldCost + SMALL_OFFSET
                )
                {
                    continue;
                }

                expanded += 1;

                // Only the first 40 expanded transforms are recorded, which bounds what Nodes can
                // hold.
                if (Path.Count < 40)
                {
                    Path.Add(current.Transform);
                }

                // The search stops within 700 units of the goal, not at the goal itself. A node
                // one axis step (600) away qualifies, but one diagonal step (about 848.5) away
                // does not.
                if (IsNearGoal(current.Transform, goal))
                {
                    result.Found = true;
                    result.Waypoints = BuildPath(current, goal);
                    result.Corners = Resample(result.Waypoints, 100f);
                    result.Iterations = expanded;
                    result.Nodes = new List<NavMeshTransform>(Path);
                    stopwatch.Stop();
                    result.ElapsedTicks = stopwatch.ElapsedTicks;
                    return result;
                }

                // The cell is closed only after the goal test, so the goal test sees every
                // expanded node.
                closedList.Add(current.CellKey);

                foreach (var location in Locations)
                {
                    // The neighbour is a copy of the current transform, so moving it leaves the
                    // current node's Transform untouched.
                    var nodeLocation = new NavMeshTransform(current.Transform);
                    nodeLocation.Offset += new Vector3(location.X, 0f, location.Z);
                    nodeLocation.Normalize();
                    if (nodeLocation == null) throw new ArgumentNullException(nameof(nodeLocation));
                    // Cells are computed after the move, so a step into another region gives a
                    // different key even at the same X and Z.
                    var cell = Cell(nodeLocation);

                    if (closedList.Contains(cell))
                    {
                        continue;
                    }

                    // Neighbour not reachable, continue to next neighbour...
                    if (
                        !IsPassable(
                            current.Transform,
                            nodeLocation,
                            NavMeshRaycastType.DETOUR_RAY_RAYCAST,
                            NEIGHBOUR_DISTANCE,
                            out _
                        )
                    )
                    {
                        blocked += 1;
                        continue;
                    }

                    // Step costs are 3D straight-line distances, for example 600 for an axis step
                    // on flat ground and about 848.5 for a diagonal one.
                    var newCost = current.Cost + Distance(current.Transform, nodeLocation);

                    // Have we seen this node before
                    if (
                        closedList.Contains(cell)
                        && closedListCostSoFar.TryGetValue(cell, out var oldcostSoFar)
                        && newCost >= oldcostSoFar - SMALL_OFFSET
                    )
                    {
                        continue;
                    }

                    // If haven't visited node, or new cost is better than the stored cost
                    if (
                        !closedListCostSoFar.TryGetValue(cell, out var oldCost)
                        || newCost < oldCost - SMALL_OFFSET
                    )
                    {
                        closedListCostSoFar[cell] = newCost;

                        // Remove the node from the closedList collection if a better path found
                        if (closedList.Contains(cell))
                        {
                            closedList.Remove(cell);
                        }

                        var aNode = new PathNode();
                        aNode.Transform = nodeLocation;
                        aNode.Parent = current;
                        aNode.Cost = newCost;
                        aNode.Estimate = HeuristicCostEstimate(nodeLocation, goal);
                        aNode.CellKey = cell;
                        open.Enqueue(aNode, aNode.Priority);
                    }
                }
            }

            // The report tells an exhausted queue apart from hitting the iteration cap, and
            // Iterations counts only expansions, not skipped entries.
            result.Found = false;
            result.Report =
                numOfIterations < MAX_ITERATIONS
                    ? $"No Path Found, open: {open.Count}, blocked: {blocked}"
                    : $"Max iterations reached: {MAX_ITERATIONS}, blocked: {blocked}";
            result.Iterations = expanded;
            result.Nodes = new List<NavMeshTransform>(Path);
        }
        catch (Exception ex)
        {
            // Path is not cleared here, so Nodes stays empty but Path keeps whatever was recorded
            // before the exception.
            result.Found = false;
            result.Report = ex.Message;
        }

        stopwatch.Stop();
        result.ElapsedTicks = stopwatch.ElapsedTicks;
        return result;
    }

    /// <summary>
    /// Checks the direct line and two parallel lines at the given distance on both sides
    /// </summary>
    private static bool IsPassable(
        NavMeshTransform start,
        NavMeshTransform end,
        NavMeshRaycastType raycastType,
        float width,
        out NavMeshRaycastHit? hit
    )
    {
        // The centre line is tested first, and a failure there skips the side lines; hit keeps the
        // value from the raycast that failed.
        if (!NavMeshPathfinder.Raycast(start, end, raycastType, out hit))
            return false;

        if (width <= 1f)
            return true;

        var posStart = start.Position;
        var posEnd = end.Position;
        var dirX = posEnd.X - posStart.X;
        var dirZ = posEnd.Z - posStart.Z;
        var len = MathF.Sqrt(dirX * dirX + dirZ * dirZ);

        // Segments shorter than 5 units horizontally have no usable direction, so only the centre
        // ray counts for them.
        if (len < SMALL_OFFSET)
            return true;

        // Normalized perpendicular vector (90 degrees)
        var normPerpX = -dirZ / len;
        // Perpendicular in the XZ plane: for a step from (0,0) to (600,0) the direction is
        // (600,0), giving the perpendicular (0,1). The side rays then run along Z=+50 and Z=-50.
        var normPerpZ = dirX / len;

        var sample1 = new NavMeshTransform(
            new Vector3(posStart.X + normPerpX * width, posStart.Y, posStart.Z + normPerpZ * width)
        );
        var sample2 = new NavMeshTransform(
            new Vector3(posEnd.X + normPerpX * width, posEnd.Y, posEnd.Z + normPerpZ * width)
        );
        if (sample1 == null) throw new ArgumentNullException(nameof(sample1));
        if (sample2 == null) throw new ArgumentNullException(nameof(sample2));

        if (!NavMeshPathfinder.Raycast(sample1, sample2, raycastType, out hit))
            return false;

        var sample3 = new NavMeshTransform(
            new Vector3(posStart.X - normPerpX * width, posStart.Y, posStart.Z - normPerpZ * width)
        );
        var sample4 = new NavMeshTransform(
            new Vector3(posEnd.X - normPerpX * width, posEnd.Y, posEnd.Z - normPerpZ * width)
        );
        if (sample3 == null) throw new ArgumentNullException(nameof(sample3));
        if (sample4 == null) throw new ArgumentNullException(nameof(sample4));

        if (!NavMeshPathfinder.Raycast(sample3, sample4, raycastType, out hit))
            return false;

        // On success hit is reported as null, even though the raycasts above wrote to it.
        hit = null;
        return true;
    }

    /// <summary>
    /// Creates a new search node
    /// </summary>
    private PathNode MakeNewNode(NavMeshTransform position, PathNode? parent, NavMeshTransform goal)
    {
        var node = new PathNode();
        node.Transform = new NavMeshTransform(position);
        node.Parent = parent;
        // The start node is created with no parent, so its cost is 0.
        node.Cost = parent == null ? 0f : parent.Cost + Distance(parent.Transform, position);
        node.Estimate = HeuristicCostEstimate(position, goal);
        node.CellKey = Cell(position);
        return node;
    }

    /// <summary>
    /// Gets the grid cell index for a transform
    /// </summary>
    private (int X, int Z, uint Region) Cell(NavMeshTransform point)
    {
        // The cast truncates toward zero, so X=1250 gives cell 2 and X=-1250 gives cell -2.
        return (
            (int)(point.Position.X / MIN_RAYCAST_DISTANCE),
            (int)(point.Position.Z / MIN_RAYCAST_DISTANCE),
            (uint)point.Region
        );
    }

    /// <summary>
    /// Whether a position is close enough to the goal to finish the search
    /// </summary>
    private bool IsNearGoal(NavMeshTransform from, NavMeshTransform goal)
    {
        return Distance(from, goal) < 700f;
    }

    /// <summary>
    /// Distance between two points
    /// </summary>
    private float Distance(NavMeshTransform from, NavMeshTransform to)
    {
        // Returns the straight-line distance. Cost, the heuristic and IsNearGoal all use this value.
        return MathF.Sqrt(from.Position.DistanceSquared(to.Position));
    }

    /// <summary>
    /// Calculates the heuristic cost between two points
    /// </summary>
    private float HeuristicCostEstimate(NavMeshTransform from, NavMeshTransform to)
    {
        // A straight-line distance cannot exceed the summed length of any chain of straight steps
        // to the goal.
        return Distance(from, to);
    }

    /// <summary>
    /// Retraces the path from the reached node back to start and appends the goal
    /// </summary>
    private List<NavMeshTransform> BuildPath(PathNode node, NavMeshTransform goal)
    {
        var path = new List<NavMeshTransform>();
        // The goal is added first and then the parent chain from the reached node back to the
        // start. Reversing turns [G, B, A, S] into [S, A, B, G].
        path.Add(new NavMeshTransform(goal));

        for (var current = node; current != null; current = current.Parent)
        {
            path.Add(current.Transform);
        }

        path.Reverse();
        return Simplify(path);
    }

    /// <summary>
    /// Simplifies a path by skipping points that are in direct reach
    /// </summary>
    private List<NavMeshTransform> Simplify(List<NavMeshTransform> points)
    {
        // Lists of two or fewer points are returned as the same instance, not as a copy.
        if (points.Count <= 2)
        {
            return points;
        }

        var finalPath = new List<NavMeshTransform> { points[0] };

        for (int i = 0; i < points.Count - 1; )
        {
            int next = i + 1;
            // From point i every later point is tried, and the farthest passable one wins even if
            // points between it and i are not directly reachable. If none is passable the walk
            // moves to i+1.
            for (int j = i + 2; j < points.Count; j++)
            {
                if (
                    IsPassable(
                        points[i],
                        points[j],
                        NavMeshRaycastType.DETOUR_RAY_RAYCAST,
                        NEIGHBOUR_DISTANCE,
                        out _
                    )
                )
                {
                    next = j;
                }
            }

            finalPath.Add(points[next]);
            // Because next is always greater than i, the outer loop advances on every pass and
            // ends at the last point.
            i = next;
        }

        return finalPath;
    }

    /// <summary>
    /// Subdivides each segment of a path into steps of at most the given length
    /// </summary>
    private static List<NavMeshTransform> Resample(List<NavMeshTransform> points, float step)
    {
        var resampled = new List<NavMeshTransform>();
        if (points.Count == 0)
        {
            return resampled;
        }

        // Steps of 10 or less are raised to 10, which bounds how many points one segment can
        // produce.
        if (step <= 10f)
        {
            step = 10f;
        }

        var first = new NavMeshTransform(points[0]);
        if (first == null) throw new ArgumentNullException(nameof(first));
        resampled.Add(first);

        for (int i = 0; i < points.Count - 1; i++)
        {
            var from = points[i].Position;
            var to = points[i + 1].Position;

            var dx = to.X - from.X;
            var dz = to.Z - from.Z;
            var len = MathF.Sqrt(dx * dx + dz * dz);

            // Near-duplicate points produce no output, so the result can have fewer segments than
            // the input.
            if (len < SMALL_OFFSET)
            {
                continue;
            }

            // The segment is split evenly rather than into fixed steps: a length of 250 with step
            // 100 gives 3 points spaced about 83.3 apart. Y is interpolated too, although the
            // length uses only X and Z.
            var count = (int)MathF.Ceiling(len / step);
            if (count < 1)
            {
                count = 1;
            }

            for (int k = 1; k <= count; k++)
            {
                var t = (float)k / (float)count;
                var point = new NavMeshTransform(
                    new Vector3(
                        from.X + (to.X - from.X) * t,
                        from.Y + (to.Y - from.Y) * t,
                        from.Z + (to.Z - from.Z) * t
                    )
                );
                if (point == null) throw new ArgumentNullException(nameof(point));
                resampled.Add(point);
            }
        }

        return resampled;
    }

    /// <summary>
    /// Waypoints holds the simplified route, Corners its resampled form, Iterations the expanded
    /// node count (0 for a direct line), and Nodes a copy of the recorded expansion list.
    /// </summary>
    public class PathResult
    {
        public bool Found { get; set; }

        public List<NavMeshTransform> Waypoints { get; set; } = [];

        public List<NavMeshTransform> Corners { get; set; } = [];

        public int Iterations { get; set; }

        public long ElapsedTicks { get; set; }

        public string? Report { get; set; }

        public List<NavMeshTransform> Nodes { get; set; } = [];
    }

    internal class PathNode : IComparable<PathNode>
    {
        public NavMeshTransform Transform { get; set; } = null!;

        public PathNode? Parent { get; set; }

        public float Cost { get; set; }

        public float Estimate { get; set; }

        /// <summary>
        /// The A* ordering key: the cost so far plus the straight-line estimate to the goal.
        /// </summary>
        public float Priority => Cost + Estimate;

        public (int X, int Z, uint Region) CellKey { get; set; }

        /// <summary>
        /// The priority queue in FindPath orders nodes by the float passed at enqueue, not by this
        /// comparison.
        /// </summary>
        public int CompareTo(PathNode? other)
        {
            if (other == null)
            {
                // A null other sorts after this node.
                return -1;
            }

            return Priority.CompareTo(other.Priority);
        }
    }
}
