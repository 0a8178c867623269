using Items.Views;
using vBot.Core;
using vBot.Core.Client;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The item browser (004) over the sample reference data, as the program's Items tab shows it.</summary>
[Collection("Core statics")]
public class ItemsViewsTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-items-" + Guid.NewGuid().ToString("N"));

    public ItemsViewsTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        GlobalConfig.Load(Path.Combine(_dir, "settings.json"));
        ReferenceManager.Load(InventoryTests.FindSample());
        PlayerConfig.Load("Items");
    }

    public void Dispose()
    {
        PlayerConfig.FlushAndSuspendSave();
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    /// <summary>The view on this thread's Windows Forms context, whose messages Pump runs.</summary>
    private static Main NewView(Func<Control> create)
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        return Assert.IsType<Main>(create());
    }

    private static string[] Codes(Main view) => view.items.Select(i => i.CodeName).ToArray();

    /// <summary>
    /// Runs the window messages until the condition holds: the view's loads resume on the
    /// Windows Forms context of the thread that made it, as in the program.
    /// </summary>
    private static bool Pump(Func<bool> condition)
    {
        return InventoryTests.Within(5000, () => { Application.DoEvents(); return condition(); });
    }

    private static void WaitFor(Main view, params string[] codes) =>
        Assert.True(Pump(() => Codes(view).SequenceEqual(codes)), string.Join(",", Codes(view)));

    [Fact]
    public void ChoosingCategoryGradeOrNameListsTheMatchingItemsAndTheReloadKeyLoadsAgain()
    {
        var view = NewView(() => new ItemsPlugin().View);

        // By required level: the level 1 potion before the level 5 sword; both fit either gender.
        view.categoryCombo.SelectedIndex = 4;
        WaitFor(view, "ITEM_ETC_HP_POTION_01", "ITEM_CH_SWORD_01_A");
        // Category 7 asks for TypeID 3/3/15, which no sample item has.
        view.categoryBox.SelectedIndex = 7;
        WaitFor(view);
        view.nameBox.Text = "herb";
        view.categoryBox.SelectedIndex = 0;
        WaitFor(view, "ITEM_ETC_HP_POTION_01");
        view.nameBox.Text = "";
        view.gradeBox.SelectedIndex = 1;
        WaitFor(view, "ITEM_CH_SWORD_01_A");

        // Only the key of ConstantSource.aqh(17) (the stand-in's 17) reloads; others pass through.
        view.gradeBox.SelectedIndex = 0;
        WaitFor(view, "ITEM_ETC_HP_POTION_01", "ITEM_CH_SWORD_01_A");
        view.nameBox.Text = "sword";
        var other = new KeyEventArgs(Keys.A);
        view.OnNameKeyDown(view.nameBox, other);
        Assert.False(other.SuppressKeyPress);
        var reload = new KeyEventArgs((Keys)17);
        view.OnNameKeyDown(view.nameBox, reload);
        Assert.True(reload.SuppressKeyPress);
        WaitFor(view, "ITEM_CH_SWORD_01_A");
    }

    [Fact]
    public void ApplyLoadsTheSampleShopsGoodsGroupedAndFilteredByName()
    {
        var view = NewView(() => new Main());

        var load = view.LoadShopGoodsAsync(5, "", false);
        Assert.True(Pump(() => load.IsCompleted));
        var group = Assert.Single(view.itemListView.Groups.Cast<ListViewGroup>());
        Assert.Equal("GROUP_STORE_CH_POTION", group.Name);
        var row = Assert.Single(view.itemListView.Items.Cast<ListViewItem>());
        Assert.Equal("ITEM_ETC_HP_POTION_01", row.Name);
        Assert.Same(group, row.Group);

        load = view.LoadShopGoodsAsync(3, "sword", false);
        Assert.True(Pump(() => load.IsCompleted));
        Assert.Empty(view.itemListView.Items);
    }

    [Fact]
    public void SavedOptionsAndListedItemsComeBackOnTheNextStart()
    {
        var view = NewView(() => new Main());
        view.gradeBox.SelectedIndex = 1;
        WaitFor(view, "ITEM_CH_SWORD_01_A");
        view.ShowValueCheck.Checked = true;
        view.autoLootCheck.Checked = false;
        view.codeTextBox.Text = "77";
        view.SaveSettings();

        PlayerConfig.Load("Items");
        var next = NewView(() => new Main());
        Assert.True(next.ShowValueCheck.Checked);
        Assert.False(next.autoLootCheck.Checked);
        Assert.Equal("77", next.codeTextBox.Text);
        Assert.Empty(next.items);
        next.ApplyFilterState();
        WaitFor(next, "ITEM_CH_SWORD_01_A");
    }
}
