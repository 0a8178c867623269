using System.ComponentModel;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Core.Controls;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views.Settings;

/// <summary>
/// The elixir page: the elixir for the selected item, the plus to stop at, and whether lucky
/// powder is added from a plus on. What is picked is the session's EnhanceOptions.
/// </summary>
[ToolboxItem(false)]
public class EnhanceSettingsView : DoubleBufferedControl
{
    private readonly ComboBox elixirComboBox = new() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 28), Size = new Size(260, 23) };
    private readonly ComboBox powderComboBox = new() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 138), Size = new Size(260, 23) };
    private readonly NumericUpDown targetUpDown = new() { Location = new Point(120, 62), Size = new Size(60, 23), Maximum = 20, Value = 1 };
    private readonly CheckBox powderCheckBox = new() { Text = "Powder from +", Location = new Point(10, 96), AutoSize = true };
    private readonly NumericUpDown thresholdUpDown = new() { Location = new Point(120, 94), Size = new Size(60, 23), Maximum = 20, Value = 4 };

    /// <summary>A stack group of one item kind (the entries of the elixir lists).</summary>
    public class InventoryItemList(List<InventoryItem> items)
    {
        public List<InventoryItem> Items { get; } = items;

        public override string ToString() => $"{Items.First().Record?.GetName(false) ?? Items.First().ItemId.ToString()} x{Items.Sum(i => i.Amount)}";
    }

    public EnhanceSettingsView()
    {
        Controls.Add(new Label { Text = "Elixir:", Location = new Point(10, 8), AutoSize = true });
        Controls.Add(new Label { Text = "Target plus:", Location = new Point(10, 64), AutoSize = true });
        Controls.Add(new Label { Text = "Powder:", Location = new Point(10, 120), AutoSize = true });
        Controls.AddRange(new Control[] { elixirComboBox, targetUpDown, powderCheckBox, thresholdUpDown, powderComboBox });
        Size = new Size(293, 267);
        foreach (var control in new Control[] { elixirComboBox, targetUpDown, powderCheckBox, thresholdUpDown, powderComboBox })
            control.Validated += (s, e) => BotSession.Current.Enhance = Bundle;
        elixirComboBox.SelectedIndexChanged += (s, e) => BotSession.Current.Enhance = Bundle;
        // The view makes its pages after it is Main.Instance.
        SubscribeToMainView();
    }

    private void SubscribeToMainView()
    {
        if (Main.Instance == null)
            return;
        Main.Instance.SelectedItemChanged -= OnSelectedItemChanged;
        Main.Instance.SelectedItemChanged += OnSelectedItemChanged;
    }

    /// <summary>Lists the stackable items as elixirs and powders for the picked item.</summary>
    private void OnSelectedItemChanged(InventoryItem item)
    {
        elixirComboBox.Items.Clear();
        powderComboBox.Items.Clear();
        foreach (var group in mh.enb().Where(i => i.ItemId != item?.ItemId).GroupBy(i => i.ItemId))
        {
            elixirComboBox.Items.Add(new InventoryItemList(group.ToList()));
            powderComboBox.Items.Add(new InventoryItemList(group.ToList()));
        }
        if (elixirComboBox.Items.Count > 0)
            elixirComboBox.SelectedIndex = 0;
        BotSession.Current.Enhance = Bundle;
    }

    /// <summary>The pick: null until an item is selected and an elixir listed.</summary>
    public EnhanceOptions Bundle
    {
        get
        {
            var item = Main.Instance?.SelectedItem;
            if (item == null || elixirComboBox.SelectedItem is not InventoryItemList elixirs)
                return null;
            return new EnhanceOptions
            {
                Item = item,
                Elixirs = elixirs.Items,
                TargetPlus = (byte)targetUpDown.Value,
                UsePowder = powderCheckBox.Checked && powderComboBox.SelectedItem is InventoryItemList,
                Powders = (powderComboBox.SelectedItem as InventoryItemList)?.Items ?? new List<InventoryItem>(),
                PowderThreshold = (byte)thresholdUpDown.Value,
                Priority = 1,
                IsActive = true
            };
        }
    }
}
