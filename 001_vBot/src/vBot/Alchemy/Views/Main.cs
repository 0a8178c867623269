/*
 * Drives the alchemy panel: it reads the player's inventory through static helpers, fills the
 * settings controls, lists an item's magic options and attributes, and can stop another running
 * bot before loading this one. Most methods that touch the game first check design mode and the
 * refresh guard, then wrap their reads in try/catch, so a failure is logged to chat or dropped
 * instead of escaping to the form. The selected item is held outside this control: SelectionWriter
 * stores it, and after each write itemDetailsPanel gets the value SelectionReader returns.
 */
using vBot.Alchemy.Views.Settings;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects;
using vBot.Core.Plugins;

namespace vBot.Alchemy.Views;

public partial class Main : DoubleBufferedControl {
    /// <summary>
    /// Builds three sorted, separator-joined lists: dismantlable items, filtered materials that
    /// have a quantity, and stackable materials. These are joined with a second separator. The view
    /// is updated only when the text differs from lastExportText, so an unchanged inventory causes
    /// no redraw. Any exception is swallowed and lastExportText keeps its old value.
    /// </summary>
    private void ExportInventory(object? sender, EventArgs e) {
        if (ExportGuard.IsBlocked(this))
            return;

        // The inventory is fetched again inside the try, so one that disappears after this check
        // ends in the empty catch.
        if (GameSession.GetPlayer() == null || InventoryItemSource.GetInventory(GameSession.GetPlayer()) == null)
            return;

        try {
            var inventory = InventoryItemSource.GetInventory(GameSession.GetPlayer());
            var dismantlable = inventory.Where(FilterCache.Instance.CanDismantle2).ToList();

            var materials = ItemQuery.Find(InventoryItemSource.GetInventory(GameSession.GetPlayer()),
                    ItemFilterBuilder.Build((byte)ConstantProvider.Get(29), 1, (byte)ConstantProvider.Get(53), 1))
                .Where(FilterCache.Instance.HasQuantity2).ToList();

            var dismantlableText = StringFormatter.Join(StringTable.Get(31018),
                dismantlable.OrderBy(FilterCache.Instance.GetItemLevel2).Select(FilterCache.Instance.GetItemKey2));

            var materialsText = StringFormatter.Join(StringTable.Get(31018),
                materials.OrderBy(FilterCache.Instance.GetBaseLevel2).Select(FilterCache.Instance.GetFullKey2));

            var stackables = InventoryItemSource.GetInventory(GameSession.GetPlayer())
                .Where(FilterCache.Instance.IsStackableMaterial2).ToList();

            var stackablesText = StringFormatter.Join(StringTable.Get(31018),
                stackables.OrderBy(FilterCache.Instance.GetStackLevel2).Select(FilterCache.Instance.GetPartialKey2));

            var text = $"{dismantlableText}{StringTable.Get(30914)}{materialsText}{StringTable.Get(30914)}{stackablesText}";

            // Storing the text before the update means an equal result on the next call is
            // skipped.
            if (text != lastExportText) {
                lastExportText = text;
                VisibleHandler.Update(this);
            }
        }
        catch {
        }
    }

    private void BindSettings() {
        autoSellCheckBox.Checked = AutoSellSetting.Read();
        agilityCheck.Checked = AgilitySetting.Read();
        autoCheckBox.Checked = AutoSetting.Read();
        autoRepeatCheck.Checked = AutoRepeatSetting.Read();

        // Clamps the stored value to at least 1 and at most the provider bound; a stored 0 or
        // negative value shows as 1.
        var maximumValue = Math.Max(1, Math.Min(ConstantProvider.Get(54), MaximumValueSetting.Read()));
        maximumValueUpDown.Value = maximumValue;

        // Clamped to the control's own range (the hidden bounds' stand-ins are their ids).
        var amount = Math.Max((int)amountUpDown.Minimum, Math.Min((int)amountUpDown.Maximum, AmountSetting.Read()));
        amountUpDown.Value = amount;

        // Handlers are attached only after the stored values are assigned, so loading the settings
        // does not fire them.
        autoRepeatCheck.CheckedChanged += OnStackCheckedChanged;
        maximumValueUpDown.ValueChanged += OnThresholdChanged;
        amountUpDown.ValueChanged += OnAmountChanged;
    }

