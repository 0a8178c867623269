/*
 * Finds a path over a navigation graph between two region-relative transforms. FindPath uses the
 * instance's own graph or the shared DefaultGraph, caches connected components and gathers
 * candidate nodes near each end. It then runs the partial class's A* search from each start
 * candidate in turn, toward the goal candidates in that start's component, and keeps the first
 * success. The path is the start transform, then each node as a region-local position, then the
 * goal transform. On failure Success stays false and ErrorMessage says why.
 */
using System.Diagnostics;
using System.Numerics;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation;

/// <summary>
/// The public entry to the search: graph nodes near the start and the goal (their region and its
/// eight neighbours, within maxDistance), then the A* search from the start candidates, best first,
/// to the goal candidates of the same connected part of the graph.
/// </summary>
public sealed partial class NavGraphAStarPathfinder
{
    private readonly INavGraph? _graph;

    public NavGraphAStarPathfinder(INavGraph? graph = null)
    {
        _graph = graph;
    }

    /// <summary>The graph a pathfinder made without one searches (the loaded navigation graph).</summary>
    public static INavGraph? DefaultGraph { get; set; }

    /// <summary>
    /// The instance graph wins. DefaultGraph is read on every call, so changing it affects every
    /// pathfinder built without a graph.
    /// </summary>
    public INavGraph? Graph => _graph ?? DefaultGraph;

    public PathResult FindPath(NavMeshTransform start, NavMeshTransform goal, float maxDistance, HashSet<int>? avoidNodes, CancellationToken ct)
    {
        var stopwatch = Stopwatch.StartNew();
        var result = new PathResult();
        var graph = Graph;
        if (graph == null)
        {
            result.ErrorMessage = "No navigation graph loaded";
            return result;
        }

        // Must run before the component filter below, which indexes _componentByNode for every
        // start and goal id.
        EnsureComponentsCached(graph);
        var startPos = start.WorldPosition;
        var goalPos = goal.WorldPosition;
        var goalFloor = ResolvePreferredFloor(graph, goalPos, goal.RegionId);
        var startIds = GetNearestCandidates(graph, startPos, GetNeighborRegions8(start.RegionId), maxDistance, 8, ResolvePreferredFloor(graph, startPos, start.RegionId), true).ToList();
        var goalIds = GetNearestCandidates(graph, goalPos, GetNeighborRegions8(goal.RegionId), maxDistance, 8, goalFloor).ToList();
        if (startIds.Count == 0 || goalIds.Count == 0)
        {
            // When both lists are empty, the missing start is the one reported.
            result.ErrorMessage = startIds.Count == 0 ? "No graph node near the start" : "No graph node near the goal";
            return result;
        }

        var context = new PathSearchContext { Graph = graph, IsDungeon = new RID(start.RegionId).IsDungeon, PreferredGoalFloor = goalFloor };
        var options = new SearchOptions { CancellationToken = ct, AvoidNodes = avoidNodes };
        foreach (var startId in startIds)
        {
            // Goals in another connected component cannot be reached, so they are dropped before
            // searching; a start with none left is skipped without a search.
            var reachable = new HashSet<int>(goalIds.Where(g => _componentByNode![g] == _componentByNode[startId]));
            if (reachable.Count == 0)
                continue;

            var end = context.FindPath(startId, reachable, false, out var iterations, ref options);
            // NodesExplored sums the iterations of every start tried, including the ones that
            // failed.
            result.NodesExplored += iterations;
            if (end == null)
                continue;

            var nodes = new List<int>();
            // The search returns the end node with Parent links back to the start, so the chain is
            // walked and then reversed into start-to-goal order.
            for (var node = end; node != null; node = node.Parent)
                nodes.Add(node.NodeId);
            nodes.Reverse();

            result.Path.Add(start.Clone());
            foreach (var nodeId in nodes)
            {
                var rid = new RID(graph.GetNodeRegion(nodeId));
                // Subtracting the region's Origin turns the node's graph position into a position
                // relative to its own region, the form NavMeshTransform holds.
                result.Path.Add(new NavMeshTransform(rid, graph.GetNodePosition(nodeId) - rid.Origin));
            }

            result.Path.Add(goal.Clone());
            // MovementWaypoints receives the same transforms as Path.
            result.MovementWaypoints.AddRange(result.Path);
            result.Success = true;
            break;
        }

        if (!result.Success)
            result.ErrorMessage = "No path between start and goal";
        result.ElapsedMs = stopwatch.ElapsedMilliseconds;
        return result;
    }
}
