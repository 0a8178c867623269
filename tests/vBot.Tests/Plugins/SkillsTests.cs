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
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        Assert.True(InventoryTests.Within(5000, () => Game.Ready && SpawnManager.TryGetEntities<SpawnedMonster>(out _)));
        SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters);
        Game.Player.Skills.GetSkillById(1).Cast(monsters[0].UniqueId);
        Assert.True(InventoryTests.Within(3000, () => Game.Player.Level == 2));
        var mastery = Game.Player.Skills.GetMastery(257);
        Assert.Equal(1, mastery.Level);
        return mastery;
    }

    private static void Click(MasteriesTab tab, string handler) =>
        typeof(MasteriesTab).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tab, new object[] { null, EventArgs.Empty });

    [Fact]
    public void TheMasteriesTabShowsTheTreeSavesAChoiceAndUpgradesThroughTheStandIn()
    {
        var plugin = new SkillPlugin();
        plugin.Initialize();
        var mastery = EnterAndLevelUp();
        var tab = Assert.IsType<MasteriesTab>(plugin.View);
        Assert.True(tab.OnLoadCharacter());
        var tree = (TreeView)typeof(MasteriesTab).GetField("_tree", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(tab);
        var node = Assert.Single(tree.Nodes.Cast<TreeNode>());
        Assert.Equal(257u, ((RefSkillMastery)node.Tag).ID);
        Assert.Contains(node.Nodes.Cast<TreeNode>(), n => n.Tag is RefSkill { ID: 1 } || n.Nodes.Cast<TreeNode>().Any(s => s.Tag is RefSkill { ID: 1 }));

        tree.SelectedNode = node;
        Click(tab, "EnableMasteryOnly_Click");
        Assert.True(node.Checked);
        Assert.Contains("257", PlayerConfig.Get<string>("21679"));
        Click(tab, "DisableMastery_Click");
        Assert.DoesNotContain("257", PlayerConfig.Get<string>("21679") ?? "");

        Click(tab, "UpgradeMastery_Click");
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
