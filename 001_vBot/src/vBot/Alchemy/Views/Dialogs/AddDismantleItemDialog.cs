/*
 * Shows the player's dismantleable inventory items in a checkable list, filtered by weapon type
 * and maximum level, and returns the checked rows' inventory slots in SelectedIds. Changing a
 * filter or pressing Refresh rebuilds the list through LoadInventory, which drops all checks.
 * UpdateCount keeps the count label and OK button in step with the checked rows. A second dialog
 * only collects four type flags and a level range for the caller to read.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views.Dialogs
{
  public partial class AddDismantleItemDialog : Form
  {
    private void LoadInventory()
    {
      this.lvItems.Items.Clear();
      // UpdateCount is called directly so the label reads 0 and OK is disabled once the old rows
      // are gone.
      this.SelectedIds.Clear();
      this.UpdateCount();
      CharacterInventory backpack = Game.Player?.Inventory;
      if (backpack == null)
        return;

      // Rows are kept only when the item data exists, is dismantleable and passes
      // ShouldIncludeItem, then sorted by GetName(false), though the row shows GetName(true).
      foreach (InventoryItem inv in (IEnumerable<InventoryItem>) backpack.Items.Where<InventoryItem>((Func<InventoryItem, bool>) (x => x.Data != null && x.Data.IsDismantleable())).Where<InventoryItem>((Func<InventoryItem, bool>) (y => this.ShouldIncludeItem(y))).OrderBy<InventoryItem, string>((Func<InventoryItem, string>) (i => i.Data.GetName(false))))
      {
        RefObjItem refObj = inv.Data;
        string strValItemType = this.GetItemTypeName(refObj);
        byte level = refObj.ReqLevel1;
        int degree = refObj.Degree;
        ushort slot = inv.Slot;
        ListViewItem lvi = new ListViewItem(new string[5]
        {
          ((RefObjCommon) refObj).GetName(true),
          strValItemType,
          level.ToString(),
          degree.ToString(),
          slot.ToString()
        })
        {
          // The Tag holds the inventory item so btnOK_Click can read its slot.
          Tag = (object) inv
        };
        this.lvItems.Items.Add(lvi);
      }

      // With no rows, the count label is replaced by a message; OK stays disabled from the earlier
      // UpdateCount.
      if (this.lvItems.Items.Count != 0)
        return;
      this.lblCount.Text = "No dismantleable items found.";
    }

    private bool ShouldIncludeItem(InventoryItem item)
    {
      RefObjItem refObj = item.Data;
      if (refObj == null)
        return false;
      // With max 100, a level 101 item is dropped while a level 100 item stays.
      if (refObj.ReqLevel1 > (int) this.numMaxLevel.Value)
        return false;
      // Indexes follow the combo box order; index 0 and any other index allow every type.
      switch (this.cmbFilterType.SelectedIndex)
      {
        case 0:
          return true;
        case 1:
          return refObj.IsSword();
        case 2:
          return refObj.IsAxe();
        case 3:
          return refObj.IsClub();
        case 4:
          return refObj.IsDagger();
        default:
          return true;
      }
    }

    private string GetItemTypeName(RefObjItem refObj)
    {
      if (refObj.IsSword())
        return "Sword";
      if (refObj.IsAxe())
        return "Axe";
      if (refObj.IsDagger())
        return "Dagger";
      // Checks run sword, axe, dagger, club; anything else, possible under "All Equipment", shows
      // "Unknown".
      return refObj.IsClub() ? "Club" : "Unknown";
    }

    private void cmbFilterType_SelectedIndexChanged(object sender, EventArgs e) => this.LoadInventory();

    private void numMaxLevel_ValueChanged(object sender, EventArgs e) => this.LoadInventory();

    private void btnRefresh_Click(object sender, EventArgs e) => this.LoadInventory();

    private void lvItems_ItemChecked(object sender, ItemCheckedEventArgs e) => this.UpdateCount();

    private void UpdateCount()
    {
      int selectedCount = this.lvItems.CheckedItems.Count;
      this.lblCount.Text = $"{selectedCount} items selected";
      this.btnOK.Enabled = selectedCount > 0;
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      this.SelectedIds.Clear();
      foreach (ListViewItem checkedItem in this.lvItems.CheckedItems)
      {
        // SelectedIds is rebuilt from the checked rows on every click, adding each slot only once.
        if (checkedItem.Tag is InventoryItem tag && !this.SelectedIds.Contains(tag.Slot))
          this.SelectedIds.Add(tag.Slot);
      }
      this.DialogResult = DialogResult.OK;
      this.Close();
    }
  }

  public class AddDismantleByTypeDialog : Form
  {
    private CheckBox chksword1;
    private CheckBox chkAxe1;
    private CheckBox chkClub1;
    private CheckBox chkDagger1;
    private NumericUpDown numMinLevel;
    private NumericUpDown numMaxLevel;
    private Button btnOK;
    private Button btnCancel;

    /// <summary>
    /// The four flags are named by box position: Swords top left, Axes bottom left, Clubs top
    /// right, Daggers bottom right.
    /// </summary>
    public bool TopLeftChecked => this.chksword1.Checked;

    public bool BottomLeftChecked => this.chkAxe1.Checked;

    public bool TopRightChecked => this.chkClub1.Checked;

    public bool BottomRightChecked => this.chkDagger1.Checked;

    public int MinLevel => (int) this.numMinLevel.Value;

    public int MaxLevel => (int) this.numMaxLevel.Value;

    public AddDismantleByTypeDialog() => this.InitializeComponent();

    private void InitializeComponent()
    {
      this.Text = "Add by Equipment Type";
      this.ClientSize = new Size(350, 280);
      this.StartPosition = FormStartPosition.CenterParent;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;

      Label lblTypes = new Label();
      lblTypes.Text = "Equipment Types:";
      lblTypes.Location = new Point(12, 12);
      lblTypes.AutoSize = true;
      this.Controls.Add((Control) lblTypes);

      this.chksword1 = new CheckBox();
      this.chksword1.Text = "Swords";
      this.chksword1.Location = new Point(20, 40);
      this.chksword1.AutoSize = true;
      this.chksword1.Checked = true;
      this.Controls.Add((Control) this.chksword1);

      this.chkAxe1 = new CheckBox();
      this.chkAxe1.Text = "Axes";
      this.chkAxe1.Location = new Point(20, 65);
      this.chkAxe1.AutoSize = true;
      this.chkAxe1.Checked = true;
      this.Controls.Add((Control) this.chkAxe1);

      this.chkClub1 = new CheckBox();
      this.chkClub1.Text = "Clubs";
      this.chkClub1.Location = new Point(150, 40);
      this.chkClub1.AutoSize = true;
      this.chkClub1.Checked = true;
      this.Controls.Add((Control) this.chkClub1);

      this.chkDagger1 = new CheckBox();
      this.chkDagger1.Text = "Daggers";
      this.chkDagger1.Location = new Point(150, 65);
      this.chkDagger1.AutoSize = true;
      this.chkDagger1.Checked = true;
      this.Controls.Add((Control) this.chkDagger1);

      Label lblLevel = new Label();
      lblLevel.Text = "Level Range:";
      lblLevel.Location = new Point(12, 105);
      lblLevel.AutoSize = true;
      this.Controls.Add((Control) lblLevel);

      Label lblTo = new Label();
      lblTo.Text = "to";
      lblTo.Location = new Point(20, 130);
      lblTo.AutoSize = true;
      this.Controls.Add((Control) lblTo);

      this.numMinLevel = new NumericUpDown();
      this.numMinLevel.Location = new Point(55, 127);
      this.numMinLevel.Size = new Size(60, 25);
      this.numMinLevel.Minimum = 1M;
      this.numMinLevel.Maximum = new Decimal(14);
      this.numMinLevel.Value = new Decimal(1);
      this.Controls.Add((Control) this.numMinLevel);

      Label lblTo2 = new Label();
      lblTo2.Text = "to";
      lblTo2.Location = new Point(140, 130);
      lblTo2.AutoSize = true;
      this.Controls.Add((Control) lblTo2);

      this.numMaxLevel = new NumericUpDown();
      this.numMaxLevel.Location = new Point(180, 127);
      this.numMaxLevel.Size = new Size(60, 25);
      this.numMaxLevel.Minimum = 1M;
      this.numMaxLevel.Maximum = new Decimal(14);
      this.numMaxLevel.Value = new Decimal(14);
      this.Controls.Add((Control) this.numMaxLevel);

      this.btnOK = new Button();
      this.btnOK.Text = "OK";
      this.btnOK.Location = new Point(140, 200);
      this.btnOK.Size = new Size(90, 30);
      this.btnOK.DialogResult = DialogResult.OK;
      this.Controls.Add((Control) this.btnOK);

      this.btnCancel = new Button();
      this.btnCancel.Text = "Cancel";
      this.btnCancel.Location = new Point(240, 200);
      this.btnCancel.Size = new Size(80, 30);
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.Controls.Add((Control) this.btnCancel);

      this.AcceptButton = (IButtonControl) this.btnOK;
      this.CancelButton = (IButtonControl) this.btnCancel;
    }
  }
}
