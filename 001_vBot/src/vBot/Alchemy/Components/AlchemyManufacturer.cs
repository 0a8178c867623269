/*
 * Runs a persisted queue of manufacture jobs, crafting one unit at a time from recipe items in the
 * character's inventory. StartProcessing marks the run active and starts ProcessLoopAsync on a
 * background task. The loop picks the first Pending entry, checks the recipe and ingredients,
 * sends a request, marks the entry Processing and returns. The alchemy event handlers then update
 * progress or status, and OnAlchemyFinished, or the ScheduleRetry timeout, calls the loop again.
 * All state is static and shared, and every change to an entry is saved to PlayerConfig as JSON
 * and announced through QueueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json; // For PlayerConfig serialization
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Components;

public static class AlchemyManufacturer
{
    /// <summary>
    /// Number of consecutive failed attempts HandleFailure allows before it marks an entry Failed
    /// instead of returning it to Pending.
    /// </summary>
    private const int MaxAttempts = 3;
    /// <summary>
    /// How long ScheduleRetry waits for a result before putting a Processing entry back to Pending.
    /// At 15000 ms the log message reports 15s.
    /// </summary>
    private const int ResponseTimeoutMs = 15000;

    /// <summary>
    /// LoadQueue replaces this list with a new object, so callers should read it through
    /// GetQueueSnapshot rather than keep a reference.
    /// </summary>
    private static List<ManufactureQueueEntry> _manufactureQueue = new List<ManufactureQueueEntry>();
    private static bool _isRunning;
    private static bool _eventsRegistered;
    /// <summary>
    /// Counts failures across all entries, not per entry. It is reset by a success, in
    /// StartProcessing, and when HandleFailure gives up.
    /// </summary>
    private static int _consecutiveFailures;
    /// <summary>
    /// Bumped by each ScheduleRetry call so that only the newest timeout can act. Older timers see
    /// a different value and exit.
    /// </summary>
    private static int _retryGeneration;

    /// <summary>
    /// Both events can be raised from thread-pool tasks started with Task.Run, so handlers must not
    /// assume the caller's thread.
    /// </summary>
    public static event Action? QueueChanged;
    public static event Action? StateChanged;

    // Configuration properties using PlayerConfig
    public static bool AutoManufacture
    {
        get => PlayerConfig.Get("alchemy.manufacture.Active", false);
        set => PlayerConfig.Set("alchemy.manufacture.Active", value);
    }

    public static int RetryLimit
    {
        get => PlayerConfig.Get("alchemy.manufacture.goldCapacity", 200);
        set => PlayerConfig.Set("alchemy.manufacture.goldCapacity", value);
    }

    /// <summary>
    /// Set together with _isRunning in StartProcessing and StopProcessing. It reflects whether a
    /// run is active, not whether a request is in flight.
    /// </summary>
    public static bool IsBusy { get; private set; }

    /// <summary>
    /// Entry the loop last picked. Result handlers apply their outcome to this entry, whatever
    /// entry the result actually belongs to.
    /// </summary>
    public static ManufactureQueueEntry? CurrentEntry { get; private set; }

    /// <summary>
    /// Incremented once per successful production result and cleared by ResetState and OnReset.
    /// </summary>
    public static int ProcessedCount { get; private set; }

    /// <summary>
    /// Despite the name, this counts failed attempts: it is incremented by HandleFailure and
    /// OnAlchemyFailed and is not a count of queued entries.
    /// </summary>
    public static int PendingCount { get; private set; }

    /// <summary>
    /// Stops any run before subscribing, so no loop acts on old state. RegisterHandlers is guarded,
    /// so calling this repeatedly subscribes only once.
    /// </summary>
    public static void ResetState()
    {
        StopProcessing();
        RegisterHandlers();
        ProcessedCount = 0;
        PendingCount = 0;
    }

    #region Event Registration/Unregistration

    /// <summary>
    /// The flag makes this idempotent. The handlers for the OnEnterGame event start listening here,
    /// so the queue is loaded only after ResetState has run once.
    /// </summary>
    private static void RegisterHandlers()
    {
        if (_eventsRegistered)
            return;

        EventManager.SubscribeEvent("OnAlchemySuccess",
            new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySuccess));
        EventManager.SubscribeEvent("OnAlchemyFailed",
            new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
        EventManager.SubscribeEvent("OnAlchemyError",
            new Action<ushort, AlchemyType>(OnAlchemyError));
        EventManager.SubscribeEvent("OnAlchemyItemRejected",
            new Action<InventoryItem, AlchemyType>(OnAlchemyItemRejected));
        EventManager.SubscribeEvent("OnAlchemyCanceled",
            new Action<AlchemyType>(OnAlchemyCanceled));
        EventManager.SubscribeEvent("OnAlchemyFinished",
            new Action<AlchemyType>(OnAlchemyFinished));
        ClientEventHub.Subscribe("OnAlchemyReset", OnReset);
        // The queue is the character's: it is read when the character enters the game.
        ClientEventHub.Subscribe("OnEnterGame", LoadQueue);

        _eventsRegistered = true;
    }

    /// <summary>
    /// New delegate instances are passed, which compare equal to the subscribed ones because they
    /// wrap the same static methods.
    /// </summary>
    public static void UnregisterHandlers()
    {
        if (!_eventsRegistered)
            return;

        EventManager.UnsubscribeEvent("OnAlchemySuccess",
            new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySuccess));
        EventManager.UnsubscribeEvent("OnAlchemyFailed",
            new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
        EventManager.UnsubscribeEvent("OnAlchemyError",
            new Action<ushort, AlchemyType>(OnAlchemyError));
        EventManager.UnsubscribeEvent("OnAlchemyItemRejected",
            new Action<InventoryItem, AlchemyType>(OnAlchemyItemRejected));
        EventManager.UnsubscribeEvent("OnAlchemyCanceled",
            new Action<AlchemyType>(OnAlchemyCanceled));
        EventManager.UnsubscribeEvent("OnAlchemyFinished",
            new Action<AlchemyType>(OnAlchemyFinished));
        ClientEventHub.Unsubscribe("OnAlchemyReset", OnReset);
        ClientEventHub.Unsubscribe("OnEnterGame", LoadQueue);

        _eventsRegistered = false;
    }

    /// <summary>
    /// Raises StateChanged a second time after StopProcessing so listeners also see the zeroed
    /// counters.
    /// </summary>
    private static void OnReset()
    {
        StopProcessing();
        ProcessedCount = 0;
        PendingCount = 0;
        StateChanged?.Invoke();
    }

    #endregion

    #region Queue Management

    /// <summary>
    /// A missing key yields "[]", and a JSON null yields an empty list. Any exception also leaves
    /// an empty queue without saving, so the stored JSON stays as it was until the next SaveQueue.
    /// </summary>
    public static void LoadQueue()
    {
        try
        {
            var queueJson = PlayerConfig.Get("alchemy.manufacture.Queue.v1", "[]");
            var loadedQueue = JsonSerializer.Deserialize<List<ManufactureQueueEntry>>(queueJson);
            _manufactureQueue = loadedQueue ?? new List<ManufactureQueueEntry>();

            // Reset any Processing entries to Pending on load
            foreach (var entry in _manufactureQueue)
            {
                if (entry.Status == ManufactureStatus.Processing)
                {
                    entry.Status = ManufactureStatus.Pending;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to load manufacture queue: {ex.Message}");
            _manufactureQueue = new List<ManufactureQueueEntry>();
        }
    }

    /// <summary>
    /// Called after every mutation so the stored JSON mirrors the list. Serialization errors are
    /// logged and swallowed, leaving the previous stored value in place.
    /// </summary>
    public static void SaveQueue()
    {
        try
        {
            var queueJson = JsonSerializer.Serialize(_manufactureQueue);
            PlayerConfig.Set("alchemy.manufacture.Queue.v1", queueJson);
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to save manufacture queue: {ex.Message}");
        }
    }

    /// <summary>
    /// Null is ignored without saving or raising QueueChanged.
    /// </summary>
    public static void AddEntry(ManufactureQueueEntry? entry)
    {
        if (entry == null) return;

        _manufactureQueue.Add(entry);
        SaveQueue();
        QueueChanged?.Invoke();

        Log.WriteLine(LogCategory.Generic,
            $"[Manufacture] Added {entry.RecipeCodeName} x{entry.TotalQuantity} to the queue.");
    }

    /// <summary>
    /// If the entry is not in the list nothing is removed, but the queue is still saved and
    /// QueueChanged still fires.
    /// </summary>
    public static void RemoveEntry(ManufactureQueueEntry? entry)
    {
        if (entry == null) return;

        _manufactureQueue.Remove(entry);
        SaveQueue();
        QueueChanged?.Invoke();
    }

    /// <summary>
    /// An out-of-range index returns silently, with no save or event.
    /// </summary>
    public static void RemoveAt(int index)
    {
        // Basic bounds check
        if (index < 0 || index >= _manufactureQueue.Count) return;

        _manufactureQueue.RemoveAt(index);
        SaveQueue();
        QueueChanged?.Invoke();
    }

    public static void ClearQueue()
    {
        _manufactureQueue.Clear();
        SaveQueue();
        QueueChanged?.Invoke();

        Log.WriteLine(LogCategory.Generic, "[Manufacture] Cleared entire manufacture queue.");
    }

    /// <summary>
    /// Only the list is copied: the entries are the same objects, so status and progress changes
    /// made by the loop are visible through the snapshot.
    /// </summary>
    public static List<ManufactureQueueEntry> GetQueueSnapshot()
    {
        // Return a copy to prevent external modification
        return _manufactureQueue.ToList();
    }

    #endregion

    #region Processing Logic

    /// <summary>
    /// Refuses to start when the game is not ready or the queue is empty, leaving _isRunning
    /// unchanged.
    /// </summary>
    public static void StartProcessing()
    {
        if (!GameState.IsReady())
        {
            Log.Warn("[Manufacture] Not ready to manufacture.");
            return;
        }

        if (_manufactureQueue.Count == 0)
        {
            Log.Warn("[Manufacture] No entries to process.");
            return;
        }

        var count = 0;
        foreach (var entry in _manufactureQueue)
        {
            // Entries left Processing or Failed are revived. For example, Failed with progress 3
            // of 5 becomes Pending, while Failed with progress 5 of 5 becomes Completed. Pending
            // entries are left untouched.
            if (entry.Status == ManufactureStatus.Processing || entry.Status == ManufactureStatus.Failed)
            {
                if (entry.Progress < entry.TotalQuantity)
                {
                    entry.Status = ManufactureStatus.Pending;
                    count += 1;
                }
                else
                {
                    entry.Status = ManufactureStatus.Completed;
                }
            }
        }

        // Saves only when something was set back to Pending. Entries that were only switched to
        // Completed are saved by the next SaveQueue call.
        if (count > 0)
        {
            SaveQueue();
            QueueChanged?.Invoke();
        }

        _consecutiveFailures = 0;
        _isRunning = true;
        IsBusy = true;

        Log.WriteLine(LogCategory.Generic, "[Manufacture] Manufacturing started.");

        // Fire-and-forget: exceptions inside the loop are not observed by this caller.
        _ = Task.Run(async () => await ProcessLoopAsync());
    }

    /// <summary>
    /// Clearing _isRunning makes any waiting loop call or retry timer exit at its next check.
    /// </summary>
    public static void StopProcessing()
    {
        _isRunning = false;
        IsBusy = false;
        CurrentEntry = null;
        StateChanged?.Invoke();

        Log.WriteLine(LogCategory.Generic, "[Manufacture] Manufacturing stopped.");
    }

    /// <summary>
    /// Handles one step and then either recurses after a delay or returns to wait for an alchemy
    /// event. After a successful send it returns, and OnAlchemyFinished or the ScheduleRetry
    /// timeout continues it.
    /// </summary>
    public static async Task ProcessLoopAsync()
    {
        if (!_isRunning || !GameState.IsReady())
            return;

        // Polls every 200 ms until the player is free, stopping if the run was stopped meanwhile.
        if (PlayerState.IsBusy())
        {
            await Task.Delay(200);
            if (_isRunning)
                await ProcessLoopAsync();
            return;
        }

        // The first Pending entry in list order is always chosen, so an entry set back to Pending
        // is retried before later entries.
        CurrentEntry = _manufactureQueue.FirstOrDefault(e => e.Status == ManufactureStatus.Pending);
        if (CurrentEntry == null)
        {
            // Another entry is still waiting for its result
            if (_manufactureQueue.Any(e => e.Status == ManufactureStatus.Processing))
                return;

            StopProcessing();
            Log.WriteLine(LogCategory.Generic, "[Manufacture] All queue entries processed.");
            return;
        }

        // Entries can already be finished, for example if their progress was reached before they
        // were revived. They are closed without sending anything.
        if (CurrentEntry.Progress >= CurrentEntry.TotalQuantity)
        {
            CurrentEntry.Status = ManufactureStatus.Completed;
            SaveQueue();
            QueueChanged?.Invoke();

            await Task.Delay(AlchemyTiming.NextDelay());
            await ProcessLoopAsync();
            return;
        }

        // Each check below marks the entry Failed and moves on to the next Pending entry after the
        // standard delay, without touching _consecutiveFailures.
        var recipeItem = FindInventoryItem(CurrentEntry.RecipeCodeName);
        if (recipeItem == null)
        {
            Log.Warn("[Manufacture] Recipe " + CurrentEntry.RecipeCodeName + " not found in inventory.");
            CurrentEntry.Status = ManufactureStatus.Failed;
            SaveQueue();
            QueueChanged?.Invoke();

            await Task.Delay(AlchemyTiming.NextDelay());
            await ProcessLoopAsync();
            return;
        }

        var recipe = ManufactureRecipe.FromItem(recipeItem.RefItem);
        if (recipe == null)
        {
            Log.Error("[Manufacture] Could not read recipe data for " + CurrentEntry.RecipeCodeName);
            CurrentEntry.Status = ManufactureStatus.Failed;
            SaveQueue();
            QueueChanged?.Invoke();

            await Task.Delay(AlchemyTiming.NextDelay());
            await ProcessLoopAsync();
            return;
        }

        if (!recipe.CanManufacture())
        {
            Log.Warn("[Manufacture] Cannot manufacture " + CurrentEntry.RecipeCodeName);
            CurrentEntry.Status = ManufactureStatus.Failed;
            SaveQueue();
            QueueChanged?.Invoke();

            await Task.Delay(AlchemyTiming.NextDelay());
            await ProcessLoopAsync();
            return;
        }

        // Null means an ingredient was short, and BuildSlotList has already logged which one.
        var slots = BuildSlotList(recipeItem, recipe);
        if (slots == null || slots.Length == 0)
        {
            Log.Error("[Manufacture] Missing ingredients for " + CurrentEntry.RecipeCodeName);
            CurrentEntry.Status = ManufactureStatus.Failed;
            SaveQueue();
            QueueChanged?.Invoke();

            await Task.Delay(AlchemyTiming.NextDelay());
            await ProcessLoopAsync();
            return;
        }

        // Saved before sending, so if the game is reloaded mid-request, LoadQueue turns the entry
        // back to Pending.
        CurrentEntry.Status = ManufactureStatus.Processing;
        SaveQueue();
        QueueChanged?.Invoke();

        Log.WriteLine(LogCategory.Generic,
            string.Concat("[Manufacture] Manufacturing ", recipe.Name, " -> ", recipe.ResultCodeName));

        // Only a successful send waits for a result. The timeout guards against a response that
        // never arrives.
        if (AlchemyPackets.SendManufactureRequest(slots))
        {
            ScheduleRetry(CurrentEntry);
            return;
        }

        // A send failure counts toward MaxAttempts. The loop resumes only if the run was not
        // stopped during the delay.
        HandleFailure(CurrentEntry, "request could not be sent");
        await Task.Delay(AlchemyTiming.NextDelay());
        if (_isRunning)
            await ProcessLoopAsync();
    }

    /// <summary>
    /// Works with shared _consecutiveFailures. For example, the first and second failures set the
    /// entry Pending, and the third sets it Failed and resets the counter to 0.
    /// </summary>
    private static void HandleFailure(ManufactureQueueEntry entry, string reason)
    {
        PendingCount = PendingCount + 1;
        _consecutiveFailures += 1;

        if (_consecutiveFailures >= MaxAttempts)
        {
            entry.Status = ManufactureStatus.Failed;
            _consecutiveFailures = 0;
            Log.Warn($"[Manufacture] {entry.ItemName}: {reason}. Giving up after {MaxAttempts} attempts.");
        }
        else
        {
            entry.Status = ManufactureStatus.Pending;
            Log.Warn($"[Manufacture] {entry.ItemName}: {reason}. Retrying.");
        }

        SaveQueue();
        QueueChanged?.Invoke();
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Puts the entry back to pending if no result arrives in time.
    /// </summary>
    private static void ScheduleRetry(ManufactureQueueEntry entry)
    {
        // Increments the counter and captures the new value in one step, so this timer's
        // generation is fixed before it starts.
        var generation = _retryGeneration = _retryGeneration + 1;

        _ = Task.Run(async () =>
        {
            await Task.Delay(ResponseTimeoutMs);

            // Exits if the run stopped or a newer request has replaced this one.
            if (!_isRunning || generation != _retryGeneration)
                return;

            // Any result handler that already moved the entry out of Processing cancels this
            // timeout.
            if (entry.Status != ManufactureStatus.Processing)
                return;

            Log.Warn($"[Manufacture] No usable response for {entry.ItemName} after {ResponseTimeoutMs / 1000}s. Retrying.");
            entry.Status = ManufactureStatus.Pending;
            SaveQueue();
            QueueChanged?.Invoke();

            await ProcessLoopAsync();
        });
    }

    #endregion

    #region Functions

    /// <summary>
    /// Finds an item in inventory by its Codename. Returns the first match found.
    /// </summary>
    private static InventoryItem? FindInventoryItem(string codeName)
    {
        return GameSession.GetLocalPlayer().Inventory.GetAllGridInventoryItems()
            .FirstOrDefault(item => item.RefItem?.CodeName == codeName && item.Quantity > 0);
    }

    /// <summary>
    /// Returns the recipe's slot followed by ingredient slots, or null if any ingredient is short.
    /// Each slot is added only once.
    /// </summary>
    private static byte[]? BuildSlotList(InventoryItem recipeItem, ManufactureRecipe recipe)
    {
        var slots = new List<byte>();
        var inventory = GameSession.GetLocalPlayer().Inventory;
        slots.Add(recipeItem.Slot);

        // Larger stacks are used first, so the fewest slots are listed.
        foreach (var ingredient in recipe.Ingredients)
        {
            var matchingItems = inventory.GetAllGridInventoryItems()
                .Where(item => item.RefItem?.CodeName == ingredient.CodeName && item.Quantity > 0)
                .OrderByDescending(item => item.Quantity)
                .ToList();

            var amountRemaining = ingredient.Quantity;
            foreach (var invItem in matchingItems)
            {
                if (amountRemaining <= 0)
                    break;

                if (!slots.Contains(invItem.Slot))
                {
                    slots.Add(invItem.Slot);
                }

                // The whole stack counts toward the need. For example, needing 5 with stacks of 4
                // and 3 adds both slots (5 to 1 to -2), while a single stack of 2 leaves 3 missing
                // and returns null.
                amountRemaining -= invItem.Quantity;
            }

            if (amountRemaining > 0)
            {
                Log.Warn($"[Manufacture] Not enough {ingredient.CodeName}, missing {amountRemaining}.");
                return null;
            }
        }

        return slots.ToArray();
    }

    /// <summary>
    /// Lists recipe items only, as candidates for AddEntry.
    /// </summary>
    public static List<InventoryItem> GetCraftableItems()
    {
        return GameSession.GetLocalPlayer().Inventory.GetAllGridInventoryItems()
            .Where(item => item.RefItem != null && item.RefItem.IsManufactureRecipe() && item.Quantity > 0)
            .ToList();
    }

    public static List<InventoryItem> GetTradeableItems()
    {
        return GameSession.GetLocalPlayer().Inventory.GetAllGridInventoryItems()
            .Where(item => item.RefItem != null && item.RefItem.IsTradeGood() && item.Quantity > 0)
            .ToList();
    }

    /// <summary>
    /// Unlike FindInventoryItem, this does not filter by quantity. Zero stacks add nothing to the
    /// sum.
    /// </summary>
    public static int CountItems(string codeName)
    {
        return GameSession.GetLocalPlayer().Inventory.GetAllGridInventoryItems()
            .Where(item => item.RefItem?.CodeName == codeName)
            .Sum(item => (int)item.Quantity);
    }

    /// <summary>
    /// Limits the count by each ingredient and by the number of recipe items. For example,
    /// ingredient A needs 2 with 7 held (3 possible), B needs 1 with 5 held (5 possible), and 10
    /// recipes are held, so the result is 3.
    /// </summary>
    public static int GetMaxCraftable(string codeName)
    {
        var item = FindInventoryItem(codeName);
        if (item == null)
        {
            return 0;
        }

        var recipe = ManufactureRecipe.FromItem(item.RefItem);
        if (recipe == null)
        {
            return 0;
        }

        int totalCount = int.MaxValue;
        foreach (var ingredient in recipe.Ingredients)
        {
            // Integer division drops leftovers: 7 of an ingredient needing 2 allows 3.
            var quantity = CountItems(ingredient.CodeName) / ingredient.Quantity;
            totalCount = Math.Min(totalCount, quantity);
        }

        // Even with no ingredients, this caps the result at the recipe item quantity.
        totalCount = Math.Min(totalCount, item.Quantity);

        if (totalCount != int.MaxValue)
        {
            return totalCount;
        }

        return 0;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Each success adds one to progress. The next step is not started here but by
    /// OnAlchemyFinished.
    /// </summary>
    private static void OnAlchemySuccess(InventoryItem material, InventoryItem result, AlchemyType alchemyType)
    {
        if (alchemyType != AlchemyType.ManufactureProduction) return;

        _consecutiveFailures = 0;

        if (CurrentEntry != null)
        {
            var completedEntry = CurrentEntry;
            var currentProgress = completedEntry.Progress;
            completedEntry.Progress = currentProgress + 1;
            ProcessedCount = ProcessedCount + 1;

            // More units to make sends the entry back to Pending, so the loop picks it again
            // before any later entry.
            if (CurrentEntry.Progress < CurrentEntry.TotalQuantity)
            {
                CurrentEntry.Status = ManufactureStatus.Pending;
            }
            else
            {
                CurrentEntry.Status = ManufactureStatus.Completed;
            }

            SaveQueue();
            QueueChanged?.Invoke();
            StateChanged?.Invoke();
        }
    }

    /// <summary>
    /// A failed production returns the entry to Pending without counting toward MaxAttempts, so it
    /// is retried indefinitely.
    /// </summary>
    private static void OnAlchemyFailed(InventoryItem material, InventoryItem result, AlchemyType alchemyType)
    {
        if (alchemyType != AlchemyType.ManufactureProduction) return;

        PendingCount = PendingCount + 1;

        if (CurrentEntry != null)
        {
            CurrentEntry.Status = ManufactureStatus.Pending;
            SaveQueue();
            QueueChanged?.Invoke();
        }

        StateChanged?.Invoke();
    }

    /// <summary>
    /// Applies only to production requests. The code is logged as four hex digits, for example
    /// 0x001A.
    /// </summary>
    private static void OnAlchemyError(ushort errorCode, AlchemyType alchemyType)
    {
        if (alchemyType != AlchemyType.ManufactureProduction) return;

        if (CurrentEntry != null)
        {
            HandleFailure(CurrentEntry, $"request rejected (0x{errorCode:X4})");
        }
    }

    private static void OnAlchemyItemRejected(InventoryItem item, AlchemyType alchemyType)
    {
        if (alchemyType != AlchemyType.ManufactureProduction) return;

        if (CurrentEntry != null)
        {
            HandleFailure(CurrentEntry, "item was rejected");
        }
    }

    /// <summary>
    /// Only a Processing entry is reverted. A cancel after the entry was already settled leaves it
    /// as it is.
    /// </summary>
    private static void OnAlchemyCanceled(AlchemyType alchemyType)
    {
        if (alchemyType != AlchemyType.ManufactureProduction) return;

        if (CurrentEntry != null && CurrentEntry.Status == ManufactureStatus.Processing)
        {
            CurrentEntry.Status = ManufactureStatus.Pending;
            SaveQueue();
            QueueChanged?.Invoke();
        }
    }

    /// <summary>
    /// Continues the queue after each finished production, waiting the standard delay and
    /// rechecking that the run and game are still ready.
    /// </summary>
    private static void OnAlchemyFinished(AlchemyType alchemyType)
    {
        if (alchemyType != AlchemyType.ManufactureProduction) return;

        _ = Task.Run(async () =>
        {
            await Task.Delay(AlchemyTiming.NextDelay());
            if (_isRunning && GameState.IsReady())
                await ProcessLoopAsync();
        });
    }

    #endregion
}
