/*
 * Runs the Map plug-in's shop and storage dialogs and its route walking against a local game
 * server reached through a proxy. The constructor starts the server and proxy on free ports, and
 * Dispose stops them. Each test calls Enter to log alice_2 in and wait for the world and an NPC
 * spawn, then drives a dialog through its buttons. Click and Press wait until a button is enabled
 * again before using it. Results are checked by polling the player's inventory, storage and gold
 * until the server's replies have updated them.
 */
using System.Net.Sockets;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Map;
using vBot.Map.Views;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Map plug-in in the stand-in's world through the proxy: the shop and storage dialogs at its potion merchant, a walked route.</summary>
[Collection("Bot run loop")]
public class MapShopTests : IDisposable
{
    readonly TcpListener[] _servers;
    readonly Proxy _proxy;
    public MapShopTests()
    {
        ReferenceManager.Load(SampleData.ClientPath);
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        // Assigned to Kernel.Proxy as well as to the field, so code that reads the kernel's proxy
        // uses this one.
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
    }

    public void Dispose()
    {
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    /// <summary>alice_2 in the world (2000 gold, herbs 30 in slot 13 and 20 in 14); the merchant.</summary>
    SpawnedNpcNpc Enter()
    {
        var session = new Session("alice", "ecila", "alice_2");
        session.Connect(_proxy.Port);
        // Refusal is passed as the failure message, so a rejected login shows its reason.
        Assert.True(UiPump.Until(() => session.InWorld.IsSet, 10000), session.Refusal);
        SpawnedNpcNpc npc = null;
        // The predicate accepts any entity, so the first SpawnedNpcNpc found is taken as the
        // merchant, together with waiting for Game.Ready.
        Assert.True(UiPump.Until(() => Game.Ready && SpawnManager.TryGetEntity(_ => true, out npc)));
        return npc;
    }

    /// <summary>Once the dialog has finished its last request (its buttons are on again), selects the row of the slot (or the first) and clicks.</summary>
    static void Click(Form dialog, DataGridView grid, byte? slot, string text)
    {
        var button = dialog.Controls.OfType<Button>().Single(b => b.Text == text);
        Assert.True(UiPump.Until(() => button.Enabled));
        // Selection is cleared first so only one row is selected; with slot null the first row is
        // used, otherwise the row whose second cell holds that slot number.
        grid.ClearSelection();
        grid.Rows.Cast<DataGridViewRow>().First(r => slot == null || Convert.ToByte(r.Cells[1].Value) == slot).Selected = true;
        button.PerformClick();
    }

    [Fact]
    public void Shop_BuysAHerb_SellsAStack_AndSplitsAStackToSellPart()
    {
        var npc = Enter();
        var inventory = Game.Player.Inventory;
        using var dialog = new ShopDialog(npc);
        SynchronizationContext.SetSynchronizationContext(new ThisThread());
        dialog.Show();
        var grids = dialog.Controls.OfType<DataGridView>().ToArray();
        // The second numeric box is the sell amount; the first, set below, is the buy amount.
        var sellAmount = dialog.Controls.OfType<NumericUpDown>().ElementAt(1);

        // 51 herbs (MaxStack 50): 20 and 30 top up the stacks of 30 and 20, 1 goes onto a free slot.
        dialog.Controls.OfType<NumericUpDown>().First().Value = 51;
        Click(dialog, grids[0], null, "Buy");
        // Gold falls from 2000 to 1796, which is 204 for 51 herbs.
        Assert.True(UiPump.Until(() => inventory.GetItemBySlot(14)?.Amount == 50 && inventory.GetItemBySlot(15)?.Amount == 1 && Game.Player.Gold == 1796));
        // Slot 13 held 30 and got 20, so it is full as well.
        Assert.Equal(50, inventory.GetItemBySlot(13).Amount);

        sellAmount.Value = 50;
        Click(dialog, grids[1], 13, "Sell");
        // Selling the whole 50-stack in slot 13 brings 100 gold (1796 to 1896) and empties the
        // slot.
        Assert.True(UiPump.Until(() => inventory.GetItemBySlot(13) == null && Game.Player.Gold == 1896));

        sellAmount.Value = 5;
        // Selling only 5 of slot 14's 50 splits the stack: 10 gold comes in, 45 stay in slot 14,
        // and slot 13 stays empty.
        Click(dialog, grids[1], 14, "Sell");
        Assert.True(UiPump.Until(() => Game.Player.Gold == 1906));
        Assert.Equal(45, inventory.GetItemBySlot(14).Amount);
        Assert.Null(inventory.GetItemBySlot(13));
    }

    static void Press(Form dialog, string text)
    {
        var button = dialog.Controls.OfType<Button>().Single(b => b.Text == text);
        Assert.True(UiPump.Until(() => button.Enabled));
        button.PerformClick();
    }

    [Fact]
    public void Storage_WalksToTheNpc_DepositsAndWithdrawsAnItemAndGold_AndCloses()
    {
        var npc = Enter();
        var player = Game.Player;
        var dialog = new StorageDialog(npc);
        SynchronizationContext.SetSynchronizationContext(new ThisThread());
        dialog.Show();
        // Opening storage walks to the NPC first, so this waits up to 20 s and reports the
        // dialog's last label on failure; the next line checks the player ended up within 5 units.
        Assert.True(UiPump.Until(() => dialog.Controls.OfType<Label>().Any(l => l.Text == "Storage opened"), 20000), dialog.Controls.OfType<Label>().Last().Text);
        Assert.InRange(player.Position.DistanceTo(npc.Position), 0, 5);
        var grids = dialog.Controls.OfType<DataGridView>().ToArray();

        // ">>" moves the inventory row in slot 13 (30 herbs) into storage slot 0, and "<<" on
        // storage slot 0 brings it back to slot 13.
        Click(dialog, grids[0], 13, ">>");
        Assert.True(UiPump.Until(() => player.Storage.GetItemBySlot(0)?.Amount == 30 && player.Inventory.GetItemBySlot(13) == null));
        Click(dialog, grids[1], 0, "<<");
        Assert.True(UiPump.Until(() => player.Inventory.GetItemBySlot(13)?.Amount == 30 && player.Storage.Count == 0));

        var gold = dialog.Controls.OfType<NumericUpDown>().Single();
        gold.Value = 500;
        Press(dialog, "Deposit");
        // Deposit: 2000 - 500 = 1500 carried and 500 stored; withdrawing 200 then gives 1700 and
        // 300.
        Assert.True(UiPump.Until(() => player.Gold == 1500 && player.Storage.Gold == 500));
        gold.Value = 200;
        Press(dialog, "Withdraw");
        Assert.True(UiPump.Until(() => player.Gold == 1700 && player.Storage.Gold == 300));

        // Closing the dialog ends the storage session: the player's Storage is cleared and the
        // game no longer counts as interacting.
        dialog.Close();
        Assert.Null(player.Storage);
        Assert.False(Game.IsInteracting);
    }

    /// <summary>A route planned in the minimap on the sample graph (to its island in 25001, past the gate) is walked through the gate.</summary>
    [Fact]
    public void Minimap_PlansARoute_AndWalkingItMovesThePlayer()
    {
        Enter();
        var to = new Position(new vBot.Core.Objects.Region(25001), 340, 100, 0);
        using var view = (Main)new MapPlugin().View;
        // PlanRoute takes "region x y" text, and a single travel leg means the planned route
        // passes through the gate.
        Assert.Equal(1, view.PlanRoute("25001 340 100").Path.TravelCount);
        view.WalkRoute();
        // Passes once the player is within 2 units of (340, 100) in 25001, waiting up to 10 s.
        Assert.True(UiPump.Until(() => Game.Player.Position.DistanceTo(to) < 2, 10000));
    }
}
