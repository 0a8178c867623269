/*
 * Declares several static facades under other names that forward each call straight to Log, plus
 * one directory helper. Levels are mapped on the way: Trace goes to Debug; Info, Log(object),
 * WriteLine and WriteInfo go to Notify; and LogError and WriteError go to Error. FatalLogger
 * writes through Log.Crash with the level in brackets. None of these classes keep state or filter
 * messages.
 */
namespace vBot.Core
{
    // Other names under which callers reach the log; each forwards to Log, which holds the logic.

    public static partial class Logger
    {
        /// <summary>
        /// Inside Logger the Log class must be named in full as vBot.Core.Log, because Logger's own
        /// Log methods would otherwise hide it.
        /// </summary>
        public static void Debug(object message) => vBot.Core.Log.Debug(message);
        public static void Debug(LogCategory category, object message) => vBot.Core.Log.Debug(category, message);
        /// <summary>
        /// Trace has no level of its own and writes at Debug.
        /// </summary>
        public static void Trace(object message) => vBot.Core.Log.Debug(message);
        public static void LogError(object message) => vBot.Core.Log.Error(message);
        public static void Info(object message) => vBot.Core.Log.Notify(message);
        public static void Info(LogCategory category, object message) => vBot.Core.Log.Notify(category, message);
        public static void Warn(object message) => vBot.Core.Log.Warn(message);
        public static void Error(object message) => vBot.Core.Log.Error(message);
        public static void Log(object message) => vBot.Core.Log.Notify(message);
        public static void Log(LogLevel level, string message) => vBot.Core.Log.Write(level, message);
        public static void Log(LogCategory category, object message) => vBot.Core.Log.Notify(category, message);
        public static void Write(LogCategory category, string message) => vBot.Core.Log.Write(category, message);
        public static void WriteLine(object message) => vBot.Core.Log.Notify(message);
        public static void WriteInfo(object message) => vBot.Core.Log.Notify(message);
        public static void WriteError(object message) => vBot.Core.Log.Error(message);
        /// <summary>
        /// Not a logging call: this creates the directory and any missing parents, and does nothing
        /// when it already exists.
        /// </summary>
        public static void EnsureDirectory(string path) => Directory.CreateDirectory(path);
    }

    public static class AppLogger
    {
        public static void Debug(object message) => Log.Debug(message);
    }

    public static class DebugLogger
    {
        /// <summary>
        /// Named in full for the same reason as in Logger: this class's own Log method would hide
        /// the Log class.
        /// </summary>
        public static void Log(object message) => vBot.Core.Log.Debug(message);
    }

    public static class ErrorLogger3
    {
        public static void Log(object message) => vBot.Core.Log.Error(message);
    }

    /// <summary>Where Log sends errors: the fatal log file.</summary>
    public static class FatalLogger
    {
        /// <summary>
        /// The level is put in brackets before the message; for example, level Error with message
        /// "x" writes "[Error] x".
        /// </summary>
        public static void Write(LogLevel level, string message) => Log.Crash($"[{level}] {message}");
    }
}

namespace vBot.Core.Logging
{
    public static class NnLogger
    {
        /// <summary>
        /// NnLogger has no Debug; its Info goes to Notify, and Warn keeps the category.
        /// </summary>
        public static void Info(object message) => Log.Notify(message);
        public static void Info(LogCategory category, object message) => Log.Notify(category, message);
        public static void Warn(LogCategory category, object message) => Log.Warn(category, message);
        public static void Error(object message) => Log.Error(message);
    }
}
