using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Navigation;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.NavGraph;
using Region = vBot.Core.Objects.Region;

namespace vBot.Map.RoutePlanning
{
    internal sealed class RoutePlanner
    {
        private const int NodeLimit = 1500000;

        private readonly NavGraphAStarPathfinder pathfinder = Holder296.fhn();

        public RouteResult FindRoute(Position start, Position destination, RouteOptions options, CancellationToken ct)
        {
            return PlanRoute(start, destination, options, ct, null, true);
        }

        private RouteResult PlanRoute(Position start, Position destination, RouteOptions options, CancellationToken ct,
                                      HashSet<uint> excludedNodes, bool isStart)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                if ((int)ty.dtl(options) == 1 && isStart)
                {
                    return FindAlternativeRoute(start, destination, options, ct);
                }
                if (Holder161.exd() == null)
                {
                    return Holder162.exf(Localizer.chb(19378));
                }
                TeleportGraph teleGraph = Holder163.exh();
                TownGraph townGraph = Holder164.exj();
                TownIndex townIndex = Holder165.exl();
                if (teleGraph == null || townGraph == null || townIndex == null)
                {
                    return Holder162.exf(Localizer.chb(19282));
                }
                List<RouteSegment> segments = new List<RouteSegment>();
                bool needsTeleport = Holder167.exp(start.Region.Id, destination.Region.Id);
                if (!needsTeleport)
                {
                    WalkSegment directWalk = FindWalkingSegment(start, destination, options, ct);
                    if (directWalk != null)
                    {
                        segments.Add(directWalk);
                        return Holder172.exz(Holder171.exx(start, destination, CopyOptions(options), segments, false));
                    }
                }
                if (!TryGetTownIndex(townIndex, start, out int fromIndex) ||
                    !TryGetTownIndex(townIndex, destination, out int toIndex))
                {
                    return Holder162.exf(Localizer.chb(19206));
                }
                HashSet<uint> excluded = Holder137.evh(options)
                                             ? CollectExcludedTeleportNodes(teleGraph)
                                             : new HashSet<uint>();
                if (excludedNodes != null)
                {
                    excluded.UnionWith(excludedNodes);
                }
                Player player = fs.crj();
                byte playerMask = (byte)(player == null ? 0 : Holder177.eyj(player));
                string teleportError = null;
                for (int attempt = 0; attempt < 8; attempt++)
                {
                    ct.ThrowIfCancellationRequested();
                    List<TownGraph.TownEdge> path = Holder178.eyl(townGraph, fromIndex, toIndex, start, destination,
                                                                  teleGraph, playerMask, excluded);
                    if (path == null || path.Count == 0)
                    {
                        if (!ko.dav(teleportError))
                        {
                            return Holder162.exf(teleportError + Localizer.chb(18665));
                        }
                        string seafareHint = Holder137.evh(options) ? Localizer.chb(18590) : string.Empty;
                        string walkHint = needsTeleport ? string.Empty : Localizer.chb(18616);
                        return Holder162.exf(string.Concat(Localizer.chb(18434), seafareHint, Localizer.chb(18468),
                                                           walkHint));
                    }
                    segments.Clear();
                    Position exitPosition = start;
                    uint failedNode = 0u;
                    foreach (TownGraph.TownEdge edge in path)
                    {
                        ct.ThrowIfCancellationRequested();
                        if (Holder184.eyx(edge) == 0u || Holder185.eyz(edge) == 0u)
                        {
                            continue;
                        }
                        if (!TryReachTeleport(exitPosition, edge, teleGraph, options, ct, out WalkSegment approach,
                                              out TeleportGraph.Building building, out string error))
                        {
                            teleportError = error;
                            failedNode = Holder184.eyx(edge);
                            break;
                        }
                        Position landing = Holder187.ezd(teleGraph, Holder185.eyz(edge));
                        if (landing.Region.Id == 0)
                        {
                            teleportError =
                                $"{Localizer.chb(18888)}{Holder185.eyz(edge)}{Localizer.chb(18470)}";
                            failedNode = Holder184.eyx(edge);
                            break;
                        }
                        string landingName = GetLandingName(teleGraph, Holder184.eyx(edge), building);
                        if (ko.dav(landingName))
                        {
                            teleportError =
                                $"{Localizer.chb(18888)}{Holder184.eyx(edge)}{Localizer.chb(18882)}";
                            failedNode = Holder184.eyx(edge);
                            break;
                        }
                        segments.Add(approach);
                        segments.Add(Holder191.ezl(Holder189.ezh(building), landing, landingName, Holder184.eyx(edge),
                                                   Holder185.eyz(edge), Holder190.ezj(edge)));
                        exitPosition = landing;
                    }
                    if (failedNode != 0u)
                    {
                        if (excluded.Add(failedNode))
                        {
                            continue;
                        }
                        return Holder162.exf(teleportError ?? Localizer.chb(18919));
                    }
                    ct.ThrowIfCancellationRequested();
                    WalkSegment finalWalk = FindWalkingSegment(exitPosition, destination, options, ct);
                    if (finalWalk == null)
                    {
                        TownGraph.TownEdge lastTeleport = path.LastOrDefault(
                            candidate => Holder184.eyx(candidate) != 0u && Holder185.eyz(candidate) != 0u);
                        teleportError = Localizer.chb(18841);
                        if (lastTeleport != null && excluded.Add(Holder184.eyx(lastTeleport)))
                        {
                            continue;
                        }
                        return Holder162.exf(teleportError);
                    }
                    segments.Add(finalWalk);
                    Route route = Holder171.exx(start, destination, CopyOptions(options), segments, false);
                    return Holder195.ezt(route) > 0
                               ? Holder172.exz(route)
                               : Holder162.exf(Localizer.chb(18768));
                }
                return Holder162.exf(teleportError ?? Localizer.chb(18715));
            }
            catch (OperationCanceledException)
            {
                return Holder162.exf(Localizer.chb(18736));
            }
            catch (Exception ex)
            {
                Holder008.elj(Localizer.chb(18134) + ExceptionFormatter.crv(ex));
                return Holder162.exf(ExceptionFormatter.crv(ex));
            }
        }

        private RouteResult FindAlternativeRoute(Position start, Position destination, RouteOptions options,
                                                 CancellationToken ct)
        {
            RouteOptions baseOptions = zw.efh();
            zy.efl(baseOptions, default(RouteKind));
            aaa.efp(baseOptions, Holder137.evh(options));
            RouteResult baseResult = PlanRoute(start, destination, baseOptions, ct, null, false);
            if (!wc.dxt(baseResult) || wd.dxv(baseResult) == null)
            {
                return baseResult;
            }
            Route baseRoute = wd.dxv(baseResult);
            double minLength = Holder196.ezv(baseRoute) * Constants.chk(3);
            double maxLength = Holder196.ezv(baseRoute) * Constants.chk(4);
            Route alternative = ValidateRouteResult(PlanRoute(start, destination, options, ct, null, false));
            if (alternative == null)
            {
                List<uint> teleportNodes = ud.dtv(baseRoute).Select(segment => Holder299.fht(segment)).Distinct().ToList();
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
                if (alternative == null && teleportNodes.Count > 1)
                {
                    ct.ThrowIfCancellationRequested();
                    alternative = ValidateRouteResult(PlanRoute(start, destination, options, ct,
                                                                new HashSet<uint>(teleportNodes), false));
                }
            }
            if (alternative != null)
            {
                return Holder172.exz(Holder171.exx(un.dup(alternative), ts.dsz(alternative), CopyOptions(options),
                                                   vs.dwz(alternative), true));
            }
            return Holder172.exz(Holder171.exx(un.dup(baseRoute), ts.dsz(baseRoute), CopyOptions(options),
                                               vs.dwz(baseRoute), false));

            Route ValidateRouteResult(RouteResult candidate)
            {
                if (!wc.dxt(candidate) || wd.dxv(candidate) == null)
                {
                    return null;
                }
                Route route = wd.dxv(candidate);
                if (Holder196.ezv(route) <= minLength)
                {
                    return null;
                }
                if (Holder196.ezv(route) > maxLength)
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

        private static bool IsAlternativeRoute(Route baseRoute, Route candidate)
        {
            IEnumerable<(uint, uint)> baseKeys =
                ud.dtv(baseRoute).Select(segment => (Holder299.fht(segment), Holder144.evv(segment)));
            IEnumerable<(uint, uint)> candidateKeys =
                ud.dtv(candidate).Select(segment => (Holder299.fht(segment), Holder144.evv(segment)));
            if (!baseKeys.SequenceEqual(candidateKeys))
            {
                return true;
            }
            List<WalkSegment> longWalks = tn.dsp(candidate).Where(walk => Holder151.ewj(walk) >= 100d).ToList();
            if (longWalks.Count > 0)
            {
                return longWalks.All(walk => Holder153.ewn(walk));
            }
            return false;
        }

        public RouteResult FindRouteToRequestedPosition(Route desired, WalkSegment requestedTransport,
                                                        int requestedStepIndex, Position requestedPosition,
                                                        CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                if (desired == null || requestedTransport == null ||
                    !vs.dwz(desired).Contains<RouteSegment>(requestedTransport))
                {
                    return Holder162.exf(Localizer.chb(17076));
                }
                IReadOnlyList<Position> steps = td.drv(requestedTransport);
                if (requestedStepIndex <= 0 || requestedStepIndex >= steps.Count - 1)
                {
                    return Holder162.exf(Localizer.chb(16909));
                }
                INavGraph navGraph = Holder161.exd();
                if (navGraph == null)
                {
                    return Holder162.exf(Localizer.chb(17358));
                }
                if (!TryProjectToNavGraph(navGraph, requestedPosition, Constants.chj(43), out int targetNode,
                                          out Position netPosition, out _))
                {
                    return Holder162.exf(Localizer.chb(17390));
                }
                Position laneBefore = steps[requestedStepIndex - 1];
                Position laneAfter = steps[requestedStepIndex + 1];
                int lane = Holder206.fap(navGraph, targetNode);
                if (lane >= 0)
                {
                    if (!TryProjectToNavGraph(navGraph, laneBefore, Constants.chj(44), out int nodeBefore, out _, out _) ||
                        !TryProjectToNavGraph(navGraph, laneAfter, Constants.chj(44), out int nodeAfter, out _, out _) ||
                        Holder206.fap(navGraph, nodeBefore) != lane || Holder206.fap(navGraph, nodeAfter) != lane)
                    {
                        return Holder162.exf(Localizer.chb(17342));
                    }
                }
                RouteOptions walkOptions = zw.efh();
                zy.efl(walkOptions, default(RouteKind));
                aaa.efp(walkOptions, Holder137.evh(tx.dtj(desired)));
                WalkSegment before = FindWalkingSegment(laneBefore, netPosition, walkOptions, ct);
                WalkSegment after = FindWalkingSegment(netPosition, laneAfter, walkOptions, ct);
                bool joined = false;
                if (before != null && after != null)
                {
                    IReadOnlyList<Position> beforeSteps = td.drv(before);
                    Position beforeEnd = beforeSteps[beforeSteps.Count - 1];
                    if (!(jg.cyf(ref beforeEnd, netPosition) > Constants.chk(5)))
                    {
                        Position afterStart = td.drv(after)[0];
                        joined = !(jg.cyf(ref afterStart, netPosition) > Constants.chk(6));
                    }
                }
                if (!joined)
                {
                    return Holder162.exf(Localizer.chb(17275));
                }
                List<Position> path = new List<Position>();
                for (int i = 0; i < requestedStepIndex; i++)
                {
                    path.Add(steps[i]);
                }
                path.AddRange(td.drv(before).Skip(1));
                path.AddRange(td.drv(after).Skip(1));
                for (int i = requestedStepIndex + 2; i < steps.Count; i++)
                {
                    path.Add(steps[i]);
                }
                RemoveClosePoints(path);
                if (path.Count < 2)
                {
                    return Holder162.exf(Localizer.chb(17203));
                }
                WalkSegment replacement = Holder212.fbb(path, MeasurePath(path), Holder153.ewn(requestedTransport));
                List<RouteSegment> replaced = vs.dwz(desired)
                                              .Select(segment => ReferenceEquals(segment, requestedTransport)
                                                                     ? replacement
                                                                     : segment)
                                              .ToList();
                return Holder172.exz(Holder171.exx(un.dup(desired), ts.dsz(desired), CopyOptions(tx.dtj(desired)),
                                                   replaced, Holder213.fbd(desired)));
            }
            catch (OperationCanceledException)
            {
                return Holder162.exf(Localizer.chb(16625));
            }
            catch (Exception ex)
            {
                Holder008.elj(Localizer.chb(16529) + ExceptionFormatter.crv(ex));
                return Holder162.exf(ExceptionFormatter.crv(ex));
            }
        }

        public RouteResult FindRouteAroundTarget(Route desired, WalkSegment requestedTransport, int requestedStepIndex,
                                                 CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                if (desired == null || requestedTransport == null ||
                    !vs.dwz(desired).Contains<RouteSegment>(requestedTransport))
                {
                    return Holder162.exf(Localizer.chb(16729));
                }
                IReadOnlyList<Position> steps = td.drv(requestedTransport);
                if (requestedStepIndex <= 0 || requestedStepIndex >= steps.Count - 1)
                {
                    return Holder162.exf(Localizer.chb(16644));
                }
                Position laneBefore = steps[requestedStepIndex - 1];
                Position target = steps[requestedStepIndex];
                Position laneAfter = steps[requestedStepIndex + 1];
                List<Position> bypass = new List<Position>();
                if (IsNearStraightLine(laneBefore, target, laneAfter))
                {
                    bypass.Add(laneBefore);
                    bypass.Add(laneAfter);
                }
                else
                {
                    INavGraph navGraph = Holder161.exd();
                    if (navGraph == null)
                    {
                        return Holder162.exf(Localizer.chb(24261));
                    }
                    if (!TryProjectToNavGraph(navGraph, target, Constants.chj(29), out int targetNode, out _, out _))
                    {
                        return Holder162.exf(Localizer.chb(24293));
                    }
                    HashSet<int> avoided = new HashSet<int>();
                    avoided.Add(targetNode);
                    NavGraphAStarPathfinder.PathResult walk = Holder219.fbp(pathfinder, ToNavMeshTransform(laneBefore),
                                                                            ToNavMeshTransform(laneAfter),
                                                                            Constants.chj(45), avoided, ct);
                    if (!Holder220.fbr(walk) || Holder221.fbt(walk) == null || Holder221.fbt(walk).Count < 2)
                    {
                        return Holder162.exf(Localizer.chb(24238));
                    }
                    if (CollectPathNodes(Holder221.fbt(walk)).Contains(targetNode))
                    {
                        return Holder162.exf(Localizer.chb(24173));
                    }
                    bypass.AddRange(Holder221.fbt(walk).Select(ToPosition));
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
                    return Holder162.exf(Localizer.chb(24099));
                }
                WalkSegment replacement = Holder212.fbb(path, MeasurePath(path), Holder153.ewn(requestedTransport));
                List<RouteSegment> replaced = vs.dwz(desired)
                                              .Select(segment => ReferenceEquals(segment, requestedTransport)
                                                                     ? replacement
                                                                     : segment)
                                              .ToList();
                return Holder172.exz(Holder171.exx(un.dup(desired), ts.dsz(desired), CopyOptions(tx.dtj(desired)),
                                                   replaced, Holder213.fbd(desired)));
            }
            catch (OperationCanceledException)
            {
                return Holder162.exf(Localizer.chb(24551));
            }
            catch (Exception ex)
            {
                Holder008.elj(Localizer.chb(24448) + ExceptionFormatter.crv(ex));
                return Holder162.exf(ExceptionFormatter.crv(ex));
            }
        }

        private static bool IsNearStraightLine(Position previous, Position point, Position next)
        {
            double length = jg.cyf(ref previous, next);
            if (length <= Constants.chk(7) || length > Constants.chk(8))
            {
                return false;
            }
            float deltaX = mb.ddv(ref next) - mb.ddv(ref previous);
            float deltaY = mc.ddx(ref next) - mc.ddx(ref previous);
            double t = ((mb.ddv(ref point) - mb.ddv(ref previous)) * deltaX +
                        (mc.ddx(ref point) - mc.ddx(ref previous)) * deltaY) / (length * length);
            t = Holder225.fcb(t, Constants.chk(9), Constants.chk(6));
            double projectedX = mb.ddv(ref previous) + t * deltaX;
            double projectedY = mc.ddx(ref previous) + t * deltaY;
            double offsetX = mb.ddv(ref point) - projectedX;
            double offsetY = mc.ddx(ref point) - projectedY;
            return Math.Sqrt(offsetX * offsetX + offsetY * offsetY) <= Constants.chk(10);
        }

        private static bool TryProjectToNavGraph(INavGraph navGraph, Position position, float radius, out int nodeIndex,
                                                 out Position netPosition, out double distanceToAnchor)
        {
            nodeIndex = -1;
            netPosition = default(Position);
            distanceToAnchor = Constants.chk(11);
            Vector3 anchor = Holder227.fcf(ToNavMeshTransform(position));
            RID region = new RID(position.Region.Id);
            List<ushort> searchRegions = new List<ushort>();
            if (Holder229.fcj(ref region))
            {
                searchRegions.Add(Holder230.fcl(region));
            }
            else
            {
                for (int offsetX = -1; offsetX <= 1; offsetX++)
                {
                    for (int offsetY = -1; offsetY <= 1; offsetY++)
                    {
                        int column = Holder232.fcp(ref region) + offsetX;
                        int row = Holder233.fcr(ref region) + offsetY;
                        if (column >= 0 && column <= Constants.chh(12) && row >= 0 && row <= Constants.chh(92))
                        {
                            searchRegions.Add(Holder230.fcl(new RID((byte)column, (byte)row)));
                        }
                    }
                }
            }
            float bestDistance = radius * radius;
            foreach (ushort searchRegion in searchRegions)
            {
                if (!Holder237.fcz(Holder236.fcx(navGraph), searchRegion, out int[] regionNodes))
                {
                    continue;
                }
                foreach (int candidate in regionNodes)
                {
                    Vector3 node = Holder238.fdb(navGraph, candidate);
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
            RID anchorRegion = new RID(Holder240.fdf(navGraph, nodeIndex));
            Vector3 anchorNode = Holder238.fdb(navGraph, nodeIndex);
            Vector3 anchorClampPoint = Holder229.fcj(ref anchorRegion)
                                           ? anchorNode
                                           : Holder242.fdj(anchorNode, Holder241.fdh(ref anchorRegion));
            netPosition = Holder244.fdn(Holder243.fdl(anchorRegion, anchorClampPoint));
            distanceToAnchor = Math.Sqrt(bestDistance);
            return true;
        }

        private bool TryReachTeleport(Position currentPosition, TownGraph.TownEdge edge, TeleportGraph teleGraph,
                                      RouteOptions options, CancellationToken ct, out WalkSegment approach,
                                      out TeleportGraph.Building building, out string error)
        {
            approach = null;
            building = null;
            error = null;
            List<TeleportGraph.Building> candidates = new List<TeleportGraph.Building>();
            if (Holder247.fdt(teleGraph, Holder184.eyx(edge), currentPosition, out TeleportGraph.Building preferred))
            {
                candidates.Add(preferred);
            }
            IReadOnlyList<TeleportGraph.Building> buildings = Holder249.fdx(teleGraph, Holder184.eyx(edge));
            foreach (TeleportGraph.Building candidate in
                     buildings.OrderBy(entry => jg.cyf(ref currentPosition, Holder189.ezh(entry))))
            {
                if (!candidates.Any(existing => IsSameBuilding(existing, candidate)))
                {
                    candidates.Add(candidate);
                }
            }
            if (candidates.Count == 0)
            {
                error = $"{Localizer.chb(24401)}{Holder184.eyx(edge)}{Localizer.chb(24447)}";
                return false;
            }
            foreach (TeleportGraph.Building candidate in candidates)
            {
                ct.ThrowIfCancellationRequested();
                Position entrance = Holder189.ezh(candidate);
                WalkSegment walk = FindWalkingSegment(currentPosition, entrance, options, ct);
                if (walk != null)
                {
                    approach = walk;
                    building = candidate;
                    return true;
                }
            }
            error = $"{Localizer.chb(24350)}{Holder184.eyx(edge)}{Localizer.chb(24377)}";
            return false;
        }

        private WalkSegment FindWalkingSegment(Position from, Position to, RouteOptions options, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            NavMeshTransform fromTransform = ToNavMeshTransform(from);
            NavMeshTransform toTransform = ToNavMeshTransform(to);
            NavGraphAStarPathfinder.PathResult result = Holder219.fbp(pathfinder, fromTransform, toTransform,
                                                                      Constants.chj(45), null, ct);
            if (!Holder220.fbr(result) || Holder221.fbt(result) == null || Holder221.fbt(result).Count < 2)
            {
                return null;
            }
            List<NavMeshTransform> transforms = Holder221.fbt(result);
            double length = MeasureTransformPath(transforms);
            bool isDetour = false;
            if ((int)ty.dtl(options) == 1)
            {
                List<NavMeshTransform> detour = FindDetourPath(fromTransform, toTransform, Holder221.fbt(result),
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
            return Holder212.fbb(path, MeasurePath(path), isDetour);
        }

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
                if (avoided.Count == 0)
                {
                    continue;
                }
                NavGraphAStarPathfinder.PathResult result = Holder219.fbp(pathfinder, startTransform, endTransform,
                                                                          Constants.chj(45), avoided, ct);
                if (Holder220.fbr(result) && Holder221.fbt(result) != null && Holder221.fbt(result).Count >= 2)
                {
                    double length = MeasureTransformPath(Holder221.fbt(result));
                    if (!(length <= minLength) && !(length > maxLength))
                    {
                        return Holder221.fbt(result);
                    }
                }
            }
            return null;
        }

        private static HashSet<int> BuildAvoidanceSet(IReadOnlyList<int> pathNodes, double startFraction,
                                                      double endFraction)
        {
            HashSet<int> avoided = new HashSet<int>();
            int first = Math.Max(1, (int)kv.dbj(pathNodes.Count * startFraction));
            int last = Math.Min(pathNodes.Count - 2, (int)Holder263.fez(pathNodes.Count * endFraction));
            for (int i = first; i <= last; i++)
            {
                avoided.Add(pathNodes[i]);
            }
            return avoided;
        }

        private static List<int> CollectPathNodes(IReadOnlyList<NavMeshTransform> transforms)
        {
            INavGraph navGraph = Holder161.exd();
            List<int> nodes = new List<int>();
            if (navGraph == null)
            {
                return nodes;
            }
            foreach (NavMeshTransform transform in transforms)
            {
                ushort regionKey = Holder230.fcl(transform.Region);
                if (!Holder237.fcz(Holder236.fcx(navGraph), regionKey, out int[] regionNodes))
                {
                    continue;
                }
                Vector3 point = Holder227.fcf(transform);
                int bestNode = -1;
                float bestDistance = Constants.chj(33);
                foreach (int candidate in regionNodes)
                {
                    float distance = Holder268.ffj(Holder238.fdb(navGraph, candidate), point);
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

        private static bool TryGetTownIndex(TownIndex townIndex, Position position, out int index)
        {
            if (Holder271.ffp(townIndex, position.Region.Id, out index))
            {
                return true;
            }
            int fallback = Holder272.ffr(position.Region.Id);
            if (fallback == 0)
            {
                index = 0;
                return false;
            }
            index = Constants.chh(93) + fallback;
            return true;
        }

        private static HashSet<uint> CollectExcludedTeleportNodes(TeleportGraph teleGraph)
        {
            HashSet<uint> excluded = new HashSet<uint>();
            using (IEnumerator<TeleportGraph.Node> enumerator =
                   Holder275.ffx(Holder274.ffv(Holder273.fft(teleGraph))))
            {
                while (enumerator.MoveNext())
                {
                    TeleportGraph.Node node = enumerator.Current;
                    string name = Holder277.fgb(node);
                    string trimmed = name == null ? null : Holder278.fgd(name);
                    if (trimmed == null)
                    {
                        trimmed = string.Empty;
                    }
                    if (Holder279.fgf(trimmed, Localizer.chb(23654), StringComparison.OrdinalIgnoreCase) &&
                        !IsExemptName(trimmed))
                    {
                        excluded.Add(Holder281.fgj(node));
                    }
                }
            }
            return excluded;
        }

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

        private static string GetLandingName(TeleportGraph teleGraph, uint nodeGuid, TeleportGraph.Building building)
        {
            if (Holder283.fgn(Holder273.fft(teleGraph), nodeGuid, out TeleportGraph.Node node) &&
                Holder284.fgp(node) != 0u)
            {
                ReferenceManager manager = km.dar();
                RefObjChar character = manager == null ? null : Holder285.fgr(manager, Holder284.fgp(node));
                if (!ko.dav(character != null ? character.CodeName : null))
                {
                    return character.CodeName;
                }
            }
            string name = !ko.dav(Holder286.fgt(building)) ? Holder286.fgt(building) : Holder287.fgv(building);
            if (name == null || !Holder279.fgf(name, Localizer.chb(22695), StringComparison.OrdinalIgnoreCase))
            {
                return name;
            }
            return qm.dmn(name, 3);
        }

        private static NavMeshTransform ToNavMeshTransform(Position position)
        {
            return Holder243.fdl(new RID(position.Region.Id),
                                 new Vector3(ka.czt(ref position), mi.dej(ref position), kc.czx(ref position)));
        }

        private static Position ToPosition(NavMeshTransform transform)
        {
            return new Position(new Region(Holder230.fcl(transform.Region)), transform.Offset.X, transform.Offset.Z,
                                transform.Offset.Y);
        }

        private static double MeasureTransformPath(IReadOnlyList<NavMeshTransform> transforms)
        {
            double length = Constants.chk(9);
            for (int i = 1; i < transforms.Count; i++)
            {
                Position previous = Holder244.fdn(transforms[i - 1]);
                length += jg.cyf(ref previous, Holder244.fdn(transforms[i]));
            }
            return length;
        }

        private static double MeasurePath(IReadOnlyList<Position> path)
        {
            double length = Constants.chk(9);
            for (int i = 1; i < path.Count; i++)
            {
                Position previous = path[i - 1];
                length += jg.cyf(ref previous, path[i]);
            }
            return length;
        }

        private static void RemoveClosePoints(List<Position> path)
        {
            for (int i = path.Count - 1; i > 0; i--)
            {
                Position previous = path[i - 1];
                if (jg.cyf(ref previous, path[i]) < Constants.chk(22))
                {
                    path.RemoveAt(i);
                }
            }
        }

        private static bool IsSameBuilding(TeleportGraph.Building first, TeleportGraph.Building second)
        {
            return Holder291.fhd(first) == Holder291.fhd(second) &&
                   Holder292.fhf(first) == Holder292.fhf(second) &&
                   Holder293.fhh(first) == Holder293.fhh(second) &&
                   Holder294.fhj(first) == Holder294.fhj(second) &&
                   Holder295.fhl(first) == Holder295.fhl(second);
        }

        private static RouteOptions CopyOptions(RouteOptions options)
        {
            RouteOptions result = zw.efh();
            zy.efl(result, ty.dtl(options));
            aaa.efp(result, Holder137.evh(options));
            return result;
        }
    }
}
