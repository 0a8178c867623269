/*
 * Handles part of the alchemy Main view: persisting the auto-retry option, reloading the bot, and
 * drawing the alchemy queue into a list view. A change to the option checkbox is saved to player
 * config before the auto-retry mode is applied. Refresh requests close the hosting form, and
 * redraw requests rebuild the queue list. That rebuild is skipped when a hash of each entry's
 * rarity, status and opt level, together with the row count, matches the previous render.
 * Otherwise every row is recreated with colours based on its status, and the prior selection is
 * restored by reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Queue;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Theming;

namespace vBot.Alchemy.Views
{
    public partial class Main : DoubleBufferedControl
    {
        private void OnOptionCheckedChanged(object? sender, EventArgs e)
        {
            // The setting is stored first, so the config already matches the checkbox when the
            // mode is applied.
            PlayerConfig.Set("AlchemyCasterAutoRetry", enableCheckBox.Checked);
            ApplyAutoRetryMode();
        }

        private void OnRefreshRequested(object? sender, EventArgs e)
        {
            // A refresh request closes the hosting form rather than rebuilding this view in place.
            CloseParentForm();
        }

        private void TryStartProcessing()
        {
            // Any exception from the reload or the button update is logged and swallowed, so
            // callers never see it.
            try
            {
                // The auto-start flag defaults to false when absent and here only produces a chat
                // notice; the reload runs either way.
                if (PlayerConfig.Get<bool>("AlchemyAutoStart", false))
                    Chat.WriteLine("AlchemyCaster: avvio automatico attivo.");

                ReloadBot();
                UpdateButtonStates();
            }
            catch (Exception ex)
            {
                Core.Utils.Logger.Error($"[ALCHEMY][ERROR] Fix: RefreshBot: {ex.Message}");
            }
        }

        private bool IsSameKindAsSelected(InventoryItem item)
        {
            // Only rarity is compared with the selected inventory item; opt level and other
            // properties are ignored.
            return item.Rarity == SelectedInventoryItem.Rarity;
        }

        private void OnRedrawRequested(object? sender, EventArgs e)
        {
            RefreshQueueList();
        }

        /// <summary>
        /// Rigenera la queue solo se cambiata (hash diverso).
        /// </summary>
        private void RefreshQueueList()
        {
            // Returns early in the designer or after disposal, so the list view is not touched in
            // those states.
            if (DesignMode || IsDisposed)
                return;

            try
            {
                IReadOnlyList<QueueItem> queue = AlchemyService.Instance.GetQueue();

                // Calcola hash basato su grado, stato e livello di ogni item
                int hash = queue.Count;
                // The hash is seeded with the count, and each entry folds in its rarity, status
                // and opt level in order. Reordering the queue therefore changes the hash, but a
                // change to any other property (such as a target or materials) does not trigger a
                // rebuild.
                foreach (var item in queue)
                {
                    hash = HashCode.Combine(hash, item.Item.Rarity, item.Status, item.Item.OptLevel);
                }

                // Se nessun cambiamento, salta il refresh
                if (hash == lastHash && itemListView.Items.Count == queue.Count)
                    return;

                lastHash = hash;

                // The selection is captured before Clear, because clearing the rows drops it.
                QueueItem? selected = null;
                if (itemListView.SelectedItems.Count > 0)
                    selected = itemListView.SelectedItems[0].Tag as QueueItem;

                // Painting is suspended while all rows are rebuilt; EndUpdate is called on both
                // the normal path and the exception path.
                itemListView.BeginUpdate();
                itemListView.Items.Clear();

                foreach (var item in queue)
                {
                    // Sub-items are added in column order: name, opt level, target, phase,
                    // materials, added, status.
                    var lvi = new ListViewItem(ItemExtensions.RefObjItem(item.Item).GetTranslatedName(false))
                    {
                        Tag = item
                    };
                    lvi.SubItems.Add($"+{item.Item.OptLevel}");
                    lvi.SubItems.Add(GetTargetText(item));
                    lvi.SubItems.Add(GetPhaseText(item));
                    lvi.SubItems.Add(GetMaterialsText(item));
                    lvi.SubItems.Add(GetAddedText(item));
                    lvi.SubItems.Add(item.Status.ToString());

                    // Colore in base allo stato
                    switch (item.Status)
                    {
                        // Pending rows use theme or system window colours, and the other states
                        // use fixed tints. Any status not listed here keeps the default row
                        // colours.
                        case QueueStatus.Pending:
                            lvi.BackColor = VBotThemeManager.IsDark ? ThemeColors.Background(VBotThemeManager.Dark) : SystemColors.Window;
                            lvi.ForeColor = VBotThemeManager.IsDark ? ThemeColors.Text(VBotThemeManager.Dark) : SystemColors.WindowText;
                            break;

                        case QueueStatus.Processing:
                            lvi.BackColor = VBotThemeManager.IsDark ? Color.FromArgb(91, 48, 15) : Color.LightYellow;
                            lvi.ForeColor = VBotThemeManager.IsDark ? Color.FromArgb(92, 18, 93) : SystemColors.WindowText;
                            break;

                        case QueueStatus.Completed:
                            lvi.BackColor = VBotThemeManager.IsDark ? Color.FromArgb(16, 39, 88) : Color.Honeydew;
                            lvi.ForeColor = VBotThemeManager.IsDark ? ThemeColors.SuccessText(VBotThemeManager.Dark) : SystemColors.WindowText;
                            break;

                        case QueueStatus.Failed:
                            lvi.BackColor = VBotThemeManager.IsDark ? Color.FromArgb(89, 90, 90) : Color.MistyRose;
                            lvi.ForeColor = VBotThemeManager.IsDark ? ThemeColors.ErrorText(VBotThemeManager.Dark) : SystemColors.WindowText;
                            break;
                    }

                    itemListView.Items.Add(lvi);

                    // Ripristina selezione
                    if (selected != null && ReferenceEquals(item, selected))
                    {
                        lvi.Selected = true;
                        lvi.Focused = true;
                    }
                }

                itemListView.EndUpdate();
                itemListView.Invalidate();
            }
            catch (Exception ex)
            {
                itemListView.EndUpdate();
                // Errors here go to chat rather than to the logger used in TryStartProcessing.
                Chat.WriteLine($"[ALCHEMY][ERROR] FixV3: RefreshQueueList: {ex.Message}");
            }
        }

        /// <summary>
        /// Wraps an inventory item so its ToString yields a label of slot, translated name and opt
        /// level, like "[13] Name (+5)". With a null item, each part is empty, giving "[]  (+)".
        /// </summary>
        internal class AlchemyListItem
        {
            private InventoryItem item;

            public AlchemyListItem(InventoryItem inventoryItem)
            {
                Item = inventoryItem;
            }

            public InventoryItem Item
            {
                get
                {
                    return item;
                }
                set
                {
                    item = value;
                }
            }

            public override string ToString()
            {
                InventoryItem? current = Item;
                RefObjItem? refObj = current == null ? null : ItemExtensions.RefObjItem(current);
                string? name = refObj?.GetTranslatedName(false);
                return $"[{current?.Slot}] {name} (+{current?.OptLevel})";
            }
        }

        internal delegate void ItemAction(InventoryItem item);

        /// <summary>
        /// Callback signature that pairs an inventory item with a BotState.
        /// </summary>
        internal delegate void ItemChangedHandler(InventoryItem item, BotState state);
    }
}
