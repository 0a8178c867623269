/*
 * Turns chat lines into bot control commands. After RegisterChatHandler subscribes under the key
 * "pluginExtension", each message passes a chain of filters: at least one custom plugin is
 * enabled, the chat type is in a fixed set, the text before the first colon is one of four command
 * words, and the sender appears in the config array ChatBridge.AllowedNames. A command that passes
 * either starts or stops the bot through CommandDispatcher, refuses a pause, or logs the
 * character's position. Each outcome is reported through LogHub.LogToggle.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.CustomPlugins
{
    public static class ChatBridge
    {
        /// <summary>
        /// Set only after Subscribe succeeds. It blocks a second subscription and an Unsubscribe
        /// with nothing registered, and if Subscribe throws it stays false so a later call retries.
        /// </summary>
        private static bool _isFilteringEnabled;

        public static void RegisterChatHandler()
        {
            if (_isFilteringEnabled) return;

            try
            {
                ChatManager.Subscribe("pluginExtension", new Action<string, string, ChatType>(HandleChatMessage));

                LogHub.RaiseLogMessage("Console filtering for custom plugins enabled");
                _isFilteringEnabled = true;
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to register console filtering", ex);
            }
        }

        public static void UnregisterChatHandler()
        {
            if (!_isFilteringEnabled) return;

            try
            {
                // Passes the same key and a delegate to the same static method that registration
                // used.
                ChatManager.Unsubscribe("pluginExtension", new Action<string, string, ChatType>(HandleChatMessage));
                
                LogHub.RaiseLogMessage("Console filtering for custom plugins disabled");
                _isFilteringEnabled = false;
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to disable console filtering", ex);
            }
        }

        /// <summary>
        /// All exceptions are caught here, so nothing thrown while filtering or executing leaves
        /// the handler.
        /// </summary>
        private static void HandleChatMessage(string sender, string message, ChatType chatType)
        {
            try
            {
                if (!CustomPluginManager.IsAnyPluginEnabled()) return;
                if (!ShouldLogChatType(chatType)) return;

                string command = ExtractCommand(message);
                if (string.IsNullOrEmpty(command)) return;

                // The cheap command check runs before IsAllowedSender, so ordinary chat never
                // triggers the config read.
                if (!IsKnownCommand(command)) return;
                if (!IsAllowedSender(sender)) return;

                HandleCommand(command, sender);
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to log incoming chat message", ex);
            }
        }

        /// <summary>
        /// Any ChatType value outside these five is ignored.
        /// </summary>
        private static bool ShouldLogChatType(ChatType chatType)
        {
            return chatType == ChatType.Party ||
                   chatType == ChatType.Global ||
                   chatType == ChatType.Trade ||
                   chatType == ChatType.Local ||
                   chatType == ChatType.Guild;
        }

        /// <summary>
        /// For " start: now ", the trimmed text "start: now" has its colon at index 5, which gives
        /// "start". For ":start" the index is 0, so the whole string is kept and later rejected.
        /// Null or empty input yields an empty string.
        /// </summary>
        private static string ExtractCommand(string message)
        {
            if (string.IsNullOrEmpty(message)) return string.Empty;
            
            string cleaned = message.Trim();
            int colonIndex = cleaned.IndexOf(':');
            
            return (colonIndex > 0 ? cleaned.Substring(0, colonIndex) : cleaned).Trim();
        }

        /// <summary>
        /// string.Equals is ordinal and case-sensitive here, so "Start" or "START" is rejected.
        /// </summary>
        private static bool IsKnownCommand(string command)
        {
            return string.Equals(command, "start") ||
                   string.Equals(command, "stop") ||
                   string.Equals(command, "pause") ||
                   string.Equals(command, "pos");
        }

        /// <summary>
        /// Unlike the command match, the name match ignores case. The config is read on every call,
        /// and a read failure or a null array is caught and denies the sender.
        /// </summary>
        private static bool IsAllowedSender(string sender)
        {
            if (string.IsNullOrEmpty(sender)) return false;

            try
            {
                return GlobalConfig.GetArray<string>("ChatBridge.AllowedNames")
                    .Any(name => string.Equals(name, sender, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to read allowed chat names", ex);
                return false;
            }
        }

        /// <summary>
        /// Callers pass only one of the four known words. Any other text matches no branch and does
        /// nothing.
        /// </summary>
        private static void HandleCommand(string command, string sender)
        {
            if (string.IsNullOrEmpty(command)) return;

            try
            {
                if (string.Equals(command, "start"))
                {
                    StartBot(sender);
                }
                else if (string.Equals(command, "stop"))
                {
                    StopBot(sender);
                }
                else if (string.Equals(command, "pause"))
                {
                    PauseBot(sender);
                }
                else if (string.Equals(command, "pos"))
                {
                    ReportPosition(sender);
                }
            }
            catch (Exception ex)
            {
                LogHub.LogError(string.Concat("Failed to handle command '", command, "'"), ex);
            }
        }

        private static void StartBot(string sender)
        {
            try
            {
                // If the bot is already running, Execute is skipped and the request is logged as a
                // failed toggle. StopBot mirrors this when the bot is not running.
                if (BotProvider.GetBot().Running)
                {
                    LogHub.LogToggle("Start (already running)", sender, false);
                    return;
                }

                CommandDispatcher.Execute("start");
                LogHub.LogToggle("Start", sender, true);
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to start the bot", ex);
                LogHub.LogToggle("Start", sender, false);
            }
        }

        private static void StopBot(string sender)
        {
            try
            {
                if (!BotProvider.GetBot().Running)
                {
                    LogHub.LogToggle("Stop (not running)", sender, false);
                    return;
                }

                CommandDispatcher.Execute("stop");
                LogHub.LogToggle("Stop", sender, true);
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to stop the bot", ex);
                LogHub.LogToggle("Stop", sender, false);
            }
        }

        /// <summary>
        /// Pause is always reported as failed, and no call is made to the bot.
        /// </summary>
        private static void PauseBot(string sender)
        {
            try
            {
                LogHub.LogToggle("Pause", sender, false);
                LogHub.RaiseLogMessage("Pausing is not supported through chat");
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to handle pause command", ex);
                LogHub.LogToggle("Pause", sender, false);
            }
        }

        private static void ReportPosition(string sender)
        {
            try
            {
                // Each early exit logs its own reason in the action text, so a failed request
                // shows why it failed.
                if (!CharacterProvider.IsInGame())
                {
                    LogHub.LogToggle("Position (not in game)", sender, false);
                    return;
                }

                Player player = CharacterProvider.GetCharacter();
                if (player == null)
                {
                    LogHub.LogToggle("Position (no character)", sender, false);
                    return;
                }

                // Only X and Y of Movement.Source are reported. The position goes both to the
                // plain log and to the toggle record.
                Position position = player.Movement.Source;
                string coordinates = $"X: {position.X}, Y: {position.Y}";

                LogHub.RaiseLogMessage(string.Concat("Position requested by ", sender, ": ", coordinates));
                LogHub.LogToggle("Position " + coordinates, sender, true);
            }
            catch (Exception ex)
            {
                LogHub.LogError("Failed to report position", ex);
                LogHub.LogToggle("Position", sender, false);
            }
        }
    }
}
