/*
 * Keeps one shared, ordered list of alchemy queue items and processes them one at a time. Enqueue
 * rejects a second pending entry for the same inventory slot and gives each item a rising
 * Position, and MoveUp and MoveDown swap both list order and Position. Halt starts a run by
 * activating the lowest-position pending item, and each later call to Advance or FailCurrent
 * closes the current item and activates the next one. Stop returns an active item to pending, and
 * ValidateItems fails entries whose slot is empty in the player's inventory.
 */
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Alchemy.Queue;

/// <summary>
/// Manages the Alchemy queue — the ordered list of items to process.
/// The queue processes one item at a time: process → mark complete → next.
/// </summary>
public class CraftQueue
{
    /// <summary>
    /// Created on first access of Instance; since the constructor is private, this is the only
    /// instance.
    /// </summary>
    private static CraftQueue? _instance;
    public static CraftQueue Instance => _instance ??= new CraftQueue();

    private readonly List<QueueItem> _items = new();
    /// <summary>
    /// The item being processed; Halt, Advance and FailCurrent set it, and Stop, Reset or removing
    /// that item clear it.
    /// </summary>
    private QueueItem? _activeItem;
    /// <summary>
    /// Halt sets this and only Stop clears it; Advance and FailCurrent do not read it.
    /// </summary>
    private bool _isRunning;

    private CraftQueue()
    {
    }

    // --- Queries ---

    public IReadOnlyList<QueueItem> ReadOnlyItems => _items.AsReadOnly();
    public IReadOnlyList<QueueItem> GetQueue() => ReadOnlyItems;
    public QueueItem? CurrentItem => _activeItem;
    /// <summary>
    /// True from Halt until Stop, while a run is in progress.
    /// </summary>
    public bool IsHalted => _isRunning;
    public int ItemCount => _items.Count;
    public int CompletedCount => _items.Count(i => i.Status == QueueStatus.Completed);
    public int FailedCount => _items.Count(i => i.Status == QueueStatus.Failed);
    public int PendingCount => _items.Count(i => i.Status == QueueStatus.Pending);

    // --- Add ---

    public void Enqueue(QueueItem item)
    {
        // A null item, or one with no inventory item, is dropped silently.
        if (item?.Item == null) return;

        // Check for duplicate: same slot that's still pending
        if (_items.Any(i => i.Item.Slot == item.Item.Slot
            && i.Status == QueueStatus.Pending))
        {
            // Only a pending entry blocks a slot, so a slot whose earlier entry is active,
            // completed or failed can be queued again.
            AlertService.Show("Queue: skipping duplicate " +
                item.Item.Definition.GetName(false) + " (already pending)");
            return;
        }

        // One past the current maximum rather than the count, so gaps left by removals cause no
        // clash: with positions 0, 1 and 4, the new item gets 5.
        item.Position = _items.Count > 0 ? _items.Max(i => i.Position) + 1 : 0;
        _items.Add(item);

        ChatLogger.Log(
            $"Queue: added {item.Item.Definition.GetName(false)} (slot {item.Item.Slot})" +
            $", {_items.Count} in queue, position {item.Position}.");
        Logger.Debug(LogCategory.Alchemy,
            $"Queue: added {item.Item.Definition.GetName(false)}, total {_items.Count}.");
    }

    /// <summary>
    /// Each item goes through Enqueue, so repeats of a slot within the batch are skipped after the
    /// first.
    /// </summary>
    public void EnqueueRange(IEnumerable<QueueItem> items)
    {
        foreach (var item in items)
            Enqueue(item);
    }

    // --- Remove ---

    public bool Remove(QueueItem? item)
    {
        if (item == null) return false;
        bool removed = _items.Remove(item);
        if (removed)
            ChatLogger.Log(
                $"Queue: removed {item.Item.Definition.GetName(false)} (slot {item.Item.Slot}).");
        // With the reference cleared, a later Advance marks nothing completed and simply activates
        // the next pending item.
        if (removed && ReferenceEquals(_activeItem, item))
            _activeItem = null;
        return removed;
    }

    public bool RemoveAt(int index)
    {
        // An out-of-range index returns false instead of throwing.
        if (index < 0 || index >= _items.Count) return false;
        return Remove(_items[index]);
    }

    /// <summary>
    /// Only the list and the current item are cleared; the running flag keeps its value.
    /// </summary>
    public void Reset()
    {
        _items.Clear();
        _activeItem = null;
        Logger.Debug(LogCategory.Alchemy, "Queue: cleared");
    }

    public void RemoveCompleted()
    {
        // Failed items stay in the list, unlike with RemoveFinished.
        var completed = _items.Where(i => i.Status == QueueStatus.Completed).ToList();
        foreach (var item in completed)
            _items.Remove(item);
        Logger.Debug(LogCategory.Alchemy,
            $"Queue: cleared {completed.Count} completed items");
    }

