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

    /// <summary>
    /// The thread's posted continuations: the view's loads resume on the context of the thread that
    /// started them (in the program the window's), and Pump runs them here on the test's thread.
    /// </summary>
    private sealed class Posted : SynchronizationContext
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback Callback, object State)> _queue = new();

        public override void Post(SendOrPostCallback callback, object state) => _queue.Enqueue((callback, state));

        public void Run()
        {
            while (_queue.TryDequeue(out var item))
                item.Callback(item.State);
        }
    }

    private readonly Posted _posted = new();

    /// <summary>Creating a control installs Windows Forms' context, so ours goes in afterwards.</summary>
    private Main NewView(Func<Control> create)
    {
        var view = Assert.IsType<Main>(create());
        SynchronizationContext.SetSynchronizationContext(_posted);
        return view;
    }

    private bool Pump(Func<bool> condition) => InventoryTests.Within(20000, () => { _posted.Run(); return condition(); });

    private static string[] Codes(Main view) => view.items.Select(i => i.CodeName).ToArray();

    /// <summary>Makes a choice and waits for the load it starts (on the thread pool, which tests beside it may hold up): a finished load puts in a new list.</summary>
    private void Choose(Main view, Action choice, params string[] codes)
    {
        var before = view.items;
        choice();
        Assert.True(Pump(() => view.items != before && Codes(view).SequenceEqual(codes)), string.Join(",", Codes(view)));
    }

    [Fact]
    public void ChoosingCategoryGradeOrNameListsTheMatchingItemsAndTheReloadKeyLoadsAgain()
    {
        var view = NewView(() => new ItemsPlugin().View);

        // By required level: the level 1 attribute stone, potion, ticket, magic stone and tablet (by name) before the level 5 sword; all fit either gender.
        Choose(view, () => view.categoryCombo.SelectedIndex = 4, "ITEM_ETC_ARCHEMY_ATTRSTONE_DURABILITY_01", "ITEM_ETC_HP_POTION_01", "ITEM_COS_T_DHORSE1", "ITEM_ETC_ARCHEMY_MAGICSTONE_DAMAGE_01", "ITEM_ETC_ARCHEMY_TABLET_01", "ITEM_CH_SWORD_01_A");
        // Category 7 asks for TypeID 3/3/15: the alchemy stones and tablet.
        Choose(view, () => view.categoryBox.SelectedIndex = 7, "ITEM_ETC_ARCHEMY_ATTRSTONE_DURABILITY_01", "ITEM_ETC_ARCHEMY_MAGICSTONE_DAMAGE_01", "ITEM_ETC_ARCHEMY_TABLET_01");
        view.nameBox.Text = "herb";
        Choose(view, () => view.categoryBox.SelectedIndex = 0, "ITEM_ETC_HP_POTION_01");
        view.nameBox.Text = "";
        Choose(view, () => view.gradeBox.SelectedIndex = 1, "ITEM_CH_SWORD_01_A");

        // Only the key of ConstantSource.aqh(17) (the stand-in's 17) reloads; others pass through.
        view.nameBox.Text = "sword";
        Choose(view, () => view.gradeBox.SelectedIndex = 0, "ITEM_CH_SWORD_01_A");
        var other = new KeyEventArgs(Keys.A);
        view.OnNameKeyDown(view.nameBox, other);
        Assert.False(other.SuppressKeyPress);
        var reload = new KeyEventArgs((Keys)17);
        Choose(view, () => view.OnNameKeyDown(view.nameBox, reload), "ITEM_CH_SWORD_01_A");
        Assert.True(reload.SuppressKeyPress);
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
        Choose(view, () => view.gradeBox.SelectedIndex = 1, "ITEM_CH_SWORD_01_A");
        view.ShowValueCheck.Checked = true;
        view.autoLootCheck.Checked = false;
        view.codeTextBox.Text = "77";
        view.SaveSettings();

        // The program makes the view before the character's settings load; they are read when it enters the game.
        PlayerConfig.Load("Other");
        var plugin = new ItemsPlugin();
        plugin.Initialize();
        var next = NewView(() => plugin.View);
        PlayerConfig.Load("Items");
        vBot.Core.Event.EventManager.FireEvent("OnEnterGame");
        Assert.True(next.ShowValueCheck.Checked);
        Assert.False(next.autoLootCheck.Checked);
        Assert.Equal("77", next.codeTextBox.Text);
        Assert.Empty(next.items);
        Choose(next, next.ApplyFilterState, "ITEM_CH_SWORD_01_A");
    }
}
