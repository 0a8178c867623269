/*
 * Reports the current magic level while online and 0 otherwise. It keeps no state, so Reset and
 * Initialize do nothing.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class StatusCalculator : IStatistic
{
    public string Name => "magic_level";

    public string Label
    {
        get
        {
            var label = LocalizationService.Translate("magic_level");
            // A null or empty translation falls back to the English label.
            if (!string.IsNullOrEmpty(label))
                return label;

            return "Magic level";
        }
    }

    public StatisticsGroup Group => StatisticsGroup.Live;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        return player.Me.MagicLevel();
    }

    public void Reset() { }

    public void Initialize() { }
}
