using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace vBot.Conditions.Components
{
    /// <summary>
    /// The names ConditionManager uses for the stored fields; each forwards to the stored one, so
    /// the file keeps one shape. CooldownSeconds is the one field only the manager names.
    /// </summary>
    public partial class Condition
    {
        [JsonPropertyName("CooldownSeconds")]
        public int CooldownSeconds { get; set; }

        [JsonIgnore] public bool RunOnce { get => OneTimeOnly; set => OneTimeOnly = value; }
        [JsonIgnore] public bool Triggered { get => HasTriggered; set => HasTriggered = value; }
        [JsonIgnore] public DateTime? LastExecuted { get => LastTriggered; set => LastTriggered = value; }
        [JsonIgnore] public string Value2 { get => SecondaryValue; set => SecondaryValue = value; }
        [JsonIgnore] public Dictionary<string, object> Parameters { get => ActionParameters ??= new Dictionary<string, object>(); set => ActionParameters = value; }
        [JsonIgnore] public List<ActionType> ActionTypes { get => Actions ??= new List<ActionType>(); set => Actions = value; }
    }

    public partial class ActionStep
    {
        [JsonIgnore] public ActionType Type { get => Action; set => Action = value; }
        [JsonIgnore] public string SourceName { get => Value; set => Value = value; }
        [JsonIgnore] public string TargetName { get => PlayerName; set => PlayerName = value; }
        [JsonIgnore] public int DelaySeconds { get => WaitAfterSeconds; set => WaitAfterSeconds = value; }
    }

    public partial class ConditionSettings
    {
        [JsonIgnore] public int CheckInterval { get => GlobalCheckIntervalMs; set => GlobalCheckIntervalMs = value; }
        [JsonIgnore] public bool LogToFile { get => LoggingEnabled; set => LoggingEnabled = value; }
        [JsonIgnore] public string LogFileName { get => LogFilePath; set => LogFilePath = value; }
    }

    public enum ConditionOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Between,
        Contains,
        IsTrue,
        IsFalse
    }

    /// <summary>
    /// What a step does. A step's SourceName is its argument: the item id (before any '|') for
    /// UseItem and EquipItem, the script path for LoadScript, the text for Notify, the seconds for
    /// Delay, the condition name for WaitForCondition.
    /// </summary>
    public enum ActionType
    {
        UseItem,
        EquipItem,
        LoadScript,
        StartBot,
        StopBot,
        Notify,
        PlaySound,
        Delay,
        WaitForCondition
    }
}