    /// <summary>
    /// TryStartProcessing is not called here; it is handed to RefreshScheduler to run.
    /// </summary>
    private void QueueRefresh() {
        if (DesignModeChecker.IsDesignMode(this) || RefreshGuard.IsBlocked(this))
            return;

        RefreshScheduler.Run(TryStartProcessing);
    }

    /// <summary>
    /// The bot reload and the inventory view load both run only when a character inventory is
    /// found. Failures go to chat with a prefix string.
    /// </summary>
    private void LoadInventory() {
        if (DesignModeChecker.IsDesignMode(this) || RefreshGuard.IsBlocked(this))
            return;

        try {
            var player = GameSession.GetPlayer();
            var inventory = player == null ? null : CharacterInventoryLocator.Find(player);

            if (inventory != null) {
                BotReloader.Reload(this);
                InventoryViewLoader.Load(this);
            }
        }
        catch (Exception ex) {
            ChatLogger.Log(StringTable.Get(31652) + ExceptionText.Describe(ex));
        }
    }

    /// <summary>
    /// Replaces the current selection with the first inventory item that IsSameKindAsSelected
    /// accepts. Nothing changes if there is no inventory, no current selection or no match.
    /// </summary>
    private void SelectFirstItem() {
        var player = GameSession.GetPlayer();
        var inventory = player == null ? null : CharacterInventoryLocator.Find(player);

        if (inventory == null)
            return;

        if (SelectionReader.Read(this) == null)
            return;

        var item = InventoryItemSource.GetInventory(GameSession.GetPlayer()).FirstOrDefault(IsSameKindAsSelected);

        if (item == null)
            return;

        SelectionWriter.Write(this, item);
        itemDetailsPanel?.Invoke(SelectionReader.Read(this));
    }

    /// <summary>
    /// The row is appended through UiDispatcher, so the list is changed on the UI thread. The same
    /// two columns also go to the log, but only while enableCheckBox is checked.
    /// </summary>
    public void LogBotStatus(string firstColumn, string secondColumn) {
        var appender = new ListRowAppender();
        appender.FirstColumn = firstColumn;
        appender.SecondColumn = secondColumn;
        appender.Owner = this;
        UiDispatcher.Run(appender.AppendRow);

        if (enableCheckBox != null && enableCheckBox.Checked)
            LogWriter.Write((LogCategory)ConstantProvider.Get(56),
                StringTable.Get(31544) + appender.FirstColumn + StringTable.Get(31261) + appender.SecondColumn);
    }

    private void ApplyWhenReady() {
        // When called from a worker thread, it re-enters itself on the UI thread and returns, so
        // WindowOpener.Open only runs on the UI thread.
        if (ThreadAccess.IsInvokeRequired(this)) {
            UiInvoker.Invoke(this, ApplyWhenReady);
            return;
        }

        WindowOpener.Open(this);
    }

