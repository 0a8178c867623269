namespace vBot.Core
{
    public static partial class AppSettingsManager
    {
        /// <summary>Like Load, with the settings file given.</summary>
        public static void Load(string filePath)
        {
            _configPath = filePath;
            _saveTimer = new System.Timers.Timer(500) { AutoReset = false };
            _saveTimer.Elapsed += (s, e) => { Save(); };
            _config = new JsonConfig(_configPath);
        }

        /// <summary>The value stored under the dotted key, if there is one.</summary>
        public static bool TryGetNestedValue(string key, out object value)
        {
            value = null;
            if (_config == null || !_config.Exists(key)) return false;
            value = _config.Get<string>(key, null);
            return true;
        }
    }
}
