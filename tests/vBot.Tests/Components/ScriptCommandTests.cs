/*
 * Tests the script commands, which are internal types created by name through reflection. Each
 * must refuse null arguments without staying busy, and some must run on good arguments. A proxy
 * test opens a shop from the stub game server, buys through one command, and runs a two-line
 * script through the main program's ScriptManager. A last test checks that ScriptPathPlanner
 * measures distance on the ground plane only.
 */
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Objects;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class ScriptCommandTests
{
    /// <summary>
    /// Commands are looked up by name in the assembly that defines IScriptCommand; the true
    /// argument lets Activator use a non-public constructor.
    /// </summary>
    static IScriptCommand Create(string typeName) =>
        (IScriptCommand)Activator.CreateInstance(typeof(IScriptCommand).Assembly.GetType("vBot.Core.Components.Scripting.Commands." + typeName), true);

    [Fact]
    public void Commands_RunOnGoodArguments_AndRefuseMissingOnes()
    {
        // With no player, every command given null arguments must return false and must not be
        // left busy.
        Game.Player = null;
        var names = new[] { "DelayCommand", "ChatCommand", "InventoryItemCommand", "BionicTalkCommand", "LocationCommand", "WaitUntilStoppedCommand", "PlayerInfoCommand" };
        foreach (var name in names)
        {
            var command = Create(name);
            Assert.False(command.Execute(null), name);
            Assert.False(command.IsBusy, name);
        }

        // A numeric delay of 20 runs; a delay that isn't a number is refused.
        Assert.True(Create("DelayCommand").Execute(new[] { "20" }));
        Assert.False(Create("DelayCommand").Execute(new[] { "soon" }));
        var say = Create("ChatCommand");
        // The script name of ChatCommand is Say.
        Assert.Equal("Say", say.Name);
        Assert.True(say.Execute(new[] { "hello", "there" }));
        // challenge needs the code name and an item position.
        Assert.False(Create("BionicTalkCommand").Execute(new[] { "NPC_CODE" }));
    }

    [Fact]
    public void BuyItem_BuysTheNamedGoodOfTheOpenShop_AndAScriptGoesOnAfterAChallenge_ThroughTheProxy()
    {
        vBot.Core.Client.ReferenceManager.Load(Plugins.SampleData.ClientPath);
        ushort gateway = Network.ProxyTests.FreePort(), agent = Network.ProxyTests.FreePort();
        var servers = Stubs.GameServer.Program.Start(gateway, agent);
        var proxy = Kernel.Proxy = new vBot.Core.Network.Proxy("127.0.0.1", gateway, Network.ProxyTests.FreePort());
        Action<string, object[]> onFired = null;
        try
        {
            proxy.Start();
            var session = new Stubs.GameClient.Program.Session("alice", "ecila", "alice_2");
            session.Connect(proxy.Port);
            Assert.True(session.InWorld.Wait(10000));
            vBot.Core.Objects.Spawn.SpawnedNpc npc = null;
            // Waits for the game to be ready and for any NPC to be in sight; the predicate accepts
            // the first entity.
            Assert.True(SpinWait.SpinUntil(() => Game.Ready && vBot.Core.Objects.Spawn.SpawnManager.TryGetEntity(_ => true, out npc), 5000));
            Assert.True(vBot.Core.Network.Handler.Agent.Shop.NPCShop.Open(npc));

            // The command's wait for the answer is a hidden number (65 ms with the stand-in table), so only the purchase is checked: it tops up the bag's first stack of 30.
            Create("PlayerInfoCommand").Execute(new[] { "ITEM_ETC_HP_POTION_01" });
            Assert.True(SpinWait.SpinUntil(() => Game.Player.Inventory.GetItemBySlot(13)?.Amount == 31, 2000));

            // The script player looks the NPC up among all bionics in sight, the player "Stranger" too.
            var said = false;
            // said turns true once a fired line ends with "after", which only the script's second
            // line writes.
            onFired = (_, args) => said |= args?.Length > 0 && args[0] is string line && line.EndsWith("after");
            vBot.Core.Event.EventManager.EventFired += onFired;
            // ScriptManager is found by name in the main program's assembly and its static Run is
            // given the lines; said is checked right afterwards, so Run has finished the script by
            // the time it returns.
            typeof(vBot.Views.Main).Assembly.GetType("vBot.ScriptManager")!.GetMethod("Run")!.Invoke(null, new object[] { new[] { "challenge NPC_CH_POTION 3", "Say after" } });
            Assert.True(said);
        }
        finally
        {
            // onFired is still null if setup failed early, and removing null from an event does
            // nothing.
            vBot.Core.Event.EventManager.EventFired -= onFired;
            proxy.Stop();
            foreach (var server in servers)
                server.Stop();
        }
    }

    [Fact]
    public void DistanceToSegment_MeasuresOnTheGroundPlane_NotThroughTheHeight()
    {
        var point = new Position(15f, 4f);
        point.SetZ(100f);
        // The point lies past the segment's end at (10,0) and 4 units off its line, so the nearest
        // point is (10,0) and the distance is sqrt(5²+4²) = sqrt(41) ≈ 6.403. Counting the height
        // of 100 would give far more; the check uses three decimals.
        Assert.Equal(Math.Sqrt(41), ScriptPathPlanner.DistanceToSegment(point, new Position(0f, 0f), new Position(10f, 0f)), 3);
    }
}
