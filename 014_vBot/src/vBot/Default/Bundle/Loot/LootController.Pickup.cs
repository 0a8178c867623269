using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Default.Bundle.Loot
{
    /// <summary>Picks up what the loot settings allow, one item at a time.</summary>
    partial class LootController
    {
        /// <summary>Items asked for and not gone yet; Stop forgets them.</summary>
        internal static HashSet<uint> Pending { get; } = new();

        private const ushort ActionOpcode = 0x7074;
        private const float PickupRange = 50f;

        internal void Apply(LootSettings loaded) => Settings = loaded;

        /// <summary>
        /// Asks for the nearest free item in range: gold with LootGold, other items with LootItems;
        /// at most one request a second.
        /// </summary>
        public void Invoke()
        {
            if (settings is not { AutoLoot: true } || Game.Player == null || DateTime.Now - timestamp < TimeSpan.FromSeconds(1))
                return;

            if (!SpawnManager.TryGetEntities<SpawnedItem>(i => !Pending.Contains(i.UniqueId) && (!i.HasOwner || i.OwnerJID == Game.Player.UniqueId) && i.DistanceToPlayer <= PickupRange
                && ((i.Record?.IsGold ?? false) ? settings.LootGold : settings.LootItems), out var items) || items.Count == 0)
                return;

            var item = items.OrderBy(i => i.DistanceToPlayer).First();
            Pending.Add(item.UniqueId);
            timestamp = DateTime.Now;
            var packet = new Packet(ActionOpcode);
            packet.WriteByte(1);
            packet.WriteByte(2);
            packet.WriteByte(1);
            packet.WriteUInt(item.UniqueId);
            PacketManager.SendPacket(packet, PacketDestination.Server);
        }
    }
}
