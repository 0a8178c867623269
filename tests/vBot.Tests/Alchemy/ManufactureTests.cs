/*
 * Runs the Alchemy plug-in's manufacture queue end to end over real loopback sockets. Each test
 * starts the Stubs.GameServer listeners on free ports, puts a Proxy in front of their gateway and
 * logs a Stubs.GameClient session in through it. It then waits until the game is ready and the
 * tablet sits in slot 44. Server packets are watched through PacketEvents to count refused
 * manufacture requests. The queue is driven either through the manufacture page's controls, using
 * reflection and a timer that fills the dialog, or through AlchemyManufacturer's static methods.
 */
using System.Reflection;
using vBot.Alchemy;
using vBot.Alchemy.Components;
using vBot.Alchemy.Views;
using vBot.Alchemy.Views.Dialogs;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Network;
using vBot.Tests.Network;
using vBot.Tests.Plugins;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Alchemy;

/// <summary>
/// The Alchemy window's manufacture page with alice_1 in the world through the proxy and the
/// game-server stand-in, whose five tablets (slot 44, the sample's recipe: a herb makes a sword)
/// it knows of; the client is not told when the stand-in uses them up.
/// </summary>
[Collection("Bot run loop")]
public class ManufactureTests : IDisposable
{
    private readonly System.Net.Sockets.TcpListener[] _servers;
    private readonly Proxy _proxy;
    private readonly AlchemyPlugin _plugin = new();
    private readonly Action<Packet> _onServerPacket;
    private int _refusals;

    public ManufactureTests()
    {
        ReferenceManager.Load(SampleData.ClientPath);
        // Three fresh free ports per test: the gateway and agent ports for the game server, and
        // later the proxy's own listening port.
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        // The password given is the user name reversed, the only password the GameServer's gateway
        // accepts; the session object is not kept.
        new Session("alice", "ecila", "alice_1").Connect(_proxy.Port);
        // Setup fails unless, within 10 seconds, Game.Ready is set and slot 44 holds an item; the
        // null-conditional covers the moments before Game.Player exists.
        Assert.True(SpinWait.SpinUntil(() => Game.Ready && Game.Player?.Inventory.GetItemAt(44) != null, 10000));
        // Manufacture answers (361 + 0x4000) that refuse the request: [2, error].
        _onServerPacket = p => { if (p.Opcode == 0x4169 && p.GetBytes()[0] == 2) Interlocked.Increment(ref _refusals); };
        // Subscribed before any queue work so that every refusal is counted; xUnit builds a new
        // instance for each test, so the counter starts at zero each time.
        PacketEvents.Subscribe("ServerPacket", _onServerPacket);
        // The manufacture queue is static, so entries left by another test are cleared first.
        AlchemyManufacturer.ClearQueue();
    }

    public void Dispose()
    {
        // Unsubscribed first, so packets that arrive during shutdown no longer reach this
        // instance's counter.
        PacketEvents.Unsubscribe("ServerPacket", _onServerPacket);
        AlchemyManufacturer.StopProcessing();
        AlchemyManufacturer.ClearQueue();
        _plugin.View.FindForm()?.Dispose();
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    private static T Of<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    [Fact]
    public void Added_tablets_are_made_until_done_and_three_refusals_in_a_row_fail_the_entry()
    {
        _plugin.Initialize();
        var main = (Main)_plugin.View;
        Of<TabControl>(main, "mainTabControl").SelectedTab = Of<TabPage>(main, "manufactureTab");
        var page = Of<ManufactureView>(main, "manufactureView");
        Of<CheckBox>(page, "chkPowerful").Checked = true;
        Of<NumericUpDown>(page, "nudSpeed").Value = 100;

        ManufactureQueueEntry Run(int amount)
        {
            // The user picks the tablet in the dialog, sets the amount and executes, then starts.
            var timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
            timer.Tick += (_, _) =>
            {
                if (Application.OpenForms.OfType<AddTabletDialog>().FirstOrDefault() is not { } dialog) return;
                timer.Dispose();
                Of<ListView>(dialog, "inventoryList").Items[0].Selected = true;
                Of<NumericUpDown>(dialog, "amountInput").Value = amount;
                Of<Button>(dialog, "executeButton").PerformClick();
            };
            Of<Button>(page, "btnAddTablet").PerformClick();
            // The last entry in the snapshot is the one just added; it must carry the tablet's
            // code name and the amount that was typed.
            var entry = AlchemyManufacturer.GetQueueSnapshot().Last();
            Assert.Equal(("ITEM_ETC_ARCHEMY_TABLET_01", amount), (entry.RecipeCodeName, entry.TotalQuantity));
            Of<Button>(page, "btnStartStop").PerformClick();
            // Waits up to 10 seconds for the manufacturer to go idle after Start is pressed.
            Assert.True(UiPump.Until(() => !AlchemyManufacturer.IsBusy, 10000));
            return entry;
        }

        var first = Run(2);
        // Two of the tablets are used up: both requests succeed, progress reaches 2 and a sword
        // made by the recipe sits in slot 16.
        Assert.Equal((ManufactureStatus.Completed, 2), (first.Status, first.Progress));
        Assert.Equal("ITEM_CH_SWORD_01_A", Game.Player.Inventory.GetItemAt(16).Record.CodeName);

        // Three tablets are left: the fourth request is refused three times, then the entry fails.
        var second = Run(4);
        // The refusal counter must stay at exactly 3, so no further request goes out after the
        // third refusal marks the entry as failed.
        Assert.Equal((ManufactureStatus.Failed, 3, 3), (second.Status, second.Progress, _refusals));
    }

    [Fact]
    public void An_entry_that_is_no_recipe_fails_and_the_next_entry_is_still_made()
    {
        _plugin.Initialize();
        // Entries are built directly, without the dialog; the herb's code name is an ordinary
        // item, not a recipe.
        var herb = new ManufactureQueueEntry { RecipeCodeName = "ITEM_ETC_HP_POTION_01", ItemName = "HP Herb", TotalQuantity = 1 };
        var tablet = new ManufactureQueueEntry { RecipeCodeName = "ITEM_ETC_ARCHEMY_TABLET_01", ItemName = "Smithing Tablet", TotalQuantity = 1 };
        AlchemyManufacturer.AddEntry(herb);
        AlchemyManufacturer.AddEntry(tablet);

        // The herb entry is queued ahead of the tablet, so the tablet is made only if the failure
        // before it does not stop the queue.
        AlchemyManufacturer.StartProcessing();

        Assert.True(SpinWait.SpinUntil(() => !AlchemyManufacturer.IsBusy, 10000));
        Assert.Equal((ManufactureStatus.Failed, ManufactureStatus.Completed, 1), (herb.Status, tablet.Status, tablet.Progress));
    }
}
