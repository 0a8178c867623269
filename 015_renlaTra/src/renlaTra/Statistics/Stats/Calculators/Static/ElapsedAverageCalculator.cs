/*
 * Reports the total magic-level percent gained since a baseline, counting every whole level
 * crossed. The baseline is taken lazily on the first online call that sees a level above zero, or
 * by Reset. The MagicLevelChanged handler only refreshes _currentPercent.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class ElapsedAverageCalculator : IStatistic
{
    public string Name => "total_mp_gained";
    public string Label => LocalizationService.Translate("Total MP");
    public StatisticsGroup Group => StatisticsGroup.Live;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    byte _baseLevel;
    double _basePercent;
    double _currentPercent;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        if (_baseLevel == 0 && player.Me.MagicLevel() > 0)
        {
            _currentPercent = player.Me.MagicLevelPercent(false);
            _basePercent = _currentPercent;
            _baseLevel = player.Me.MagicLevel();
        }

        var levelsGained = player.Me.MagicLevel() - _baseLevel;
        var gained = 0d;
        var startPercent = _basePercent;

        // Each level crossed adds the rest of that level from the starting percent, and later
        // levels start from 0. For example, base level 10 at 40% and current level 12 at 25% gives
        // 60 + 100, then 25 more, for a total of 185.
        for (var level = levelsGained; level > 0; level--)
        {
            gained += 100 - startPercent;
            startPercent = 0;
        }

        gained += player.Me.MagicLevelPercent(false) - startPercent;

        return Math.Round(gained, 2);
    }

    public void Reset()
    {
        if (!EnvironmentGuard.IsOnline())
            return;

        _currentPercent = player.Me.MagicLevelPercent(false);
        _basePercent = _currentPercent;
        _baseLevel = player.Me.MagicLevel();
    }

    public void Initialize()
    {
        EventBus.AddEventHandler<byte>("MagicLevelChanged", OnMagicLevelChanged);
    }

    private void OnMagicLevelChanged(byte level)
    {
        _currentPercent = player.Me.MagicLevelPercent(false);
    }
}
