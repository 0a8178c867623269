/*
 * Describes one server entry as read from and written to JSON, with each property bound to a
 * snake_case name. When a property is absent from the JSON, deserialization keeps the initializer
 * value shown here, such as "Default" for the division. A stable identity key is derived from the
 * entry for use elsewhere.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace vBot.Core
{
    public partial class ServerConfig
    {
        [JsonPropertyName("version")]
        public int Version { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("server_name")]
        public string ServerName { get; set; } = string.Empty;

        [JsonPropertyName("division")]
        public string Division { get; set; } = "Default";

        /// <summary>
        /// Each key maps to its own list of host strings.
        /// </summary>
        [JsonPropertyName("hosts")]
        public Dictionary<string, List<string>> Hosts { get; set; } = new();

        [JsonPropertyName("port")]
        public int Port { get; set; } = 15779;

        [JsonPropertyName("servers")]
        public List<string> Servers { get; set; } = new();

        [JsonPropertyName("server_type")]
        public ServerType ServerType { get; set; }

        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("executable")]
        public string Executable { get; set; } = "Silkroad.exe";

        [JsonPropertyName("pk2_key")]
        public string Pk2Key { get; set; } = "169841";

        [JsonPropertyName("captcha")]
        public string Captcha { get; set; } = string.Empty;

        [JsonPropertyName("static_captcha")]
        public bool StaticCaptcha { get; set; }

        [JsonPropertyName("use_custom_paths")]
        public bool UseCustomPaths { get; set; }

        [JsonPropertyName("media_path")]
        public string MediaPath { get; set; } = string.Empty;

        [JsonPropertyName("data_path")]
        public string DataPath { get; set; } = string.Empty;

        /// <summary>
        /// Returns ServerName when it has non-whitespace content. Otherwise a null, empty or
        /// whitespace-only ServerName falls through to ServerConfigHelper with this instance.
        /// </summary>
        public string GetIdentityKey()
        {
            if (!string.IsNullOrWhiteSpace(ServerName))
                return ServerName;
            return ServerConfigHelper.GetIdentityKey(this);
        }
    }
}
