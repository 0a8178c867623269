using System.Reflection;
using vBot.Alchemy;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Statistics;
using vBot.Alchemy.Views;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;
using vBot.Tests.Plugins;
using Xunit;

namespace vBot.Tests.Alchemy;

/// <summary>
/// The Alchemy plug-in's view (001) opened as the program opens it, with a character whose
/// inventory holds the sample's sword (slot 6) and HP herbs (slot 13, the elixir).
/// </summary>
[Collection("Bot run loop")]
public class AlchemyViewTests : IDisposable
{
    private static readonly AlchemyPlugin Plugin = new();
    private static AlchemyViewModel Vm => global::vBot.Alchemy.Program.Vm;
    private readonly Main _view;

    public AlchemyViewTests()
    {
        ReferenceManager.Load(SampleData.ClientPath);
        Game.Player = new Player();
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 6, ItemId = 3633, Amount = 1, OptLevel = 3 });
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 13, ItemId = 5, Amount = 30 });
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 15, ItemId = 3633, Amount = 1 });
        Plugin.Initialize();
        _view = (Main)Plugin.View;
        Vm.Queue.Clear();
        Field<TabControl>("mainTabControl").SelectedTab = Field<TabPage>("settingsTab");
    }

    public void Dispose()
    {
        _view.FindForm()?.Dispose();
        Vm.Queue.Clear();
        Game.Player = null;
    }

    private T Field<T>(string name) => (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view);

    /// <summary>Picks the sword in the item list, as the user does.</summary>
    private void PickSword()
    {
        var items = Field<ComboBox>("filterComboBox");
        typeof(Main).GetMethod("LoadInventoryItems", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_view, null);
        Assert.Equal("[6] Iron Sword (+3)", items.Items[0].ToString());
        items.SelectedIndex = 0;
    }

    [Fact]
    public void Plugin_opens_the_view_in_its_window_named_Alchemy()
    {
        var form = _view.FindForm();
        Assert.Equal("Alchemy", form.Name);
        Assert.Contains(form, Application.OpenForms.Cast<Form>());
    }

    [Fact]
    public void Picked_item_shows_its_magic_options_and_attributes()
    {
        var sword = Game.Player.Inventory.GetItemAt(6);
        sword.MagicOptions.Add(new MagicOptionInfo { Id = 1, Value = 3 });
        sword.AttributeMagicOption.Value = 7; // the first attribute (5 bits) at 7

        PickSword();

        Assert.Same(sword, _view.SelectedItem);
        Assert.Equal("MAGIC_GROUP_Damage 3", Field<ListBox>("ignoredListBox").Items.Cast<string>().Single());
        Assert.Contains("7", Field<ListBox>("attributesList").Items.Cast<string>().First());
    }

    /// <summary>The sword's seven attribute groups run below the page: it scrolls down to the last one (Durability).</summary>
    [Fact]
    public void Attribute_page_scrolls_to_every_group()
    {
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 16, ItemId = 6002, Amount = 5 }); // a stone of durability
        PickSword();
        Field<RadioButton>("armorRadio").Checked = true;
        var page = Field<global::vBot.Alchemy.Views.Settings.AttributesSettingsView>("attributeSettings");
        page.RefreshAttributePanels();
        var groups = page.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<global::vBot.Alchemy.Views.Settings.AttributeInfoPanel>()).ToList();
        Assert.Equal(7, groups.Count);

        var center = Field<Panel>("centerPanel");
        var lowest = groups.OrderBy(g => g.Top).Last();
        center.AutoScrollPosition = new Point(0, center.DisplayRectangle.Height); // the scroll bar at its end
        Assert.InRange(center.RectangleToClient(lowest.RectangleToScreen(lowest.ClientRectangle)).Bottom, 1, center.ClientSize.Height);

        // "Use only" a wand: Apply gives the groups with items the wand's place in the list.
        var pageType = typeof(global::vBot.Alchemy.Views.Settings.AttributesSettingsView);
        ((ComboBox)pageType.GetField("comboBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).SelectedItem = "Wand";
        pageType.GetMethod("OnlyMyButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
        Assert.Contains(groups, g => g.HasAttributes);
        Assert.All(groups.Where(g => g.HasAttributes), g => Assert.Equal(2, g.WeaponTypes));
    }

    [Fact]
    public void Queue_adds_the_picked_item_with_the_mode_and_removes_it()
    {
        PickSword();
        Field<RadioButton>("allItemsRadio").Checked = true;

        Field<Button>("addButton").PerformClick();

        var entry = Assert.Single(Vm.Queue.GetQueue());
        Assert.Equal((6, BotState.Enhance, AlchemyPhase.Elixir), (entry.Item.Slot, entry.Mode, Assert.Single(entry.Phases)));
        var rows = Field<ListView>("itemListView");
        Assert.Equal(1, rows.Items.Count);

        rows.Items[0].Selected = true;
        Field<Button>("moveUpButton").PerformClick();
        Assert.Empty(Vm.Queue.GetQueue());
    }

    [Fact]
    public void Multi_add_window_queues_the_ticked_items_with_their_targets()
    {
        using var window = new AddMultiWindow();
        T Of<T>(string name) => (T)typeof(AddMultiWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        Of<ListView>("listView1").Items.Cast<ListViewItem>().Single(r => ((InventoryItem)r.Tag).Slot == 15).Checked = true;
        Of<CheckBox>("upgradeCheckBox").Checked = true;
        Of<NumericUpDown>("upgradeLevelNumeric").Value = 5;

        typeof(AddMultiWindow).GetMethod("okButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });

        var entry = Assert.Single(window.QueueItems);
        Assert.Equal((byte?)5, entry.Filter.MaxLevel);
        Assert.Equal(new[] { AlchemyPhase.Elixir, AlchemyPhase.MagicStone }, entry.Phases.ToArray());
    }

    [Fact]
    public void Statistics_tab_shows_the_counts_and_resets_them()
    {
        AlchemyStatistics.Instance.Reset();
        AlchemyStatistics.Instance.IncrementAttemptCount();
        AlchemyStatistics.Instance.IncrementSuccessCount();
        _view.RefreshStatistics();
        Assert.Equal(("1", "1"), (Field<Label>("bonusLabelA").Text, Field<Label>("bonusLabelB").Text));

        Field<TabControl>("mainTabControl").SelectedTab = Field<TabPage>("statsTab");
        Field<Button>("refreshButton").PerformClick();

        Assert.Equal(("0", "0"), (Field<Label>("bonusLabelA").Text, Field<Label>("bonusLabelB").Text));
    }

    /// <summary>A lucky powder goes with the elixir from the threshold plus on, and only when one is left.</summary>
    [Fact]
    public void Powder_is_added_from_the_threshold_on()
    {
        var powder = Game.Player.Inventory.GetItemAt(13);
        var options = new EnhanceOptions { UsePowder = true, PowderThreshold = 4, Powders = { powder } };

        Assert.Equal(byte.MaxValue, QueueProcessor.PowderSlot(options, new InventoryItem { OptLevel = 3 }));
        Assert.Equal((byte)13, QueueProcessor.PowderSlot(options, new InventoryItem { OptLevel = 4 }));
        powder.Amount = 0;
        Assert.Equal(byte.MaxValue, QueueProcessor.PowderSlot(options, new InventoryItem { OptLevel = 4 }));
    }

    /// <summary>With the dismantle page's level limit on, an item that needs a higher level is kept.</summary>
    [Fact]
    public void Dismantle_level_limit_keeps_items_needing_a_higher_level()
    {
        PlayerConfig.Load("alice_2");
        var sword = new InventoryItem { Slot = 20, ItemId = 3633, Amount = 1 }; // needs level 5
        Ex.AutoRepeat = true;
        Ex.MaximumValue = 4;
        Assert.False(global::vBot.Alchemy.Components.AlchemyAutomation.MeetsLevelRequirement(sword));
        Ex.MaximumValue = 5;
        Assert.True(global::vBot.Alchemy.Components.AlchemyAutomation.MeetsLevelRequirement(sword));
        Ex.AutoRepeat = false;
    }

    /// <summary>The multi-add window's limits: text that is not a byte gives no bound (0).</summary>
    [Theory]
    [InlineData("255", 255)]
    [InlineData("300", 0)]
    [InlineData("-1", 0)]
    [InlineData("abc", 0)]
    public void Recipe_filter_bounds_take_bytes_only(string text, byte bound)
    {
        Assert.Equal(bound, AddMultiWindow.ParseByte(new TextBox { Text = text }));
    }
}
