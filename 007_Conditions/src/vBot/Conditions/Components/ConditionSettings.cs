/*
 * Top-level settings for the condition system, serialized to JSON: switches for the system,
 * logging and alerts, a global check interval, a log file path and the list of conditions.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace vBot.Conditions.Components
{
    /// <summary>
    /// Represents the settings for the condition system
    /// </summary>
    public partial class ConditionSettings
    {
        [JsonPropertyName("Enabled")]
        public bool Enabled { get; set; } = false;
        
        [JsonPropertyName("LoggingEnabled")]
        public bool LoggingEnabled { get; set; } = true;
        
        [JsonPropertyName("VisualAlertsEnabled")]
        public bool VisualAlertsEnabled { get; set; } = false;
        
        [JsonPropertyName("SoundAlertsEnabled")]
        public bool SoundAlertsEnabled { get; set; } = false;
        
        [JsonPropertyName("GlobalCheckIntervalMs")]
        public int GlobalCheckIntervalMs { get; set; } = 500;
        
        /// <summary>
        /// A relative path, so it resolves against the process's current working directory.
        /// </summary>
        [JsonPropertyName("LogFilePath")]
        public string LogFilePath { get; set; } = "conditions_log.txt";
        
        /// <summary>
        /// Each entry is a full Condition, so its trigger state is saved along with these settings.
        /// </summary>
        [JsonPropertyName("Conditions")]
        public List<Condition> Conditions { get; set; } = new List<Condition>();
    }
}
