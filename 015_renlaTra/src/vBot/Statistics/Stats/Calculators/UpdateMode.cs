/*
 * Defines two distinct update modes, Periodic and OnChange; the other three names are aliases
 * sharing those values.
 */
namespace vBot.Statistics.Stats.Calculators;

internal enum UpdateMode {
    Periodic,
    OnChange,
    UPDATE_PER_SECOND = Periodic,
    Live = Periodic,
    Static = OnChange
}