    /// <summary>
    /// Returns true at once if the current bot's plugin already has the expected name. If a
    /// different plugin is running, the user is asked; any answer other than the accepted result
    /// returns false, otherwise that bot is stopped and this is logged. Last, it tries to load the
    /// script; success returns true, failure shows an alert and returns false.
    /// </summary>
    private bool EnsureBotRunning() {
        IBotbase? botbase = null;

        if (BotProvider.GetBot() != null && PluginProvider.GetPlugin(BotProvider.GetBot()) != null
            && PluginNameReader.GetName(PluginProvider.GetPlugin(BotProvider.GetBot())) == StringTable.Get(31283))
            return true;

        if (BotProvider.GetBot() != null && BotProvider.GetBot().Running
            && PluginProvider.GetPlugin(BotProvider.GetBot()) != null
            && PluginNameReader.GetName(PluginProvider.GetPlugin(BotProvider.GetBot())) != StringTable.Get(31283)) {
            if ((int)MessageBoxService.Show(
                    StringTable.Get(30365) + BotNameResolver.Resolve(PluginProvider.GetPlugin(BotProvider.GetBot())) + StringTable.Get(30379),
                    StringTable.Get(30310),
                    (MessageBoxButtons)ConstantProvider.Get(30),
                    (MessageBoxIcon)ConstantProvider.Get(15)) != ConstantProvider.Get(37))
                return false;

            BotStopper.Stop(BotProvider.GetBot());
            LogWriter.Write((LogCategory)ConstantProvider.Get(56), StringTable.Get(30322));
        }

        // botbase is filled by TryLoad through ref and is only used when the load succeeds; it is
        // passed on only if a bot exists.
        if (ScriptLoader.TryLoad(ScriptPathProvider.Get(ScriptDirectoryProvider.Get()), StringTable.Get(31283), ref botbase)) {
            var bot = BotProvider.GetBot();
            if (bot != null)
                BotScriptLoader.Load(bot, botbase);

            LogWriter.Write((LogCategory)ConstantProvider.Get(56), StringTable.Get(29150));
            return true;
        }

        AlertService.Show(StringTable.Get(29069));
        return false;
    }

    private void OnIgnoredEventA(object? sender, EventArgs e) {
    }

    private void OnIgnoredEventB(object? sender, EventArgs e) {
    }

    private void OnIgnoredEventC(object? sender, EventArgs e) {
    }

    private void OnIgnoredEventD(object? sender, EventArgs e) {
    }

    private void OnIgnoredEventE(object? sender, EventArgs e) {
    }

    /// <summary>
    /// The timer is created and its Tick is wired to OnRedrawRequested, but it is not started here.
    /// </summary>
    private void InitializeRefreshTimer() {
        refreshTimer = new System.Windows.Forms.Timer { Interval = ConstantProvider.Get(52) };
        refreshTimer.Tick += OnRedrawRequested;
        StatisticsView.Refresh(this);
    }

    private void UpdateStatistics() {
        if (DesignModeChecker.IsDesignMode(this) || RefreshGuard.IsBlocked(this))
            return;

        try {
            var stats = StatisticsStore.Current();
            var elapsed = ElapsedReader.Read(stats);

            // Hours come from TotalHours, so longer runs keep counting up. For example, 26h 5m 3s
            // shows 26 hours, not 2. When no time has passed, a placeholder string is shown
            // instead.
            expLabel.Text = elapsed.TotalSeconds > 0
                ? ((int)elapsed.TotalHours).ToString(StringTable.Get(28765)) + StringTable.Get(29533)
                  + elapsed.Minutes.ToString(StringTable.Get(28765)) + StringTable.Get(29533)
                  + elapsed.Seconds.ToString(StringTable.Get(28765))
                : StringTable.Get(28756);

            // The strength label uses the placeholder unless the value is positive, and then
            // prefixes it.
            strengthLabel.Text = StrengthStat.Read(stats) <= 0
                ? StringTable.Get(28756)
                : StringTable.Get(29548) + StrengthStat.Read(stats);

            bonusLabelA.Text = BonusCountA.Read(stats).ToString();
            bonusLabelE.Text = BonusCountE.Read(stats).ToString();
            bonusLabelD.Text = BonusCountD.Read(stats).ToString();
            bonusLabelC.Text = BonusCountC.Read(stats).ToString();
            bonusLabelB.Text = BonusCountB.Read(stats).ToString();
            bonusLabelF.Text = BonusCountF.Read(stats).ToString();
        }
        catch (Exception ex) {
            ChatLogger.Log(StringTable.Get(29546) + ExceptionText.Describe(ex));
        }
    }

