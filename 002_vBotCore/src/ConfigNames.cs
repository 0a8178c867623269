namespace vBot.Core;

// Other names under which callers reach the settings stores; each forwards to the store that holds
// the logic (AppSettingsManager, PlayerConfig, ServerConfigManager).

/// <summary>The character's settings (PlayerConfig), in use when a character was named at start.</summary>
public static class BotCharConfig
{
    public static bool IsEnabled => !string.IsNullOrEmpty(Kernel.SpecifiedCharacter);
    public static void Load() => PlayerConfig.Load(Kernel.SpecifiedCharacter);
    /// <summary>A key the character's file holds.</summary>
    public static bool IsCharacterKey(string key) => PlayerConfig.Exists(key);
    public static bool Exists(string key) => PlayerConfig.Exists(key);
    public static T Get<T>(string key, T defaultValue = default) => PlayerConfig.Get(key, defaultValue);
    public static TEnum GetEnum<TEnum>(string key, TEnum defaultValue = default) where TEnum : struct => PlayerConfig.GetEnum(key, defaultValue);
    public static void Set<T>(string key, T value) => PlayerConfig.Set(key, value);
    public static T[] GetArray<T>(string key, char delimiter, StringSplitOptions options) => PlayerConfig.GetArray<T>(key, delimiter);
    public static void SetArray<T>(string key, IEnumerable<T> values, string delimiter) => PlayerConfig.SetArray(key, values, delimiter);
}

public static class SettingsManager
{
    public static void Save() => AppSettingsManager.Save();
}

public static class ConfigManager
{
    public static void FlushNow() => AppSettingsManager.Save();
    public static string GetUserConfigPath() => AppSettingsManager.ConfigPath;
    public static void ReloadFromDisk() => AppSettingsManager.Reload();
}

public static partial class FileManager
{
    public static void Save() => PlayerConfig.Save();
    public static bool Exists(string path) => File.Exists(path);
}

/// <summary>The window layout file that profiles carry; nothing keeps it in memory.</summary>
public static class UIConfig
{
    public static string GetUserConfigPath() => Path.Combine(AppContext.BaseDirectory, "uiconfig.json");
    public static void Save() { }
    public static void Init() { }
}

public static class ServerConfigs
{
    public static ServerConfig GetLastUsed() => ServerConfigManager.Get(AppSettingsManager.LastSelectedServerConfig);
}

public static class ServerConfigHelper
{
    /// <summary>ServerName, else the first host, else the profile's name.</summary>
    public static string GetIdentityKey(ServerConfig config) => config == null ? null : !string.IsNullOrWhiteSpace(config.ServerName) ? config.ServerName : !string.IsNullOrWhiteSpace(config.Host) ? config.Host : config.Name;
    public static string GetIdentityKey(ServerConfig config, string fallback) => GetIdentityKey(config) ?? fallback;
}

/// <summary>The server part of the character settings' file names.</summary>
public static class CorServerFolderNames
{
    public static string Current => Resolve(Kernel.ServerConfig, Kernel.ServerConfig?.GetIdentityKey());
    public static string Resolve(ServerConfig server, string name) => string.IsNullOrWhiteSpace(name) ? "default" : name;
}

/// <summary>Setting values kept encrypted, in PayloadCipher's "v2:" envelope.</summary>
public static class ConfigEncryption
{
    public static string Encrypt(string value) => vBot.Core.Security.PayloadCipher.Encrypt(value);
    public static string Decrypt(string value) => vBot.Core.Security.PayloadCipher.Decrypt(value);
    public static bool IsEncrypted(string value) => value != null && value.StartsWith("v2:", StringComparison.Ordinal);
}
