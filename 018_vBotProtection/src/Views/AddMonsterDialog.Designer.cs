using vBot.Core.Client.ReferenceObjects;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Protection.Views
{
    public partial class AddMonsterDialog
    {
        private TextBox txtSearch;
        private Button btnAdd;
        private Button btnAll;
        private ListView lvItems;
        private Label lblHint;
        private Label lblCount;
        private Button btnOk;
        private Button btnCancel;
        private Panel panelTop;
        private Panel panelBottom;

        // ────────────────────────────────────────────────────────────────────
        private void InitializeComponent()
        {
            // ── Form ─────────────────────────────────────────────────────────
            this.Text = "Add monster";
            this.ClientSize = new Size(350, 460);
            this.MinimumSize = new Size(350, 420);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimizeBox = false;
            this.MaximizeBox = true;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;

            // ── Panel horní ──────────────────────────────────────────────────
            this.panelTop = new Panel();
            this.panelTop.Height = 60;
            this.panelTop.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panelTop.Padding = new Padding(12, 10, 12, 8);
            this.panelTop.Location = new Point(0, 0);
            this.panelTop.Width = this.ClientSize.Width;

            this.lblCount = new Label();
            this.lblCount.AutoSize = false;
            this.lblCount.Location = new Point(0, 0);
            this.lblCount.Size = new Size(420, 22);
            this.lblCount.Text = "Type to search...";

            this.txtSearch = new TextBox();
            this.txtSearch.Location = new Point(0, 28);
            this.txtSearch.Size = new Size(470, 23);
            this.txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSearch.TextChanged += new EventHandler(OnSearchChanged);
            this.txtSearch.KeyDown += new KeyEventHandler(OnSearchKeyDown);

            this.btnAdd = new Button();
            this.btnAdd.Text = "Add";
            this.btnAdd.Location = new Point(478, 26);
            this.btnAdd.Size = new Size(72, 27);
            this.btnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnAdd.Click += new EventHandler(OnAddClick);

            this.btnAll = new Button();
            this.btnAll.Text = "All";
            this.btnAll.Location = new Point(556, 26);
            this.btnAll.Size = new Size(72, 27);
            this.btnAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnAll.Click += new EventHandler(OnAllClick);

            this.lblHint = new Label();
            this.lblHint.AutoSize = false;
            this.lblHint.TextAlign = ContentAlignment.MiddleRight;
            this.lblHint.Location = new Point(468, 4);
            this.lblHint.Size = new Size(160, 20);
            this.lblHint.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            this.panelTop.Controls.Add(this.lblCount);
            this.panelTop.Controls.Add(this.txtSearch);
            this.panelTop.Controls.Add(this.btnAdd);
            this.panelTop.Controls.Add(this.btnAll);
            this.panelTop.Controls.Add(this.lblHint);
            this.Controls.Add(this.panelTop);

            // ── ListView ─────────────────────────────────────────────────────
            this.lvItems = new ListView();
            this.lvItems.Location = new Point(8, 92);
            this.lvItems.Size = new Size(this.ClientSize.Width - 16, this.ClientSize.Height - 152);
            this.lvItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvItems.View = View.Details;
            this.lvItems.FullRowSelect = true;
            this.lvItems.GridLines = true;
            this.lvItems.CheckBoxes = false;
            this.lvItems.MultiSelect = true;
            this.lvItems.HeaderStyle = ColumnHeaderStyle.Clickable;
            this.lvItems.HideSelection = false;
            this.lvItems.Columns.Add("StringId", 95);
            this.lvItems.Columns.Add("Name", 180);
            this.lvItems.Columns.Add("Level", 90);
            this.lvItems.DoubleClick += new EventHandler(OnListDoubleClick);
            this.lvItems.KeyDown += new KeyEventHandler(OnListKeyDown);
            this.Controls.Add(this.lvItems);

            // ── Panel spodní ─────────────────────────────────────────────────
            this.panelBottom = new Panel();
            this.panelBottom.Height = 52;
            this.panelBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelBottom.Padding = new Padding(12, 10, 12, 10);
            this.panelBottom.Location = new Point(0, this.ClientSize.Height - this.panelBottom.Height);
            this.panelBottom.Width = this.ClientSize.Width;

            this.btnOk = new Button();
            this.btnOk.Text = "Save";
            this.btnOk.Size = new Size(92, 30);
            this.btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnOk.Location = new Point(650, 10);
            this.btnOk.Click += new EventHandler(OnOkClick);

            this.btnCancel = new Button();
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Size = new Size(92, 30);
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.Location = new Point(748, 10);
            this.btnCancel.Click += new EventHandler(OnCancelClick);

            this.panelBottom.Controls.Add(this.btnOk);
            this.panelBottom.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panelBottom);

            // ── Form eventy ──────────────────────────────────────────────────
            this.Load += new EventHandler(OnFormLoad);
            this.Resize += new EventHandler(OnFormResize);

            LayoutControls();

            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
        }
    }
}
