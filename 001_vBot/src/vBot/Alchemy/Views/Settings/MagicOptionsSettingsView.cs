using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Magic;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;
using vBot.Core.Theming;

namespace vBot.Alchemy.Views.Settings;

[ToolboxItem(false)]
public partial class MagicOptionsSettingsView : DoubleBufferedControl
{
    #region Fields

    /// <summary>
    /// While false, OnContainerConfigurationChanged does nothing. Bulk Checked changes are made
    /// with it off, then one rebuild runs after it is set back to true.
    /// </summary>
    bool _onSettingActivation;
    Font? _loadingFont;

    /// <summary>
    /// Debounces refresh requests. Each ScheduleRefresh restarts it, so a burst of item events
    /// produces a single RefreshOptions one Interval after the last one.
    /// </summary>
    System.Windows.Forms.Timer? _configurationChangedTimer;

    /// <summary>
    /// Signature of the item the list was last built for. Setting it to null forces the next
    /// refresh to rebuild the list.
    /// </summary>
    string? _previousContainerId;

    #endregion

    public MagicOptionsSettingsView()
    {
        CheckForIllegalCrossThreadCalls = false;
        InitializeComponent();
        ClientEventHub.Subscribe(StringTable.Get(31864), new Action(Initialize));
        ActionSubscriber.Subscribe(ComponentHub.GetInstance(), new Action(ClearCache));
        ControlEventBinder.Apply(this);
    }

    void ClearCache()
    {
        _previousContainerId = null;
        ScheduleRefresh();
    }

    void Initialize()
    {
        if (ViewLocator.GetView() is not null)
        {
            ItemEventSubscriber.Subscribe(ViewLocator.GetView(), new Main.ItemAction(OnInventoryItemsUpdated));
            ItemEventUnsubscriber.Register(ViewLocator.GetView(), new Main.ItemChangedHandler(OnServerItemAdded));
        }
    }

    void OnServerItemAdded(InventoryItem item, BotState state)
    {
        if (state != BotState.Success)
        {
            return;
        }

        ScheduleRefresh();
    }

    void OnInventoryItemsUpdated(InventoryItem currentContainer)
    {
        ScheduleRefresh();
    }

    /// <summary>
    /// Runs for both checking and unchecking. A row whose option is at or above its maximum, or
    /// that has no stone, is forced back to unchecked. That reset raises ItemChecked again.
    /// </summary>
    void ListItemCheckedChanged(object sender, ItemCheckedEventArgs e)
    {
        MagicOptionEntry? listViewItemInfo = e.Item.Tag as MagicOptionEntry;
        if (listViewItemInfo!.OptionInfo is not null)
        {
            // If Record is null, the lifted comparison is false, so the row is not treated as
            // capped.
            if (listViewItemInfo.OptionInfo.Value >= listViewItemInfo.OptionInfo.Record?.MaxValue)
            {
                e.Item.Checked = false;
                return;
            }
        }

        if (listViewItemInfo.Item is not null)
        {
            this.OnContainerConfigurationChanged();
            return;
        }

        e.Item.Checked = false;
    }

    void CheckTargetButton_Click(object sender, EventArgs e)
    {
        if (this.listView.Items.Count == 0)
        {
            return;
        }

        this._onSettingActivation = false;
        foreach (ListViewItem listViewItem in this.listView.Items)
        {
            MagicOptionEntry? listViewItemInfo = listViewItem.Tag as MagicOptionEntry;
            // Soul groups are never bulk-checked. Rows that are already checked stay checked.
            if (MagicOptionsSettingsView.EnableConfigOption(listViewItemInfo) && !MagicOptionsSettingsView.IsSoulMetadata(listViewItemInfo))
            {
                listViewItem.Checked = true;
            }
        }
        this._onSettingActivation = true;
        this.OnContainerConfigurationChanged();
    }

    /// <summary>
    /// Null or empty groups return false.
    /// </summary>
    static bool IsSoulMetadata(MagicOptionEntry? listViewItemInfo)
    {
        string? group = listViewItemInfo?.ReferenceOption?.Group;
        if (string.IsNullOrEmpty(group))
        {
            return false;
        }

        return group == StringTable.Get(30616)
            || group == StringTable.Get(30650)
            || group == StringTable.Get(30581)
            || group == StringTable.Get(30489);
    }

