/*
 * Moves the character through three special transitions: a JgB2 camp chain, a temple mirror entry
 * and a cave gateway. It also holds two pure geometry helpers and two post-teleport stabilization
 * routines. Each leg first teleports through NavigationGatewayPreparation using the gateway fields
 * of AutowalkOptions, then reads WorldState.CurrentPosition and hands off to walking methods
 * declared elsewhere in this partial class. Before an expected room change, the code registers it
 * with NavigationPreparationContext.BeginTeleportExpectationAsync. After a change, it polls
 * NpcAvoidanceBlender.IsBlockedAny in 250 ms steps until the spot is clear or a time budget runs
 * out. Outcomes are returned as AutowalkResult values, and AutowalkService.Service.IsSuspended is
 * checked to tell cancellation apart from failure.
 */
using System.Numerics;
using renlaTra.Core.Navigation.Pathfinding;
using renlaTra.Core.Network.Handler.Agent;
using renlaTra.Core.Network.Handler.Agent.Action;
using renlaTra.Core.Network.Handler.Agent.Entity;
using renlaTra.Core.Network.Handler.Agent.Job;
using renlaTra.Core.Network.Parsing.Entity;
using renlaTra.Core.Objects;

namespace renlaTra.Core.Navigation.Autowalk
{
    /// <summary>
    /// NavMesh-based autowalker. Pure NavMesh path execution — no vHub fallback.
    /// </summary>
    public sealed partial class NavMeshAutowalker
    {
        // ==== Pure helper functions ======================================================

        /// <summary>
        /// Returns a move target capped at <paramref name="maxDistance"/> yalms from
        /// <paramref name="from"/> toward <paramref name="toward"/>.
        /// If the point is already within range it is returned unchanged.
        /// </summary>
        private static Position BuildCappedMoveTarget(Position from, Position toward, float maxDistance)
        {
            Position result = default;
            // The distance is measured once and reused both for the range test and for the
            // interpolation fraction.
            var dist = (float)from.DistanceTo(toward);
            // A target already within range is returned as is, so it keeps its own Y, Orientation
            // and Floor.
            if (dist <= maxDistance) return toward;
            // The fraction of the full segment to travel. For example, from (0,0) toward (30,40)
            // the distance is 50; with maxDistance 10, t is 0.2 and the capped point is (6,8).
            var t = maxDistance / dist;
            result = new Position(from.X + (toward.X - from.X) * t, from.Z + (toward.Z - from.Z) * t, from.Region);
            // The capped point takes its Y from the start position rather than from the target.
            result.Y = from.Y;
            return result;
        }

        /// <summary>
        /// Returns the physical correction targets, in sequence, starting at the gate and
        /// moving along the gate → landing direction.
        /// </summary>
        private static Position[] BuildJgB2GatePushTargets(Position gate, Position landing)
        {
            // Directional unit vector: gate → landing.
            float dx = landing.X - gate.X;
            // The direction is worked out in the X/Z plane only, and Y is ignored.
            float dz = landing.Z - gate.Z;
            // The magnitude is computed in double precision and then used to normalise both
            // components.
            double mag = Math.Sqrt(dx * dx + dz * dz);
            // When gate and landing coincide within 0.001, no direction exists, so only the gate
            // itself is returned and the division below is never reached.
            if (mag < 0.001) return [gate];

            // dirY holds the normalised Z component; the Offset helper below applies it to Z.
            float dirX = (float)(dx / mag);
            float dirY = (float)(dz / mag);

            // Perpendicular unit vector.
            float perpX = -dirY;
            // The perpendicular is the direction turned a quarter turn: (-dz, dx).
            float perpY = dirX;
            // The five targets in order are the gate, 16 to the side, 16 to the side plus 70
            // forward, 16 to the side plus 40 forward, and 64 straight forward. With a gate at
            // (0,0) and a landing at (10,0) in X/Z, they are (0,0), (0,16), (70,16), (40,16) and
            // (64,0).
            return
            [
                gate,
                Offset(gate, perpX, perpY, 16f),
                Offset(Offset(gate, perpX, perpY, 16f), dirX, dirY, 70f),
                Offset(Offset(gate, perpX, perpY, 16f), dirX, dirY, 40f),
                Offset(gate, dirX, dirY, 64f),
            ];

            // Shifts only X and Z; Y, Orientation, Region and Floor are copied from the input
            // point, so every target stays on the gate's height and region.
            static Position Offset(Position p, float ux, float uy, float d) => new()
            {
                X = p.X + ux * d,
                Y = p.Y,
                Z = p.Z + uy * d,
                Orientation = p.Orientation,
                Region = p.Region,
                Floor = p.Floor
            };
        }

        // ==== Extracted helper methods ===================================================

