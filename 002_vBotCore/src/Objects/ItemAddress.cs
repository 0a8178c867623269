namespace vBot.Core.Objects;

/// <summary>Where an item sits: its container, its slot and its place in the slot's grid; the character's items are found by the slot.</summary>
public readonly record struct ItemAddress(byte Container, byte Slot, byte Row, byte Column);

public partial class Player
{
    /// <summary>The worn items: the inventory, whose slots before the bag are the equipment.</summary>
    public CharacterInventory Equipment => Inventory;
}
