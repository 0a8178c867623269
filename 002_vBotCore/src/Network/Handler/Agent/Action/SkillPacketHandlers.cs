/*
 * Keeps each spawned entity's InventoryItemPerks dictionary, keyed by item unique id, in step with
 * client-bound packets. One handler adds or overwrites a perk and the other removes it. Both read
 * a runtime id first and quietly ignore packets for entities SpawnManager does not know.
 */
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class ItemPerkAddHandler : IPacketHandler
{
    public void Invoke(Packet packet)
    {
        uint runtimeId = packet.ReadUInt32();
        uint perkId = packet.ReadUInt32();
        uint itemUniqueId = packet.ReadUInt32();
        uint type = packet.ReadUInt32();
        uint value = packet.ReadUInt32();

        if (!SpawnManager.TryGetEntity<SpawnedEntity>(runtimeId, out var entity))
            return;

        // An existing entry keeps its original perk id; only its type and value are replaced.
        if (entity.State.InventoryItemPerks.ContainsKey(itemUniqueId))
        {
            entity.State.InventoryItemPerks[itemUniqueId].SetType(type);
            entity.State.InventoryItemPerks[itemUniqueId].SetValue(value);
            App.Core.Logger.Development("[Reference] Updated item perk {1} of {0}.", runtimeId, itemUniqueId);
            return;
        }

        // A new entry takes the perk id, value and type from the packet. For example, item 500
        // with perk 7 becomes key 500 mapped to a perk with id 7.
        var itemPerk = new ItemPerk();
        itemPerk.SetId(perkId);
        itemPerk.SetValue(value);
        itemPerk.SetType(type);
        entity.State.InventoryItemPerks.Add(itemUniqueId, itemPerk);
        App.Core.Logger.Development("[Reference] Added item perk {1} to {0}.", runtimeId, itemUniqueId);
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(369);
    public PacketDestination Destination => PacketDestination.Client;
}

internal class ItemPerkUpdateHandler : IPacketHandler
{
    public void Invoke(Packet packet)
    {
        uint runtimeId = packet.ReadUInt32();
        // This field sits between the runtime id and the item id and is read only to move past it.
        packet.ReadUInt32();
        uint itemUniqueId = packet.ReadUInt32();

        if (!SpawnManager.TryGetEntity<SpawnedEntity>(runtimeId, out var entity))
            return;

        // An unknown item id only logs a warning and leaves the dictionary unchanged.
        if (!entity.State.InventoryItemPerks.TryGetValue(itemUniqueId, out var itemPerk))
        {
            App.Core.Logger.Warning($"[Reference] Couldn't find the item perk {itemUniqueId} of {runtimeId}.");
            return;
        }

        entity.State.InventoryItemPerks.Remove(itemUniqueId);
        App.Core.Logger.Development("[Reference] Removed item perk {1} from {0}.", runtimeId, itemPerk);
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(370);
    public PacketDestination Destination => PacketDestination.Client;
}
