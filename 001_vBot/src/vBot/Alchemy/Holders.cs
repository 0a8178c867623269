using vBot.Core;
using vBot.Core.Objects;

// The Alchemy part's helpers under made-up or other names: each forwards to what it stands for
// in one line, or has the plainest body its callers need.

namespace vBot.Alchemy
{
    internal static class GameSession
    {
        internal static Player Player => Game.Player;

        internal static Player GetPlayer() => Game.Player;

        internal static Player GetLocalPlayer() => Game.Player;
    }

    /// <summary>Lines for the user in the bot's log.</summary>
    internal static class ChatLogger
    {
        internal static void Log(string text) => vBot.Core.Log.Notify(LogCategory.Alchemy, text);
    }

    /// <summary>Warnings for the user in the bot's log.</summary>
    internal static class AlertService
    {
        internal static void Show(string text) => vBot.Core.Log.Warn(LogCategory.Alchemy, text);
    }

    internal static class TextExtensions
    {
        /// <summary>The translation table is not here, so a text stays as it is.</summary>
        internal static string Localization(this string text) => text;
    }
}
