/*
 * Reports how many magic levels were gained since a baseline. The baseline is taken lazily from
 * the first online reading above zero, or by Reset.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class UintDeltaCalculator : IStatistic
{
    public string Name => "magic_levels_gained";

    public string Label
    {
        get
        {
            var label = LocalizationService.Translate("magic_levels_gained");
            if (!string.IsNullOrEmpty(label))
                return label;

            return "Magic levels gained";
        }
    }

    public StatisticsGroup Group => StatisticsGroup.Live;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    private uint _baseLevel;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        if (_baseLevel == 0
            && player.Me.MagicLevel() > 0)
        {
            _baseLevel = player.Me.MagicLevel();
        }

        // Converting to double before subtracting the uint baseline lets a lower level give a
        // negative result instead of wrapping. For example, base 10 and level 13 give 3.
        return (double)player.Me.MagicLevel() - _baseLevel;
    }

    public void Reset()
    {
        if (!EnvironmentGuard.IsOnline())
            return;

        _baseLevel = player.Me.MagicLevel();
    }

    public void Initialize() { }
}
