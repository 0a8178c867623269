using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Core.Objects.Spawn;

// Small classes the script commands call and no file declares; each forwards to what its callers
// show it stands for.

namespace vBot.Core
{
    public static partial class StringChecks
    {
        public static bool IsBlank(string text) => string.IsNullOrWhiteSpace(text);
    }

    public static partial class Logger2
    {
        public static void Write(string message) => vBot.Core.Log.Notify(message);
    }

    public static partial class Log
    {
        public static void WriteAction(string message) => Notify(message);
    }
}

namespace vBot.Core.Components.Scripting
{
    /// <summary>
    /// Plain stand-in for a hidden number table: the values are not in the checkout and are not
    /// decoded; each is returned as its id in the asked number type (GetInt(142) gives 142).
    /// </summary>
    internal static class ConstantCodec
    {
        public static int GetInt(int id) => id;
        public static int GetInt32(int id) => id;
        public static double GetDouble(int id) => id;
    }

    internal static class Character
    {
        public static Player Player => Game.Player;
    }

    internal static class LatencyProbe
    {
        public static double GetRoundTripMs(double fallbackMs) => MovementTelemetry.GetRoundTripMs(fallbackMs);
    }

    /// <summary>The script walker's millisecond clock.</summary>
    internal static class WatchDog
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        public static double ElapsedMilliseconds => Clock.Elapsed.TotalMilliseconds;
    }

    /// <summary>The walk speed the server set for the character.</summary>
    internal static class ResendPacketsThrottler
    {
        public static double MachineSetSpeed => Game.Player?.RawSpeed ?? 0;

        /// <summary>No resend tick is kept between two script walks.</summary>
        public static void ClearTickDuringTwoScriptWalk() { }
    }

    internal static class WalkScripted
    {
        public static bool Walk(Player player, Position target, bool send, bool local) => player.MoveTo(target);
    }

    /// <summary>No movement lock is known beside the states DescribeBlockingState reads.</summary>
    internal static class EffectChecker
    {
        public static bool IsMovementLocked(Player player) => false;
    }

    /// <summary>The running script's context for the walk log lines; the core runs none itself.</summary>
    internal static class ScriptContext
    {
        public static string Describe() => string.Empty;
        public static string GetStatusText() => string.Empty;
    }

    /// <summary>The client's render rate; the proxy does not see it.</summary>
    internal static class SpeedSource
    {
        public static double GetCurrent() => 0;
    }

    /// <summary>The nominal rate: the current one within the two bounds.</summary>
    internal static class LeadCalculator
    {
        public static double Calculate(double value, double min, double max) => Math.Max(min, Math.Min(max, value));
    }
}

namespace vBot.Core.Components.Scripting.Commands
{
    /// <summary>A script command's busy flag, and the arguments it needs: one per argument it describes.</summary>
    internal static class CommandState
    {
        public static int GetRequiredArgumentsCount(IScriptCommand command) => command.Arguments?.Count ?? 0;

        public static void SetIsBusy(IScriptCommand command, bool busy = true) => command.GetType().GetProperty(nameof(IScriptCommand.IsBusy)).SetValue(command, busy);
    }

    /// <summary>After a buy timed out: the buy by name registers no awaited answer (NPCShop.Buy only sends), so none is left to drop.</summary>
    internal static class HookCleanup
    {
        public static void Run() { }
    }


    internal static class ScriptLog
    {
        public static void Write(LogLevel level, string message) => Log.Write(level, message);
    }

    internal static class PlayerAccess
    {
        public static Player Get() => Game.Player;
    }

    internal static class BotController
    {
        public static Bot Get() => Kernel.Bot;
    }

    /// <summary>Nothing of the bot's is handed over before the wait.</summary>
    internal static class StaticHolder493
    {
        public static void Handle(Bot bot) { }
    }

    /// <summary>The player can move: it is not dead.</summary>
    internal static class Holder334
    {
        public static bool Check(Player player) => player.State.LifeState != LifeState.Dead;
    }

    internal static class TimeComparer
    {
        public static bool IsBefore(DateTime time, DateTime deadline) => time < deadline;
    }

