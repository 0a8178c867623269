using System;

namespace vBot.CustomPlugins
{
    /// <summary>
    /// Centralized logging helper used by custom plugins.
    /// </summary>
    public static class LogHub
    {
        /// <summary>
        /// Raised for every message written through this helper.
        /// </summary>
        public static event Action<string> LogMessage;

        /// <summary>
        /// Passes a message to all <see cref="LogMessage"/> subscribers.
        /// </summary>
        /// <param name="message">Message text.</param>
        public static void RaiseLogMessage(string message)
        {
            // If one subscriber throws, any later subscribers in the list are skipped. Callers
            // never see the exception.
            try
            {
                LogMessage?.Invoke(message);
            }
            catch (Exception)
            {
                // Ignore logging exceptions
            }
        }

        /// <summary>
        /// Emits a formatted informational message.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="args">Format arguments.</param>
        public static void LogFormat(string format, params object[] args)
        {
            try
            {
                // A bad format string or too few arguments falls back to the raw format with a
                // "[FORMAT] " prefix, and the arguments are dropped.
                RaiseLogMessage(string.Format(format, args));
            }
            catch (Exception)
            {
                RaiseLogMessage("[FORMAT] " + format);
            }
        }

        /// <summary>
        /// Emits an error message.
        /// </summary>
        /// <param name="errorMessage">Human-readable description of the error.</param>
        /// <param name="ex">Optional exception whose message is appended.</param>
        public static void LogError(string errorMessage, Exception ex = null)
        {
            // Only ex.Message is appended, giving lines like "ERROR: Failed to start the bot -
            // <message>".
            RaiseLogMessage(ex != null ? $"ERROR: {errorMessage} - {ex.Message}" : $"ERROR: {errorMessage}");
        }

        public static void LogEntry(string mobile, string level, string type)
        {
            LogFormat("{0} [{1}] {2}", mobile, level, type);
        }

        public static void LogToggle(string action, string sender, bool success)
        {
            string state = success ? "OK" : "FAILED";
            // Produces lines such as "Stop requested by <sender>: FAILED".
            LogFormat("{0} requested by {1}: {2}", action, sender, state);
        }

        public static void LogInfo(string message)
        {
            RaiseLogMessage("[INFO] " + message);
        }

        public static void LogWarning(string message)
        {
            RaiseLogMessage("[WARN] " + message);
        }

        public static void LogDebug(string message)
        {
            RaiseLogMessage("[DEBUG] " + message);
        }
    }
}
