// What the vBot half's calculators read: the logged-in state, the player's skill points, loot and
// gold events (through StatisticsEvents), and label translation.
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Core.API
{
    internal static class Context
    {
        /// <summary>The loot risk the "Loot %" statistic shows; nothing in the world model measures it, so 0.</summary>
        public static double GetLootRiskPercentage() => 0;
    }
}

namespace vBot.Core.EventSystem
{
    internal static class LiveEventHandler
    {
        public static void Subscribe<T>(string name, Action<T> handler) => vBot.Statistics.StatisticsEvents.Subscribe(name, handler);
    }
}

namespace vBot.Statistics.Stats.Data
{
    internal static class Engine
    {
        public static bool IsLoggedIn => Game.Ready && Game.Player != null;
    }

    internal static class Loot
    {
        public static void Subscribe(string name, Action<InventoryItem> handler) => StatisticsEvents.Subscribe(name, handler);
    }

    /// <summary>Bots that count skill points themselves; none here, so callers read the player's.</summary>
    internal static class PluginManager
    {
        public static IEnumerable<SpBot> Bots => null;
    }

    internal sealed class SpBot
    {
        public SpBotSettings Settings { get; set; }
    }

    internal sealed class SpBotSettings
    {
        public string Type { get; set; }
        public object Data { get; set; }
    }

    internal static class TranslateExtensions
    {
        public static string Translate(this string key) => vBot.Core.Language.GetString(key);
    }
}

namespace vBot.Statistics.Stats.Data.Analyzes
{
    internal static class Hp
    {
        public static long BotSPGained(object data) => Convert.ToInt64(data);
    }
}

namespace vBot.Statistics
{
    internal static class Ingame
    {
        public static Player GetPlayer() => Game.Player;

        public static long GetPlayerSP(string name) => Game.Player != null && Game.Player.Name == name ? Game.Player.SkillPoints : 0;

        /// <summary>The plug-in's view.</summary>
        public static Control UC_PluginLoader() => Views.MainInstanceProvider.Instance;
    }
}
