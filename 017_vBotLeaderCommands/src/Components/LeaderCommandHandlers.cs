using vBot.Core;
using vBot.Core.Objects;
using vBot.Players;

namespace vBot.LeaderCommands.Components
{
    /// <summary>
    /// The commands the leader (PlayerConfig "leader_commands.leader.name") sends in a private
    /// message: "start" and "stop" run and stop the bot, "trace" follows the leader, "notrace"
    /// stops following. Messages from anyone else, in other channels, or other texts do nothing.
    /// </summary>
    public static class LeaderCommandHandlers
    {
        public static void RunLeaderCommand(string sender, string message, ChatType type)
        {
            if (!IsFromLeader(sender, type))
                return;

            switch ((message ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "start":
                    Kernel.Bot.Start();
                    break;
                case "stop":
                    Kernel.Bot.Stop();
                    break;
                case "trace":
                    PlayerTraceBridge.StartTraceByName(sender.Trim());
                    break;
                case "notrace":
                    PlayerTraceBridge.StopTrace();
                    break;
                default:
                    return;
            }

            Logger.Log(LogCategory.Party, $"[Leader Commands Plugin] Ran \"{message.Trim()}\" from {sender}");
        }

        /// <summary>A private message whose sender is the set leader (names match ignoring case and surrounding spaces).</summary>
        public static bool IsFromLeader(string sender, ChatType type)
        {
            string leader = PlayerConfig.Get("leader_commands.leader.name", string.Empty);
            return type == ChatType.Private && !string.IsNullOrWhiteSpace(leader) && string.Equals(sender?.Trim(), leader, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace vBot.LeaderCommands
{
    /// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
    internal static class Translator
    {
        internal static void Translate(Control view, string language)
        {
        }
    }
}
