using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Objects;

/// <summary>An item in the character's inventory: its slot, reference id and amount.</summary>
public class InventoryItem
{
    public byte Slot { get; set; }

    /// <summary>Reference id of the item (RefObjItem).</summary>
    public uint ItemId { get; set; }

    public uint Id => ItemId;

    public uint ID => ItemId;

    public uint ItemID => ItemId;

    public byte SlotIndex => Slot;

    public ushort Amount { get; set; }

    public ushort Quantity { get => Amount; set => Amount = value; }

    public uint Durability { get; set; }

    public byte OptLevel { get; set; }

    /// <summary>The reference record, or null when the reference data lacks the id.</summary>
    public RefObjItem Record => Game.ReferenceManager?.GetRefItem(ItemId);

    public RefObjItem RefItem => Record;

    public RefObjItem RefObjItem => Record;

    public RefObjItem Reference => Record;

    public RefObjItem Data => Record;

    public RefObjItem ReferenceObject => Record;

    public RefObjItem RefObj => Record;

    public RefObjItem Definition => Record;

    public ObjectRarity Rarity => Record?.Rarity ?? default;

    /// <summary>Asks the server to use the item; the inventory changes when it answers.</summary>
    public bool Use() => UseTo(0);

    /// <summary>Uses the item amount times, one use per packet.</summary>
    public bool Use(int amount)
    {
        for (int i = 0; i < amount; i++)
            if (!Use())
                return false;
        return true;
    }

    /// <summary>Uses the item on a target (a pet's unique id); 0 is no target.</summary>
    public bool UseTo(uint targetUniqueId)
    {
        if (Amount == 0)
            return false;
        var packet = new Packet(Opcodes.ItemUse);
        packet.WriteByte(Slot);
        packet.WriteUInt(targetUniqueId);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }

    /// <summary>
    /// Uses a teleport rune: the option says where to (a saved place, or an optional teleport whose id
    /// follows; -1 sends none).
    /// </summary>
    public bool Use(byte option, int index)
    {
        if (Amount == 0)
            return false;
        var packet = new Packet(Opcodes.ItemUse);
        packet.WriteByte(Slot);
        packet.WriteByte(option);
        if (index >= 0)
            packet.WriteUInt((uint)index);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }

    /// <summary>Moves the item to the first equipment slot free for it (slots below 13 are equipment).</summary>
    /// <summary>Equips the item; secondary puts it in the given slot instead of its own.</summary>
    public bool Equip(bool secondary, byte slot) => secondary ? Game.Player?.Inventory.MoveItem(Slot, slot, Amount) ?? false : Equip();

    public bool Equip() => Game.Player?.Inventory.MoveItem(Slot, Game.Player.Inventory.GetEquipSlot(this), Amount) ?? false;

    /// <summary>byte slot, uint item id, ushort amount, uint durability, byte plus.</summary>
    public static InventoryItem FromPacket(Packet packet) => new()
    {
        Slot = packet.ReadByte(),
        ItemId = packet.ReadUInt(),
        Amount = packet.ReadUShort(),
        Durability = packet.ReadUInt(),
        OptLevel = packet.ReadByte()
    };

    /// <summary>The item in that slot of the inventory, or null.</summary>
    public static InventoryItem FromSlotIndex(CharacterInventory inventory, byte slot) => inventory?.GetItemBySlot(slot);

    public byte ItemPlus => OptLevel;

    public ushort StackCount => Amount;

    public ushort StackSize => Amount;

    /// <summary>True when the stack holds the item's maximum.</summary>
    public bool HasFullStack => Record != null && Amount >= Record.MaxStack;

    public uint OptMagicParam { get; set; }

    public List<Item.MagicOptionInfo> MagicOptions { get; set; } = new();

    public List<Item.BindingOption> BindingOptions { get; set; } = new();

    public Item.ItemAttributesInfo AttributeMagicOption { get; set; } = new();

    public ushort SocketAwakening { get; set; }

    public Item.InventoryItemState State { get; set; }

    public bool IsOldAccessory { get; set; }

    /// <summary>The rental terms; null for an item that is not rented.</summary>
    public Item.ItemRentInfo RentInfo { get; set; }

    public override string ToString() => $"{Slot}: {Record?.GetRealName() ?? ItemId.ToString()} x{Amount}";
}