    private void ResetStatistics(object? sender, EventArgs e) {
        // The stored statistics are reset first, so the refresh and the log line reflect the
        // cleared values.
        StatisticsResetter.Reset(StatisticsStore.Current());
        StatisticsView.Refresh(this);
        LogWriter.Write((LogCategory)ConstantProvider.Get(56), StringTable.Get(29346));
    }

    private void CreateSettingsViews() {
        // All three views are docked the same way and added to centerPanel; only the enhance view
        // starts visible.
        var enhance = new EnhanceSettingsView();
        enhance.Visible = true;
        enhance.Dock = ConstantProvider.Get<DockStyle>(28);
        ViewFlagSetter.Set(enhance, false);
        enhanceSettings = enhance;

        magicOptionsSettings = new MagicOptionsSettingsView {
            Visible = false,
            Dock = ConstantProvider.Get<DockStyle>(28)
        };

        attributeSettings = new AttributesSettingsView {
            Visible = false,
            Dock = ConstantProvider.Get<DockStyle>(28)
        };

        centerPanel.Controls.Add(enhanceSettings);
        centerPanel.Controls.Add(magicOptionsSettings);
        centerPanel.Controls.Add(attributeSettings);

        BotReloader.Reload(this);
        ViewRefresher2.Refresh(this);
        WindowOpener.Open(this);
    }

    /// <summary>
    /// The state object carries Owner and the chosen Entry to DismantleItem and ApplyItem. It
    /// returns when nothing is selected (index -1) or the entry holds no item data.
    /// </summary>
    private void OnFilterChanged(object? sender, EventArgs e) {
        var state = new FilterState();
        state.Owner = this;

        if (filterComboBox.SelectedIndex < 0)
            return;

        state.Entry = filterComboBox.Items[filterComboBox.SelectedIndex] as AlchemyListItem;

        var entry = state.Entry;
        InventoryItem? item = entry == null ? null : ListItemDataReader.Read(entry);

        if (item == null)
            return;

        // The selection is set to the resolved alchemy target, not the raw list item.
        SelectionWriter.Write(this, AlchemyTargetResolver.Resolve(state.Entry));
        itemDetailsPanel?.Invoke(SelectionReader.Read(this));

        // The two actions are queued through UiActionRunner in this order: dismantle, then apply.
        UiActionRunner.Run(this, state.DismantleItem);
        UiActionRunner.Run(this, state.ApplyItem);
    }

    private void ShowMagicOptions(InventoryItem item) {
        // The list is cleared first, so an item without options leaves it empty.
        ignoredListBox.Items.Clear();

        if (ItemOptionSource.Get(item) == null)
            return;

        foreach (var option in ItemOptionSource.Get(item)) {
            var refOption = RefOptionLookup.Find(ClientAccess.Get(), OptionKeyReader.Read(option));

            // Options that have no reference entry are skipped, not shown.
            if (refOption != null)
                ignoredListBox.Items.Add(OptionTextFormatter.Format(refOption, OptionIds.Read(option)));
        }
    }

    private void ShowAttributes(InventoryItem item) {
        attributesList.Items.Clear();

        // A zero attribute total means nothing to show, and the list stays empty.
        if (AttributeTotal.Read(ItemAttributeReader.Read(item)) == 0ul)
            return;

        var groups = AttributeGroupSource.Get(ItemDefinitionLookup.Find(item));

        if (groups == null)
            return;

        foreach (var group in groups) {
            var slot = AttributeSlotResolver.Resolve(group, ItemDefinitionLookup.Find(item));
            var name = AttributeNameReader.Read(group);
            // The attributes are read again on each loop, so changes the ref call makes to the
            // local copy do not carry into the next group.
            var attributes = ItemAttributeReader.Read(item);

            attributesList.Items.Add($"{name}{StringTable.Get(29267)}{AttributeValueReader.Read(ref attributes, slot)}{StringTable.Get(29287)}");
        }
    }
}
