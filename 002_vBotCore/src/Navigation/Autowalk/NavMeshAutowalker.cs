/*
 * Holds the autowalker's shared state and tuning values, plus hand-built routing for a multi-floor
 * cave where plain mesh waypoints need help. The second floor is modelled as a room graph:
 * JgB2RoomCenters gives each room's centre and JgB2Adjacency its directed, weighted edges.
 * FindJgB2Path runs Dijkstra between the rooms picked by FindCurrentJgB2RoomId and
 * FindDestJgB2RoomId. GetPreferredWaypointIndex, with CanSkipJgCaveWaypoints and
 * DistancePointToSegment2D, lets a walker on any cave floor jump ahead when the skipped waypoints
 * lie near a straight line. BuildGateExclusionSet separately gathers teleport node ids to leave
 * out for one job, and ResetBlacklists and ResetHeartbeat clear the per-walk fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using vBot.Core.Extensions;
using vBot.Core.Objects;
using vBot.Core.Navigation.DynamicWorld;
using vBot.NavMeshApi;
using static System.Math;

namespace vBot.Core.Navigation.Autowalk {
    public sealed partial class NavMeshAutowalker
    {
        public bool PublishPreview { get; set; } = true;

        private NavGraphAStarPathfinder? _graphPathfinder;
        private bool _graphPathfinderInitialized;
        private readonly StuckDetector _stuckDetector;

        /// <summary>
        /// Both node id sets persist from walk to walk until ResetBlacklists clears them together.
        /// </summary>
        private readonly HashSet<int> _avoidNodeIds = new();
        private readonly HashSet<int> _usedDetourNodeIds = new();
        private Position? _lastBlockedWaypoint;
        /// <summary>
        /// ResetBlacklists clears _lastBlockedWaypoint but not this field, so the last destination
        /// outlives a blacklist reset.
        /// </summary>
        private Position? _lastWalkDestination;

        /// <summary>
        /// Static, so one counter is shared by every instance; _instanceId is readonly and can only
        /// be set during construction.
        /// </summary>
        private static int _instanceCounter = 0;
        private readonly int _instanceId;

        /// <summary>
        /// Returns teleport-graph node ids only when the player's job type is PALADIN and a job
        /// transport exists. It also returns null when the graph is missing, when nothing matches,
        /// or when any step throws. The result is never an empty set, so callers have only one case
        /// to handle for "nothing to exclude".
        /// </summary>
        private static HashSet<uint>? BuildGateExclusionSet()
        {
            try
            {
                // The enum values are compared as ints because the job type and Job.PALADIN are
                // different enum types.
                var job = PlayerService.GetJob();
                if (job is null || (int)job.Type != (int)vBot.Core.Data.Enums.Job.PALADIN)
                    return null;

                if (PlayerService.GetJobTransport() is null)
                    return null;

                var graph = TeleportGraphService.GetOrBuild();
                if (graph is null)
                    return null;

                var resultIds = new HashSet<uint>();

                foreach (var node in graph.Nodes.Values)
                {
                    // A null hint becomes empty, which can't start with the required prefix, so
                    // nameless nodes are never added.
                    var hint = node.TargetNameHint ?? string.Empty;
                    // A node qualifies only if its hint starts with the prefix, ignoring case, and
                    // contains none of the listed names. Adding a name to the chain therefore
                    // removes matching nodes from the set.
                    if (hint.StartsWith("Hunter Captain", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Merchant Captain", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Hunter Lt. Xyn", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Merchant Lt. Glinns", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Thief Lt. Remus", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Smuggler Lt. Radkhar", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Hunter Sergeant Toru", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Merchant Sergeant Mertun", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Hunter Sergeant Glowie", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Merchant Sergeant Pakij", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Thief Sergeant Fy'r", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Smuggler Sergeant Wexion", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Hunter Guard", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("Merchant Guard", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_15", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_16", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_17", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_18", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_19", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_20", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_21", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_22", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_23", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_24", StringComparison.OrdinalIgnoreCase) &&
                        !hint.Contains("UNREADABLE_STRING_25", StringComparison.OrdinalIgnoreCase))
                    {
                        resultIds.Add(node.Id);
                    }
                }

                return resultIds.Count > 0 ? resultIds : null;
            }
            catch { }

            // Reached only when an exception was swallowed, so a failed lookup looks the same to
            // callers as having nothing to exclude.
            return null;
        }

        /// <summary>
        /// Clears the avoided and used-detour node ids and the last blocked waypoint, so the next
        /// plan starts with no nodes held back.
        /// </summary>
        public void ResetBlacklists()
        {
            _avoidNodeIds.Clear();
            _usedDetourNodeIds.Clear();
            _lastBlockedWaypoint = null;
        }

        /// <summary>
        /// Heartbeat state: the tick and position of the last sample, and whether a sample exists.
        /// </summary>
        private long _hbLastTick;
        private Position _hbLastPos;
        private bool _hbHasLast;

        /// <summary>
        /// Resets only the flag and the tick; _hbLastPos keeps its old value, so _hbHasLast is what
        /// marks it as stale.
        /// </summary>
        private void ResetHeartbeat()
        {
            _hbHasLast = false;
            _hbLastTick = 0;
        }

        /// <summary>
        /// Values ending in Ms are milliseconds; distances and tolerances use the same world units
        /// as Position coordinates.
        /// </summary>
        private const int WaypointTimeoutMs = 4000;
        private const int MaxRetriesPerWaypoint = 3;

        private const int MaxReplans = 6;

        private const float DefaultArrivalTolerance = 3f;
        private const float WaypointTolerance = 3f;
        private const float MaxMoveDistance = 140f;

        private const int PollIntervalMs = 50;
        private const float ProgressEpsilon = 1.5f;

        private const int StuckNoProgressWindowMs = 1200;
        private const int NotMovingTimeoutMs = 1000;
        private const int MovingStuckHitsRequired = 2;

        /// <summary>
        /// Static with a count of 1, so at most one holder at a time across every autowalker
        /// instance in the process.
        /// </summary>
        private static readonly SemaphoreSlim CrossZoneTeleportLock = new(1, 1);
        private const int TeleportHopDelayMs = 5000;
        /// <summary>
        /// The cave lookahead looks at most 6 waypoints ahead and no farther than 120 units. Every
        /// waypoint it skips must stay within 10 units of the straight line to the target.
        /// </summary>
        private const int JgCaveWaypointLookaheadCount = 6;
        private const float JgCaveWaypointLookaheadDistance = 120f;
        private const float JgCaveWaypointCorridorRadius = 10f;
        private const int GeneralWaypointLookaheadCount = 12;
        private const float GeneralWaypointLookaheadDistance = 140f;
        private const float GeneralWaypointCorridorRadius = 2.5f;
        private const float ChordHandoffTolerance = 4f;
        private const float SameDestinationTolerance = 2f;
        private const string TeleportInteractionRadiusKey = "vBot.DynamicWorld.Teleport.InteractionRadius";

        /// <summary>
        /// Region ids and gate positions used for cave routing; each gate position carries its own
        /// Region and coordinates.
        /// </summary>
        private const ushort DwCaveRegionId = (ushort)32769;
        private static readonly Position DwCaveEntryGate = new(new Region(511), 214.0f, 305.8f, 16);
        private static readonly Position DwCaveExitGate = new(new Region(511), 84.6f, 14.5f, 16);
        private static readonly Position DwCaveReverseEntryPoint = new(new Region(33279), 5.0f, 120.0f, 16);

        private const ushort JgCaveB1RegionId = (ushort)32775;
        private const ushort JgCaveB2RegionId = (ushort)32774;
        private const ushort JgCaveB3RegionId = (ushort)32773;
        private const ushort JgCaveB4RegionId = (ushort)32772;

        private static readonly Position JgCaveEntryGate = new(new Region(111), 90.0f, 86.0f, 16);
        private static readonly Position JgCaveExitGate = new(new Region(512), 175.6f, 200.3f, 16);
        private static readonly Position JgB1ToB2Gate = new(new Region(111), 432.4f, 383.5f, 16);
        private static readonly Position JgB2ToB1Gate = new(new Region(512), 97.4f, 201.7f, 16);
        private static readonly Position JgB2ToB3Gate = new(new Region(511), 214.1f, 305.6f, 16);
        private static readonly Position JgB3ToB2Gate = new(new Region(512), 84.8f, 396.8f, 16);

        /// <summary>
        /// Four pairs of an entry pad and an exit point, all in Region 511.
        /// </summary>
        private static readonly (Position EntryPad, Position ExitPoint)[] JgB3B4CornerGates =
        {
            (new Position(new Region(511), 78.0f, 104.0f, 16), new Position(new Region(511), 83.0f, 95.0f, 16)),
            (new Position(new Region(511), 92.0f, 104.0f, 16), new Position(new Region(511), 87.0f, 95.0f, 16)),
            (new Position(new Region(511), 78.0f, 92.0f, 16), new Position(new Region(511), 83.0f, 100.0f, 16)),
            (new Position(new Region(511), 92.0f, 92.0f, 16), new Position(new Region(511), 87.0f, 100.0f, 16))
        };

        /// <summary>
        /// Five ordered pairs of an entry pad and an exit point, all on the second floor by way of
        /// B2P.
        /// </summary>
        private static readonly (Position EntryPad, Position ExitPoint)[] JgB2ForwardRoute =
        {
            (B2P(99.7f, 98.4f), B2P(99.7f, 108.1f)),
            (B2P(116.6f, 200.6f), B2P(124.0f, 200.6f)),
            (B2P(216.4f, 262.6f), B2P(216.4f, 254.6f)),
            (B2P(317.6f, 200.8f), B2P(312.8f, 200.8f)),
            (B2P(334.1f, 150.2f), B2P(325.9f, 150.2f))
        };

        /// <summary>
        /// Room id to room centre on the second floor; it is read only by the nearest-centre
        /// searches in FindCurrentJgB2RoomId and FindDestJgB2RoomId.
        /// </summary>
        private static readonly Dictionary<int, Position> JgB2RoomCenters = new()
        {
            { 149, B2P(99.5f, 107.5f) },
            { 150, B2P(100.0f, 127.0f) },
            { 151, B2P(102.0f, 147.0f) },
            { 152, B2P(102.5f, 166.5f) },
            { 153, B2P(103.0f, 184.5f) },
            { 254, B2P(112.5f, 200.0f) },
            { 134, B2P(123.0f, 201.0f) },
            { 132, B2P(142.0f, 201.0f) },
            { 131, B2P(161.0f, 200.0f) },
            { 130, B2P(179.5f, 201.0f) },
            { 129, B2P(198.0f, 201.0f) },
            { 128, B2P(216.5f, 201.0f) },
            { 127, B2P(234.5f, 201.5f) },
            { 252, B2P(253.5f, 200.5f) },
            { 250, B2P(216.5f, 215.0f) },
            { 251, B2P(215.5f, 230.5f) },
            { 249, B2P(215.5f, 251.0f) },
            { 248, B2P(216.0f, 196.0f) },
            { 247, B2P(216.0f, 181.0f) },
            { 246, B2P(216.0f, 165.5f) },
            { 245, B2P(216.5f, 149.0f) },
            { 240, B2P(219.0f, 119.0f) },
            { 241, B2P(238.0f, 119.5f) },
            { 242, B2P(256.0f, 120.0f) },
            { 238, B2P(200.0f, 117.5f) },
            { 239, B2P(180.0f, 118.0f) },
            { 257, B2P(161.0f, 118.0f) },
            { 233, B2P(180.0f, 136.5f) },
            { 234, B2P(180.0f, 153.0f) },
            { 237, B2P(180.0f, 169.5f) },
            { 236, B2P(179.0f, 186.5f) },
            { 235, B2P(178.5f, 199.5f) },
            { 256, B2P(144.0f, 117.7f) },
            { 255, B2P(125.0f, 118.0f) },
            { 264, B2P(255.5f, 149.5f) },
            { 263, B2P(255.0f, 168.5f) },
            { 262, B2P(255.5f, 186.0f) },
            { 261, B2P(255.5f, 202.5f) },
            { 268, B2P(255.0f, 219.0f) },
            { 265, B2P(273.5f, 200.0f) },
            { 266, B2P(291.5f, 200.5f) },
            { 270, B2P(279.0f, 219.5f) },
            { 271, B2P(299.0f, 219.5f) },
            { 269, B2P(317.0f, 200.0f) },
            { 332, B2P(335.0f, 149.0f) },
            { 333, B2P(316.0f, 150.5f) },
            { 334, B2P(297.5f, 150.5f) },
            { 329, B2P(298.5f, 168.5f) },
            { 330, B2P(297.0f, 186.0f) },
            { 327, B2P(296.5f, 202.0f) },
            { 328, B2P(275.0f, 149.5f) },
            { 325, B2P(255.5f, 149.5f) },
            { 243, B2P(255.0f, 169.0f) },
            { 244, B2P(255.0f, 185.5f) },
            { 253, B2P(255.0f, 202.0f) }
        };

        /// <summary>
        /// Directed edge lists; the cost can differ by direction, e.g. 149→150 costs 23 but 150→149
        /// costs 28. Some centre rooms such as 245–251 have no entry here, so FindJgB2Path returns
        /// null for them. A room like 268 has outgoing edges but no incoming edge, so it can be a
        /// start but not a target.
        /// </summary>
        private static readonly Dictionary<int, JgB2Edge[]> JgB2Adjacency = new()
        {
            { 149, new[] { new JgB2Edge(150, 23.0f), new JgB2Edge(254, 17.5f) } },
            { 150, new[] { new JgB2Edge(149, 28.0f), new JgB2Edge(151, 25.0f), new JgB2Edge(254, 14.5f) } },
            { 151, new[] { new JgB2Edge(150, 24.5f), new JgB2Edge(152, 20.0f), new JgB2Edge(254, 12.0f) } },
            { 152, new[] { new JgB2Edge(151, 21.0f), new JgB2Edge(153, 19.5f), new JgB2Edge(254, 11.0f) } },
            { 153, new[] { new JgB2Edge(152, 21.0f), new JgB2Edge(254, 11.5f), new JgB2Edge(235, 20.0f) } },
            { 254, new[] { new JgB2Edge(149, 18.5f), new JgB2Edge(150, 16.5f), new JgB2Edge(151, 13.5f), new JgB2Edge(152, 13.0f), new JgB2Edge(153, 11.0f), new JgB2Edge(134, 11.0f) } },
            { 134, new[] { new JgB2Edge(254, 11.0f), new JgB2Edge(132, 20.0f) } },
            { 132, new[] { new JgB2Edge(134, 19.0f), new JgB2Edge(131, 19.0f) } },
            { 131, new[] { new JgB2Edge(132, 18.5f), new JgB2Edge(130, 18.5f) } },
            { 130, new[] { new JgB2Edge(131, 18.5f), new JgB2Edge(129, 18.5f) } },
            { 129, new[] { new JgB2Edge(130, 18.5f), new JgB2Edge(128, 17.5f) } },
            { 128, new[] { new JgB2Edge(129, 18.5f), new JgB2Edge(127, 17.0f) } },
            { 127, new[] { new JgB2Edge(128, 17.5f), new JgB2Edge(252, 18.0f), new JgB2Edge(264, 15.0f) } },
            { 252, new[] { new JgB2Edge(127, 18.5f), new JgB2Edge(253, 18.0f), new JgB2Edge(264, 12.0f) } },
            { 253, new[] { new JgB2Edge(252, 18.5f), new JgB2Edge(265, 16.5f) } },
            { 265, new[] { new JgB2Edge(253, 16.5f), new JgB2Edge(266, 18.0f), new JgB2Edge(327, 24.0f) } },
            { 266, new[] { new JgB2Edge(265, 17.5f), new JgB2Edge(269, 18.5f) } },
            { 269, new[] { new JgB2Edge(266, 17.0f), new JgB2Edge(332, 23.0f) } },
            { 332, new[] { new JgB2Edge(269, 18.5f), new JgB2Edge(333, 18.5f) } },
            { 333, new[] { new JgB2Edge(332, 17.0f), new JgB2Edge(334, 18.0f) } },
            { 334, new[] { new JgB2Edge(333, 18.5f), new JgB2Edge(329, 19.0f), new JgB2Edge(328, 25.0f) } },
            { 329, new[] { new JgB2Edge(334, 18.0f), new JgB2Edge(330, 18.5f) } },
            { 330, new[] { new JgB2Edge(329, 18.5f), new JgB2Edge(327, 25.0f) } },
            { 327, new[] { new JgB2Edge(330, 24.5f), new JgB2Edge(264, 23.0f), new JgB2Edge(265, 24.0f) } },
            { 328, new[] { new JgB2Edge(334, 24.0f), new JgB2Edge(325, 25.0f) } },
            { 325, new[] { new JgB2Edge(328, 24.0f), new JgB2Edge(264, 15.0f) } },
            { 264, new[] { new JgB2Edge(252, 12.0f), new JgB2Edge(127, 15.0f), new JgB2Edge(327, 23.0f), new JgB2Edge(325, 15.0f), new JgB2Edge(263, 19.0f) } },
            { 263, new[] { new JgB2Edge(264, 19.0f), new JgB2Edge(262, 18.5f) } },
            { 262, new[] { new JgB2Edge(263, 18.5f), new JgB2Edge(261, 17.5f), new JgB2Edge(244, 19.0f) } },
            { 261, new[] { new JgB2Edge(262, 17.5f) } },
            { 244, new[] { new JgB2Edge(262, 19.0f), new JgB2Edge(243, 19.5f), new JgB2Edge(237, 22.0f) } },
            { 243, new[] { new JgB2Edge(244, 19.0f), new JgB2Edge(253, 17.0f) } },
            { 235, new[] { new JgB2Edge(153, 20.0f), new JgB2Edge(236, 23.0f) } },
            { 236, new[] { new JgB2Edge(235, 23.0f), new JgB2Edge(237, 20.5f) } },
            { 237, new[] { new JgB2Edge(236, 21.5f), new JgB2Edge(244, 22.0f) } },
            { 268, new[] { new JgB2Edge(265, 19.0f) } },
            { 270, new[] { new JgB2Edge(265, 20.5f) } },
            { 271, new[] { new JgB2Edge(270, 20.5f) } },
            { 233, new[] { new JgB2Edge(253, 17.5f), new JgB2Edge(234, 17.0f) } },
            { 234, new[] { new JgB2Edge(233, 17.0f), new JgB2Edge(237, 17.0f) } },
            { 255, new[] { new JgB2Edge(127, 20.5f) } },
            { 256, new[] { new JgB2Edge(255, 19.0f) } },
            { 240, new[] { new JgB2Edge(128, 20.0f), new JgB2Edge(239, 20.0f) } },
            { 241, new[] { new JgB2Edge(240, 20.0f), new JgB2Edge(242, 20.0f) } },
            { 242, new[] { new JgB2Edge(241, 20.0f) } },
            { 239, new[] { new JgB2Edge(240, 20.0f), new JgB2Edge(238, 20.0f), new JgB2Edge(257, 20.0f) } },
            { 238, new[] { new JgB2Edge(239, 20.0f), new JgB2Edge(263, 19.0f) } },
            { 257, new[] { new JgB2Edge(239, 20.0f), new JgB2Edge(256, 19.0f) } }
        };

        /// <summary>
        /// Temple region id and the owner/target teleport ids, stored as pairs for the
        /// merchant/hunter side and for the thief side.
        /// </summary>
        private const ushort TempleRegionId = 32784;
        private const uint TempleMerchantHunterOwnerTeleportId = 171u;
        private const uint TempleMerchantHunterTargetTeleportId = 173u;
        private const uint TempleThiefOwnerTeleportId = 172u;
        private const uint TempleThiefTargetTeleportId = 174u;
        private static readonly Position TempleMerchantHunterExit;
        private static readonly Position TempleThiefExit;
        private const string ConfigDebugKey = "autowalk.debug";

        /// <summary>
        /// Dijkstra over JgB2Adjacency; it returns the room list from fromRoom to toRoom inclusive,
        /// or null if either end has no adjacency entry or no route exists. blockedEdges holds
        /// directed (from, to) pairs, so blocking one direction leaves the other open. Example: 149
        /// to 134 takes 149→254→134 at 17.5 + 11. The alternative 149→150→254→134 costs 23 + 14.5 +
        /// 11.
        /// </summary>
        private static List<int>? FindJgB2Path(int fromRoom, int toRoom, HashSet<(int, int)>? blockedEdges = null)
        {
            // Same room gives a one-element path even if the room has no adjacency entry.
            if (fromRoom == toRoom)
                return new List<int> { fromRoom };
            if (!JgB2Adjacency.ContainsKey(fromRoom) || !JgB2Adjacency.ContainsKey(toRoom))
                return null;

            var distance = new Dictionary<int, int>();
            var previous = new Dictionary<int, int>();
            // The from and to rooms are added explicitly, though the key check above already
            // guarantees they are keys.
            var unvisited = new HashSet<int>(JgB2Adjacency.Keys);
            unvisited.Add(fromRoom);
            unvisited.Add(toRoom);

            distance[fromRoom] = 0;

            while (unvisited.Count > 0)
            {
                // Linear scan for the cheapest unvisited room that has a known distance; rooms not
                // yet reached are skipped.
                int current = -1;
                int currentDistance = int.MaxValue;
                foreach (var nodeId in unvisited)
                {
                    if (!distance.TryGetValue(nodeId, out int knownDistance))
                        continue;
                    if (knownDistance < currentDistance)
                    {
                        currentDistance = knownDistance;
                        current = nodeId;
                    }
                }

                // No unvisited room has a distance yet, so the rest are unreachable and the search
                // stops.
                if (current < 0)
                    break;

                unvisited.Remove(current);

                // Stopping once the target is popped is safe because every remaining candidate is
                // at least as far.
                if (current == toRoom)
                    break;
                if (!JgB2Adjacency.TryGetValue(current, out var neighbors))
                    continue;

                foreach (var edge in neighbors)
                {
                    if (blockedEdges is not null && blockedEdges.Contains((current, edge.Room)))
                        continue;
                    // Max keeps each step's cost at least 1, so a zero or negative cost can't make
                    // a cycle look free.
                    int nextDistance = currentDistance + Max(1, edge.Cost);
                    if (!distance.TryGetValue(edge.Room, out int known) || nextDistance < known)
                    {
                        distance[edge.Room] = nextDistance;
                        previous[edge.Room] = current;
                        // An improved room goes back into the unvisited set, so a room already
                        // popped can be visited again with its lower distance.
                        unvisited.Add(edge.Room);
                    }
                }
            }

            // The target was never reached through any unblocked edge.
            if (!distance.ContainsKey(toRoom))
                return null;

            var path = new List<int>();
            var node = toRoom;
            path.Add(node);
            // Walks predecessor links back from the target; a missing link ends with null rather
            // than a partial path.
            while (node != fromRoom)
            {
                if (!previous.TryGetValue(node, out node))
                    return null;
                path.Add(node);
            }

            // Built target-first, so it is reversed to run from fromRoom to toRoom.
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Returns the first edge in fromRoom's list that leads to toRoom. It returns null when
        /// fromRoom has no entry or no direct edge exists; direction matters, as in JgB2Adjacency.
        /// </summary>
        private static JgB2Edge? GetJgB2Edge(int fromRoom, int toRoom)
        {
            if (!JgB2Adjacency.TryGetValue(fromRoom, out var neighbors))
                return null;

            foreach (var edge in neighbors)
            {
                if (edge.Room == toRoom)
                    return edge;
            }

            return null;
        }

        /// <summary>
        /// Second-floor position with height fixed at 0; used to build the tables above.
        /// </summary>
        private static Position B2P(float x, float y) => new(new Region(PathfindingService.JGB2RegionId), x, y, 0f);

        /// <summary>
        /// First tries each edge gate through IsFootingForRegion and returns the room owning the
        /// first gate that matches. The order follows the dictionary's enumeration, so a position
        /// matching gates of several rooms gets whichever room comes first.
        /// </summary>
        private int FindCurrentJgB2RoomId(Position pos)
        {
            foreach (var (roomId, edges) in JgB2Adjacency)
            {
                for (int i = 0; i < edges.Length; i++)
                {
                    var edge = edges[i];
                    if (!IsFootingForRegion(pos, edge.Gate, out _, out _))
                        continue;

                    return roomId;
                }
            }

            // Fallback when no gate matched: the room with the nearest centre, or -1 only if
            // JgB2RoomCenters were empty.
            double bestScore = double.MaxValue;
            int bestRoomId = -1;
            foreach (var kvp in JgB2RoomCenters)
            {
                var distance = Distance(pos, kvp.Value);
                if (distance < bestScore)
                {
                    bestScore = distance;
                    bestRoomId = kvp.Key;
                }
            }

            return bestRoomId;
        }

        /// <summary>
        /// Nearest room centre only, with no gate check. The winner can be a room with no adjacency
        /// entry, which makes FindJgB2Path return null for it.
        /// </summary>
        private static int FindDestJgB2RoomId(Position dest)
        {
            double bestScore = double.MaxValue;
            int bestRoomId = -1;
            foreach (var kvp in JgB2RoomCenters)
            {
                var distance = Distance(dest, kvp.Value);
                if (distance < bestScore)
                {
                    bestScore = distance;
                    bestRoomId = kvp.Key;
                }
            }

            return bestRoomId;
        }

        /// <summary>
        /// True for any of the four cave floors; this is what turns the waypoint lookahead on in
        /// GetPreferredWaypointIndex.
        /// </summary>
        private static bool IsJgCaveRegion(ushort regionId)
            => regionId == JgCaveB1RegionId || regionId == JgCaveB2RegionId || regionId == JgCaveB3RegionId || regionId == JgCaveB4RegionId;

        /// <summary>
        /// Distance in the X/Y plane from point to the segment start-end, with height ignored.
        /// Example: start (0,0), end (10,0), point (5,3) gives t = 0.5 and distance 3. Point (15,4)
        /// clamps t to 1, giving sqrt(25 + 16) ≈ 6.4 to the end.
        /// </summary>
        private static float DistancePointToSegment2D(Position point, Position start, Position end)
        {
            float dx = end.X - start.X;
            float dy = end.Y - start.Y;
            float lenSq = dx * dx + dy * dy;

            // A start and end almost on top of each other make the division below unstable, so the
            // distance to start is used instead.
            if (lenSq <= 0.0001f)
                return (float)Distance(point, start);

            float px = point.X - start.X;
            float py = point.Y - start.Y;
            // Clamping t to [0, 1] measures against the segment rather than the infinite line, so
            // points past either end are measured to that end.
            float t = Math.Clamp((px * dx + py * dy) / lenSq, 0f, 1f);

            float projectedX = start.X + dx * t;
            float projectedY = start.Y + dy * t;

            float ex = point.X - projectedX;
            float ey = point.Y - projectedY;

            return (float)Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>
        /// Returns true when walking straight from currentPos to waypoint toIndex passes close to
        /// every waypoint in between. The target must be within 120 units, and each waypoint from
        /// fromIndex up to but not including toIndex must lie within 10 units of that straight
        /// line. Example: a target 100 away, with one in-between point 12 off the line, fails.
        /// </summary>
        private static bool CanSkipJgCaveWaypoints(List<NavMeshTransform> waypoints, int fromIndex, int toIndex,
            Position currentPos)
        {
            // Nothing would be skipped, so the answer is trivially yes.
            if (toIndex <= fromIndex)
                return true;

            var targetPos = ToPosition(waypoints[toIndex]);
            if (Distance(currentPos, targetPos) > JgCaveWaypointLookaheadDistance)
                return false;

            // The check starts at fromIndex, so the waypoint currently aimed at must also lie on
            // the corridor.
            for (int i = fromIndex; i < toIndex; i++)
            {
                var corridorPos = ToPosition(waypoints[i]);
                if (DistancePointToSegment2D(corridorPos, currentPos, targetPos) > JgCaveWaypointCorridorRadius)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Outside the cave floors, or at the last waypoint, it returns waypointIndex unchanged.
        /// Inside a cave it returns the farthest of the next six waypoints, up to the last one,
        /// that can be reached in a straight run. It stops at the first index that fails, so a
        /// later index that would pass is never tried. Example: if indexes 5 and 6 pass from 4 but
        /// 7 fails, it returns 6.
        /// </summary>
        private static int GetPreferredWaypointIndex(List<NavMeshTransform> waypoints, int waypointIndex,
            Position currentPos)
        {
            // The last waypoint has nothing after it to skip to.
            if (waypointIndex >= waypoints.Count - 1)
                return waypointIndex;

            if (IsJgCaveRegion(currentPos.Region.Id))
            {
                int jgBestIndex = waypointIndex;
                // The search is capped at the last valid index so a short list isn't overrun.
                int jgMaxSearchIndex = Math.Min(waypoints.Count - 1,
                    waypointIndex + JgCaveWaypointLookaheadCount);
                for (int nextIndex = waypointIndex + 1; nextIndex <= jgMaxSearchIndex; nextIndex++)
                {
                    if (!CanSkipJgCaveWaypoints(waypoints, waypointIndex, nextIndex, currentPos))
                        break;

                    jgBestIndex = nextIndex;
                }

                return jgBestIndex;
            }

            return waypointIndex;
        }

        /// <summary>
        /// Every message gets the same class-name prefix, so these debug lines can be filtered from
        /// the rest of the log.
        /// </summary>
        private static void DebugLog(string message)
        {
            LogService.Debug($"[autowalk.{nameof(NavMeshAutowalker)}] {message}");
        }
    }
}
