using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Inventory;

namespace vBot.Core.Network.Handler.Agent.Shop;

/// <summary>The storage's gold, the first packet of an opened storage: the player's storage starts anew.</summary>
internal class StorageGoldHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.StorageGold;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (Game.Player != null)
            Game.Player.Storage = new Storage { Gold = packet.ReadULong() };
    }
}

/// <summary>The storage's items: byte capacity, byte count, the items (InventoryItem.FromPacket).</summary>
internal class StorageItemsHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.StorageItems;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (Game.Player == null)
            return;
        var storage = Game.Player.Storage ??= new Storage();
        storage.Capacity = packet.ReadByte();
        storage.Clear();
        for (int count = packet.ReadByte(); count > 0; count--)
            storage.Add(InventoryItem.FromPacket(packet));
    }
}

/// <summary>
/// Storage moves the server confirmed (0xB034 [1, type, ...]): 1 within the storage (from, to, u16
/// amount), 2 inventory to storage and 3 storage to inventory (from, to), gold 11 out of and 12 into
/// the storage (u64 amount; the purse comes as Opcodes.Gold).
/// </summary>
internal class StorageMoveHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.ItemMoveResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var player = Game.Player;
        var storage = player?.Storage;
        if (packet.ReadByte() != 1 || storage == null)
            return;
        switch (packet.ReadByte())
        {
            case 1:
                storage.ApplyMove(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort());
                break;
            case 2:
                Transfer(player.Inventory, storage, packet.ReadByte(), packet.ReadByte());
                break;
            case 3:
                Transfer(storage, player.Inventory, packet.ReadByte(), packet.ReadByte());
                break;
            case 11:
                storage.Gold -= packet.ReadULong();
                break;
            case 12:
                storage.Gold += packet.ReadULong();
                break;
        }
    }

    private static void Transfer(CharacterInventory from, CharacterInventory to, byte source, byte target)
    {
        var item = from.GetItemBySlot(source);
        if (item == null)
            return;
        to.Add(new InventoryItem { Slot = target, ItemId = item.ItemId, Amount = item.Amount, Durability = item.Durability, OptLevel = item.OptLevel });
        from.UpdateAmount(source, 0);
    }
}
