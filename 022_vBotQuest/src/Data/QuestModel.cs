using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Quest.Data
{
    /// <summary>
    /// A step of a quest: its kind (kill_monster, gather_from_monster, gather_from_place, job ...)
    /// and the monsters, items and NPCs it names by code name.
    /// </summary>
    public class QuestObjective
    {
        public string Type { get; set; }
        public List<string> Monsters { get; set; }
        public int MonsterCount { get; set; }
        public List<string> Items { get; set; }
        public int ItemCount { get; set; }
        public List<string> Npcs { get; set; }
    }

    public class QuestReward
    {
        public long Gold { get; set; }
        public long Experience { get; set; }
        public int SkillPoints { get; set; }
        public long SkillExperience { get; set; }
        /// <summary>Item code names.</summary>
        public List<string> Items { get; set; }
    }

    /// <summary>The quest catalogue the store indexes.</summary>
    public static class QuestDefinitions
    {
        public static List<QuestDefinition> Quests { get; set; } = new();
    }

    /// <summary>
    /// Loads the quest catalogue: the definitions bundled with the program (Data/Quests/quests.json:
    /// areas, steps, rewards) and every quest of the reference data, with the reference ids and names.
    /// </summary>
    public static class QuestDatabaseLoader
    {
        public static string BundledPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Quests", "quests.json");

        public static QuestStore LoadBundled()
        {
            var quests = File.Exists(BundledPath)
                ? JsonSerializer.Deserialize<List<QuestDefinition>>(File.ReadAllText(BundledPath)) ?? new List<QuestDefinition>()
                : new List<QuestDefinition>();

            foreach (RefQuest refQuest in Game.ReferenceManager?.QuestData.Values ?? Enumerable.Empty<RefQuest>())
            {
                var quest = quests.FirstOrDefault(q => string.Equals(q.Key, refQuest.CodeName, StringComparison.OrdinalIgnoreCase));
                if (quest == null)
                    quests.Add(quest = new QuestDefinition { Key = refQuest.CodeName, MinLevel = refQuest.Level });
                quest.Id = refQuest.ID;
                quest.Name ??= refQuest.NameString;
            }

            QuestDefinitions.Quests = quests;
            return new QuestStore();
        }
    }

    /// <summary>Reference objects by id for the quest plug-in.</summary>
    internal static class DatabaseBridge
    {
        public static T GetReferenceObject<T>(uint id) where T : class
        {
            var references = Game.ReferenceManager;
            return typeof(T) == typeof(RefQuest) ? references?.GetRefQuest(id) as T : references?.GetRefObjCommon(id) as T;
        }
    }
}

namespace vBot.Quest.UI
{
    /// <summary>
    /// Stand-in for the plug-in's language resources, whose texts are not in the code: each
    /// hands back its own name.
    /// </summary>
    internal static class LanguageResources
    {
        public static string TAB_NAME => nameof(TAB_NAME);
    }

    /// <summary>The plug-in's translations; only the built-in language is there, so texts stay as they are.</summary>
    internal static class LocalizationManager
    {
        public const string DefaultLanguage = "English";
        public static string CurrentLanguage { get; private set; } = DefaultLanguage;
        public static void LoadLanguage(string language) => CurrentLanguage = language;
        public static string T(string key) => key;
        public static void TranslateObject(object target, string language) { }
    }

    /// <summary>The quest tab (vBot.Quest.Views.Main) and its tracking panel.</summary>
    internal static class QuestPanel
    {
        public static vBot.Quest.Views.Main View => vBot.Quest.Views.MainProvider.Current;
    }
}

namespace vBot.Quest.Diagnostics
{
    internal static class BotLog
    {
        public static void WriteLine(LogCategory category, string message) => Log.Notify(category, message);
    }
}