    public void RemoveFinished()
    {
        var finished = _items.Where(i => i.Status == QueueStatus.Completed
            || i.Status == QueueStatus.Failed).ToList();
        foreach (var item in finished)
            _items.Remove(item);
        // Logs only when something was removed.
        if (finished.Count > 0)
            Logger.Debug(LogCategory.Alchemy,
                $"Queue: removed {finished.Count} finished items");
    }

    // --- Move ---

    public bool MoveUp(QueueItem item)
    {
        int index = _items.IndexOf(item);
        if (index <= 0) return false;

        // Example: with positions 0, 1 and 2, moving the item at index 2 gives the neighbour
        // position 2 and the item position 1, and the list entries swap to match. This keeps list
        // order and Position in step for GetNextPending.
        int targetPosition = _items[index - 1].Position;
        _items[index - 1].Position = item.Position;
        item.Position = targetPosition;
        _items.RemoveAt(index);
        _items.Insert(index - 1, item);
        return true;
    }

    public bool MoveDown(QueueItem item)
    {
        int index = _items.IndexOf(item);
        // The last item, or one not in the list, cannot move down.
        if (index < 0 || index >= _items.Count - 1) return false;

        int targetPosition = _items[index + 1].Position;
        _items[index + 1].Position = item.Position;
        item.Position = targetPosition;
        _items.RemoveAt(index);
        _items.Insert(index + 1, item);
        return true;
    }

    // --- Queue Processing ---

    /// <summary>
    /// The pending item with the lowest position, or null.
    /// </summary>
    public QueueItem? GetNextPending()
    {
        // Position, not list index, decides which pending item runs next.
        return _items.Where(i => i.Status == QueueStatus.Pending)
            .OrderBy(i => i.Position)
            .FirstOrDefault();
    }

    /// <summary>
    /// Begin processing the queue. The first pending item becomes current.
    /// </summary>
    public void Halt()
    {
        // A repeated Halt while running is ignored, so the current item stays. If nothing is
        // pending, the run starts with no current item.
        if (_isRunning) return;
        _isRunning = true;
        _activeItem = GetNextPending();
        if (_activeItem != null)
            _activeItem.Status = QueueStatus.Active;
        Logger.Debug(LogCategory.Alchemy, "Queue: started processing");
    }

    /// <summary>
    /// Stop processing the queue. Active item returns to pending.
    /// </summary>
    public void Stop()
    {
        _isRunning = false;
        // Only an Active item is reset. It keeps its Position, so the next Halt picks it again if
        // it is still the lowest pending item.
        if (_activeItem != null && _activeItem.Status == QueueStatus.Active)
            _activeItem.Status = QueueStatus.Pending;
        _activeItem = null;
        Logger.Debug(LogCategory.Alchemy, "Queue: stopped");
    }

    /// <summary>
    /// Marks the current item complete and activates the next pending item.
    /// </summary>
    public QueueItem? Advance()
    {
        // With no current item, nothing is marked and the next pending item is simply activated.
        if (_activeItem != null)
            _activeItem.Status = QueueStatus.Completed;

        _activeItem = GetNextPending();
        if (_activeItem != null)
            _activeItem.Status = QueueStatus.Active;
        return _activeItem;
    }

    /// <summary>
    /// Marks the current item failed with the given reason
    /// and activates the next pending item.
    /// </summary>
    public QueueItem? FailCurrent(string reason = "")
    {
        if (_activeItem != null)
        {
            _activeItem.Status = QueueStatus.Failed;
            // With no reason given, an empty string is stored.
            _activeItem.FailReason = reason;
        }

        _activeItem = GetNextPending();
        if (_activeItem != null)
            _activeItem.Status = QueueStatus.Active;
        return _activeItem;
    }

    /// <summary>
    /// Marks pending or active items whose inventory item is gone as failed.
    /// </summary>
    public void ValidateItems()
    {
        var invalid = new List<QueueItem>();
        foreach (var item in _items)
        {
            // Completed and failed items are not rechecked.
            if (item.Status != QueueStatus.Pending && item.Status != QueueStatus.Active)
                continue;

            // If there is no player or inventory, every pending or active item is marked failed.
            Player? player = GameSession.Player;
            InventoryItem? inventoryItem = player?.Inventory?.GetItemAt(item.Item.Slot);
            // A slot holding an item with zero amount counts as gone.
            if (inventoryItem == null || inventoryItem.Amount == 0)
            {
                item.Status = QueueStatus.Failed;
                item.FailReason = "Item no longer in inventory";
                invalid.Add(item);
            }
        }

        if (invalid.Any())
        {
            ChatLogger.Log($"Queue validation: {invalid.Count} item(s) are no longer available:");
            foreach (var item in invalid)
                ChatLogger.Log($"  - {item.Item.Definition.GetName(false)}: {item.FailReason}.");
            AlertService.Show(
                $"{invalid.Count} queued item(s) were not found in the inventory and were marked as failed.");
            // Returning here skips the success message.
            return;
        }

        ChatLogger.Log($"Queue validation passed for {ReadOnlyItems.Count} items.");
    }
}
