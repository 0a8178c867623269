/*
 * Event handlers and helpers for a double-buffered items panel: buttons route to refresh, reset,
 * load, save and apply routines, while key and mouse handlers clear the filterEnabled flag and
 * redraw the view. Items sort by ReqLevel1, then by a secondary level (MinReqLevel when positive,
 * otherwise MaxReqLevel), then by name. The nested comparer sorts ListView rows on the same
 * levels, with a fallback for rows that carry no item. LoadSettings fills every control from
 * PlayerConfig, pushes the values into shared slots and then calls ApplySettings. While isLoaded2
 * is set, OnKeyDown does nothing; OnShown clears it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Extensions;

namespace Items.Views;

public partial class Main : DoubleBufferedControl
{
    private void OnRefreshClick(object sender, EventArgs e)
    {
        RefreshPanel();
    }

    private void OnResetClick(object sender, EventArgs e)
    {
        ResetFilters();
    }

    private void OnTabChanged(object sender, EventArgs e)
    {
        // Leaving the items tab drops the loaded items, but only when the list holds at least one
        // item.
        if (mainTabs.SelectedTab != itemsTab && items.Count > 0)
            ClearItems();
    }

    private void OnKeyDown(object sender, EventArgs e)
    {
        if (isLoaded2)
            return;

        if (filterEnabled)
        {
            // A key press only ends filtering once a row is selected; with no selection the flag
            // stays set and nothing is redrawn.
            if (itemList.SelectedIndices.Count <= 0)
                return;

            filterEnabled = false;
            RefreshView();
        }
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
        if (filterEnabled)
        {
            // The flag is cleared for any button, but the view is only redrawn when the pressed
            // button matches the configured constant.
            filterEnabled = false;
            if (e.Button != (MouseButtons)ConstantSource.aqh(37))
                return;

            RefreshView();
        }
    }

    /// <summary>
    /// True for 0 through items.Count - 1; with an empty list every index fails, e.g. index 0 with
    /// Count 0.
    /// </summary>
    private bool IsValidIndex(int index)
    {
        if (index >= 0)
            return index < items.Count;

        return false;
    }

    private RefObjItem GetItemAt(int index)
    {
        // No bounds check here: an index outside the list makes the indexer throw, so test it
        // first with IsValidIndex or IsIndexInRange.
        return items[index];
    }

    private bool IsIndexInRange(int index)
    {
        if (index >= 0)
            return index < items.Count;

        return false;
    }

    private void OnLoadClick(object sender, EventArgs e)
    {
        ApplyFilterState();
    }

    private void OnSaveClick(object sender, EventArgs e)
    {
        SaveSettings();
    }

    private void OnApplyClick(object sender, EventArgs e)
    {
        refreshTimer2.Stop();

        // Control values are read here on the UI thread and passed as arguments, so
        // LoadShopGoodsAsync works from this snapshot rather than from the controls.
        var searchText = messageBox.Text;
        var categoryIndex = categoryBox2.SelectedIndex;
        var searchEnabled = searchEnabledCheck.Checked;

        // The returned task is discarded, so the handler returns at once without waiting for the
        // load to finish.
        _ = LoadShopGoodsAsync(categoryIndex, searchText, searchEnabled);
    }

    private int CompareItems(RefObjItem a, RefObjItem b)
    {
        var result = a.ReqLevel1.CompareTo(b.ReqLevel1);
        if (result == 0)
        {
            // Secondary key: MinReqLevel when positive, else MaxReqLevel; an item with min 0 and
            // max 40 sorts as 40, one with min 35 sorts as 35.
            var averageA = a.MinReqLevel() > 0 ? a.MinReqLevel() : a.MaxReqLevel();
            var averageB = b.MinReqLevel() > 0 ? b.MinReqLevel() : b.MaxReqLevel();
            result = averageA.CompareTo(averageB);
        }

        if (result == 0)
            result = string.Compare(a.GetName(true), b.GetName(true), StringComparison.CurrentCultureIgnoreCase);

        // Negating the ascending result reverses every key at once for descending order.
        return sortOrder == SortOrder.Descending ? -result : result;
    }

    private void OnAnimationTick(object sender, EventArgs e)
    {
        // Advances the step by 10 and wraps at the configured constant, then invalidates the panel
        // so it repaints with the new step.
        animationStep = (animationStep + 10) % ConstantSource.aqh(38);
        animationPanel.Invalidate();
    }

    private void LoadSettings()
    {
        enableAllCheckBox.Checked = true;

        // Each option falls back to the given default when PlayerConfig holds no value, so a new
        // profile gets false for most checks and true for a few.
        ShowValueCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19473), false);
        AutoUseCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19514), false);
        LootAllCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19491), false);
        LogEnabledCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19527), false);
        autoRefreshCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19562), false);
        filterTalismanCheckBox.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19600), false);
        hideSoldCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19637), false);
        excludeTextBox.Text = PlayerConfig.Get<string>(LocalizedStrings.aqb(19669), LocalizedStrings.aqb(19703));
        AutoDropCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19701), false);
        AutoPickupCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19724), false);
        autoBuyCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19749), false);
        ShowNameCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19829), false);
        firstIdInput.Text = PlayerConfig.Get<string>(LocalizedStrings.aqb(19870), LocalizedStrings.aqb(19703));
        compactCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19841), false);
        AutoStackCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19872), false);
        AutoEquipCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(19962), false);
        codeTextBox.Text = PlayerConfig.Get<string>(LocalizedStrings.aqb(19992), LocalizedStrings.aqb(19703));
        exportCompressCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20023), false);
        autoLootCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20050), true);
        autoSellCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20089), true);
        exportNameText.Text = PlayerConfig.Get<string>(LocalizedStrings.aqb(20126), LocalizedStrings.aqb(19703));
        exportTagText.Text = PlayerConfig.Get<string>(LocalizedStrings.aqb(20149), LocalizedStrings.aqb(20165));
        AutoOpenCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20163), false);
        KeepOpenCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20251), false);
        AutoSellCheck.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20227), false);
        groupByTypeCheckBox.Checked = PlayerConfig.Get<bool>(LocalizedStrings.aqb(20256), true);

        // These calls read the control state, so they must come after all the reads above.
        SharedSlot106.bpf(groupByTypeCheckBox.Checked);
        SharedSlot108.bpj(autoBuyCheck.Checked);
        SharedSlot109.bpl(autoRefreshCheck.Checked);
        SharedSlot110.bpn(filterTalismanCheckBox.Checked);
        SharedSlot104.bpb(autoLootCheck.Checked);
        SharedSlot107.bph(autoSellCheck.Checked);

        // This setting is written as true on every load, whatever was stored before.
        PlayerConfig.Set<bool>(LocalizedStrings.aqb(20292), true);
        SharedSlot105.bpd(true);

        // Text that does not parse as ulong leaves the slot untouched instead of sending a value.
        if (ulong.TryParse(firstIdInput.Text, out var firstId))
            SharedSlot116.bpz(firstId);

        SharedSlot111.bpp(compactCheck.Checked);
        SharedSlot112.bpr(hideSoldCheck.Checked);

        if (ulong.TryParse(excludeTextBox.Text, out var excludeId))
            SharedSlot117.bqb(excludeId);

        if (ulong.TryParse(codeTextBox.Text, out var codeId))
            SharedSlot118.bqd(codeId);

        SharedSlot113.bpt(exportCompressCheck.Checked);

        // The name value is accepted from 0 upward and the tag value only from 1, so "0" is
        // applied for the name but ignored for the tag.
        if (int.TryParse(exportNameText.Text, out var nameValue) && nameValue >= 0)
            SharedSlot119.bqf(nameValue);

        if (int.TryParse(exportTagText.Text, out var tagValue) && tagValue > 0)
            SharedSlot120.bqh(tagValue);

        // ApplySettings runs only after every slot has been set, followed by the two shared calls.
        ApplySettings();
        SharedSlot256.cat();
        SharedSlot257.cav();
    }

    private void OnShown()
    {
        isLoaded2 = false;
    }

    /// <summary>
    /// IComparer for ListView rows: ordered by levels from the RefObjItem in Tag, or by a leading
    /// number in the second column, then by row text, reversed for descending.
    /// </summary>
    private sealed class ListViewItemComparer : IComparer
    {
        private readonly SortOrder sortDirection;

        public ListViewItemComparer(SortOrder order)
        {
            sortDirection = order;
        }

        public int Compare(object x, object y)
        {
            // Anything that is not a ListViewItem compares equal, so mixed input returns 0 instead
            // of throwing.
            if (x is not ListViewItem itemX || y is not ListViewItem itemY)
                return 0;

            var result = CompareByName(itemX, itemY);
            if (result == 0)
                result = string.Compare(itemX.Text, itemY.Text, StringComparison.CurrentCultureIgnoreCase);

            return sortDirection == SortOrder.Descending ? -result : result;
        }

        private static int CompareByName(ListViewItem x, ListViewItem y)
        {
            var refItemX = x.Tag as RefObjItem;
            var refItemY = y.Tag as RefObjItem;

            // Level keys are used only when both rows carry a RefObjItem; if either lacks one,
            // both rows fall back to the second-column number.
            if (refItemX != null && refItemY != null)
            {
                var result = refItemX.ReqLevel1.CompareTo(refItemY.ReqLevel1);
                if (result != 0)
                    return result;

                var levelX = refItemX.MinReqLevel() > 0 ? refItemX.MinReqLevel() : refItemX.MaxReqLevel();
                var levelY = refItemY.MinReqLevel() > 0 ? refItemY.MinReqLevel() : refItemY.MaxReqLevel();
                return levelX.CompareTo(levelY);
            }

            // A row with fewer than two columns counts as 0.
            var numberX = ParseLeadingNumber(x.SubItems.Count > 1 ? x.SubItems[1].Text : string.Empty);
            var numberY = ParseLeadingNumber(y.SubItems.Count > 1 ? y.SubItems[1].Text : string.Empty);
            return numberX.CompareTo(numberY);
        }

        private static int ParseLeadingNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

            var number = 0;
            // Reads digits until the first non-digit: "42 pcs" gives 42 and "x42" gives 0.
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (!char.IsDigit(c))
                    break;

                number = number * 10 + (c - '0');
            }

            return number;
        }
    }
}