        /// <summary>
        /// Stabilization pause after a JgB2 teleport.
        /// </summary>
        private async Task<int> StabilizeAfterJgB2TeleportAsync(int expectedRoom, Position destination, CancellationToken ct)
        {
            // The room is captured before any waiting, and 0 stands in when the position is
            // unknown. The room test further down uses this early value, not the room after the
            // delays.
            var currentRoom = (int)(WorldState.CurrentPosition?.Region ?? 0);

            // A fixed settle delay always runs before the first clearance poll.
            await Task.Delay(TimeSpan.FromMilliseconds(Models.Cancellation.StabilisationDelay4), ct);
            int aClearDelay = 5000, aCurrentClear = 0;
            const int aClearCheckInterval = 250;
            // Polls at most 20 times (5000 ms in 250 ms steps). It stops early only when a NavMesh
            // is loaded and no NPC blocks the destination within NpcSafetyRadius. A missing
            // NavMesh keeps the loop waiting until the budget is spent.
            while (aCurrentClear < aClearDelay)
            {
                ct.ThrowIfCancellationRequested();
                var mapClear = WorldState.GetNavMesh();
                if (mapClear is not null && !NpcAvoidanceBlender.IsBlockedAny(
                        mapClear.Id, destination, PreWarpNavState.NpcSafetyRadius))
                    break;
                await Task.Delay(aClearCheckInterval, ct);
                aCurrentClear += aClearCheckInterval;
            }

            // The room wait runs only if the room seen at entry differs from the expected one.
            if (currentRoom != expectedRoom)
            {
                // The expectation is registered before waiting, so the coming room change is
                // counted as the expected teleport.
                await NavigationPreparationContext.BeginTeleportExpectationAsync(expectedRoom, TimeSpan.FromSeconds(5), ct);
                Logger.Debug($"[NavAutowalk] JgB2 stabilize wait: room {currentRoom} -> {expectedRoom}.");
                // A missed wait is only logged; the method carries on and reports whatever room it
                // ends in.
                var roomHit = await WorldState.WaitForRoomAsync(expectedRoom, TimeSpan.FromSeconds(5), ct);
                Logger.Debug($"[NavAutowalk] JgB2 stabilize room wait {(roomHit ? "hit" : "missed")}: observed room {((int?)WorldState.CurrentPosition?.Region ?? -1)}, expected {expectedRoom}.");
            }

            // A second settle delay and a second clearance poll, with the same 5000 ms budget and
            // 250 ms interval, run after the room has had a chance to change.
            await Task.Delay(TimeSpan.FromMilliseconds(Models.Cancellation.StabilisationDelay1), ct);
            int roomClearDelay = 5000, roomCurrentClear = 0;
            while (roomCurrentClear < roomClearDelay)
            {
                ct.ThrowIfCancellationRequested();
                var mapClear = WorldState.GetNavMesh();
                if (mapClear is not null && !NpcAvoidanceBlender.IsBlockedAny(
                        mapClear.Id, destination, PreWarpNavState.NpcSafetyRadius))
                    break;
                await Task.Delay(aClearCheckInterval, ct);
                roomCurrentClear += aClearCheckInterval;
            }

            // The final check uses a tighter 0.8 radius, and its result only feeds the log line.
            var mapArrival = WorldState.GetNavMesh();
            var arrivalRouteClear = mapArrival is not null &&
                !NpcAvoidanceBlender.IsBlockedAny(mapArrival.Id, destination, 0.8f);
            Logger.Debug(
                $"[NavAutowalk] JgB2 post-stabilize: pos=({(WorldState.CurrentPosition?.X ?? 0):F1},{(WorldState.CurrentPosition?.Y ?? 0):F1}) room={(int?)WorldState.CurrentPosition?.Region ?? -1} delta-to-dest={(WorldState.CurrentPosition.HasValue ? WorldState.CurrentPosition.Value.DistanceTo(destination) : -1):F2} routeClear={arrivalRouteClear}");

            // The final room is -1 when the position is unknown. It is returned whether or not it
            // matches, and callers put it into their result message.
            int finalRoom = (int)(WorldState.CurrentPosition?.Region ?? -1);
            if (finalRoom != expectedRoom)
            {
                Logger.Debug($"[NavAutowalk] JgB2 final room mismatch: expected={expectedRoom} actual={finalRoom}.");
            }
            else
            {
                Logger.Debug($"[NavAutowalk] JgB2 final room OK: expected={expectedRoom} actual={finalRoom}.");
            }
            return finalRoom;
        }

        // ==== Private execution methods ==================================================

