/*
 * Modal WinForms dialog that shows quest reward names in a numbered, single-select list and
 * reports which one was picked. The constructor fills the list and preselects the first row. OK
 * stores the selected row's zero-based position in SelectedIndex and closes with DialogResult.OK,
 * while Cancel resets it to -1. Callers read SelectedIndex after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Views.Dialog {
    public class RewardPickerDialog : Form {
        /// <summary>
        /// -1 means nothing was chosen, and it stays -1 unless OK runs with a row selected.
        /// </summary>
        private int selectedIndex = -1;

        public RewardPickerDialog(IList<string> availableItems, string npcName) {
            InitializeComponent();
            Text = "Choose Quest Reward";

            lblPrompt.Text = string.IsNullOrWhiteSpace(npcName) ? "Select a quest reward:" : $"{npcName} offers a choice. Select a reward:";

            listRewards.BeginUpdate();
            listRewards.Items.Clear();
            for (int i = 0; i < availableItems.Count; i++) {
                // The shown numbers are one-based, but SelectedIndex is zero-based, so picking row
                // "3" yields 2.
                var item = listRewards.Items.Add((i + 1).ToString());
                item.SubItems.Add(availableItems[i] ?? string.Empty);
            }
            listRewards.EndUpdate();

            // Preselecting row 0 lets Enter, the accept button, confirm at once.
            if (listRewards.Items.Count > 0) {
                listRewards.Items[0].Selected = true;
                listRewards.Items[0].Focused = true;
            }
        }

        public int SelectedIndex {
            get => selectedIndex;
            private set => selectedIndex = value;
        }

        private void OkButton_Click(object sender, EventArgs e) {
            // With no selection, such as an empty list, OK leaves the dialog open.
            if (listRewards.SelectedIndices.Count == 0) {
                return;
            }

            SelectedIndex = listRewards.SelectedIndices[0];
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, EventArgs e) {
            SelectedIndex = -1;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.lblPrompt = new Label();
            this.listRewards = new ListView();
            this.columnNum = new ColumnHeader();
            this.columnItem = new ColumnHeader();
            this.bottomPanel = new Panel();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();

            this.lblPrompt.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblPrompt.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            this.lblPrompt.ForeColor = Color.FromArgb(35, 40, 50);
            this.lblPrompt.Height = 32;
            this.lblPrompt.Padding = new Padding(12, 8, 12, 0);
            this.lblPrompt.Text = "lblPrompt";

            this.listRewards.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listRewards.View = View.Details;
            this.listRewards.FullRowSelect = true;
            this.listRewards.MultiSelect = false;
            this.listRewards.HideSelection = false;
            this.listRewards.BorderStyle = BorderStyle.FixedSingle;
            this.listRewards.Font = new Font("Segoe UI", 9f);
            this.listRewards.Columns.AddRange(new ColumnHeader[] { this.columnNum, this.columnItem });
            this.columnNum.Text = "#";
            this.columnNum.Width = 40;
            this.columnItem.Text = "Reward";
            this.columnItem.Width = 320;

            this.bottomPanel.Controls.Add(this.btnCancel);
            this.bottomPanel.Controls.Add(this.btnOk);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Height = 48;
            this.bottomPanel.BackColor = Color.FromArgb(248, 249, 251);

            this.btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnOk.BackColor = Color.FromArgb(46, 125, 220);
            this.btnOk.FlatStyle = FlatStyle.Flat;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.ForeColor = Color.White;
            this.btnOk.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            this.btnOk.Location = new Point(200, 10);
            this.btnOk.Size = new Size(80, 28);
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.Click += new EventHandler(this.OkButton_Click);

            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.BackColor = Color.White;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.FlatAppearance.BorderColor = Color.FromArgb(210, 215, 225);
            this.btnCancel.Font = new Font("Segoe UI", 9f);
            this.btnCancel.ForeColor = Color.FromArgb(40, 45, 55);
            this.btnCancel.Location = new Point(286, 10);
            this.btnCancel.Size = new Size(80, 28);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new EventHandler(this.CancelButton_Click);

            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.ClientSize = new Size(380, 320);
            this.Controls.Add(this.listRewards);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.bottomPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "RewardPickerDialog";
            this.Text = "Choose Quest Reward";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private Label lblPrompt;
        private ListView listRewards;
        private ColumnHeader columnNum;
        private ColumnHeader columnItem;
        private Panel bottomPanel;
        private Button btnOk;
        private Button btnCancel;
    }
}
