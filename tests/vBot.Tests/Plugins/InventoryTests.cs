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
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        new Session("alice", "ecila", "alice_2").Connect(_proxy.Port);
        Assert.True(Within(5000, () => Game.Ready && Game.Player != null));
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
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    internal static bool Within(int ms, Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(20);
        return condition();
    }

    private const uint Sword = 3633, Potion = 5;

    private static void Put(byte slot, uint itemId, ushort amount) => Game.Player.Inventory.Add(new InventoryItem { Slot = slot, ItemId = itemId, Amount = amount });

    /// <summary>The answers' request bytes: the stand-in's 1, then the move as sent.</summary>
    private byte[][] Answers(int count)
    {
        Assert.True(Within(3000, () => { lock (_answers) return _answers.Count >= count; }));
        lock (_answers) return _answers.Select(a => a.Skip(1).ToArray()).ToArray();
    }

    [Fact]
    public void MovingThePrimaryWeaponEquipsTheConfiguredSecondaryOne()
    {
        Put(13, Sword, 1);
        Put(14, Sword, 1);
        PlayerConfig.Set("vBot.Inventory.PrimaryWeaponSlot", 13);
        PlayerConfig.Set("vBot.Inventory.PrimaryWeaponId", Sword);
        PlayerConfig.Set("vBot.Inventory.SecondaryWeaponSlot", 14);
        PlayerConfig.Set("vBot.Inventory.SecondaryWeaponId", Sword);

        EventManager.FireEvent("vBot.Inventory.ItemMove", (byte)13, 0u);

        Assert.Equal(new byte[] { 0, 14, 6, 1, 0 }, Answers(1)[0]);
    }

    [Fact]
    public void StartSellingMergesPartialStacksFirstAndSortsTheBagByTypeOnceIdle()
    {
        PlayerConfig.Set("vBot.Inventory.Sell.Enabled", true);
        PlayerConfig.Set("vBot.Inventory.StoreBuyback.Enabled", true);
        PlayerConfig.Set("vBot.Inventory.Sell.SkipEmptySlots", true);
        InventoryAutoSort.LoadState();
        Put(13, Potion, 30);
        Put(14, Potion, 40);
        Put(16, Sword, 1);

        EventManager.FireEvent("vBot.Inventory.StartSelling");
        // The last partial stack goes onto the first; the sort waits while the move is unanswered.
        Assert.Equal(new byte[] { 0, 14, 13, 40, 0 }, Assert.Single(Answers(1)));

        Game.Player.Inventory.ApplyMove(14, 13, 40);
        Assert.Equal(50, Game.Player.Inventory.GetItemAt(13).Amount);
        EventManager.FireEvent("vBot.Inventory.StartBuyback");
        InventoryAutoSort.LoadState();
        EventManager.FireEvent("vBot.Inventory.StartSelling");
        // Ascending by TypeID1-4: the sword (TypeID2 0) before the potions (TypeID2 7), from slot 13 on.
        var moves = Answers(3);
        Assert.Equal(new byte[] { 0, 16, 13, 1, 0 }, moves[1]);
        Assert.Equal(new byte[] { 0, 16, 14, 50, 0 }, moves[2]);
    }

    [Fact]
    public void ResupplyBuysTheMissingStackFromTheSelectedNpcsShopWhenOnTheArea()
    {
        var here = Game.Player.Position;
        PlayerConfig.Set("vBot.Area.Region", here.Region.Id);
        PlayerConfig.Set("vBot.Area.X", here.XOffset);
        PlayerConfig.Set("vBot.Area.Y", here.YOffset);
        PlayerConfig.Set("vBot.Area.Z", here.ZOffset);
        PlayerConfig.SetArray("vBot.Inventory.ResupplyItems", new[] { "ITEM_ETC_HP_POTION_01" });
        Put(13, Potion, 10);
        Game.SelectedEntity = new SpawnedEntity { UniqueId = 777, Id = 2000 };

        EventManager.FireEvent("vBot.Inventory.ResupplyItems");

        Assert.Equal(new byte[] { 8, 0, 0, 40, 0, 9, 3, 0, 0 }, Answers(1)[0]);
    }

    [Fact]
    public void TheInventoryTabShowsTheSelectedItemsDetailsInAPropertyGrid()
    {
        Game.Player.Inventory.Add(new InventoryItem { Slot = 13, ItemId = Sword, Amount = 1, OptLevel = 3, Durability = 40 });
        var view = new InventoryPlugin().View;
        var list = view.Controls.OfType<ListBox>().Single();
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view.Controls.OfType<Button>().Single(), new object[] { EventArgs.Empty });
        list.SelectedIndex = 0;

        var details = Assert.IsType<ItemDetails>(view.Controls.OfType<PropertyGrid>().Single().SelectedObject);
        var fields = TypeDescriptor.GetProperties(details);
        Assert.Equal("ITEM_CH_SWORD_01_A", fields["CodeName"].GetValue(details));
        Assert.Equal((byte)3, fields["UpgradeLevel"].GetValue(details));
        Assert.Equal(40u, fields["Durability"].GetValue(details));
        Assert.Equal(false, fields["IsRentalItem"].GetValue(details));
    }
}
