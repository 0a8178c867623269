using System.Net.Sockets;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Network;
using vBot.Core.Objects.Spawn;
using vBot.Stall.Services;
using vBot.Tests.Network;
using vBot.Trade.Components;
using vBot.Trade.Components.Scripting;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The trade settings (027) and the stall (024) against the stand-in game server.</summary>
[Collection("Bot run loop")]
public class TradeStallTests
{
    [Fact]
    public void TradeRouteStoredItemsAndTransportAreSavedPerCharacterAndReadBack()
    {
        var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        Kernel.BasePath = dir;
        try
        {
            PlayerConfig.Load("Trader");
            PlayerSettings.Waypoints = new() { new Waypoint { Map = "town", Destination = "gate" }, new Waypoint { Map = "road", Destination = "market", Label = "sell" } };
            PlayerSettings.StoredItems = new() { new StoredItem { Name = "ITEM_TRADE_A", IsActive = true, Quantity = 40 }, new StoredItem { Name = "ITEM_TRADE_B", Quantity = 5 } };
            PlayerSettings.SerialNumber = 77;
            PlayerConfig.FlushAndSuspendSave();

            PlayerConfig.Load("Other");
            Assert.Empty(PlayerSettings.Waypoints);
            PlayerConfig.Load("Trader");
            Assert.Equal(new[] { "town|gate|", "road|market|sell" }, PlayerSettings.Waypoints.Select(w => $"{w.Map}|{w.Destination}|{w.Label}"));
            Assert.Equal(new[] { "ITEM_TRADE_A:True:40", "ITEM_TRADE_B:False:5" }, PlayerSettings.StoredItems.Select(i => $"{i.Name}:{i.IsActive}:{i.Quantity}"));
            Assert.Equal(77u, PlayerSettings.SerialNumber);
        }
        finally
        {
            Kernel.BasePath = AppContext.BaseDirectory;
        }
    }

