/*
 * Integration tests that log a client into the game server from vBot.Stubs through a real Proxy
 * and then check the shared static state in Game, SpawnManager and PartyManager. The constructor
 * loads the reference data, starts the servers and the proxy, and records every EventManager event
 * as a string. Dispose undoes all of that. xUnit makes a new instance for each test, and the
 * collection attribute keeps these tests from running alongside others that use the same static
 * bot state. Each test calls Enter and then drives actions that the server answers, waiting for
 * the resulting state with Within.
 */
using System.Net.Sockets;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.World;

/// <summary>The world model filled through the proxy from the stand-in game server's packets.</summary>
[Collection("Bot run loop")]
public class WorldTests : IDisposable
{
    readonly TcpListener[] _servers;
    readonly Proxy _proxy;
    readonly List<string> _events = new();
    /// <summary>
    /// The handler is kept in a field so Dispose can unsubscribe exactly the same delegate.
    /// </summary>
    readonly Action<string, object[]> _record;

    public WorldTests()
    {
        // Walks up from the test binaries' folder and loads the first data/SampleClient it finds.
        // If there is none, nothing is loaded.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
            {
                ReferenceManager.Load(Path.Combine(dir.FullName, "data", "SampleClient"));
                break;
            }
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        // Setting Kernel.Proxy makes game actions go out through this proxy. The proxy listens on
        // a third free port and forwards to the gateway.
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        // Each event is stored as "name:firstArg", or as the name alone when there are no
        // arguments. Fired reads the list under the same lock.
        _record = (name, args) => { lock (_events) _events.Add(args?.Length > 0 ? $"{name}:{args[0]}" : name); };
        EventManager.EventFired += _record;
    }

    public void Dispose()
    {
        // EventFired is static, so the handler is removed first to keep later tests' events out of
        // this list.
        EventManager.EventFired -= _record;
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    /// <summary>
    /// Forwards to InventoryTests.Within with the timeout first, defaulting to 3000 ms.
    /// </summary>
    static bool Within(Func<bool> condition, int ms = 3000) => vBot.Tests.Plugins.InventoryTests.Within(ms, condition);

    bool Fired(string name)
    {
        lock (_events) return _events.Contains(name);
    }

    /// <summary>
    /// Logs in through the proxy and waits up to 10 seconds for InWorld, reporting the server's
    /// refusal on failure. It then waits until Game.Ready is true and some SpawnedItem is known.
    /// </summary>
    void Enter(string character)
    {
        var session = new Session("alice", "ecila", character);
        session.Connect(_proxy.Port);
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        Assert.True(Within(() => Game.Ready && SpawnManager.TryGetEntity<SpawnedItem>(_ => true, out _)));
    }

    [Fact]
    public void EnteringTheWorldFillsThePlayerAndTheSpawns()
    {
        Enter("alice_2");

        var player = Game.Player;
        Assert.Equal(2000UL, player.Gold);
        Assert.Equal(20u, player.SkillPoints);
        Assert.Equal(new byte[] { 6, 13, 14 }, player.Inventory.Items.Select(i => i.Slot).OrderBy(s => s));
        Assert.Equal(30, player.Inventory.GetItemBySlot(13).Amount);
        Assert.Equal("ITEM_ETC_HP_POTION_01", player.Inventory.GetItemBySlot(14).Record.CodeName);
        Assert.Equal(new uint[] { 1, 3 }, player.Skills.KnownSkills.Select(s => s.Id));
        Assert.Equal(2, player.Skills.GetMasteryInfoById(257).Level);
        Assert.True(Fired("OnLoadCharacter") && Fired("OnEnterGame"));

        Assert.True(SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters));
        Assert.Equal(3, monsters.Count);
        Assert.All(monsters, m => Assert.Equal("MOB_CH_MANGNYANG", m.Record.CodeName));
        Assert.True(SpawnManager.TryGetEntity<SpawnedPlayer>(p => p.Name == "Stranger", out var stranger));
        // The player named Stranger is spawned about 12 units from the player.
        Assert.InRange(stranger.Position.DistanceTo(player.Position), 11.9, 12.1);
        Assert.True(SpawnManager.TryGetEntity<SpawnedNpcNpc>(n => n.Details.CodeName == "NPC_CH_POTION", out _));
        Assert.True(SpawnManager.TryGetEntity<SpawnedItem>(i => i.Amount == 3, out _));
        // The monster with the lowest UniqueId is the one expected to be moving, with its
        // destination about 5.4 units from the player.
        var walker = SpawnManager.GetEntity<SpawnedMonster>(monsters.Min(m => m.UniqueId));
        Assert.True(walker.Movement.Moving);
        Assert.InRange(walker.Movement.Destination.DistanceTo(player.Position), 5.3, 5.5);
    }

    [Fact]
    public void KillingAMonsterDespawnsItAndLevelsUp()
    {
        Enter("alice_1");
        SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters);
        var target = monsters[0];