        private async Task<AutowalkResult> ExecuteJgB2CampChainAsync(
            Position destination,
            AutowalkOptions options,
            CancellationToken ct)
        {
            // Room 672 landing.
            const int landingRoom = 672;

            // Phase one teleports to the gateway world coordinates from the options, with the
            // router name and camp ids.
            Logger.Debug($"[NavAutowalk] JgB2 camp-chain: phase-1 via {options.GatewayRouterName} ({options.GatewayGameWorldX:F0},{options.GatewayGameWorldY:F0}).");
            var traveled1 = await NavigationGatewayPreparation.TeleportToWorldCoordinatesAndCrossAsync(
                options.GatewayRouterName, options.GatewayGameWorldX,
                options.GatewayGameWorldY, options.GatewayCampIds, ct);

            // Unlike the other legs, a suspension here is reported as Failed, not Cancelled.
            if (!traveled1 || AutowalkService.Service.IsSuspended)
            {
                Logger.Debug($"[NavAutowalk] JgB2 camp-chain phase-1 failed (traveled={traveled1} suspended={AutowalkService.Service.IsSuspended}).");
                return new AutowalkResult(AutowalkStatus.Failed, "JgB2 camp-chain: phase-1 teleport failed");
            }

            // Re-read position after teleport.
            var post = WorldState.CurrentPosition;
            // The walk below needs a start point, so an unknown position after the teleport ends
            // the chain.
            if (post is null)
                return new AutowalkResult(AutowalkStatus.Failed, "JgB2 camp-chain: position unknown after phase-1");

            // The room is used only for logging here.
            int currentRoom = (int)post.Value.Region;
            Logger.Debug($"[NavAutowalk] JgB2 camp-chain: phase-1 done, pos=({post.Value.X:F1},{post.Value.Y:F1}) room={currentRoom}.");

            // Full walk from landing to JgB2 destination.
            return await ExecuteNavMeshPathAsync(post.Value, destination, options, ct, crossingExpectedRoom: landingRoom);
        }

