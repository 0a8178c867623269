using vBot.Core.Objects;

// What the bot run loop (Bot.cs) calls on the rest of the program.

namespace vBot.Core
{
    public static class Globals
    {
        /// <summary>The character is in the game world.</summary>
        public static bool IsConnected => Game.Ready;

        /// <summary>
        /// The teardown Stop runs on every stop: it closes no link of the game session (the
        /// proxy's server and client links stay, the character stays in the world). Nothing of
        /// the bot's own connects in this build, so there is nothing to close.
        /// </summary>
        public static void Disconnect(bool reconnect) { }

        /// <summary>Nothing of the bot's own stays open in this build.</summary>
        public static void CloseBot() { }
    }

    /// <summary>No tool windows are opened by the bot in this build yet.</summary>
    public static class ToolManager
    {
        public static void Clear() { }
    }

    /// <summary>No chat is queued by the bot in this build yet.</summary>
    public static class Chat
    {
        public static void Flush(object target) { }
    }

    public static partial class GameData
    {
        public static Player GetCurrentPlayer() => Game.Player;

        /// <summary>
        /// Ends the player's walk at the position. No movement packet is known to the network
        /// layer yet, so only the player's own record changes.
        /// </summary>
        public static void StopMovement(Player player, Position position, bool send, bool local)
        {
            player.Movement.Moving = false;
            player.Movement.HasDestination = false;
            player.Movement.Source = position;
            player.Position = position;
        }
    }

    /// <summary>The main window's status line; the window shows the status event.</summary>
    public static class MainForm
    {
        public static StatusText Fusker { get; } = new StatusText();
    }

    public class StatusText
    {
        public void SetText(string text) => Log.Status(text);
    }

    public static class StartupLogger
    {
        public static void Error(string message) => Log.Error(message);
    }
}

// Named by Bot.cs's usings; their files are not in the build yet.
namespace vBot.Core.AgentManager { }

namespace vBot.Core.Network.Handler.Agent.Action { }
