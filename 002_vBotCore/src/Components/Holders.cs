// Small classes and members the Components files call and no file declares; each forwards to
// what its callers show it stands for.

namespace vBot.Core
{
    public static partial class Log
    {
        public static void AppendLine(string message) => Notify(message);
    }
}

namespace vBot.Core.Components
{
    internal static class Logger3
    {
        public static void Log(string message) => vBot.Core.Log.Warn(message);
        public static void Error(string message) => vBot.Core.Log.Error(message);
    }

    internal static class ErrorLogger
    {
        public static void Log(string message) => vBot.Core.Log.Error(message);
    }

    /// <summary>The app-wide switches the components read (app settings keys "vBot.*").</summary>
    internal static class vBotConfig
    {
        public static bool DiagnosticsMemory => GlobalConfig.Get("vBot.DiagnosticsMemory", false);
    }
}

namespace vBot.Core.Components.Scripting.Commands
{
    internal static class RadiusParser
    {
        public static bool TryParse(string text, ref int value) => int.TryParse(text, out value);
    }

    internal static class Throttle
    {
        public static void Sleep(int milliseconds) => Thread.Sleep(milliseconds);
    }
}
