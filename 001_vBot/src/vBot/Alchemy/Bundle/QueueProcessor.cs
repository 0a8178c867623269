using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Statistics;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Objects;

namespace vBot.Alchemy;

/// <summary>
/// The run the view starts: works the queue one entry at a time, one request per step of the
/// entry's current phase (elixir, magic stones, attribute stones), until the phase's targets are
/// met or its stones run out; then the next phase, then the next entry.
/// </summary>
internal sealed class QueueProcessor : IBundleRunner
{
    private volatile bool running;

    /// <summary>Time between the server's answer and the next request.</summary>
    internal static int StepDelay = 1500;

    /// <summary>Completed by the server's answer to the last request (or by Stop).</summary>
    private TaskCompletionSource<bool> answer = new();

    public bool IsConfigured => BotSession.Current.Enhance != null || BotSession.Current.MagicContext?.MagicStones.Count > 0 || BotSession.Current.Candidate?.Required.Count > 0;

    public QueueProcessor()
    {
        EventManager.SubscribeEvent("OnAlchemySuccess", new Action<InventoryItem, InventoryItem, AlchemyType>((before, after, type) => OnAnswer(after, "succeeded", AlchemyStatistics.Instance.IncrementSuccessCount)));
        EventManager.SubscribeEvent("OnAlchemyFailed", new Action<InventoryItem, InventoryItem, AlchemyType>((before, after, type) => OnAnswer(after, "failed", AlchemyStatistics.Instance.IncrementFailureCount)));
        EventManager.SubscribeEvent("OnAlchemyDestroyed", new Action<InventoryItem, AlchemyType>((item, type) => OnAnswer(item, "destroyed the item", AlchemyStatistics.Instance.IncrementFailureCount)));
        // An error answer (an empty elixir or stone slot, ...) ends the entry.
        EventManager.SubscribeEvent("OnAlchemyError", new Action<ushort, AlchemyType>((error, type) => { answer.TrySetResult(true); if (running) CraftQueue.Instance.FailCurrent($"{type} error {error}"); }));
    }

    private void OnAnswer(InventoryItem item, string result, Action count)
    {
        answer.TrySetResult(true);
        if (!running || item == null)
            return;
        count();
        AlchemyStatistics.Instance.RecordLevel(item.OptLevel);
        ChatLogger.Log($"Alchemy {result}: {item.Record?.GetName(false) ?? item.ItemId.ToString()} (+{item.OptLevel}).");
        Views.Main.Instance?.RefreshQueue();
    }

    public void Start()
    {
        var queue = CraftQueue.Instance;
        queue.Halt();
        if (queue.CurrentItem != null)
            queue.CurrentItem.Status = QueueStatus.Active;
        running = true;
        AlchemyStatistics.Instance.Start();
        Task.Run(RunAsync);
    }

    public void Stop()
    {
        running = false;
        answer.TrySetResult(false);
        CraftQueue.Instance.Stop();
        AlchemyStatistics.Instance.Stop();
    }

    private async Task RunAsync()
    {
        var queue = CraftQueue.Instance;
        while (running && queue.CurrentItem is QueueItem entry)
        {
            // The entry's item as the inventory holds it now.
            var item = Game.Player?.Inventory.GetItemBySlot(entry.Item.Slot);
            if (item == null)
            {
                queue.FailCurrent("Item no longer in inventory");
                continue;
            }

            var step = Step(entry, item);
            if (step == null)
            {
                // The phase is done: the next one, or the entry is.
                if (!entry.RegisterAttempt())
                    queue.Advance();
                continue;
            }

            answer = new TaskCompletionSource<bool>();
            if (!step())
            {
                queue.FailCurrent("Out of " + entry.CurrentPhase);
                continue;
            }

            AlchemyStatistics.Instance.IncrementAttemptCount();
            Views.Main.Instance?.OnItemState(item, entry.Mode);
            // The next step reads the item as the answer left it (at most the core's 25 s session).
            await Task.WhenAny(answer.Task, Task.Delay(25000));
            await Task.Delay(StepDelay);
        }

        running = false;
        Program.Vm.StopProcessing();
    }

    /// <summary>The next request of the entry's phase, or null when the phase's targets are met.</summary>
    internal static Func<bool> Step(QueueItem entry, InventoryItem item)
    {
        var state = BotSession.Current;
        switch (entry.CurrentPhase)
        {
            case AlchemyPhase.Elixir:
                var options = state.Enhance;
                byte target = entry.Filter?.MaxLevel ?? options?.TargetPlus ?? 0;
                if (options == null || item.OptLevel >= target)
                    return null;
                var elixir = Game.Player.Inventory.GetItem(i => options.Elixirs.Any(e => e.ItemId == i.ItemId) && i.Amount > 0);
                return () => elixir != null && AlchemyManager.TryFuseElixir(item.Slot, elixir.Slot, PowderSlot(options, item));
            case AlchemyPhase.MagicStone:
                var stone = state.MagicContext?.MagicStones.FirstOrDefault(s =>
                    (item.MagicOptions.FirstOrDefault(o => o.Record?.Group == s.Value.Group)?.Value ?? 0) < s.Value.MaxValue);
                if (stone?.Key == null)
                    return null;
                var magicStone = Game.Player.Inventory.GetItem(stone.Value.Key.ItemId);
                return () => magicStone != null && AlchemyManager.TryFuseMagicStone(item.Slot, magicStone.Slot);
            case AlchemyPhase.AttributeStone:
                var groups = item.Record?.GetAttributeGroups()?.ToList();
                var entryToRaise = state.Candidate?.Required.FirstOrDefault(r => groups != null && item.AttributeMagicOption.GetValue(groups.IndexOf(r.AttributeGroup)) < 31);
                if (entryToRaise?.Item == null)
                    return null;
                var attributeStone = Game.Player.Inventory.GetItem(entryToRaise.Item.ItemId);
                return () => attributeStone != null && AlchemyManager.TryFuseAttributeStone(item.Slot, attributeStone.Slot);
            default:
                return null;
        }
    }

    /// <summary>A lucky powder goes with the elixir once the item's plus reaches the threshold; 255 sends none.</summary>
    internal static byte PowderSlot(EnhanceOptions options, InventoryItem item)
    {
        if (!options.UsePowder || item.OptLevel < options.PowderThreshold)
            return byte.MaxValue;
        var powder = Game.Player?.Inventory.GetItem(i => options.Powders.Any(p => p.ItemId == i.ItemId) && i.Amount > 0);
        return powder?.Slot ?? byte.MaxValue;
    }
}
