using System.Net.Sockets;
using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using vBot.Skills;
using vBot.Skills.Components;
using vBot.Skills.Views;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Skills plug-in (013): its masteries tab and auto levelling with a character in the stand-in's world, and its learn checks.</summary>
[Collection("Bot run loop")]
public class SkillsTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-skills-" + Guid.NewGuid().ToString("N"));
    private TcpListener[] _servers;
    private Proxy _proxy;

    public SkillsTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        ReferenceManager.Load(InventoryTests.FindSample());
        PlayerConfig.Load("Skills");
    }

    public void Dispose()
    {
        SkillAutomation.ClearAll();
        _proxy?.Stop();
        foreach (var server in _servers ?? new TcpListener[0])
            server.Stop();
        PlayerConfig.FlushAndSuspendSave();
        Game.Player = null;
        Game.Ready = false;
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    /// <summary>alice_1 (mastery 257 at level 1) kills a monster and reaches level 2.</summary>
    private MasteryInfo EnterAndLevelUp()
    {
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        var session = new Session("alice", "ecila", "alice_1");
        session.Connect(_proxy.Port);
        Assert.True(UiPump.Until(() => session.InWorld.IsSet, 10000), session.Refusal);
        Assert.True(InventoryTests.Within(5000, () => Game.Ready && SpawnManager.TryGetEntities<SpawnedMonster>(out _)));
        SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters);
        Game.Player.Skills.GetSkillById(1).Cast(monsters[0].UniqueId);
        Assert.True(InventoryTests.Within(3000, () => Game.Player.Level == 2));
        var mastery = Game.Player.Skills.GetMastery(257);
        Assert.Equal(1, mastery.Level);
        return mastery;
    }

    private static T Get<T>(object view, string field) =>
        (T)view.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view);

    private static void Call(object view, string handler, params object[] args) =>
        view.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(view, args.Length > 0 ? args : new object[] { null, EventArgs.Empty });

    private static uint[] Ids(ListView list) => list.Items.Cast<ListViewItem>().Select(i => ((SkillInfo)i.Tag).Id).ToArray();

    private static void Select(ListView list, int row)
    {
        foreach (ListViewItem item in list.Items)
            item.Selected = item.Index == row;
    }

    /// <summary>The plug-in's view for a character that knows skills 1 and 3, filled as entering the game fills it.</summary>
    private static Main EnterView()
    {
        Game.Player = new Player { Name = "alice" };
        Game.Player.Skills.KnownSkills.Add(new SkillInfo(1, true));
        Game.Player.Skills.KnownSkills.Add(new SkillInfo(3, true));
        var view = (Main)new SkillPlugin().View;
        Get<ListView>(view, "MainList").Items.Clear();
        view.CreateControl(); // as shown: Mono's ListView keeps no selection without its window
        view.OnEnterGame();
        Assert.True(UiPump.Until(() => Get<ListView>(view, "MainList").Items.Count == 3), "the basic attack and both skills");
        return view;
    }

    [Fact]
    public void AttackSkillsPerMonsterTypeAreAddedMovedRemovedAndReadBack()
    {
        var view = EnterView();
        ListView skills = Get<ListView>(view, "MainList"), attacks = Get<ListView>(view, "QueueList");
        var type = Get<ComboBox>(view, "SearchCombo");
        type.SelectedIndex = 3;
        foreach (int row in new[] { 1, 2 })
        {
            Select(skills, row);
            Call(view, "OnAvailableSkillsActivated");
        }
        Assert.Equal(new uint[] { 1, 3 }, Ids(attacks));
        Select(attacks, 1);
        Call(view, "MoveLeftListUp");
        Assert.Equal(new uint[] { 3, 1 }, Ids(attacks));
        Select(attacks, 0);
        Call(view, "ResetLeftList");
        Assert.Equal(new uint[] { 1 }, PlayerConfig.GetArray<uint>("282443", ';'));

        type.SelectedIndex = 0;
        Assert.Empty(attacks.Items);
        type.SelectedIndex = 3;
        Assert.Equal(new uint[] { 1 }, Ids(attacks));
    }

    [Fact]
    public void BuffsAndSpecialSkillsAreSavedAndPickedAgain()
    {
        var shout = Game.ReferenceManager.GetRefSkill(3);
        (shout.TargetEtc_SelectDeadBody, shout.TargetGroup_Enemy_M) = (true, false);
        var view = EnterView();
        ComboBox first = Get<ComboBox>(view, "ModeCombo"), deadBody = Get<ComboBox>(view, "SortCombo"), spell = Get<ComboBox>(view, "LimitCombo");
        Get<ComboBox>(view, "HeightComboBox").SelectedIndex = 2;
        Select(Get<ListView>(view, "MainList"), 2);
        Call(view, "OnEquippedSkillsActivated");
        first.SelectedIndex = 2;
        deadBody.SelectedIndex = 1;
        spell.SelectedIndex = 1;
        Assert.Equal(new uint[] { 3 }, PlayerConfig.GetArray<uint>("283552", ';'));
        Assert.Equal(3, PlayerConfig.Get<int>("27926"));
        Assert.Equal(3u, PlayerConfig.Get<uint>("vBot.Skills.attack_spell"));

        first.SelectedIndex = deadBody.SelectedIndex = spell.SelectedIndex = -1;
        view.OnEnterGame();
        Assert.Equal(3u, ((SkillInfo)first.SelectedItem).Id);
        Assert.Equal(3u, ((SkillInfo)deadBody.SelectedItem).Id);
        Assert.Equal(3u, ((PresetItem)spell.SelectedItem).Skill.ID);
        Assert.Equal(new uint[] { 3 }, Ids(Get<ListView>(view, "HistoryList")));

        // A skill dropped (replaced by itself) leaves the single-skill settings that held it.
        PlayerConfig.Set("skill-wheel-skill-attack-potions", 3u);
        PlayerConfig.Set("skill-wheel-skill-stackable", 3u);
        vBot.Core.Event.EventManager.FireEvent("23907", new SkillInfo(3, true), new SkillInfo(3, true));
        Assert.Equal(0u, PlayerConfig.Get<uint>("skill-wheel-skill-attack-potions"));
        Assert.Equal(0u, PlayerConfig.Get<uint>("skill-wheel-skill-stackable"));
    }

    [Fact]
    public void PropertiesOpenForASkillAndABuff()
    {
        var view = EnterView();
        var form = new Form { Size = new Size(1400, 900) };
        form.Controls.Add(view);
        form.Show();
        try
        {
            var skills = Get<ListView>(view, "MainList");
            Rectangle row = skills.Items[1].Bounds;
            Call(view, "OnAvailableSkillsMouseDown", skills, new MouseEventArgs(MouseButtons.Left, 2, row.X + 5, row.Y + 2, 0));
            Assert.Equal(1u, Assert.Single(Application.OpenForms.OfType<SkillProperties>()).Skill.ID);

            Get<TabControl>(view, "DetailTabs").SelectedIndex = 1;
            Call(view, "RemoveSkill", Game.Player.Skills.KnownSkills[1]);
            var buffs = Get<ListView>(view, "LogList");
            Assert.True(UiPump.Until(() => buffs.Items.Count == 1 && buffs.Items[0].Bounds.Height > 0));
            row = buffs.Items[0].Bounds;
            Call(view, "OnSkillMouseDown", buffs, new MouseEventArgs(MouseButtons.Left, 2, row.X + 5, row.Y + 2, 0));
            Assert.Single(Application.OpenForms.OfType<BuffProperties>());
        }
        finally
        {
            foreach (var window in Application.OpenForms.OfType<Form>().Where(f => f is SkillProperties or BuffProperties).ToList())
                window.Close();
            form.Controls.Remove(view);
            form.Dispose();
        }
    }

    [Fact]
    public void TheMasteriesTabShowsTheTreeSavesAChoiceAndUpgradesThroughTheStandIn()
    {
        var plugin = new SkillPlugin();
        plugin.Initialize();
        var mastery = EnterAndLevelUp();
        var tab = Assert.IsType<Main>(plugin.View).Masteries;
        Assert.True(tab.OnLoadCharacter());
        var tree = (TreeView)typeof(MasteriesTab).GetField("_tree", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(tab);
        var node = Assert.Single(tree.Nodes.Cast<TreeNode>());
        Assert.Equal(257u, ((RefSkillMastery)node.Tag).ID);
        Assert.Contains(node.Nodes.Cast<TreeNode>(), n => n.Tag is RefSkill { ID: 1 } || n.Nodes.Cast<TreeNode>().Any(s => s.Tag is RefSkill { ID: 1 }));

        tree.SelectedNode = node;
        Call(tab, "EnableMasteryOnly_Click");
        Assert.True(node.Checked);
        Assert.Contains("257", PlayerConfig.Get<string>("21679"));
        PlayerConfig.Load("Skills"); // as after a restart: the saved choice shows on
        using (var again = new MasteriesTab())
        {
            Assert.True(again.OnLoadCharacter());
            Assert.True(Get<TreeView>(again, "_tree").Nodes[0].Checked);
        }
        Call(tab, "DisableMastery_Click");
        Assert.DoesNotContain("257", PlayerConfig.Get<string>("21679") ?? "");

        Call(tab, "UpgradeMastery_Click");
        Assert.True(InventoryTests.Within(3000, () => mastery.Level == 2));
        typeof(MasteriesTab).GetMethod("RefreshMasteryTexts", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tab, null);
        Assert.Contains("27741" + 2 + "27727", node.Text);
    }

    [Fact]
    public void AutoLevellingRaisesAnEnabledMasteryBelowTheCharactersLevel()
    {
        new SkillPlugin().Initialize();
        var mastery = EnterAndLevelUp();
        SkillAutomation.MasteryTracker.Schedule(DateTime.Now, SkillFlags.Update);
        Thread.Sleep(300);
        Assert.Equal(1, mastery.Level);

        SkillAutomation.SetAutoSkillState(257, true, persist: false);
        SkillAutomation.MasteryTracker.Schedule(DateTime.Now, SkillFlags.Update);
        Assert.True(InventoryTests.Within(3000, () => mastery.Level == 2));
    }

    [Fact]
    public void LearnChecksNameTheFirstMissingSpLevelMasteryOrPrerequisite()
    {
        var next = new RefSkill
        {
            ID = 900, Basic_Code = "SKILL_CH_SWORD_SMASH_A_03", Basic_Group = "SKILL_CH_SWORD_SMASH_A", Basic_Level = 2,
            ReqCommon_Mastery1 = 257, ReqCommon_MasteryLevel1 = 5, ReqLearn_SP = 100, ReqLearn_Skill1 = 1, ReqLearn_SkillLevel1 = 1
        };
        Game.Player = new Player { Level = 1, SkillPoints = 50 };
        Game.Player.Skills.Masteries.Add(new MasteryInfo { Id = 257, Level = 4 });

        string Error() => SkillIndex.CanLearnDetailed(next, out var error) ? null : error;

        Assert.StartsWith("SkillError_09", Error());
        Game.Player.SkillPoints = 100;
        Assert.StartsWith("SkillError_07", Error());
        Game.Player.Level = 2;
        Assert.StartsWith("SkillError_10", Error());
        Game.Player.Masteries[0].Level = 5;
        Assert.StartsWith("SkillError_12", Error());
        Game.Player.Skills.KnownSkills.Add(new SkillInfo(1, true));
        Assert.Null(Error());
        Assert.Equal("SkillError_03", SkillIndex.CanLearnDetailed(null, out var none) ? null : none);
    }
}
