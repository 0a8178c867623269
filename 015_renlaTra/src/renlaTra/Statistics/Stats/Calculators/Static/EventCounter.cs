/*
 * Counts SessionStarted events. The count is shown while online; 0 is shown otherwise.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class EventCounter : IStatistic
{
    public string Name => "session_number";
    public string Label => LocalizationService.Translate("Session");
    public StatisticsGroup Group => StatisticsGroup.Session;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    int _sessionReset;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return 0;

        return _sessionReset;
    }

    public void Reset()
    {
        // Clearing the count does not require being online. The next SessionStarted starts the
        // count again from 1.
        _sessionReset = 0;
    }

    public void Initialize()
    {
        EventBus.AddEventHandler("SessionStarted", OnSessionStarted);
    }

    private void OnSessionStarted()
    {
        _sessionReset += 1;
    }
}
