/*
 * Recovers the bot when autowalk is stuck, in three ways. TryStepTowardTarget scores nearby nav
 * graph nodes and walks to the best few in turn. TryRecoverViaDwCaveExitAsync handles one fixed
 * spot near a cave exit gate by walking repeatedly to a resolved entry point.
 * TryDetourOrRefreshRegionAsync tries a detour and, if that fails, asks the mesher to refresh the
 * current region. Detour attempts share _usedDetourNodeIds with the rest of the class, so a node
 * tried once is skipped on later calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Navigation;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation.Autowalk
{
    public sealed partial class NavMeshAutowalker
    {
        /// <summary>
        /// Returns true only if one detour walk moved the bot at least 2 units. Nodes linked to the
        /// blocked waypoint or to the bot are still candidates, but they score worse than nodes
        /// from neighbouring regions.
        /// </summary>
        private async Task<bool> TryStepTowardTarget(
            Position currentPos,
            INavGraph navGraph,
            Position blockedWaypoint,
            Position nextTarget,
            CancellationToken ct)
        {
            ushort currentRegionId = currentPos.Region.Id;

            var forbidden = new HashSet<int>();
            var navHost = Mesher.GetNavMeshHost();
            // Both lookups search within 60 units, and each may find nothing, in which case that
            // node's neighbours are not gathered.
            int? blockedNode = navGraph.FindNearest(blockedWaypoint, 60f);
            int? currentNode = navGraph.FindNearest(currentPos, 60f);

            if (blockedNode.HasValue)
                MesherCore.CollectConnectedNodes(navGraph, blockedNode.Value, 6, forbidden);
            if (currentNode.HasValue)
                MesherCore.CollectConnectedNodes(navGraph, currentNode.Value, 6, forbidden);

            var alternatives = new HashSet<int>();
            foreach (var regionId in navHost.GetNeighbours(currentRegionId))
            {
                foreach (var nodeId in navGraph.EnumerateRegion(regionId))
                    alternatives.Add(nodeId);
            }

            // With no nodes to consider there is nothing to score, so the detour fails at once.
            if (!forbidden.Any() && !alternatives.Any())
                return false;

            var current2d = ToVector3(currentPos);
            var target = ToVector3(nextTarget);
            float dx = target.X - current2d.X;
            float dz = target.Z - current2d.Z;
            float dlen = MathF.Sqrt(dx * dx + dz * dz);
            // If the target lies on the bot's position, the direction stays zero, which zeroes the
            // backtrack and sideways terms for every node.
            if (dlen > 0f)
            {
                dx /= dlen;
                dz /= dlen;
            }

            var blocked = ToVector3(blockedWaypoint);
            float bdw = blocked.X - current2d.X;
            float bdz = blocked.Z - current2d.Z;
            float blocked2d = MathF.Sqrt(bdw * bdw + bdz * bdz);
            if (blocked2d > 0f)
            {
                bdw /= blocked2d;
                bdz /= blocked2d;
            }

            // This is how far the blocked waypoint lies along the line to the target. A node
            // projected beyond it counts as overshooting.
            float progressToBlocked = (blocked.X - current2d.X) * dx + (blocked.Z - current2d.Z) * dz;

            var candidates = new List<(int NodeId, float Score, float NodeDist2D, Vector3 NodePos)>();
            // Forbidden nodes go first and alternatives follow without duplicates, so each node is
            // scored once.
            var ordered = new List<int>(forbidden.Count + alternatives.Count);
            ordered.AddRange(forbidden);
            foreach (var id in alternatives)
            {
                if (!forbidden.Contains(id))
                    ordered.Add(id);
            }

            foreach (var nodeId in ordered)
            {
                if (_usedDetourNodeIds.Contains(nodeId))
                    continue;

                Vector3 nodePos = navGraph.GetNodePosition(nodeId);
                float ndx = nodePos.X - current2d.X;
                float ndz = nodePos.Z - current2d.Z;
                float nodeDist2D = MathF.Sqrt(ndx * ndx + ndz * ndz);

                // Keeping only nodes 15 to 40 units away also keeps nodeDist2D nonzero for the
                // divisions below.
                if (nodeDist2D < 15f || nodeDist2D > 40f)
                    continue;

                float ndxN = ndx / nodeDist2D;
                float ndzN = ndz / nodeDist2D;
                float progress = ndxN * bdw + ndzN * bdz;

                // Lower scores win. A node more than 60 degrees off the blocked direction
                // (progress 0.5 or less) gets no -500 reward, and a small positive progress adds a
                // penalty of up to 15.
                float progressBonus = progress > 0.5f ? -500f : (progress > 0f ? progress * 30f : 0f);

                float bdxN = nodePos.X - target.X;
                float bdzN = nodePos.Z - target.Z;
                float nodeDistToTarget = MathF.Sqrt(bdxN * bdxN + bdzN * bdzN);

                float dirToBlocked = ndx * dx + ndz * dz;
                // The cross term is the node's sideways offset from the target line, and it lowers
                // the score. Example: progress 0.6 gives -500, cross 10 gives -150, distance 20
                // adds 60, distance to target 30 adds 30, so the score is -560 before other
                // penalties.
                float cross = Math.Abs(ndx * -dz + ndz * dx);
                float backtrackPenalty = dirToBlocked > progressToBlocked ? 200f : 0f;
                float crossPenalty = -cross * 15f;
                float wrongDirPenalty = progress < -0.2f ? 250f : 0f;
                float forbiddenBonus = forbidden.Contains(nodeId) ? 200f : 0f;

                float score = nodeDistToTarget + nodeDist2D * 3f + progressBonus + forbiddenBonus
                    + backtrackPenalty + crossPenalty + wrongDirPenalty;

                candidates.Add((nodeId, score, nodeDist2D, nodePos));
            }

            if (!candidates.Any())
                return false;

            candidates.Sort((a, b) => a.Score.CompareTo(b.Score));

            int attempt = 0;
            foreach (var (nodeId, _, _, detourPos) in candidates)
            {
                // At most six of the best-scored candidates are walked to.
                if (attempt >= 6)
                    break;

                attempt++;

                ushort meshBitmask = navGraph.GetNodeMeshBitmask(nodeId);
                var detourRid = new RID(meshBitmask);
                var detourWorld = Vector3.Add(detourPos, detourRid.GetOffset());

                int detourRegionId = detourRid.GetRegionId();
                float detourX = detourWorld.X;
                float detourY = detourWorld.Z;
                // The Position constructor receives world Z as its second coordinate and world Y
                // as its third.
                float detourZ = detourWorld.Y;

                var detourPosition = new Position(new Region((ushort)detourRegionId), detourX, detourY, detourZ);

                // The node is marked used before walking, so it is skipped on later calls even if
                // this walk fails.
                _usedDetourNodeIds.Add(nodeId);
                var execStart = Bot.Movement.Source;

                DestinationWalker.TryWalkTo(Bot, detourPosition, false, true);

                var execWatch = Stopwatch.StartNew();

                // Polls for up to 1.8 s. It stops early within 3 units of the detour, or once the
                // bot has stopped moving after 850 ms.
                while (execWatch.ElapsedMilliseconds < 1800)
                {
                    ct.ThrowIfCancellationRequested();
                    await Task.Delay(PollIntervalMs, ct);

                    var polledPos = Bot.Movement.Source;
                    if (polledPos.DistanceToSqrt(detourPosition) <= 3.0
                        || (!Bot.Movement.Moving && execWatch.ElapsedMilliseconds > 850))
                        break;
                }

                var execEnd = Bot.Movement.Source;
                if (execStart.DistanceToSqrt(execEnd) >= 2f)
                {
                    _stuckDetector.Reset();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when the bot and the destination are both in the cave region and the bot is
        /// within 45 units of the gate and 18 of the reverse entry point. Once those checks pass it
        /// returns true whether or not the bot got out.
        /// </summary>
        private async Task<bool> TryRecoverViaDwCaveExitAsync(Position destination, CancellationToken ct)
        {
            const int maxAttempts = 6;
            const float arrivalTolerance = 18f;
            const int timeoutMs = 1800;

            var currentPos = Bot.Movement.Source;
            if (currentPos.Region.Id != DwCaveRegionId || destination.Region.Id != DwCaveRegionId)
                return false;

            if (!currentPos.IsInRange(DwCaveExitGate, 45f) || !currentPos.IsInRange(DwCaveReverseEntryPoint, 18f))
                return false;

            report($"DW cave exit recovery current={FormatPosition(currentPos)} gateDist={currentPos.DistanceToSqrt(DwCaveExitGate):0.0}");

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                currentPos = Bot.Movement.Source;
                // Being 55 units or more from the gate counts as having left, which ends the
                // attempts.
                if (currentPos.DistanceToSqrt(DwCaveExitGate) >= 55f)
                    break;

                DestinationWalker.StopMovement(Bot);

                var caveEntryPosition = ResolveDwCaveEntryPosition(currentPos);

                report($"DW cave exit recovery attempt={attempt + 1} target={FormatPosition(caveEntryPosition)}");

                DestinationWalker.TryWalkTo(Bot, caveEntryPosition, false, true);
                // This is the raw Stopwatch timestamp converted to whole milliseconds, used for
                // the 1800 ms timeout.
                var startedAt = (Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));

                while ((Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000)) - startedAt < timeoutMs)
                {
                    ct.ThrowIfCancellationRequested();
                    await Task.Delay(PollIntervalMs, ct);

                    currentPos = Bot.Movement.Source;
                    if (currentPos.DistanceToSqrt(DwCaveExitGate) >= 55f
                        || currentPos.DistanceToSqrt(caveEntryPosition) <= arrivalTolerance)
                        break;

                    // A stopped bot ends this attempt early, and the next attempt walks again from
                    // its new position.
                    if (!Bot.Movement.Moving)
                        break;
                }
            }

            DestinationWalker.StopMovement(Bot);
            // The short pause lets the final position settle before it is reported.
            await Task.Delay(250, ct);

            currentPos = Bot.Movement.Source;
            report($"DW cave exit recovery finished current={FormatPosition(currentPos)} gateDist={currentPos.DistanceToSqrt(DwCaveExitGate):0.0}");
            return true;
        }

        private async Task<bool> TryDetourOrRefreshRegionAsync(
            Position currentPos,
            Position blockedWaypoint,
            Position nextTarget,
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            if (await TryDetourAroundBlockedWaypointAsync(currentPos, blockedWaypoint, nextTarget, ct))
                return true;

            // The refresh uses the bot's live region rather than the currentPos argument. The
            // method returns false, so the caller learns that no detour was made.
            MesherCore.RequestRegionRefresh(new RID(Bot.Movement.Source.Region.Id), 6);
            return false;
        }
    }
}
