/*
 * Supplies stateless predicates and key selectors over inventory items and queue entries through
 * one shared instance, plus a dialog that confirms a queue start. Item tests split on
 * CharacterInventory.FirstBagSlot: slots at or above it are bag items and slots below it are worn
 * ones. When Record is null, record lookups fall back to false, zero or the item id. The dialog
 * only shows the flags its caller passes in.
 */
using vBot.Alchemy.Queue;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views;

/// <summary>The view's item and queue predicates and keys (used as method groups).</summary>
internal sealed class FilterCache
{
    /// <summary>
    /// The class has no fields besides this one, so a single shared instance serves every caller.
    /// </summary>
    public static readonly FilterCache Instance = new();

    /// <summary>
    /// Falls back to the item id when there is no record or GetName returns null, so the name keys
    /// are never null.
    /// </summary>
    private static string Name(InventoryItem item) => item.Record?.GetName(false) ?? item.ItemId.ToString();

    public bool CanDismantle2(InventoryItem item) => item.Slot >= CharacterInventory.FirstBagSlot && (item.Record?.IsDismantleable() ?? false);
    public bool HasQuantity2(InventoryItem item) => item.Amount > 0;
    public byte GetItemLevel2(InventoryItem item) => item.Record?.ReqLevel1 ?? 0;
    public string GetItemKey2(InventoryItem item) => Name(item);
    public byte GetBaseLevel2(InventoryItem item) => GetItemLevel2(item);
    /// <summary>
    /// Appends the amount, so the same item in different stack sizes gives different keys; an
    /// Amount of 5 ends in " x5".
    /// </summary>
    public string GetFullKey2(InventoryItem item) => $"{Name(item)} x{item.Amount}";
    public bool IsStackableMaterial2(InventoryItem item) => item.Record?.IsStackable ?? false;
    public byte GetStackLevel2(InventoryItem item) => GetItemLevel2(item);
    public string GetPartialKey2(InventoryItem item) => Name(item);

    /// <summary>Equipment in the bag, and equipment worn.</summary>
    public bool IsSalvageable2(InventoryItem item) => item.Slot >= CharacterInventory.FirstBagSlot && (item.Record?.IsEquip ?? false);
    /// <summary>
    /// Uses the same equipment test as IsSalvageable2, but only for slots below the first bag slot.
    /// </summary>
    public bool IsAlchemyIngredient2(InventoryItem item) => item.Slot < CharacterInventory.FirstBagSlot && (item.Record?.IsEquip ?? false);
    /// <summary>
    /// Returns the slot number, not ReqLevel1, so grouping by this key puts each slot in its own
    /// group.
    /// </summary>
    public byte GetIngredientLevel2(InventoryItem item) => item.Slot;
    public InventoryItem FirstInGroup2(IGrouping<byte, InventoryItem> group) => group.First();
    public byte GetGroupLevel2(InventoryItem item) => item.Slot;

    /// <summary>
    /// Any status other than these three counts as inactive.
    /// </summary>
    public bool IsActiveQueueEntry2(QueueItem item) => item.Status is QueueStatus.Pending or QueueStatus.Active or QueueStatus.Processing;
    public byte GetQueueItemLevel2(QueueItem item) => item.Item.Slot;
    public string PhaseName2(AlchemyPhase phase) => phase.ToString();
    public bool IsPending2(QueueItem item) => item.Status == QueueStatus.Pending;
    public bool IsQueueReady2(QueueItem item) => item.Phases.Count > 0;
    /// <summary>
    /// Judged only by the current phase, whatever Status holds.
    /// </summary>
    public bool IsQueueFinished2(QueueItem item) => item.CurrentPhase == AlchemyPhase.Potion_SelectPotion;
    /// <summary>
    /// A null or empty FailReason means the entry has not failed.
    /// </summary>
    public bool IsQueueFailed(QueueItem item) => !string.IsNullOrEmpty(item.FailReason);
}

/// <summary>The Start confirmation: how many entries will run and in which states they are.</summary>
internal sealed class AlchemyQueueForm : Form
{
    /// <summary>
    /// The message gains one line per flag; for example, hasReady false with hasFailed true adds
    /// the no-steps line and then the failed line.
    /// </summary>
    public AlchemyQueueForm(Main owner, int count, bool hasReady, bool hasFinished, bool hasFailed)
    {
        Text = "Alchemy";
        ClientSize = new Size(320, 130);
        StartPosition = FormStartPosition.CenterParent;
        var text = $"Start Alchemy with {count} queued item(s)?";
        if (!hasReady)
            text += "\nNo entry has steps to run.";
        if (hasFinished)
            text += "\nSome entries have no step left.";
        if (hasFailed)
            text += "\nSome entries failed before.";
        Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(296, 70) });
        var yes = new Button { Text = "Start", DialogResult = DialogResult.Yes, Location = new Point(152, 90) };
        var no = new Button { Text = "Cancel", DialogResult = DialogResult.No, Location = new Point(234, 90) };
        Controls.Add(yes);
        Controls.Add(no);
        // Enter returns Yes and Escape returns No, matching what the two buttons return.
        AcceptButton = yes;
        CancelButton = no;
    }
}
