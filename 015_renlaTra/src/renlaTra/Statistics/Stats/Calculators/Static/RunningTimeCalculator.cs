/*
 * Accumulates how long the bot has been running and formats it as hours:minutes:seconds. _time
 * holds elapsed ticks, and _addTime marks the last moment already counted. GetValue and the stop
 * handler each add the span since _addTime and then move the mark forward, so no interval is
 * counted twice.
 */
using vBot.Core.Services;
using vBot.Core.Utils;

namespace vBot.Statistics.Stats.Calculators.Static;

/// <summary>
/// Bot running time calculator. (eg 01:52:00)
/// </summary>
internal class RunningTimeCalculator : IStatistic
{
    public string Name => "time";
    public string Label => LocalizationService.Translate("Live time");
    public StatisticsGroup Group => StatisticsGroup.Static;
    public string ValueFormat => "00:00:00";
    public UpdateMode UpdateType => UpdateMode.Static;

    long _time, _addTime, _curTime;
    bool _isOnline;

    public object GetValue()
    {
        _curTime = DateTime.Now.Ticks;

        // first start => in case _addTime is not set yet
        _addTime = _addTime == 0 ? _curTime : _addTime;

        // Time is added only while running. When stopped, the mark still moves, so a pause is
        // never counted later.
        if (_isOnline)
            _time += _curTime - _addTime;

        _addTime = _curTime;

        var time = new TimeSpan(_time);

        // Hours are not capped at 24: 26 h 3 min 5 s shows as 26:03:05.
        return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
    }

    public void Reset()
    {
        _time = 0;
        _curTime = 0;
        _isOnline = BotHelpers.BotIsOn();
        // A zero mark makes the next GetValue start counting from that call.
        _addTime = 0;
    }

    public void Initialize()
    {
        _time = 0;
        _addTime = DateTime.Now.Ticks;
        _curTime = _addTime;
        _isOnline = BotHelpers.BotIsOn();

        EventBus.AddEventHandler("BotStarted", OnBotStarted);
        EventBus.AddEventHandler("BotStopped", OnBotStopped);
    }

    private void OnBotStarted()
    {
        _isOnline = true;
        _addTime = DateTime.Now.Ticks;
    }

    private void OnBotStopped()
    {
        if (!_isOnline)
            return;

        var curTime = DateTime.Now.Ticks;

        if (_addTime != 0)
            _time += curTime - _addTime;

        _addTime = curTime;
        _isOnline = false;
    }
}
