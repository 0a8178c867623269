/*
 * Declares statistic groups and the contract each statistic exposes: naming, grouping, value
 * format, update mode, value retrieval, reset and initialization.
 */
using vBot.Statistics.Stats.Calculators;

namespace vBot.Statistics.Stats;

internal enum StatisticsGroup {
    Player,
    Loot,
    Enemy,
    Bot,
    SP,
    Live,
    Hunting,
    Session,
    Static,
    /// <summary>
    /// LOOT is an alias holding the same value as Loot.
    /// </summary>
    LOOT = Loot
}

internal interface IStatistic {
    string Name { get; }
    string Label { get; }
    StatisticsGroup Group { get; }
    string ValueFormat { get; }
    UpdateMode UpdateType { get; }
    object GetValue();
    void Reset();
    void Initialize();
}
