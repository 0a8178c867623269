/*
 * Reports experience gained since a baseline, as a long clamped at zero. The baseline is taken
 * lazily from the first online reading above zero, or by Reset.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

/// <summary>
/// Total experience points gained calculator.
/// </summary>
internal class UlongDeltaCalculator : IStatistic
{
    public string Name => "total_xp_gained";
    public string Label => LocalizationService.Translate("Total XP");
    public StatisticsGroup Group => StatisticsGroup.Hunting;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    ulong _baseXp;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        if (_baseXp == 0 && player.Me.Experience() > 0)
        {
            _baseXp = player.Me.Experience();
        }

        // The ulong subtraction wraps when experience falls below the baseline. Cast to long in
        // the default unchecked context, base 1000 and current 990 give -10, which is then clamped
        // to 0.
        var totalXp = (long)(player.Me.Experience() - _baseXp);
        if (totalXp < 0)
        {
            totalXp = 0;
        }

        return totalXp;
    }

    public void Reset()
    {
        if (!EnvironmentGuard.IsOnline())
            return;

        _baseXp = player.Me.Experience();
    }

    public void Initialize() { }
}
