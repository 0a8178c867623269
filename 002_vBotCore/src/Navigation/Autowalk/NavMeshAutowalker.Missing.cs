using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation.Autowalk;

/// <summary>What the gate runs, cave rooms and detours (.4-.7) call on the walker's other halves.</summary>
public sealed partial class NavMeshAutowalker
{
    public NavMeshAutowalker()
    {
        _stuckDetector = new StuckDetector();
        _instanceId = Interlocked.Increment(ref _instanceCounter);
    }

    /// <summary>The character the walker moves.</summary>
    private Player _bot => Game.Player;

    private static Player Bot => Game.Player;

    private static class Core
    {
        public static Player Instance => Game.Player;
    }

    /// <summary>The JG cave's floors (B1-B4) as the gate rules number them.</summary>
    private static class Banuta
    {
        public static bool IsWildCave(ushort regionId) => IsJgCaveRegion(regionId);

        public static int GetWildCaveLevel(ushort regionId) => regionId switch
        {
            JgCaveB1RegionId => 1,
            JgCaveB2RegionId => 2,
            JgCaveB3RegionId => 3,
            JgCaveB4RegionId => 4,
            _ => 0
        };

        /// <summary>The nearest B3/B4 corner gate: its B3 pad on the way down, its B4 point on the way up.</summary>
        public static Position GetB3UpGate(bool isDestinationDw) => FindNearestJgCornerGate(isDestinationDw);
    }

    private static void report(string message) => DebugLog(message);

    private static string FormatPosition(Position position) => $"{position.Region.Id} [{position.ToShortString()}]";

    /// <summary>The position in the graph's frame (mesh world units, Y up).</summary>
    private static System.Numerics.Vector3 ToVector3(Position position) => NavMesh.ToTransform(position).WorldPosition;

    private static Position ResolveDwCaveEntryPosition(Position currentPos) => BuildDwCaveReverseEntrySafeTarget(currentPos);

    private Task<AutowalkResult> AutowalkOnceAsync(Position destination, AutowalkOptions options, CancellationToken ct)
        => WalkToInternalAsync(destination, options, ct);

    /// <summary>Over the graph, as every navmesh walk goes.</summary>
    private Task<AutowalkResult> WalkToSingleGateAsync(Position gate, AutowalkOptions options, CancellationToken ct)
        => WalkToInternalAsync(gate, options, ct);

    /// <summary>One gate step: to the gate, through it (the door's region, 0 for any), on to the destination.</summary>
    private Task<AutowalkResult> TryAutowalkSingleStepAsync(Position gate, ushort doorRegion, Position destination, AutowalkOptions options, CancellationToken ct)
        => RunToSingleGateAsync(gate, ct, destination, options, doorRegion);

    /// <summary>Whether the graph has a path between the positions.</summary>
    private static bool CalculatePath(Position from, Position to, out List<NavMeshTransform> waypoints, out string? failureReason)
    {
        var plan = NavMesh.PlanWalkTo(from, to);
        waypoints = plan.Waypoints;
        failureReason = plan.FailureReason;
        return plan.IsReady;
    }

    /// <summary>
    /// Over the graph where the player's region has a navmesh; elsewhere straight moves, polling the
    /// position until the player is within the destination tolerance.
    /// </summary>
    private async Task<AutowalkResult> WalkWithPollAsync(Position destination, AutowalkOptions? options, CancellationToken ct)
    {
        if (_bot.Movement.Source.Region.IsNavMeshRegion)
            return await WalkToInternalAsync(destination, options ?? new AutowalkOptions(), ct);

        return await MoveTowardAsync(destination, options?.DestinationTolerance ?? DefaultArrivalTolerance, ct) switch
        {
            MoveResult.Succeeded => AutowalkResult.Ok(),
            MoveResult.Cancelled => AutowalkResult.Fail("Cancelled"),
            _ => AutowalkResult.Fail("MoveFailed")
        };
    }

    /// <summary>A detour over the graph; else a step to a graph node that leads on.</summary>
    private async Task<bool> TryDetourAroundBlockedWaypointAsync(Position currentPos, Position blockedWaypoint, Position nextTarget, CancellationToken ct)
    {
        if (await TryNavGraphDetourAsync(currentPos, blockedWaypoint, nextTarget, ct))
            return true;
        return NavMesh.NavGraph is { } navGraph && await TryStepTowardTarget(currentPos, navGraph, blockedWaypoint, nextTarget, ct);
    }

    /// <summary>Into the Temple by the nearer of its two teleports, then on to the destination.</summary>
    private async Task<AutowalkResult> TryAutowalkTempleExitAsync(Position destination, AutowalkOptions options, CancellationToken ct)
    {
        var graph = TeleportGraphService.GetOrBuild();
        var here = _bot.Movement.Source;
        float DistanceTo(uint teleportId) => graph?.GetNearestBuildingForTeleport(teleportId, here) is { Building: not null } nearest ? nearest.Distance : float.MaxValue;
        var (owner, target) = DistanceTo(TempleThiefOwnerTeleportId) < DistanceTo(TempleMerchantHunterOwnerTeleportId)
            ? (TempleThiefOwnerTeleportId, TempleThiefTargetTeleportId)
            : (TempleMerchantHunterOwnerTeleportId, TempleMerchantHunterTargetTeleportId);

        var hop = await new DynamicTeleportService(WalkIntoInteractionRangeAsync).ExecuteTeleportHopAsync(owner, target, ct);
        if (hop.Status != TeleportHopStatus.Success)
            return AutowalkResult.Fail($"Temple teleport {owner} -> {target}: {hop.Reason}");
        return await WalkToInternalAsync(destination, options, ct);
    }

    /// <summary>Waits until the player is within tolerance of the target, the time is up, or the client or character is gone.</summary>
    private async Task<WaitResult> WaitOrLogoutAsync(Position target, int timeoutMs, CancellationToken ct, float arrivalTolerance)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (true)
        {
            if (AgentClient.Current == null)
                return new WaitResult.ClientDisconnected();
            if (!Game.Started || _bot == null)
                return new WaitResult.Shutdown();
            if (Formulas.PositionsEqualXY(_bot.Movement.Source, target, arrivalTolerance))
                return WaitResult.Arrived;
            if (DateTime.UtcNow >= until)
                return new WaitResult(false, "timeout");
            await Task.Delay(PollIntervalMs, ct);
        }
    }
}
