using vBot.Core.Navigation;
using vBot.Core.Objects;
using vBot.NavMeshApi;

// The world as the autowalker's gate runs, cave rooms and detours (NavMeshAutowalker.SingleGate, .CaveRooms, .DungeonGates, .GraphDetours) ask it.

namespace vBot.Core.Navigation.Autowalk
{
    /// <summary>A walk's mark that it runs; nothing in the build reads it.</summary>
    public static class NavigationState
    {
        public static void MarkActive() { }
    }

    public static class Formulas
    {
        /// <summary>Whether the two positions are within tolerance of each other on the ground.</summary>
        public static bool PositionsEqualXY(Position a, Position b, float tolerance) => a.DistanceTo(b) <= tolerance;
    }

    public static class GlobalInfo
    {
        public static bool IsTeleporting(Player player) => player.Teleportation.IsTeleporting;
    }

    public static class RuntimeDebug
    {
        public static void Log(string message) => vBot.Core.Log.Debug(message);
    }

    public static class RegionExtensions
    {
        public static bool IsDungeon(ref Region region) => region.IsDungeon;
    }

    /// <summary>Straight walks of the player, without the navmesh.</summary>
    public static class DestinationWalker
    {
        public static bool TryWalkTo(Player player, Position destination, bool wait, bool useNavMesh) => player.MoveTo(destination, wait, useNavMesh);

        /// <summary>Stops the walk: a move to where the player stands.</summary>
        public static bool StopMovement(Player player) => player.MoveTo(player.Movement.Source);
    }

    public static class PositionText
    {
        public static string ToShortString(this Position position) => $"{position.X:0.0}, {position.Y:0.0}";
    }
}

namespace vBot.Core
{
    public static partial class GameData
    {
        /// <summary>The character the client plays.</summary>
        public static Player GetClientState() => Game.Player;

        /// <summary>Loads the navmesh of the player's region again.</summary>
        public static Task EnsureFreshCurrentRegionAsync(CancellationToken ct)
            => Task.Run(() => MesherCore.RequestRegionRefresh(new RID(Game.Player.Movement.Source.Region.Id), 0), ct);
    }
}

namespace vBot.Core.Objects
{
    public partial class Player
    {
        /// <summary>The navmesh around the player.</summary>
        public PlayerWorkspace Workspace => new(this);
    }

    public sealed class PlayerWorkspace(Player player)
    {
        /// <summary>Loads the navmesh of the player's region and its neighbours again.</summary>
        public void Update() => MesherCore.RequestRegionRefresh(new RID(player.Movement.Source.Region.Id), 1);
    }
}
