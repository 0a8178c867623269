/*
 * Adds JSON-mapped locale and proxy fields to ServerConfig, plus read-only values derived from its
 * other members and static calls that pass through to ServerConfigManager and AppSettingsManager.
 * Several members are plain aliases: GatewayAddress and Ip return Host, Current returns Instance,
 * GetConfigFiles returns GetConfigNames, and SaveLastServerConfigName calls SetLastUsed. Changing
 * the source member therefore changes every alias. JsonIgnore keeps most derived values out of the
 * profile JSON.
 */
using System.Text.Json.Serialization;

namespace vBot.Core
{
    /// <summary>
    /// The profile API the program's start calls: the stored profiles live in ServerConfigManager,
    /// the last-used name in the application settings.
    /// </summary>
    public partial class ServerConfig
    {
        [JsonPropertyName("locale")]
        public string Locale { get; set; } = string.Empty;

        [JsonPropertyName("use_proxy")]
        public bool UseProxy { get; set; }

        [JsonPropertyName("proxy_address")]
        public string ProxyAddress { get; set; } = string.Empty;

        /// <summary>First host of the profile's division, else of any division.</summary>
        [JsonIgnore]
        public string Host => Hosts != null && Hosts.TryGetValue(Division ?? string.Empty, out var h) && h.Count > 0 ? h[0] : Hosts?.Values.SelectMany(v => v).FirstOrDefault();

        [JsonIgnore]
        public string GatewayAddress => Host;

        public string Ip => Host;

        [JsonIgnore]
        public string ClientPath => Path;

        [JsonIgnore]
        public string ClientType => ServerConfigManager.ToGameClientType(ServerType).ToString();

        /// <summary>
        /// A Version of 0 gives null; any other value gives its decimal text, so 188 gives "188".
        /// </summary>
        [JsonIgnore]
        public string ClientVersion => Version == 0 ? null : Version.ToString();

        [JsonIgnore]
        /// <summary>The chosen server profile (Kernel.ServerConfig).</summary>
        public static ServerConfig Instance => Kernel.ServerConfig;

        public static ServerConfig Current => Instance;

        public ServerType Service => ServerType;

        /// <summary>
        /// Falls back to Name when ServerName is null, empty or only whitespace.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(ServerName) ? Name : ServerName;

        public static bool Exists(string name) => ServerConfigManager.Exists(name);

        public static ServerConfig Load(string name) => ServerConfigManager.Get(name);

        public static bool HasConfigs() => ServerConfigManager.Any();

        public static string[] GetConfigNames() => ServerConfigManager.ConfigNames;

        public static string[] GetConfigFiles() => GetConfigNames();

        public static void Reload() => ServerConfigManager.Load();

        /// <summary>
        /// The last-used name is kept in the application settings, not in any profile.
        /// </summary>
        public static string GetLastServerName() => AppSettingsManager.LastSelectedServerConfig;

        public static void SetLastUsed(string name) => AppSettingsManager.LastSelectedServerConfig = name;

        public static void SaveLastServerConfigName(string name) => SetLastUsed(name);
    }
}
