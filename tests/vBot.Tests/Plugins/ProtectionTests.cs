/*
 * Tests the Protection plug-in's options view, its two pickers and its HP reaction. Each instance
 * gets a temporary base path with its own global settings, the sample reference data and the
 * character config "Prot". The save test sets every control, saves, flushes, reloads the config
 * and builds a second view to read the values back. The HP test counts "[Protection]" lines seen
 * through EventManager.EventFired after firing "OnUpdateHPMP".
 */
using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Protection;
using vBot.Protection.Views;
using Xunit;

namespace vBot.Tests.Plugins;

[Collection("Core statics")]
public class ProtectionTests : IDisposable
{
    /// <summary>
    /// A new directory per test instance, created by the constructor.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-protection-" + Guid.NewGuid().ToString("N"));

    public ProtectionTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        GlobalConfig.Load(Path.Combine(_dir, "settings.json"));
        // FindSample throws DirectoryNotFoundException when no ancestor directory holds
        // data/SampleClient, so the tests fail here instead of running with empty data.
        ReferenceManager.Load(FindSample());
        PlayerConfig.Load("Prot");
    }

    public void Dispose()
    {
        // Writes pending changes and suspends saving, so nothing is written to the temporary path
        // after the test.
        PlayerConfig.FlushAndSuspendSave();
        Game.Player = null;
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    private static string FindSample()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    /// <summary>
    /// Flattens the control tree depth first: each control is followed by all of its descendants.
    /// </summary>
    private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Looks on the base type of the target, where ItemList and SaveItemList are declared. A field
    /// declared only on the view's own class would not be found.
    /// </summary>
    private static object Private(object target, string name) => target.GetType().BaseType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

    [Fact]
    public void EveryOptionGroupTheRarityFiltersSkillSlotsAndPlayerNamesComeBackOnTheNextStart()
    {
        uint skillId = Game.ReferenceManager.Skills.Keys.First();
        Game.Player = new Player { Name = "Prot" };
        // The player knows one skill, so the skill combo boxes have an item at index 0 to select.
        Game.Player.Skills.KnownSkills.Add(new SkillInfo(skillId, true));

        var view = new MainView();
        foreach (var box in All(view).OfType<CheckBox>())
            box.Checked = true;
        foreach (var field in All(view).OfType<TextBox>())
            field.Text = "42";
        var slot = All(view).OfType<ComboBox>().First();
        slot.SelectedIndex = 0;
        var players = (ListView)Private(view, "ItemList");
        players.Items.Add(new ListViewItem("Bob") { Tag = "Bob" });
        // The player-name list is saved through its private method, as the view's own buttons
        // would do.
        view.GetType().BaseType.GetMethod("SaveItemList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, null);

        // The one box that stands for two rarities stores both.
        Assert.Contains(MonsterRarity.Champion, PlayerConfig.GetEnums<MonsterRarity>("48378"));
        // Key "48378" is used as it stands. Both rarities come from the one ticked box.
        Assert.Contains(MonsterRarity.GiantParty, PlayerConfig.GetEnums<MonsterRarity>("48378"));

        PlayerConfig.FlushAndSuspendSave();
        PlayerConfig.Load("Prot");
        var again = new MainView();
        var reloaded = All(again).OfType<CheckBox>().ToList();
        // Every box returns checked except the one labelled "Repeat", which stays off after
        // reload.
        Assert.All(reloaded.Where(b => b.Text != "Repeat"), b => Assert.True(b.Checked, b.Text));
        Assert.False(reloaded.Single(b => b.Text == "Repeat").Checked);
        Assert.All(All(again).OfType<TextBox>(), t => Assert.Equal("42", t.Text));
        // The first combo box reselects the known skill by Id.
        Assert.Equal(skillId, ((SkillInfo)All(again).OfType<ComboBox>().First().SelectedItem).Id);
        Assert.Equal("Bob", ((ListView)Private(again, "ItemList")).Items.Cast<ListViewItem>().Single().Tag);
    }

    [Fact]
    public void AddMonsterDialogListsOnlyMonstersOfTheReferenceDataAndReturnsTheSelectedOnes()
    {
        using var dialog = new AddMonsterDialog();
        dialog.Show();
        var list = All(dialog).OfType<ListView>().Single();
        // The sample reference data holds exactly one monster, so the list shows just that code
        // name.
        Assert.Equal(new[] { "MOB_CH_MANGNYANG" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

        list.Items[0].Selected = true;
        All(dialog).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
        Assert.Equal(DialogResult.OK, dialog.DialogResult);
        Assert.Equal("MOB_CH_MANGNYANG", dialog.SelectedMonster.CodeName);
    }

    [Fact]
    public void AddTypeDialogReturnsThePickedMonsterTypeAndIgnoresOkWithoutOne()
    {
        using var dialog = new AddTypeDialog();
        dialog.Show();
        var ok = All(dialog).OfType<Button>().Single(b => b.Text == "OK");
        // OK without a picked rarity leaves the dialog open.
        ok.PerformClick();
        Assert.True(dialog.Visible);

        All(dialog).OfType<ComboBox>().Single().SelectedItem = MonsterRarity.Unique;
        ok.PerformClick();
        Assert.Equal(DialogResult.OK, dialog.DialogResult);
        Assert.Equal(MonsterRarity.Unique, dialog.SelectedRarity);
    }

    [Fact]
    public void HpUnderTheThresholdUsesAnHpPotionOnlyWhileTheOptionIsOn()
    {
        // Initialising the plug-in subscribes it to "OnUpdateHPMP".
        new ProtectionPlugin().Initialize();
        Game.Player = new Player { Name = "Prot", Health = 40, MaximumHealth = 100 };
        Game.Player.Inventory.Add(new InventoryItem { Slot = 13, ItemId = 5, Amount = 3 });
        // "48291HPPercent" and "48291UseHP" are used as they stand. Health 40 of 100 is 40
        // percent, below the threshold of 50.
        PlayerConfig.Set("48291HPPercent", "50");
        var lines = new List<string>();
        // Only string first arguments that contain "[Protection]" are counted, so other events are
        // ignored.
        Action<string, object[]> onFired = (name, args) => { if (args?.Length > 0 && args[0] is string line && line.Contains("[Protection]")) lines.Add(line); };
        EventManager.EventFired += onFired;
        try
        {
            EventManager.FireEvent("OnUpdateHPMP");
            // The option is still off, so nothing is reported.
            Assert.Empty(lines);

            PlayerConfig.Set("48291UseHP", true);
            EventManager.FireEvent("OnUpdateHPMP");
            Assert.Single(lines);

            Game.Player.Health = 60;
            EventManager.FireEvent("OnUpdateHPMP");
            // At 60 percent health the threshold is not crossed, so the count stays at one.
            Assert.Single(lines);
        }
        finally
        {
            EventManager.EventFired -= onFired;
        }
    }
}
