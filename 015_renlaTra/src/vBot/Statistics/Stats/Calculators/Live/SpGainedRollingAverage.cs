/*
 * Estimates skill points gained per hour. Each GetValue call reads the current SP, stores its
 * change from the previous reading in the next slot of a 60-slot ring buffer and returns the slot
 * average times 3600. A "SessionStarted" event runs Reset, which takes a new baseline and clears
 * the buffer.
 */
using System;
using System.Linq;
using vBot.Core.API;
using vBot.Statistics.Stats.Data;
using vBot.Statistics.Stats.Data.Analyzes;

namespace vBot.Statistics.Stats.Calculators.Live;

internal class SpGainedRollingAverage : IStatistic
{
    private int _currentIndex = -1;
    private long _startedSP;
    private long[] _spValues;
    public string Name => "SPGAINED";
    public string Label => "SP gained/h".Translate();
    public StatisticsGroup Group => StatisticsGroup.SP;
    public string ValueFormat => "SP gained/h = {0}";
    public UpdateMode UpdateType => UpdateMode.UPDATE_PER_SECOND;

    public object GetValue()
    {
        if (!Engine.IsLoggedIn) return 0;

        var currentSP = GetCurrentSP();

        if (++_currentIndex >= _spValues.Length) _currentIndex = 0;
        _spValues[_currentIndex] = currentSP - _startedSP;
        _startedSP = currentSP;

        return _spValues.Sum() / (double)_spValues.Length * 3600;
    }

    public void Reset()
    {
        // While logged out, Reset leaves the baseline and the buffer as they were.
        if (!Engine.IsLoggedIn) return;

        _startedSP = GetCurrentSP();
        _spValues = new long[60];
    }

    /// <summary>Entering the game takes the baseline, so the skill points already had are no gain.</summary>
    public void Initialize()
    {
        _spValues = new long[60];
        StatisticsEvents.Subscribe("SessionStarted", new Action(Reset));
    }

    private static long GetCurrentSP()
    {
        try
        {
            // A plugin bot whose settings type is "SPGained" supplies the reading. If no such bot
            // exists or any step throws, the player's SP read from the game is used instead.
            var bot = PluginManager.Bots?.FirstOrDefault(p => p?.Settings?.Type == "SPGained");

            if (bot != null)
                return Hp.BotSPGained(bot.Settings.Data);
        }
        catch { }

        return Ingame.GetPlayerSP(Ingame.GetPlayer().Name);
    }
}
