/*
 * Backs the alchemy queue tab: it fills the item picker from the player's inventory, shows the
 * settings panel for the chosen mode, and adds, removes or clears entries in Program.Vm.Queue.
 * Each of those four queue changes is followed by LoadQueue and then SaveQueue. Starting a run
 * goes through a fixed chain of checks: a configured bundle, the "1.Main" botbase, a logged-in
 * player, a non-empty queue, no run already active, and pending entries after Reset. Only then
 * does it ask for confirmation and call StartProcessing.
 */
namespace vBot.Alchemy.Views;

using Bot;
using Core;
using Core.Controls;
using Core.Objects;
using Core.Plugins;
using Queue;
using Settings;

public partial class Main : DoubleBufferedControl
{
    /// <summary>
    /// Fills the filter list with the inventory items that can be added to the queue.
    /// </summary>
    private void LoadInventoryItems()
    {
        var filter = new InventoryFilter();
        // A call from a worker thread re-posts itself to the UI thread and returns, so the combo
        // box is only touched there.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(LoadInventoryItems));
            return;
        }

        // The list is cleared before the player check, so with no player or inventory it stays
        // empty and gets no placeholder.
        filterComboBox.Items.Clear();

        var player = Player.GetPlayer();
        CharacterInventory? inventory = player is not null ? Player.GetCharacterInventory(player) : null;
        if (inventory is null) return;

        // Levels already taken by active queue entries
        filter.LevelSet = Program.Vm.Queue.GetQueue()
            .Where(FilterCache.Instance.IsActiveQueueEntry2)
            .Select(FilterCache.Instance.GetQueueItemLevel2)
            .ToHashSet();

        // LevelSet must be filled before these filters run, because IsOutsideLevelSet and
        // HasQuantityOutsideLevels read it.
        var invItems = InventoryExtensions.GetInventoryItems(Player.GetPlayer()).ToList();
        var salvageable = invItems
            .Where(FilterCache.Instance.IsSalvageable2)
            .Where(filter.IsOutsideLevelSet)
            .ToList();
        var ingredients = invItems
            .Where(FilterCache.Instance.IsAlchemyIngredient2)
            .Where(filter.HasQuantityOutsideLevels)
            .ToList();
        // Both lists are merged, grouped by ingredient level, cut to the first item of each group
        // and sorted by level. For example, two level-5 items and one level-3 item give two
        // entries, ordered 3 then 5.
        var entries = salvageable.Concat(ingredients)
            .GroupBy(FilterCache.Instance.GetIngredientLevel2)
            .Select(FilterCache.Instance.FirstInGroup2)
            .OrderBy(FilterCache.Instance.GetGroupLevel2)
            .ToList();

        // The placeholder is a plain string, so OnAddToQueueClick's cast to AlchemyListItem yields
        // null and that handler returns without an error.
        if (entries.Count == 0)
        {
            filterComboBox.Items.Add("No items available");
            filterComboBox.SelectedIndex = 0;
            // The chat notice appears only when the player setting is true; it defaults to false.
            if (PlayerConfig.Get<bool>("Alchemy.NotifyNoItems", false))
                gui.AddChatLog("No items available for alchemy.");
            return;
        }