    public void RefreshOptions()
    {
        if (SelectedItemProvider.GetSelectedItem(ViewLocator.GetView()) is null)
        {
            return;
        }
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(this.RefreshOptions));
            return;
        }
        string containerId = GetItemSignature(SelectedItemProvider.GetSelectedItem(ViewLocator.GetView()));
        if (containerId == this._previousContainerId)
        {
            return;
        }
        // Stored before the rebuild, so an unchanged signature skips all of the work below.
        this._previousContainerId = containerId;
        try
        {
            this.listView.BeginUpdate();
            this.listView.Items.Clear();
            // Keeps the Checked values set while adding rows from rewriting MagicContext one row
            // at a time.
            this._onSettingActivation = false;
            InventoryItem? container = SelectedItemProvider.GetSelectedItem(ViewLocator.GetView());
            if (container is null)
            {
                this.listView.EndUpdate();
                return;
            }

            foreach (RefMagicOpt group in ClientAccess.GetReferenceManager().GetMagicOptions(container.Record.TypeID3, container.Record.TypeID4))
            {
                if (group is null)
                {
                    continue;
                }

                IEnumerable<InventoryItem> stones = container.GetMagicStones(group.Group);
                MagicOptionInfo? magicOptionInfo = null;
                if (container.MagicOptions is not null)
                {
                    foreach (MagicOptionInfo option in container.MagicOptions)
                    {
                        if (option.Record?.Group != group.Group)
                        {
                            continue;
                        }

                        // When the stored option's level differs from the item's Degree, the row
                        // shows the existing value under the Id of the current degree's option.
                        if (option.Record.Level != container.Record.Degree)
                        {
                            RefMagicOpt? optionByGroupAndLevel = ClientAccess.GetReferenceManager().GetMagicOption(group.Group, (byte)container.Record.Degree);
                            if (optionByGroupAndLevel is null)
                            {
                                break;
                            }
                            magicOptionInfo = new MagicOptionInfo
                            {
                                Id = optionByGroupAndLevel.Id,
                                Value = option.Value
                            };
                            break;
                        }

                        magicOptionInfo = option;
                        break;
                    }
                }

                // A row is enabled only when a stone exists and the current value is below its
                // maximum.
                bool enabled = stones.Any();
                if (magicOptionInfo is not null && magicOptionInfo.Value >= magicOptionInfo.Record.MaxValue)
                {
                    enabled = false;
                }

                // Groups with no option at the item's degree get no row.
                RefMagicOpt? maxOption = ClientAccess.GetReferenceManager().GetMagicOption(group.Group, (byte)container.Record.Degree);
                if (maxOption is null)
                {
                    continue;
                }

                ListViewItem listViewItem = new ListViewItem(group.GetDisplayName());
                listViewItem.Tag = new MagicOptionEntry
                {
                    Item = stones.FirstOrDefault(),
                    ReferenceOption = group,
                    OptionInfo = magicOptionInfo
                };
                listViewItem.BackColor = ThemeState.IsDark() ? ThemeSelector.GetBackColor(VBotThemeManager.Dark) : Color.Empty;
                listViewItem.ForeColor = enabled
                    ? (ThemeState.IsDark() ? ThemeSelector.GetForeColor(VBotThemeManager.Dark) : SystemColors.WindowText)
                    : (ThemeState.IsDark() ? ThemeSelector.GetDisabledForeColor(VBotThemeManager.Dark) : SystemColors.GrayText);

                listViewItem.SubItems.Add(magicOptionInfo is not null ? magicOptionInfo.Value.ToString() : StringTable.Get(28371));
                listViewItem.SubItems.Add(maxOption.MaxValue.ToString());
                // Total across all stacks, so stacks of 3 and 5 show the prefix followed by 8.
                listViewItem.SubItems.Add(stones.Any() ? StringTable.Get(28381) + stones.Sum(stone => stone.Amount) : "0");

                MagicContext? context = BotSession.GetState().MagicContext;
                // Restores the check state from the existing context: the row stays checked only
                // if the context holds a stone whose Record.ID matches this row's first stone, and
                // the row is enabled.
                listViewItem.Checked = context is not null
                    && context.MagicStones.Keys.FirstOrDefault(stone => stone.Record.ID == stones.FirstOrDefault()?.ItemId) is not null
                    && enabled;

                // One bold font is shared by every row. It is created once and disposed with the
                // control.
                if (this._loadingFont is null)
                {
                    this._loadingFont = new Font(this.Font, FontStyle.Bold);
                }

                listViewItem.Font = this._loadingFont;
                this.listView.Items.Add(listViewItem);
            }

            this.listView.EndUpdate();
            ControlEventBinder.Apply(this.listView);
            this._onSettingActivation = true;
            this.OnContainerConfigurationChanged();
        }
        catch (Exception ex)
        {
            ChatLogger.Log("An error occurred while adding item to OptionList: " + ex.Message);
            this.listView.EndUpdate();
            this._onSettingActivation = true;
            this._previousContainerId = null;
        }
    }

    /// <summary>
    /// Marshals to the UI thread before creating or restarting the Forms timer, because its Tick is
    /// raised on that thread.
    /// </summary>
    void ScheduleRefresh()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(ScheduleRefresh));
            return;
        }
        if ((this._configurationChangedTimer is null))
        {
            this._configurationChangedTimer = new System.Windows.Forms.Timer();
            this._configurationChangedTimer.Interval = ConstantProvider.Get(20);
            this._configurationChangedTimer.Tick += new EventHandler(RestartConfigurationChangedTimer);
        }
        this._configurationChangedTimer.Stop();
        this._configurationChangedTimer.Start();
    }

    /// <summary>
    /// Combines ItemId, OptLevel, option count and summed option values, for example options 3 and
    /// 5 give "2" and "8". When the player inventory is available, it also adds each group's stone
    /// total. The sum is taken as long so that adding many values does not overflow int. Errors
    /// while adding stone totals are ignored, and the part built so far is returned.
    /// </summary>
    static string GetItemSignature(InventoryItem? itemContainer)
    {
        int optionCount = itemContainer?.MagicOptions?.Count ?? 0;
        long optionSum = itemContainer?.MagicOptions?.Sum(option => (long)option.Value) ?? 0;
        StringBuilder builder = new StringBuilder();
        builder.Append((object?)itemContainer?.ItemId).Append((char)ConstantProvider.Get(48))
            .Append((object?)itemContainer?.OptLevel).Append((char)ConstantProvider.Get(48))
            .Append(optionCount).Append((char)ConstantProvider.Get(48))
            .Append(optionSum);
        try
        {
            if ((itemContainer is not null))
            {
                CharacterInventory? equipment = GameSession.GetPlayer()?.Inventory;
                if ((equipment is not null))
                {
                    foreach (RefMagicOpt refMagicOpt in ClientAccess.GetReferenceManager().GetMagicOptions(itemContainer.Record.TypeID3, itemContainer.Record.TypeID4))
                    {
                        if (refMagicOpt is null)
                        {
                            continue;
                        }

                        int amount = itemContainer.GetMagicStones(refMagicOpt.Group).Sum(stone => stone.Amount);
                        builder.Append((char)ConstantProvider.Get(105)).Append(refMagicOpt.Group).Append((char)ConstantProvider.Get(75)).Append(amount);
                    }
                }
            }
        }
        catch { }
        return builder.ToString();
    }

    /// <summary>
    /// Eligible for bulk checking only when the row has a stone and its option is not at its
    /// maximum. A null Record counts as not capped.
    /// </summary>
    static bool EnableConfigOption(MagicOptionEntry? listViewItemInfo)
    {
        if (listViewItemInfo?.Item is null)
        {
            return false;
        }

        if (listViewItemInfo.OptionInfo?.Record is not null && listViewItemInfo.OptionInfo.Value >= listViewItemInfo.OptionInfo.Record.MaxValue)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces MagicContext as a whole with the checked rows' first stones. A duplicate stone key
    /// makes Add throw, which shows an alert and keeps the entries added so far.
    /// </summary>
    void OnContainerConfigurationChanged()
    {
        if (this._onSettingActivation is false) return;
        AlchemyBotState state = BotSession.GetState();
        state.MagicContext = new MagicContext
        {
            Item = SelectedItemProvider.GetSelectedItem(ViewLocator.GetView()),
            MagicStones = new Dictionary<InventoryItem, RefMagicOpt>()
        };
        try
        {
            foreach (ListViewItem item in this.listView.CheckedItems)
            {
                MagicOptionEntry listViewItemInfo = (MagicOptionEntry)item.Tag;
                if (listViewItemInfo.Item is not null)
                {
                    BotSession.GetState().MagicContext.MagicStones.Add(listViewItemInfo.Item, listViewItemInfo.ReferenceOption);
                }
            }
        }
        catch (Exception ex)
        {
            AlertService.Show(StringTable.Get(26633) + ex.Message);
        }
    }

    /// <summary>
    /// Stopping first makes the timer single-shot per scheduled refresh.
    /// </summary>
    void RestartConfigurationChangedTimer(object sender, EventArgs e)
    {
        this._configurationChangedTimer?.Stop();
        this.RefreshOptions();
    }

    /// <summary>
    /// Row Tag. Item is the first matching stone and is the only stone placed into MagicStones.
    /// </summary>
    internal class MagicOptionEntry
    {
        public InventoryItem? Item { get; set; }
        public RefMagicOpt? ReferenceOption { get; set; }
        public MagicOptionInfo? OptionInfo { get; set; }
    }
}
