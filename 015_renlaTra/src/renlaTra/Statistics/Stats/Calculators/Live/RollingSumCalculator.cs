/*
 * Computes an experience rate from a 60-slot ring buffer of per-call experience gains and returns
 * the slot average times 3600. Initialize allocates the buffer and hooks Reset to SessionStarted,
 * so a new session retakes the baseline and clears the slots. GetValue needs Initialize to have
 * run first.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Live;

internal class RollingSumCalculator : IStatistic
{
    public string Name => "live_xp_per_hour";
    public string Label => LocalizationService.Translate("XP/h");
    public StatisticsGroup Group => StatisticsGroup.Hunting;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Live;

    int _currentIndex = -1;
    long _previousXp;
    long[] _list = null!;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        // The index advances before the write and wraps from 59 back to 0, so the oldest gain is
        // overwritten.
        if (++_currentIndex >= _list.Length)
            _currentIndex = 0;

        var currentXp = Convert.ToInt64(player.Me.Experience());

        // A drop in experience is stored as 0, so losses never lower the rate.
        var xpDiff = currentXp - _previousXp;
        if (xpDiff < 0)
            xpDiff = 0;

        _list[_currentIndex] = xpDiff;
        _previousXp = currentXp;

        // The slot average times 3600. A sum of 90 gives 1.5 * 3600 = 5400.
        return _list.Sum() / (double)_list.Length * 3600;
    }

    public void Reset()
    {
        if (!EnvironmentGuard.IsOnline())
            return;

        _previousXp = Convert.ToInt64(player.Me.Experience());
        _list = new long[60];
    }

    /// <summary>Entering the game takes the baseline, so what the character had before is no gain.</summary>
    public void Initialize()
    {
        _list = new long[60];
        EventBus.AddEventHandler("SessionStarted", Reset);
    }
}