    internal static class PathMath
    {
        public static double Distance(ref Position from, Position to) => from.DistanceTo(to);
    }

    /// <summary>
    /// The protocol generation of the client: the index of the client version, oldest first
    /// (Game.ClientVersion).
    /// </summary>
    internal static class ByteSource
    {
        public static int GetProtocolVersion() => Array.IndexOf(Enum.GetValues(typeof(Game.ClientVersion)), Game.ClientType);
        public static int Get() => GetProtocolVersion();
    }

    internal static class PacketDispatcher
    {
        public static void SendPacket(Packet packet, PacketDestination destination) => PacketManager.SendPacket(packet, destination);
    }

    internal static class PacketDestinationSender
    {
        public static void Send(Packet packet, PacketDestination destination, AwaitCallback[] callbacks) => PacketManager.SendPacket(packet, destination, callbacks);
    }

    internal static class PacketFactory
    {
        public static Packet Create(ushort opcode) => new Packet(opcode);
    }

    /// <summary>Plain stand-in for a hidden opcode: made from the holder's own number alone.</summary>
    internal static class SharedSlot141
    {
        public static ushort Get() => 141;
    }

    internal static class SkillPacketWriter
    {
        public static void Write(Packet packet, uint value) => packet.WriteUInt(value);
    }

    internal static class PacketByteWriter
    {
        public static void Write(Packet packet, byte value) => packet.WriteByte(value);
    }

    internal static class EntityIdReader
    {
        public static uint GetId(SpawnedEntity entity) => entity.UniqueId;
    }

    internal static class CallbackRegistrar
    {
        public static AwaitCallback Create(Func<Packet, AwaitCallbackResult> check, ushort opcode) => new AwaitCallback(check, opcode);
    }

    internal static class CallbackTimeoutSetter
    {
        public static AwaitCallbackResult Wait(AwaitCallback callback, int timeoutMs) => callback.AwaitResponse(timeoutMs);
    }

    internal static class ReferenceLookup
    {
        public static RefObjChar Get(SpawnedBionic bionic) => bionic.Record;
    }

    internal static class MoveRequester
    {
        public static bool MoveTo(Player player, Position destination, bool send, bool local) => player.MoveTo(destination);
    }

    /// <summary>An NPC can be talked to while it is spawned.</summary>
    internal static class Npcs
    {
        public static bool IsAvailableToInteraction(SpawnedEntity entity) => SpawnManager.TryGetEntity(entity.UniqueId, out _);
    }

    internal static class JobTransportLookup
    {
        public static Cos Get(Player player) => player?.JobTransport;
    }

    internal static class PetAccess
    {
        public static Cos Get(Player player) => player?.Transport;
    }

    internal static class FellowLookup
    {
        public static Cos Get(Player player) => player?.Fellow;
    }

    internal static class GrowthLookup
    {
        public static Cos Get(Player player) => player?.Growth;
    }

    internal static class AbilityResolver
    {
        public static Cos Get(Player player) => player?.Cos as Ability;
    }

    /// <summary>The player walks to the pet.</summary>
    internal static class Holder332
    {
        public static bool Follow(Cos cos) => cos.Bionic != null && (Game.Player?.MoveTo(cos.Bionic.Movement.Source) ?? false);
    }

    internal static class NameNormalizer
    {
        public static string Normalize(string name) => name.Trim();
    }

    internal static class ItemSearch
    {
        public static InventoryItem Find(IEnumerable<InventoryItem> items, Func<InventoryItem, bool> match) => items?.FirstOrDefault(match);
    }

    internal static class InventoryManager
    {
        public static CharacterInventory Get(Player player) => player?.Inventory;
    }

    internal static class InventoryItemGetter
    {
        public static RefObjItem Get(InventoryItem item) => item.Record;
    }

    internal static class ItemNameFormatter
    {
        public static string Format(RefObjItem item, bool displayRarity) => item.GetRealName(displayRarity);
    }

    internal static class ItemSlotReader
    {
        public static byte Get(InventoryItem item) => item.Slot;
    }

    internal static class ItemUsage
    {
        public static bool Use(InventoryItem item, int amount) => item.Use(amount);
    }
}
