/*
 * Tests the Alchemy queue. A QueueItem builds one phase from its BotState mode, and the CraftQueue
 * singleton orders, skips duplicates, advances, fails and validates entries. The sample references
 * are loaded before each test so entries can use the sword's item id. The shared queue is reset
 * before and after each test that uses it.
 */
using vBot.Alchemy;
using vBot.Alchemy.Queue;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Objects;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>
/// The Alchemy part's queue (001): the phases a queue entry runs for the mode the view picked,
/// and the craft queue's order, failures and validation against the inventory.
/// </summary>
[Collection("Bot run loop")]
public class AlchemyTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so this runs before every test.
    /// </summary>
    public AlchemyTests()
    {
        ReferenceManager.Load(FindSample());
    }

    [Theory]
    [InlineData(BotState.Enhance, AlchemyPhase.Elixir)]
    [InlineData(BotState.MagicOptions, AlchemyPhase.MagicStone)]
    [InlineData(BotState.Attribute, AlchemyPhase.AttributeStone)]
    [InlineData(BotState.AttributeStone, AlchemyPhase.AttributeStone)]
    public void Queue_entry_runs_the_phase_of_its_mode_then_ends(BotState mode, AlchemyPhase phase)
    {
        var entry = new QueueItem { Mode = mode };
        entry.BuildPhases();

        Assert.Equal(phase, Assert.Single(entry.Phases));
        Assert.Equal(phase, entry.CurrentPhase);
        Assert.False(entry.RegisterAttempt());
        Assert.Equal(AlchemyPhase.Potion_SelectPotion, entry.CurrentPhase);
    }

    [Fact]
    public void Craft_queue_skips_a_pending_duplicate_and_runs_entries_in_position_order()
    {
        var queue = CraftQueue.Instance;
        queue.Reset();
        QueueItem first = Entry(13), second = Entry(14);
        queue.Enqueue(first);
        // A second entry for slot 13, added while the first is still pending, is skipped, which
        // leaves two entries.
        queue.Enqueue(Entry(13));
        queue.Enqueue(second);
        Assert.Equal(2, queue.ItemCount);
        // Moving slot 14 up places it ahead of slot 13.
        Assert.True(queue.MoveUp(second));

        // After Halt, the current item is still the moved-up entry. Advance marks it completed and
        // returns the next entry, which becomes active.
        queue.Halt();
        Assert.Same(second, queue.CurrentItem);
        Assert.Same(first, queue.Advance());
        Assert.Equal(QueueStatus.Active, first.Status);
        // Failing the last entry records the reason and returns null, since nothing follows it.
        Assert.Null(queue.FailCurrent("no elixir"));
        Assert.Equal((QueueStatus.Completed, QueueStatus.Failed, "no elixir"), (second.Status, first.Status, first.FailReason));
        queue.Stop();
        queue.Reset();
    }

    [Fact]
    public void Craft_queue_validation_fails_entries_no_longer_in_the_inventory()
    {
        var queue = CraftQueue.Instance;
        queue.Reset();
        var entry = Entry(20);
        queue.Enqueue(entry);

        // Slot 20 is not in the player's inventory, so the entry is failed with this reason.
        queue.ValidateItems();

        Assert.Equal((QueueStatus.Failed, "Item no longer in inventory"), (entry.Status, entry.FailReason));
        queue.Reset();
    }

    /// <summary>
    /// Builds an enhance entry for one sword from the loaded references at the given slot.
    /// </summary>
    private static QueueItem Entry(byte slot) => new()
    {
        Item = new InventoryItem { Slot = slot, ItemId = Game.ReferenceManager.GetRefItem("ITEM_CH_SWORD_01_A").ID, Amount = 1 },
        Mode = BotState.Enhance
    };

    /// <summary>
    /// Uses the same upward search as NavGraphTests.FindSample.
    /// </summary>
    private static string FindSample()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        throw new DirectoryNotFoundException("data/SampleClient");
    }
}
