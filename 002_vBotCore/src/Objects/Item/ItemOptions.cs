using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Objects.Item;

// What an inventory item carries beyond its slot, id and amount: magic options, binding options,
// attributes, its state and its rental terms.

/// <summary>A magic option on an item: the option's reference id and its value.</summary>
public class MagicOptionInfo
{
    public uint Id { get; set; }

    public uint Value { get; set; }

    public RefMagicOpt Record => Game.ReferenceManager?.GetMagicOption(Id);

    public override string ToString() => $"{Record?.Group ?? Id.ToString()} {Value}";
}

/// <summary>A binding option (socket, advanced elixir) on an item.</summary>
public class BindingOption
{
    public byte Type { get; set; }

    public byte Slot { get; set; }

    public uint Id { get; set; }

    public uint Value { get; set; }

    public override string ToString() => $"{Type}/{Slot}: {Id} {Value}";
}

/// <summary>The item's attribute (white) stats, packed in one value.</summary>
public class ItemAttributesInfo
{
    public ulong Value { get; set; }

    public override string ToString() => Value.ToString();
}

public enum InventoryItemState : byte
{
    Normal = 0,
    Locked = 1
}

/// <summary>The rental terms of a time-limited item.</summary>
public class ItemRentInfo
{
    public uint BeginTime1 { get; set; }
    public ushort BeginTime2 { get; set; }
    public ulong PaymentTime1 { get; set; }
    public ulong PaymentTime2 { get; set; }
    public ushort PaymentIntervalMinute { get; set; }
    public ulong EndTime1 { get; set; }
    public ulong EndTime2 { get; set; }
}
