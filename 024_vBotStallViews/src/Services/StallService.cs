using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Objects;

namespace vBot.Stall.Services;

/// <summary>
/// The character's stall: create 0x70B1 [title] -> 0xB0B1 [1]; destroy 0x70B2 -> 0xB0B2 [1];
/// changes 0x70BA [type, ...] -> 0xB0BA [1 ok | 2 refused, type]: 1 price [stall slot, u16 quantity,
/// u64 price], 2 add [stall slot, inventory slot, u16 quantity, u64 price], 3 remove [stall slot],
/// 5 open/close [bool]. A sale comes as 0x30B7 [3, stall slot, buyer]. Items beyond the 10 stall
/// slots wait in the queue (SoldItems) until RefreshItems puts them up.
/// </summary>
public static class StallService
{
    public const ushort CreateOpcode = 0x70B1, CreateResponse = 0xB0B1, DestroyOpcode = 0x70B2, DestroyResponse = 0xB0B2;
    public const ushort UpdateOpcode = 0x70BA, UpdateResponse = 0xB0BA, StallAction = 0x30B7;
    public const int SlotCount = 10;

    private static readonly List<StallItem> _items = new();
    private static readonly List<StallItem> _queued = new();
    private static bool _created, _open;

    public static IEnumerable<StallItem> Items { get { lock (_items) return _items.ToList(); } }

    public static IEnumerable<StallItem> SoldItems { get { lock (_queued) return _queued.ToList(); } }

    public static int ItemCount { get { lock (_items) return _items.Count; } }

    public static int SoldCount { get; private set; }

    public static ulong SoldTotal { get; private set; }

    public static bool AlchemyEnabled { get; private set; }

    public static bool IsStallCreated() => _created;

    public static bool IsStallOpen() => _created && _open;

    public static void SetAlchemyEnabled(bool enabled) => AlchemyEnabled = enabled;

    private static bool _initialized;

    /// <summary>
    /// Registers the sale handler once (the plug-in's Initialize), and hands the core's entering the
    /// world (after the character's settings are loaded) and session end to the panel under its own
    /// event names.
    /// </summary>
    public static void Initialize()
    {
        if (_initialized)
            return;
        _initialized = true;
        PacketManager.Register(new StallActionHandler());
        EventManager.SubscribeEvent("OnEnterGame", () => EventManager.FireEvent(ResourceStrings.Event_CharacterLoaded));
        EventManager.SubscribeEvent("OnDisconnected", () => EventManager.FireEvent(ResourceStrings.Event_ConnectionLost));
    }

    public static bool TryCreateStall(string title)
    {
        var packet = new Packet(CreateOpcode);
        packet.WriteString(title);
        if (!Request(packet, CreateResponse, p => p.ReadByte() == 1))
            return false;
        _created = true;
        _open = false;
        lock (_items) _items.Clear();
        EventManager.FireEvent(ResourceStrings.Event_StallItemsChanged);
        return true;
    }

    public static bool TryDestroyStall()
    {
        if (!Request(new Packet(DestroyOpcode), DestroyResponse, p => p.ReadByte() == 1))
            return false;
        _created = _open = false;
        lock (_items) _items.Clear();
        EventManager.FireEvent(ResourceStrings.Event_StallClosed);
        EventManager.FireEvent(ResourceStrings.Event_StallItemsChanged);
        return true;
    }

    public static bool TrySetStallOpen(bool open)
    {
        if (!Update(5, p => p.WriteBool(open)))
            return false;
        _open = open;
        EventManager.FireEvent(open ? ResourceStrings.Event_StallOpened : ResourceStrings.Event_StallClosed);
        return true;
    }

    public static bool TryAddItem(byte inventorySlot, byte stallSlot, ushort quantity, ulong price)
    {
        var item = Game.Player?.Inventory.GetItemBySlot(inventorySlot);
        if (item == null || !Update(2, p => { p.WriteByte(stallSlot); p.WriteByte(inventorySlot); p.WriteUShort(quantity); p.WriteULong(price); }))
            return false;
        lock (_items) _items.Add(new StallItem(item, stallSlot, price, quantity));
        EventManager.FireEvent(ResourceStrings.Event_StallItemsChanged);
        return true;
    }

    public static bool TryRemoveItem(byte stallSlot)
    {
        if (!Update(3, p => p.WriteByte(stallSlot)))
            return false;
        lock (_items) _items.RemoveAll(i => i.StallSlot == stallSlot);
        EventManager.FireEvent(ResourceStrings.Event_StallItemsChanged);
        return true;
    }

    public static bool TryUpdatePrice(byte stallSlot, ulong price, ushort fleaMarketMode)
    {
        StallItem item;
        lock (_items) item = _items.FirstOrDefault(i => i.StallSlot == stallSlot);
        if (item == null || !Update(1, p => { p.WriteByte(stallSlot); p.WriteUShort(item.Quantity); p.WriteULong(price); p.WriteUShort(fleaMarketMode); }))
            return false;
        item.Price = price;
        return true;
    }

    /// <summary>The first stall slot no listed item holds, or byte.MaxValue when all 10 are taken.</summary>
    public static byte GetFreeSlot()
    {
        lock (_items)
            for (byte slot = 0; slot < SlotCount; slot++)
                if (_items.All(i => i.StallSlot != slot))
                    return slot;
        return byte.MaxValue;
    }

    public static void AddSoldItem(StallItem item)
    {
        lock (_queued) _queued.Add(item);
        EventManager.FireEvent(ResourceStrings.Event_StallItemsChanged);
    }

    public static bool RemoveSoldItem(StallItem item)
    {
        lock (_queued) return _queued.Remove(item);
    }

    public static void SetSoldItemPrice(StallItem item, ulong price) => item.Price = price;

    /// <summary>Puts queued items up in the free stall slots, in queue order.</summary>
    public static void RefreshItems()
    {
        foreach (var queued in SoldItems)
        {
            byte slot = GetFreeSlot();
            if (!_created || slot == byte.MaxValue)
                break;
            if (TryAddItem(queued.Slot, slot, queued.Quantity, queued.Price))
                RemoveSoldItem(queued);
        }
    }

    /// <summary>A sale: the item leaves the stall and counts in the statistics.</summary>
    internal static void OnItemSold(byte stallSlot)
    {
        StallItem item;
        lock (_items)
        {
            item = _items.FirstOrDefault(i => i.StallSlot == stallSlot);
            if (item == null)
                return;
            _items.Remove(item);
        }
        SoldCount++;
        SoldTotal += item.Price * item.Quantity;
        EventManager.FireEvent(ResourceStrings.Event_StallItemsChanged);
    }

    private static bool Update(byte type, System.Action<Packet> write)
    {
        var packet = new Packet(UpdateOpcode);
        packet.WriteByte(type);
        write(packet);
        return Request(packet, UpdateResponse, p => p.ReadByte() == 1 && p.ReadByte() == type);
    }

    private static bool Request(Packet packet, ushort responseOpcode, System.Func<Packet, bool> ok)
    {
        var answer = new AwaitCallback(p => ok(p) ? AwaitCallbackResult.Success : AwaitCallbackResult.Fail, responseOpcode);
        PacketManager.SendPacket(packet, PacketDestination.Server, answer);
        return answer.AwaitResponse() == AwaitCallbackResult.Success;
    }

    private sealed class StallActionHandler : IPacketHandler
    {
        public ushort Opcode => StallAction;
        public PacketDestination Destination => PacketDestination.Client;

        public void Invoke(Packet packet)
        {
            if (packet.ReadByte() == 3)
                OnItemSold(packet.ReadByte());
        }
    }
}
