// What the renlaTra half's calculators read: the online state, the player (its level stands for
// the "magic level", its experience percent for the level percent, its experience as a running
// total over the levels), the bot's run state, the events (through StatisticsEvents) and label
// translation (a key is its own text).
using vBot.Core.Event;
using vBot.Core.Objects;

namespace vBot.Core.Services
{
    internal static class LocalizationService
    {
        public static string Translate(string key) => Language.GetString(key);
    }

    internal static class EnvironmentGuard
    {
        public static bool IsOnline() => Game.Ready && Game.Player != null;
    }

    internal static class EventBus
    {
        public static void AddEventHandler(string name, Action handler) => vBot.Statistics.StatisticsEvents.Subscribe(name, handler);

        public static void AddEventHandler<T>(string name, Action<T> handler) => vBot.Statistics.StatisticsEvents.Subscribe(name, handler);
    }

    internal static class player
    {
        public static PlayerValues Me { get; } = new PlayerValues();
    }

    internal sealed class PlayerValues
    {
        private int _lastHealth;
        private long _damageTaken;

        public byte MagicLevel() => Game.Player?.Level ?? 0;

        public double MagicLevelPercent(bool clamp) => Game.Player == null ? 0 : PlayerExperience.GetPercent(Game.Player, clamp);

        /// <summary>A running total: the experience of the levels passed (the level table's) plus the current level's.</summary>
        public ulong Experience() => Game.Player is not { } p ? 0
            : (ulong)(Enumerable.Range(1, Math.Max(0, p.Level - 1)).Sum(l => PlayerExperience.GetRequiredExperience(p, (byte)l)) + p.Experience);

        /// <summary>The health lost over the readings so far (each drop since the last reading).</summary>
        public long DamageTaken()
        {
            var health = Game.Player?.Health ?? 0;
            if (health < _lastHealth)
                _damageTaken += _lastHealth - health;
            _lastHealth = health;
            return _damageTaken;
        }
    }
}

namespace vBot.Core.Utils
{
    internal static class BotHelpers
    {
        public static bool BotIsOn() => Kernel.Bot.Running;
    }
}

namespace vBot.Statistics.Services
{
    internal static class LogService
    {
        public static void Log(string message) => vBot.Core.Log.Debug(message);
    }
}

namespace vBot.Statistics
{
    /// <summary>
    /// The statistics' event names and the core events (EventManager) they stand for; a name not
    /// listed is the core event's own name.
    /// </summary>
    internal static class StatisticsEvents
    {
        private static readonly Dictionary<string, string> CoreNames = new()
        {
            ["BotStarted"] = "OnStartBot",
            ["BotStopped"] = "OnStopBot",
            ["SessionStarted"] = "OnEnterGame",
            ["MagicLevelChanged"] = "OnLevelUp",
            ["ItemLooted"] = "OnPickupItem",
            ["SP loot"] = "OnPickupItem",
            ["OnNewGold"] = "OnPickupGold",
            ["CreatureKillCount"] = "OnKillMonster",
        };

        public static void Subscribe(string name, Delegate handler) =>
            EventManager.SubscribeEvent(CoreNames.TryGetValue(name, out var core) ? core : name, handler);
    }
}
