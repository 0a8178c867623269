using vBot.Alchemy.Queue;
using vBot.Alchemy.Views.Settings;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views;

/// <summary>
/// The missing part of the view: the constructor, the settings pages, the selection and its
/// events, and the small members the other parts call.
/// </summary>
public partial class Main : DoubleBufferedControl
{
    public static Main Instance { get; private set; }

    private EnhanceSettingsView enhanceSettings;
    private MagicOptionsSettingsView magicOptionsSettings;
    private AttributesSettingsView attributeSettings;
    private CheckBox enableCheckBox;
    private ItemAction itemDetailsPanel;
    private int lastHash;
    private string lastExportText;
    private System.Windows.Forms.Timer refreshTimer;
    private readonly Gui gui = new();
    private readonly Gui tool = new();

    internal event ItemAction SelectedItemChanged;

    internal event ItemChangedHandler ItemStateChanged;

    public InventoryItem SelectedItem { get; private set; }

    private InventoryItem SelectedInventoryItem => SelectedItem;

    public Main()
    {
        Instance = this;
        InitializeLayout();
        BindSettings();
        CreateSettingsViews();
        InitializeRefreshTimer();
        // The selected item's details show in the item-details tabs; the settings pages follow it.
        itemDetailsPanel = item =>
        {
            ShowMagicOptions(item);
            ShowAttributes(item);
            SelectedItemChanged?.Invoke(item);
            // The attribute page follows the selection also when the view opens after the
            // character was loaded (it subscribes on "OnLoadCharacter").
            attributeSettings.RefreshAttributePanels();
        };
        var onLoadCharacter = new Action(LoadInventoryItems);
        EventManager.SubscribeEvent("OnLoadCharacter", onLoadCharacter);
        Disposed += (s, e) => EventManager.UnsubscribeEvent("OnLoadCharacter", onLoadCharacter);
        LoadInventoryItems();
        LoadQueue();
    }

    /// <summary>The mode the radio buttons pick (see OnModeChanged).</summary>
    private BotState CurrentMode => secondBotRadio.Checked ? BotState.MagicOptions : armorRadio.Checked ? BotState.Attribute : BotState.Enhance;

    internal void Select(InventoryItem item) => SelectedItem = item;

    /// <summary>The item a run works on (AlchemySubscriber clears it when the run succeeded).</summary>
    internal void SetActiveItem(InventoryItem item) => Select(item);

    /// <summary>A run's result as a row of the view's log list.</summary>
    internal void AddResult(string item, string result) => LogBotStatus(item, result);

    internal void ReloadItems() => LoadInventoryItems();

    /// <summary>Tells the settings pages that a run changed the item.</summary>
    internal void OnItemState(InventoryItem item, BotState state) => ItemStateChanged?.Invoke(item, state);

    private RecipeFilter CreateRecipeFilter() => BuildActionQueue();

    private void LoadQueue() => RefreshQueueList();

    /// <summary>Keeps the queue's slots and modes in the player's settings.</summary>
    private void SaveQueue() =>
        PlayerConfig.Set("Alchemy.Queue", string.Join(",", Program.Vm.Queue.GetQueue().Select(q => $"{q.Item.Slot}:{q.Mode}")));

    private void UpdateButtonStates()
    {
        saveButton.Enabled = !Program.Vm.IsRunning;
        resetButton.Enabled = Program.Vm.IsRunning;
    }

    private void ReloadBot() => LoadInventoryItems();

    /// <summary>Redraws the queue's rows (statuses, plus), the Start/Stop buttons and the statistics after a run's answer, start or end.</summary>
    internal void RefreshQueue() => RefreshView();

    private void RefreshView()
    {
        if (IsHandleCreated)
            BeginInvoke(new Action(() => { RefreshQueueList(); UpdateButtonStates(); UpdateStatistics(); }));
    }

    private void ApplyAutoRetryMode() => Program.Vm.AutoRetry = enableCheckBox.Checked;

    private void CloseParentForm() => FindForm()?.Close();

    /// <summary>The Stop button: stops the run.</summary>
    private void OnFormClosing(object sender, EventArgs e)
    {
        Program.Vm.StopProcessing();
        UpdateButtonStates();
    }

    /// <summary>The Close button.</summary>
    private void OnFormLoadFailed(object sender, EventArgs e) => CloseParentForm();

    private static string GetTargetText(QueueItem item) => item.Mode switch
    {
        BotState.Enhance => $"+{item.Filter?.MaxLevel ?? 0}",
        _ => item.Mode.ToString()
    };

    private static string GetPhaseText(QueueItem item) => item.CurrentPhase.ToString();

    private static string GetMaterialsText(QueueItem item) => string.Join(", ", item.Phases);

    private static string GetAddedText(QueueItem item) => item.AddedAt.ToString("HH:mm:ss");

    /// <summary>The view's log lines: the bot log under the Alchemy category.</summary>
    private sealed class Gui
    {
        public void AddChatLog(string text) => ChatLogger.Log(text);

        public void AddLog(LogCategory category, string text) => vBot.Core.Log.Notify(category, text);

        /// <summary>Brings the Alchemy window to the front.</summary>
        public void Open(Control view) => WindowOpener.Open(view);
    }
}

public partial class Main
{
    internal void RefreshStatistics() => UpdateStatistics();

    /// <summary>A line of the view's log list.</summary>
    private sealed class ListRowAppender
    {
        public string FirstColumn;
        public string SecondColumn;
        public Main Owner;

        public void AppendRow() => Owner.logListView.Items.Add(new ListViewItem(new[] { DateTime.Now.ToString("HH:mm:ss"), FirstColumn, SecondColumn }));
    }

    /// <summary>The queue-entry filter of the item list: slots already queued are left out.</summary>
    private sealed class InventoryFilter
    {
        public HashSet<byte> LevelSet = new();

        public bool IsOutsideLevelSet(InventoryItem item) => !LevelSet.Contains(item.Slot);

        public bool HasQuantityOutsideLevels(InventoryItem item) => item.Amount > 0 && IsOutsideLevelSet(item);
    }

    /// <summary>The picked entry of the item list.</summary>
    private sealed class FilterState
    {
        public Main Owner;
        public AlchemyListItem Entry;

        /// <summary>The settings pages follow the picked item.</summary>
        public void ApplyItem() => ComponentHub.GetInstance().Raise();

        public void DismantleItem() => Owner.Invalidate();
    }
}
