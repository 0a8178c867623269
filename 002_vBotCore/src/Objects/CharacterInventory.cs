using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Objects;

/// <summary>
/// The character's inventory by slot: slots below 13 are the equipment, the rest the bag. Moves
/// are asked of the server and applied when it answers (ApplyMove).
/// </summary>
public class CharacterInventory : IEnumerable<InventoryItem>
{
    public const byte FirstBagSlot = 13;

    /// <summary>The first slot counted as bag: FirstBagSlot for the character, 0 for a pet's or the storage's items.</summary>
    public byte BagStart { get; set; } = FirstBagSlot;

    private readonly object _lock = new();

    public List<InventoryItem> Items { get; } = new();

    /// <summary>Number of slots, equipment included.</summary>
    public byte Capacity { get; set; } = 45;

    public int Count { get { lock (_lock) return Items.Count(i => i.Slot >= BagStart); } }

    public int FreeSlots => Capacity - BagStart - Count;

    public int? TrueFreeSlotCount => FreeSlots;

    public bool Full => FreeSlots <= 0;

    public bool IsFull => Full;

    public InventoryItem GetItemBySlot(byte slot)
    {
        lock (_lock) return Items.FirstOrDefault(i => i.Slot == slot);
    }

    public InventoryItem GetItemAt(byte slot) => GetItemBySlot(slot);

    public InventoryItem GetItem(byte slot) => GetItemBySlot(slot);

    public InventoryItem GetItem(ItemAddress address) => GetItemBySlot(address.Slot);

    public bool TryGetItem(byte slot, out InventoryItem item) => (item = GetItemBySlot(slot)) != null;

    public InventoryItem GetItem(Func<InventoryItem, bool> predicate)
    {
        lock (_lock) return Items.Where(i => i.Slot >= BagStart).FirstOrDefault(predicate);
    }

    /// <summary>The first bag item of the reference id.</summary>
    public InventoryItem GetItem(uint itemId) => GetItem(i => i.ItemId == itemId);

    public InventoryItem FindItem(Func<InventoryItem, bool> predicate) => GetItem(predicate);

    public List<InventoryItem> GetItems(Func<InventoryItem, bool> predicate = null)
    {
        lock (_lock) return Items.Where(i => i.Slot >= BagStart && (predicate == null || predicate(i))).ToList();
    }

    public List<InventoryItem> GetAllGridInventoryItems() => GetItems();

    public List<InventoryItem> GetNormalPartItems() => GetItems();

    /// <summary>The items worn (slots before the bag).</summary>
    public List<InventoryItem> GetEquippedPartItems()
    {
        lock (_lock) return Items.Where(i => i.Slot < BagStart).ToList();
    }

    public bool IsSorting => IsBusy;

    public InventoryItem GetItem(TypeIdFilter filter) => GetItem(filter.Matches);

    public List<InventoryItem> GetInventoryItems() => GetItems();

    /// <summary>The first bag item whose code name or name is this one (any case).</summary>
    public InventoryItem FindItemByName(string name) => GetItem(i => string.Equals(i.Record?.CodeName, name, StringComparison.OrdinalIgnoreCase)
        || string.Equals(i.Record?.GetRealName(), name, StringComparison.OrdinalIgnoreCase));

    public static byte FirstSlot => FirstBagSlot;

    private int _pendingMoves;
    private DateTime _lastMoveSent;

    /// <summary>
    /// True while moves asked of the server (Sort, MergeStacks) are not all applied, for at most
    /// five seconds after the last one (a refused move is never applied).
    /// </summary>
    public bool IsBusy => _pendingMoves > 0 && DateTime.UtcNow - _lastMoveSent < TimeSpan.FromSeconds(5);

    /// <summary>Set while the inventory must not be rearranged (a trade or stall is open).</summary>
    public bool IsLocked { get; set; }

    /// <summary>
    /// Asks the server to order the bag by TypeID1-4 (ascending or descending) from the first bag
    /// slot on, one move per misplaced item, worked out on a copy of the layout.
    /// </summary>
    public void Sort() => Sort(true);

    public void Order(bool ascending) => Sort(ascending);

    public void Sort(bool ascending)
    {
        List<InventoryItem> sorted;
        Dictionary<InventoryItem, byte> slots;
        lock (_lock)
        {
            var bag = Items.Where(i => i.Slot >= BagStart).ToList();
            var ordered = ascending
                ? bag.OrderBy(i => i.Record?.TypeID1).ThenBy(i => i.Record?.TypeID2).ThenBy(i => i.Record?.TypeID3).ThenBy(i => i.Record?.TypeID4)
                : bag.OrderByDescending(i => i.Record?.TypeID1).ThenByDescending(i => i.Record?.TypeID2).ThenByDescending(i => i.Record?.TypeID3).ThenByDescending(i => i.Record?.TypeID4);
            sorted = ordered.ToList();
            slots = bag.ToDictionary(i => i, i => i.Slot);
        }

        for (int index = 0; index < sorted.Count; index++)
        {
            var item = sorted[index];
            var target = (byte)(BagStart + index);
            var source = slots[item];
            if (source == target)
                continue;
            var occupant = slots.FirstOrDefault(p => p.Value == target).Key;
            if (occupant != null)
                slots[occupant] = source;
            slots[item] = target;
            SendMove(source, target, item.Amount);
        }
    }

