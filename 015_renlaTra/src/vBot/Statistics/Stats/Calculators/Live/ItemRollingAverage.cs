/*
 * Estimates items looted per hour. Two loot subscriptions bump a running total, and each GetValue
 * call stores the total's growth since the previous call in the next slot of a 60-slot ring
 * buffer, which Initialize must allocate first.
 */
using System.Linq;
using vBot.Core.Objects;
using vBot.Statistics.Stats.Data;

namespace vBot.Statistics.Stats.Calculators.Live;

internal class ItemRollingAverage : IStatistic
{
    private int _currentIndex = -1;
    private int _totalItemsLooted;

    private int _lastTotalItems;
    private int[] _itemsLootedValues;
    public string Name => "ITEMSPERHOUR";
    public string Label => "Items/hour".Translate();
    public StatisticsGroup Group => StatisticsGroup.LOOT;
    public string ValueFormat => "Items/hour = {0}";
    public UpdateMode UpdateType => UpdateMode.UPDATE_PER_SECOND;

    public object GetValue()
    {
        if (!Engine.IsLoggedIn) return 0;

        if (++_currentIndex >= _itemsLootedValues.Length) _currentIndex = 0;
        _itemsLootedValues[_currentIndex] = _totalItemsLooted - _lastTotalItems;
        _lastTotalItems = _totalItemsLooted;

        // Each slot counts as one second: 120 items across the 60 slots average 2 per slot, and 2
        // times 3600 gives 7200.
        return (double)(_itemsLootedValues.Sum() / (double)_itemsLootedValues.Length) * 3600;
    }

    public void Reset()
    {
        _lastTotalItems = 0;
        _itemsLootedValues = new int[60];
        _totalItemsLooted = 0;
    }


    public void Initialize()
    {
        _itemsLootedValues = new int[60];

        Loot.Subscribe("SP loot", _ => ++_totalItemsLooted);
        Loot.Subscribe("Obtido", _ => ++_totalItemsLooted);
    }
}