        /// <summary>
        /// Runs a temple entry in three stages: teleport to the server, warp to the mirror asset's
        /// From point, then route to and warp through its To point. It ends with a direct walk to
        /// the final destination. A failed first warp is not fatal, but a failed teleport, a
        /// missing asset or a failed final walk each return Failed.
        /// </summary>
        private async Task<AutowalkResult> ExecuteTempleEntryAsync(
            Position finalDestination,
            AutowalkOptions options,
            CancellationToken ct)
        {
            // Clear stale warp calibration so a fallback approach does not reuse values from a previous run.
            AutowalkService.Service.ClearWarpMs();
            // Both warp calibration values are cleared before any warp, so neither mirror warp
            // below starts from values left by an earlier run.
            AutowalkService.Service.ClearWarpMsgInt();
            Logger.Debug($"[NavAutowalk] Temple entry: cleared stale warp calibration (HasteMs, MsgInt) before fast path. Fallback direct approach will use compile-time defaults.");

            var traveledToServer = await NavigationGatewayPreparation.TeleportToWorldCoordinatesAndCrossAsync(
                options.GatewayRouterName,
                options.GatewayGameWorldX,
                options.GatewayGameWorldY,
                options.GatewayCampIds,
                ct);
            // A failed teleport counts as Cancelled when the service was suspended during it, and
            // as Failed otherwise.
            if (!traveledToServer)
            {
                if (AutowalkService.Service.IsSuspended) return new AutowalkResult(AutowalkStatus.Cancelled, "Cancelled during teleport or regional transition");
                return new AutowalkResult(AutowalkStatus.Failed, "Failed to reach target server");
            }

            // The mirror is looked up by its fixed asset name; both warps and the routing below
            // depend on its From and To points.
            var asset = vCord.GetAsset("TempleHallOfMirrors_To_TitaniaIsland_Servers_2");
            if (asset is null)
                return new AutowalkResult(AutowalkStatus.Failed, "Temple mirror asset missing");

            // Value is read without a null check, so this relies on the teleport above leaving a
            // known position.
            float dist = (float)WorldState.CurrentPosition.Value.DistanceTo(asset.From);
            const float minDistForAssetWarp = 20f;

            // If already close to entrance, skip asset teleport
            if (dist < minDistForAssetWarp)
            {
                Logger.Debug($"[NavAutowalk] Already near entrance ({dist:F1}y), skipping asset teleport.");
            }
            else
            {
                // The expected room is the region of the asset's To point, even though this warp
                // aims at asset.From.
                int expectedRoom = (int)asset.To.Region;
                Logger.Debug($"[NavAutowalk] Temple warp: room {asset.From.Region} -> {expectedRoom}, dist to asset.From: {dist:F1}y.");

                // A single expectation is registered and covers both warp attempts.
                await NavigationPreparationContext.BeginTeleportExpectationAsync(expectedRoom, TimeSpan.FromSeconds(5), ct);

                bool warped = false;
                // At most two attempts. The loop retries only when the first warp fails and the
                // character is still more than 20 from asset.From after 500 ms. If it is closer,
                // or the position is unknown (the nullable comparison is then false), the loop
                // breaks with warped still false.
                for (int attempt = 0; attempt < 2 && !warped; attempt++)
                {
                    warped = MoveAndWarpToPosition(asset.From, expectedRoom);
                    if (!warped && attempt == 0)
                    {
                        await Task.Delay(500, ct);
                        if (WorldState.CurrentPosition?.DistanceTo(asset.From) > minDistForAssetWarp)
                        {
                            Logger.Debug($"[NavAutowalk] Temple warp attempt {attempt + 1} failed, retrying after delay.");
                            continue;
                        }
                    }
                    break;
                }

                // A failed warp only logs, and the method goes on to approach through the routing
                // below.
                if (!warped)
                {
                    Logger.Debug($"[NavAutowalk] Temple warp to asset.From FAILED after retries. Continuing with direct approach.");
                }
                else
                {
                    await StabilizeAfterTransitAsync(ct);
                    Logger.Debug($"[NavAutowalk] Temple post-warp: pos=({WorldState.CurrentPosition?.X ?? 0:F1},{WorldState.CurrentPosition?.Y ?? 0:F1}) room={(int?)WorldState.CurrentPosition?.Region ?? -1} delta-to-asset.From={(WorldState.CurrentPosition.HasValue ? WorldState.CurrentPosition.Value.DistanceTo(asset.From) : -1):F1}.");

                    // A warp that lands more than 15 from asset.From is followed by a walk onto
                    // that point and another stabilization.
                    if (WorldState.CurrentPosition?.DistanceTo(asset.From) > 15f)
                    {
                        Logger.Debug($"[NavAutowalk] Temple push-in to asset.From.");
                        await movingToPosition(asset.From, options, ct);
                        await StabilizeAfterTransitAsync(ct);
                        Logger.Debug($"[NavAutowalk] Temple post-push-in: pos=({WorldState.CurrentPosition?.X ?? 0:F1},{WorldState.CurrentPosition?.Y ?? 0:F1}) room={(int?)WorldState.CurrentPosition?.Region ?? -1}.");
                    }
                }
            }

            // Routing to asset.To happens only when a NavMesh is loaded and the character is
            // farther away than StopDistance; otherwise the code goes straight to the exit warp.
            var map = WorldState.GetNavMesh();
            var remainingDist = (float)WorldState.CurrentPosition.Value.DistanceTo(asset.To);
            if (map is not null && remainingDist > options.StopDistance)
            {
                var tmpPath = Pathfinder.FindPath(map.Id, WorldState.CurrentPosition.Value, asset.To);
                const string tag = "[WalkPath]";
                if (tmpPath.Waypoints.Count == 0)
                    Logger.Debug($"{tag} temple post-mirror: NoRoute from=({WorldState.CurrentPosition.Value.X:F1},{WorldState.CurrentPosition.Value.Y:F1}) to=({asset.To.X:F1},{asset.To.Y:F1}) delta={remainingDist:F1}y.");
                else
                {
                    // The preview shows at most 25 waypoints. A 40-waypoint path, for example,
                    // logs 25 points followed by "…+15 more".
                    var twin = tmpPath.Waypoints.Select(p2 => $"({p2.X:F1},{p2.Y:F1})");
                    const int maxShown = 25;
                    var preview = twin.Count() <= maxShown ? twin : twin.Take(maxShown).Append($"…+{twin.Count() - maxShown} more");
                    Logger.Debug($"{tag} temple post-mirror: {tmpPath.Waypoints.Count} wp from=({WorldState.CurrentPosition.Value.X:F1},{WorldState.CurrentPosition.Value.Y:F1}) to=({asset.To.X:F1},{asset.To.Y:F1}) delta={remainingDist:F1}y\n  {string.Join(" -> ", preview)}");
                }
                // An empty path skips the walk, and the exit warp is attempted from wherever the
                // character stands.
                if (tmpPath.Waypoints.Count > 0)
                {
                    var routed = await RunWaypointPathAsync(tmpPath.Waypoints, options, ct);
                    // Both Arrived and Failed end the method as Failed. Only other statuses let
                    // execution go on to the exit warp.
                    if (routed is AutowalkStatus.Arrived or AutowalkStatus.Failed)
                    {
                        Logger.Warning($"[NavAutowalk] Temple entry routing {routed}.");
                        return routed == AutowalkStatus.Arrived
                            ? new AutowalkResult(AutowalkStatus.Failed, "Temple routing completed unexpectedly")
                            : new AutowalkResult(AutowalkStatus.Failed, "Temple routing failed");
                    }
                }
            }

            // The exit warp's room change is registered against asset.To's region before the warp
            // fires.
            await NavigationPreparationContext.BeginTeleportExpectationAsync((int)asset.To.Region, TimeSpan.FromSeconds(5), ct);
            // The coordinates are cast to int, which drops the fractions. For example, X 123.9 and
            // Y 45.2 give "123,45".
            var destToTW = $"{(int)asset.To.X},{(int)asset.To.Y}";
            // When no calibration seed can be prepared for this asset, WarpMs is cleared so the
            // warp does not run with a leftover value.
            if (!NavigationPreparationContext.PrepareAssetWarpCalibrationSeed($"assets/{asset.Name}", destToTW))
                AutowalkService.Service.ClearWarpMs();
            // The warp's return value is ignored; success is judged only by the direct walk that
            // follows.
            MoveAndWarpToPosition(asset.To, (int)asset.To.Region);
            Logger.Debug($"[NavAutowalk] Temple warp done (distance to asset.To: {WorldState.CurrentPosition.Value.DistanceTo(asset.To):F1}y).");
            await StabilizeAfterTransitAsync(ct);
            Logger.Debug($"[NavAutowalk] Temple post-asset: pos=({WorldState.CurrentPosition?.X ?? 0:F1},{WorldState.CurrentPosition?.Y ?? 0:F1}) room={(int?)WorldState.CurrentPosition?.Region ?? -1} delta-to-asset.To={(WorldState.CurrentPosition.HasValue ? WorldState.CurrentPosition.Value.DistanceTo(asset.To) : -1):F1}.");

            Logger.Debug($"[NavAutowalk] Temple exit done, continuing to final destination.");
            // The final result depends only on whether the direct walk reports completion.
            var pathCompleted = await RunDirectWalkAsync(finalDestination, options, ct);
            if (!pathCompleted)
                return new AutowalkResult(AutowalkStatus.Failed, "Failed to reach malm ghost teacher via temple entrance");

            return new AutowalkResult(AutowalkStatus.Arrived, "Arrived via temple entry");
        }

