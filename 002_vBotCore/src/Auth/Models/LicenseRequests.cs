/*
 * Plain JSON bodies for three license calls: account sign-up, session check and feature check.
 * Newtonsoft.Json writes each property under the lower-camel key in its JsonProperty attribute,
 * not under the C# property name. Every request carries a nonce, and the feature check also
 * carries a challenge string alongside the token.
 */
using Newtonsoft.Json;

namespace vBot.Core.Auth.Models
{
    /// <summary>
    /// Renaming a property leaves the JSON key as it was; only a change to the attribute string
    /// changes the key on the wire.
    /// </summary>
    public class SignUpRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("inviteCode")]
        public string InviteCode { get; set; }

        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }

        [JsonProperty("nonce")]
        public string Nonce { get; set; }

        [JsonProperty("botVersion")]
        public string BotVersion { get; set; }
    }

    public class SessionRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("nonce")]
        public string Nonce { get; set; }
    }

    public class FeatureCheckRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("nonce")]
        public string Nonce { get; set; }

        [JsonProperty("feature")]
        public string Feature { get; set; }

        [JsonProperty("challenge")]
        public string Challenge { get; set; }
    }
}
