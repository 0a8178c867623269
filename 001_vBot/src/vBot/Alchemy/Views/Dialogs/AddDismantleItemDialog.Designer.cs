#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Alchemy.Views.Dialogs
{
  public partial class AddDismantleItemDialog : Form
  {
    private ListView lvItems;
    private ComboBox cmbFilterType;
    private NumericUpDown numMaxLevel;
    private Button btnOK;
    private Button btnCancel;
    private Button btnRefresh;
    private Label lblCount;

    public List<byte> SelectedIds { get; private set; } = new List<byte>();

    public AddDismantleItemDialog()
    {
      this.InitializeComponent();
      this.LoadInventory();
    }

    private void InitializeComponent()
    {
      this.Text = "Add Items to Dismantle";
      this.ClientSize = new Size(600, 500);
      this.StartPosition = FormStartPosition.CenterParent;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;

      // Filter type
      Label lblFilter = new Label();
      lblFilter.Text = "Filter:";
      lblFilter.Location = new Point(12, 15);
      lblFilter.AutoSize = true;
      this.Controls.Add((Control) lblFilter);

      this.cmbFilterType = new ComboBox();
      this.cmbFilterType.Location = new Point(100, 12);
      this.cmbFilterType.Size = new Size(150, 25);
      this.cmbFilterType.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cmbFilterType.Items.AddRange((object[]) new string[] {
        "All Equipment",
        "Swords",
        "Axes",
        "Clubs",
        "Daggers"
      });
      this.cmbFilterType.SelectedIndex = 0;
      this.cmbFilterType.SelectedIndexChanged += new EventHandler(this.cmbFilterType_SelectedIndexChanged);
      this.Controls.Add((Control) this.cmbFilterType);

      // Max level
      Label lblLevel = new Label();
      lblLevel.Text = "Max Level:";
      lblLevel.Location = new Point(270, 15);
      lblLevel.AutoSize = true;
      this.Controls.Add((Control) lblLevel);

      this.numMaxLevel = new NumericUpDown();
      this.numMaxLevel.Location = new Point(340, 12);
      this.numMaxLevel.Size = new Size(60, 25);
      this.numMaxLevel.Minimum = 1M;
      this.numMaxLevel.Maximum = new Decimal(150);
      this.numMaxLevel.Value = new Decimal(150);
      this.numMaxLevel.ValueChanged += new EventHandler(this.numMaxLevel_ValueChanged);
      this.Controls.Add((Control) this.numMaxLevel);

      // Refresh button
      this.btnRefresh = new Button();
      this.btnRefresh.Text = "Refresh";
      this.btnRefresh.Location = new Point(420, 10);
      this.btnRefresh.Size = new Size(80, 28);
      this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
      this.Controls.Add((Control) this.btnRefresh);

      // Items list
      Label lblItems = new Label();
      lblItems.Text = "Available Items:";
      lblItems.Location = new Point(12, 45);
      lblItems.AutoSize = true;
      this.Controls.Add((Control) lblItems);

      this.lvItems = new ListView();
      this.lvItems.Location = new Point(12, 68);
      this.lvItems.Size = new Size(560, 320);
      this.lvItems.View = View.Details;
      this.lvItems.FullRowSelect = true;
      this.lvItems.GridLines = true;
      this.lvItems.CheckBoxes = true;
      this.lvItems.Columns.Add("Name", 250);
      this.lvItems.Columns.Add("Type", 80);
      this.lvItems.Columns.Add("Level", 50);
      this.lvItems.Columns.Add("Upgrade", 50);
      this.lvItems.Columns.Add("Slot", 40);
      this.lvItems.ItemChecked += new ItemCheckedEventHandler(this.lvItems_ItemChecked);
      this.Controls.Add((Control) this.lvItems);

      // Count
      this.lblCount = new Label();
      this.lblCount.Text = "0 items selected";
      this.lblCount.Location = new Point(12, 395);
      this.lblCount.AutoSize = true;
      this.Controls.Add((Control) this.lblCount);

      // Buttons
      this.btnOK = new Button();
      this.btnOK.Text = "OK";
      this.btnOK.Location = new Point(380, 420);
      this.btnOK.Size = new Size(100, 30);
      this.btnOK.DialogResult = DialogResult.OK;
      this.btnOK.Enabled = false;
      this.btnOK.Click += new EventHandler(this.btnOK_Click);
      this.Controls.Add((Control) this.btnOK);

      this.btnCancel = new Button();
      this.btnCancel.Text = "Cancel";
      this.btnCancel.Location = new Point(490, 420);
      this.btnCancel.Size = new Size(80, 30);
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.Controls.Add((Control) this.btnCancel);

      this.AcceptButton = (IButtonControl) this.btnOK;
      this.CancelButton = (IButtonControl) this.btnCancel;
    }
  }
}
