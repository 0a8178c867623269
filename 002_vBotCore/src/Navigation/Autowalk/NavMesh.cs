using System.Numerics;
using vBot.Core.Navigation.Autowalk;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation;

/// <summary>
/// The walking settings and helpers the autowalker calls: path plans over the loaded navigation
/// graph (NavGraphAStarPathfinder), the last planned paths, and short direct walks that break a
/// blocked step. Distances are world units; graph points are region offsets.
/// </summary>
public static class NavMesh
{
    public const float ArriveRadius = 1.5f;
    public const int MoveTimeoutMs = 4000;
    public const int WalkAttempts = 3;
    public const int FirstAttemptExtra = 1;
    public const int MaxMoveFailures = 3;
    public const int WalkMs = 500;
    public const float BomCheckSeconds = 1f;
    private const float PlanSearchRadius = 300f;
    private const float SideStep = 3f;

    public sealed class WalkPlan
    {
        public bool IsReady { get; init; }

        public string? FailureReason { get; init; }

        public List<NavMeshTransform> Waypoints { get; init; } = [];
    }

    public static INavGraph? NavGraph => NavGraphAStarPathfinder.DefaultGraph;

    public static List<NavMeshTransform> LastWalkPath { get; private set; } = [];

    public static List<NavMeshTransform> LastRelocatedWalkPath { get; private set; } = [];

    public static ushort ToId(RID region) => region.Id;

    public static NavMeshTransform ToTransform(Position position)
        => new(new RID(position.Region.Id), new Vector3(position.XOffset, position.ZOffset, position.YOffset));

    /// <summary>A path over the navigation graph from one position to another.</summary>
    public static WalkPlan PlanWalkTo(Position from, Position to, int pathPreference = 0, int maxPathNodes = 0)
    {
        var result = new NavGraphAStarPathfinder().FindPath(ToTransform(from), ToTransform(to), PlanSearchRadius, null, CancellationToken.None);
        if (!result.Success || (maxPathNodes > 0 && result.MovementWaypoints.Count > maxPathNodes))
            return new WalkPlan { FailureReason = result.ErrorMessage ?? "NoPath" };

        LastWalkPath = result.MovementWaypoints;
        return new WalkPlan { IsReady = true, Waypoints = LastWalkPath };
    }

    /// <summary>A new path to the target that keeps away from the avoided graph nodes; null when there is none.</summary>
    public static List<NavMeshTransform>? TryRelocateFromCurrentRegion(Position current, Position target, HashSet<int> avoidNodeIds)
    {
        var result = new NavGraphAStarPathfinder().FindPath(ToTransform(current), ToTransform(target), PlanSearchRadius, avoidNodeIds, CancellationToken.None);
        if (!result.Success)
            return null;

        LastRelocatedWalkPath = result.MovementWaypoints;
        return LastRelocatedWalkPath;
    }

    /// <summary>How many points of a lie farther than the arrival radius from every point of b.</summary>
    public static int CountDifferFrom(List<NavMeshTransform> a, List<NavMeshTransform> b)
        => a.Count(p => !b.Any(q => Vector3.Distance(p.WorldPosition, q.WorldPosition) <= ArriveRadius * 10f));

    /// <summary>The detour path, starting where the player stands (the first point is never walked).</summary>
    public static List<NavMeshTransform> DetourWaypoints(List<NavMeshTransform> path, Position current)
    {
        var waypoints = new List<NavMeshTransform> { ToTransform(current) };
        waypoints.AddRange(path.Skip(1));
        return waypoints;
    }

    public static async Task WalkToWaypointsAsync(List<NavMeshTransform> waypoints, CancellationToken ct, string scope)
    {
        foreach (var waypoint in waypoints.Skip(1))
        {
            var target = new Position(new Region(waypoint.RegionId), waypoint.Offset.X, waypoint.Offset.Z, waypoint.Offset.Y);
            if (await MovementController.Instance.SendMoveCommandAsync(target) != MoveCommandClassification.Sent)
                return;
            await MovementController.Instance.WaitForPositionAsync(target, ArriveRadius, TimeSpan.FromMilliseconds(MoveTimeoutMs), ct);
        }
    }

    /// <summary>The unit direction from one position to another on the ground.</summary>
    public static Vector2 Direction(Position from, Position to)
    {
        var direction = new Vector2(to.X - from.X, to.Y - from.Y);
        return direction.LengthSquared() > 0 ? Vector2.Normalize(direction) : Vector2.Zero;
    }

    /// <summary>Walks a few units in a direction for the given time; true when the player did not get away (blocked).</summary>
    public static async Task<bool> WalkForAsync(Position from, Vector2 direction, float seconds, bool stopWhenBlocked, CancellationToken ct)
    {
        var target = new Position(from.X + direction.X * SideStep, from.Y + direction.Y * SideStep, from.Region) { Z = from.Z };
        if (await MovementController.Instance.SendMoveCommandAsync(target) != MoveCommandClassification.Sent)
            return true;

        await MovementController.Instance.WaitForPositionAsync(target, ArriveRadius, TimeSpan.FromSeconds(seconds), ct);
        return MovementController.Instance.Position is not { } now || now.DistanceTo(from) < ArriveRadius;
    }

    /// <summary>Side-steps across the blocked direction (left, then right); true: the caller replans.</summary>
    public static async Task<bool> BreakObstacleAsync(CancellationToken ct, Vector2? blockedDirection, Vector2? nextDirection, string scope)
    {
        Log.Debug($"[Autowalk] {scope}");
        var direction = blockedDirection ?? nextDirection ?? Vector2.UnitX;
        foreach (var side in new[] { new Vector2(-direction.Y, direction.X), new Vector2(direction.Y, -direction.X) })
        {
            if (MovementController.Instance.Position is not { } from)
                return true;
            if (!await WalkForAsync(from, side, BomCheckSeconds, true, ct))
                break;
        }

        return true;
    }

    /// <summary>In a cave: one straight walk toward the destination; true when it got there.</summary>
    public static async Task<bool> TryDirectCaveWalkAsync(Position destination, CancellationToken ct)
    {
        if (await MovementController.Instance.SendMoveCommandAsync(destination) != MoveCommandClassification.Sent)
            return false;
        return await MovementController.Instance.WaitForPositionAsync(destination, ArriveRadius, TimeSpan.FromMilliseconds(MoveTimeoutMs), ct);
    }

    /// <summary>In a cave: a short walk toward the destination; true when the player moved.</summary>
    public static async Task<bool> TryCaveSelfWalkTowardAsync(Position destination, CancellationToken ct)
        => MovementController.Instance.Position is { } from && !await WalkForAsync(from, Direction(from, destination), BomCheckSeconds, true, ct);
}
