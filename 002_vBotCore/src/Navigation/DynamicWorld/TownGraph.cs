using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core.Objects;

namespace vBot.Core.Navigation.DynamicWorld;

public sealed class TownGraph
{
    /// <summary>
    /// This is added only in the distance-based search. The weight-only search uses Weight alone.
    /// </summary>
    public const int FerryFlyshipExtraPenalty = 12000;

    private readonly Dictionary<int, List<TownEdge>> _adj;

    public TownGraph(Dictionary<int, List<TownEdge>> adjacency)
    {
        // The caller's dictionary is kept by reference, so later changes to it affect every
        // search.
        _adj = adjacency;
    }

    public sealed record TownEdge(
        int FromTownAreaId,
        int ToTownAreaId,
        uint OwnerTeleportId,
        uint TargetTeleportId,
        int Weight = 1000,
        int MinLevel = 0,
        int MaxLevel = 0,
        bool IsFerryOrFlyship = false)
    {
        /// <summary>True if player can use this teleport at the given level (min/max from DB, 0 = no limit).</summary>
        public bool CanUseAtLevel(int playerLevel) =>
            (MinLevel == 0 || playerLevel >= MinLevel) && (MaxLevel == 0 || playerLevel <= MaxLevel);
    }

    public IEnumerable<TownEdge> Edges
    {
        get
        {
            foreach (var kv in _adj)
            {
                foreach (var e in kv.Value)
                    yield return e;
            }
        }
    }

    /// <summary>Try to get the number of outgoing edges for a town area.</summary>
    public bool TryGetOutgoingEdgeCount(int townAreaId, out int count)
    {
        if (_adj.TryGetValue(townAreaId, out var list))
        {
            count = list.Count;
            return true;
        }
        count = 0;
        return false;
    }

    /// <summary>Get all ToTownAreaIds reachable from the given town area (adjacent towns).</summary>
    public IEnumerable<int> GetAdjacentTownIds(int townAreaId)
    {
        if (!_adj.TryGetValue(townAreaId, out var list))
            yield break;
        foreach (var e in list)
            yield return e.ToTownAreaId;
    }

    /// <summary>Get all town area IDs in the graph (for building TeleportGraph).</summary>
    public IEnumerable<int> TownAreaIds => _adj.Keys.OrderBy(i => i);

    /// <summary>Get all outgoing edges for a town area (for building edge lookup).</summary>
    public IEnumerable<TownEdge> GetOutgoing(int townAreaId)
    {
        return _adj.TryGetValue(townAreaId, out var list) ? list : Enumerable.Empty<TownEdge>();
    }

