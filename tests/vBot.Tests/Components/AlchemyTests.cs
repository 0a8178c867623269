/*
 * Exercises AlchemyManager's requests in two ways. The first test uses an inventory built in
 * memory, where each request checks its slots and a dismantle session ends by itself. The second
 * runs against local gateway and agent servers through the proxy, captures each request's answer
 * packet from the server stream and compares it as comma-joined bytes. Both tests share
 * Game.Player and Kernel.Proxy, which is why they sit in the "Bot run loop" collection.
 */
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Objects;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class AlchemyTests
{
    [Fact]
    public void Requests_CheckTheirSlots_AndADismantleSessionTimesOut()
    {
        // Only slots 13 and 14 hold items; slots 15 and 20 stay empty so that the refusal cases
        // below can use them.
        Game.Player = new Player();
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 13, ItemId = 5 });
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 14, ItemId = 6 });

        Assert.True(AlchemyManager.TryFuseElixir(13, 14));
        // A powder slot that was asked for but is empty fails the whole fuse.
        Assert.False(AlchemyManager.TryFuseElixir(13, 14, 15));
        Assert.False(AlchemyManager.TryFuseMagicStone(13, 14, stoneId: 7));
        // An empty slot list is refused, and so is a list that names the empty slot 20.
        Assert.False(AlchemyManager.TryManufacture(new byte[0]));
        Assert.False(AlchemyManager.TryManufacture(new byte[] { 13, 20 }));

        // The stuck-session timeout (a hidden number, here its id) closes the session again.
        Assert.True(AlchemyManager.TryDismantle(13));
        // Waits up to two seconds for the timeout to clear both IsFusing and the active item list.
        Assert.True(SpinWait.SpinUntil(() => !AlchemyManager.IsFusing && AlchemyManager.ActiveAlchemyItems.Count == 0, 2000));
        // Slot 15 holds nothing, so this dismantle is refused before any session opens.
        Assert.False(AlchemyManager.TryDismantle(15));
    }

    [Fact]
    public void Requests_GoThroughTheProxy_AndGiveTheServersAnswer()
    {
        // The gateway and the agent each need their own free port; the proxy gets a third.
        ushort gateway = Network.ProxyTests.FreePort(), agent = Network.ProxyTests.FreePort();
        var servers = Stubs.GameServer.Program.Start(gateway, agent);
        var proxy = Kernel.Proxy = new vBot.Core.Network.Proxy("127.0.0.1", gateway, Network.ProxyTests.FreePort());
        var answers = new List<string>();
        // Only server packets with opcodes strictly between 0x4160 and 0x4170 are kept, each
        // stored as the comma-joined bytes that ReadBytes returns; the list is locked because Next
        // reads it from the test thread.
        Action<vBot.Core.Network.Packet> onAnswer = p => { if (p.Opcode is > 0x4160 and < 0x4170) lock (answers) answers.Add(string.Join(",", p.ReadBytes())); };
        vBot.Core.Network.PacketEvents.Subscribe("ServerPacket", onAnswer);
        // Next waits up to five seconds for an answer and removes the oldest one, so the answers
        // are checked in the order they arrived.
        string Next() { Assert.True(SpinWait.SpinUntil(() => { lock (answers) return answers.Count > 0; }, 5000)); lock (answers) { var a = answers[0]; answers.RemoveAt(0); return a; } }
        try
        {
            proxy.Start();
            var session = new Stubs.GameClient.Program.Session("alice", "ecila", "alice_2");
            session.Connect(proxy.Port);
            Assert.True(session.InWorld.Wait(10000));
            // Requests start only once the inventory shows slot 6, the sword the answers refer to.
            Assert.True(SpinWait.SpinUntil(() => Game.Player?.Inventory.GetItemBySlot(6) != null, 5000));

            // The sword (slot 6, ref id 3633 = 49,14,0,0) goes +1 with an HP herb as the elixir; no attributes, no magic options follow.
            const string none = ",0,0,0,0,0,0,0,0,0";
            Assert.True(AlchemyManager.TryFuseElixir(6, 13));
            Assert.Equal("1,2,3,1,6,49,14,0,0,1" + none, Next());
            Assert.True(AlchemyManager.TryFuseAttributeStone(13, 14));
            Assert.Equal("2,2,0", Next());
            AlchemyManager.CancelPending();
            // Cancelling the pending request brings its own answer, which is checked before the
            // next request.
            Assert.Equal("1,1", Next());
            Assert.True(AlchemyManager.TryManufacture(new byte[] { 13, 14 }));
            Assert.Equal("1,2,2,1,15,49,14,0,0,0" + none, Next());
            Assert.True(AlchemyManager.TryDismantle(6));
            Assert.Equal("1,2,1,2,6,49,14,0,0,0" + none, Next());
        }
        finally
        {
            vBot.Core.Network.PacketEvents.Unsubscribe("ServerPacket", onAnswer);
            // Alchemy is stopped so that a session still open doesn't carry into the next test.
            AlchemyManager.Stop();
            proxy.Stop();
            foreach (var server in servers)
                server.Stop();
        }
    }
}
