/*
 * Drives a character along a planned navmesh path to a destination, with a bounded number of
 * retries. WalkToInternalAsync plans a route and lets TryCaveGatewayTransitAsync take over for a
 * few hard-coded regions. Otherwise it loops over the waypoints: it skips ones already passed,
 * sends short moves toward the current one through MovementController, and waits for arrival.
 * Failed moves and arrival timeouts fall back to unstuck manoeuvres or NavGraph detours, and
 * BlacklistNearbyNodes grows the _avoidNodeIds set that later relocations receive. After the loop
 * it checks the final position, tries a cave-specific recovery, and replans on the next attempt
 * when needed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation.Autowalk;

public sealed partial class NavMeshAutowalker
{
    /// <summary>
    /// Returns the first index, at or after waypointIndex, that the character has not yet passed,
    /// so the walk loop never steers back to a point behind it. Only horizontal X/Y are used for
    /// the segment test; a result equal to waypoints.Count means every remaining waypoint counts as
    /// passed.
    /// </summary>
    private static int AdvancePastPassedWaypoints(
        List<NavMeshTransform> waypoints,
        int waypointIndex,
        Position currentPos)
    {
        while (waypointIndex < waypoints.Count)
        {
            var wp = ToPosition(waypoints[waypointIndex]);
            // A waypoint already inside ArriveRadius is skipped outright, without looking at the
            // next segment.
            if (IsWithinTolerance(currentPos, wp, NavMesh.ArriveRadius))
            {
                waypointIndex++;
                continue;
            }

            // The last waypoint has no following segment, so it can only be passed by the radius
            // check above.
            if (waypointIndex + 1 >= waypoints.Count)
                break;

            var next = ToPosition(waypoints[waypointIndex + 1]);
            var dx = next.X - wp.X;
            var dy = next.Y - wp.Y;
            var denom = dx * dx + dy * dy;

            // denom is the squared segment length; segments of length 6 or less (36 squared) are
            // too short for a reliable projection, so the loop stops there.
            if (!(denom > 36f))
                break;

            var dot = (currentPos.X - wp.X) * dx + (currentPos.Y - wp.Y) * dy;
            // t is the projection of the position onto the segment from wp to next, as a fraction
            // of its length. For wp (0,0), next (10,0) and position (3,0.5), dot is 30 and denom
            // is 100, so t is 0.3, past the 0.15 threshold.
            var t = dot / denom;
            if (!(t > 0.15f))
                break;

            var cross = dx * (currentPos.Y - wp.Y) - dy * (currentPos.X - wp.X);
            // The squared perpendicular distance from the segment line is cross²/denom. In the
            // same example cross is 10·0.5 = 5, giving 25/100 = 0.25. That is under 0.64 (0.8
            // units), so the waypoint counts as passed and the loop moves on to test the next one.
            var distSq = cross * cross / denom;
            if (!(distSq < 0.64f))
                break;

            waypointIndex++;
        }

        return waypointIndex;
    }

    /// <summary>
    /// Limits each move command to at most 2 units from the current position. A waypoint 10 units
    /// east gives scale 2/10 = 0.2, so the target is 2 units east, and height is moved by the same
    /// 0.2 fraction of the height gap. Within 2 units, the waypoint itself is returned.
    /// </summary>
    private Position GetMoveTarget(NavMeshTransform waypoint, Position currentPos)
    {
        var wpPosition = ToPosition(waypoint);
        var distance = currentPos.DistanceTo(wpPosition);
        if (distance <= 2.0f)
            return wpPosition;

        var scale = 2.0f / (float)distance;
        var dirX = wpPosition.X - currentPos.X;
        var dirY = wpPosition.Y - currentPos.Y;

        var target = new Position(
            currentPos.X + dirX * scale,
            currentPos.Y + dirY * scale,
            currentPos.Region
        );
        target.Z = currentPos.Height + (wpPosition.Height - currentPos.Height) * scale;
        return target;
    }

    /// <summary>
    /// Only sends the move and does not wait; arrival is checked separately by WaitForArrivalAsync.
    /// Any classification other than Sent or Cancelled is reported as Failed.
    /// </summary>
    private async Task<MoveResult> MoveToWaypointAsync(
        Position target,
        CancellationToken ct,
        float arrivalTolerance = 3.0f)
    {
        var classification = await MovementController.Instance.SendMoveCommandAsync(target);
        return classification switch
        {
            MoveCommandClassification.Sent => MoveResult.Sent,
            MoveCommandClassification.Cancelled => MoveResult.Cancelled,
            _ => MoveResult.Failed,
        };
    }

    /// <summary>
    /// Cancellation is turned into a WaitResult with the reason "Cancelled", which the walk loop
    /// compares by string. A plain timeout gives Success false with the reason "timeout", and other
    /// exceptions propagate to the caller.
    /// </summary>
    private async Task<WaitResult> WaitForArrivalAsync(
        Position target,
        int timeoutMs,
        CancellationToken ct,
        float arrivalTolerance = 3.0f)
    {
        bool arrived;
        try
        {
            arrived = await MovementController.Instance.WaitForPositionAsync(
                target,
                arrivalTolerance,
                TimeSpan.FromMilliseconds(timeoutMs),
                ct);
        }
        catch (OperationCanceledException)
        {
            return new WaitResult(false, "Cancelled");
        }

        return new WaitResult(arrived, arrived ? "arrived" : "timeout");
    }

    /// <summary>
    /// Blacklists the graph nodes around the blocked waypoint, checks that a relocated path differs
    /// from the current one, and then walks that path to its end. It returns true once that walk
    /// finishes, whatever the walk itself reports. It returns false without moving when there is no
    /// graph or no acceptable detour.
    /// </summary>
    private async Task<bool> TryNavGraphDetourAsync(
        Position currentPos,
        Position blockedWaypoint,
        Position nextTarget,
        CancellationToken ct)
    {
        var navGraph = NavMesh.NavGraph;
        if (navGraph == null)
            return false;

        BlacklistNearbyNodes(blockedWaypoint);

        if (!TryNavGraphNodeDetourAsync(navGraph, currentPos, blockedWaypoint, nextTarget, ct).GetAwaiter().GetResult())
            return false;

        // The accepted detour is read from NavMesh.LastRelocatedWalkPath, which the check above
        // leaves behind, rather than from a return value.
        var relocated = NavMesh.LastRelocatedWalkPath.ToList();
        var detourWps = NavMesh.DetourWaypoints(relocated, currentPos);

        await NavMesh.WalkToWaypointsAsync(detourWps, ct, "NavGraphDetour");
        return true;
    }

    /// <summary>
    /// First walks toward the blocked waypoint for BomCheckSeconds. If that walk reports being
    /// blocked, it returns true at once to ask the caller to replan. Otherwise it tries
    /// BreakObstacleAsync with two directions, toward the blocked point and toward the final
    /// target, and pauses WalkMs when that call reports it was stuck.
    /// </summary>
    private async Task<bool> TryUnstuckBeforeReplanAsync(
        Position currentPos,
        Position blockedWaypoint,
        Position nextTarget,
        int waypointIndex,
        string scope,
        CancellationToken ct)
    {
        var d1 = NavMesh.Direction(currentPos, blockedWaypoint);
        var blocked = await NavMesh.WalkForAsync(
            currentPos,
            d1,
            NavMesh.BomCheckSeconds,
            true,
            ct);

        if (blocked)
        {
            Log.Information($"[Autowalk] Unstuck incomplete, replanning during {scope} (waypoint {waypointIndex}/{NavMesh.LastWalkPath.Count}).");
            return true;
        }

        var d2 = NavMesh.Direction(currentPos, nextTarget);
        var stuck = await NavMesh.BreakObstacleAsync(ct, d1, d2, $"{scope} Wp {waypointIndex}/{NavMesh.LastWalkPath.Count} Reverse Unstuck");
        if (stuck) await Task.Delay(NavMesh.WalkMs, ct);
        return stuck;
    }

    /// <summary>
    /// Accepts a relocated path only if it has more than one waypoint, differs from LastWalkPath in
    /// at least one place, and keeps more than one usable waypoint after excluding the blocked one.
    /// Every branch of the loop body returns, and callers take the accepted path from
    /// NavMesh.LastRelocatedWalkPath.
    /// </summary>
    private async Task<bool> TryNavGraphNodeDetourAsync(
        INavGraph navGraph,
        Position currentPos,
        Position blockedWaypoint,
        Position nextTarget,
        CancellationToken ct)
    {
        for (var attempt = 0; attempt < 2; attempt++)
        {
            var relocated = NavMesh.TryRelocateFromCurrentRegion(currentPos, nextTarget, _avoidNodeIds);
            if (relocated == null || relocated.Count <= 1)
                return false;

            if (NavMesh.CountDifferFrom(relocated, NavMesh.LastWalkPath) < 1)
                return false;

            if (CountUsableDetourWaypoints(relocated, currentPos, blockedWaypoint) <= 1)
                return false;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Converts a mesh transform to a Position, passing Offset.X, Offset.Z, Offset.Y in that order,
    /// so the mesh's vertical Y axis (the height in BlacklistNearbyNodes' Vector3) goes last.
    /// </summary>
    private static Position ToPosition(NavMeshTransform transform)
    {
        return new Position(
            new Region(NavMesh.ToId(transform.Region)),
            transform.Offset.X,
            transform.Offset.Z,
            transform.Offset.Y);
    }

    /// <summary>
    /// True only when an agent client exists and reports itself connected.
    /// </summary>
    private static bool IsConnected()
    {
        if (AgentClient.Current == null || !AgentClient.Current.IsConnected)
            return false;
        return true;
    }

    /// <summary>
    /// Adds every graph node within radius of pos to _avoidNodeIds, searching pos's own region and,
    /// outside dungeons, the up to eight surrounding regions. The set only grows here, so nodes
    /// stay excluded from later relocations.
    /// </summary>
    private void BlacklistNearbyNodes(Position pos, float radius = 80.0f)
    {
        var navGraph = NavMesh.NavGraph;
        if (navGraph == null)
            return;

        var count = 0;
        var nearbyRegionIds = new List<ushort> { pos.Region.Id };
        var rid = new RID(pos.Region.Id);
        if (!rid.IsDungeon)
        {
            for (var dy = -1; dy <= 1; dy++)
            {
                var neighborY = rid.Y + dy;
                // Neighbour coordinates outside the byte range for Y, or outside 0..118 for X, are
                // skipped, so edge regions get fewer neighbours.
                if (neighborY < 0 || neighborY > byte.MaxValue)
                    continue;
                for (var dx = -1; dx <= 1; dx++)
                {
                    if (dx == 0 && dy == 0)
                        continue;
                    var neighborX = rid.X + dx;
                    if (neighborX < 0 || neighborX > 118)
                        continue;
                    nearbyRegionIds.Add(NavMesh.ToId(new RID((byte)neighborX, (byte)neighborY)));
                }
            }
        }

        // Node positions are compared in world space. In a cave the local coordinates are used as
        // they are; outside, the region grid index times RegionSize is added. Height goes in the
        // Vector3's Y slot, matching the graph's layout.
        var center = pos.Region.CaveId is > 0
            ? new Vector3(pos.X, pos.Height, pos.Y)
            : new Vector3(
                pos.Region.X * Position.RegionSize + pos.X,
                pos.Height,
                pos.Region.Y * Position.RegionSize + pos.Y);
        // radius is multiplied by RegionSize before squaring, so it is scaled the same way as
        // region-index offsets rather than taken as a raw distance.
        var radiusSq = radius * Position.RegionSize * (radius * Position.RegionSize);

        foreach (var nearbyRegionId in nearbyRegionIds)
        {
            if (!navGraph.RegionNodes.TryGetValue(nearbyRegionId, out var nodeIds))
                continue;

            foreach (var nodeId in nodeIds)
            {
                var nodePos = navGraph.GetNodePosition(nodeId);
                if (Vector3.DistanceSquared(nodePos, center) > radiusSq)
                    continue;

                _avoidNodeIds.Add(nodeId);
                count++;
            }
        }
    }

    /// <summary>
    /// Each outer attempt plans a fresh path and walks it; there are WalkAttempts +
    /// FirstAttemptExtra attempts in all. A cancellation, a path that cannot be planned, or a
    /// gateway transit ends the method early. Otherwise the final check after the attempts decides
    /// between Ok and MoveFailed.
    /// </summary>
    private async Task<AutowalkResult> WalkToInternalAsync(Position destination, AutowalkOptions options, CancellationToken ct)
    {
        for (var attempt = 1; attempt <= NavMesh.WalkAttempts + NavMesh.FirstAttemptExtra; attempt++)
        {
            if (attempt > 1)
            {
                Log.Warning($"[Autowalk] Retrying navigation to {destination} (attempt {attempt}/{NavMesh.WalkAttempts + NavMesh.FirstAttemptExtra})");
                await Task.Delay(1000, ct);
            }

            // The controller's own position is preferred, and Player.Position is used only when
            // the controller has none. The same fallback is repeated everywhere the current
            // position is read.
            var planResult = NavMesh.PlanWalkTo(
                MovementController.Instance.Position ?? Player.Position,
                destination,
                options.PathPreference,
                options.MaxPathNodes);

            if (!planResult.IsReady)
            {
                // Without a plan, and only while the agent is connected, nearby players at the
                // destination may be cleared; a successful clear retries planning on the next
                // attempt instead of failing.
                if (AgentClient.Current != null && AgentClient.Current.IsConnected)
                {
                    var cleared = await TryClearOccupyingPlayersAsync(destination, ct);
                    if (cleared)
                    {
                        Log.Information("[Autowalk] Cleared occupying players near destination");
                        await Task.Delay(1000, ct);
                        continue;
                    }
                }

                Log.Error("[Autowalk] Could not build a walk path to the destination.");
                return AutowalkResult.Fail(planResult.FailureReason ?? "NoPath");
            }

            Log.Information($"[Autowalk] Walking to {destination}...");
            Log.Debug($"Path length: {NavMesh.LastWalkPath.Count} waypoints");

            // The gateway check runs after a plan has succeeded. When it matches, its result,
            // possibly from a nested walk, becomes this call's result and the planned path is
            // never walked.
            var gatewayResult = await TryCaveGatewayTransitAsync(destination, options, ct);
            if (gatewayResult.Item1)
            {
                return gatewayResult.Item2;
            }

            var path = planResult.Waypoints;
            // Walking starts at index 1, so the path's first entry is never targeted.
            var waypointIndex = 1;

            while (waypointIndex < path.Count)
            {
                if (ct.IsCancellationRequested)
                    return AutowalkResult.Fail("Cancelled");

                var currentPos = MovementController.Instance.Position ?? Player.Position;
                // nextTarget is the last waypoint of the current path. Detours and unstuck
                // manoeuvres aim at it, and it changes when a detour replaces path.
                var nextTarget = ToPosition(path[^1]);

                waypointIndex = AdvancePastPassedWaypoints(path, waypointIndex, currentPos);

                if (waypointIndex >= path.Count)
                    break;

                var waypoint = path[waypointIndex];
                var waypointPosition = ToPosition(waypoint);
                var moveTarget = GetMoveTarget(waypoint, currentPos);

                // A new move is sent only when the controller is not running, has no destination,
                // or is heading more than 1 unit away from moveTarget. This avoids re-sending the
                // same short step every iteration.
                if (!MovementController.Instance.IsRunning || MovementController.Instance.CurrentDestination == null ||
                    MovementController.Instance.CurrentDestination.DistanceTo(moveTarget) > 1.0f)
                {
                    Log.Debug($"[Autowalk] Issuing move to {moveTarget} (waypoint {waypointIndex}/{path.Count})");
                    var moveResult = await MoveToWaypointAsync(moveTarget, ct, NavMesh.ArriveRadius);

                    if (moveResult == MoveResult.Cancelled)
                    {
                        return AutowalkResult.Fail("Cancelled");
                    }

                    if (moveResult == MoveResult.Failed)
                    {
                        var unstuckRequestsReplan = await TryUnstuckBeforeReplanAsync(
                            currentPos,
                            waypointPosition,
                            nextTarget,
                            waypointIndex,
                            "move failure",
                            ct);

                        // When unstuck asks for a replan and attempts remain, this branch only
                        // logs and still falls through to the arrival wait. Only the
                        // consecutive-failure branch leaves the waypoint loop.
                        if (unstuckRequestsReplan && attempt < NavMesh.WalkAttempts + NavMesh.FirstAttemptExtra)
                        {
                            Log.Warning("[Autowalk] Move failure needs replanning before more waiting.");
                        }
                        else if (MovementController.Instance.ConsecutiveFailures >= NavMesh.MaxMoveFailures)
                        {
                            Log.Warning($"[Autowalk] Too many consecutive move failures ({MovementController.Instance.ConsecutiveFailures}), replanning...");

                            await TryUnstuckBeforeReplanAsync(
                                currentPos,
                                waypointPosition,
                                nextTarget,
                                waypointIndex,
                                "consecutive move failures",
                                ct);
                            break;
                        }
                    }
                }

                var waitResult = await WaitForArrivalAsync(moveTarget, NavMesh.MoveTimeoutMs, ct, NavMesh.ArriveRadius);

                if (waitResult.Reason == "Cancelled")
                {
                    return AutowalkResult.Fail("Cancelled");
                }

                // A timed-out wait leads to one of four responses: skip the detour for a large
                // height gap, take a whole-path NavGraph detour, splice in a node detour and
                // continue, or do an unstuck. Every response except the spliced detour ends this
                // attempt's waypoint loop.
                if (!waitResult.Success)
                {
                    var idle = MovementController.Instance.IsIdle;
                    var storedPos = MovementController.Instance.Position;
                    var actualPos = Player.Position;
                    // When the controller has no stored position both distances are -1, so the
                    // distance checks below fail and the last branch is taken.
                    var distFromTarget = storedPos != null ? storedPos.DistanceTo(moveTarget) : -1f;
                    var distFromPlayer = storedPos != null ? Player.Position.DistanceTo(moveTarget) : -1f;
                    Log.Warning($"[Autowalk] Failed to reach waypoint {waypointIndex}/{path.Count} (reason={waitResult.Reason}, idle={idle}, stored={storedPos}, actual={actualPos}, target={moveTarget}, dist={distFromTarget:F1}m/{distFromPlayer:F1}m)");

                    var heightDelta = moveTarget.Height - (storedPos ?? actualPos).Height;
                    var isLargeHeightDiff = Math.Abs(heightDelta) > 15f;
                    // A height gap over 15 next to a target still out of reach is treated as
                    // unsuited to a graph detour, and the attempt ends without one.
                    if (isLargeHeightDiff && distFromTarget > NavMesh.ArriveRadius)
                    {
                        Log.Warning($"[Autowalk] Height diff {heightDelta:F1}m too large for NavGraph detour near wp {waypointIndex}, skipping detour");
                    }
                    else if (distFromTarget > 15f && await TryNavGraphDetourAsync(
                            currentPos,
                            waypointPosition,
                            nextTarget,
                            ct))
                    {
                        Log.Information($"[Autowalk] Replanned detour due to far target at {currentPos}");
                    }
                    else
                    {
                        var navGraph = NavMesh.NavGraph;
                        if (navGraph != null)
                        {
                            BlacklistNearbyNodes(waypointPosition);

                            if (TryNavGraphNodeDetourAsync(
                                    navGraph,
                                    currentPos,
                                    waypointPosition,
                                    nextTarget,
                                    ct).GetAwaiter().GetResult())
                            {
                                var detourPath = NavMesh.LastRelocatedWalkPath.ToList();
                                var detourUsableCount = CountUsableDetourWaypoints(detourPath, currentPos, waypointPosition);
                                if (detourPath.Count > 0)
                                {
                                    Log.Information($"[Autowalk] Replanning via NavGraph detour at {currentPos} ({detourPath.Count} waypoints, {detourUsableCount} usable)");
                                    var detourWps = NavMesh.DetourWaypoints(detourPath, currentPos);
                                    // The detour replaces the path for the rest of this attempt
                                    // and the index restarts at 1. The loop continues instead of
                                    // breaking, and the final destination check still uses the
                                    // original destination.
                                    path = detourWps;
                                    waypointIndex = 1;
                                    continue;
                                }
                            }
                        }
                        await TryUnstuckBeforeReplanAsync(
                            currentPos,
                            waypointPosition,
                            nextTarget,
                            waypointIndex,
                            "arrival timeout",
                            ct);
                    }
                    // Any failed wait not resolved by a spliced detour leaves the waypoint loop
                    // for the final-position check, which may start another attempt.
                    break;
                }

                // The next waypoint comes once this one is reached; a 2-unit step short of it keeps
                // the index, so no waypoint is skipped.
                if (moveTarget.DistanceTo(waypointPosition) <= 0.01)
                    waypointIndex++;

                // Every sixth index yields for 25 ms; the index may stay the same across
                // iterations, so this pause can repeat.
                if (waypointIndex % 6 == 0)
                    await Task.Delay(25, ct);
            }

            var finalPos = MovementController.Instance.Position ?? Player.Position;
            var reached = IsWithinTolerance(finalPos, destination, NavMesh.ArriveRadius);

            // The reverse-entry cave recovery is tried only when the destination was missed and
            // the final position is inside the cave exit gate; reached is then re-checked from the
            // new position.
            if (!reached && InDwCaveExitGate(finalPos))
            {
                var stabilized = await TryStabilizeDwCaveReverseEntryAsync(destination, ct);
                if (stabilized)
                {
                    finalPos = MovementController.Instance.Position ?? Player.Position;
                    reached = IsWithinTolerance(finalPos, destination, NavMesh.ArriveRadius);
                }
            }

            if (reached)
            {
                Log.Information($"[Autowalk] Successfully reached {destination}!");
                return AutowalkResult.Ok();
            }

            var finalDist = finalPos.DistanceTo(destination);
            Log.Warning($"[Autowalk] Final position {finalPos} is {finalDist:F1}m from target {destination}");

            if (attempt < NavMesh.WalkAttempts + NavMesh.FirstAttemptExtra)
            {
                Log.Warning($"[Autowalk] Did not reach destination. Retrying with fresh path... (attempt {attempt})");

                // Before a retry, an unstuck toward the destination itself is tried; path.Count
                // only feeds the log text, and its replan flag is ignored because the next attempt
                // replans anyway.
                await TryUnstuckBeforeReplanAsync(
                    finalPos,
                    destination,
                    destination,
                    path.Count,
                    "replan",
                    ct);

                continue;
            }
        }

        var finalPosition = MovementController.Instance.Position ?? Player.Position;
        var distanceToDestination = finalPosition.DistanceTo(destination);
        // After all attempts, ending less than 20 from the destination is still reported as Ok,
        // with only a warning.
        if (distanceToDestination < 20)
        {
            Log.Warning($"[Autowalk] Did not reach within tolerance but close: {distanceToDestination:F1}m away from {destination}");
            return AutowalkResult.Ok();
        }

        Log.Error($"[Autowalk] Failed after {NavMesh.WalkAttempts + NavMesh.FirstAttemptExtra} attempts. Final position: {finalPosition}");
        return AutowalkResult.Fail("MoveFailed");
    }

    /// <summary>
    /// The distance test comes first. Height is checked only when the current region is a cave and
    /// both positions share its region id; there the vertical gap must be at most 12. A null or
    /// non-positive CaveId skips the height test.
    /// </summary>
    private static bool IsWithinTolerance(Position current, Position target, float horizontalTolerance)
    {
        if (current.DistanceTo(target) > horizontalTolerance)
            return false;

        return current.Region.CaveId is not > 0 || current.Region.Id != target.Region.Id || Math.Abs(current.Height - target.Height) <= 12f;
    }

    /// <summary>
    /// Builds a point 70 units away from the exit gate, in the direction from the gate to the
    /// character. Standing 50 units east of the gate gives dx 50 and dist 50, so the target is 70
    /// further east.
    /// </summary>
    private static Position BuildDwCaveReverseEntrySafeTarget(Position currentPos)
    {
        var dx = currentPos.X - DwCaveExitGate.X;
        var dy = currentPos.Y - DwCaveExitGate.Y;
        var dist = Math.Sqrt((dx * dx) + (dy * dy));
        // Closer than 30 to the gate, the direction from the gate to the reverse entry point is
        // used instead.
        if (dist < 30f)
        {
            dx = DwCaveReverseEntryPoint.X - DwCaveExitGate.X;
            dy = DwCaveReverseEntryPoint.Y - DwCaveExitGate.Y;
            dist = Math.Sqrt((dx * dx) + (dy * dy));
        }

        // If that distance is also under 30, dy is forced to 1 while dx is kept.
        if (dist < 30f)
        {
            dy = 1f;
        }

        // Dividing by at least 30 caps the step at 70 units and shortens it when dist is under 30,
        // so the fallback direction gives a short move. Height stays unchanged.
        var ndx = (float)(dx / Math.Max(dist, 30f));
        var ndy = (float)(dy / Math.Max(dist, 30f));
        var target = new Position(
            currentPos.X + (ndx * 70f),
            currentPos.Y + (ndy * 70f),
            currentPos.Region);
        target.Z = currentPos.Height;
        return target;
    }

    /// <summary>
    /// Moves toward the safe point, pauses 3 seconds without checking arrival, then tries the
    /// self-walk and then the direct cave walk toward the destination. It returns true on the first
    /// that succeeds, and false if the move was not sent or both walks fail.
    /// </summary>
    private async Task<bool> TryStabilizeDwCaveReverseEntryAsync(Position destination, CancellationToken ct)
    {
        var currentPos = MovementController.Instance.Position ?? Player.Position;
        var safeTarget = BuildDwCaveReverseEntrySafeTarget(currentPos);
        Log.Warning($"[Autowalk:DwCaveReverse] Stabilizing inside reverse-entry cave from {currentPos} -> {safeTarget}");

        var moveResult = await MoveToWaypointAsync(safeTarget, ct, NavMesh.ArriveRadius);
        if (moveResult != MoveResult.Sent)
        {
            Log.Warning($"[Autowalk:DwCaveReverse] Stabilization move did not send (result={moveResult}).");
            return false;
        }

        await Task.Delay(3000, ct);

        var walked = await NavMesh.TryCaveSelfWalkTowardAsync(destination, ct);
        if (walked)
        {
            Log.Information("[Autowalk:DwCaveReverse] Self-walk recovery succeeded.");
            return true;
        }

        var direct = await NavMesh.TryDirectCaveWalkAsync(destination, ct);
        if (direct)
        {
            Log.Information("[Autowalk:DwCaveReverse] Direct cave move recovered to destination.");
            return true;
        }

        return false;
    }

    private static bool IsJanganCaveRegion(ushort regionId) => regionId is >= 514 and <= 519;

    /// <summary>
    /// Lookup from region id to floor number for the Jangan cave regions; any other id gives 0.
    /// </summary>
    private static int GetJanganFloor(ushort regionId)
    {
        return regionId switch
        {
            519 => 1,
            518 => 6,
            517 => 7,
            516 => 8,
            515 => 9,
            514 => 10,
            _ => 0
        };
    }

    /// <summary>
    /// Picks the closest gate by a linear scan, taking the first element of each pair when
    /// selectB3Side is true and the second otherwise. Distance is measured from
    /// Player.Movement.Source, and the seed uses entry 0, so the table must not be empty.
    /// </summary>
    private static Position FindNearestJgCornerGate(bool selectB3Side)
    {
        var currentPos = Player.Movement.Source;
        var nearest = (selectB3Side ? JgB3B4CornerGates[0].Item1 : JgB3B4CornerGates[0].Item2);
        var nearestDist = 99999.0;

        foreach (var pair in JgB3B4CornerGates)
        {
            var (b3, b4) = pair;
            var gate = selectB3Side ? b3 : b4;
            var dist = currentPos.DistanceTo(gate);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearest = gate;
            }
        }

        return nearest;
    }

    /// <summary>
    /// Handles fixed region-to-region transits that the planned path does not cover. Matched is
    /// true when a branch took over, and false (with a placeholder Ok) lets the normal walk
    /// continue. Branches that recurse reuse the same options, so MaxDepth limits how deep they
    /// nest.
    /// </summary>
    private async Task<(bool Matched, AutowalkResult Result)> TryCaveGatewayTransitAsync(
        Position destination,
        AutowalkOptions options,
        CancellationToken ct)
    {
        var currentPos = MovementController.Instance.Player.Position;

        // From region 7024, this branch catches every destination while the character is more than
        // 500 from the chosen gate. The later region-7024 branch is therefore reached only within
        // that range.
        if (currentPos.Region.Id == 7024)
        {
            var toDw = destination.Region.Id is 13 or 12511 or 12715;
            var targetGate = toDw 
                ? new Position(new Region(12514), 2096f, 86f, -500f)
                : new Position(new Region(12511), 2095.6f, 894f, -500f);
            
            var gateName = toDw ? "DW서쪽통로(12514)" : "DD서쪽통로(12511)";
            if (currentPos.DistanceTo(targetGate) > 500f)
            {
                Log.Information($"[Autowalk/GW] WDD with far destination {destination}, forcing {gateName} transit from {currentPos}");
                await NavMesh.BreakObstacleAsync(ct, null, null, "Transit Unstuck");
                await MoveToWaypointAsync(targetGate, ct);
                // The wait result is not checked; the nested walk starts from wherever the
                // character ended up.
                await WaitForArrivalAsync(targetGate, timeoutMs: 8000, ct);
                // MaxDepth is decremented on the same options instance the nested walk receives.
                // The nested walk's result is the result; no nesting past MaxDepth.
                return (true, options.MaxDepth-- > 0 ? await WalkToInternalAsync(destination, options, ct) : AutowalkResult.Fail("MaxDepth"));
            }
        }

        if (IsJanganCaveRegion(currentPos.Region.Id))
        {
            if (!Fortress.IsInFortressOrGuidance(destination.Region.Id))
            {
                // isB1 needs both a cave region and floor 1; every other Jangan floor takes the
                // B2/B4 side of the gate pairs.
                var isB1 = currentPos.Region.CaveId > 0 && GetJanganFloor(currentPos.Region.Id) == 1;
                var nearestB3B4Gate = FindNearestJgCornerGate(isB1);
                Log.Information($"[Autowalk/GW] In JG station ({(isB1 ? "B1" : "B2")}), transiting to nearest {(isB1 ? "B3" : "B4")} gate {nearestB3B4Gate}");

                await MoveToWaypointAsync(nearestB3B4Gate, ct);
                await WaitForArrivalAsync(nearestB3B4Gate, timeoutMs: 8000, ct);

                // After moving toward the gate this branch reports Ok without walking on to the
                // destination or checking arrival.
                return (true, AutowalkResult.Ok());
            }
        }

        if (currentPos.Region.Id == 12514 && destination.Region.Id is 13 or 12511 or 12715)
        {
            Log.Information($"[Autowalk/GW] At DW WEST PASSAGE (12514), destination is north DW ({destination}).");
            
            // At or below Y 86 the character is treated as being at the B3/B4 gate, and above that
            // at the D1 gate; either way a nested walk from the new spot follows.
            var isB3 = currentPos.Y <= 86f;
            if (isB3)
            {
                Log.Information("[Autowalk/GW] Positioned at D2/B3B4 gate, moving down to B3 cave entrance.");
                var d3Gate = new Position(new Region(12710), 1145f, 976f, -1000f);
                await MoveToWaypointAsync(d3Gate, ct);
                await WaitForArrivalAsync(d3Gate, timeoutMs: 8000, ct);
            }
            else
            {
                Log.Information("[Autowalk/GW] Positioned at D1 gate, walking to D1 cave exit.");
                var d1CaveExit = new Position(new Region(12716), 2140f, 1360f, -1550f);
                await MoveToWaypointAsync(d1CaveExit, ct);
                await WaitForArrivalAsync(d1CaveExit, timeoutMs: 8000, ct);
            }
            return (true, options.MaxDepth-- > 0 ? await WalkToInternalAsync(destination, options, ct) : AutowalkResult.Fail("MaxDepth"));
        }

        if (currentPos.Region.Id == 7024 && (Fortress.IsInFortressOrGuidance(destination.Region.Id) || IsJanganCaveRegion(destination.Region.Id)))
        {
            Log.Information("[Autowalk/GW] WDD to Fortress/JG: routing through west passage (12514)");
            var testGate = new Position(new Region(12514), 2531f, 93f, -400f);
            
            if (currentPos.DistanceTo(testGate) > 500f)
            {
                Log.Information($"[Autowalk/GW] Far from west passage ({currentPos.DistanceTo(testGate):F0}m). Moving to gate.");
                await MoveToWaypointAsync(testGate, ct);
                await WaitForArrivalAsync(testGate, timeoutMs: 15000, ct);
            }

            Log.Information("[Autowalk/GW] Now in west passage (12514). Re-routing to destination through correct JG route.");
            // MaxDepth is checked before being decremented; for example a value of 1 allows this
            // nested walk and leaves 0, so any deeper transit returns Fail("MaxDepth").
            var nested = options.MaxDepth-- > 0 ? await WalkToInternalAsync(destination, options, ct) : AutowalkResult.Fail("MaxDepth");

            Log.Information("[Autowalk/GW] Entered west passage, continuing to fortress via JG.");
            return (true, nested);
        }

        return (false, AutowalkResult.Ok());
    }
}
