/*
 * Shows and edits the alchemy manufacturing queue kept by AlchemyManager and mirrors its run
 * state. Button handlers change the manager's queue or run state and then redraw. The manager's
 * StatusChanged and QueueChanged events also drive RefreshUI and RefreshQueue, and both of those
 * marshal onto the UI thread. The sell-all checkbox and the loop-delay spinner write straight
 * through to manager settings. Dispose removes the event subscriptions so the manager stops
 * calling into a disposed control.
 */
using vBot.Alchemy.Bundle.Utils;
using vBot.Alchemy.Components;
using vBot.Alchemy.Views.Dialogs;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Theming;

namespace vBot.Alchemy.Views;

/// <summary>
/// Manufacture view - main UI for alchemy manufacturing
/// </summary>
public partial class ManufactureView : DoubleBufferedControl
{
    public ManufactureView()
    {
        InitializeComponent();
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        // Runs before any handler is attached, so copying manager values into the controls does
        // not write them back. It also avoids the unchecked path of ChkPowerful_CheckedChanged,
        // which would pause manufacturing.
        UpdateSettingsFromUI();

        chkPowerful.CheckedChanged += ChkPowerful_CheckedChanged;
        nudSpeed.ValueChanged += NupdSpeed_ValueChanged;
        btnAddTablet.Click += AddTablet_Click;
        btnRemove.Click += RemoveTablet_Click;
        btnClearQueue.Click += ClearQueue_Click;
        btnStartStop.Click += StartStopButton_Click;
        btnPause.Click += Pause_Click;
        btnCopyShoppingList.Click += CopyShoppingList_Click;

        // These events may be raised off the UI thread; both refresh methods handle that with
        // Invoke.
        AlchemyManager.StatusChanged += RefreshUI;
        AlchemyManager.QueueChanged += RefreshQueue;

        RefreshUI();
        RefreshQueue();
        Refresh();
    }

