/*
 * Plans travel routes between two game positions as a list of walking and teleport segments.
 * FindRoute enters PlanRoute, which tries a direct navmesh walk first and otherwise asks the town
 * graph for a chain of teleport edges. Each teleport edge becomes an approach walk plus a travel
 * hop, and failing teleports are excluded before trying again. The Alternative heuristic wraps
 * this in FindAlternativeRoute, which compares candidates against a baseline route and also makes
 * FindWalkingSegment look for detours. Two public methods edit one walk segment of an existing
 * route, either through a requested position or around one step, and splice the result back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Navigation;
using vBot.Core.Navigation.Autowalk;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.NavGraph;
using Region = vBot.Core.Objects.Region;

namespace vBot.Map.RoutePlanning
{
    /// <summary>
    /// Holds no per-route state besides the shared pathfinder, so each public call plans from
    /// scratch against NavGraphAStarPathfinder.DefaultGraph and the teleport/town graphs fetched at
    /// call time.
    /// </summary>
    internal sealed class RoutePlanner
    {
        private const int NodeLimit = 1500000;

        /// <summary>
        /// Single A* instance reused by every walk, detour and bypass search this planner makes.
        /// </summary>
        private readonly NavGraphAStarPathfinder pathfinder = new NavGraphAStarPathfinder();

        /// <summary>
        /// Passes isStart = true so that an Alternative request is routed once through
        /// FindAlternativeRoute; the nested calls made from there pass false.
        /// </summary>
        public RouteResult FindRoute(Position start, Position destination, RouteOptions options, CancellationToken ct)
        {
            return PlanRoute(start, destination, options, ct, null, true);
        }

        /// <summary>
        /// Returns a RouteResult instead of throwing: cancellation and any other exception are
        /// caught at the bottom and turned into failures, and other exceptions are also logged. The
        /// excludedNodes argument adds teleport ids that no attempt may use. isStart only controls
        /// whether the Alternative branch is taken, which stops FindAlternativeRoute from recursing
        /// into itself.
        /// </summary>
        private RouteResult PlanRoute(Position start, Position destination, RouteOptions options, CancellationToken ct,
                                      HashSet<uint> excludedNodes, bool isStart)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                // Only the outermost call branches here. Nested calls keep options.Heuristic as
                // Alternative, so their walking legs still try detours in FindWalkingSegment.
                if (options.Heuristic == RouteKind.Alternative && isStart)
                {
                    return FindAlternativeRoute(start, destination, options, ct);
                }
                if (NavGraphAStarPathfinder.DefaultGraph == null)
                {
                    return RouteResult.Failure(Localizer.chb(19378));
                }
                // All three graphs must exist before any teleport planning. They are fetched
                // before the direct-walk attempt, so a missing graph fails even a route that could
                // have been walked.
                TeleportGraph teleGraph = TeleportGraphService.GetOrBuild();
                TownGraph townGraph = Holder164.exj();
                TownIndex townIndex = Holder165.exl();
                if (teleGraph == null || townGraph == null || townIndex == null)
                {
                    return RouteResult.Failure(Localizer.chb(19282));
                }
                List<RouteSegment> segments = new List<RouteSegment>();
                // When the regions do not require a teleport, a single navmesh walk is tried
                // first. If that walk fails, planning falls through to the teleport search instead
                // of failing.
                bool needsTeleport = TravelZones.RequiresTeleport(start.Region.Id, destination.Region.Id);
                if (!needsTeleport)
                {
                    WalkSegment directWalk = FindWalkingSegment(start, destination, options, ct);
                    if (directWalk != null)
                    {
                        segments.Add(directWalk);
                        return RouteResult.Success(new Route(start, destination, CopyOptions(options), segments, false));
                    }
                }
                // Both ends must map to a town index, either directly or through the travel-zone
                // fallback in TryGetTownIndex. Otherwise the town graph cannot be queried.
                if (!TryGetTownIndex(townIndex, start, out int fromIndex) ||
                    !TryGetTownIndex(townIndex, destination, out int toIndex))
                {
                    return RouteResult.Failure(Localizer.chb(19206));
                }
                // With AllowDiagonal set, teleport nodes chosen by CollectExcludedTeleportNodes
                // start out excluded. Caller-supplied exclusions are merged into the same set,
                // which later grows as failing teleports are added.
                HashSet<uint> excluded = options.AllowDiagonal
                                             ? CollectExcludedTeleportNodes(teleGraph)
                                             : new HashSet<uint>();
                if (excludedNodes != null)
                {
                    excluded.UnionWith(excludedNodes);
                }
                Player player = Game.Player;
                // The player level, truncated to a byte, is passed to the town graph search. It is
                // 0 when no player object exists.
                byte playerMask = (byte)(player == null ? 0 : player.Level);
                string teleportError = null;
                // At most 8 attempts. Each failed attempt excludes one more teleport owner and
                // asks for a new town path, so a chain of broken teleports cannot loop forever.
                for (int attempt = 0; attempt < 8; attempt++)
                {
                    ct.ThrowIfCancellationRequested();
                    List<TownGraph.TownEdge> path = townGraph.FindRouteEdgesWithDistances(fromIndex, toIndex, start, destination,
                                                                  teleGraph, playerMask, excluded);
                    if (path == null || path.Count == 0)
                    {
                        // An empty path after an earlier failure reports that failure, because it
                        // explains why the remaining graph had no route. Otherwise the message
                        // gets optional hints depending on AllowDiagonal and whether walking was
                        // possible.
                        if (!string.IsNullOrEmpty(teleportError))
                        {
                            return RouteResult.Failure(teleportError + Localizer.chb(18665));
                        }
                        string seafareHint = options.AllowDiagonal ? Localizer.chb(18590) : string.Empty;
                        string walkHint = needsTeleport ? string.Empty : Localizer.chb(18616);
                        return RouteResult.Failure(string.Concat(Localizer.chb(18434), seafareHint, Localizer.chb(18468),
                                                           walkHint));
                    }
                    // Segments from a failed attempt are discarded, and every attempt rebuilds
                    // from the start position.
                    segments.Clear();
                    Position exitPosition = start;
                    uint failedNode = 0u;
                    foreach (TownGraph.TownEdge edge in path)
                    {
                        ct.ThrowIfCancellationRequested();
                        // Edges lacking either teleport id add no segment. The next approach walk
                        // simply starts from the last exit position.
                        if (edge.OwnerTeleportId == 0u || edge.TargetTeleportId == 0u)
                        {
                            continue;
                        }
                        // TryReachTeleport picks the first building of the owner teleport that can
                        // be walked to from exitPosition. When none can, this edge's owner becomes
                        // the node to exclude.
                        if (!TryReachTeleport(exitPosition, edge, teleGraph, options, ct, out WalkSegment approach,
                                              out TeleportGraph.Building building, out string error))
                        {
                            teleportError = error;
                            failedNode = edge.OwnerTeleportId;
                            break;
                        }
                        Position landing = teleGraph.GetLandingPosition(edge.TargetTeleportId);
                        // A landing in region 0 is treated as an unresolved target teleport, and
                        // the owner node is marked failed.
                        if (landing.Region.Id == 0)
                        {
                            teleportError =
                                $"{Localizer.chb(18888)}{edge.TargetTeleportId}{Localizer.chb(18470)}";
                            failedNode = edge.OwnerTeleportId;
                            break;
                        }
                        string landingName = GetLandingName(teleGraph, edge.OwnerTeleportId, building);
                        if (string.IsNullOrEmpty(landingName))
                        {
                            teleportError =
                                $"{Localizer.chb(18888)}{edge.OwnerTeleportId}{Localizer.chb(18882)}";
                            failedNode = edge.OwnerTeleportId;
                            break;
                        }
                        // Each teleport edge adds two segments in order: the walk to the building,
                        // then the hop from the building position to the landing. The flag passed
                        // last is the inverse of IsFerryOrFlyship.
                        segments.Add(approach);
                        segments.Add(new TravelSegment(TeleportGraph.GetBuildingPosition(building), landing, landingName, edge.OwnerTeleportId,
                                                   edge.TargetTeleportId, !edge.IsFerryOrFlyship));
                        // The next leg starts where this teleport lands, which chains the walks
                        // between hops.
                        exitPosition = landing;
                    }
                    if (failedNode != 0u)
                    {
                        // HashSet.Add returns false when the node was already excluded. Retrying
                        // would then produce the same path, so the attempt loop gives up with the
                        // recorded error.
                        if (excluded.Add(failedNode))
                        {
                            continue;
                        }
                        return RouteResult.Failure(teleportError ?? Localizer.chb(18919));
                    }
                    ct.ThrowIfCancellationRequested();
                    // The last leg walks from the final landing, or from start when no teleport
                    // edge was used, to the destination.
                    WalkSegment finalWalk = FindWalkingSegment(exitPosition, destination, options, ct);
                    if (finalWalk == null)
                    {
                        // When the final walk fails, the owner of the last real teleport edge is
                        // excluded, so the next attempt must land somewhere else. If there is no
                        // such edge, or it is already excluded, planning fails.
                        TownGraph.TownEdge lastTeleport = path.LastOrDefault(
                            candidate => candidate.OwnerTeleportId != 0u && candidate.TargetTeleportId != 0u);
                        teleportError = Localizer.chb(18841);
                        if (lastTeleport != null && excluded.Add(lastTeleport.OwnerTeleportId))
                        {
                            continue;
                        }
                        return RouteResult.Failure(teleportError);
                    }
                    segments.Add(finalWalk);
                    Route route = new Route(start, destination, CopyOptions(options), segments, false);
                    // Reached only when the final walk exists, so the list holds at least that
                    // segment. The empty check is a last guard.
                    return route.Segments.Count > 0
                               ? RouteResult.Success(route)
                               : RouteResult.Failure(Localizer.chb(18768));
                }
                // Reached when all 8 attempts kept excluding new nodes without finding a usable
                // path.
                return RouteResult.Failure(teleportError ?? Localizer.chb(18715));
            }
            catch (OperationCanceledException)
            {
                return RouteResult.Failure(Localizer.chb(18736));
            }
            catch (Exception ex)
            {
                Log.Error(Localizer.chb(18134) + ExceptionFormatter.Format(ex));
                return RouteResult.Failure(ExceptionFormatter.Format(ex));
            }
        }

        /// <summary>
        /// Plans a baseline route with the default heuristic, then looks for a different route
        /// whose TotalDistance lies in the window (base × Constants.chk(3), base ×
        /// Constants.chk(4)]. If the plain Alternative plan does not qualify, each teleport of the
        /// baseline is excluded in turn, then all of them together. The result always succeeds when
        /// the baseline did: its final flag is true only for a qualifying alternative, and
        /// otherwise the baseline is returned with false.
        /// </summary>
        private RouteResult FindAlternativeRoute(Position start, Position destination, RouteOptions options,
                                                 CancellationToken ct)
        {
            RouteOptions baseOptions = new RouteOptions();
            baseOptions.Heuristic = default(RouteKind);
            baseOptions.AllowDiagonal = options.AllowDiagonal;
            // isStart = false keeps this nested call from re-entering FindAlternativeRoute. Its
            // default heuristic also means no detours are tried in its walks.
            RouteResult baseResult = PlanRoute(start, destination, baseOptions, ct, null, false);
            if (!baseResult.Succeeded || baseResult.Path == null)
            {
                return baseResult;
            }
            Route baseRoute = baseResult.Path;
            double minLength = baseRoute.TotalDistance * Constants.chk(3);
            double maxLength = baseRoute.TotalDistance * Constants.chk(4);
            Route alternative = ValidateRouteResult(PlanRoute(start, destination, options, ct, null, false));
            if (alternative == null)
            {
                // The baseline's travel segments' Cost values, de-duplicated, are used as the
                // teleport ids to exclude. Excluding one at a time is tried before excluding all
                // of them.
                List<uint> teleportNodes = baseRoute.TravelSegments.Select(segment => segment.Cost).Distinct().ToList();
                foreach (uint node in teleportNodes)
                {
                    ct.ThrowIfCancellationRequested();
                    HashSet<uint> excluded = new HashSet<uint>();
                    excluded.Add(node);
                    alternative = ValidateRouteResult(PlanRoute(start, destination, options, ct, excluded, false));
                    if (alternative != null)
                    {
                        break;
                    }
                }
                // Excluding every baseline teleport at once is only a new case when there is more
                // than one. With a single id, the loop above already tried it.
                if (alternative == null && teleportNodes.Count > 1)
                {
                    ct.ThrowIfCancellationRequested();
                    alternative = ValidateRouteResult(PlanRoute(start, destination, options, ct,
                                                                new HashSet<uint>(teleportNodes), false));
                }
            }
            if (alternative != null)
            {
                return RouteResult.Success(new Route(alternative.Start, alternative.Destination, CopyOptions(options),
                                                   alternative.Segments, true));
            }
            return RouteResult.Success(new Route(baseRoute.Start, baseRoute.Destination, CopyOptions(options),
                                               baseRoute.Segments, false));

            // Local function capturing minLength, maxLength and baseRoute. It returns null for a
            // failed plan, a length outside the window (equal to the minimum counts as too short,
            // equal to the maximum is allowed), or a route IsAlternativeRoute rejects.
            Route ValidateRouteResult(RouteResult candidate)
            {
                if (!candidate.Succeeded || candidate.Path == null)
                {
                    return null;
                }
                Route route = candidate.Path;
                if (route.TotalDistance <= minLength)
                {
                    return null;
                }
                if (route.TotalDistance > maxLength)
                {
                    return null;
                }
                if (!IsAlternativeRoute(baseRoute, route))
                {
                    return null;
                }
                return route;
            }
        }

        /// <summary>
        /// A candidate counts as different when its ordered (Cost, Steps) pairs of travel segments
        /// differ from the baseline's. With identical travel legs it counts only if it has walk
        /// legs of at least 100 distance units and every one of them has IsDirect set.
        /// FindWalkingSegment sets IsDirect exactly when a detour replaced the walk, so such a
        /// route walks differently along the same teleports. Same teleports and no long walks means
        /// not an alternative.
        /// </summary>
        private static bool IsAlternativeRoute(Route baseRoute, Route candidate)
        {
            IEnumerable<(uint, uint)> baseKeys =
                baseRoute.TravelSegments.Select(segment => (segment.Cost, segment.Steps));
            IEnumerable<(uint, uint)> candidateKeys =
                candidate.TravelSegments.Select(segment => (segment.Cost, segment.Steps));
            if (!baseKeys.SequenceEqual(candidateKeys))
            {
                return true;
            }
            List<WalkSegment> longWalks = candidate.WalkSegments.Where(walk => walk.Distance >= 100d).ToList();
            if (longWalks.Count > 0)
            {
                return longWalks.All(walk => walk.IsDirect);
            }
            return false;
        }

        /// <summary>
        /// Reroutes one walk segment so that it passes through requestedPosition in place of step
        /// requestedStepIndex. It walks from the previous step to the projected position and from
        /// there to the next step, then splices the result into a copy of the route. The index must
        /// be interior (1 to Count − 2) so that both neighbouring steps exist.
        /// </summary>
        public RouteResult FindRouteToRequestedPosition(Route desired, WalkSegment requestedTransport,
                                                        int requestedStepIndex, Position requestedPosition,
                                                        CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                // Contains uses the segments' normal equality, while the replacement further down
                // matches by reference. The segment passed in should therefore be the very
                // instance held by the route.
                if (desired == null || requestedTransport == null ||
                    !desired.Segments.Contains<RouteSegment>(requestedTransport))
                {
                    return RouteResult.Failure(Localizer.chb(17076));
                }
                IReadOnlyList<Position> steps = requestedTransport.Positions;
                if (requestedStepIndex <= 0 || requestedStepIndex >= steps.Count - 1)
                {
                    return RouteResult.Failure(Localizer.chb(16909));
                }
                INavGraph navGraph = NavGraphAStarPathfinder.DefaultGraph;
                if (navGraph == null)
                {
                    return RouteResult.Failure(Localizer.chb(17358));
                }
                // The requested point must have a navgraph node within Constants.chj(43)
                // horizontally. netPosition, the node's own position, is what the new walks
                // target.
                if (!TryProjectToNavGraph(navGraph, requestedPosition, Constants.chj(43), out int targetNode,
                                          out Position netPosition, out _))
                {
                    return RouteResult.Failure(Localizer.chb(17390));
                }
                Position laneBefore = steps[requestedStepIndex - 1];
                Position laneAfter = steps[requestedStepIndex + 1];
                int lane = navGraph.GetNodeComponent(targetNode);
                // When the node belongs to a connected component (lane ≥ 0), both neighbouring
                // steps must snap to nodes in that same component. Otherwise the point cannot be
                // reached along this stretch. A negative component skips this check.
                if (lane >= 0)
                {
                    if (!TryProjectToNavGraph(navGraph, laneBefore, Constants.chj(44), out int nodeBefore, out _, out _) ||
                        !TryProjectToNavGraph(navGraph, laneAfter, Constants.chj(44), out int nodeAfter, out _, out _) ||
                        navGraph.GetNodeComponent(nodeBefore) != lane || navGraph.GetNodeComponent(nodeAfter) != lane)
                    {
                        return RouteResult.Failure(Localizer.chb(17342));
                    }
                }
                // Fresh options with the default heuristic, so these two short walks never take
                // detours. Only AllowDiagonal is carried over from the route.
                RouteOptions walkOptions = new RouteOptions();
                walkOptions.Heuristic = default(RouteKind);
                walkOptions.AllowDiagonal = desired.Options.AllowDiagonal;
                WalkSegment before = FindWalkingSegment(laneBefore, netPosition, walkOptions, ct);
                WalkSegment after = FindWalkingSegment(netPosition, laneAfter, walkOptions, ct);
                bool joined = false;
                if (before != null && after != null)
                {
                    IReadOnlyList<Position> beforeSteps = before.Positions;
                    // The two halves count as joined only if before ends within Constants.chk(5)
                    // of netPosition and after begins within Constants.chk(6) of it. This ensures
                    // the spliced path actually passes the requested point.
                    if (!(beforeSteps[beforeSteps.Count - 1].DistanceTo(netPosition) > Constants.chk(5)))
                    {
                        joined = !(after.Positions[0].DistanceTo(netPosition) > Constants.chk(6));
                    }
                }
                if (!joined)
                {
                    return RouteResult.Failure(Localizer.chb(17275));
                }
                // Worked splice with steps S0..S5 and index 2: S0 and S1 are kept, then before's
                // points minus its first, then after's points minus its first, then S4 and S5. The
                // walk to S3 replaces both S2 and S3. The Skip(1) calls drop points that duplicate
                // S1 and the joint at netPosition.
                List<Position> path = new List<Position>();
                for (int i = 0; i < requestedStepIndex; i++)
                {
                    path.Add(steps[i]);
                }
                path.AddRange(before.Positions.Skip(1));
                path.AddRange(after.Positions.Skip(1));
                for (int i = requestedStepIndex + 2; i < steps.Count; i++)
                {
                    path.Add(steps[i]);
                }
                RemoveClosePoints(path);
                if (path.Count < 2)
                {
                    return RouteResult.Failure(Localizer.chb(17203));
                }
                // The replacement keeps the original segment's IsDirect flag, and its length is
                // remeasured from the spliced points.
                WalkSegment replacement = new WalkSegment(path, MeasurePath(path), requestedTransport.IsDirect);
                // Only the matching segment instance is swapped. All other segments, start,
                // destination and AllowPartial carry over into a new Route, so the input route is
                // not modified.
                List<RouteSegment> replaced = desired.Segments
                                              .Select(segment => ReferenceEquals(segment, requestedTransport)
                                                                     ? replacement
                                                                     : segment)
                                              .ToList();
                return RouteResult.Success(new Route(desired.Start, desired.Destination, CopyOptions(desired.Options),
                                                   replaced, desired.AllowPartial));
            }
            catch (OperationCanceledException)
            {
                return RouteResult.Failure(Localizer.chb(16625));
            }
            catch (Exception ex)
            {
                Log.Error(Localizer.chb(16529) + ExceptionFormatter.Format(ex));
                return RouteResult.Failure(ExceptionFormatter.Format(ex));
            }
        }

        /// <summary>
        /// Removes step requestedStepIndex from one walk segment by linking the previous step to
        /// the next step. If the three steps are already nearly collinear, the link is a straight
        /// line. Otherwise it is an A* path that avoids the step's navgraph node. The index must be
        /// interior, and the splice works like FindRouteToRequestedPosition.
        /// </summary>
        public RouteResult FindRouteAroundTarget(Route desired, WalkSegment requestedTransport, int requestedStepIndex,
                                                 CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                if (desired == null || requestedTransport == null ||
                    !desired.Segments.Contains<RouteSegment>(requestedTransport))
                {
                    return RouteResult.Failure(Localizer.chb(16729));
                }
                IReadOnlyList<Position> steps = requestedTransport.Positions;
                if (requestedStepIndex <= 0 || requestedStepIndex >= steps.Count - 1)
                {
                    return RouteResult.Failure(Localizer.chb(16644));
                }
                Position laneBefore = steps[requestedStepIndex - 1];
                Position target = steps[requestedStepIndex];
                Position laneAfter = steps[requestedStepIndex + 1];
                List<Position> bypass = new List<Position>();
                // Worked straight case: with steps S0..S5 and index 2, bypass is [S1, S3]. After
                // Skip(1) and the tail from index 4, the path is S0, S1, S3, S4, S5, so S2 is
                // simply dropped.
                if (IsNearStraightLine(laneBefore, target, laneAfter))
                {
                    bypass.Add(laneBefore);
                    bypass.Add(laneAfter);
                }
                else
                {
                    INavGraph navGraph = NavGraphAStarPathfinder.DefaultGraph;
                    if (navGraph == null)
                    {
                        return RouteResult.Failure(Localizer.chb(24261));
                    }
                    // The skipped step must snap to a node within Constants.chj(29). That node is
                    // the one A* is told to avoid.
                    if (!TryProjectToNavGraph(navGraph, target, Constants.chj(29), out int targetNode, out _, out _))
                    {
                        return RouteResult.Failure(Localizer.chb(24293));
                    }
                    HashSet<int> avoided = new HashSet<int>();
                    avoided.Add(targetNode);
                    NavGraphAStarPathfinder.PathResult walk = pathfinder.FindPath(ToNavMeshTransform(laneBefore),
                                                                            ToNavMeshTransform(laneAfter),
                                                                            Constants.chj(45), avoided, ct);
                    if (!walk.Success || walk.Path == null || walk.Path.Count < 2)
                    {
                        return RouteResult.Failure(Localizer.chb(24238));
                    }
                    // The pathfinder may still produce transforms that snap back onto the avoided
                    // node. The bypass is rejected in that case because it would still pass the
                    // same spot.
                    if (CollectPathNodes(walk.Path).Contains(targetNode))
                    {
                        return RouteResult.Failure(Localizer.chb(24173));
                    }
                    // The bypass begins near S[index−1], so the later Skip(1) drops its first
                    // point to avoid repeating that step.
                    bypass.AddRange(walk.Path.Select(ToPosition));
                    RemoveClosePoints(bypass);
                }
                List<Position> path = new List<Position>();
                for (int i = 0; i < requestedStepIndex; i++)
                {
                    path.Add(steps[i]);
                }
                path.AddRange(bypass.Skip(1));
                for (int i = requestedStepIndex + 2; i < steps.Count; i++)
                {
                    path.Add(steps[i]);
                }
                RemoveClosePoints(path);
                if (path.Count < 2)
                {
                    return RouteResult.Failure(Localizer.chb(24099));
                }
                WalkSegment replacement = new WalkSegment(path, MeasurePath(path), requestedTransport.IsDirect);
                List<RouteSegment> replaced = desired.Segments
                                              .Select(segment => ReferenceEquals(segment, requestedTransport)
                                                                     ? replacement
                                                                     : segment)
                                              .ToList();
                return RouteResult.Success(new Route(desired.Start, desired.Destination, CopyOptions(desired.Options),
                                                   replaced, desired.AllowPartial));
            }
            catch (OperationCanceledException)
            {
                return RouteResult.Failure(Localizer.chb(24551));
            }
            catch (Exception ex)
            {
                Log.Error(Localizer.chb(24448) + ExceptionFormatter.Format(ex));
                return RouteResult.Failure(ExceptionFormatter.Format(ex));
            }
        }

        /// <summary>
        /// Returns true when point lies within Constants.chk(10) of the segment previous→next in
        /// the X/Y plane. The projection parameter t is clamped between Constants.chk(9) and
        /// Constants.chk(6). Segments no longer than Constants.chk(7) or longer than
        /// Constants.chk(8) always return false, and the lower bound also keeps the division by
        /// length² away from zero.
        /// </summary>
        private static bool IsNearStraightLine(Position previous, Position point, Position next)
        {
            double length = previous.DistanceTo(next);
            if (length <= Constants.chk(7) || length > Constants.chk(8))
            {
                return false;
            }
            float deltaX = next.X - previous.X;
            float deltaY = next.Y - previous.Y;
            double t = ((point.X - previous.X) * deltaX +
                        (point.Y - previous.Y) * deltaY) / (length * length);
            t = Math.Max(Constants.chk(9), Math.Min(Constants.chk(6), t));
            double projectedX = previous.X + t * deltaX;
            double projectedY = previous.Y + t * deltaY;
            double offsetX = point.X - projectedX;
            double offsetY = point.Y - projectedY;
            return Math.Sqrt(offsetX * offsetX + offsetY * offsetY) <= Constants.chk(10);
        }

        /// <summary>
        /// Snaps a position to the nearest navgraph node, comparing squared horizontal distance on
        /// the node vector's X and Z. Because ToNavMeshTransform stores the Position's Y offset in
        /// Z, this is the ground plane. Dungeon regions search only their own node list. Other
        /// regions search the 3×3 block of neighbouring region ids, clipped to columns
        /// 0..Constants.chh(12) and rows 0..Constants.chh(92). Returns false with nodeIndex −1 when
        /// no node is strictly within radius.
        /// </summary>
        private static bool TryProjectToNavGraph(INavGraph navGraph, Position position, float radius, out int nodeIndex,
                                                 out Position netPosition, out double distanceToAnchor)
        {
            nodeIndex = -1;
            netPosition = default(Position);
            distanceToAnchor = Constants.chk(11);
            Vector3 anchor = ToNavMeshTransform(position).WorldPosition;
            RID region = new RID(position.Region.Id);
            List<ushort> searchRegions = new List<ushort>();
            if (region.IsDungeon)
            {
                searchRegions.Add(region.Id);
            }
            else
            {
                for (int offsetX = -1; offsetX <= 1; offsetX++)
                {
                    for (int offsetY = -1; offsetY <= 1; offsetY++)
                    {
                        int column = region.X + offsetX;
                        int row = region.Y + offsetY;
                        if (column >= 0 && column <= Constants.chh(12) && row >= 0 && row <= Constants.chh(92))
                        {
                            searchRegions.Add(new RID((byte)column, (byte)row).Id);
                        }
                    }
                }
            }
            // Comparing squared distances against radius² avoids a square root per node, and
            // strict less-than means a node exactly at radius is not accepted.
            float bestDistance = radius * radius;
            foreach (ushort searchRegion in searchRegions)
            {
                if (!navGraph.RegionNodes.TryGetValue(searchRegion, out int[] regionNodes))
                {
                    continue;
                }
                foreach (int candidate in regionNodes)
                {
                    Vector3 node = navGraph.GetNodePosition(candidate);
                    float deltaX = node.X - anchor.X;
                    float deltaZ = node.Z - anchor.Z;
                    float distance = deltaX * deltaX + deltaZ * deltaZ;
                    if (distance >= bestDistance)
                    {
                        continue;
                    }
                    bestDistance = distance;
                    nodeIndex = candidate;
                }
            }
            if (nodeIndex < 0)
            {
                return false;
            }
            RID anchorRegion = new RID(navGraph.GetNodeRegion(nodeIndex));
            Vector3 anchorNode = navGraph.GetNodePosition(nodeIndex);
            // Outside dungeons the node position is made relative by subtracting the region origin
            // before Holder244.fdn turns it back into a Position.
            Vector3 anchorClampPoint = anchorRegion.IsDungeon
                                           ? anchorNode
                                           : anchorNode - anchorRegion.Origin;
            netPosition = Holder244.fdn(new NavMeshTransform(anchorRegion, anchorClampPoint));
            distanceToAnchor = Math.Sqrt(bestDistance);
            return true;
        }

        /// <summary>
        /// Tries the owner teleport's buildings in order: the graph's preferred building first,
        /// then every building sorted by distance from currentPosition, skipping any IsSameBuilding
        /// duplicate of one already listed. The first building with a walkable approach fills
        /// approach and building. Error texts include the owner teleport id: one for when no
        /// building exists, one for when none could be reached.
        /// </summary>
        private bool TryReachTeleport(Position currentPosition, TownGraph.TownEdge edge, TeleportGraph teleGraph,
                                      RouteOptions options, CancellationToken ct, out WalkSegment approach,
                                      out TeleportGraph.Building building, out string error)
        {
            approach = null;
            building = null;
            error = null;
            List<TeleportGraph.Building> candidates = new List<TeleportGraph.Building>();
            if (teleGraph.TryGetBestBuildingForTeleport(edge.OwnerTeleportId, currentPosition, out TeleportGraph.Building preferred))
            {
                candidates.Add(preferred);
            }
            IReadOnlyList<TeleportGraph.Building> buildings = teleGraph.GetBuildingsForTeleport(edge.OwnerTeleportId);
            foreach (TeleportGraph.Building candidate in
                     buildings.OrderBy(entry => currentPosition.DistanceTo(TeleportGraph.GetBuildingPosition(entry))))
            {
                if (!candidates.Any(existing => IsSameBuilding(existing, candidate)))
                {
                    candidates.Add(candidate);
                }
            }
            if (candidates.Count == 0)
            {
                error = $"{Localizer.chb(24401)}{edge.OwnerTeleportId}{Localizer.chb(24447)}";
                return false;
            }
            foreach (TeleportGraph.Building candidate in candidates)
            {
                ct.ThrowIfCancellationRequested();
                Position entrance = TeleportGraph.GetBuildingPosition(candidate);
                WalkSegment walk = FindWalkingSegment(currentPosition, entrance, options, ct);
                if (walk != null)
                {
                    approach = walk;
                    building = candidate;
                    return true;
                }
            }
            error = $"{Localizer.chb(24350)}{edge.OwnerTeleportId}{Localizer.chb(24377)}";
            return false;
        }

        /// <summary>
        /// Runs A* with limit Constants.chj(45) and no avoided nodes, returning null on failure or
        /// a path shorter than two points. Under the Alternative heuristic, a detour from
        /// FindDetourPath replaces the path when one exists, and the segment's third argument
        /// records that. Points closer than Constants.chk(22) are merged, and fewer than two
        /// remaining points also yields null.
        /// </summary>
        private WalkSegment FindWalkingSegment(Position from, Position to, RouteOptions options, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            NavMeshTransform fromTransform = ToNavMeshTransform(from);
            NavMeshTransform toTransform = ToNavMeshTransform(to);
            NavGraphAStarPathfinder.PathResult result = pathfinder.FindPath(fromTransform, toTransform,
                                                                      Constants.chj(45), null, ct);
            if (!result.Success || result.Path == null || result.Path.Count < 2)
            {
                return null;
            }
            List<NavMeshTransform> transforms = result.Path;
            // The original length is measured before any detour because FindDetourPath sizes its
            // accepted window from it.
            double length = MeasureTransformPath(transforms);
            bool isDetour = false;
            if (options.Heuristic == RouteKind.Alternative)
            {
                List<NavMeshTransform> detour = FindDetourPath(fromTransform, toTransform, result.Path,
                                                               length, ct);
                if (detour != null)
                {
                    transforms = detour;
                    isDetour = true;
                }
            }
            List<Position> path = transforms.Select(ToPosition).ToList();
            RemoveClosePoints(path);
            if (path.Count < 2)
            {
                return null;
            }
            return new WalkSegment(path, MeasurePath(path), isDetour);
        }

        /// <summary>
        /// Collapses the original path to distinct navgraph nodes and then tries five windows in
        /// order. Each window blocks the interior nodes lying between two fractions of the path and
        /// reruns A*. The first result longer than originalLength × Constants.chk(3) and no longer
        /// than originalLength × Constants.chk(4) is returned. Paths with fewer than three nodes
        /// have no interior to block and return null.
        /// </summary>
        private List<NavMeshTransform> FindDetourPath(NavMeshTransform startTransform, NavMeshTransform endTransform,
                                                      IReadOnlyList<NavMeshTransform> originalPath,
                                                      double originalLength, CancellationToken ct)
        {
            List<int> pathNodes = CollectPathNodes(originalPath);
            if (pathNodes.Count < 3)
            {
                return null;
            }
            double maxLength = originalLength * Constants.chk(4);
            double minLength = originalLength * Constants.chk(3);
            (double, double)[] avoidWindows = new (double, double)[5]
                                                  {
                                                      (Constants.chk(12), Constants.chk(13)),
                                                      (Constants.chk(14), Constants.chk(15)),
                                                      (Constants.chk(16), Constants.chk(17)),
                                                      (Constants.chk(18), Constants.chk(19)),
                                                      (Constants.chk(20), Constants.chk(21))
                                                  };
            for (int i = 0; i < avoidWindows.Length; i++)
            {
                (double startFraction, double endFraction) = avoidWindows[i];
                ct.ThrowIfCancellationRequested();
                HashSet<int> avoided = BuildAvoidanceSet(pathNodes, startFraction, endFraction);
                // A window that selects no interior nodes would just repeat the original search,
                // so it is skipped.
                if (avoided.Count == 0)
                {
                    continue;
                }
                NavGraphAStarPathfinder.PathResult result = pathfinder.FindPath(startTransform, endTransform,
                                                                          Constants.chj(45), avoided, ct);
                if (result.Success && result.Path != null && result.Path.Count >= 2)
                {
                    double length = MeasureTransformPath(result.Path);
                    if (!(length <= minLength) && !(length > maxLength))
                    {
                        return result.Path;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a fractional window into node indices and clamps them to 1..Count−2, so the
        /// first and last nodes are never avoided. Example: 10 nodes with fractions 0.2 and 0.5
        /// give first = max(1, 2) = 2 and last = min(8, 5) = 5, avoiding indices 2–5. With 3 nodes,
        /// the window can hold at most index 1.
        /// </summary>
        private static HashSet<int> BuildAvoidanceSet(IReadOnlyList<int> pathNodes, double startFraction,
                                                      double endFraction)
        {
            HashSet<int> avoided = new HashSet<int>();
            int first = Math.Max(1, (int)Math.Floor(pathNodes.Count * startFraction));
            int last = Math.Min(pathNodes.Count - 2, (int)Math.Ceiling(pathNodes.Count * endFraction));
            for (int i = first; i <= last; i++)
            {
                avoided.Add(pathNodes[i]);
            }
            return avoided;
        }

        /// <summary>
        /// Maps each transform to the nearest node in its own region within Constants.chj(33) using
        /// 3D distance. The scan stops early once a node is closer than Constants.chj(46).
        /// Transforms in regions without nodes, or with no node in range, are skipped. Consecutive
        /// repeats of the same node are collapsed, so the list describes the sequence of nodes
        /// passed. It is empty when no navgraph is loaded.
        /// </summary>
        private static List<int> CollectPathNodes(IReadOnlyList<NavMeshTransform> transforms)
        {
            INavGraph navGraph = NavGraphAStarPathfinder.DefaultGraph;
            List<int> nodes = new List<int>();
            if (navGraph == null)
            {
                return nodes;
            }
            foreach (NavMeshTransform transform in transforms)
            {
                ushort regionKey = transform.Region.Id;
                if (!navGraph.RegionNodes.TryGetValue(regionKey, out int[] regionNodes))
                {
                    continue;
                }
                Vector3 point = transform.WorldPosition;
                int bestNode = -1;
                float bestDistance = Constants.chj(33);
                foreach (int candidate in regionNodes)
                {
                    float distance = Vector3.Distance(navGraph.GetNodePosition(candidate), point);
                    if (distance >= bestDistance)
                    {
                        continue;
                    }
                    bestDistance = distance;
                    bestNode = candidate;
                    if (distance < Constants.chj(46))
                    {
                        break;
                    }
                }
                if (bestNode >= 0 && (nodes.Count == 0 || nodes[nodes.Count - 1] != bestNode))
                {
                    nodes.Add(bestNode);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Falls back to the travel zone when the town index has no entry for the region. Zone 0
        /// means unresolved. Any other zone is offset by Constants.chh(93) so that its index comes
        /// after those from the town index.
        /// </summary>
        private static bool TryGetTownIndex(TownIndex townIndex, Position position, out int index)
        {
            if (townIndex.TryResolveTownAreaForRegion(position.Region.Id, out index))
            {
                return true;
            }
            int fallback = TravelZones.GetZone(position.Region.Id);
            if (fallback == 0)
            {
                index = 0;
                return false;
            }
            index = Constants.chh(93) + fallback;
            return true;
        }

        /// <summary>
        /// Collects teleport ids whose trimmed code name starts, ignoring case, with the prefix
        /// from Localizer.chb(23654), unless IsExemptName matches the whole name. A null code name
        /// is compared as an empty string.
        /// </summary>
        private static HashSet<uint> CollectExcludedTeleportNodes(TeleportGraph teleGraph)
        {
            HashSet<uint> excluded = new HashSet<uint>();
            using (IEnumerator<TeleportGraph.Node> enumerator =
                   teleGraph.Nodes.Values.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TeleportGraph.Node node = enumerator.Current;
                    string name = node.CodeName;
                    string trimmed = name == null ? null : name.Trim();
                    if (trimmed == null)
                    {
                        trimmed = string.Empty;
                    }
                    if (trimmed.StartsWith(Localizer.chb(23654), StringComparison.OrdinalIgnoreCase) &&
                        !IsExemptName(trimmed))
                    {
                        excluded.Add(node.TeleportId);
                    }
                }
            }
            return excluded;
        }

        /// <summary>
        /// Exact, case-insensitive match against a fixed list of names. The array is rebuilt on
        /// every call.
        /// </summary>
        private static bool IsExemptName(string text)
        {
            string[] names =
            {
                Localizer.chb(23594),
                Localizer.chb(23587),
                Localizer.chb(23609),
                Localizer.chb(24004),
                Localizer.chb(24021),
                Localizer.chb(24047),
                Localizer.chb(24039),
                Localizer.chb(24060),
                Localizer.chb(23950),
                Localizer.chb(23947),
                Localizer.chb(23938),
                Localizer.chb(23961),
                Localizer.chb(23959),
                Localizer.chb(23981),
                Localizer.chb(23972),
                Localizer.chb(22759),
                Localizer.chb(22782),
                Localizer.chb(22772),
                Localizer.chb(22668),
                Localizer.chb(22665),
                Localizer.chb(22657),
                Localizer.chb(22680),
                Localizer.chb(22672),
                Localizer.chb(22697)
            };
            return names.Any(name => string.Equals(text, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Prefers the code name of the reference character linked to the teleport node through
        /// AssocRefObjId. Otherwise it uses the building's NpcRef, or its CodeName when NpcRef is
        /// empty. When that name starts with the Localizer.chb(22695) prefix, ignoring case, the
        /// first three characters are dropped. The result can be null or empty, which PlanRoute
        /// treats as a failed teleport.
        /// </summary>
        private static string GetLandingName(TeleportGraph teleGraph, uint nodeGuid, TeleportGraph.Building building)
        {
            if (teleGraph.Nodes.TryGetValue(nodeGuid, out TeleportGraph.Node node) &&
                node.AssocRefObjId != 0u)
            {
                ReferenceManager manager = Game.ReferenceManager;
                RefObjChar character = manager == null ? null : manager.GetCharObj(node.AssocRefObjId);
                if (!string.IsNullOrEmpty(character != null ? character.CodeName : null))
                {
                    return character.CodeName;
                }
            }
            string name = !string.IsNullOrEmpty(building.NpcRef) ? building.NpcRef : building.CodeName;
            if (name == null || !name.StartsWith(Localizer.chb(22695), StringComparison.OrdinalIgnoreCase))
            {
                return name;
            }
            return name.Substring(3);
        }

        /// <summary>
        /// Moves the Position's Y offset into the vector's Z and its Z offset into Y. ToPosition
        /// swaps them back, and the horizontal distance checks rely on this layout.
        /// </summary>
        private static NavMeshTransform ToNavMeshTransform(Position position)
        {
            return new NavMeshTransform(new RID(position.Region.Id),
                                 new Vector3(position.XOffset, position.ZOffset, position.YOffset));
        }

        private static Position ToPosition(NavMeshTransform transform)
        {
            return new Position(new Region(transform.Region.Id), transform.Offset.X, transform.Offset.Z,
                                transform.Offset.Y);
        }

        /// <summary>
        /// Sums straight-line distances between consecutive transforms after converting each
        /// through Holder244.fdn. Fewer than two transforms leave the starting value
        /// Constants.chk(9).
        /// </summary>
        private static double MeasureTransformPath(IReadOnlyList<NavMeshTransform> transforms)
        {
            double length = Constants.chk(9);
            for (int i = 1; i < transforms.Count; i++)
            {
                length += Holder244.fdn(transforms[i - 1]).DistanceTo(Holder244.fdn(transforms[i]));
            }
            return length;
        }

        /// <summary>
        /// Same summation over positions. It is used for every WalkSegment length this planner
        /// creates.
        /// </summary>
        private static double MeasurePath(IReadOnlyList<Position> path)
        {
            double length = Constants.chk(9);
            for (int i = 1; i < path.Count; i++)
            {
                length += path[i - 1].DistanceTo(path[i]);
            }
            return length;
        }

        /// <summary>
        /// Walks backwards so that removal does not shift indices still to be visited. A point
        /// closer than Constants.chk(22) to its predecessor is removed, and the first point is
        /// always kept. Example: for A, B, C with C close to B, C is dropped and the path ends at
        /// B.
        /// </summary>
        private static void RemoveClosePoints(List<Position> path)
        {
            for (int i = path.Count - 1; i > 0; i--)
            {
                if (path[i - 1].DistanceTo(path[i]) < Constants.chk(22))
                {
                    path.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Buildings count as the same only when reference id, region and exact X/Y/Z coordinates
        /// all match. This removes a preferred building that also appears in the full list.
        /// </summary>
        private static bool IsSameBuilding(TeleportGraph.Building first, TeleportGraph.Building second)
        {
            return first.RefObjId == second.RefObjId &&
                   first.RegionId == second.RegionId &&
                   first.X == second.X &&
                   first.Y == second.Y &&
                   first.Z == second.Z;
        }

        /// <summary>
        /// Each Route gets its own options instance, so later changes to the caller's options do
        /// not reach routes that were already built.
        /// </summary>
        private static RouteOptions CopyOptions(RouteOptions options)
        {
            RouteOptions result = new RouteOptions();
            result.Heuristic = options.Heuristic;
            result.AllowDiagonal = options.AllowDiagonal;
            return result;
        }
    }
}
