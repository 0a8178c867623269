using vBot.Alchemy;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Attribute;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Bundle.Magic;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Statistics;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Objects;

using vBot.Tests.Network;
using vBot.Tests.Plugins;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Alchemy;

/// <summary>
/// The Alchemy runs (001) with a character in the world through the proxy and the game-server
/// stand-in, whose alchemy answers ([1, action, type, result, slot, ...], on the request's opcode
/// + 0x4000) show what each run asked of the server. The stand-in's alice_1 has a sword in slot 6,
/// HP herbs in slots 13 and 14 (the elixir), magic stones (Damage +1) in 41, attribute stones
/// (Durability +8) in 42.
/// </summary>
[Collection("Bot run loop")]
public class AlchemyRunTests : IDisposable
{
    private readonly System.Net.Sockets.TcpListener[] _servers;
    private readonly Proxy _proxy;
    private readonly List<string> _answers = new();
    private readonly Action<Packet> _onServerPacket;
    private static AlchemyViewModel AlchemyVm => global::vBot.Alchemy.Program.Vm;

    public AlchemyRunTests()
    {
        ReferenceManager.Load(SampleData.ClientPath);
        new AlchemyPlugin(); // handles the alchemy answers
        QueueProcessor.StepDelay = 0; // each step waits for the server's answer
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        var session = new Session("alice", "ecila", "alice_1");
        session.Connect(_proxy.Port);
        Assert.True(session.InWorld.Wait(10000));
        Assert.True(SpinWait.SpinUntil(() => Game.Player?.Inventory.GetItemAt(42) != null, 5000));
        _onServerPacket = p => { if (p.Opcode is > 0x4160 and < 0x4170) lock (_answers) _answers.Add(string.Join(",", p.GetBytes().Take(5))); };
        PacketEvents.Subscribe("ServerPacket", _onServerPacket);
    }

    public void Dispose()
    {
        PacketEvents.Unsubscribe("ServerPacket", _onServerPacket);
        AlchemyVm.StopProcessing();
        Ex.Stop();
        Ex.AutoSell = Ex.AutoMode = false;
        global::vBot.Alchemy.Components.AlchemyAutomation.ClearCache();
        CraftQueue.Instance.Reset();
        BotSession.Current.Reset(null);
        AlchemyManager.Stop();
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    private string Next()
    {
        Assert.True(SpinWait.SpinUntil(() => { lock (_answers) return _answers.Count > 0; }, 5000));
        lock (_answers)
        {
            var answer = _answers[0];
            _answers.RemoveAt(0);
            return answer;
        }
    }

    private static QueueItem Entry(BotState mode)
    {
        var entry = new QueueItem { Item = Game.Player.Inventory.GetItemAt(6), Mode = mode };
        entry.BuildPhases();
        return entry;
    }

    [Fact]
    public void Queue_run_enhances_the_item_with_its_elixir_up_to_the_target_plus()
    {
        AlchemyStatistics.Instance.Reset();
        // A step waits as in the program: with none the run can end inside the last answer's handler, before it is counted.
        QueueProcessor.StepDelay = 1;
        var view = (global::vBot.Alchemy.Views.Main)new AlchemyPlugin().View;
        using var window = view.FindForm();
        BotSession.Current.Enhance = new EnhanceOptions { Elixirs = { Game.Player.Inventory.GetItemAt(13) }, TargetPlus = 2 };
        var entry = Entry(BotState.Enhance);
        AlchemyVm.Queue.AddItemToQueue(entry);

        AlchemyVm.StartProcessing();

        // Fuse (2) of an elixir (3) succeeded (1) on slot 6, twice; then the entry is done.
        Assert.Equal("1,2,3,1,6", Next());
        Assert.Equal("1,2,3,1,6", Next());
        Assert.True(SpinWait.SpinUntil(() => !AlchemyVm.IsRunning, 5000));
        Assert.Equal((QueueStatus.Completed, (byte)2), (entry.Status, Game.Player.Inventory.GetItemAt(6).OptLevel));
        lock (_answers) Assert.Empty(_answers);
        // The statistics tab shows the run's attempts and successes.
        T Field<T>(string name) => (T)typeof(global::vBot.Alchemy.Views.Main).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view);
        Assert.True(UiPump.Until(() => (Field<Label>("bonusLabelA").Text, Field<Label>("bonusLabelB").Text) == ("2", "2")));
    }

    [Fact]
    public void Stone_steps_use_the_picked_magic_and_attribute_stones_until_the_targets_are_met()
    {
        var inventory = Game.Player.Inventory;
        BotSession.Current.MagicContext = new MagicContext { MagicStones = { [inventory.GetItemAt(41)] = Game.ReferenceManager.GetMagicOption(1) } };
        BotSession.Current.Candidate = new AlchemyCandidate { Required = { new() { AttributeGroup = ItemAttributeGroup.Durability, Item = inventory.GetItemAt(42) } } };
        // An entry of the multi-add window with magic options and attributes ticked: both phases.
        var entry = new QueueItem { Item = inventory.GetItemAt(6), Filter = new RecipeFilter { IsMaxRankSet = true, IsMinGradeSet = true } };
        entry.BuildPhases();
        AlchemyVm.Queue.AddItemToQueue(entry);

        AlchemyVm.StartProcessing();

        // Magic stones (4) raise Damage (option 1) to its maximum 5, then attribute stones (5) Durability to 31.
        foreach (var type in "444445555")
            Assert.Equal($"1,2,{type},1,6", Next());
        Assert.True(SpinWait.SpinUntil(() => !AlchemyVm.IsRunning, 5000));
        var sword = inventory.GetItemAt(6);
        Assert.Equal((QueueStatus.Completed, 1u, 5u, 31UL), (entry.Status, sword.MagicOptions.Single().Id, sword.MagicOptions.Single().Value, sword.AttributeMagicOption.Value));
        lock (_answers) Assert.Empty(_answers);
    }

    [Fact]
    public void Dismantle_run_sends_a_request_for_a_listed_item()
    {
        // Worn items are not dismantled: the sword goes to the bag first.
        Assert.True(Game.Player.Inventory.MoveItem(6, 20, 1));
        Assert.True(SpinWait.SpinUntil(() => Game.Player.Inventory.GetItemAt(20) != null, 5000));
        PlayerConfig.Load("alice_1"); // the run's settings are the character's
        Ex.AutoSell = Ex.AutoMode = true; // the run is on, for the listed slots only
        Ex.AddDismantleItem(new byte[] { 20 });
        Assert.Equal(2, Ex.CalculateDismantleBottles()); // and the transport ticket (slot 43), equipment by its type ids

        Ex.StartDismantle();

        // Dismantle (type 1) destroyed (2) the sword in slot 20, and the list lets the slot go.
        Assert.Equal("1,2,1,2,20", Next());
        Assert.True(SpinWait.SpinUntil(() => Game.Player.Inventory.GetItemAt(20) == null, 5000));
        Assert.Empty(Ex.GetDismantleItems());
    }
}
