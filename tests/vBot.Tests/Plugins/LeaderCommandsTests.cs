/*
 * Drives the leader-commands plug-in three ways: through its view's controls, end to end with game
 * sessions connected to a local game server, and by calling LeaderCommandHandlers.IsFromLeader
 * directly. The constructor points Kernel.BasePath at a new temporary directory before loading the
 * follower_1 player config, so each test starts with no leader name. Dispose puts BasePath back.
 * The collection attribute keeps these tests from running alongside others in the bot run loop
 * group.
 */
using System.Reflection;
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Core.Plugins;
using vBot.LeaderCommands;
using vBot.LeaderCommands.Components;
using vBot.Players;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>Leader commands (017): the leader is set in the view; the leader's private messages run commands.</summary>
[Collection("Bot run loop")]
public class LeaderCommandsTests : IDisposable
{
    public LeaderCommandsTests()
    {
        // The GUID suffix gives every test instance its own directory, and it is set before
        // PlayerConfig.Load, which the Theory relies on when it finds no leader at first.
        Kernel.BasePath = Path.Combine(Path.GetTempPath(), "vbot-leader-" + Guid.NewGuid().ToString("N"));
        PlayerConfig.Load("follower_1");
    }

    public void Dispose() => Kernel.BasePath = AppContext.BaseDirectory;

    [Fact]
    public void TheViewSetsAndRemovesTheLeader()
    {
        var view = new LeaderCommandsPlugin().View;
        var label = (Label)view.Controls.Find("labelCurrentLeader", true).Single();
        // The padded name checks that the view trims its input: "  Bob " is stored and shown as
        // "Bob".
        view.Controls.Find("textBoxAddHuntLeader", true).Single().Text = "  Bob ";
        ((Button)view.Controls.Find("buttonAdd", true).Single()).PerformClick();
        Assert.Equal("Bob", PlayerConfig.Get("leader_commands.leader.name", string.Empty));
        Assert.Equal("Current Leader: Bob", label.Text);

        ((Button)view.Controls.Find("buttonRemove", true).Single()).PerformClick();
        // Passing "unset" as the default shows that the key now holds an empty string rather than
        // being absent.
        Assert.Equal(string.Empty, PlayerConfig.Get("leader_commands.leader.name", "unset"));
        // After removal the label reads only "None", without the "Current Leader: " prefix it has
        // while a leader is set.
        Assert.Equal("None", label.Text);
    }

    [Fact]
    public void PrivateMessagesFromTheLeaderRunTheirCommandsAndOnesFromAnyoneElseDoNot()
    {
        // As at the program's start: "vBot.BotName" unset (the Default botbase), no botbase on the bot yet.
        GlobalConfig.Load(Kernel.BasePath + ".json");
        // Registering the Default botbase by name and clearing the bot's botbase mirrors program
        // start; the later Assert.Same checks that "start" picked this very instance.
        var botbase = new vBot.Default.BotPlugin();
        PluginManager.Instance.Botbases[botbase.Name] = botbase;
        Kernel.Bot.SetBotbase(null!);
        using var main = new vBot.Views.Main();
        vBot.Core.Client.ReferenceManager.Load(SampleData.ClientPath);
        // All ports are free ones. Only the follower connects through the proxy's port, while the
        // other sessions go straight to the gateway, so only the follower's traffic passes through
        // the bot.
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        var servers = Stubs.GameServer.Program.Start(gateway, agent);
        var proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        proxy.Start();
        // Initialized before any session connects, so the plug-in is hooked up before the whispers
        // below arrive.
        new LeaderCommandsPlugin().Initialize();
        try
        {
            var follower = new Session("follower", "rewollof", "follower_1");
            follower.Connect(proxy.Port);
            Assert.True(follower.InWorld.Wait(10000));
            // The window's handler of the character load, which picks the chosen botbase.
            typeof(vBot.Views.Main).GetMethod("OnLoadCharacter", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(main, null);
            // The leader is set after the follower is in the world, and a spawned player named
            // lead_1 (unique id 5151) is added for the trace command to target; finally removes
            // 5151 again.
            PlayerConfig.Set("leader_commands.leader.name", "lead_1");
            SpawnManager.Add(new SpawnedPlayer { UniqueId = 5151, Name = "lead_1" });

            var other = new Session("other", "rehto", "other_1");
            other.Connect(gateway);
            Assert.True(other.InWorld.Wait(10000));
            other.Whisper("follower_1", "trace");
            other.Whisper("follower_1", "start");
            // A fixed wait is needed because the check is that nothing happens: after a second
            // neither the trace controller nor the bot has started for a non-leader.
            Thread.Sleep(1000);
            Assert.False(BotController.IsRunning);
            Assert.False(Kernel.Bot.Running);

            var leader = new Session("lead", "dael", "lead_1");
            leader.Connect(gateway);
            Assert.True(leader.InWorld.Wait(10000));
            leader.Whisper("follower_1", "trace");
            // A trace whisper from the leader starts BotController and stores the leader's name as
            // the party trace target.
            Assert.True(UiPump.Until(() => BotController.IsRunning));
            Assert.Equal("lead_1", PlayerConfig.Get("vBot.Party.TracePlayerName", string.Empty));

            // Without the Start button: "start" runs the Default botbase, "stop" ends it and the game session stays.
            leader.Whisper("follower_1", "start");
            Assert.True(UiPump.Until(() => Kernel.Bot.Running));
            Assert.Same(botbase, Kernel.Bot.Botbase);
            leader.Whisper("follower_1", "stop");
            Assert.True(UiPump.Until(() => !Kernel.Bot.Running));
            // One second passing without Ended being set shows that "stop" leaves the follower's
            // game session connected.
            Assert.False(follower.Ended.Wait(1000));
        }
        finally
        {
            // Cleanup also stops the trace the leader started and removes spawn 5151, so a failing
            // assert leaves neither behind for later tests in the collection.
            Kernel.Bot.Stop();
            PluginManager.Instance.Botbases.Remove(botbase.Name);
            PlayerTraceBridge.StopTrace();
            SpawnManager.Remove(5151);
            proxy.Stop();
            foreach (var server in servers)
                server.Stop();
        }
    }

    [Theory]
    [InlineData("lead_1", ChatType.Private, true)]
    [InlineData(" LEAD_1 ", ChatType.Private, true)]
    [InlineData("lead_12", ChatType.Private, false)]
    [InlineData("lead_1", ChatType.Party, false)]
    public void OnlyThePrivateMessagesOfTheSetLeaderCount(string sender, ChatType type, bool counts)
    {
        // Checked before any name is set: with no leader configured even an exact match doesn't
        // count. The inline cases show that the comparison trims and ignores case (" LEAD_1 "
        // matches), needs the whole name (lead_12 fails) and accepts only private chat.
        Assert.False(LeaderCommandHandlers.IsFromLeader("lead_1", ChatType.Private));
        PlayerConfig.Set("leader_commands.leader.name", "lead_1");
        Assert.Equal(counts, LeaderCommandHandlers.IsFromLeader(sender, type));
    }
}
