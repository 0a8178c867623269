/*
 * Tests the inventory plugin's subscribers against a live session. Each test starts
 * Stubs.GameServer, a Proxy in front of it and a client session, then waits for the character's
 * bag before initializing InventoryPlugin and marking the bot as running. The server answers each
 * item move with the request it received, so the tests record the ItemMoveResponse payloads and
 * compare their raw bytes. FindSample and Within are shared helpers that DefaultTests also uses.
 */
using System.ComponentModel;
using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Inventory;
using vBot.Inventory.Subscriber;
using vBot.Inventory.Views;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>
/// The inventory subscribers (008) on their events, with a character in the world through the
/// proxy and the game-server stand-in; the stand-in answers each item move with its request, so
/// the answers show what was asked of the server.
/// </summary>
[Collection("Bot run loop")]
public class InventoryTests : IDisposable
{
    /// <summary>
    /// A per-test directory, so config files never leak between tests.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-inventory-" + Guid.NewGuid().ToString("N"));
    private readonly System.Net.Sockets.TcpListener[] _servers;
    private readonly Proxy _proxy;
    private readonly List<byte[]> _answers = new();
    private readonly Action<Packet> _onServerPacket;

    public InventoryTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        GlobalConfig.Load(Path.Combine(_dir, "settings.json"));
        ReferenceManager.Load(FindSample());
        PlayerConfig.Load("Inv");
        // Free ports for the gateway and agent servers; the proxy takes a third.
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        var session = new Session("alice", "ecila", "alice_2");
        session.Connect(_proxy.Port);
        // Up to 10 s to reach the world, then up to 5 s until slot 14 is filled, so the whole bag
        // has arrived before the plugin starts.
        Assert.True(session.InWorld.Wait(10000));
        Assert.True(Within(5000, () => Game.Ready && Game.Player?.Inventory.GetItemAt(14) != null));
        // Only item move answers are kept, as raw bytes.
        _onServerPacket = p => { if (p.Opcode == Opcodes.ItemMoveResponse) lock (_answers) _answers.Add(p.GetBytes()); };
        PacketEvents.Subscribe("ServerPacket", _onServerPacket);
        new InventoryPlugin().Initialize();
        Kernel.Bot.Running = true;
    }

    public void Dispose()
    {
        Kernel.Bot.Running = false;
        PacketEvents.Unsubscribe("ServerPacket", _onServerPacket);
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
        PlayerConfig.FlushAndSuspendSave();
        Game.SelectedEntity = null;
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    internal static string FindSample()
    {
        // Walks up from the output directory to the first folder holding data/SampleClient, and
        // throws if none is found.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    /// <summary>
    /// Polls every 20 ms until the deadline. It returns one final evaluation, so a condition that
    /// turns true at the last moment still counts.
    /// </summary>
    internal static bool Within(int ms, Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(20);
        return condition();
    }

    /// <summary>
    /// Item ids of the sword and the herb in the server's world.
    /// </summary>
    private const uint Sword = 3633, Herb = 5;

    private static CharacterInventory Bag => Game.Player.Inventory;

    /// <summary>The stand-in's answers to item moves: 1, 0, from, to, amount (done) or 2, 1 (refused).</summary>
    private byte[][] Answers(int count)
    {
        Assert.True(Within(3000, () => { lock (_answers) return _answers.Count >= count; }));
        lock (_answers) return _answers.ToArray();
    }

    // The stand-in's character carries a sword in slot 6 and HP herbs, 30 in slot 13 and 20 in 14.
    // The number table's stand-in makes RefObjItem.IsWeapon true for every item that is not
    // equipment, so the herbs serve as the configured weapons here.

    [Fact]
    public void MovingThePrimaryWeaponEquipsTheConfiguredSecondaryOne()
    {
        PlayerConfig.Set("vBot.Inventory.PrimaryWeaponSlot", 6);
        PlayerConfig.Set("vBot.Inventory.PrimaryWeaponId", Sword);
        PlayerConfig.Set("vBot.Inventory.SecondaryWeaponSlot", 13);
        PlayerConfig.Set("vBot.Inventory.SecondaryWeaponId", Herb);

        // Moving the primary weapon's slot 6 triggers the swap.
        EventManager.FireEvent("vBot.Inventory.ItemMove", (byte)6, 0u);

        // 1, 0, from 13, to 6, amount 30: the whole herb stack moves into the weapon slot.
        Assert.Equal(new byte[] { 1, 0, 13, 6, 30, 0 }, Answers(1)[0]);
        Assert.True(Within(2000, () => Bag.GetItemAt(6)?.ItemId == Herb && Bag.GetItemAt(13)?.ItemId == Sword));
    }

    [Fact]
    public void StartSellingMergesPartialStacksFirstAndSortsTheBagByTypeOnceIdle()
    {
        PlayerConfig.Set("vBot.Inventory.Sell.Enabled", true);
        PlayerConfig.Set("vBot.Inventory.StoreBuyback.Enabled", true);
        PlayerConfig.Set("vBot.Inventory.Sell.SkipEmptySlots", true);
        // Reloaded after the settings change, so auto-sort picks up the new values.
        InventoryAutoSort.LoadState();

        EventManager.FireEvent("vBot.Inventory.StartSelling");
        // The last partial stack goes onto the first.
        Assert.Equal(new byte[] { 1, 0, 14, 13, 20, 0 }, Answers(1)[0]);
        // 30 + 20 = 50 in slot 13, and the bag is no longer busy.
        Assert.True(Within(2000, () => Bag.GetItemAt(13)?.Amount == 50 && !Bag.IsBusy));

        // Moves the sword to slot 20, so the sort below has work to do.
        Bag.MoveItem(6, 20, 1);
        Assert.True(Within(2000, () => Bag.GetItemAt(20)?.ItemId == Sword));
        InventoryAutoSort.LoadState();
        EventManager.FireEvent("vBot.Inventory.StartBuyback");
        EventManager.FireEvent("vBot.Inventory.StartSelling");
        // Ascending by TypeID1-4 from slot 13 on: the sword (TypeID2 0) before the herbs (TypeID2 7).
        var moves = Answers(4);
        // Answer 0 is the merge and answer 1 the move to 20. Answer 2 brings the sword from 20 to
        // 13, and answer 3 brings the 50 herbs, now at 20, to 14.
        Assert.Equal(new byte[] { 1, 0, 20, 13, 1, 0 }, moves[2]);
        Assert.Equal(new byte[] { 1, 0, 20, 14, 50, 0 }, moves[3]);
        Assert.True(Within(2000, () => Bag.GetItemAt(13)?.ItemId == Sword && Bag.GetItemAt(14)?.Amount == 50));
    }

    [Fact]
    public void ResupplyBuysTheMissingStackFromTheSelectedNpcOnTheBotLoopsTickWhenOnTheArea()
    {
        SpawnedNpc merchant = null;
        // The merchant with id 2000 must have spawned within 3 s.
        Assert.True(Within(3000, () => SpawnManager.TryGetEntity<SpawnedNpc>(e => e.Id == 2000, out merchant)));
        Game.SelectedEntity = merchant;
        var here = Game.Player.Position;
        // The area is set to the player's current position, so the bot counts as being on it.
        PlayerConfig.Set("vBot.Area.Region", here.Region.Id);
        PlayerConfig.Set("vBot.Area.X", here.XOffset);
        PlayerConfig.Set("vBot.Area.Y", here.YOffset);
        PlayerConfig.Set("vBot.Area.Z", here.ZOffset);
        PlayerConfig.SetArray("vBot.Inventory.ResupplyItems", new[] { "ITEM_ETC_HP_POTION_01" });

        // Cleared first because the constructor left Running set.
        Kernel.Bot.Running = false;
        Kernel.Bot.SetBotbase(new DefaultTests.BotLoopBotbase());
        Kernel.Bot.Start();
        try
        {
            // The store opens, then the first herb stack (30 of 50) gets 20 more: the stand-in sells them (type 8).
            Assert.Equal(new byte[] { 1, 8 }, Answers(1)[0].Take(2));
            // The bag held 30 + 20 = 50 herbs; 20 more makes 70.
            Assert.True(Within(3000, () => Bag.GetItems(i => i.ItemId == Herb).Sum(i => i.Amount) >= 70));
        }
        finally
        {
            Kernel.Bot.Stop();
        }
    }

    [Fact]
    public void TheInventoryTabShowsTheSelectedItemsDetailsInAPropertyGrid()
    {
        var view = new InventoryPlugin().View;
        var list = view.Controls.OfType<ListBox>().Single();
        // Raises the view's only button's click before an item is selected.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view.Controls.OfType<Button>().Single(), new object[] { EventArgs.Empty });
        list.SelectedItem = Bag.GetItemAt(14);

        // The grid shows an ItemDetails for the selected item, and its properties are read through
        // TypeDescriptor, the same way the grid reads them.
        var details = Assert.IsType<ItemDetails>(view.Controls.OfType<PropertyGrid>().Single().SelectedObject);
        var fields = TypeDescriptor.GetProperties(details);
        Assert.Equal("ITEM_ETC_HP_POTION_01", fields["CodeName"].GetValue(details));
        Assert.Equal(50, fields["MaxStack"].GetValue(details));
        Assert.Equal((byte)0, fields["UpgradeLevel"].GetValue(details));
        Assert.Equal(false, fields["IsRentalItem"].GetValue(details));
    }
}