        foreach (var item in entries)
            filterComboBox.Items.Add(new AlchemyListItem(item));
    }

    private void OnPlayerChanged(object? s, EventArgs e)
    {
        // Always posted with BeginInvoke, so the reload runs on the UI thread whatever thread
        // raises the event.
        BeginInvoke(new Action(LoadInventoryItems));
    }

    private void OnModeChanged(object? s, EventArgs e)
    {
        BotState selectedMode;
        // Each radio button maps to one BotState; if none is checked, the panels are left as they
        // are.
        if (allItemsRadio.Checked)
            selectedMode = BotState.Enhance;
        else if (secondBotRadio.Checked)
            selectedMode = BotState.MagicOptions;
        else if (armorRadio.Checked)
            selectedMode = BotState.Attribute;
        else
            return; // No valid mode selected

        ApplyMode(selectedMode);
    }

    /// <summary>Shows the active mode's settings panel and hides all others.</summary>
    private void ApplyMode(BotState active)
    {
        // If any panel is still null, the method returns without showing or hiding anything.
        if (enhanceSettings is null || magicOptionsSettings is null || attributeSettings is null)
            return;

        // Any other BotState matches no case and leaves all three panels unchanged.
        switch (active)
        {
            case BotState.Enhance:
                enhanceSettings.Show();
                magicOptionsSettings.Hide();
                attributeSettings.Hide();
                break;
            case BotState.MagicOptions:
                enhanceSettings.Hide();
                magicOptionsSettings.Show();
                attributeSettings.Hide();
                break;
            case BotState.Attribute:
                enhanceSettings.Hide();
                magicOptionsSettings.Hide();
                attributeSettings.Show();
                break;
        }
    }

    private void OnAddToQueueClick(object? s, EventArgs e)
    {
        // SelectedIndex is -1 when nothing is selected.
        if (filterComboBox.SelectedIndex < 0)
        {
            vBot.UI.Utils.Error("Please select a queue.");
            return;
        }

        var entry = filterComboBox.Items[filterComboBox.SelectedIndex] as AlchemyListItem;
        if (entry?.Item is null) return;

        var filter = CreateRecipeFilter();
        var mode = CurrentMode;

        // BuildPhases is called only after Item, Mode and Filter are assigned. An entry whose
        // Phases ends up null or empty never reaches the queue.
        var queueItem = new QueueItem();
        queueItem.Item = entry.Item;
        queueItem.Mode = mode;
        queueItem.Filter = filter;
        queueItem.BuildPhases();

        if (queueItem.Phases is null || queueItem.Phases.Count == 0)
        {
            vBot.UI.Utils.Error("The selected item has no steps for the current settings.");
            return;
        }

        Program.Vm.Queue.AddItemToQueue(queueItem);

        LoadQueue();
        SaveQueue();

        // Phase names are joined with ", ", so an entry with two phases A and B logs "Added <name>
        // to queue: A, B".
        var phases = string.Join(", ", queueItem.Phases.Select(FilterCache.Instance.PhaseName2));
        gui.AddLog(LogCategory.Action, string.Concat("Added ", entry.Item.Record.GetName(false), " to queue: ", phases));
    }

    private void OnOpenWindowClick(object? s, EventArgs e)
    {
        // The dialog is disposed on exit. Nothing is added unless it returns OK with a non-null
        // QueueItems.
        using var form = new AddMultiWindow();
        if (form.ShowDialog(this) != DialogResult.OK) return;
        if (form.QueueItems is null) return;

        Program.Vm.Queue.AddItemsToQueue(form.QueueItems);

        LoadQueue();
        SaveQueue();
        gui.AddLog(LogCategory.Action, $"Added {form.QueueItems.Count} items to queue.");
    }

    private void OnRemoveQueueItemClick(object? s, EventArgs e)
    {
        if (itemListView.SelectedItems.Count == 0)
        {
            vBot.UI.Utils.Error("Please select at least one item to remove.");
            return;
        }

        // Only the first selected row is removed, even when several are selected; its Tag must
        // hold a QueueItem.
        var itemQueue = itemListView.SelectedItems[0].Tag as QueueItem;
        if (itemQueue is null) return;

        Program.Vm.Queue.RemoveItemFromQueue(itemQueue);

        LoadQueue();
        SaveQueue();
        gui.AddLog(LogCategory.Action, "Removed item from queue.");
    }

    private void OnClearQueueClick(object? s, EventArgs e)
    {
        var result = MessageBox.Show("Remove all items from the queue?", "Clear queue", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (result != DialogResult.Yes) return;

        Program.Vm.Queue.Clear();

        LoadQueue();
        SaveQueue();
        gui.AddLog(LogCategory.Action, "Removed all items from queue.");
    }

    private void OnStartClick(object? s, EventArgs e)
    {
        // Filled by LoadBotbase through the ref parameter.
        IBotbase? botbase = null;

        var bundle = Program.Vm.ActiveBundle;
        if (bundle is null || !bundle.IsConfigured)
        {
            vBot.UI.Utils.Error("Please select a mode to start Alchemy.");
            return;
        }

        var bot = Script.gBot();
        // This block is skipped only when a bot exists and its botbase is already named "1.Main".
        // Otherwise it stops any other running botbase once the user agrees, then loads "1.Main"
        // from the script's botbase directory.
        if (!(bot is not null && bot.Botbase is not null && bot.Botbase.Name == "1.Main"))
        {
            if (bot is not null && bot.Running && bot.Botbase is not null && bot.Botbase.Name != "1.Main")
            {
                var answer = MessageBox.Show(
                    string.Concat("The bot is currently running ", bot.Botbase.Name, ". Stop it and start Alchemy?"),
                    "Alchemy",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                if (answer != DialogResult.Yes) return;

                // The name is read before Stop is called, so the log names the botbase that was
                // running.
                var name = bot.Botbase?.Name ?? "Unknown";
                bot.Stop();
                gui.AddLog(LogCategory.Action, string.Concat("Stopped ", name, " to start Alchemy."));
            }

            if (!Script.LoadBotbase(Script.GetBotbaseDirectory(Script.GetScriptDirectory()), "1.Main", ref botbase))
            {
                vBot.UI.Utils.Error("Before proceeding, please manage your bot and assets.");
                return;
            }

            // With no bot, SetBotbase is skipped, but the load is still logged.
            bot?.SetBotbase(botbase);
            gui.AddLog(LogCategory.Action, "Alchemy botbase loaded.");
        }

        if (Player.GetPlayer() is null)
        {
            vBot.UI.Utils.Error("Player is not logged in. Please log in to the game before starting Alchemy.");
            return;
        }

        if (Program.Vm.Queue.Count == 0)
        {
            vBot.UI.Utils.Error("Please add at least one item to the queue.");
            return;
        }

        if (Program.Vm.IsRunning)
        {
            vBot.UI.Utils.Error("Alchemy is already running. Stop the current run before starting a new one.");
            return;
        }

        // Reset runs before PendingCount is read, so the pending check sees the queue as it is
        // after the reset.
        Program.Vm.Queue.Reset();

        if (Program.Vm.Queue.PendingCount == 0)
        {
            vBot.UI.Utils.Error("No queue items available to run Alchemy.");
            return;
        }

        // Confirmation comes last, after every other check has passed, and declining leaves the
        // queue reset but not started.
        if (!ShowConfirmation()) return;

        Program.Vm.StartProcessing();
        tool.Open(this);
    }

    /// <summary>
    /// Shows a summary of the pending queue items and asks the user to confirm the run.
    /// </summary>
    private bool ShowConfirmation()
    {
        // All three flags are computed over pending entries only. Only a Yes result from
        // AlchemyQueueForm returns true.
        var pending = Program.Vm.Queue.GetQueue()
            .Where(FilterCache.Instance.IsPending2)
            .ToList();

        var hasReady = pending.Any(FilterCache.Instance.IsQueueReady2);
        var hasFinished = pending.Any(FilterCache.Instance.IsQueueFinished2);
        var hasFailed = pending.Any(FilterCache.Instance.IsQueueFailed);

        using var form = new AlchemyQueueForm(this, pending.Count, hasReady, hasFinished, hasFailed);
        return form.ShowDialog(this) == DialogResult.Yes;
    }
}
