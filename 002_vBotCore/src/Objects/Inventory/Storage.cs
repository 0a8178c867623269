namespace vBot.Core.Objects.Inventory;

/// <summary>The character's storage at an NPC, as the server sent it when it was opened: its gold and its items by slot (from 0).</summary>
public class Storage : CharacterInventory
{
    public Storage()
    {
        BagStart = 0;
        Capacity = 150;
    }

    public ulong Gold { get; set; }

    /// <summary>The index-th item in slot order.</summary>
    public InventoryItem this[int index] => this.OrderBy(i => i.Slot).ElementAtOrDefault(index);
}
