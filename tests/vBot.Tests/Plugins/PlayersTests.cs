/*
 * Drives the Players plug-in's trace through Scripting.API.Player against a spawned player "Bob"
 * and checks the bot state and the trace settings written to config. All static game state set up
 * here is undone in the finally block.
 */
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Players;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Players plug-in's trace (011), as the scripting API (009) reaches it by name.</summary>
[Collection("Bot run loop")]
public class PlayersTests
{
    [Fact]
    public void AScriptTracesANearbyPlayerByNameAndStopsTheTrace()
    {
        Kernel.BasePath = Path.Combine(Path.GetTempPath(), "vbot-players-" + Guid.NewGuid().ToString("N"));
        PlayerConfig.Load("players_1");
        Game.Player = new Player { Name = "players_1" };
        Game.Ready = true;
        SpawnManager.Add(new SpawnedPlayer { UniqueId = 4242, Name = "Bob" });
        try
        {
            // No spawned player is called "nobody", so the trace does not start the bot.
            Scripting.API.Player.StartTrace("nobody");
            Assert.False(BotController.IsRunning);

            // "bob" finds "Bob" regardless of case, and the stored name takes the spawn's spelling
            // "Bob".
            Scripting.API.Player.StartTrace("bob");
            Assert.True(BotController.IsRunning);
            Assert.True(PlayerConfig.Get("vBot.Party.TracePlayer", false));
            Assert.Equal("Bob", PlayerConfig.Get("vBot.Party.TracePlayerName", string.Empty));

            Scripting.API.Player.StopTrace();
            Assert.False(BotController.IsRunning);
            Assert.False(PlayerConfig.Get("vBot.Party.TracePlayer", true));
            // The name is cleared to an empty string, not removed, so the default "unset" is never
            // returned.
            Assert.Equal(string.Empty, PlayerConfig.Get("vBot.Party.TracePlayerName", "unset"));
        }
        finally
        {
            SpawnManager.Remove(4242);
            Game.Ready = false;
            Game.Player = null;
            Kernel.BasePath = AppContext.BaseDirectory;
        }
    }
}
