using System.Numerics;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Core.Navigation
{
    /// <summary>What the walking code reads from the reference data.</summary>
    public static class AutoWalkServices
    {
        public static TeleportCatalogue TeleportCatalogue { get; } = new();
    }

    /// <summary>The teleports and links of the loaded reference data, with each teleport's place and NPC.</summary>
    public sealed class TeleportCatalogue
    {
        public sealed record Teleport(uint ID, Position Position, RefObjChar? AssociatedCharacter);

        public IReadOnlyList<Teleport> GetTeleports()
            => Game.ReferenceManager?.GetTeleports()
                   .Select(t => new Teleport(t.ID, new Position(new Region(t.GenRegionID), t.GenPos_X, t.GenPos_Z, t.GenPos_Y), Game.ReferenceManager.GetCharObj(t.AssocRefObjId)))
                   .ToList()
               ?? new List<Teleport>();

        public IReadOnlyList<RefTeleportLink> GetTeleportLinks() => Game.ReferenceManager?.GetTeleportLinks() ?? new List<RefTeleportLink>();
    }

    /// <summary>Preferred dungeon floors by height; no region has a hint yet, so the search picks the nearest node's floor.</summary>
    public static class QuestMasterData
    {
        public static class FloorHints
        {
            public static int? GetPreferredFloor(ushort regionId, float height) => null;
        }
    }

    public static class DebugLogger
    {
        public static void Log(string message) => vBot.Core.Log.Debug(message);
    }

    /// <summary>Region names and grid places, from the region reference data.</summary>
    public static class NtwMapStore
    {
        public static string? GetAreaNameForRegion(ushort regionId) => Client.RefRegionManager.GetAreaName(regionId);

        public static (byte x, byte z)? GetWidePosition(ushort regionId)
            => Client.RefRegionManager.GetCoordinates(regionId) is { } c ? (c.X, c.Y) : null;
    }

    internal static class Constants
    {
        public static class ConfigKeys
        {
            public static class Navigation
            {
                public const string TeleportPenalty = "Navigation.TeleportPenalty";
            }
        }

        public static class Navigation
        {
            /// <summary>No extra cost for a teleport unless the setting gives one.</summary>
            public const float DefaultTeleportPenalty = 0f;
        }
    }

    /// <summary>World-object position file names (Pather files) under the configuration folder.</summary>
    internal static class BasicHeightmapAndMesh
    {
        public const string User = "User";
        public const string Folder = "Pather";
        public const string SubpathUser = "User.Pather.txt";
        public const string SubpathProject = "Project.Pather.txt";
    }

    internal static class ConsoleLogger
    {
        public static void Info(string message) => vBot.Core.Log.Notify(message);

        public static void Warn(string message) => vBot.Core.Log.Warn(message);

        public static void Debug(string message) => vBot.Core.Log.Debug(message);
    }

    /// <summary>Awaits a packet: registers the callback before the request that it answers goes out.</summary>
    internal static class CallbackFactory
    {
        public static Network.AwaitCallback For(ushort opcode, Func<Network.Packet, Network.AwaitCallbackResult> check)
        {
            var callback = new Network.AwaitCallback(check, opcode);
            Network.PacketManager.AddCallback(callback);
            return callback;
        }
    }

    /// <summary>A teleport's NPC code name (its associated object), from the reference data.</summary>
    public static class DynamicFlightTeleportInfo
    {
        public static string GetNpcCodeName(uint teleportId)
            => Game.ReferenceManager?.GetTeleports().FirstOrDefault(t => t.ID == teleportId)?.AssocRefObjCodeName ?? string.Empty;

        public static string NormalizeCodeName(string codeName) => string.IsNullOrWhiteSpace(codeName) ? string.Empty : codeName.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Using a teleporter NPC: select it (CustomOpcodes.Select, answered by SelectResultOpcode: 1 on
    /// success, else 2 and an error code), then ask for the destination (CustomOpcodes.Teleport:
    /// the NPC's unique id, 2, the target teleport id).
    /// </summary>
    public static class TeleportNpc
    {
        public static ushort SelectResultOpcode => (ushort)(Network.CustomOpcodes.Select + 0x4000);

        public static Task InteractAsync(uint npcUniqueId, uint targetTeleportId)
        {
            var select = new Network.Packet(Network.CustomOpcodes.Select);
            select.WriteUInt(npcUniqueId);
            Network.PacketManager.SendPacket(select, Network.PacketDestination.Server);
            var teleport = new Network.Packet(Network.CustomOpcodes.Teleport);
            teleport.WriteUInt(npcUniqueId);
            teleport.WriteByte(2);
            teleport.WriteUInt(targetTeleportId);
            Network.PacketManager.SendPacket(teleport, Network.PacketDestination.Server);
            return Task.CompletedTask;
        }
    }

    /// <summary>The reference object of a spawned NPC (its code name and names).</summary>
    public static class SpawnedBionicExtensions
    {
        public static RefObjChar? GameObject(this Objects.Spawn.SpawnedBionic bionic) => bionic.Record;
    }

    internal static class RegionLookup
    {
        public static Region spp(ushort regionId) => new(regionId);
    }
}

namespace vBot.Core
{
    public static partial class Constant
    {
        /// <summary>The program's configuration folder (config/ beside the program).</summary>
        public static string ConfigurationFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
    }
}
