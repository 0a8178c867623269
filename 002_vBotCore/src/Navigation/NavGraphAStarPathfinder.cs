/*
 * Finds routes across a navigation graph with an A* search and keeps the static caches that search
 * and route planning rely on. PathSearchContext.FindPath expands nodes from a priority queue. Each
 * step's cost adds the edge cost, a large penalty for avoided nodes, wall penalties and, outside
 * dungeons, turn and forward penalties. Three caches share one lock and are rebuilt when the
 * graph's node or edge count changes: connected components per node, teleport arcs between
 * components, and per-region dungeon wall penalties. The teleport cache reads the component array,
 * so EnsureComponentsCached must run before EnsureTeleportCache. The candidate helpers choose
 * start and goal nodes near a world position, optionally restricted to a dungeon floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Dungeon;
using vBot.NavMeshApi.Edges;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation;

/// <summary>
/// A* pathfinding on NavGraph for safe, object-avoiding movement.
/// </summary>
public sealed partial class NavGraphAStarPathfinder
{
    /// <summary>
    /// Cap on queue dequeues in FindPath; once it is reached the search returns null, just as it
    /// does when the graph is exhausted.
    /// </summary>
    private const int MaxIterations = 3000000;
    private const float CharacterRadius = 10f;
    /// <summary>
    /// Dungeon nodes closer than this to a colliding wall segment pay a penalty. For example, a
    /// node 10 units away has a gap of 8, so it pays 8 * 8 * 0.35 = 22.4. The same distance also
    /// widens each wall group's bounding box before segments are tested.
    /// </summary>
    private const float PreferredDungeonWallClearance = 18f;
    private const float DungeonWallPenaltyScale = 0.35f;
    private const float DungeonWallPenaltyMax = 100f;
    private const int IdealEdgeFan = 8; // normal nodes should have 8 neighbors
    /// <summary>
    /// With IdealEdgeFan at 8, a node with 3 edges is missing 5 and pays 20. Only a node with zero
    /// edges reaches the cap of 32, and the overground pair below works the same way (8 * 6 = 48).
    /// </summary>
    private const float WallPenaltyPerMissing = 4f; // penalty per missing edge toward wall
    private const float WallPenaltyMax = 32f; // cap penalty
    private const float OvergroundWallPenaltyPerMissing = 6f; // stronger penalty on overground (open areas)
    private const float OvergroundWallPenaltyMax = 48f; // higher cap on overground
    /// <summary>
    /// A 90-degree turn has cos 0 and costs 14. A full reversal has cos -1 and costs 28, which is
    /// exactly the maximum.
    /// </summary>
    private const float OvergroundTurnPenaltyScale = 14f; // penalizes sharp direction changes on flat terrain
    private const float OvergroundTurnPenaltyMax = 28f;   // maximum penalty for full 180-degree turn
    /// <summary>
    /// Applied to squared distances. Moving from 10 to 12 units from the goal costs (144 - 100) *
    /// 0.15 = 6.6, while any step that gets closer costs nothing.
    /// </summary>
    private const float OvergroundForwardPenaltyScale = 0.15f; // penalizes steps that move away from the goal
    /// <summary>
    /// Added to a candidate's distance score for each missing edge. A node 20 units away with 6
    /// edges scores 20 + 2 * 50 = 120, so a full-fan node up to 120 units away ranks ahead of it.
    /// </summary>
    private const float AnchorCentralityWeightSq = 50f; // weight per missing edge for anchor centrality bias

    // Cache for component IDs to avoid re-running BFS on every pathfind on huge regions like Continent Desert
    private static int[]? _componentByNode;
    /// <summary>
    /// Component count is the largest id plus one on the graph-id path, or the number of BFS labels
    /// on the BFS path.
    /// </summary>
    private static int _componentCount;
    /// <summary>
    /// Node and edge counts act as the cache signature; a graph with different counts forces a
    /// rebuild.
    /// </summary>
    private static int _componentNodeCount;
    private static long _componentEdgeCount;
    /// <summary>
    /// Teleport arcs keyed by the component they leave from, forming the adjacency list that
    /// TryFindTeleportRoute searches.
    /// </summary>
    private static Dictionary<int, List<TeleportArc>>? _teleportArcsByComponent;
    /// <summary>
    /// Nearest graph node for each teleport that could be anchored. Teleports without an anchor are
    /// absent from this map.
    /// </summary>
    private static Dictionary<uint, int>? _teleportAnchorNodeByTeleportId;
    /// <summary>
    /// Signature of the teleport cache: graph counts plus catalogue teleport and link counts.
    /// </summary>
    private static int _teleportCacheNodeCount;
    private static long _teleportCacheEdgeCount;
    private static int _teleportCacheTeleportCount;
    private static int _teleportCacheLinkCount;
    /// <summary>
    /// Dungeon region id mapped to node id and penalty. Only nodes with a positive penalty are
    /// stored, so a missing entry means zero.
    /// </summary>
    private static Dictionary<ushort, Dictionary<int, float>>? _dungeonWallPenaltyByRegion;
    private static int _dungeonWallPenaltyNodeCount;
    private static long _dungeonWallPenaltyEdgeCount;

    /// <summary>
    /// Single lock guarding every static cache above, including the per-region wall-penalty builds.
    /// </summary>
    private static readonly object _cacheLock = new();

    /// <summary>
    /// Describes one teleport hop: the NPC to use, plus the destination and owner teleport ids.
    /// </summary>
    public sealed record TeleportPlan(string NpcCodeName, uint DestinationTeleportId, uint OwnerTeleportId);

    /// <summary>
    /// One catalogue teleport link whose two anchored endpoints lie in different graph components.
    /// </summary>
    private sealed record TeleportArc(
        int FromComponent,
        int ToComponent,
        uint OwnerTeleportId,
        uint TargetTeleportId,
        string NpcCodeName);

    /// <summary>
    /// Colliding edges of one navigation block, flattened to XZ (Vector2.Y holds world Z). The
    /// bounding box lets distance checks skip the whole group cheaply.
    /// </summary>
    private sealed record DungeonBlockedEdgeGroup(
        int FloorIndex,
        float MinX,
        float MaxX,
        float MinZ,
        float MaxZ,
        List<(Vector2 A, Vector2 B)> Segments);

    /// <summary>
    /// Path and MovementWaypoints start as empty lists, so they are never null unless a caller
    /// assigns null.
    /// </summary>
    public sealed class PathResult
    {
        public bool Success { get; set; }
        public List<NavMeshTransform> Path { get; set; } = [];
        public List<NavMeshTransform> MovementWaypoints { get; set; } = [];
        public int NodesExplored { get; set; }
        public long ElapsedMs { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// PendingTeleport stays null when the segment can be walked without a teleport hop.
    /// </summary>
    public sealed class SegmentPlan
    {
        public bool Success { get; set; }
        public List<NavMeshTransform> MovementWaypoints { get; set; } = [];
        public TeleportPlan? PendingTeleport { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Search node; following Parent links from the returned goal node back to the start yields the
    /// path in reverse.
    /// </summary>
    private sealed class PathNode : IComparable<PathNode>
    {
        public int NodeId { get; set; }
        public PathNode? Parent { get; set; }
        /// <summary>Cost from start to this node.</summary>
        public float G { get; set; }
        /// <summary>Heuristic distance to goal (static, fixed at creation).</summary>
        public float H { get; set; }
        /// <summary>Cumulative turn/deflection cost along the current path ancestry.</summary>
        public float TurnCost { get; set; }
        /// <summary>Cumulative count of sharp overground turns.</summary>
        public int TurnCount { get; set; }
        public float F => G + H;

        public int CompareTo(PathNode? other)
        {
            // A non-null node sorts before null.
            if (other is null)
            {
                return -1;
            }

            return F.CompareTo(other.F);
        }
    }

    /// <summary>
    /// Accumulated cost of a search state, compared with IsBetterScore to decide whether a newly
    /// found route replaces the recorded one.
    /// </summary>
    private readonly record struct PathScore(float G, float TurnCost, int TurnCount);

    /// <summary>
    /// Queue priority in milli-units so tiny float differences cannot reorder entries. Ties fall
    /// through turn cost, sharp-turn count and remaining distance, then node ids, which makes the
    /// expansion order fully deterministic.
    /// </summary>
    private readonly record struct PathPriority(long F, long TurnCost, int TurnCount, long H, int NodeId, int PreviousNodeId) : IComparable<PathPriority>
    {
        public int CompareTo(PathPriority other)
        {
            var cmp = F.CompareTo(other.F);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = TurnCost.CompareTo(other.TurnCost);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = TurnCount.CompareTo(other.TurnCount);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = H.CompareTo(other.H);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = NodeId.CompareTo(other.NodeId);
            if (cmp != 0)
            {
                return cmp;
            }

            return PreviousNodeId.CompareTo(other.PreviousNodeId);
        }
    }

    /// <summary>
    /// AvoidNodes null means no node is penalised; the token is polled during the search.
    /// </summary>
    private struct SearchOptions
    {
        public CancellationToken CancellationToken;
        public HashSet<int>? AvoidNodes;
    }

    /// <summary>
    /// FlatState true makes every node a single state, ignoring the predecessor, and turns off the
    /// turn and forward penalties.
    /// </summary>
    private struct SearchState
    {
        public Vector3[] LocalGoalPositions;
        public bool FlatState;
    }

    /// <summary>
    /// Graph must be set before any call, since it defaults to null!. PreferredGoalFloor must have
    /// a value before IsOnPreferredFloor is called.
    /// </summary>
    private sealed class PathSearchContext
    {
        public bool IsDungeon { get; set; }
        public INavGraph Graph { get; set; } = null!;
        public int? PreferredGoalFloor { get; set; }

        /// <summary>
        /// Returns the first goal node dequeued, whose Parent chain leads back to startId. It
        /// returns null when the queue empties or MaxIterations is reached, and throws
        /// OperationCanceledException on cancellation. When goalIds is empty no node matches, so
        /// the search runs until it is exhausted or hits the cap.
        /// </summary>
        public PathNode? FindPath(int startId, HashSet<int> goalIds, bool collapseStates, out int iterations, ref SearchOptions options)
        {
            // Dungeons always search flat; outside dungeons collapseStates lets the caller trade
            // turn-aware states for fewer states.
            var state = new SearchState
            {
                FlatState = IsDungeon | collapseStates,
                LocalGoalPositions = goalIds.Select(GetNodePosition).ToArray()
            };

            var open = new PriorityQueue<PathNode, PathPriority>();
            // Closed set and best scores are keyed by (node, previous node) so that, when turns
            // are penalised, a node can be expanded once per incoming direction. In flat mode the
            // previous id is always -1.
            var closed = new HashSet<(int, int)>();
            var bestScores = new Dictionary<(int, int), PathScore>();

            var startNode = new PathNode
            {
                NodeId = startId,
                G = 0f,
                H = MinGoalDistance(Graph.GetNodePosition(startId), ref state),
                TurnCost = 0f,
                TurnCount = 0
            };
            open.Enqueue(startNode, CreatePriority(startNode));
            bestScores[GetStateKey(startNode, ref state)] = new PathScore(0f, 0f, 0);

            iterations = 0;
            while (open.Count > 0 && iterations < MaxIterations)
            {
                iterations++;
                // Cancellation is polled only every 1024 iterations to keep the hot loop cheap.
                if ((iterations & 1023) == 0 && options.CancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(options.CancellationToken);
                }

                var current = open.Dequeue();
                var currentKey = GetStateKey(current, ref state);
                var currentScore = new PathScore(current.G, current.TurnCost, current.TurnCount);
                // The queue has no decrease-key, so outdated entries stay queued; an entry is
                // skipped when a strictly better score is already recorded for its state.
                if (bestScores.TryGetValue(currentKey, out var bestScore) && IsBetterScore(bestScore, currentScore))
                {
                    continue;
                }

                if (closed.Contains(currentKey))
                {
                    continue;
                }

                // The goal test happens on dequeue rather than enqueue, so a goal reached first by
                // a costlier route can still be beaten by a cheaper entry that dequeues earlier.
                if (goalIds.Contains(current.NodeId))
                {
                    return current;
                }

                closed.Add(currentKey);

                int firstEdge = Graph.GetNodeFirstEdge(current.NodeId);
                int lastEdge = Graph.GetNodeLastEdge(current.NodeId);
                // A node's outgoing edges occupy the contiguous index range from first (inclusive)
                // to last (exclusive).
                for (int edge = firstEdge; edge < lastEdge; edge++)
                {
                    int neighborId = Graph.GetEdge(edge);
                    float cost = Graph.GetEdgeCost(edge);
                    var neighborKey = MakeStateKey(neighborId, current.NodeId, ref state);
                    if (closed.Contains(neighborKey))
                    {
                        continue;
                    }

                    if (options.AvoidNodes != null && options.AvoidNodes.Contains(neighborId))
                    {
                        // Avoided nodes are not forbidden; the large surcharge makes them a last
                        // resort that is still taken when no other route exists.
                        cost += 50000f;
                    }

                    // This edge-count penalty applies everywhere. The next line adds a second
                    // term, so an overground node missing 3 edges pays 12 + 18 = 30.
                    cost += GetWallProximityPenalty(Graph, neighborId);
                    cost += IsDungeon ? GetDungeonWallPenalty(Graph, neighborId) : GetOvergroundWallProximityPenalty(Graph, neighborId);
                    float turnPenalty = ComputeTurnPenalty(current, neighborId, ref state);
                    cost += turnPenalty;
                    cost += ComputeForwardPenalty(current, neighborId, ref state);

                    float g = current.G + cost;
                    // A turn counts as sharp when its penalty exceeds 0.25, that is (1 - cos) * 14
                    // > 0.25, which is roughly any turn above 10.8 degrees.
                    var score = new PathScore(g, current.TurnCost + turnPenalty, current.TurnCount + (turnPenalty > 0.25f ? 1 : 0));
                    // Only states whose score improves are recorded and enqueued; otherwise the
                    // neighbor is left alone.
                    if (!bestScores.TryGetValue(neighborKey, out var existing) || IsBetterScore(score, existing))
                    {
                        bestScores[neighborKey] = score;
                        var node = new PathNode
                        {
                            NodeId = neighborId,
                            Parent = current,
                            G = g,
                            H = MinGoalDistance(Graph.GetNodePosition(neighborId), ref state),
                            TurnCost = score.TurnCost,
                            TurnCount = score.TurnCount
                        };
                        open.Enqueue(node, CreatePriority(node));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Used as a method group to capture goal positions once when the search starts.
        /// </summary>
        public Vector3 GetNodePosition(int nodeId)
        {
            return Graph.GetNodePosition(nodeId);
        }

        /// <summary>
        /// Measures the horizontal angle from the parent-to-current step to the current-to-neighbor
        /// step. It returns 0 in flat mode, at the start node, and when either step has almost no
        /// horizontal length, such as a purely vertical move.
        /// </summary>
        public float ComputeTurnPenalty(PathNode current, int neighborId, ref SearchState state)
        {
            if (state.FlatState || current.Parent is null)
            {
                return 0f;
            }

            var previousPos = Graph.GetNodePosition(current.Parent.NodeId);
            var currentPos = Graph.GetNodePosition(current.NodeId);
            var nextPos = Graph.GetNodePosition(neighborId);
            var incoming = new Vector2(currentPos.X - previousPos.X, currentPos.Z - previousPos.Z);
            var outgoing = new Vector2(nextPos.X - currentPos.X, nextPos.Z - currentPos.Z);
            float incomingLength = incoming.Length();
            float outgoingLength = outgoing.Length();
            if (incomingLength <= 0.001f || outgoingLength <= 0.001f)
            {
                return 0f;
            }

            float cos = Vector2.Dot(incoming, outgoing) / (incomingLength * outgoingLength);
            cos = Math.Clamp(cos, -1f, 1f);
            return MathF.Min(OvergroundTurnPenaltyMax, (1f - cos) * OvergroundTurnPenaltyScale);
        }

        /// <summary>
        /// Uses full 3D squared distance to the nearest goal, unlike the heuristic, which is
        /// horizontal only.
        /// </summary>
        public float ComputeForwardPenalty(PathNode current, int neighborId, ref SearchState state)
        {
            if (state.FlatState)
            {
                return 0f;
            }

            float currentDistance = MinGoalDistanceSq(Graph.GetNodePosition(current.NodeId), ref state);
            float nextDistance = MinGoalDistanceSq(Graph.GetNodePosition(neighborId), ref state);
            return MathF.Max(0f, nextDistance - currentDistance) * OvergroundForwardPenaltyScale;
        }

        /// <summary>
        /// Reading .Value on a null PreferredGoalFloor throws InvalidOperationException.
        /// </summary>
        public bool IsOnPreferredFloor(int nodeId)
        {
            return Graph.GetNodeFloor(nodeId) == PreferredGoalFloor!.Value;
        }
    }

    /// <summary>
    /// Returns float.MaxValue when there are no goal positions.
    /// </summary>
    private static float MinGoalDistanceSq(Vector3 pos, ref SearchState state)
    {
        float best = float.MaxValue;
        foreach (var goal in state.LocalGoalPositions)
        {
            float distance = Vector3.DistanceSquared(pos, goal);
            if (distance < best)
            {
                best = distance;
            }
        }

        return best;
    }

    /// <summary>
    /// Horizontal (XZ) distance to the nearest goal, used as the heuristic H, so height differences
    /// do not add to the estimate.
    /// </summary>
    private static float MinGoalDistance(Vector3 pos, ref SearchState state)
    {
        float best = float.MaxValue;
        foreach (var goal in state.LocalGoalPositions)
        {
            float dx = pos.X - goal.X;
            float dz = pos.Z - goal.Z;
            float distance = MathF.Sqrt(dx * dx + dz * dz);
            if (distance < best)
            {
                best = distance;
            }
        }

        return best;
    }

    /// <summary>
    /// The start node has no parent, so its key uses -1 as the previous id, the same as every key
    /// in flat mode.
    /// </summary>
    private static (int NodeId, int PreviousNodeId) GetStateKey(PathNode node, ref SearchState state)
    {
        int previousNodeId = state.FlatState ? -1 : (node.Parent?.NodeId ?? -1);
        return (node.NodeId, previousNodeId);
    }

    /// <summary>
    /// Builds the key for a neighbor reached from previousNodeId, collapsing the previous id to -1
    /// in flat mode so it matches GetStateKey.
    /// </summary>
    private static (int NodeId, int PreviousNodeId) MakeStateKey(int nodeId, int previousNodeId, ref SearchState state)
    {
        return (nodeId, state.FlatState ? -1 : previousNodeId);
    }

    private static PathPriority CreatePriority(PathNode node)
    {
        return new PathPriority(
            ToMilli(node.F),
            ToMilli(node.TurnCost),
            node.TurnCount,
            ToMilli(node.H),
            node.NodeId,
            node.Parent?.NodeId ?? -1);
    }

    /// <summary>
    /// Rounds half away from zero; 12.3456 becomes 12345.6 and then 12346.
    /// </summary>
    private static long ToMilli(float value)
    {
        return (long)MathF.Round(value * 1000f, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// G and TurnCost are compared with a 0.0001 tolerance. G values of 10.00005 and 10.0 count as
    /// tied, so turn cost and then turn count decide.
    /// </summary>
    private static bool IsBetterScore(PathScore candidate, PathScore existing)
    {
        if (candidate.G < existing.G - 0.0001f)
        {
            return true;
        }

        if (candidate.G > existing.G + 0.0001f)
        {
            return false;
        }

        if (candidate.TurnCost < existing.TurnCost - 0.0001f)
        {
            return true;
        }

        if (candidate.TurnCost > existing.TurnCost + 0.0001f)
        {
            return false;
        }

        return candidate.TurnCount < existing.TurnCount;
    }

    /// <summary>
    /// Fills the component cache either from ids stored in the graph or, when the graph supplies
    /// none, from a BFS over its edges.
    /// </summary>
    private static void EnsureComponentsCached(INavGraph graph)
    {
        lock (_cacheLock)
        {
            if (_componentByNode != null && _componentNodeCount == graph.NodeCount && _componentEdgeCount == graph.EdgeCount)
                return;

            int nodeCount = graph.NodeCount;
            bool useIntIds = false;
            // Only the first 256 nodes are sampled. If any carries a non-negative component id,
            // the graph's ids are copied for all nodes as they stand.
            for (int i = 0; i < Math.Min(256, nodeCount); i++)
            {
                if (graph.GetNodeComponent(i) >= 0)
                {
                    useIntIds = true;
                    break;
                }
            }

            if (useIntIds)
            {
                var byNodeInt = new int[nodeCount];
                int maxComp = 0;
                for (int i = 0; i < nodeCount; i++)
                {
                    int cid = graph.GetNodeComponent(i);
                    byNodeInt[i] = cid;
                    if (cid > maxComp) maxComp = cid;
                }
                _componentByNode = byNodeInt;
                _componentCount = maxComp + 1;
                _componentNodeCount = graph.NodeCount;
                _componentEdgeCount = graph.EdgeCount;
                return;
            }

            var byNode = new int[nodeCount];
            // -1 marks a node not yet labelled.
            for (int f = 0; f < nodeCount; f++) byNode[f] = -1;
            var queue = new Queue<int>(128);
            int component = 0;

            for (int i = 0; i < nodeCount; i++)
            {
                if (byNode[i] != -1)
                    continue;

                byNode[i] = component;
                queue.Enqueue(i);

                while (queue.Count > 0)
                {
                    int node = queue.Dequeue();
                    int start = graph.GetNodeFirstEdge(node);
                    int end = graph.GetNodeLastEdge(node);

                    for (int idx = start; idx < end; idx++)
                    {
                        int neighbor = graph.GetEdge(idx);
                        // The unsigned cast rejects negative and too-large neighbor ids in a
                        // single comparison.
                        if ((uint)neighbor >= (uint)nodeCount)
                            continue;
                        if (byNode[neighbor] != -1)
                            continue;

                        byNode[neighbor] = component;
                        queue.Enqueue(neighbor);
                    }
                }

                component++;
            }

            _componentByNode = byNode;
            _componentCount = component;
            _componentNodeCount = graph.NodeCount;
            _componentEdgeCount = graph.EdgeCount;
        }
    }

    /// <summary>
    /// Maps each catalogue teleport to a graph node and records links that join different
    /// components. It reads _componentByNode, so the component cache must already exist.
    /// </summary>
    private static void EnsureTeleportCache(INavGraph graph)
    {
        lock (_cacheLock)
        {
            var teleportCount = AutoWalkServices.TeleportCatalogue.GetTeleports().Count;
            var linkCount = AutoWalkServices.TeleportCatalogue.GetTeleportLinks().Count;
            if (_teleportArcsByComponent != null &&
                _teleportAnchorNodeByTeleportId != null &&
                _teleportCacheNodeCount == graph.NodeCount &&
                _teleportCacheEdgeCount == graph.EdgeCount &&
                _teleportCacheTeleportCount == teleportCount &&
                _teleportCacheLinkCount == linkCount)
            {
                return;
            }

            var anchors = new Dictionary<uint, int>(teleportCount);
            var arcsByComponent = new Dictionary<int, List<TeleportArc>>();

            foreach (var teleport in AutoWalkServices.TeleportCatalogue.GetTeleports())
            {
                if (teleport is null)
                {
                    continue;
                }

                var position = teleport.Position;
                // Catalogue ZOffset becomes the vector's Y and YOffset its Z.
                var teleportTransform = NavMeshTransform.FromKey(TransformKey.FromRegionId(position.Region.Id), new System.Numerics.Vector3(position.XOffset, position.ZOffset, position.YOffset));
                // Teleports that cannot be matched to a node are left out, and so are all links
                // that use them.
                if (TryFindReachableAnchorNode(graph, teleportTransform, out var anchorNodeId))
                {
                    anchors[teleport.ID] = anchorNodeId;
                }
            }

            foreach (var link in AutoWalkServices.TeleportCatalogue.GetTeleportLinks())
            {
                if (link is null)
                {
                    continue;
                }

                // Both ends of a link need anchors, otherwise the link is dropped.
                if (!anchors.TryGetValue((uint)link.OwnerTeleport, out var ownerNode) || !anchors.TryGetValue((uint)link.TargetTeleport, out var targetNode))
                {
                    continue;
                }

                var fromComponent = _componentByNode![ownerNode];
                var toComponent = _componentByNode[targetNode];
                // Links within one component are skipped, since walking already connects their
                // ends.
                if (fromComponent == toComponent)
                {
                    continue;
                }

                // The owner teleport is looked up by id only to read its NPC code name.
                var ownerTeleport = AutoWalkServices.TeleportCatalogue.GetTeleports().FirstOrDefault(t => (int)t.ID == link.OwnerTeleport);
                if (ownerTeleport is null)
                {
                    continue;
                }

                var npcCodeName = ownerTeleport.AssociatedCharacter?.CodeName;
                // Links whose owner has no NPC code name are dropped, because a TeleportPlan needs
                // one.
                if (string.IsNullOrWhiteSpace(npcCodeName))
                {
                    continue;
                }

                var teleportArc = new TeleportArc(fromComponent, toComponent, (uint)link.OwnerTeleport, (uint)link.TargetTeleport, npcCodeName);
                if (!arcsByComponent.TryGetValue(fromComponent, out var arcs))
                {
                    arcs = [];
                    arcsByComponent[fromComponent] = arcs;
                }

                arcs.Add(teleportArc);
            }

            // The new maps replace the old ones only after they are fully built.
            _teleportAnchorNodeByTeleportId = anchors;
            _teleportArcsByComponent = arcsByComponent;
            _teleportCacheNodeCount = graph.NodeCount;
            _teleportCacheEdgeCount = graph.EdgeCount;
            _teleportCacheTeleportCount = teleportCount;
            _teleportCacheLinkCount = linkCount;
        }
    }

    /// <summary>
    /// Breadth-first search over components, using arcs as edges, to find a route with the fewest
    /// teleports. Only the first arc leaving startComponent is returned. It returns false when the
    /// cache is absent, the components are equal, or no route exists.
    /// </summary>
    private static bool TryFindTeleportRoute(int startComponent, int goalComponent, out TeleportArc? firstArc)
    {
        firstArc = null;
        if (_teleportArcsByComponent is null || startComponent == goalComponent)
        {
            return false;
        }

        var queue = new Queue<int>();
        var cameFrom = new Dictionary<int, (int ParentComponent, TeleportArc Arc)>();
        var visited = new HashSet<int>();

        queue.Enqueue(startComponent);
        visited.Add(startComponent);

        while (queue.Count > 0)
        {
            var component = queue.Dequeue();
            if (component == goalComponent)
            {
                break;
            }

            if (!_teleportArcsByComponent.TryGetValue(component, out var arcs))
            {
                continue;
            }

            foreach (var arc in arcs)
            {
                var nextComponent = arc.ToComponent;
                // HashSet.Add returns false for a component already visited, so each component
                // keeps its first-found parent.
                if (!visited.Add(nextComponent))
                {
                    continue;
                }

                cameFrom[nextComponent] = (component, arc);
                if (nextComponent == goalComponent)
                {
                    // This break only leaves the arc loop. The goal is never enqueued, and later
                    // queue entries cannot overwrite its parent because it is already visited.
                    break;
                }

                queue.Enqueue(nextComponent);
            }
        }

        if (!visited.Contains(goalComponent))
        {
            return false;
        }

        // Walks parents back from the goal; the last arc seen before reaching the start is the
        // first hop.
        var current = goalComponent;
        TeleportArc? firstStep = null;
        while (current != startComponent)
        {
            if (!cameFrom.TryGetValue(current, out var parentInfo))
            {
                return false;
            }

            firstStep = parentInfo.Arc;
            current = parentInfo.ParentComponent;
        }

        if (firstStep is null)
        {
            return false;
        }

        firstArc = firstStep;
        return true;
    }

    private static bool TryFindReachableAnchorNode(INavGraph graph, NavMeshTransform teleportTransform, out int anchorNodeId)
    {
        if (graph.TryFindClosestNode(teleportTransform, out anchorNodeId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns only the dungeon region itself. For overground regions it returns the 3x3 grid block
    /// including the centre, clipped to grid coordinates 0..255, so a corner region yields 4 ids.
    /// </summary>
    private static IEnumerable<ushort> GetNeighborRegions8(ushort regionId)
    {
        var rid = new RID(regionId);
        if (rid.IsDungeon)
        {
            return new[] { regionId };
        }

        int gridX = rid.GridX;
        int gridZ = rid.GridZ;
        var regions = new List<ushort>();

        // 3x3 neighborhood.
        for (int dz = -1; dz <= 1; dz++)
        {
            int z = gridZ + dz;
            if (z < 0 || z > byte.MaxValue)
                continue;

            for (int dx = -1; dx <= 1; dx++)
            {
                int x = gridX + dx;
                if (x < 0 || x > byte.MaxValue)
                    continue;

                regions.Add(new RID((byte)x, (byte)z).Id);
            }
        }

        return regions;
    }

    /// <summary>
    /// Filters nodes by horizontal radius, then ranks them by 3D distance plus an optional penalty
    /// for missing edges. With preferredFloor set, nodes on other floors are used only when none
    /// are on that floor. Results are deferred LINQ, so the sort runs each time the sequence is
    /// enumerated.
    /// </summary>
    private static IEnumerable<int> GetNearestCandidates(INavGraph graph, Vector3 position, IEnumerable<ushort> regionIds, float maxDistance, int maxCandidates, int? preferredFloor = null, bool preferCentral = false)
    {
        float maxDistanceSq = maxDistance * maxDistance;
        var candidates = new List<(int NodeId, float Score)>(maxCandidates * 6);
        // Without a preferred floor, overflow is the same list, so every node lands in candidates.
        var overflow = preferredFloor.HasValue ? new List<(int NodeId, float Score)>(maxCandidates * 6) : candidates;
        foreach (var regionId in regionIds)
        {
            if (!graph.TryGetRegionNodeIds(regionId, out var nodeIds))
                continue;

            foreach (var nodeId in nodeIds)
            {
                var nodePos = graph.GetNodePosition(nodeId);
                var dx = position.X - nodePos.X;
                var dz = position.Z - nodePos.Z;
                var distSq = dx * dx + dz * dz;

                if (distSq > maxDistanceSq)
                    continue;

                float score = Vector3.Distance(position, nodePos);
                if (preferCentral)
                {
                    var edgeCount = graph.GetNodeEdgeCount(nodeId);
                    var missing = IdealEdgeFan - edgeCount;
                    if (missing > 0)
                    {
                        score += missing * AnchorCentralityWeightSq;
                    }
                }

                if (preferredFloor is null || graph.GetNodeFloor(nodeId) == preferredFloor.Value)
                {
                    candidates.Add((nodeId, score));
                }
                else
                {
                    overflow.Add((nodeId, score));
                }
            }
        }

        var chosen = candidates.Count > 0 ? candidates : overflow;
        return chosen.OrderBy(t => t.Score)
            .Take(maxCandidates)
            .Select(t => t.NodeId);
    }

    /// <summary>
    /// Unlike GetNearestCandidates this has no distance limit and scans one region. It keeps nodes
    /// whose graph-reported component matches, with the same floor fallback.
    /// </summary>
    private static IEnumerable<int> GetNearestCandidatesInComponent(INavGraph graph, Vector3 position, ushort regionId, int componentId, int maxCandidates, int? preferredFloor = null)
    {
        if (!graph.TryGetRegionNodeIds(regionId, out var nodeIds) || nodeIds.Length == 0)
        {
            return Enumerable.Empty<int>();
        }

        var candidates = new List<(int NodeId, float Score)>(Math.Min(nodeIds.Length, maxCandidates * 8));
        var overflow = preferredFloor.HasValue ? new List<(int NodeId, float Score)>(Math.Min(nodeIds.Length, maxCandidates * 8)) : candidates;
        foreach (var nodeId in nodeIds)
        {
            if (graph.GetNodeComponent(nodeId) != componentId)
            {
                continue;
            }

            var nodePos = graph.GetNodePosition(nodeId);
            var score = Vector3.Distance(position, nodePos);
            if (preferredFloor is null || graph.GetNodeFloor(nodeId) == preferredFloor.Value)
            {
                candidates.Add((nodeId, score));
            }
            else
            {
                overflow.Add((nodeId, score));
            }
        }

        var chosen = candidates.Count > 0 ? candidates : overflow;
        return chosen.OrderBy(t => t.Score)
            .Take(maxCandidates)
            .Select(t => t.NodeId);
    }

    /// <summary>
    /// Overground regions have no floor preference. In dungeons, a floor hint for the height wins;
    /// otherwise the floor of the nearest node in the region by 3D distance is used.
    /// </summary>
    private static int? ResolvePreferredFloor(INavGraph graph, Vector3 position, ushort regionId)
    {
        var rid = new RID(regionId);
        if (!rid.IsDungeon)
        {
            return null;
        }

        int? hint = QuestMasterData.FloorHints.GetPreferredFloor(regionId, position.Y);
        if (hint is not null)
        {
            return hint;
        }

        if (!graph.TryGetRegionNodeIds(regionId, out var nodeIds) || nodeIds.Length == 0)
        {
            return null;
        }

        int bestNodeId = -1;
        float bestDistance = float.MaxValue;
        foreach (var nodeId in nodeIds)
        {
            var nodePos = graph.GetNodePosition(nodeId);
            var distance = Vector3.Distance(position, nodePos);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestNodeId = nodeId;
            }
        }

        if (bestNodeId < 0)
        {
            return null;
        }

        return graph.GetNodeFloor(bestNodeId);
    }

    private static float GetWallProximityPenalty(INavGraph graph, int nodeId)
    {
        var edgeCount = graph.GetNodeEdgeCount(nodeId);
        var missing = IdealEdgeFan - edgeCount;
        if (missing <= 0)
        {
            return 0f;
        }

        var penalty = missing * WallPenaltyPerMissing;
        return penalty > WallPenaltyMax ? WallPenaltyMax : penalty;
    }

    private static float GetOvergroundWallProximityPenalty(INavGraph graph, int nodeId)
    {
        var edgeCount = graph.GetNodeEdgeCount(nodeId);
        var missing = IdealEdgeFan - edgeCount;
        if (missing <= 0)
        {
            return 0f;
        }

        var penalty = missing * OvergroundWallPenaltyPerMissing;
        return penalty > OvergroundWallPenaltyMax ? OvergroundWallPenaltyMax : penalty;
    }

    /// <summary>
    /// Builds the region's map on first use, then reads it under the lock; nodes absent from the
    /// map pay nothing.
    /// </summary>
    private static float GetDungeonWallPenalty(INavGraph graph, int nodeId)
    {
        var nodeRegion = graph.GetNodeRegion(nodeId);
        var rid = new RID(nodeRegion);
        if (!rid.IsDungeon)
        {
            return 0f;
        }

        EnsureDungeonWallPenaltyCache(graph, nodeRegion);
        lock (_cacheLock)
        {
            if (_dungeonWallPenaltyByRegion != null
                && _dungeonWallPenaltyByRegion.TryGetValue(nodeRegion, out var wallPenaltyByNode)
                && wallPenaltyByNode.TryGetValue(nodeId, out var penalty))
            {
                return penalty;
            }
        }

        return 0f;
    }

    /// <summary>
    /// A change in graph node or edge count discards every region's map. Regions are then rebuilt
    /// one at a time as nodes in them are costed.
    /// </summary>
    private static void EnsureDungeonWallPenaltyCache(INavGraph graph, ushort regionId)
    {
        lock (_cacheLock)
        {
            if (_dungeonWallPenaltyByRegion != null
                && _dungeonWallPenaltyNodeCount == graph.NodeCount
                && _dungeonWallPenaltyEdgeCount == graph.EdgeCount
                && _dungeonWallPenaltyByRegion.ContainsKey(regionId))
            {
                return;
            }

            if (_dungeonWallPenaltyByRegion == null
                || _dungeonWallPenaltyNodeCount != graph.NodeCount
                || _dungeonWallPenaltyEdgeCount != graph.EdgeCount)
            {
                _dungeonWallPenaltyByRegion = new Dictionary<ushort, Dictionary<int, float>>();
                _dungeonWallPenaltyNodeCount = graph.NodeCount;
                _dungeonWallPenaltyEdgeCount = graph.EdgeCount;
            }

            // An empty map is cached too, so a region that failed or has no walls is not rebuilt
            // until the graph changes.
            _dungeonWallPenaltyByRegion[regionId] = BuildDungeonWallPenaltyMap(graph, regionId);
        }
    }

    private static Dictionary<int, float> BuildDungeonWallPenaltyMap(INavGraph graph, ushort regionId)
    {
        var penalties = new Dictionary<int, float>();
        if (!graph.TryGetRegionNodeIds(regionId, out var nodeIds) || nodeIds.Length == 0)
        {
            return penalties;
        }

        // A failure while loading the region is logged and yields an empty map rather than
        // propagating.
        NavMeshDungeon? region;
        try
        {
            if (!graph.TryGetRegionById(regionId, out region) || region is null)
            {
                return penalties;
            }
        }
        catch (Exception ex)
        {
            var message = new StringBuilder();
            message.Append("[AStar] Dungeon wall cache skipped region=");
            message.Append(regionId);
            message.Append(" reason=");
            message.Append(ex.Message);
            DebugLogger.Log(message.ToString());
            return penalties;
        }

        var blockedGroups = BuildDungeonBlockedEdgeGroups(region);
        if (blockedGroups.Count == 0)
        {
            return penalties;
        }

        // Counts only nodes that received a positive penalty, not every node scanned.
        var processed = 0;
        foreach (var nodeId in nodeIds)
        {
            var nodeFloor = graph.GetNodeFloor(nodeId);
            var wallPenalty = ComputeDungeonWallPenalty(graph.GetNodePosition(nodeId), nodeFloor, blockedGroups);

            if (wallPenalty > 0f)
            {
                penalties[nodeId] = wallPenalty;
                processed++;
            }
        }

        var builtMessage = new StringBuilder();
        builtMessage.Append("[AStar] Dungeon wall cache built region=");
        builtMessage.Append(regionId);
        builtMessage.Append(" processed=");
        builtMessage.Append(processed);
        builtMessage.Append(" nodes=");
        builtMessage.Append(nodeIds.Length);
        DebugLogger.Log(builtMessage.ToString());

        return penalties;
    }

    /// <summary>
    /// One group per navigation block that has an extension, made from its colliding binary and
    /// unary edges. Blocks with no colliding edge are skipped.
    /// </summary>
    private static List<DungeonBlockedEdgeGroup> BuildDungeonBlockedEdgeGroups(NavMeshDungeon dungeon)
    {
        var groups = new List<DungeonBlockedEdgeGroup>();

        foreach (var block in dungeon.GetNavigationBlocks())
        {
            if (block.Extension is null)
                continue;

            var segments = new List<(Vector2 A, Vector2 B)>();
            AddBlockedEdgeSegments(block, block.Extension.BinaryEdges, segments);
            AddBlockedEdgeSegments(block, block.Extension.UnaryEdges, segments);
            if (segments.Count == 0)
                continue;

            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minZ = float.MaxValue;
            var maxZ = float.MinValue;
            foreach (var segment in segments)
            {
                minX = MathF.Min(minX, MathF.Min(segment.A.X, segment.B.X));
                maxX = MathF.Max(maxX, MathF.Max(segment.A.X, segment.B.X));
                minZ = MathF.Min(minZ, MathF.Min(segment.A.Y, segment.B.Y));
                maxZ = MathF.Max(maxZ, MathF.Max(segment.A.Y, segment.B.Y));
            }

            groups.Add(new DungeonBlockedEdgeGroup(
                block.FloorIndex,
                minX,
                maxX,
                minZ,
                maxZ,
                segments));
        }

        return groups;
    }

    /// <summary>
    /// Non-colliding edges are ignored. Each line is flattened to XZ, dropping height.
    /// </summary>
    private static void AddBlockedEdgeSegments(NavMeshInstBlock block, IEnumerable<NavMeshEdge> edges, List<(Vector2 A, Vector2 B)> segments)
    {
        foreach (var edge in edges)
        {
            if (!edge.Collide)
                continue;

            var line = block.GetLine(edge);
            segments.Add((new Vector2(line.Start.X, line.Start.Z), new Vector2(line.End.X, line.End.Z)));
        }
    }

    /// <summary>
    /// Finds the nearest colliding segment on the node's floor, skipping groups whose box expanded
    /// by the clearance misses the node. It returns 0 when no group is near or the wall is at least
    /// the clearance away.
    /// </summary>
    private static float ComputeDungeonWallPenalty(Vector3 nodePos, int floorIndex, List<DungeonBlockedEdgeGroup> groups)
    {
        var bestDistance = float.MaxValue;
        var touched = false;

        foreach (var group in groups)
        {
            if (group.FloorIndex != floorIndex)
                continue;
            if (nodePos.X < group.MinX - PreferredDungeonWallClearance || nodePos.X > group.MaxX + PreferredDungeonWallClearance)
                continue;
            if (nodePos.Z < group.MinZ - PreferredDungeonWallClearance || nodePos.Z > group.MaxZ + PreferredDungeonWallClearance)
                continue;

            touched = true;
            var point = new Vector2(nodePos.X, nodePos.Z);
            foreach (var segment in group.Segments)
            {
                var distance = DistancePointToSegmentSq(point, segment.A, segment.B);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    // Stopping at a squared distance of 0.25 (0.5 units) cannot change the result.
                    // Any distance under about 1.1 units already gives a gap of about 16.9, and
                    // 16.9 squared times 0.35 reaches the cap of 100.
                    if (bestDistance <= 0.25f)
                    {
                        break;
                    }
                }
            }

            if (bestDistance <= 0.25f)
            {
                break;
            }
        }

        if (!touched || bestDistance == float.MaxValue)
        {
            return 0f;
        }

        var distanceFromWall = MathF.Sqrt(bestDistance);
        if (distanceFromWall >= PreferredDungeonWallClearance)
        {
            return 0f;
        }

        var gap = PreferredDungeonWallClearance - distanceFromWall;
        return Math.Min(DungeonWallPenaltyMax, gap * gap * DungeonWallPenaltyScale);
    }

    /// <summary>
    /// Projects the point onto the segment with t clamped to [0, 1]. For point (5, 5) and segment
    /// (0, 0)-(10, 0), t = 0.5, the projection is (5, 0) and the result is 25. A segment of
    /// near-zero length is measured to its start.
    /// </summary>
    private static float DistancePointToSegmentSq(Vector2 point, Vector2 a, Vector2 b)
    {
        var ab = b - a;
        var ab2 = Vector2.Dot(ab, ab);
        if (ab2 <= 1e-6f)
        {
            return Vector2.DistanceSquared(point, a);
        }

        var t = Vector2.Dot(point - a, ab) / ab2;
        t = Math.Clamp(t, 0f, 1f);
        var projection = a + ab * t;
        return Vector2.DistanceSquared(point, projection);
    }
}