    /// <summary>Find route (list of town area ids) from origin to destination. Uses BFS by town area (wave = polygon), not by teleport ids.</summary>
    public List<int>? FindRouteTownAreas(int fromTownAreaId, int toTownAreaId)
    {
        // The same town returns a one-element route, while the edge-based searches return an empty
        // list.
        if (fromTownAreaId == toTownAreaId)
            return new List<int> { fromTownAreaId };

        var queue = new Queue<int>();
        queue.Enqueue(fromTownAreaId);
        var visited = new HashSet<int> { fromTownAreaId };
        var prev = new Dictionary<int, int>();

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (!_adj.TryGetValue(current, out var edges))
                continue;
            foreach (var edge in edges)
            {
                var next = edge.ToTownAreaId;
                // The target is recorded in prev when first seen and the search returns at once.
                // Because the search is breadth-first, this gives a path with the fewest hops.
                if (visited.Contains(next))
                    continue;
                prev[next] = current;
                if (next == toTownAreaId)
                    return Reconstruct(fromTownAreaId, toTownAreaId, prev);
                visited.Add(next);
                queue.Enqueue(next);
            }
        }
        return null;
    }

    /// <summary>Find best route using Dijkstra (weighted graph). Weight on edge = ferry/flyship high, walking=1000.</summary>
    public List<TownEdge>? FindRouteEdges(int fromTownAreaId, int toTownAreaId)
    {
        return FindRouteEdges(fromTownAreaId, toTownAreaId, 0);
    }

    /// <summary>Find best route from origin to destination. Only uses teleports the player can access at their level (MinLevel/MaxLevel). Exclude optional teleport IDs when player declines.</summary>
    public List<TownEdge>? FindRouteEdges(int fromTownAreaId, int toTownAreaId, int playerLevel, HashSet<uint>? excludeTeleportIds = null)
    {
        // An empty list means no teleport is needed. Null, returned below, means the destination
        // is unreachable.
        if (fromTownAreaId == toTownAreaId)
            return new List<TownEdge>();

        var dist = new Dictionary<int, int> { [fromTownAreaId] = 0 };
        var prevEdge = new Dictionary<int, TownEdge>();
        var visited = new HashSet<int>();
        // The tie-break on the node id is required because SortedSet drops any entry that compares
        // equal. Without it, two towns at the same distance would collapse into one and the second
        // would never be expanded.
        var queue = new SortedSet<(int dist, int node)>(Comparer<(int, int)>.Create((a, b) =>
        {
            int c = a.Item1.CompareTo(b.Item1);
            return c != 0 ? c : a.Item2.CompareTo(b.Item2);
        }));
        queue.Add((0, fromTownAreaId));

        while (queue.Count > 0)
        {
            var (d, u) = queue.Min;
            queue.Remove(queue.Min);
            if (!visited.Add(u))
                continue;
            if (u == toTownAreaId)
                return ReconstructEdges(fromTownAreaId, toTownAreaId, prevEdge);
            if (!_adj.TryGetValue(u, out var edges))
                continue;
            foreach (var edge in edges)
            {
                // Skip teleports the player cannot use at their level
                if (playerLevel > 0 && !edge.CanUseAtLevel(playerLevel))
                    continue;
                // Skip teleports the user has chosen not to use
                if (excludeTeleportIds != null && excludeTeleportIds.Contains(edge.OwnerTeleportId))
                    continue;
                var v = edge.ToTownAreaId;
                if (visited.Contains(v))
                    continue;
                var newDist = d + edge.Weight;
                if (!dist.TryGetValue(v, out var oldDist) || newDist < oldDist)
                {
                    // The old queue entry is removed before re-adding, so each node has at most
                    // one entry and its key always matches dist.
                    if (dist.ContainsKey(v))
                        queue.Remove((oldDist, v));
                    dist[v] = newDist;
                    prevEdge[v] = edge;
                    queue.Add((newDist, v));
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The group of towns joined to this one by edges either way, numbered from 1 in town order;
    /// 0 for a town with no edge. False for a town not in the graph.
    /// </summary>
    public bool HasComponentOf(int townAreaId, out int componentId)
    {
        componentId = 0;
        if (!_adj.ContainsKey(townAreaId))
            return false;
        var links = Edges.Concat(Edges.Select(e => e with { FromTownAreaId = e.ToTownAreaId, ToTownAreaId = e.FromTownAreaId }))
            .ToLookup(e => e.FromTownAreaId, e => e.ToTownAreaId);
        var seen = new HashSet<int>();
        foreach (var start in TownAreaIds.Where(links.Contains))
        {
            if (!seen.Add(start))
                continue;
            componentId++;
            var stack = new Stack<int>(new[] { start });
            while (stack.Count > 0)
            {
                var town = stack.Pop();
                if (town == townAreaId)
                    return true;
                foreach (var next in links[town].Where(seen.Add))
                    stack.Push(next);
            }
        }
        componentId = 0;
        return true;
    }

    private static List<int> Reconstruct(int from, int to, Dictionary<int, int> prev)
    {
        var path = new List<int> { to };
        var cur = to;
        while (cur != from)
        {
            // Stops when a town has no predecessor, so the returned path can start at a town other
            // than from.
            if (!prev.TryGetValue(cur, out cur))
                break;
            path.Add(cur);
        }
        path.Reverse();
        return path;
    }

    private static List<TownEdge> ReconstructEdges(int from, int to, Dictionary<int, TownEdge> prevEdge)
    {
        var path = new List<TownEdge>();
        var cur = to;
        // If a link is missing, the loop stops instead of running forever and returns the partial
        // path.
        while (cur != from)
        {
            if (!prevEdge.TryGetValue(cur, out var e))
                break;
            path.Add(e);
            cur = e.FromTownAreaId;
        }
        path.Reverse();
        return path;
    }

    /// <summary>
    /// Find route with real distances: each edge is walk(player→teleport tile) + teleport time + walk(arrival tile→destination) on the last hop.
    /// Uses tile positions to compute walking distances.
    /// </summary>
    public List<TownEdge>? FindRouteEdgesWithDistances(
        int fromTownAreaId,
        int toTownAreaId,
        Position playerPosition,
        Position destination,
        TeleportGraph teleportGraph)
    {
        return FindRouteEdgesWithDistances(fromTownAreaId, toTownAreaId, playerPosition, destination, teleportGraph, 0);
    }

    private static float GetTeleportPenalty()
    {
        // Negative config values are clamped to 0 so that edge costs never decrease the running
        // total, which Dijkstra relies on.
        return Math.Max(0f, GlobalConfig.Get<float>(Constants.ConfigKeys.Navigation.TeleportPenalty, Constants.Navigation.DefaultTeleportPenalty));
    }

    /// <summary>Find route with real distances, filtering by player level. Only uses teleports the player can access at their level.</summary>
    public List<TownEdge>? FindRouteEdgesWithDistances(
        int fromTownAreaId,
        int toTownAreaId,
        Position playerPosition,
        Position destination,
        TeleportGraph teleportGraph,
        int playerLevel,
        HashSet<uint>? excludeTeleportIds = null)
    {
        if (fromTownAreaId == toTownAreaId)
            return new List<TownEdge>();

        var teleportPenalty = GetTeleportPenalty();

        // A state is the town area plus the teleport the player arrived by, because walking costs
        // depend on the arrival tile. Teleport id 0 marks the start, where the player's own
        // position is used.
        var dist = new Dictionary<(int townAreaId, uint teleportId), float>
        {
            [(fromTownAreaId, 0)] = 0f // Start with 0 distance
        };
        var prevEdge = new Dictionary<(int, uint), (TownEdge edge, uint fromTeleportId)>();
        var visited = new HashSet<(int, uint)>();

        var queue = new SortedSet<(float dist, int townAreaId, uint teleportId)>(
            Comparer<(float, int, uint)>.Create((a, b) =>
            {
                var c = a.Item1.CompareTo(b.Item1);
                if (c != 0) return c;
                c = a.Item2.CompareTo(b.Item2);
                return c != 0 ? c : a.Item3.CompareTo(b.Item3);
            }));
        queue.Add((0f, fromTownAreaId, 0u));

        while (queue.Count > 0)
        {
            var (d, townAreaId, teleportId) = queue.Min;
            queue.Remove(queue.Min);
            var key = (townAreaId, teleportId);
            if (!visited.Add(key))
                continue;

            // Get player position at this teleport
            Position playerPos = playerPosition;
            if (teleportId > 0)
            {
                playerPos = teleportGraph.GetArrivalPositionForTownTeleport(teleportId);
                // The code treats a Region id of 0 as "tile not found" and measures from the
                // starting position instead.
                if (playerPos.Region.Id == 0)
                    playerPos = playerPosition; // Fallback if tile not found
            }

            if (townAreaId == toTownAreaId)
                return ReconstructEdgesWithDistances(fromTownAreaId, key, prevEdge);

            if (!_adj.TryGetValue(townAreaId, out var edges))
                continue;

            foreach (var edge in edges)
            {
                // Skip teleports the player cannot use at their level
                if (playerLevel > 0 && !edge.CanUseAtLevel(playerLevel))
                    continue;
                // Skip teleports the user has chosen not to use
                if (excludeTeleportIds != null && excludeTeleportIds.Contains(edge.OwnerTeleportId))
                    continue;
                // Get walking distance to teleport tile
                var (building, walkToTeleport) = teleportGraph.FindBestEdge(edge.OwnerTeleportId, playerPos);
                
                // If teleport not found in graph, fall back to the edge weight
                if (building == null)
                {
                    // Without a building, the edge's Weight is used as the walking cost, so
                    // abstract weights and tile distances are mixed in one total.
                    walkToTeleport = edge.Weight;
                }

                float finalWalk = 0f;
                // The walk from the arrival tile to the destination is only added on the hop that
                // enters the destination town.
                if (edge.ToTownAreaId == toTownAreaId)
                {
                    var arrivalPos = teleportGraph.GetArrivalPositionForTownTeleport(edge.TargetTeleportId);
                    if (arrivalPos.Region.Id != 0)
                        finalWalk = (float)arrivalPos.DistanceTo(destination);
                }
                var ferryPenalty = edge.IsFerryOrFlyship ? FerryFlyshipExtraPenalty : 0;
                // For example, d=500, walk=300, final walk 0, penalty 100 and a ferry gives
                // 500+300+0+100+12000 = 12900.
                var totalDistance = d + walkToTeleport + finalWalk + teleportPenalty + ferryPenalty;

                var neighborKey = (edge.ToTownAreaId, edge.TargetTeleportId);
                if (!dist.TryGetValue(neighborKey, out var oldDist) || totalDistance < oldDist)
                {
                    // The old queue entry is removed so the queue holds only the current best
                    // distance for each state.
                    if (dist.ContainsKey(neighborKey))
                        queue.Remove((oldDist, edge.ToTownAreaId, edge.TargetTeleportId));
                    dist[neighborKey] = totalDistance;
                    prevEdge[neighborKey] = (edge, teleportId);
                    queue.Add((totalDistance, edge.ToTownAreaId, edge.TargetTeleportId));
                }
            }
        }

        return null;
    }

    private static List<TownEdge> ReconstructEdgesWithDistances(
        int fromTownAreaId,
        (int townAreaId, uint teleportId) endKey,
        Dictionary<(int, uint), (TownEdge edge, uint fromTeleportId)> prevEdge)
    {
        var edges = new List<TownEdge>();
        var cur = endKey;
        // The walk back ends at the start state (origin, 0). If the chain of links breaks, it
        // stops and returns the edges collected so far.
        while (cur.townAreaId != fromTownAreaId || cur.teleportId != 0)
        {
            if (!prevEdge.TryGetValue(cur, out var prev))
                break;
            edges.Add(prev.edge);
            cur = (prev.edge.FromTownAreaId, prev.fromTeleportId);
        }
        edges.Reverse();
        return edges;
    }
}
