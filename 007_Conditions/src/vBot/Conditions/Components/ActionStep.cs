using System;
using System.Text.Json.Serialization;

namespace vBot.Conditions.Components
{
    /// <summary>
    /// Represents a single action step in a sequence of actions
    /// </summary>
    public partial class ActionStep
    {
        [JsonPropertyName("Action")]
        public ActionType Action { get; set; }
        
        [JsonPropertyName("Value")]
        public string Value { get; set; } = string.Empty;
        
        /// <summary>
        /// Empty by default, as is Value.
        /// </summary>
        [JsonPropertyName("PlayerName")]
        public string PlayerName { get; set; } = string.Empty;
        
        /// <summary>
        /// Whole seconds, unlike the millisecond fields on Condition; defaults to 0.
        /// </summary>
        [JsonPropertyName("WaitAfterSeconds")]
        public int WaitAfterSeconds { get; set; } = 0;
    }
}
