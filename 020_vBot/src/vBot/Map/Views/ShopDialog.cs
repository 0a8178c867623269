namespace vBot.Map.Views;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using global::vBot.Core.Client.ReferenceDb;
using global::vBot.Core.Client.ReferenceObjects;
using global::vBot.Core;
using global::vBot.Core.Objects;
using global::vBot.Core.Objects.Spawn;
using GameEditor.PK2;
using GameEditor.PK2.PK2Structs;
using DataTable = global::vBot.Core.Client.ReferenceDb.DataTable;

/// <summary>
/// Dialog for one merchant. Each request runs off the UI thread with the controls locked, then both
/// grids reload.
/// </summary>
public class ShopDialog : Form
{
    private readonly SpawnedNpc _npc;
    private readonly RefShopGroup _group;
    private readonly Dictionary<string, Image> _macroIconsBySlot = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
    private DataGridView dgGoods;
    private DataGridView dgMacros;
    private NumericUpDown numQtyBuy;
    private NumericUpDown numQtySell;
    private Button btnBuy;
    private Button btnSell;
    private Button btnSellMax;
    private Label lblHeader;
    public ShopDialog(SpawnedNpc npc)
    {
        this._npc = npc;
        // May be null. LoadGoods then leaves the goods grid empty but still lists the inventory.
        this._group = DataTable.GetRefShopGroup(Provider.GetDataMode(), ((RefObjCommon)npc.RefObj).CodeName);
        // Order matters: the grids must exist before StyleGrids adds columns, and the columns
        // before LoadGoods adds rows.
        this.InitializeStComponent();
        this.StyleGrids();
        this.LoadGoods();
        this.ApplyTheme();
    }

    private void InitializeStComponent()
    {
        this.Text = "NPC Shop - " + this._npc.RefObj.GetNameOrId(false);
        this.Size = new Size(950, 600);
        this.StartPosition = FormStartPosition.CenterParent;
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;

        this.lblHeader = new Label
        {
            Text = this._npc.RefObj.GetNameOrId(false),
            Font = new Font("Tahoma", 12f, FontStyle.Bold),
            Location = new Point(12, 9),
            AutoSize = true
        };

        this.dgGoods = new DataGridView { Location = new Point(12, 40), Size = new Size(400, 500) };
        this.dgMacros = new DataGridView { Location = new Point(520, 40), Size = new Size(400, 500) };

        this.btnBuy = new() { Text = "Buy", Location = new(425, 200), Size = new(80, 30) };
        // A maximum of 10000 keeps the later ushort casts in range.
        this.numQtyBuy = new NumericUpDown() { Location = new(425, 235), Size = new(80, 25), Minimum = 1, Maximum = 10000, Value = 1};
        this.btnSell = new() { Text = "Sell", Location = new(425, 300), Size = new(80, 30) };
        this.numQtySell = new NumericUpDown { Location = new(425, 335), Size = new(80, 25), Minimum = 1, Maximum = 10000, Value = 1 };
        this.btnSellMax = new() { Text = "GOLD MAX", Location = new(425, 500), Size = new(80, 30) };

        this.btnBuy.Click += this.BtnBuy_Click;
        this.btnSell.Click += this.BtnSell_Click;
        this.btnSellMax.Click += this.BtnSellMax_Click;

        this.Controls.Add(this.lblHeader);
        this.Controls.Add(this.dgGoods);
        this.Controls.Add(this.dgMacros);
        this.Controls.Add(this.btnBuy);
        this.Controls.Add(this.numQtyBuy);
        this.Controls.Add(this.btnSell);
        this.Controls.Add(this.numQtySell);
        this.Controls.Add(this.btnSellMax);

    }