    /// <summary>Asks the server to put the last non-full stack of each item onto its first one.</summary>
    public void MergeStacks()
    {
        List<IGrouping<uint, InventoryItem>> groups;
        lock (_lock)
            groups = Items.Where(i => i.Slot >= BagStart && i.Record != null && i.Record.IsStackable && i.Record.MaxStack > i.Amount)
                .OrderBy(i => i.Slot).GroupBy(i => i.ItemId).Where(g => g.Count() >= 2).ToList();
        foreach (var group in groups)
            SendMove(group.Last().Slot, group.First().Slot, group.Last().Amount);
    }

    private void SendMove(byte sourceSlot, byte destinationSlot, ushort amount)
    {
        if (!IsBusy)
            _pendingMoves = 0;
        Interlocked.Increment(ref _pendingMoves);
        _lastMoveSent = DateTime.UtcNow;
        var packet = new Packet(Opcodes.ItemMove);
        packet.WriteByte(0);
        packet.WriteByte(sourceSlot);
        packet.WriteByte(destinationSlot);
        packet.WriteUShort(amount);
        PacketManager.SendPacket(packet, PacketDestination.Server);
    }

    public IEnumerator<InventoryItem> GetEnumerator()
    {
        lock (_lock) return Items.ToList().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>The first free bag slot, or 0xFF when the bag is full.</summary>
    public byte GetFreeSlot()
    {
        lock (_lock)
            for (byte slot = BagStart; slot < Capacity; slot++)
                if (Items.All(i => i.Slot != slot))
                    return slot;
        return 0xFF;
    }

    /// <summary>The equipment slot an item goes to: the one its type names (TypeID4 for weapons and armour).</summary>
    public byte GetEquipSlot(InventoryItem item) => (byte)Math.Min(FirstBagSlot - 1, (int)(item.Record?.TypeID4 ?? 0));

    /// <summary>Asks the server to move (part of) a stack; false when there is nothing at the source slot.</summary>
    public bool MoveItem(byte sourceSlot, byte destinationSlot, ushort amount)
    {
        var item = GetItemBySlot(sourceSlot);
        if (item == null || sourceSlot == destinationSlot)
            return false;
        var packet = new Packet(Opcodes.ItemMove);
        packet.WriteByte(0);
        packet.WriteByte(sourceSlot);
        packet.WriteByte(destinationSlot);
        packet.WriteUShort(amount == 0 ? item.Amount : amount);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }

    /// <summary>
    /// Applies a move the server confirmed: onto an empty slot the stack (or part of it) moves;
    /// onto the same item the amounts stack up to the item's maximum; onto another item the two swap.
    /// </summary>
    public void ApplyMove(byte sourceSlot, byte destinationSlot, ushort amount)
    {
        lock (_lock)
        {
            if (_pendingMoves > 0)
                _pendingMoves--;
            var source = Items.FirstOrDefault(i => i.Slot == sourceSlot);
            if (source == null)
                return;
            var target = Items.FirstOrDefault(i => i.Slot == destinationSlot);
            if (amount == 0 || amount > source.Amount)
                amount = source.Amount;

            if (target == null)
            {
                if (amount == source.Amount)
                    source.Slot = destinationSlot;
                else
                {
                    source.Amount -= amount;
                    Items.Add(new InventoryItem { Slot = destinationSlot, ItemId = source.ItemId, Amount = amount, Durability = source.Durability, OptLevel = source.OptLevel });
                }
            }
            else if (target.ItemId == source.ItemId && (source.Record?.IsStackable ?? false))
            {
                var room = Math.Max(0, (source.Record.MaxStack > 0 ? source.Record.MaxStack : ushort.MaxValue) - target.Amount);
                var moved = (ushort)Math.Min(amount, room);
                target.Amount += moved;
                source.Amount -= moved;
                if (source.Amount == 0)
                    Items.Remove(source);
            }
            else
            {
                target.Slot = sourceSlot;
                source.Slot = destinationSlot;
            }
        }
    }

    /// <summary>Sets a slot's amount after a use; an amount of 0 empties the slot.</summary>
    public void UpdateAmount(byte slot, ushort amount)
    {
        lock (_lock)
        {
            var item = Items.FirstOrDefault(i => i.Slot == slot);
            if (item == null)
                return;
            item.Amount = amount;
            if (amount == 0)
                Items.Remove(item);
        }
    }

    public void Add(InventoryItem item)
    {
        lock (_lock)
        {
            Items.RemoveAll(i => i.Slot == item.Slot);
            Items.Add(item);
        }
    }

    public void Clear()
    {
        lock (_lock) Items.Clear();
    }
}
