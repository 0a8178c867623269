/*
 * Decides from player config whether to use a speed-drug item, then uses the first inventory item
 * flagged as one. It only does so when the player is connected and alive, has no matching buff,
 * and the retry window has passed. Initialize subscribes to game events once. On each tick, at
 * most about once a second, it uses the drug in trace mode when the global option is on. Bot,
 * script and travel start or stop events clear both timestamps, so the next attempt is not
 * throttled.
 */
using System;
using System.IO;
using System.Linq;
using vBot.Core.Events;
using vBot.Core.Extensions.ScriptSystem;
using vBot.Core.Helpers.RenrivoHelpers;
using vBot.Core.Objects;

namespace vBot.Core.Components;

public static class TravelSpeedDrugHelper
{
    /// <summary>
    /// A buff counts as the speed-drug buff when this number, written as a decimal string, appears
    /// in its data's Params.
    /// </summary>
    private const int    SpeedDrugBuffParam    = 1752396901;
    private const string GlobalSpeedDrugKey    = "vBot.Training.checkUseSpeedDrug";
    private const string TownOrWalkbackSpeedDrugKey = "vBot.Training.checkUseSpeedDrugTownOnly";
    private const string WalkbackFileKey       = "vBot.Walkback.File";
    private const int SpeedDrugMonitorIntervalMs = 1000;
    private const int SpeedDrugRetryIntervalMs = 1500;

    private static int _lastMonitorTick;
    private static int _lastUseAttemptTick;
    private static bool _initialized;

    public static void Initialize()
    {
        if (_initialized)
            return;

        _initialized = true;
        GameEvents.On("OnTick", OnTick);
        GameEvents.On("OnBotDisabled", ResetRuntimeState);
        GameEvents.On("OnScriptDisabled", ResetRuntimeState);
        GameEvents.On("OnTravelStarted", ResetRuntimeState);
        GameEvents.On("OnTravelFinished", ResetRuntimeState);
    }

    public static bool ShouldUseEverywhere()
    {
        return PlayerConfig.Get(GlobalSpeedDrugKey, false);
    }

    public static bool ShouldUseForTownOrWalkbackTravel()
    {
        // With the global option off, only the town-or-walkback option is consulted.
        if (!ShouldUseEverywhere())
            return PlayerConfig.Get(TownOrWalkbackSpeedDrugKey, false);

        return true;
    }

    public static bool ShouldUseForCurrentScriptMove()
    {
        if (ShouldUseEverywhere())
            return true;

        // The town-only option applies to script moves only when the running script is the
        // configured walkback file.
        if (!PlayerConfig.Get(TownOrWalkbackSpeedDrugKey, false))
            return false;

        if (WaypointScriptHelper.ScriptRunning() && IsWalkbackScriptFile(WaypointScriptHelper.GetLoadedScriptFilePath()))
            return true;

        return false;
    }

    public static void TryUseIfNeededForTownOrWalkbackTravel()
    {
        Initialize();
        if (!ShouldUseForTownOrWalkbackTravel())
            return;

        TryUseSpeedDrug();
    }

    public static void TryUseIfNeededForCurrentScriptMove()
    {
        Initialize();
        if (!ShouldUseForCurrentScriptMove())
            return;

        TryUseSpeedDrug();
    }

    public static void TryUseIfNeededForEverywhere()
    {
        Initialize();
        if (!ShouldUseEverywhere())
            return;

        TryUseSpeedDrug();
    }

    /// <summary>
    /// Unlike the other entry points this does not call Initialize, because it is reached from
    /// OnTick after subscription.
    /// </summary>
    public static void TryUseIfNeededForTraceMode()
    {
        if (!ShouldUseEverywhere())
            return;

        if (!BotState.IsTrace())
            return;

        TryUseSpeedDrug();
    }

    private static void OnTick()
    {
        // With _lastMonitorTick at 0 after a reset, the elapsed value is the whole uptime, so the
        // first tick after a reset normally runs the check.
        if (Environment.TickCount - _lastMonitorTick < SpeedDrugMonitorIntervalMs)
            return;

        _lastMonitorTick = Environment.TickCount;
        TryUseIfNeededForTraceMode();
    }

    private static void ResetRuntimeState()
    {
        _lastMonitorTick = 0;
        _lastUseAttemptTick = 0;
    }

    private static void TryUseSpeedDrug()
    {
        if (!ConnectionChecker.IsConnected() || PlayerProvider.GetPlayer() == null || PlayerProvider.GetPlayer().State.LifeState == Objects.LifeState.Dead)
            return;

        if (HasActiveSpeedDrugBuff())
            return;

        // Zero means no attempt yet. After an attempt at tick 10000, the next is allowed from
        // 11500.
        if (_lastUseAttemptTick != 0 && Environment.TickCount - _lastUseAttemptTick < SpeedDrugRetryIntervalMs)
            return;

        var inventory = PlayerProvider.GetPlayer().Inventory;
        var item = inventory.FindItem(p => p.Data?.IsSpeedDrug == true);
        if (item == null)
            return;

        // Stamped only when an item exists, so having no drug in the inventory never starts the
        // retry window.
        _lastUseAttemptTick = Environment.TickCount;
        item?.Use();
    }

    private static bool HasActiveSpeedDrugBuff()
    {
        // The buff list is copied with ToList before it is searched.
        return PlayerProvider.GetPlayer().State.ActiveBuffs.ToList().Any(p => p.Data?.Params.Contains(SpeedDrugBuffParam.ToString()) == true);
    }

    private static bool IsWalkbackScriptFile(string filePath)
    {
        if (filePath.IsNullEmpty())
            return false;

        var walkbackFile = PlayerConfig.Get(WalkbackFileKey, string.Empty);
        if (walkbackFile.IsNullEmpty())
            return false;

        try
        {
            // Relative paths resolve against the current directory and are compared
            // case-insensitively. A path that cannot be resolved throws, and is treated as not the
            // walkback file.
            return Path.GetFullPath(filePath).Equals(Path.GetFullPath(walkbackFile), StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }
}