    private void StyleGrids()
    {
        void style(DataGridView dg)
        {
            dg.AllowUserToAddRows = false;
            dg.AllowUserToDeleteRows = false;
            dg.ReadOnly = false;
            dg.RowHeadersVisible = false;
            dg.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dg.MultiSelect = false;
            dg.AllowUserToResizeColumns = true;
            dg.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dg.BackgroundColor = ThemeColors.GridBackground();
            dg.RowTemplate.Height = 24;

            // Column order Icon, Id, Item, Quantity, Obj must match the value order passed to
            // Rows.Add in LoadGoods.
            var iconCol = new DataGridViewImageColumn
            {
                Name = "Icon",
                HeaderText = "",
                Width = 28,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                ImageLayout = DataGridViewImageCellLayout.Zoom
            };
            dg.Columns.Add(iconCol);

            dg.Columns.Add("Id", "Id");
            dg.Columns.Add("Item", "Item");
            dg.Columns.Add("Quantity", "Quantity");
            // The click handlers read this cell back with an "as" cast, so it must hold the
            // RefShopGood or InventoryItem itself.
            dg.Columns.Add("Obj", "Obj"); // hidden, stores entry

            dg.Columns["Id"].Visible = false;
            dg.Columns["Obj"].Visible = false;
            dg.Columns["Quantity"].Width = 60;
            dg.Columns["Quantity"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        }

        style(this.dgGoods);
        style(this.dgMacros);
    }

    /// <summary>
    /// Rebuilds both grids from scratch. A good whose package or item record is missing is skipped.
    /// </summary>
    private void LoadGoods()
    {
        this.dgGoods.Rows.Clear();
        this.dgMacros.Rows.Clear();

        if (this._group != null)
        {
            var goods = DataTable.GetRefShopGoods(Provider.GetDataMode(), this._group);
            if (goods != null)
            {
                foreach (var good in goods)
                {
                    var pkg = DataTable.GetRefPackageItemScrap(Provider.GetDataMode(), good.RefPackageItemCodeName);
                    if (pkg == null) continue;
                    var itemObj = DataTable.GetRefItemScrap(Provider.GetDataMode(), pkg.RefItemCodeName);
                    if (itemObj == null) continue;

                    this.dgGoods.Rows.Add(this.GetIcon(itemObj), good.SlotIndex, itemObj.GetNameOrId(false),
                        1, good);
                }
            }
        }

        var inv = InventoryContainerHelper.Get(NpcShopPackets.GetInventory()).GetItems();
        foreach (var item in inv)
        {
            this.dgMacros.Rows.Add(this.GetIcon(item.RefObjItem), item.Slot, item.RefObjItem.GetNameOrId(false), item.Quantity, item);
        }
    }

    /// <summary>
    /// Icons are cached by code name, compared without case, falling back to the ID text. A missing
    /// icon caches a blank 35x35 bitmap, so it is only built once.
    /// </summary>
    private Image GetIcon(RefObjCommon obj)
    {
        // This blank bitmap is not cached.
        if (obj == null)
            return new Bitmap(35, 35);

        var codeName = obj.CodeName;
        if (codeName == null)
            codeName = obj.ID.ToString();

        if (this._macroIconsBySlot.TryGetValue(codeName, out var cached))
            return cached;

        var macro = obj.GetIcon();
        if (macro == null)
            macro = new Bitmap(35, 35);

        var bmp = macro;
        this._macroIconsBySlot[codeName] = bmp;
        return bmp;
    }

    private async void BtnBuy_Click(object sender, EventArgs e)
    {
        if (this.dgGoods.SelectedRows.Count == 0)
            return;

        var selected = this.dgGoods.SelectedRows[0].Cells["Obj"].Value as RefShopGood;
        if (selected == null)
            return;

        // A shop code of 255 ends the click without sending anything.
        var currentShopCode = PK2Extension.GetNpcShopCode(Provider.GetDataMode(), ((RefObjCommon)this._npc.RefObj).CodeName, selected);

        if (currentShopCode == 255)
        {
            return;
        }

        // Read here on the UI thread, before the work moves to the thread pool.
        var quantity = (ushort)this.numQtyBuy.Value;

        await this.GuardInteraction(() =>
        {
            // The merchant must be the selected entity before any shop request. This step is
            // repeated in every request path.
            if (Game.SelectedEntity?.UniqueId != this._npc.UniqueId)
                Game.SelectEntity(this._npc);

            Game.IsInteracting = true;
            try
            {
                NpcShopPackets.Buy(currentShopCode, selected.SlotIndex, quantity);
            }
            finally
            {
                Game.IsInteracting = false;
            }
        });
    }

    private async void BtnSell_Click(object sender, EventArgs e)
    {
        if (this.dgMacros.SelectedRows.Count == 0)
            return;

        var inv = this.dgMacros.SelectedRows[0].Cells["Obj"].Value as InventoryItem;
        if (inv == null)
            return;

        // Read here on the UI thread, before the work moves to the thread pool.
        var sellValue = this.numQtySell.Value;

        await this.GuardInteraction(() =>
        {
            if (Game.SelectedEntity?.UniqueId != this._npc.UniqueId)
                Game.SelectEntity(this._npc);

            // A value above 65535 would throw instead of wrapping.
            var requestedQty = checked((ushort)sellValue);
            if (requestedQty == 0)
                return;

            Game.IsInteracting = true;
            try
            {
                var sellQty = Math.Min(requestedQty, inv.Quantity);
                // If the request covers the whole stack or more, the stack is sold as is with no
                // split.
                if (sellQty == inv.Quantity)
                {
                    NpcShopPackets.Sell(inv, null);
                    return;
                }

                var freeSlot = InventoryContainerHelper.Get(NpcShopPackets.GetInventory()).GetFreeSlot();
                // 255 means no free slot, so the stack cannot be split.
                if (freeSlot == 255)
                {
                    Log.Warn("Cannot sell partial stack: no free inventory slot to split item.");
                    return;
                }

                if (!InventoryContainerHelper.Get(NpcShopPackets.GetInventory()).SplitItem(inv.Slot, freeSlot, sellQty))
                {
                    Log.Warn("Failed to split stack before partial sell.");
                    return;
                }

                InventoryItem splitItem = null;
                // The split stack may not show in the inventory yet. Poll up to 6 times, 50 ms
                // apart (about 300 ms), before giving up.
                for (int attempt = 0; attempt < 6; attempt++)
                {
                    splitItem = InventoryContainerHelper.Get(NpcShopPackets.GetInventory()).GetItem(freeSlot);
                    if (splitItem != null)
                        break;
                    Thread.Sleep(50);
                }

                if (splitItem == null)
                {
                    Log.Warn("Split item not found after split operation; partial sell aborted.");
                    return;
                }

                // Only the split part is sold, leaving the rest of the original stack.
                NpcShopPackets.Sell(splitItem, null);
            }
            finally
            {
                Game.IsInteracting = false;
            }
        });
    }

    private async void BtnSellMax_Click(object sender, EventArgs e)
    {
        await this.GuardInteraction(this.SellGoldMax);
        // Shown only if the request returns without throwing.
        _ = MessageBox.Show("SELL REQUEST!", "TaldaLor", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void ToggleButtons(bool enable)
    {
        this.btnBuy.ToggleControl(enable);
        this.btnSell.ToggleControl(enable);
        this.btnSellMax.ToggleControl(enable);
        this.numQtyBuy.ToggleControl(enable);
        this.numQtySell.ToggleControl(enable);
        this.dgGoods.ToggleControl(enable);
        this.dgMacros.ToggleControl(enable);
    }

    /// <summary>
    /// The cached icons are shared by the grid rows, so they are disposed only once the form has
    /// closed.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        foreach (var image in this._macroIconsBySlot.Values)
        {
            try { if (image != null) image.Dispose(); } catch { }
        }
        this._macroIconsBySlot.Clear();
        base.OnFormClosed(e);
    }

    /// <summary>
    /// Controls are unlocked and the grids reloaded even when the task throws. The exception is
    /// then rethrown to the caller.
    /// </summary>
    private async Task GuardInteraction(Action task)
    {
        this.ToggleButtons(false);
        try { await Task.Run(task); }
        finally
        {
            this.ToggleButtons(true);
            // The form may have closed while the task ran.
            if (!this.IsDisposed)
                this.LoadGoods();
        }
    }

    private void SellGoldMax()
    {
        if (Game.SelectedEntity?.UniqueId != this._npc.UniqueId)
            Game.SelectEntity(this._npc);

        // Set before the request is sent.
        Game.ShopSellMaxEnabled = true;
        Game.IsInteracting = true;
        try
        {
            NpcShopPackets.SellGoldMaxAmount(((RefObjCommon)this._npc.RefObj).CodeName);
        }
        finally
        {
            Game.IsInteracting = false;
        }
    }
}
