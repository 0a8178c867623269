using System;
using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Objects.Quests;

namespace vBot.Scripting.API
{
    /// <summary>
    /// Live quest API — all methods read directly from the in-game QuestLog.
    /// </summary>
    public static class Quests
    {
        /// <summary>
        /// The log is resolved on each call. With no character, every member returns an empty list,
        /// 0, false or null.
        /// </summary>
        private static QuestLog QuestLog => Core.Game.Player?.QuestLog;

        // ============== Active quests ==============

        /// <summary>Get all currently active quests with their progress.</summary>
        public static List<QuestData> GetActiveQuests()
        {
            var log = QuestLog;
            if (log?.ActiveQuests == null) return new List<QuestData>();

            var result = new List<QuestData>();
            // Each quest is copied into a new list with a fresh QuestData, so callers cannot
            // change the log through the result.
            foreach (var kv in log.ActiveQuests)
                result.Add(new QuestData(kv.Value));
            return result;
        }

        /// <summary>Get a specific active quest by ID, or null if not active.</summary>
        public static QuestData GetQuest(uint questId)
        {
            var log = QuestLog;
            if (log?.ActiveQuests != null && log.ActiveQuests.TryGetValue(questId, out ActiveQuest q))
                return new QuestData(q);
            return null;
        }

        /// <summary>Number of currently active quests.</summary>
        public static int ActiveCount => QuestLog?.ActiveQuests?.Count ?? 0;

        /// <summary>Whether a quest is currently active.</summary>
        public static bool IsActive(uint questId)
        {
            return QuestLog?.ActiveQuests?.ContainsKey(questId) ?? false;
        }

        // ============== Completed quests ==============

        /// <summary>Get all completed quest IDs.</summary>
        public static List<uint> GetCompletedQuestIds()
        {
            var log = QuestLog;
            if (log?.CompletedQuests == null) return new List<uint>();
            // CompletedQuests is an array. Copying it keeps callers from writing into the log.
            return new List<uint>(log.CompletedQuests);
        }

        /// <summary>Whether a quest has been completed.</summary>
        public static bool IsCompleted(uint questId)
        {
            var log = QuestLog;
            // This is a linear search over the completed array.
            return log?.CompletedQuests != null && Array.IndexOf(log.CompletedQuests, questId) >= 0;
        }

        /// <summary>Number of completed quests.</summary>
        public static int CompletedCount => QuestLog?.CompletedQuests?.Length ?? 0;

        // ============== Actions ==============

        /// <summary>Abandon a quest by ID. Sends server packet.</summary>
        public static bool Abandon(uint questId)
        {
            var log = QuestLog;
            // The local active check runs first, so an inactive ID only logs a warning and sends
            // nothing.
            if (log?.ActiveQuests == null || !log.ActiveQuests.ContainsKey(questId))
            {
                Log.Warn($"Quest {questId} is not active");
                return false;
            }

            // true means only that the quest was active locally and AbandonQuest was called, not
            // that the server accepted it.
            log.AbandonQuest(questId);
            Log.Info($"Abandoned quest {questId}");
            return true;
        }
    }
}
