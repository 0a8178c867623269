using vBot.Core.Objects;
using vBot.NavMeshApi;

namespace vBot.Core.Navigation.Autowalk;

public sealed partial class NavMeshAutowalker
{
    /// <summary>The character in the game (the walking code reads it as Player).</summary>
    private static Player Player => Game.Player;

    /// <summary>A B2 room edge: the room it leads to and its cost; the gate is the room's centre.</summary>
    private sealed record JgB2Edge(int Room, float Distance)
    {
        public int Cost => (int)Math.Round(Distance);

        public Position Gate => JgB2RoomCenters.TryGetValue(Room, out var center) ? center : default;
    }

    /// <summary>Walks to the destination; the entry the public walk calls use.</summary>
    public Task<AutowalkResult> WalkToPositionAsync(Position destination, AutowalkOptions? options, CancellationToken ct)
        => WalkToInternalAsync(destination, options ?? new AutowalkOptions(), ct);

    /// <summary>Players standing on the destination are not moved off it: nothing to clear.</summary>
    private Task<bool> TryClearOccupyingPlayersAsync(Position destination, CancellationToken ct) => Task.FromResult(false);

    /// <summary>Whether the position stands on the gate (within the arrival radius, same region).</summary>
    private static bool IsFootingForRegion(Position position, Position gate, out double distance, out float heightDelta)
    {
        distance = position.DistanceTo(gate);
        heightDelta = position.Z - gate.Z;
        return position.Region.Id == gate.Region.Id && distance <= NavMesh.ArriveRadius;
    }

    private static double Distance(Position a, Position b) => a.DistanceTo(b);

    /// <summary>Detour waypoints past the start that keep away (two arrival radii) from the blocked waypoint.</summary>
    private static int CountUsableDetourWaypoints(List<NavMeshTransform> detour, Position current, Position blockedWaypoint)
        => detour.Skip(1).Count(w => ToPosition(w).DistanceTo(blockedWaypoint) > 2 * NavMesh.ArriveRadius);

    /// <summary>Whether the position is at the DW cave's exit gate (within 30 units).</summary>
    private static bool InDwCaveExitGate(Position position)
        => position.Region.Id == DwCaveExitGate.Region.Id && position.DistanceTo(DwCaveExitGate) < 30f;
}
