/*
 * Holds the fields of a login request; the JsonProperty attributes fix the wire names email,
 * password, hwid, ip and botVersion, whatever the C# property names are.
 */
using Newtonsoft.Json;

namespace vBot.Core.Auth.Models
{
    public class LoginRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("hwid")]
        public string HardwareId { get; set; }

        [JsonProperty("ip")]
        public string IpAddress { get; set; }

        [JsonProperty("botVersion")]
        public string BotVersion { get; set; }
    }
}
