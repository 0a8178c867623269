#nullable disable

namespace vBot.Alchemy.Views.Settings;

partial class MagicOptionsSettingsView
{
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        if (disposing)
        {
            try
            {
                ActionSubscriber.Unsubscribe(ComponentHub.GetInstance(), new System.Action(ClearCache));
            }
            catch { }
            System.Drawing.Font font = _loadingFont;
            if (font != null)
            {
                font.Dispose();
            }

            _loadingFont = null;
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        this.topPanel = new System.Windows.Forms.Panel();
        this.checkTargetButton = new System.Windows.Forms.Button();
        this.listView = new System.Windows.Forms.ListView();
        this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
        this.topPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // topPanel
        // 
        this.topPanel.Controls.Add(this.checkTargetButton);
        this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.topPanel.Location = new System.Drawing.Point(0, 0);
        this.topPanel.Name = "topPanel";
        this.topPanel.Size = new System.Drawing.Size(434, 34);
        this.topPanel.TabIndex = 1;
        // 
        // checkTargetButton
        // 
        this.checkTargetButton.Location = new System.Drawing.Point(8, 5);
        this.checkTargetButton.Name = "checkTargetCheckbox";
        this.checkTargetButton.Size = new System.Drawing.Size(150, 24);
        this.checkTargetButton.TabIndex = 0;
        this.checkTargetButton.Text = "Check Target";
        this.checkTargetButton.UseVisualStyleBackColor = true;
        this.checkTargetButton.Click += new System.EventHandler(this.CheckTargetButton_Click);
        //
        // listView
        //
        this.listView.BackColor = Alchemy.Views.Settings.AlchemyControlPalette.ListBackground;
        this.listView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.listView.CheckBoxes = true;
        this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.columnHeader1,
        this.columnHeader2,
        this.columnHeader3,
        this.columnHeader4});
        this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listView.ForeColor = Alchemy.Views.Settings.AlchemyControlPalette.ListForeground;
        this.listView.FullRowSelect = true;
        this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this.listView.Location = new System.Drawing.Point(0, 34);
        this.listView.Name = "listView";
        this.listView.Size = new System.Drawing.Size(434, 233);
        this.listView.TabIndex = 0;
        this.listView.UseCompatibleStateImageBehavior = false;
        this.listView.View = System.Windows.Forms.View.Details;
        this.listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.ListItemCheckedChanged);
        // 
        // columnHeader1
        // 
        this.columnHeader1.Text = "Magic";
        this.columnHeader1.Width = 100;
        // 
        // columnHeader2
        // 
        this.columnHeader2.Text = "Bonus";
        this.columnHeader2.Width = 55;
        // 
        // columnHeader3
        // 
        this.columnHeader3.Text = "M";
        this.columnHeader3.Width = 45;
        // 
        // columnHeader4
        // 
        this.columnHeader4.Text = "Cap";
        this.columnHeader4.Width = 75;
        // 
        // MagicOptionsSettingsView
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.listView);
        this.Controls.Add(this.topPanel);
        this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        this.Name = "MagicOptionsSettingsView";
        this.Size = new System.Drawing.Size(434, 267);
        this.topPanel.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Panel topPanel;
    private System.Windows.Forms.Button checkTargetButton;
    private System.Windows.Forms.ListView listView;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.ColumnHeader columnHeader3;
    private System.Windows.Forms.ColumnHeader columnHeader4;
}
