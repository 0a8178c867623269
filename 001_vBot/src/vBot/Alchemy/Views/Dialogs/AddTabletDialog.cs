/*
 * Builds a WinForms dialog that lists inventory items with a manufacture recipe and lets the user
 * choose one and an amount. Selecting a row fills the ingredient list with stock against
 * requirement and shows the tablet details. Execute is enabled only when no ingredient is short.
 * Pressing it copies the item's code, name and the amount into the public properties and closes
 * with OK, so the caller reads them after the dialog returns. Refresh rebuilds the inventory list
 * and clears the ingredient rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using vBot.Alchemy.Components;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views.Dialogs
{
    public class AddTabletDialog : Form
    {
        private ListView inventoryList;
        private ListView recipeList;
        private NumericUpDown amountInput;
        private Label tabletProperLabel;
        private Label tabletGradeLabel;
        private Label requiredResistanceLabel;
        private Button executeButton;
        private Button cancelButton;
        private Button refreshButton;
        /// <summary>
        /// These three fields are set only in OnExecuteClick, so after Cancel they stay null and 0.
        /// </summary>
        private string selectedItemName;
        private string selectedItemCode;
        private int selectedQuantity;
        public string SelectedItemName { get => selectedItemName; private set => selectedItemName = value; }
        public string SelectedItemCode { get => selectedItemCode; private set => selectedItemCode = value; }
        public int SelectedQuantity { get => selectedQuantity; private set => selectedQuantity = value; }

        public AddTabletDialog()
        {
            InitializeComponent();
            // InitializeComponent must run first, because LoadInventory uses the lists and label
            // it creates.
            LoadInventory();
        }

        private void InitializeComponent()
        {
            this.Text = "Add Alchemy Tablet";
            this.Size = new Size(700, 500);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // Inventory label
            Label inventoryLabel = new Label();
            inventoryLabel.Text = "Select Item from Inventory:";
            inventoryLabel.Location = new Point(12, 12);
            inventoryLabel.AutoSize = true;
            this.Controls.Add(inventoryLabel);

            // Inventory list
            inventoryList = new ListView();
            inventoryList.Location = new Point(12, 35);
            inventoryList.Size = new Size(350, 200);
            inventoryList.View = View.Details;
            inventoryList.FullRowSelect = true;
            inventoryList.MultiSelect = false;
            inventoryList.GridLines = true;
            inventoryList.Columns.Add("Name", 200);
            inventoryList.Columns.Add("Tier", 50);
            inventoryList.Columns.Add("Count", 60);
            inventoryList.SelectedIndexChanged += OnInventorySelectionChanged;
            this.Controls.Add(inventoryList);

            // Refresh button
            refreshButton = new Button();
            refreshButton.Text = "Refresh";
            refreshButton.Location = new Point(280, 240);
            refreshButton.Size = new Size(80, 28);
            refreshButton.Click += OnRefreshClick;
            this.Controls.Add(refreshButton);

            // Recipe label
            Label recipeLabel = new Label();
            recipeLabel.Text = "Available Recipes:";
            recipeLabel.Location = new Point(380, 12);
            recipeLabel.AutoSize = true;
            this.Controls.Add(recipeLabel);

            // Recipe list
            recipeList = new ListView();
            recipeList.Location = new Point(380, 35);
            recipeList.Size = new Size(290, 150);
            recipeList.View = View.Details;
            recipeList.FullRowSelect = true;
            recipeList.MultiSelect = false;
            recipeList.GridLines = true;
            recipeList.Columns.Add("Name", 140);
            recipeList.Columns.Add("Resistance", 50);
            recipeList.Columns.Add("Stock", 50);
            recipeList.Columns.Add("Upgrade", 50);
            this.Controls.Add(recipeList);

            // Tablet info labels
            tabletProperLabel = new Label();
            tabletProperLabel.Text = "Tablet Proper: N/A";
            tabletProperLabel.Location = new Point(380, 195);
            tabletProperLabel.Size = new Size(290, 20);
            this.Controls.Add(tabletProperLabel);

            tabletGradeLabel = new Label();
            tabletGradeLabel.Text = "Tablet Grade: N/A";
            tabletGradeLabel.Location = new Point(380, 215);
            tabletGradeLabel.Size = new Size(290, 20);
            this.Controls.Add(tabletGradeLabel);

            requiredResistanceLabel = new Label();
            requiredResistanceLabel.Text = "Required Resistance: N/A";
            requiredResistanceLabel.Location = new Point(380, 235);
            requiredResistanceLabel.Size = new Size(290, 20);
            this.Controls.Add(requiredResistanceLabel);

            // Count label
            Label amountLabel = new Label();
            amountLabel.Text = "Amount to Alchemize:";
            amountLabel.Location = new Point(12, 280);
            amountLabel.AutoSize = true;
            this.Controls.Add(amountLabel);

            // Count input
            amountInput = new NumericUpDown();
            amountInput.Location = new Point(100, 275);
            amountInput.Size = new Size(80, 25);
            amountInput.Minimum = 1;
            amountInput.Maximum = 9999;
            amountInput.Value = 1;
            this.Controls.Add(amountInput);

            // OK button
            executeButton = new Button();
            executeButton.Text = "Execute";
            executeButton.Location = new Point(480, 420);
            executeButton.Size = new Size(100, 30);
            executeButton.DialogResult = DialogResult.OK;
            executeButton.Enabled = false;
            executeButton.Click += OnExecuteClick;
            this.Controls.Add(executeButton);

            // Cancel button
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(590, 420);
            cancelButton.Size = new Size(80, 30);
            cancelButton.DialogResult = DialogResult.Cancel;
            this.Controls.Add(cancelButton);

            AcceptButton = executeButton;
            CancelButton = cancelButton;
        }

        private void LoadInventory()
        {
            inventoryList.Items.Clear();
            recipeList.Items.Clear();

            List<InventoryItem> items = ManufactureRecipe.GetInventoryItems();

            foreach (InventoryItem item in items)
            {
                // Items without a recipe are skipped, so the list can be empty even when the
                // inventory is not.
                ManufactureRecipe recipe = ManufactureRecipe.Find(item.Record);
                if (recipe != null)
                {
                    var row = new ListViewItem(new[]
                    {
                        recipe.Name,
                        recipe.Tier.ToString(),
                        item.Amount.ToString()
                    });
                    // The item is kept in Tag so the selection and execute handlers can read it
                    // back from the row.
                    row.Tag = item;
                    inventoryList.Items.Add(row);
                }
            }

            // This message shows only when the inventory itself is empty, not when items exist but
            // none has a recipe.
            if (items.Count == 0)
            {
                tabletProperLabel.Text = "Tablet Proper: No items in inventory";
            }
        }

        private void OnInventorySelectionChanged(object sender, EventArgs e)
        {
            // With no row selected, the view goes back to its defaults and Execute is disabled.
            if (inventoryList.SelectedItems.Count == 0)
            {
                executeButton.Enabled = false;
                recipeList.Items.Clear();
                tabletProperLabel.Text = "Tablet Proper: N/A";
                tabletGradeLabel.Text = "Tablet Grade: N/A";
                requiredResistanceLabel.Text = "Required Resistance: N/A";
                return;
            }

            InventoryItem item = inventoryList.SelectedItems[0].Tag as InventoryItem;
            // These early returns leave the previous ingredient rows and the Execute state as they
            // were.
            if (item?.Record == null)
                return;

            ManufactureRecipe recipe = ManufactureRecipe.Find(item.Record);
            if (recipe == null)
                return;

            recipeList.Items.Clear();

            // Starts true, so a recipe with no ingredients leaves Execute enabled.
            bool canMake = true;
            // Find recipes for this item
            foreach (ManufactureIngredient ingredient in recipe.Ingredients)
            {
                int stock = ManufactureRecipe.CountInInventory(ingredient.CodeName);

                // Check if we can make this
                string status = stock < ingredient.Required ? "Cannot Make" : "Upgradeable";

                // One short ingredient is enough to block Execute; for example, stock 2 against
                // required 3 shows "Cannot Make" in red.
                if (stock < ingredient.Required)
                {
                    canMake = false;
                }

                // Columns are the name with its quantity, the required count under the Resistance
                // header, the stock and the status.
                var row = new ListViewItem(new[]
                {
                    string.Concat(ingredient.Name, " x", ingredient.Quantity.ToString()),
                    ingredient.Required.ToString(),
                    stock.ToString(),
                    status
                });
                row.ForeColor = stock >= ingredient.Required ? Color.Green : Color.Red;
                recipeList.Items.Add(row);
            }

            tabletProperLabel.Text = "Tablet Proper: " + recipe.Name;
            tabletGradeLabel.Text = "Tablet Grade: " + recipe.GradeName;

            int requiredResistance = ManufactureRecipe.GetRequiredResistance(item.Record.CodeName);
            requiredResistanceLabel.Text = $"Required Resistance: {requiredResistance}";

            requiredResistanceLabel.ForeColor = requiredResistance > 0 ? Color.Green : Color.Red;
            // A positive resistance becomes the maximum amount, and 0 or less allows 9999; for
            // example, 40 caps the input at 40, and Math.Max keeps the maximum at least 1.
            amountInput.Maximum = Math.Max(1, requiredResistance > 0 ? requiredResistance : 9999);
            // Clamps the current value to the new maximum, so 100 becomes 40 when the cap drops to
            // 40.
            amountInput.Value = Math.Min(amountInput.Value, amountInput.Maximum);

            executeButton.Enabled = canMake;
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            LoadInventory();
        }

        private void OnExecuteClick(object sender, EventArgs e)
        {
            if (inventoryList.SelectedItems.Count == 0) return;

            InventoryItem item = inventoryList.SelectedItems[0].Tag as InventoryItem;
            if (item?.Record == null)
                return;

            // The results are stored before Close, so they are set by the time the caller sees OK.
            SelectedItemCode = item.Record.CodeName;
            SelectedItemName = item.Record.GetName(false);
            SelectedQuantity = (int)amountInput.Value;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
