// The other half of PickupManager (PickupManager.cs): the pick-by-move of the quest items, and the
// names the pickup reaches the world by; each forwards to what its callers show it stands for.
using System.Diagnostics;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Components
{
    public partial class PickupManager
    {
        /// <summary>Asks the server to pick the item up (the player walks to it first) and waits for the action to begin.</summary>
        private static bool PickItemByMove(SpawnedItem item, bool usePet)
        {
            var packet = new Packet(PacketHeader.Begin_Action);
            packet.Write((byte)ActionCommandType.Command);
            packet.Write(ActionType.Get);
            packet.Write(ActionTarget.Target);
            packet.Write(item.UniqueId);
            var answer = new AwaitCallback(r => (ActionState)r.Read<byte>() == ActionState.Begin ? AwaitCallbackResult.Success : AwaitCallbackResult.Fail, PacketHeader.Begin_Action);
            Game.Proxy.QueuePacket(packet, PacketDestination.Server, answer);
            return answer.AwaitResponse((int)(VhMath.Distance2D(item.Movement.Source, Game.Movement.Position) * 150 + 80) + 50) == AwaitCallbackResult.Success;
        }
    }

    /// <summary>A millisecond clock that does not wrap.</summary>
    internal static class TimeHelper
    {
        public static long Ticks => Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
    }

    internal static class VhMath
    {
        public static double Distance2D(Position from, Position to) => from.DistanceTo(to);
    }

    /// <summary>The player's movement as the pickup reads it.</summary>
    internal sealed class PlayerMovement
    {
        public Position Position => Game.Player?.Position ?? default;

        public MovementCancel CancelMovement { get; } = new();
    }

    /// <summary>The world model keeps no flight, so there is no landing protection to reset.</summary>
    internal sealed class MovementCancel
    {
        public void ResetProtection() { }
    }

    internal static class InventoryItemDetails
    {
        public static RefObjItem TryGetDetailedItem(this InventoryItem item) => item.Record;

        public static bool IsQuestItem(this RefObjItem item) => item.IsQuest;

        public static bool IsCurrency(this RefObjItem item) => item.IsGold;

        /// <summary>An item's record is never a monster's.</summary>
        public static bool IsStaticMonster(this RefObjItem item) => false;
    }

    /// <summary>The pickup's diagnostics follow the log's debug switch.</summary>
    internal static class Diag
    {
        public static bool Enabled => Log.IsDebugEnabled();

        public static void Debug(string message) => Log.Debug(message);
    }

    /// <summary>How long one pickup session may run; the value is not in the checkout (30 s here).</summary>
    internal static class bBot
    {
        public static class Constants
        {
            public static class Pickup
            {
                public const int LootingTimeoutMs = 30_000;
            }
        }
    }

    internal static class PacketHeader
    {
        public const ushort Begin_Action = Opcodes.Action;
    }

    /// <summary>The action request: [1 command, 2 pick up, 1 on an entity, uint id]; the answer's state 1 is its begin.</summary>
    internal enum ActionCommandType : byte { Command = 1 }

    internal enum ActionType : byte { Get = 2 }

    internal enum ActionTarget : byte { Target = 1 }

    internal enum ActionState : byte { Begin = 1 }
}

namespace vBot.Core.Objects
{
    public partial class Player
    {
        /// <summary>The world model keeps no flight.</summary>
        internal bool Flying => false;

        internal Party.Party PlayerParty => Game.Party;
    }
}

namespace vBot.Core
{
    public static partial class Game
    {
        internal static Network.Proxy Proxy => Kernel.Proxy;

        internal static Components.PlayerMovement Movement { get; } = new();
    }
}
