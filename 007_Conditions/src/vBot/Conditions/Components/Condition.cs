/*
 * Holds one rule as JSON data: a condition type compared by an operator against one or two string
 * values, and the actions to run on a match, given as action types with a parameter bag or as
 * ordered steps, plus timing and trigger state.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace vBot.Conditions.Components
{
    /// <summary>
    /// Represents a condition that can trigger actions
    /// </summary>
    public partial class Condition
    {
        [JsonPropertyName("Id")]
        public int Id { get; set; }
        
        [JsonPropertyName("Name")]
        public string Name { get; set; } = string.Empty;
        
        [JsonPropertyName("Enabled")]
        public bool Enabled { get; set; } = true;
        
        [JsonPropertyName("Type")]
        public ConditionType Type { get; set; }
        
        [JsonPropertyName("Operator")]
        public ConditionOperator Operator { get; set; }
        
        [JsonPropertyName("Value")]
        public string Value { get; set; } = string.Empty;
        
        [JsonPropertyName("SecondaryValue")]
        public string SecondaryValue { get; set; } = string.Empty;
        
        [JsonPropertyName("Actions")]
        public List<ActionType> Actions { get; set; } = new List<ActionType>();
        
        /// <summary>
        /// Nullable, so a JSON null replaces the empty default; System.Text.Json reads each object
        /// value back as a JsonElement rather than its original type.
        /// </summary>
        [JsonPropertyName("ActionParameters")]
        public Dictionary<string, object>? ActionParameters { get; set; } = new Dictionary<string, object>();
        
        /// <summary>
        /// Also nullable, so a JSON null here leaves no list and readers must check before
        /// iterating.
        /// </summary>
        [JsonPropertyName("ActionSteps")]
        public List<ActionStep>? ActionSteps { get; set; } = new List<ActionStep>();
        
        [JsonPropertyName("CheckIntervalMs")]
        public int CheckIntervalMs { get; set; } = 1000;
        
        [JsonPropertyName("DelayBeforeActionMs")]
        public int DelayBeforeActionMs { get; set; } = 0;
        
        [JsonPropertyName("OneTimeOnly")]
        public bool OneTimeOnly { get; set; } = false;
        
        /// <summary>
        /// Runtime state saved with the definition, so a saved true survives reloading.
        /// </summary>
        [JsonPropertyName("HasTriggered")]
        public bool HasTriggered { get; set; } = false;
        
        [JsonPropertyName("LastTriggered")]
        public DateTime? LastTriggered { get; set; }
        
        /// <summary>
        /// Local time taken when the object is built; deserialization replaces it only if the JSON
        /// carries a Created value.
        /// </summary>
        [JsonPropertyName("Created")]
        public DateTime Created { get; set; } = DateTime.Now;
    }
}
