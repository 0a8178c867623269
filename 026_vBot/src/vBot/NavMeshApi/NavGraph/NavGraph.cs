/*
 * Provides a navigation graph of nodes grouped by region, in two forms. INavGraph is a read-only
 * view: nodes are int ids, each region maps to an array of its node ids, and a node's edges are a
 * half-open range of flat indices into shared target and cost arrays. NavGraphExtensions builds on
 * that view: edge counts, region mesh lookup and a nearest-node search. NavGraph is a mutable,
 * dictionary-based graph whose RegionIndex is kept in step with Nodes by AddNode and RemoveNode.
 * NavGraphCompact stores everything in parallel arrays, with node i's edges at indices
 * edgeStart[i] up to but not including edgeStart[i+1].
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using vBot.NavMeshApi.Dungeon;

namespace vBot.NavMeshApi.NavGraph;

/// <summary>
/// Interface for navigation graph implementations.
/// </summary>
public interface INavGraph
{
    int Version { get; }
    int NodeCount { get; }
    long EdgeCount { get; }
    IReadOnlyDictionary<ushort, int[]> RegionNodes { get; }

    // Node properties
    Vector3 GetNodePosition(int nodeId);
    ushort GetNodeRegion(int nodeId);
    int GetNodeFloor(int nodeId);

    // Edge access (mega-array: flat index into edgeTargets/edgeCosts)
    int GetNodeFirstEdge(int nodeId);
    int GetNodeLastEdge(int nodeId);
    int GetEdge(int edgeIndex);
    float GetEdgeCost(int edgeIndex);
}

/// <summary>
/// Members every INavGraph answers the same way (net48 has no default interface members). No graph
/// carries component ids, so GetNodeComponent reports -1 for every node.
/// </summary>
public static class NavGraphExtensions
{
    /// <summary>
    /// The edge range is half-open, so last minus first is the number of edges; it is 0 when the
    /// two are equal.
    /// </summary>
    public static int GetNodeEdgeCount(this INavGraph graph, int nodeId) => graph.GetNodeLastEdge(nodeId) - graph.GetNodeFirstEdge(nodeId);
    public static int GetNodeComponent(this INavGraph graph, int nodeId) => -1;
    public static bool TryGetRegionNodeIds(this INavGraph graph, ushort regionId, out int[] nodeIds) => graph.RegionNodes.TryGetValue(regionId, out nodeIds);

    /// <summary>The loaded dungeon mesh of a region the graph covers.</summary>
    public static bool TryGetRegionById(this INavGraph graph, ushort regionId, out NavMeshDungeon? region)
    {
        // The region must be both covered by the graph and loaded in NavMeshManager; a loaded mesh
        // that is not a NavMeshDungeon yields null and false.
        region = graph.RegionNodes.ContainsKey(regionId) && NavMeshManager.TryGet(regionId, out var mesh) ? mesh as NavMeshDungeon : null;
        return region != null;
    }

    /// <summary>The node of the point's region nearest to the point; false when the region has none.</summary>
    public static bool TryFindClosestNode(this INavGraph graph, NavMeshTransform transform, out int nodeId)
    {
        nodeId = -1;
        if (!graph.TryGetRegionNodeIds(transform.RegionId, out var ids))
            return false;

        var position = transform.WorldPosition;
        // Squared distances keep the ordering without a square root, and there is no distance cap,
        // so any node of the region can win.
        var best = float.MaxValue;
        foreach (var id in ids)
        {
            var distance = Vector3.DistanceSquared(position, graph.GetNodePosition(id));
            if (distance < best)
            {
                best = distance;
                nodeId = id;
            }
        }

        // An empty id array leaves nodeId at -1, so this returns false.
        return nodeId >= 0;
    }
}

public class NavGraph
{
    /// <summary>
    /// Keyed by each node's own Id; RegionIndex lists these same ids per region.
    /// </summary>
    public Dictionary<int, NavGraphNode> Nodes { get; set; } = new();

    // Grid-based spatial partitioning: RegionID -> List of Node IDs
    public Dictionary<ushort, List<int>> RegionIndex { get; set; } = new();

    public int Version { get; set; } = 1;

    public NavGraphNode? FindNearestNode(Vector3 position, ushort regionId, float maxDistance = 50.0f)
    {
        if (!RegionIndex.TryGetValue(regionId, out var indices))
            return null;

        NavGraphNode? best = null;
        // Starting at maxDistance squared (2500 for the default 50) means nodes at or beyond
        // maxDistance are never chosen; on equal distances the first node found stays, because the
        // test is strict.
        float minDstSq = maxDistance * maxDistance;

        foreach (var idx in indices)
        {
            // Ids still listed in the region index but absent from Nodes are skipped.
            if (!Nodes.TryGetValue(idx, out var node)) continue;

            float dstSq = Vector3.DistanceSquared(position, node.Position);
            if (dstSq < minDstSq)
            {
                minDstSq = dstSq;
                best = node;
            }
        }

        return best;
    }

    public void AddNode(NavGraphNode node)
    {
        Nodes[node.Id] = node;
        // A region's list is created when its first node is added.
        if (!RegionIndex.TryGetValue(node.RegionId, out var list))
        {
            list = new List<int>();
            RegionIndex[node.RegionId] = list;
        }

        list.Add(node.Id);
    }

    public IEnumerable<NavGraphNode> GetNodesInRegion(ushort regionId)
    {
        if (!RegionIndex.TryGetValue(regionId, out var indices))
            return Enumerable.Empty<NavGraphNode>();

        // The Select runs lazily, so Nodes is read when the result is enumerated, not when it is
        // returned.
        return indices.Select(i => Nodes[i]);
    }

    public void RemoveNode(int nodeId)
    {
        if (!Nodes.TryGetValue(nodeId, out var node))
            return;

        Nodes.Remove(nodeId);
        // The stored node's RegionId picks the list; List.Remove drops only the first matching id.
        if (RegionIndex.TryGetValue(node.RegionId, out var list))
        {
            list.Remove(nodeId);
        }
    }
}

/// <summary>
/// Compact navigation graph with flat-array CSR layout.
/// Zero per-node dictionary overhead.
/// Edge traversal: targets[start[node]..end[node]]
/// </summary>
public sealed class NavGraphCompact : INavGraph
{
    private readonly int _version;
    private readonly IReadOnlyDictionary<ushort, int[]> _regionIndex;
    private readonly Vector3[] _positions;
    private readonly ushort[] _regionIds;
    private readonly int[] _floorIndices; // per-node floor index
    /// <summary>
    /// Needs NodeCount + 1 entries, because GetNodeLastEdge reads the entry after the node.
    /// </summary>
    private readonly int[] _edgeStart;
    private readonly int[] _edgeTargets;
    private readonly float[] _edgeCosts;

    public int Version => _version;
    public int NodeCount => _positions.Length;
    public long EdgeCount => _edgeTargets.Length;
    public IReadOnlyDictionary<ushort, int[]> RegionNodes => _regionIndex;

    public NavGraphCompact(
        int version,
        Vector3[] positions,
        ushort[] regionIds,
        int[] floorIndices,
        int[] edgeStart,
        int[] edgeTargets,
        float[] edgeCosts,
        Dictionary<ushort, int[]> regionIndex)
    {
        _version = version;
        _positions = positions;
        _regionIds = regionIds;
        _floorIndices = floorIndices;
        _edgeStart = edgeStart;
        _edgeTargets = edgeTargets;
        _edgeCosts = edgeCosts;
        _regionIndex = regionIndex;
    }

    public Vector3 GetNodePosition(int nodeId) => _positions[nodeId];
    public ushort GetNodeRegion(int nodeId) => _regionIds[nodeId];

    public int GetNodeFloor(int nodeId)
    {
        // A graph built without floor data, or a node id beyond the floor array, reports floor 0.
        if (_floorIndices == null || nodeId >= _floorIndices.Length)
            return 0;
        return _floorIndices[nodeId];
    }

    // Node edges in mega-array: indices [start, end)
    // Traverse: _edgeTargets[i], cost: _edgeCosts[i] for i in [start,end)
    public int GetNodeFirstEdge(int nodeId) => _edgeStart[nodeId];
    /// <summary>
    /// With edgeStart {0, 2, 5}, node 1 owns edge indices 2, 3 and 4.
    /// </summary>
    public int GetNodeLastEdge(int nodeId) => _edgeStart[nodeId + 1];
    public int GetEdge(int edgeIndex) => _edgeTargets[edgeIndex];

    public int GetMaxEdgeTarget()
    {
        // Returns -1 when there are no edges; otherwise it scans every target on each call.
        if (_edgeTargets.Length == 0) return -1;
        return _edgeTargets.Max();
    }

    public float GetEdgeCost(int edgeIndex) => _edgeCosts[edgeIndex];
}
