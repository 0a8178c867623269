using vBot.Core;

namespace vBot.Log
{
    /// <summary>
    /// The log view's settings: the category toggles are the core's LogFilterState (loaded from
    /// the settings on first use); SaveToFile is the setting "Log.SaveToFile".
    /// </summary>
    public static class LogSettings
    {
        static LogSettings() => LogFilterState.LoadFromConfig();

        public static bool SaveToFile
        {
            get => GlobalConfig.Get("Log.SaveToFile", false);
            set => GlobalConfig.Set("Log.SaveToFile", value);
        }

        public static bool IsEnabled(LogCategory category) => LogFilterState.IsEnabled(category);
    }

    /// <summary>
    /// Stand-in for the part's resource strings, whose values are gone: each returns its own name.
    /// </summary>
    internal static class Localization
    {
        internal static string LogTab => nameof(LogTab);
    }
}
