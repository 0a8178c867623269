/*
 * A small form that lists the local player's bag items not in usedSlots and fills in the quantity
 * from the chosen stack. On OK it copies the choice into SelectedItem, Quantity and Price for the
 * caller to read once it closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using vBot.Core.Objects;
using vBot.Stall.Utils;

namespace vBot.Stall.Views;

/// <summary>Picks an inventory item that is not in the stall yet, with the quantity and price per piece.</summary>
public class AddItemDialog : Form
{
    private readonly ListBox list_items = new() { Left = 8, Top = 8, Width = 280, Height = 200 };
    /// <summary>
    /// The range of 1 to 65535 matches the ushort cast made when the dialog closes.
    /// </summary>
    private readonly NumericUpDown num_quantity = new() { Left = 8, Top = 216, Width = 80, Minimum = 1, Maximum = ushort.MaxValue };
    private readonly TextBox txtbox_price = new() { Left = 96, Top = 216, Width = 120, Text = "1" };
    private readonly Button btn_ok = new() { Text = "OK", Left = 224, Top = 214, Width = 64, DialogResult = DialogResult.OK };

    public AddItemDialog(List<byte> usedSlots)
    {
        Text = "Add item";
        ClientSize = new System.Drawing.Size(296, 248);
        Controls.AddRange(new Control[] { list_items, num_quantity, txtbox_price, btn_ok });
        AcceptButton = btn_ok;
        // Only slots from BagStart upward that are not in usedSlots are listed; with no local
        // player the list stays empty.
        foreach (var item in PlayerUtils.LocalPlayer?.Inventory.GetItems(i => i.Slot >= PlayerUtils.LocalPlayer.Inventory.BagStart && !usedSlots.Contains(i.Slot)) ?? new List<InventoryItem>())
            list_items.Items.Add(new Entry(item));
        // Choosing an item sets the quantity to its whole stack; clearing the selection gives 1.
        list_items.SelectedIndexChanged += (_, _) => num_quantity.Value = (list_items.SelectedItem as Entry)?.Item.Amount ?? 1;
        FormClosing += (_, e) =>
        {
            // Values are copied only on an OK close; any other close leaves the three properties
            // as they were.
            if (DialogResult == DialogResult.OK)
            {
                // Null when OK is pressed with no row selected.
                SelectedItem = (list_items.SelectedItem as Entry)?.Item;
                Quantity = (ushort)num_quantity.Value;
                // Text that is not a whole non-negative number, such as 1.5 or -3, gives a price
                // of 0.
                Price = ulong.TryParse(txtbox_price.Text, out var price) ? price : 0;
            }
        };
    }

    public InventoryItem SelectedItem { get; set; }

    public ushort Quantity { get; set; }

    public ulong Price { get; set; }

    private sealed class Entry
    {
        public Entry(InventoryItem item) => Item = item;

        public InventoryItem Item { get; }

        /// <summary>
        /// Shows as "[13] Name x5": the slot, the real name (or the item id when there is no
        /// Record) and the amount.
        /// </summary>
        public override string ToString() => $"[{Item.Slot}] {Item.Record?.GetRealName() ?? Item.ItemId.ToString()} x{Item.Amount}";
    }
}
