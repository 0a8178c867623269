using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Spawn;
using vBot.Core.Plugins;
using vBot.Default;
using vBot.Default.Bundle.Loot;
using vBot.Default.Components;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>
/// The Default botbase (014) from the main window, its workers in the bot run loop and its script
/// commands, with a character in the game-server stand-in's world where packets are needed.
/// </summary>
[Collection("Bot run loop")]
public class DefaultTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-default-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> _lines = new();
    private readonly List<ushort> _answers = new();
    private readonly Action<string, object[]> _record;
    private readonly Action<Packet> _onServerPacket;
    private System.Net.Sockets.TcpListener[] _servers;
    private Proxy _proxy;

    public DefaultTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        GlobalConfig.Load(Path.Combine(_dir, "settings.json"));
        ReferenceManager.Load(InventoryTests.FindSample());
        PlayerConfig.Load("Default");
        _record = (name, args) => { lock (_lines) _lines.Add(name + " " + string.Join(" ", args ?? new object[0])); };
        EventManager.EventFired += _record;
        _onServerPacket = p => { lock (_answers) _answers.Add(p.Opcode); };
        PacketEvents.Subscribe("ServerPacket", _onServerPacket);
        LootController.Pending.Clear();
    }

    public void Dispose()
    {
        Kernel.Bot.Stop();
        EventManager.EventFired -= _record;
        PacketEvents.Unsubscribe("ServerPacket", _onServerPacket);
        _proxy?.Stop();
        foreach (var server in _servers ?? new System.Net.Sockets.TcpListener[0])
            server.Stop();
        PlayerConfig.FlushAndSuspendSave();
        Game.Player = null;
        Game.SelectedEntity = null;
        Game.Party.Clear();
        SpawnManager.Clear();
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    /// <summary>A character in the stand-in's world (an NPC 15 to the west, an HP herb on the ground).</summary>
    private void EnterWorld()
    {
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        new Session("alice", "ecila", "alice_2").Connect(_proxy.Port);
        Assert.True(InventoryTests.Within(5000, () => Game.Ready && SpawnManager.Any<SpawnedNpcNpc>(_ => true) && SpawnManager.Any<SpawnedItem>(_ => true)));
    }

    private bool Logged(string text, int ms = 3000) => InventoryTests.Within(ms, () => { lock (_lines) return _lines.Any(l => l.Contains(text)); });

    private bool Answered(ushort opcode) => InventoryTests.Within(3000, () => { lock (_answers) return _answers.Contains(opcode); });

    /// <summary>A packet from the game server, as the proxy hands it on.</summary>
    internal static void FromServer(ushort opcode, Action<Packet> body)
    {
        var packet = new Packet(opcode);
        body(packet);
        typeof(PacketManager).GetMethod("HandlePacket", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { new Packet(opcode, false, packet.GetBytes()), PacketDestination.Client });
    }

    [Fact]
    public void TheMainWindowStartsTheDefaultBotbaseWhichRunsTheTownStepInRegionZeroAndStops()
    {
        var botbase = new BotPlugin();
        PluginManager.Instance.Botbases[botbase.Name] = botbase;
        using var main = new vBot.Views.Main();
        Game.Player = new Player { Name = "me" };
        var start = (Button)typeof(vBot.Views.Main).GetField("PrimaryButton", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(main);
        try
        {
            // The Bot menu's choice sets the botbase on the bot ("vBot.BotName" is unset: "vBot.Default").
            typeof(vBot.Views.Main).GetMethod("OnPluginMenuClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(main, new object[] { new ToolStripMenuItem { Name = botbase.Name }, EventArgs.Empty });
            // The window is not shown, so the click is raised on the button itself.
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(start, new object[] { EventArgs.Empty });
            Assert.True(Logged("vBot.Script.Run " + Path.Combine(_dir, "Scripts", "townhelper.py")));
            Assert.Same(botbase, Kernel.Bot.Botbase);
            Assert.True(SpinWait.SpinUntil(() => !Kernel.Bot.Running, 2000));

            // Elsewhere the saved marker becomes the walker's path.
            Game.Player.Position = new Position(new vBot.Core.Objects.Region(0x6168), 10, 10, 0);
            PlayerConfig.Set("bot_marker_gmp", "camp.gmp");
            botbase.Start();
            Assert.Equal("camp.gmp", PlayerConfig.Get<string>("defaultWalkerPath"));
            // The tab is a split view, where the main window puts the character sidebar; its left
            // panel holds the whole sidebar (level, gauges and position bars).
            Assert.NotEmpty(botbase.View.Controls.Find("splitContainer", true));
            typeof(vBot.Views.Main).GetMethod("AttachCharacterSidebar", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(main, new object[] { botbase.View });
            var sidebar = botbase.View.Controls.Find("CharacterSidebarControl", true).Single();
            Assert.All(sidebar.Controls.Cast<Control>(), c => Assert.InRange(c.Right, 0, sidebar.Width));
        }
        finally
        {
            PluginManager.Instance.Botbases.Remove(botbase.Name);
        }
    }

    [Fact]
    public void TheRunningBotbaseReadsTheLootOptionsAndPicksUpTheItemOnTheGroundIntoTheBag()
    {
        EnterWorld();
        var looted = new vBot.Statistics.Stats.Calculators.Static.InventoryItemCounter();
        looted.Initialize();
        // Auto loot, gold and items (the keys are the hidden table's ids).
        PlayerConfig.Set("26919", true);
        PlayerConfig.Set("26794", true);
        PlayerConfig.Set("26749", true);
        // The herb is taken before the bot starts: the stand-in's pickup can take it off the ground at once.
        Assert.True(SpawnManager.TryGetEntity<SpawnedItem>(_ => true, out var herb));
        Assert.Equal(5u, herb.Id);
        Kernel.Bot.SetBotbase(new BotPlugin());
        Kernel.Bot.Start();

        Assert.True(InventoryTests.Within(3000, () => LootController.Pending.Count > 0));
        Assert.Equal(herb.UniqueId, LootController.Pending.Single());

        // The stand-in takes the three herbs off the ground onto the bag's stack of 30.
        Assert.True(InventoryTests.Within(3000, () => !SpawnManager.Any<SpawnedItem>(_ => true) && looted.GetValue() is 1));
        Assert.Equal(33, Game.Player.Inventory.GetItemBySlot(13).Amount);
        Assert.True(Logged("OnPickupItem"));
    }

    [Fact]
    public void ScriptCommandsRunOnGoodArguments()
    {
        EnterWorld();
        var at = Game.Player.Position;
        string X = at.X.ToString(System.Globalization.CultureInfo.InvariantCulture), Y = at.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);

        Assert.True(new EchoCommand().Execute(new[] { "hello", "there" }));
        Assert.True(Logged("hello there"));
        Assert.True(new StatusReportCommand().Execute());
        Assert.True(Logged("alice_2 Lv"));
        Assert.True(new SendPacketCommand().Execute(new[] { "7" }));

        Assert.True(new FindItemCommand().Execute(new[] { "recovery herb" }));
        Assert.True(Answered(0xB04C));
        Assert.True(Logged("HP Recovery Herb"));

        Game.Party.Members.Add(new PartyMember { Name = "Stranger" });
        Assert.True(new LeavePartyCommand().Execute());
        Assert.True(Answered(0xB061));

        Assert.True(new MoveToNpcCommand().Execute(new[] { "NPC_CH_POTION", X, Y }));

        // Npc talk sends option 12 + n to the selected NPC on 67 and waits 16 ms for the server's echo
        // [1, 12 + n] on 68 (opcodes and numbers are the number table's ids).
        SpawnManager.TryGetEntity<SpawnedNpcNpc>(_ => true, out var npc);
        Game.SelectedEntity = npc;
        Assert.True(new NpcTalkCommand().Execute(new[] { "1" }));
        Assert.True(Logged($"OnTalkNpc {npc.UniqueId} 13"));

        // The radius is a decimal number.
        Assert.True(new PositionCommand().Execute(new[] { X, Y, "10" }));
        Assert.Equal(10, PlayerConfig.Get<int>(Configurables.Resurrect.Radius, 0));
        Assert.Equal(at.X, PlayerConfig.Get<float>(Configurables.Resurrect.X, 0f), 1);
    }

    [Fact]
    public void CustomQuestTalksToTheNpcAndPicksTheQuestFromItsMenu()
    {
        EnterWorld();
        var at = Game.Player.Position;
        var run = Task.Run(() => new CustomQuestCommand().Execute(new[] { "NPC_CH_POTION", at.X.ToString(System.Globalization.CultureInfo.InvariantCulture), at.Y.ToString(System.Globalization.CultureInfo.InvariantCulture), "QNO_CH_TUTORIAL_01" }));

        // The talk (0x7046 [npc, 2]) is answered; the menu comes as 0x30D4 [4, title, count, entries].
        Assert.True(Answered(0xB046));
        FromServer(0x30D4, p => { p.WriteByte(4); p.WriteString(""); p.WriteByte(2); p.WriteString("<b>Herbs</b>"); p.WriteString("<color=1>QNO_CH_TUTORIAL_01</color>"); });
        Thread.Sleep(300);
        FromServer(0x30D4, p => p.WriteByte(1));
        Game.Player.QuestLog.ActiveQuests[1] = new ActiveQuest { Id = 1 };

        Assert.True(run.Wait(10000) && run.Result);
        Assert.True(Logged("CustomQuestTab.Track 1 NPC_CH_POTION"));
    }

    [Fact]
    public void GoUsesTheWornRuneForTheOptionalTeleportOfTheRowAndWaitsUntilTheCharacterIsThere()
    {
        // The rune's equipment slot is the number table's id (10).
        Game.Player = new Player { Name = "me", UniqueId = 7, Position = new Position(new vBot.Core.Objects.Region(0x6168), 10, 10, 0) };
        Game.Player.Inventory.Add(new InventoryItem { Slot = 10, ItemId = 5, Amount = 1 });
        var go = Task.Run(() => new BuffScriptCommand().Execute(new[] { "2" }));
        Thread.Sleep(300);
        FromServer(0xB021, p => { p.WriteUInt(7); p.WriteByte(0); p.WriteUShort(0x6169); p.WriteSingle(50); p.WriteSingle(50); p.WriteSingle(0); });
        Assert.True(go.Wait(5000) && go.Result);
        Assert.True(Logged("Arrived at SN_OPT_TELEPORT_DONWHANG"));
    }

    [Fact]
    public void RunTaskPlaysTheScriptWhichSetsAndLogsAVariableUntilForcestopAndStopBotStopsTheBot()
    {
        var botbase = new BotPlugin();
        PluginManager.Instance.Botbases[botbase.Name] = botbase;
        var registry = typeof(vBot.Views.Main).Assembly.GetType("vBot.ScriptCommandRegistry")!;
        registry.GetField("commands", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        var running = typeof(vBot.Views.Main).Assembly.GetType("vBot.ScriptManager")!.GetProperty("Running")!;
        running.GetValue(null);
        var task = Path.Combine(_dir, "task.txt");
        File.WriteAllLines(task, new[] { "Var greeting hi there", new LogValueCommand().Name + " greeting", "forcestop", "Var after stop" });
        try
        {
            Assert.True(new RunTaskCommand().Execute(new[] { task }));
            Assert.True(Logged("hi there"));
            Assert.True(SpinWait.SpinUntil(() => !(bool)running.GetValue(null), 2000));
            Assert.False(ScriptVariables.TryGetValue("after", null, out _));

            Game.Ready = true;
            Kernel.Bot.SetBotbase(new BotLoopBotbase());
            Kernel.Bot.Start();
            Assert.True(SpinWait.SpinUntil(() => Kernel.Bot.Running, 2000));
            Assert.True(new StopBotCommand().Execute());
            Assert.False(Kernel.Bot.Running);
        }
        finally
        {
            Game.Ready = false;
            PluginManager.Instance.Botbases.Remove(botbase.Name);
            registry.GetField("commands", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        }
    }

    internal class BotLoopBotbase : IBotbase
    {
        public string Name => "loop";
        public string DisplayName => Name;
        public string TabText => Name;
        public Control View => null;
        public void Start() { }
        public void Stop() { }
        public void Register() { }
        public void Translate() { }
        public void Worker() { }
        public void Update() { }
        public void Dispose() { }
    }

    [Fact]
    public void WrongArgumentsAreRefused()
    {
        Assert.False(new FindItemCommand().Execute());
        Assert.False(new MoveToNpcCommand().Execute(new[] { "NPC_CH_POTION" }));
        Assert.False(new NpcTalkCommand().Execute());
        Assert.False(new PositionCommand().Execute(new[] { "1", "2" }));
        Assert.False(new SendPacketCommand().Execute(new[] { "256" }));
        Assert.False(new CustomQuestCommand().Execute(new[] { "NPC_CH_POTION", "1" }));
        Assert.False(new RunTaskCommand().Execute(new[] { "missing.txt" }));
        Assert.False(new LogValueCommand().Execute(new[] { "unset" }));
        Assert.False(new BuffScriptCommand().Execute());
        Assert.False(new BuffScriptCommand().Execute(new[] { "9" }));
    }

    [Fact]
    public void AMembersBuffRetryCountersAreClearedByItsNameAndNoOthers()
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        var buffer = new vBot.Default.Bundle.PartyBuffing.PartyBuffer();
        var type = buffer.GetType();
        var counts = (Dictionary<string, int>)type.GetField("attemptCounts", Private)!.GetValue(buffer);
        var ticks = (Dictionary<string, int>)type.GetField("lastAttemptTicks", Private)!.GetValue(buffer);
        foreach (var name in new[] { "Al", "Alice" })
        {
            var key = (string)type.GetMethod("MakeKey", Private)!.Invoke(null, new object[] { name, 5u });
            counts[key] = ticks[key] = 3;
        }
        type.GetMethod("ClearAttempts", Private)!.Invoke(buffer, new object[] { "Al" });
        Assert.StartsWith("Alice", Assert.Single(counts).Key);
        Assert.StartsWith("Alice", Assert.Single(ticks).Key);
    }

    [Fact]
    public void CommandArgumentsJoinTheWordsFromAnIndexAndReadNumbersWithEitherSeparator()
    {
        Assert.Equal("b c", CommandArguments.JoinArgumentsFrom(new[] { "a", "b", "c" }, 1));
        Assert.Equal("", CommandArguments.JoinArgumentsFrom(new[] { "a" }, 1));
        Assert.Equal("", CommandArguments.JoinArgumentsFrom(null));
        Assert.True(CommandArguments.TryParseSingle("1,5", out float value));
        Assert.Equal(1.5f, value);
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "task.txt"), CommandArguments.NormalizeName(" task.txt "));
    }
}
