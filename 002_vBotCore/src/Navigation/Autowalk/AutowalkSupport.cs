using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;

namespace vBot.Core.Navigation.Autowalk
{
    public enum MoveResult
    {
        Sent,
        Succeeded,
        Cancelled,
        Failed
    }

    /// <summary>The outcome of waiting for an arrival: arrived, or why not (the client's link or the character is gone).</summary>
    public record WaitResult(bool Success, string Reason)
    {
        public static readonly WaitResult Arrived = new(true, "arrived");

        public sealed record ClientDisconnected() : WaitResult(false, "client disconnected");

        public sealed record Shutdown() : WaitResult(false, "logged out");
    }

    /// <summary>The player's job, as the gate rules read it.</summary>
    public sealed record PlayerJob(JobType Type);

    public static class PlayerService
    {
        public static PlayerJob? GetJob() => Game.Player is { } player ? new PlayerJob(player.JobType) : null;

        public static Objects.Cos.JobTransport? GetJobTransport() => Game.Player?.JobTransport;
    }

    public static class LogService
    {
        public static void Debug(string message) => Log.Debug(message);
    }

    public static class PathfindingService
    {
        /// <summary>The second floor of the JG cave (the autowalker's B2 rooms).</summary>
        public const ushort JGB2RegionId = 32774;
    }

    /// <summary>The teleport graph the routing uses: the built one, else one built from the loaded reference data.</summary>
    public static class TeleportGraphService
    {
        public static TeleportGraph? GetOrBuild()
        {
            if (TeleportGraphManager.Current == null && Game.ReferenceManager != null)
                TeleportGraphManager.RebuildFromReference(Game.ReferenceManager);
            return TeleportGraphManager.Current;
        }
    }

    /// <summary>Fortress and guidance regions: none are known in the reference data, so no region is one.</summary>
    public static class Fortress
    {
        public static bool IsInFortressOrGuidance(ushort regionId) => false;
    }

    /// <summary>The connection to the game's agent server, through the proxy.</summary>
    public sealed class AgentClient
    {
        public static AgentClient? Current => Kernel.Proxy is { IsRunning: true } ? new AgentClient() : null;

        public bool IsConnected => Game.Started;
    }

    public static class NullablePositionExtensions
    {
        public static double DistanceTo(this Position? position, Position other) => position!.Value.DistanceTo(other);
    }
}

namespace vBot.Core.Data.Enums
{
    /// <summary>The jobs the gate rules name; PALADIN is the hunter.</summary>
    public enum Job : byte
    {
        None = Objects.JobType.None,
        Trader = Objects.JobType.Trader,
        Thief = Objects.JobType.Thief,
        PALADIN = Objects.JobType.Hunter
    }
}
