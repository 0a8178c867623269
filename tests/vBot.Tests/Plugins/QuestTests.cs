/*
 * Tests the quest plug-in against the bundled quests and the sample reference quests. The
 * constructor builds a fresh temporary environment, a level-5 player and an initialised plug-in
 * whose view is kept in _view. The tracking window lives in MainProvider.ActiveView and is
 * disposed after each test. Most tests fire events through EventManager and then read the list
 * view, the tracker, the delivery engine or the quest store. One test connects to a stub game
 * server through its own proxy, so the auto quest can take and hand in quest 1.
 */
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Network;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Spawn;
using vBot.Quest;
using vBot.Quest.Data;
using vBot.Quest.Engine;
using vBot.Quest.Views;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The quest plug-in (022) over the bundled quests and the sample reference quests.</summary>
[Collection("Bot run loop")]
public class QuestTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-quest-" + Guid.NewGuid().ToString("N"));
    private readonly vBot.Quest.Views.Main _view;

    public QuestTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        GlobalConfig.Load(Path.Combine(_dir, "settings.json"));
        ReferenceManager.Load(InventoryTests.FindSample());
        PlayerConfig.Load("Quest");
        // Level 5 is high enough for the tutorial quest, as AvailableQuests... shows.
        Game.Player = new Player { Level = 5 };
        var plugin = new QuestPlugin();
        plugin.Initialize();
        // The view must be the plug-in's Main type, or the test fails here.
        _view = Assert.IsType<vBot.Quest.Views.Main>(plugin.View);
    }

    public void Dispose()
    {
        // The tracking window belongs to this test's thread; the next test makes its own.
        (MainProvider.ActiveView as Form)?.Dispose();
        MainProvider.ActiveView = null;
        PlayerConfig.FlushAndSuspendSave();
        Game.Player = null;
        // The selection and the spawns are static and would carry into the next test.
        Game.SelectedEntity = null;
        SpawnManager.Clear();
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    /// <summary>
    /// Looks the tutorial up by name in the shared QuestStore.Instance.
    /// </summary>
    private static QuestDefinition Tutorial => QuestStore.Instance.FindByName("QNO_CH_TUTORIAL_01");

    [Fact]
    public void TheListShowsTheCatalogueWithTheQuestLogsStatusAndFindsByIdAndName()
    {
        // Quest 1 is completed and quest 9 is active. Quest 100000 is in neither list and should
        // show an empty status.
        Game.Player.QuestLog.CompletedQuests = new uint[] { 1 };
        Game.Player.QuestLog.ActiveQuests[9] = new ActiveQuest { Id = 9 };

        // As the core's quest update handler announces an added quest.
        EventManager.FireEvent("AddQuest", 9u);

        // Rows are keyed by their Name, the quest id as text. Column 3 holds the status.
        var rows = _view.QuestList.Items.Cast<ListViewItem>().ToDictionary(r => r.Name, r => r.SubItems[3].Text);
        Assert.Equal("Completed", rows["1"]);
        Assert.Equal("", rows["100000"]);
        Assert.Equal("Active", rows["9"]);
        Assert.Equal("First Steps", _view.Find("1").Name);
        // Find("1") selects exactly that row in the list.
        Assert.Equal(new[] { "1" }, _view.QuestList.Items.Cast<ListViewItem>().Where(r => r.Selected).Select(r => r.Name));
        Assert.Equal(100000u, _view.Find("The Merchant's Herbs").Id);
        Assert.Null(_view.Find("nothing"));
    }

    [Fact]
    public void ATrackedQuestIsSavedComesBackBesideTheAlchemyWindowAndAtMostFourAreShown()
    {
        _view.Tracker.AddQuest(1);
        _view.Tracker.AddQuest(100000);
        // Tracked ids are saved in the order they were added.
        Assert.Equal(new uint[] { 1, 100000 }, PlayerConfig.GetArray<uint>("vBot.QuestLog.TrackedQuests"));

        // As after a restart: no tracking window until the character enters the game with the saved list.
        ((Form)MainProvider.ActiveView).Dispose();
        MainProvider.ActiveView = null;
        // Entering the game recreates the tracker from the saved list and shows it.
        EventManager.FireEvent("OnEnterGame");
        var tracker = Assert.IsType<QuestPanel>(MainProvider.ActiveView);
        Assert.True(tracker.Visible && tracker.HasQuest(1) && tracker.HasQuest(100000));

        PlayerConfig.SetArray("vBot.QuestLog.TrackedQuests", new uint[] { 1, 2, 3, 4, 5 });
        // A form named "Alchemy" at (100, 60) is the window the panel places itself beside.
        using var alchemy = new Form { Name = "Alchemy", StartPosition = FormStartPosition.Manual, Location = new Point(100, 60) };
        alchemy.Show();
        using var panel = new QuestPanel();
        Assert.True(panel.HasQuest(1));
        // Of the five saved ids only the first four are taken, so 5 is missing.
        Assert.False(panel.HasQuest(5));
        panel.Show();
        // The panel is placed 4 pixels to the right of the alchemy form's right edge, at the same
        // top of 60.
        Assert.Equal(new Point(alchemy.Right + 4, 60), panel.Location);
    }

    [Fact]
    public void QuestFormShowsLevelTypeRequiredItemsAndReward()
    {
        using var form = new QuestForm(Tutorial);
        // The texts of every nested control are gathered, so the checks do not depend on the
        // layout.
        var texts = All(form).Select(c => c.Text).ToList();

        Assert.Contains("Lv.1", texts);
        Assert.Contains("Hunt", texts);
        Assert.Contains("Kill Mangnyang x5", texts);
        Assert.Contains("100", texts);
        Assert.Contains(texts, t => t.StartsWith("HP Recovery Herb"));
    }

    private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    [Fact]
    public void AutoQuestTakesTheQuestAtItsNpcAndHandsItInThroughTheStandIn()
    {
        // This test starts its own server and proxy and stops them in the finally block.
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        var servers = Stubs.GameServer.Program.Start(gateway, agent);
        var proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        proxy.Start();
        try
        {
            new Session("alice", "ecila", "alice_1").Connect(proxy.Port);
            // Waits until the game is ready and at least one NPC has spawned, since the auto quest
            // starts at an NPC.
            Assert.True(InventoryTests.Within(5000, () => Game.Ready && SpawnManager.Any<SpawnedNpcNpc>(_ => true)));
            _view.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Auto quest").PerformClick();

            // Taken (the stand-in's quest update adds it), then handed in (its update completes it): the tab shows it without Refresh.
            Assert.True(InventoryTests.Within(8000, () => Game.Player.QuestLog.ActiveQuests.TryGetValue(1, out var quest) && quest.Status == QuestStatus.Completed));
            // The list updates from the quest events alone, without a refresh.
            Assert.True(InventoryTests.Within(2000, () => _view.QuestList.Items["1"]?.SubItems[3].Text == "Completed"));
        }
        finally
        {
            proxy.Stop();
            foreach (var server in servers)
                server.Stop();
        }
    }

    [Fact]
    public void CustomQuestsTrackReachesTheEngineAndTheTabsStopAndResetButtonsEndIt()
    {
        // The view's private engine is read so the tab's buttons can be checked against it.
        var engine = (QuestDeliveryEngine)typeof(vBot.Quest.Views.Main).GetField("_engine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_view);
        Button Named(string text) => _view.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == text);

        // As the Default botbase's CustomQuest command hands over its quest.
        EventManager.FireEvent("CustomQuestTab.Track", 1u, "NPC_CH_POTION", 1f, 2f, -1, 0u, true);
        // The tracked quest id 1 resolves to the tutorial's key in the entry read at [1].
        Assert.Equal("QNO_CH_TUTORIAL_01", engine.Commands[1].Key);
        Named("Stop").PerformClick();
        Assert.False(engine.IsListening);
        Named("Reset").PerformClick();
        Assert.Empty(engine.Commands);
    }

    [Fact]
    public void AvailableQuestsNeedTheLevelTheirPrerequisitesAndNotBeingDoneOrHidden()
    {
        var store = QuestStore.Instance;
        var none = new HashSet<uint>();
        // With nothing done, only the tutorial is open. Once quest 1 is completed, the second
        // tutorial is open instead.
        Assert.Equal(new[] { "QNO_CH_TUTORIAL_01" }, store.GetAvailableQuests(5, none, none).Select(q => q.Key));
        Assert.Equal(new[] { "QNO_CH_TUTORIAL_02" }, store.GetAvailableQuests(5, new HashSet<uint> { 1 }, none).Select(q => q.Key));
        // Level 0 is below the tutorial's level.
        Assert.Empty(store.GetAvailableQuests(0, none, none));
        // Quest 1 in the third set removes the only candidate.
        Assert.Empty(store.GetAvailableQuests(5, none, new HashSet<uint> { 1 }));
        // The store is shared, so the hidden flag is restored in finally.
        Tutorial.IsHidden = true;
        try
        {
            Assert.Empty(store.GetAvailableQuests(5, none, none));
        }
        finally
        {
            Tutorial.IsHidden = false;
        }
    }

    [Fact]
    public void RecordsAndObjectivesReadBackWhatTheyWrite()
    {
        var record = new QuestRecord { Id = 7, Name = "n", Category = "c", Summary = "s", X = 1.5f, Y = -2.25f, Level = 9, Experience = 300, IsRepeatable = false };
        // For example, Id 7 at X 1.5 and Y -2.25 with Level 9 comes back with the same values
        // after Serialize and Parse.
        var back = QuestRecord.Parse(record.Serialize());
        Assert.Equal((7u, "n", 1.5f, -2.25f, record.CompletedAt, 9, 300u, false), (back.Id, back.Name, back.X, back.Y, back.CompletedAt, back.Level, back.Experience, back.IsRepeatable));
        // Seven fields parse and Level becomes -1. Three fields are too few and give null.
        Assert.Equal(-1, QuestRecord.Parse("1|n|c|s|0|0|0").Level);
        Assert.Null(QuestRecord.Parse("1|n|c"));

        // Parsing accepts spaces around each "|".
        Assert.True(vBot.Quest.Engine.QuestObjective.TryParse(new vBot.Quest.Engine.QuestObjective(3, 4, 1.25f, 2f, 3f, 10).Serialize().Replace("|", " | "), out var objective));
        Assert.Equal((3u, (ushort)4, 1.25f, 10), (objective.Id, objective.Level, objective.X, objective.Radius));
        // Three fields are too few for an objective.
        Assert.False(vBot.Quest.Engine.QuestObjective.TryParse("1|2|3", out _));
    }
}