        // Casting skill 1 sends the attack, and the server's answers cause the despawn, the death,
        // the level-up and the events checked below.
        Game.Player.Skills.GetSkillById(1).Cast(target.UniqueId);

        Assert.True(Within(() => !SpawnManager.TryGetEntity<SpawnedMonster>(target.UniqueId, out _)));
        Assert.Equal(LifeState.Dead, target.State.LifeState);
        Assert.True(Within(() => Game.Player.Level == 2));
        Assert.True(Fired($"OnKillMonster:{target.UniqueId}") && Fired("OnLevelUp:2") && Fired($"OnDespawnEntity:{target}"));
        Assert.Equal(200, Game.Player.Health);
    }

    /// <summary>The Statistics tab's values as its view shows them, from entering the world to its Reset.</summary>
    [Fact]
    public void StatisticsCountNoGainOnEnteringAndThreeKillsAcrossALevelUpUntilReset()
    {
        // The calculators are registered once a process, as in the program (a second scan of the loaded
        // assemblies fails once the scripts' Roslyn is loaded).
        var plugin = new vBot.Statistics.StatisticsPlugin();
        // Initialize sets up the plugin's View, which is cast to the Statistics Main view.
        plugin.Initialize();
        var view = (vBot.Statistics.Views.Main)plugin.View;
        // Reads the formatted values from the last RefreshValues, by calculator key.
        string Shown(string name) => vBot.Statistics.Stats.CalculatorRegistry.LastFormattedValues[name];

        Enter("alice_2");
        view.RefreshValues();
        Assert.Equal(("0", "SP gained/h = 0"), (Shown("live_xp_per_hour"), Shown("SPGAINED")));
        view.ResetAll(); // the totals other tests of this process counted

        // Running is set for the kills and cleared in finally, so later tests in the collection
        // never see it left on.
        Kernel.Bot.Running = true;
        try
        {
            SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters);
            // ToList iterates over a copy of the monster list while each monster is despawned.
            foreach (var monster in monsters.ToList())
            {
                Game.Player.Skills.GetSkillById(1).Cast(monster.UniqueId);
                Assert.True(Within(() => !SpawnManager.TryGetEntity<SpawnedMonster>(monster.UniqueId, out _)));
            }
            Assert.True(Within(() => Game.Player.Level == 3));
            view.RefreshValues();
            // Three kills take the player to level 3. The XP rate is expected as 180 × 60 = 10800,
            // formatted with N0 in the current culture.
            Assert.Equal(("3", "180", (180d * 60).ToString("N0"), "87"), (Shown("total_kill_count"), Shown("total_xp_gained"), Shown("live_xp_per_hour"), Shown("total_mp_gained")));

            view.ResetAll();
            Assert.Equal(("0", "0", "0"), (Shown("total_kill_count"), Shown("total_xp_gained"), Shown("live_xp_per_hour")));
        }
        finally
        {
            Kernel.Bot.Running = false;
        }
    }

    [Fact]
    public void InventoryMovesAndUsesChangeWhenTheServerAnswers()
    {
        Enter("alice_2");
        var inventory = Game.Player.Inventory;

        // Moving the whole stack in slot 13 onto the matching potions in slot 14 merges them into
        // 50 and empties slot 13.
        Assert.True(inventory.MoveItem(13, 14, 0));
        Assert.True(Within(() => inventory.GetItemBySlot(14).Amount == 50));
        Assert.Null(inventory.GetItemBySlot(13));

        var health = Game.Player.Health;
        Assert.True(Game.Player.UseHealthPotion());
        // One potion is used, the stack drops to 49, and health rises by 50.
        Assert.True(Within(() => inventory.GetItemBySlot(14).Amount == 49 && Game.Player.Health == health + 50));
        Assert.True(Fired("OnUpdateHPMP"));
        // Slot 20 is empty, so the move is refused.
        Assert.False(inventory.MoveItem(20, 21, 1));
    }

    [Fact]
    public void PartyInvitationIsAnsweredAndTheMembersAreInTheParty()
    {
        Enter("alice_2");
        SpawnManager.TryGetEntity<SpawnedPlayer>(p => p.Name == "Stranger", out var stranger);

        // Selecting Stranger makes the server send a party invitation, which appears as
        // Game.AcceptanceRequest.
        Game.SelectEntity(stranger);
        Assert.True(Within(() => Game.AcceptanceRequest != null));
        Assert.Equal(InviteRequestType.PartyInvitation, Game.AcceptanceRequest.Type);
        Assert.Equal(stranger.UniqueId, Game.AcceptanceRequest.PlayerUniqueId);

        PartyManager.AcceptInvitation(Game.AcceptanceRequest);

        Assert.True(Within(() => Game.Party.Members.Count == 2));
        Assert.Equal("Stranger", Game.Party.Leader.Name);
        Assert.Equal(new[] { "Stranger", "alice_2" }, Game.Party.Members.Select(m => m.Name));
        // Accepting the invitation clears the pending request, and Stranger leads the two-member
        // party.
        Assert.Null(Game.AcceptanceRequest);
    }
}
