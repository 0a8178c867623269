/*
 * Counts CreatureKillCount events into a running kill total that Reset sets back to zero. GetValue
 * has no online check, so the total stays visible offline.
 */
using vBot.Core.Services;
using vBot.Core.Utils;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class RunningTickCounter : IStatistic
{
    public string Name => "total_kill_count";
    public string Label => LocalizationService.Translate("Kills");
    public StatisticsGroup Group => StatisticsGroup.Live;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    private int _currentValue;

    public object GetValue()
    {
        return _currentValue;
    }

    public void Reset()
    {
        _currentValue = 0;
    }

    public void Initialize()
    {
        SubscribeEvents();
    }

    private void SubscribeEvents()
    {
        EventBus.AddEventHandler("CreatureKillCount", OnCreatureKilled);
    }

    private void OnCreatureKilled()
    {
        // Kills reported while BotHelpers.BotIsOn() is false are ignored, so the total covers only
        // the time the bot is running.
        if (!BotHelpers.BotIsOn())
            return;

        _currentValue += 1;
    }
}
