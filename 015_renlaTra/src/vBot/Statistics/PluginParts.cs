// The small helpers the plug-in class (_main.cs) calls: its state hooks, its log line and its
// translation, which has no texts here (a key is its own text).
namespace vBot.Statistics.Forms
{
    internal static class Variables
    {
        public static void Start(PluginState state) => state.LoadSettings();

        public static void Stop(PluginState state) => state.ClearState();
    }

    internal static class Methods
    {
        public static void INGAME_MAIN_EVENT_FIRE(PluginState state) => state.Publish();
    }

    internal static class Designer
    {
        public static void Init_Components(PluginState state) { }
    }
}

namespace vBot.Statistics.Objects
{
    internal static class Log
    {
        public static void Write(string message) => vBot.Core.Log.Debug(message);
    }
}

namespace vBot.Statistics.Properties
{
    internal static class Translation
    {
        public static string TranslateView(vBot.Core.Plugins.IPlugin plugin) => plugin.DisplayName;
    }
}

namespace vBot.Statistics
{
    internal static class Language
    {
        public static string Default() => "English";

        public static void SetValue(string key, string language) { }
    }
}
