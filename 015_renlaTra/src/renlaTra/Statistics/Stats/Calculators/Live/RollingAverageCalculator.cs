/*
 * Tracks magic-level progress as a rolling rate. Each GetValue call stores the percent gained
 * since the previous call in a 60-slot ring buffer and returns the buffer's mean times 3600.
 * Initialize must run first: it allocates the buffer and ties Reset to SessionStarted, which takes
 * a fresh baseline and clears the slots.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Live;

internal class RollingAverageCalculator : IStatistic
{
    public string Name => "live_mp_per_hour";
    public string Label => LocalizationService.Translate("MP/h");
    public StatisticsGroup Group => StatisticsGroup.Live;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Live;

    /// <summary>
    /// Starts at -1 so the first pre-increment writes slot 0.
    /// </summary>
    int _currentIndex = -1;
    double _basePercent;
    byte _baseLevel;
    double[] _list = null!;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        // A level change resets the window and reports 0 for that call. A zero _baseLevel means no
        // level has been recorded yet, so the first call skips this check.
        if (_baseLevel != 0
            && player.Me.MagicLevel() != _baseLevel)
        {
            Reset();
            _baseLevel = player.Me.MagicLevel();
            return 0;
        }

        var current = player.Me.MagicLevelPercent(false);

        if (++_currentIndex >= _list.Length)
            _currentIndex = 0;

        // A percent that drops, for example after a level change, counts as no gain.
        var diff = current - _basePercent;
        if (diff < 0)
            diff = 0;

        _list[_currentIndex] = diff;
        _basePercent = current;
        _baseLevel = player.Me.MagicLevel();

        // For example, slots summing to 1.2 give 1.2 / 60 * 3600 = 72, rounded to two decimals.
        return Math.Round(_list.Sum() / _list.Length * 3600, 2);
    }

    public void Reset()
    {
        if (!EnvironmentGuard.IsOnline())
            return;

        _basePercent = player.Me.MagicLevelPercent(false);
        _baseLevel = player.Me.MagicLevel();
        _list = new double[60];
    }

    /// <summary>Entering the game takes the baseline, so the level percent already had is no gain.</summary>
    public void Initialize()
    {
        _list = new double[60];
        EventBus.AddEventHandler("SessionStarted", Reset);
    }
}
