/*
 * Builds one settings row for an item attribute group: a check box labelled with the group and its
 * minimum depot tier, a depot-tier combo box, a total-count label and a red warning label. The
 * constructor sums the counts of the given inventory items and hides the interactive controls when
 * that total is zero. It then decides whether the warning shows by comparing ItemCount with the
 * minimum tier. Changes from both the check box and the combo box go out through AttributeChanged,
 * which passes the check state and ItemCount to subscribers. RefreshItems later replaces ItemCount
 * without touching the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core.Controls;
using vBot.Core.Enums;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;
using vBot.Core.Theming;

namespace vBot.Alchemy.Views.Settings;

[ToolboxItem(false)]
public partial class AttributeInfoPanel : DoubleBufferedControl
{
    #region Fields

    private ItemAttributesInfo attributesInfo;
    /// <summary>
    /// Depot category of the item within its group, fixed at construction and passed to
    /// GetMinDepotTier wherever the threshold is needed.
    /// </summary>
    private readonly byte depotCategory;
    private AttributeInfoPanel.AttributeChangedHandler attributeChanged;
    private ItemAttributeGroup attributeGroup;
    private readonly IEnumerable<InventoryItem> sourceItems;
    private System.ComponentModel.IContainer components;
    private ComboBox depotTierComboBox;
    private Label itemCountLabel;
    private Label infoBorderLabel;
    private CheckBox depotAddCheckBox;
    private ToolTip toolTip;
    private Label priceLabel;

    #endregion

    #region Properties

    public bool AllChecked
    {
        get => this.depotAddCheckBox.Checked;
        // Checks the box only when value is true and ItemCount exceeds the minimum tier. With
        // ItemCount 22 and a tier of 20, true checks it; with a tier of 25 the box is cleared
        // whatever value is.
        set => this.depotAddCheckBox.Checked = this.ItemCount > ((int) this.attributesInfo.GetMinDepotTier(this.depotCategory)) & value;
    }

    public bool IsComboEnabled
    {
        // True only when both the check box and the combo box are visible; the constructor hides
        // both when the items total zero.
        get => this.depotAddCheckBox.Visible ? this.depotTierComboBox.Visible : false;
    }

    /// <summary>
    /// Reads the base control's Count, which the constructor and RefreshItems set from size, not
    /// from the summed item counts.
    /// </summary>
    public int ItemCount => this.Count;

    public ItemAttributeGroup AttributeGroup
    {
        get => this.attributeGroup;
        set => this.attributeGroup = value;
    }

    public IEnumerable<InventoryItem> SourceItems
    {
        get => this.sourceItems;
        init => this.sourceItems = value;
    }

    #endregion

    #region Constructors

    public AttributeInfoPanel(ItemAttributeGroup group, IEnumerable<InventoryItem> items, InventoryItem item, int size = 22)
    {
        InitializeComponent();
        this.attributeGroup = group;
        this.sourceItems = items;
        this.attributesInfo = item.GetAttributesInfo();
        this.depotCategory = group.GetDepotCategory(item.Item.Id);
        this.Count = size;
        int total;
        if (items != null)
        {
            IEnumerable<InventoryItem> source = items;
            // Sums each item's Count, so items with counts 3 and 5 give 8 and the label reads x8;
            // null or empty input gives 0.
            total = source.Any() ? source.Sum(inventoryItem => inventoryItem.Count) : 0;
        }
        else
            total = 0;
        int count = total;
        byte minDepotTier;
        // With nothing to count, the row keeps only its text and price label, so IsComboEnabled
        // becomes false.
        if (count == 0)
        {
            this.itemCountLabel.Text = "add";
            this.depotTierComboBox.Visible = false;
            this.itemCountLabel.Visible = false;
            this.depotAddCheckBox.Visible = false;
        }
        else
            this.itemCountLabel.Text = $"x{count}";
        minDepotTier = group.GetDepotCategory(item.Item.Id);
        this.depotAddCheckBox.Text = $"{group}: {this.attributesInfo.GetMinDepotTier(minDepotTier)}";
        this.depotAddCheckBox.CheckedChanged += new EventHandler(this.OnDepotAddCheckedChanged);
        this.depotTierComboBox.SelectedIndexChanged += new EventHandler(this.OnDepotTierChanged);
        // The tooltip names the first item only but shows the total for all of them.
        if (this.SourceItems != null && this.SourceItems.Any<InventoryItem>())
            this.toolTip.SetToolTip((Control) this.depotAddCheckBox, $"{this.SourceItems.First<InventoryItem>().Item.Id.GetNameById(false)}x{count}");
        // The warning appears only when ItemCount is above the minimum tier; equal values keep it
        // hidden.
        if (this.ItemCount <= ((int) this.attributesInfo.GetMinDepotTier(this.depotCategory)))
            this.priceLabel.Hide();
        else
            this.priceLabel.Show();
        this.PerformLayout();
        // Runs after the visibility changes above, since ApplyTheme picks colours from each
        // control's Visible state.
        this.ApplyTheme();
    }

    #endregion

    #region Events

    public event AttributeInfoPanel.AttributeChangedHandler AttributeChanged
    {
        add
        {
            AttributeInfoPanel.AttributeChangedHandler original;
            AttributeInfoPanel.AttributeChangedHandler current = this.attributeChanged;
            AttributeInfoPanel.AttributeChangedHandler combined;
            // Lock-free subscribe: if another thread replaced the delegate between the read and
            // CompareExchange, the returned value differs and the loop retries with it.
            do
            {
                original = current;
                combined = (AttributeInfoPanel.AttributeChangedHandler) Delegate.Combine((Delegate) original, (Delegate) value);
                current = System.Threading.Interlocked.CompareExchange<AttributeInfoPanel.AttributeChangedHandler>(ref this.attributeChanged, combined, original);
            }
            while (current != original);
        }
        remove
        {
            AttributeInfoPanel.AttributeChangedHandler original;
            AttributeInfoPanel.AttributeChangedHandler current = this.attributeChanged;
            AttributeInfoPanel.AttributeChangedHandler combined;
            // Same retry loop as add, removing the handler instead.
            do
            {
                original = current;
                combined = (AttributeInfoPanel.AttributeChangedHandler) Delegate.Remove((Delegate) original, (Delegate) value);
                current = System.Threading.Interlocked.CompareExchange<AttributeInfoPanel.AttributeChangedHandler>(ref this.attributeChanged, combined, original);
            }
            while (current != original);
        }
    }

    /// <summary>
    /// Receives the check box state and ItemCount after either control changes.
    /// </summary>
    public delegate void AttributeChangedHandler(bool isChecked, int count);

    #endregion

    #region Methods

    private void OnDepotTierChanged(object sender, EventArgs e)
    {
        if (this.depotTierComboBox.SelectedItem == null)
            return;
        // Setting Checked here raises CheckedChanged when the state actually flips, so
        // OnDepotAddCheckedChanged notifies subscribers before the call below.
        if (this.ItemCount <= ((int) this.attributesInfo.GetMinDepotTier(this.depotCategory)))
        {
            this.depotAddCheckBox.Checked = false;
            this.priceLabel.Hide();
        }
        else
        {
            this.depotAddCheckBox.Checked = true;
            this.priceLabel.Show();
        }
        // Copied to a local so a concurrent unsubscribe cannot null it between the check and the
        // call.
        AttributeInfoPanel.AttributeChangedHandler handler = this.attributeChanged;
        if (handler == null)
            return;
        handler(this.depotAddCheckBox.Checked, this.ItemCount);
    }

    private void OnDepotAddCheckedChanged(object sender, EventArgs e)
    {
        AttributeInfoPanel.AttributeChangedHandler handler = this.attributeChanged;
        if (handler == null)
            return;
        handler(this.depotAddCheckBox.Checked, this.ItemCount);
    }

    public void RefreshItems(int size, bool update)
    {
        this.Count = size;
        // The new size is always stored; IsDirty is raised only when an update is asked for and
        // IsLoaded is true.
        if (!update || !this.IsLoaded)
            return;
        this.IsDirty = true;
    }

    private void ApplyTheme()
    {
        if (!DarkModeCS.ShouldSystemUseDarkMode())
            return;
        // Visible controls get the system text colour and hidden ones the dark theme colour;
        // nothing changes outside dark mode.
        this.depotAddCheckBox.ForeColor = this.depotAddCheckBox.Visible ? SystemColors.ControlText : VBotThemeManager.Dark.ForeColor;
        this.itemCountLabel.ForeColor = this.itemCountLabel.Visible ? SystemColors.ControlText : VBotThemeManager.Dark.ForeColor;
    }

    #endregion

    #region Disposing

    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip, so disposing it releases that too.
        if (disposing && this.components != null)
            this.components.Dispose();
        base.Dispose(disposing);
    }

    #endregion

    #region Designer Bullshit

    private void InitializeComponent()
    {
        this.components = (System.ComponentModel.IContainer) new System.ComponentModel.Container();
        this.depotTierComboBox = new ComboBox();
        this.itemCountLabel = new Label();
        this.infoBorderLabel = new Label();
        this.depotAddCheckBox = new CheckBox();
        this.toolTip = new ToolTip(this.components);
        this.priceLabel = new Label();
        this.SuspendLayout();
        this.depotTierComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.depotTierComboBox.FormattingEnabled = true;
        this.depotTierComboBox.Items.AddRange(new object[5]
        {
            (object) "Small Depot",
            (object) "Medium Depot",
            (object) "Large Depot",
            (object) "Unlimited Depot",
            (object) "Depot locker"
        });
        this.depotTierComboBox.Location = new Point(195, 7);
        this.depotTierComboBox.Name = "depotTierComboBox";
        this.depotTierComboBox.Size = new Size(60, 24);
        this.depotTierComboBox.TabIndex = 1;
        this.itemCountLabel.AutoSize = true;
        this.itemCountLabel.ForeColor = Color.FromArgb(0, 0, 0);
        this.itemCountLabel.Location = new Point(262, 11);
        this.itemCountLabel.Name = "itemCountLabel";
        this.itemCountLabel.Size = new Size(19, 15);
        this.itemCountLabel.TabIndex = 2;
        this.itemCountLabel.Text = "x1";
        this.infoBorderLabel.Dock = DockStyle.Bottom;
        this.infoBorderLabel.Location = new Point(0, 37);
        this.infoBorderLabel.Name = "infoBorderLabel";
        this.infoBorderLabel.Size = new Size(438, 1);
        this.infoBorderLabel.TabIndex = 3;
        this.infoBorderLabel.Text = "test";
        this.infoBorderLabel.BorderStyle = BorderStyle.Fixed3D;
        this.depotAddCheckBox.AutoSize = false;
        this.depotAddCheckBox.BackColor = Color.Transparent;
        this.depotAddCheckBox.Checked = false;
        this.depotAddCheckBox.Font = new Font("Montserrat SemiBold", 9f, FontStyle.Regular, GraphicsUnit.Point);
        this.depotAddCheckBox.Location = new Point(18, 10);
        this.depotAddCheckBox.Name = "depotAddCheckBox";
        this.depotAddCheckBox.Size = new Size(170, 20);
        this.depotAddCheckBox.TabIndex = 4;
        this.depotAddCheckBox.Text = "Keep in depot (Alchemy):";
        this.toolTip.InitialDelay = 0;
        this.toolTip.ShowAlways = true;
        this.priceLabel.AutoSize = true;
        this.priceLabel.BackColor = Color.Transparent;
        this.priceLabel.Font = new Font("Montserrat SemiBold", 14.25f, FontStyle.Bold, GraphicsUnit.Point);
        this.priceLabel.ForeColor = Color.Red;
        this.priceLabel.Location = new Point(270, 7);
        this.priceLabel.Name = "priceLabel";
        this.priceLabel.Size = new Size(27, 25);
        this.priceLabel.TabIndex = 5;
        this.priceLabel.Text = "!!!";
        this.AutoScaleDimensions = new SizeF(7f, 15f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add((Control) this.priceLabel);
        this.Controls.Add((Control) this.infoBorderLabel);
        this.Controls.Add((Control) this.itemCountLabel);
        this.Controls.Add((Control) this.depotTierComboBox);
        this.Controls.Add((Control) this.depotAddCheckBox);
        this.Name = "CustomAttributePanel";
        this.Size = new Size(338, 40);
        this.ResumeLayout();
    }

    #endregion
}