    /// <summary>
    /// Repeats both refreshes once the control has loaded, so the display reflects manager changes
    /// made after construction.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        RefreshUI();
        RefreshQueue();
    }

    /// <summary>
    /// Despite its name, this copies manager values into the controls. The delay is clamped to the
    /// spinner's 100–10000 range because NumericUpDown.Value throws when assigned outside Minimum
    /// and Maximum. For example, a stored 50 shows as 100 and 20000 shows as 10000.
    /// </summary>
    private void UpdateSettingsFromUI()
    {
        chkPowerful.Checked = AlchemyManager.SellAll;
        nudSpeed.Value = Math.Max(nudSpeed.Minimum, Math.Min(nudSpeed.Maximum, AlchemyManager.SearchLoopDelay));
    }

    /// <summary>
    /// Checking only stores the flag. Unchecking also pauses manufacturing and redraws the status
    /// area.
    /// </summary>
    private void ChkPowerful_CheckedChanged(object? sender, EventArgs e)
    {
        AlchemyManager.SellAll = chkPowerful.Checked;
        if (!chkPowerful.Checked)
        {
            AlchemyManager.PauseManufacture();
            RefreshUI();
        }
    }

    private void NupdSpeed_ValueChanged(object? sender, EventArgs e)
    {
        // The spinner bounds keep the cast within 100–10000.
        AlchemyManager.SearchLoopDelay = (int)nudSpeed.Value;
    }

    private void AddTablet_Click(object? sender, EventArgs e)
    {
        // An entry is added only when the dialog closes with OK. The using declaration disposes
        // the dialog in every case.
        using var dialog = new AddTabletDialog();
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            var entry = new ManufactureQueueEntry
            {
                ItemId = dialog.SelectedItemCode,
                ItemName = dialog.SelectedItemName,
                Quantity = dialog.SelectedQuantity,
                Completed = 0,
                Status = ManufactureStatus.Idle
            };

            AlchemyManager.AddToQueue(entry);
            RefreshQueue();
        }
    }

    private void RemoveTablet_Click(object? sender, EventArgs e)
    {
        if (lvwQueue.SelectedItems.Count == 0)
        {
            MessageBox.Show("Please select a tablet to remove.");
            return;
        }

        // MultiSelect is false, so index 0 is the only selection. RefreshQueue builds rows in
        // queue order, so this index matches the same position in AlchemyManager.Queue as long as
        // the list was rebuilt after the last queue change.
        AlchemyManager.RemoveFromQueueAt(lvwQueue.SelectedIndices[0]);
        Log.Debug("[AlchemyManager] AlchemyExtension: Tablet removed from queue");
        RefreshQueue();
    }

    private void ClearQueue_Click(object? sender, EventArgs e)
    {
        // Checks the displayed rows rather than AlchemyManager.Queue directly.
        if (lvwQueue.Items.Count == 0)
        {
            MessageBox.Show("Queue is already empty.");
            return;
        }

        var result = MessageBox.Show(
            "Are you sure you want to clear the entire queue?",
            "Clear Queue",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (result == DialogResult.Yes)
        {
            AlchemyManager.ClearQueue();
            RefreshQueue();
            Log.Debug(LogCategory.Alchemy, "[AlchemyManager] AlchemyExtension: Queue cleared");
        }
    }

    private void StartStopButton_Click(object? sender, EventArgs e)
    {
        if (AlchemyManager.Queue.Count == 0)
        {
            MessageBox.Show("Please add at least one tablet to the queue.");
            return;
        }

        // Manufacturing needs the sell-all option. If it is off, the user may enable it here or
        // cancel the start.
        if (!chkPowerful.Checked)
        {
            MessageBox.Show("The option \"Sell all useless potions\" is disabled.");

            var result = MessageBox.Show(
                "Enable it and start manufacturing?",
                "Start Manufacturing",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes)
            {
                return;
            }

            // Setting Checked fires ChkPowerful_CheckedChanged, which stores SellAll = true before
            // Start is called.
            chkPowerful.Checked = true;
        }

        AlchemyManager.Start();
        RefreshUI();
        Log.Debug(LogCategory.Alchemy, "[AlchemyManager] AlchemyExtension: Manufacturing started");
    }

    private void Pause_Click(object? sender, EventArgs e)
    {
        AlchemyManager.PauseManufacture();
        RefreshUI();
        Log.Debug(LogCategory.Alchemy, "[AlchemyManager] AlchemyExtension: Manufacturing stopped");
    }

    private void CopyShoppingList_Click(object? sender, EventArgs e)
    {
        CopyShoppingList();
        Log.Debug(LogCategory.Alchemy, "[AlchemyManager] AlchemyExtension: Shopping list copied");
    }

    private void RefreshUI()
    {
        // Must be executed on the main thread
        if (InvokeRequired)
        {
            // Invoke blocks the calling thread until the UI thread has finished the refresh.
            Invoke(new Action(RefreshUI));
            return;
        }

        // Update status
        var isActive = AlchemyManager.IsManufacturing;
        lblRunningStatus.Text = isActive ? "Status: Running" : "Status: Stopped";
        lblRunningStatus.ForeColor = isActive
            ? (VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.Success : Color.FromArgb(0, 128, 0))
            : (VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.PrimaryText : SystemColors.ControlText);

        // Update buttons
        btnStartStop.Enabled = !isActive;
        // While running, Start and the sell-all checkbox are disabled and only Break is enabled.
        // When stopped, the reverse holds.
        btnPause.Enabled = isActive;
        chkPowerful.Enabled = !isActive;

        // Statistics
        lblManufactured.Text = $"Manufactured: {AlchemyManager.ManufacturedTotal}";
        lblLoaded.Text = $"Loaded: {AlchemyManager.LoadedTotal}";

        // Current item
        var current = AlchemyManager.CurrentEntry;
        // Falls back to ItemId when the entry has no ItemName.
        lblCurrent.Text = current != null
            ? "Current: " + (current.ItemName ?? current.ItemId)
            : "Current: N/A";

        Refresh();
    }

    private void RefreshQueue()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(RefreshQueue));
            return;
        }

        // BeginUpdate suppresses repainting while every row is discarded and rebuilt from the
        // queue; EndUpdate repaints once.
        lvwQueue.BeginUpdate();
        lvwQueue.Items.Clear();

        foreach (var entry in AlchemyManager.Queue)
        {
            var item = new ListViewItem(
            [
                entry.ItemName ?? entry.ItemId,
                entry.Quantity.ToString(),
                entry.Completed.ToString(),
                entry.Status.ToString()
            ]);

            // Color based on theme to ensure visibility
            if (VBotThemeManager.IsDarkMode)
            {
                item.BackColor = VBotThemeManager.Dark.Surface;
                item.ForeColor = VBotThemeManager.Dark.PrimaryText;
            }

            lvwQueue.Items.Add(item);
        }

        lvwQueue.EndUpdate();
        lvwQueue.Refresh();
    }

    /// <summary>
    /// Totals the materials still needed by the queue. Only Idle or Processing entries with a known
    /// item, a recipe and remaining &gt; 0 count. Each material's requirement is its amount times
    /// the remaining quantity, summed across entries. Example: two entries with 3 and 2 left, each
    /// needing 4 of material X, give 12 + 8 = 20.
    /// </summary>
    private void UpdateMaterialRequirements()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(UpdateMaterialRequirements));
            return;
        }

        lvwMaterials.BeginUpdate();
        lvwMaterials.Items.Clear();

        var needed = new Dictionary<string, (int required, int available)>();
        foreach (var entry in AlchemyManager.Queue.Where(e =>
            e.Status == ManufactureStatus.Idle || e.Status == ManufactureStatus.Processing))
        {
            var refItem = entry.GetRefItem();
            if (refItem == null)
            {
                continue;
            }

            var recipe = refItem.GetManufactureRecipe();
            if (recipe == null)
            {
                continue;
            }

            // Entries already at or past their quantity contribute nothing.
            var remaining = entry.Quantity - entry.Completed;
            if (remaining <= 0)
            {
                continue;
            }

            foreach (var mat in recipe.Materials)
            {
                var required = mat.Amount * remaining;
                if (needed.ContainsKey(mat.Name))
                {
                    var (total, available) = needed[mat.Name];
                    needed[mat.Name] = (total + required, available);
                }
                else
                {
                    // Stock is looked up once per material name, on its first occurrence. Later
                    // entries only add to the required total.
                    var available = mat.Name.GetProductAmount();
                    needed[mat.Name] = (required, available);
                }
            }
        }

        foreach (var (name, (required, available)) in needed)
        {
            // Prefer server item name by ID if available (falls back to provided name)
            var refItem = Const.Instance.GetItemById(name);
            var resolvedName = refItem?.SafeName(false) ?? name;

            var item = new ListViewItem(
            [
                resolvedName,
                required.ToString(),
                available.ToString(),
                available >= required ? "OK" : "Missing"
            ]);

            // Color based on theme
            item.BackColor = VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.Surface : item.BackColor;
            // A material shows OK in green when stock covers the total, otherwise Missing in red.
            // For example, 20 needed with 20 available gives OK, and 20 needed with 19 available
            // gives Missing.
            item.ForeColor = available >= required
                ? (VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.Success : Color.Green)
                : (VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.Danger : Color.Red);

            lvwMaterials.Items.Add(item);
        }

        lvwMaterials.EndUpdate();
        lvwMaterials.Refresh();
    }

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        // Unsubscribing happens whether or not disposing is true, so the manager stops raising
        // refreshes into this control.
        AlchemyManager.StatusChanged -= RefreshUI;
        AlchemyManager.QueueChanged -= RefreshQueue;

        base.Dispose(disposing);
    }

    #endregion
}