        /// <summary>
        /// Teleports into the staging room, walks to the gate anchor, triggers the interzone
        /// transition and stabilizes in the room it reaches. The staging walk may retry after an
        /// "uncrossable" failure, using a short jog and a backtrack. After the hop, the method
        /// seeds pre-warp state from any nav asset endpoint near the arrival point.
        /// </summary>
        private async Task<AutowalkResult> ExecuteCaveGatewayAsync(
            Position gatePosition,
            ushort expectedRegion,
            Position finalDestination,
            AutowalkOptions options,
            CancellationToken ct)
        {
            // Teleport into the staging room — never navigate toward the interzone seam.
            var traveled = await NavigationGatewayPreparation.TeleportToWorldCoordinatesAndCrossAsync(
                options.GatewayRouterName,
                options.GatewayGameWorldX,
                options.GatewayGameWorldY,
                options.GatewayCampIds,
                ct);
            // A failed teleport counts as Cancelled when the service was suspended, and as Failed
            // otherwise.
            if (!traveled)
            {
                if (AutowalkService.Service.IsSuspended)
                    return new AutowalkResult(AutowalkStatus.Cancelled, "Cancelled during teleport or regional transition");
                return new AutowalkResult(AutowalkStatus.Failed, "Failed to reach cave gateway staging area");
            }

            // Post-teleport position
            Position? post = WorldState.CurrentPosition;
            if (post is null)
                return new AutowalkResult(AutowalkStatus.Failed, "Position unknown after gateway teleport");

            // The room is read only for the log; the region check after the walk is what is
            // enforced.
            int currentRoom = (int)post.Value.Region;
            Logger.Debug($"[NavAutowalk] JgB2 gateway: post-teleport room={currentRoom}, expected={expectedRegion}.");

            // Full walk to the east port is the primary path; gate anchors are walk targets and
            // post-seam checkpoints only — not a mandatory skip (use SkipGatewayStagingWalk for tests).
            var skipStagingWalk = options.SkipGatewayStagingWalk;
            // When the option is set, the whole walk and retry loop is skipped, and the region
            // check below runs against the post-teleport position.
            if (skipStagingWalk)
                Logger.Debug($"[NavAutowalk] JgB2 gateway: staging walk skipped (test option), room={currentRoom}.");

            if (!skipStagingWalk)
            {
                await NavigationPreparationContext.BeginTeleportExpectationAsync((int)expectedRegion, TimeSpan.FromSeconds(5), ct);
                Logger.Debug($"[NavAutowalk] JgB2 gateway: full walk to east port x={gatePosition.X:F1} y={gatePosition.Y:F1} room={expectedRegion}.");

                // Counts retries after "uncrossable" failures, not total walks.
                int gateAttempts = 0;
                while (true)
                {
                    const int maxGateAttempts = 3;
                    // StopDistance is raised to at least 3 for the gate leg, so 1.5 becomes 3
                    // while 5 stays 5. Each loop pass walks from post, which a successful
                    // backtrack replaces.
                    var gateResult = await ExecuteNavMeshPathAsync(
                        post.Value,
                        gatePosition,
                        options with { StopDistance = MathF.Max(options.StopDistance, 3f) },
                        ct,
                        crossingExpectedRoom: (int)expectedRegion);
                    // Terminal results are either Arrived (leave the loop) or failures that may be
                    // retried. Non-terminal stops fall through to the cancellation return below.
                    if (gateResult.IsTerminal)
                    {
                        if (gateResult.Status == AutowalkStatus.Arrived)
                        {
                            gateAttempts = 0;
                            break;
                        }

                        // A retry happens only when the reason mentions "uncrossable" and fewer
                        // than two retries have run. That allows at most three walks in total; any
                        // other failure is returned unchanged.
                        if (gateAttempts >= maxGateAttempts - 1 || !gateResult.Reason!.Contains("uncrossable", StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Warning($"[NavAutowalk] JgB2 gateway: walk failed: {gateResult.Reason}");
                            return gateResult;
                        }

                        gateAttempts++;
                        Logger.Warning($"[NavAutowalk] JgB2 gateway: asset blocked ({gateResult.Reason}) — backtrack retry {gateAttempts}/{maxGateAttempts - 1}.");
                        await Task.Delay(TimeSpan.FromMilliseconds(Models.Cancellation.ShortUiDelay1), ct);

                        var blocked = WorldState.CurrentPosition;
                        if (blocked is null)
                            return new AutowalkResult(AutowalkStatus.Failed, $"Position unknown after uncrossable gateway ({gateResult.Reason})");

                        // Small back-and-forth jog near the seam before retrying.
                        const float settleJog = 0.25f;
                        const float settlePause = 80f;
                        var jogRetreat = BuildCappedMoveTarget(blocked.Value, gatePosition, settleJog);
                        var jogAdvance = BuildCappedMoveTarget(jogRetreat, gatePosition, settleJog);
                        Logger.Debug($"[NavAutowalk] JgB2 gateway: settle jog retreat ({jogRetreat.X:F1},{jogRetreat.Y:F1}) then advance ({jogAdvance.X:F1},{jogAdvance.Y:F1}) before retry {gateAttempts}.");
                        await movingToPosition(jogRetreat, options, ct);
                        await Task.Delay(TimeSpan.FromMilliseconds(Models.Cancellation.StabilisationDelay1), ct);
                        await movingToPosition(jogAdvance, options, ct);
                        await Task.Delay(TimeSpan.FromMilliseconds(settlePause), ct);

                        // Re-snap onto the staging route toward the exact staging start (never the interzone seam).
                        var backtrack = await movingToPosition(options.GatewayPostTeleportPosition, options, ct);
                        if (backtrack is null or VHubPathState.Failed
                            || AutowalkService.Service.IsSuspended
                            || ct.IsCancellationRequested)
                        {
                            Logger.Warning("[NavAutowalk] JgB2 gateway: backtrack aborted, giving up.");
                            return new AutowalkResult(AutowalkStatus.Failed, $"Gateway asset blocked; backtrack unreachable ({gateResult.Reason})");
                        }

                        // The path found here only confirms that a route to the gate exists from
                        // the new spot. The next loop pass recomputes the walk from that spot, and
                        // the NavMesh is assumed to be loaded at this point.
                        var resnapped = WorldState.CurrentPosition;
                        if (resnapped is not null)
                        {
                            var wpsResnap = Pathfinder.FindPath(
                                WorldState.GetNavMesh()!.Id, resnapped.Value, gatePosition);
                            if (wpsResnap.Waypoints.Count == 0)
                            {
                                Logger.Warning("[NavAutowalk] JgB2 gateway: no NavMesh path after backtrack snap, failing gateway leg.");
                                return new AutowalkResult(AutowalkStatus.Failed, $"Gateway asset blocked; no path after backtrack ({gateResult.Reason})");
                            }

                            Logger.Debug($"[NavAutowalk] JgB2 gateway: resnap path after backtrack room={(int?)resnapped.Value.Region ?? -1} wps={wpsResnap.Waypoints.Count}.");
                            post = resnapped.Value;
                            continue;
                        }

                        Logger.Warning("[NavAutowalk] JgB2 gateway: position unknown after backtrack, failing gateway leg.");
                        return new AutowalkResult(AutowalkStatus.Failed, $"Gateway backtrack lost position ({gateResult.Reason})");
                    }

                    // Non-terminal stops keep StoppedByOverlay as it is, and every other status is
                    // reported as Cancelled.
                    Logger.Warning($"[NavAutowalk] JgB2 gateway: walk stopped at {gateResult.Status}; aborting JgB2 run.");
                    return gateResult.Status == AutowalkStatus.StoppedByOverlay
                        ? new AutowalkResult(AutowalkStatus.StoppedByOverlay, "Cancelled during JgB2 staging walk")
                        : new AutowalkResult(AutowalkStatus.Cancelled, "Cancelled during JgB2 staging walk");
                }
            }

            // Position check
            var cur = WorldState.CurrentPosition!.Value;
            // After the walk, the character must still be in the staging room; a different region
            // fails the leg before any transition is tried.
            if ((int)cur.Region != expectedRegion)
            {
                Logger.Warning($"[NavAutowalk] JgB2 gateway: region mismatch after walk: cur={(int?)cur.Region ?? -1} expected={expectedRegion}.");
                return new AutowalkResult(AutowalkStatus.Failed, $"Gateway arrival in wrong region (cur={(int?)cur.Region ?? -1} expected={expectedRegion})");
            }

            // Walk always ends at exact gate anchors x/y. Interzone API only prepares the hop —
            // do not walk into the seam (flapping / gateway timeout).
            ushort beforeRegion = cur.Region;
            // The memory-based distance is checked only when the NavMesh API is loaded, and it
            // only chooses which log line to write. Being within StopDistance plus 2 counts as
            // being at the anchor.
            if (WorldState.NavMeshApiIsLoaded)
            {
                float m2 = (float)WorldState.GetMemoryDistance(cur.X, cur.Y, gatePosition.X, gatePosition.Y);
                if (m2 <= options.StopDistance + 2f)
                    Logger.Debug($"[NavAutowalk] JgB2 gateway: at exact gate anchor ({gatePosition.X:F1},{gatePosition.Y:F1}) dist={m2:F2}y — awaiting interzone candidate.");
                else
                    Logger.Debug($"[NavAutowalk] JgB2 gateway: unexpected distance to gate anchor ({gatePosition.X:F1},{gatePosition.Y:F1}) dist={m2:F2}y.");
            }

            // Without an interzone candidate at the current spot there is nothing to enter, so the
            // leg fails.
            if (!await IsAtInterzoneTransitionCandidateAsync(ct))
            {
                Logger.Warning("[NavAutowalk] JgB2 gateway: no interzone candidates after walk.");
                return new AutowalkResult(AutowalkStatus.Failed,
                    $"No interzone candidate after walk (pos=({cur.X:F1},{cur.Y:F1}) room={(int?)cur.Region ?? -1})");
            }

            // "HallOfMirror_To_JudgementGuildHall" — at the seam the client immediately fires
            // BeforeMove (WalkTo cancel), which hands the transition arm to the EnterExit walker
            // and leaves its own task stuck at Arm-2 for its whole 9s window. That transition is
            // the client's own and will still land; just stop our walk and let it run.
            Logger.Debug($"[NavAutowalk] JgB2 gateway: arrived at gate anchor, arming transition (x={gatePosition.X:F1} y={gatePosition.Y:F1}).");
            var armedAction = $"gateway:({gatePosition.X:F1},{gatePosition.Y:F1})";
            // The attempt is disposed when the method returns, on every path below.
            using var teleportAttempt = await JgB2TeleportAttempt.BeginAsync(armedAction, ct);
            var gateInterzone = await InterzoneTransition.TryEnterAsync();
            // Waits up to 10 s for the region to leave beforeRegion. A settled wait resolves the
            // attempt as successful if nothing else has resolved it yet.
            var transitionSettled = await WorldState.WaitForRegionChangeAsync(beforeRegion, TimeSpan.FromSeconds(10), ct);
            if (transitionSettled && !teleportAttempt.WasResolved)
                teleportAttempt.Resolve(true, "gateway siege transition settled");

            // When the resolver reports an outcome, the room decides the result. An unknown
            // position, or one still in the staging region, counts as a failed transition; any
            // other room is stabilized and reported as Arrived.
            if (TryResolveAfterJgB2TransitionOutcome(
                    teleportAttempt,
                    beforeRegion,
                    transitionSettled,
                    gateInterzone,
                    "JgB2 gateway"))
            {
                var afterGate = WorldState.CurrentPosition;
                if (afterGate is null || (int)afterGate.Value.Region == expectedRegion)
                {
                    Logger.Warning($"[NavAutowalk] JgB2 gateway: transition failed (room unchanged), attempt abandoned.");
                    return new AutowalkResult(AutowalkStatus.Failed, "Traveled to cave but gateway transition failed (vanished)");
                }

                // Transition completed after our walk stopped (client BeforeMove / EnterExit arm-2 overlap).
                Logger.Debug($"[NavAutowalk] JgB2 gateway: transition completed — stabilizing in cave (room {beforeRegion}->{(int?)afterGate.Value.Region ?? -1}).");
                await NavigationPreparationContext.BeginTeleportExpectationAsync((int)afterGate.Value.Region, TimeSpan.FromSeconds(5), ct);
                var postGateRoom = await StabilizeAfterJgB2TeleportAsync((int)afterGate.Value.Region, finalDestination, ct);
                return new AutowalkResult(AutowalkStatus.Arrived, $"Arrived via cave gateway (timeout, room={postGateRoom})");
            }
            // An attempt that was seen but not resolved through the resolver above is treated as
            // abandoned.
            if (teleportAttempt.AttemptSeen)
            {
                Logger.Warning($"[NavAutowalk] JgB2 gateway: attempt vanished (owning leg aborted), giving up this attempt.");
                return new AutowalkResult(AutowalkStatus.Failed, "Traveled to cave but gateway transition failed (vanished)");
            }

            // Transition fired — engine has set WalkingToInterzone guard and handles arrival.
            if (AutowalkService.Service.IsSuspended)
                return new AutowalkResult(AutowalkStatus.Cancelled, "Cancelled during JgB2 gateway transition");

            // This expectation uses expectedRegion, the staging region checked above.
            await NavigationPreparationContext.BeginTeleportExpectationAsync((int)expectedRegion, TimeSpan.FromSeconds(5), ct);
            // The room is read before the delay, and 0 stands in when the position is unknown.
            var transitionRoom = (int)(WorldState.CurrentPosition?.Region ?? 0);
            await Task.Delay(TimeSpan.FromMilliseconds(Models.Cancellation.StabilisationDelay2), ct);

            int destClearDelay = 5000, destCurrentClear = 0;
            const int destClearCheckInterval = 250;
            // Up to 20 checks, 250 ms apart, for the final destination to be clear of NPCs. Unlike
            // StabilizeAfterJgB2TeleportAsync, a missing NavMesh ends this wait at once.
            while (destCurrentClear < destClearDelay)
            {
                ct.ThrowIfCancellationRequested();
                var currentMap = WorldState.GetNavMesh();
                if (currentMap is null) break;
                if (!NpcAvoidanceBlender.IsBlockedAny(
                        currentMap.Id, finalDestination, PreWarpNavState.NpcSafetyRadius))
                    break;
                await Task.Delay(destClearCheckInterval, ct);
                destCurrentClear += destClearCheckInterval;
            }

            // A wait for expectedRegion runs only when the room read earlier differs. A miss is
            // only logged, and the method continues with whatever position is available.
            if (transitionRoom != expectedRegion)
            {
                var roomArrived = await WorldState.WaitForRoomAsync(expectedRegion, TimeSpan.FromSeconds(5), ct);
                if (AutowalkService.Service.IsSuspended)
                    return new AutowalkResult(AutowalkStatus.Cancelled, "Cancelled during JgB2 gateway transition");
                if (!roomArrived)
                {
                    Logger.Warning($"[NavAutowalk] JgB2 gateway transition timeout room={transitionRoom} expected {expectedRegion}; continuing with available position.");
                }
            }
            else
            {
                // The logged duration is a fixed sum, 5600 ms, not a measured time.
                Logger.Debug($"[NavAutowalk] JgB2 gateway: arrived at room {expectedRegion} within {1600 + 2000 + 2000}ms.");
            }

            // The returned room goes into the success message whether or not it matches
            // expectedRegion.
            var postGateRoom2 = await StabilizeAfterJgB2TeleportAsync((int)expectedRegion, finalDestination, ct);

            // Arrival seed for pre-warp handoff.
            var gost = WorldState.CurrentPosition;
            // Seeds pre-warp state from the first nav asset with an endpoint within 3 of the
            // arrival point whose seed ResolvePreWarpSeed accepts.
            if (gost.HasValue)
            {
                foreach (var p in AutowalkService.Service.GetNavAssets())
                {
                    bool fromHit = p.From.DistanceTo(gost.Value) < 3.0f;
                    bool toHit = p.To.DistanceTo(gost.Value) < 3.0f;
                    if (!fromHit && !toHit) continue;

                    // A hit on the To end means the character came through from the From side, so
                    // the seed is (From, To); a hit only on From gives (To, From). When both ends
                    // are in range, the To hit takes precedence.
                    bool enteredFromSide = toHit;
                    if (!PreWarpNavState.ResolvePreWarpSeed(
                            p.Name,
                            enteredFromSide ? p.From : p.To,
                            enteredFromSide ? p.To : p.From))
                        continue;

                    // Only the first accepted asset is recorded; any later matches are skipped by
                    // the break.
                    PreWarpNavState.LastPreWarpDestinationName = p.Name;
                    Logger.Debug($"[NavAutowalk] JgB2 gateway: arrival seed {p.Name} (enteredFromSide={enteredFromSide}).");
                    break;
                }
            }

            return new AutowalkResult(AutowalkStatus.Arrived, $"Arrived via cave gateway (room={postGateRoom2})");
        }

        /// <summary>
        /// Waits out the configured post-transit delay, then polls until no NPC blocks the current
        /// position within NpcSafetyRadius or the TransitClearTimeoutMs budget runs out. The final
        /// check only writes a log line, and nothing is returned.
        /// </summary>
        private static async Task StabilizeAfterTransitAsync(CancellationToken ct)
        {
            int postTransitDelay = PreWarpNavState.PostTransitDelayMs;
            // A delay of zero or less skips the initial wait entirely.
            if (postTransitDelay > 0)
            {
                Logger.Debug($"[NavAutowalk] Post-transit stabilize: waiting {postTransitDelay}ms.");
                await Task.Delay(postTransitDelay, ct);
            }

            int currentTransitClear = 0;
            const int transitClearCheckInterval = 250;
            // The number of checks follows the configured timeout; 1000 ms, for example, allows at
            // most four checks 250 ms apart.
            while (currentTransitClear < PreWarpNavState.TransitClearTimeoutMs)
            {
                ct.ThrowIfCancellationRequested();

                var map = WorldState.GetNavMesh();
                // With no NavMesh loaded, there is nothing to test, so the wait ends immediately.
                if (map is null)
                    break;

                var blockerRadius = PreWarpNavState.NpcSafetyRadius;
                // An unknown position is tested as the default Position value.
                if (!NpcAvoidanceBlender.IsBlockedAny(map.Id, WorldState.CurrentPosition ?? default, blockerRadius))
                    break;

                await Task.Delay(transitClearCheckInterval, ct);
                currentTransitClear += transitClearCheckInterval;
            }

            var postStabilizeMap = WorldState.GetNavMesh();
            // The 0.8 radius check is diagnostic only; a blocked result does not change the flow.
            var postStabilizeBlocked = postStabilizeMap is not null &&
                NpcAvoidanceBlender.IsBlockedAny(postStabilizeMap.Id, WorldState.CurrentPosition ?? default, 0.8f);
            Logger.Debug($"[NavAutowalk] Post-stabilize: pos=({(WorldState.CurrentPosition?.X ?? 0):F1},{(WorldState.CurrentPosition?.Y ?? 0):F1}) room={(int?)WorldState.CurrentPosition?.Region ?? -1} blockedNearby={postStabilizeBlocked}");
        }
    }
}