    static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);

    static void Click(object owner, string handler) => owner.GetType().GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });

    /// <summary>alice_2 (2000 gold, herbs in slots 13 and 14) or another character in the stand-in's world through the proxy; stop it with Leave.</summary>
    static (Proxy, TcpListener[]) EnterWorld(string character = "alice_2")
    {
        ReferenceManager.Load(SampleData.ClientPath);
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        TcpListener[] servers = Stubs.GameServer.Program.Start(gateway, agent);
        var proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        proxy.Start();
        StallService.Initialize();
        var session = new Session("alice", "ecila", character);
        session.Connect(proxy.Port);
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        Assert.True(UiPump.Until(() => Game.Player?.Inventory.GetItemBySlot(14) != null && SpawnManager.Any<SpawnedNpc>(n => n.CodeName == Vendor)));
        PlayerConfig.Load(character); // as the main window does on the character's load
        return (proxy, servers);
    }

    static void Leave((Proxy Proxy, TcpListener[] Servers) world)
    {
        world.Proxy.Stop();
        foreach (var server in world.Servers)
            server.Stop();
    }

    const string Vendor = "NPC_CH_POTION", Herbs = "PACKAGE_ITEM_ETC_HP_POTION_01";

    [Fact]
    public void TradeRunSummonsTheTransportBuysInStackSizedBatchesUntilGoldRunsOutWalksTheRouteAndSells()
    {
        var world = EnterWorld("alice_1"); // 1000 gold and the transport ticket
        try
        {
            var start = Game.Player.Position;
            PlayerSettings.Waypoints = new() { new Waypoint { Map = "town", Destination = $"{start.X + 20} {start.Y}" }, new Waypoint { Map = "town", Destination = $"{start.X} {start.Y}" } };
            Assert.False(new TradeRunCommand().Execute(new[] { "nobody", Vendor }));
            Assert.NotNull(Game.Player.JobTransport);

            // Herbs (MaxStack 50, 4 gold each) until the gold is gone, there and back, sold at half the price.
            Assert.True(new TradeRunCommand().Execute(new[] { Vendor, Vendor }));
            Assert.True(UiPump.Until(() => Game.Player.Gold == 500 && !Game.Player.JobTransport.Inventory.Any()));
            Assert.True(Game.Player.Position.DistanceTo(start) < 2);

            // 120 herbs: requests of 50, 50 and 20.
            Assert.True(ShopTradeScripts.BuyFromNpc(Vendor));
            var bought = ShopTradeScripts.PurchaseItems(120, Herbs);
            Assert.Equal(120, bought.Count);
            Assert.True(UiPump.Until(() => Game.Player.Gold == 20 && Game.Player.JobTransport.Inventory.Count == 3));
            Assert.Equal("Successfully bought items.", ShopTradeScripts.BuildResultMessage(bought));
            // 120 owned, 125 wanted: one request of 5 (the 20 gold left pays exactly 5), not a stack of 50.
            var topUp = ShopTradeScripts.PurchaseItems(125, Herbs);
            Assert.Equal((5, false), (topUp.Count, topUp.IsFull));
            Assert.True(UiPump.Until(() => Game.Player.Gold == 0));

            // With the talk closed every request is refused: it gives up after 8 of them.
            Game.EndTalk(Bot.Dialog.Npc.UniqueId);
            Assert.True(UiPump.Until(() => !Bot.Dialog.GetState(Game.Player).IsActive));
            var refused = ShopTradeScripts.PurchaseItems(200, Herbs);
            Assert.Equal((true, 0, false), (refused.IsEquipped, refused.Count, refused.IsFull));
        }
        finally
        {
            PlayerSettings.Waypoints = new();
            Leave(world);
        }
    }

    [Fact]
    public void StallIsCreatedFilledOpenedSoldFromAndDestroyed()
    {
        var world = EnterWorld();
        var views = vBot.Core.Event.EventManager.BeginOwnerScope("stall views");
        try
        {

            Assert.False(StallService.TryCreateStall(""));
            // Through the panel: the title is kept in the character's settings, Create makes the stall.
            var panel = (Stall.Views.Main)new Stall.StallPlugin().View;
            panel.CreateControl();
            Field<TextBox>(panel, "txtbox_title").Text = "Herbs";
            using (vBot.Core.Event.EventManager.BeginOwnerScope("second view"))
                Assert.Equal("Herbs", Field<TextBox>(new Stall.Views.Main(), "txtbox_title").Text);
            // Only the plug-in's view may answer the character's load below, as in the program.
            vBot.Core.Event.EventManager.UnsubscribeByOwner("second view");
            Click(panel, "CreateStall_Click");
            Assert.True(UiPump.Until(StallService.IsStallCreated));
            // The add dialog takes the picked stack's amount; the panel lists the item with its icon.
            using (var dialog = new Stall.Views.AddItemDialog(new List<byte>()))
            {
                var list = Field<ListBox>(dialog, "list_items");
                list.SelectedItem = list.Items.Cast<object>().Single(e => e.ToString().StartsWith("[13]"));
                Assert.Equal(30m, Field<NumericUpDown>(dialog, "num_quantity").Value);
            }
            Assert.True(StallService.TryAddItem(13, StallService.GetFreeSlot(), 30, 100));
            var rows = Field<ListView>(panel, "listView_items");
            Assert.True(UiPump.Until(() => rows.Items.Count == 1));
            Assert.NotEqual(0, ((Bitmap)Field<ImageList>(panel, "_imgList").Images[rows.Items[0].ImageKey]).GetPixel(8, 8).A);
            Assert.False(StallService.TryAddItem(14, 0, 20, 100));
            Assert.True(StallService.TryAddItem(14, StallService.GetFreeSlot(), 20, 100));
            Assert.True(StallService.TryUpdatePrice(0, 150, 0));
            Assert.True(StallService.TryRemoveItem(1));

            // A queued item goes up in the next free slot.
            var queued = new vBot.Core.Objects.StallItem(Game.Player.Inventory.GetItemBySlot(14), 0, 90, 20);
            StallService.AddSoldItem(queued);
            StallService.RefreshItems();
            Assert.Empty(StallService.SoldItems);
            Assert.Equal(new byte[] { 0, 1 }, StallService.Items.Select(i => i.StallSlot).OrderBy(s => s));

            Assert.True(StallService.TrySetStallOpen(true));
            Assert.True(StallService.IsStallOpen());
            Assert.True(UiPump.Until(() => StallService.SoldCount == 1));
            Assert.Equal(4500UL, StallService.SoldTotal);
            Assert.True(UiPump.Until(() => Field<Label>(panel, "lbl_count").Text == $"Stall Volume: {4500:N0}"));
            Assert.Equal(90UL, StallService.Items.Single().Price);

            Assert.True(StallService.TrySetStallOpen(false));
            Click(panel, "btn_destroyStall_Click");
            Assert.True(UiPump.Until(() => !StallService.IsStallCreated()));
            Assert.Empty(StallService.Items);

            // Kept on: the stall is made and opened again when the character enters the world.
            Field<CheckBox>(panel, "cb_addOneDecimal").Checked = true;
            // Mono's WinForms context posts through one control of the thread that made the first one (in a
            // full run an earlier test's, which does not pump here): the panel's awaits go on without it.
            SynchronizationContext.SetSynchronizationContext(null);
            vBot.Core.Event.EventManager.FireEvent("OnEnterGame");
            Assert.True(UiPump.Until(StallService.IsStallOpen));
            Field<CheckBox>(panel, "cb_addOneDecimal").Checked = false;
        }
        finally
        {
            // The views answer a character's load on this thread (Invoke): none may outlive the test.
            views.Dispose();
            vBot.Core.Event.EventManager.UnsubscribeByOwner("stall views");
            Leave(world);
        }
    }
}
