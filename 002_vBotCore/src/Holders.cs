using System.Reflection;
using System.Text.Json;
using vBot.Core.Event;

// Small helper classes the core's files call and no file declares; each forwards to what its
// callers show it stands for.

namespace vBot.Core
{
    internal static class Other
    {
        public static int TickCount => Environment.TickCount;
    }

    internal static class ExecutablePathProvider
    {
        public static string Get() => Application.StartupPath;
    }

    internal static class vBotData
    {
        public static string ProfileConfigDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "vBot");
    }

    internal static class AppHelper
    {
        public static string GetExecutingDirectory() => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }

    internal static class EnvironmentHelper
    {
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;
    }

    internal static class PathManager
    {
        public static class Paths
        {
            public static string GetAppDataPath() => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
    }

    internal static class StringUtils
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);
        public static string Concat(string a, string b) => string.Concat(a, b);
    }

    /// <summary>Script events are the core's events.</summary>
    internal static class ScriptEventRaiser
    {
        public static void Raise(string name, object[] args) => EventManager.FireEvent(name, args);
    }

    internal static class ScriptEvents
    {
        public static void Raise(string name) => EventManager.FireEvent(name);
    }

    internal static class SentinelSafe
    {
        public static void SafeCall(Action action)
        {
            try { action(); } catch { }
        }
    }

    internal static class ExceptionExtensions
    {
        public static string Details(this Exception exception) => exception.ToString();
    }

    internal static class JsonExtensions
    {
        public static string ToPrettyJson<T>(this T value) => JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true });
    }
}

namespace vBot.Core.CrossDll
{
    /// <summary>The dump writer's queue is written at shutdown; old dumps age out.</summary>
    internal static class ShutdownDumper
    {
        public static void WriteShutdownDump() => vBot.Core.Dump.DumpWriter.Shutdown();
        public static void CleanupOldDumps() => vBot.Core.Dump.DumpWriter.CleanupOldDumps();
    }
}

namespace vBot.Core.ProtocolDumper
{
    /// <summary>No shutdown dump is kept yet: the dump writer is not in the build.</summary>
    internal static class ShutdownDump
    {
        public static void WriteShutdownDump() { }
    }
}

namespace vBot.Core.Controls
{
    /// <summary>The theme's background colour.</summary>
    internal sealed class Singleton
    {
        public static readonly Singleton I = new();
        public Color BackgroundBrush => vBot.Core.Theming.VBotThemeManager.CurrentPalette.WindowBackground;
    }

    /// <summary>The theme's text colour.</summary>
    internal static class StaticBrush
    {
        public static Color TooltipBrush => vBot.Core.Theming.VBotThemeManager.CurrentPalette.PrimaryText;
    }

    /// <summary>Keeps SilentMessageFilter installed while the control lives.</summary>
    internal static class SilentMessageFilterHost
    {
        public static void Bind(Control control)
        {
            Application.AddMessageFilter(SilentMessageFilter.Instance);
            control.Disposed += (_, _) => Application.RemoveMessageFilter(SilentMessageFilter.Instance);
        }
    }
}
