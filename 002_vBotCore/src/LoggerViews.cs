using System.Collections.Concurrent;
using vBot.Core.Event;

namespace vBot.Core
{
    /// <summary>
    /// The log views (021's log panel) register their handlers here under a name; every line that
    /// reaches the event feed is handed to them. A handler registered again under the same name
    /// replaces the earlier one.
    /// </summary>
    public static partial class Logger
    {
        private static readonly ConcurrentDictionary<string, Action<string, LogLevel, LogCategory>> entryHandlers = new();
        private static readonly ConcurrentDictionary<string, Action<string, LogLevel>> textHandlers = new();
        private static readonly ConcurrentDictionary<string, Action> clearHandlers = new();
        private static int initialized;

        /// <summary>Hooks the main window's "OnClearLogs" event to the clear handlers, once.</summary>
        public static void Initialize()
        {
            if (Interlocked.Exchange(ref initialized, 1) == 0)
                EventManager.SubscribeEvent("OnClearLogs", new Action(Clear));
        }

        public static void Register(string name, Action<string, LogLevel, LogCategory> handler) => entryHandlers[name] = handler;

        public static void Register(string name, Action<string, LogLevel> handler) => textHandlers[name] = handler;

        public static void RegisterClear(string name, Action handler) => clearHandlers[name] = handler;

        public static void Clear()
        {
            foreach (var handler in clearHandlers.Values)
                handler();
        }

        /// <summary>
        /// A line without a category (General) goes to the handlers that tell it from the text,
        /// when there are any; the others get it with its category.
        /// </summary>
        internal static void Dispatch(string message, LogLevel level, LogCategory category)
        {
            if (category == LogCategory.General && !textHandlers.IsEmpty)
            {
                foreach (var handler in textHandlers.Values)
                    handler(message, level);
                return;
            }

            foreach (var handler in entryHandlers.Values)
                handler(message, level, category);
        }

        public static void Log(LogCategory category, string message) => vBot.Core.Log.Notify(category, message);
        public static void Notify(object message) => vBot.Core.Log.Notify(message);
        public static void WriteLine(LogCategory category, string message) => vBot.Core.Log.Notify(category, message);
        public static void Exception(LogLevel level, string message) => vBot.Core.Log.Write(level, message);
    }
}
