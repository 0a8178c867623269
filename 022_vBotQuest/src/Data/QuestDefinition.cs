/*
 * Describes one quest as a mutable property bag that QuestStore assigns ids to and filters on:
 * level bounds, start and end areas, ordered objective steps, lists of prerequisite keys and a
 * hidden flag.
 */
using System.Collections.Generic;

namespace vBot.Quest.Data
{
    public class QuestDefinition
    {
        #region Properties

        /// <summary>
        /// Zero means no id yet; QuestStore.Load may overwrite this with an id from its id file or
        /// a generated one.
        /// </summary>
        public uint Id   { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Reward { get; set; }
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; }
        public QuestArea StartArea { get; set; }
        public QuestArea EndArea { get; set; }
        public List<QuestObjective> Steps { get; set; } = new List<QuestObjective>();
        public QuestReward Kind { get; set; }
        public int Priority { get; set; } = 1;
        /// <summary>
        /// Any Priority other than the default 1 makes the quest repeatable, for example 0 or 2.
        /// </summary>
        public bool IsRepeatable => Priority != 1;
        /// <summary>
        /// Both lists default to null; QuestStore.CanAccept reads Tags as quest keys that must all
        /// be completed and Aliases as keys of which at least one must be.
        /// </summary>
        public List<string> Tags { get; set; }
        public List<string> Aliases { get; set; }
        public string Notes { get; set; }
        public bool IsHidden { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public int RepeatCount { get; set; }
        public int DurationMin { get; set; }
        public int DurationMax { get; set; }
        #endregion

        #region Other names

        /// <summary>
        /// Read-only aliases that forward to other properties; Level returns only MinLevel and
        /// ignores MaxLevel.
        /// </summary>
        public string Title => Name;
        public int Level => MinLevel;
        public List<QuestObjective> RequiredQuestItems => Steps;
        public bool IsRegularMission => !IsHidden;
        #endregion
    }
}
