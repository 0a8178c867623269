/*
 * Starts and stops following a nearby player, with BotController doing the tracking. Starting
 * rejects a blank name, needs a ready game with a player, and looks up a spawned player by name
 * before passing its unique id on. Stopping either stops a running controller or cancels the
 * current action. Both paths clear the two saved trace settings.
 */
using System;
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Objects.Spawn;

namespace vBot.Players;

public static class PlayerTraceBridge
{
    public static bool StartTraceByName(string playerName)
    {
        if (string.IsNullOrWhiteSpace(playerName))
        {
            return false;
        }

        // Handlers and config are loaded before the readiness check, so they are set up even when
        // the start is refused.
        BotController.RegisterHandlers();
        BotController.LoadConfig();

        if (!Game.Ready || Game.Player == null)
        {
            Log.Warn("[Trace] Cannot start Players trace: game is not ready.");
            return false;
        }

        // Matching ignores case, so a request for "bob" finds a player named "Bob".
        if (!SpawnManager.TryGetEntity<SpawnedPlayer>(p => string.Equals(p.Name, playerName, StringComparison.OrdinalIgnoreCase), out var player))
        {
            Log.Warn($"[Trace] Cannot start Players trace: player not found nearby ({playerName}).");
            return false;
        }

        return BotController.TryStartTracking(player.UniqueId, player.Name, "Chat/Script");
    }

    public static bool StopTrace()
    {
        BotController.RegisterHandlers();
        // This is read before the settings are cleared, because clearing would make it always
        // false.
        var wasTraced = PlayerConfig.Get("vBot.Party.TracePlayer", false) || !string.IsNullOrWhiteSpace(PlayerConfig.Get("vBot.Party.TracePlayerName", string.Empty));

        // A running controller is stopped and reported as true, even if no trace settings were
        // saved; its saved settings are cleared as well.
        if (BotController.IsRunning)
        {
            BotController.Stop("Chat/Script");
            ClearLegacyTraceState();
            return true;
        }

        ClearLegacyTraceState();
        TryCancelTraceAction();

        if (wasTraced)
        {
            Log.Notify(LogCategory.TargetBot, "[Trace] Trace stopped.");
        }

        return wasTraced;
    }

    private static void ClearLegacyTraceState()
    {
        PlayerConfig.Set("vBot.Party.TracePlayer", false);
        PlayerConfig.Set("vBot.Party.TracePlayerName", string.Empty);
    }

    private static void TryCancelTraceAction()
    {
        try
        {
            if (Game.Ready && Game.Player != null)
            {
                SkillManager.CancelAction();
            }
        }
        catch (Exception ex)
        {
            Log.Debug($"[Trace] Cancel trace action fallback failed: {ex.Message}");
        }
    }
}
