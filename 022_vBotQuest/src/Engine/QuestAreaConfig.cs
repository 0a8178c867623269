/*
 * Builds the list of cavebot areas the player can choose from after quests, and stores the chosen
 * area's settings in player config. LoadAreas and TrySelectArea read the same ';'-separated saved
 * list and parse each entry the same way, by splitting on '|' and trimming each field. Because of
 * this, the index that a list entry carries is its position in the saved list and can be passed
 * straight back to TrySelectArea. LoadAreas skips entries that fail to parse, but the entries
 * after them keep their original positions, so the indexes can have gaps.
 */
using System;
using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Quest.Engine;

internal static class QuestAreaConfig
{
    public const string StartBotAfterQuestsKey = "vBot.AutoQuest.StartBotAfterQuests";
    public const string UseReturnScrollKey = "vBot.AutoQuest.UseReturnScroll";
    public const string StartBotTrainingAreaIndexKey = "vBot.AutoQuest.StartBotTrainingAreaIndex";
    public const string AutoDeliverDisabledKey = "vBot.CustomQuest.AutoDeliverDisabled";

    /// <summary>
    /// This index marks the "No Cavebot" choice, which LoadAreas puts first and TrySelectArea
    /// accepts without writing any config.
    /// </summary>
    public const int NoAreaIndex = -1;

    public static IReadOnlyList<QuestAreaEntry> LoadAreas()
    {
        var choices = new List<QuestAreaEntry>
        {
            new(NoAreaIndex, "No Cavebot")
        };

        var jobs = PlayerConfig.GetArray<string>(QuestQueueStorageKeys.CavebotPath, ';');

        for (var index = 0; index < jobs.Length; index++)
        {
            if (!Area.TryParse(jobs[index].Split('|').Select(field => field.Trim()).ToArray(), out var cavebotArea))
                continue;

            // An unnamed area gets a one-based label, so index 2 shows as "Cavebot 3".
            var label = string.IsNullOrWhiteSpace(cavebotArea.Name)
                ? $"Cavebot {index + 1}"
                : cavebotArea.Name;

            choices.Add(new QuestAreaEntry(index, label));
        }

        return choices;
    }

    internal sealed class QuestAreaEntry
    {
        public QuestAreaEntry(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; }
        public string Name { get; }

        /// <summary>
        /// Returns the label rather than the type name, so anything that displays the entry as text
        /// shows the area's name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public static bool TrySelectArea(int areaIndex, out string selectedLabel)
    {
        selectedLabel = "No Cavebot";

        if (areaIndex == NoAreaIndex)
            return true;

        var jobs = PlayerConfig.GetArray<string>(QuestQueueStorageKeys.CavebotPath, ';');

        // An index outside the saved list, including any negative value other than -1, fails
        // before anything is written.
        if (areaIndex < 0 || areaIndex >= jobs.Length)
            return false;

        if (!Area.TryParse(jobs[areaIndex].Split('|').Select(field => field.Trim()).ToArray(), out var cavebotArea))
            return false;

        selectedLabel = string.IsNullOrWhiteSpace(cavebotArea.Name)
            ? $"Cavebot {areaIndex + 1}"
            : cavebotArea.Name;

        // The index and each area field are saved under keys built from
        // StartBotTrainingAreaIndexKey plus a suffix such as ".Radius". A null script file is
        // stored as an empty string.
        PlayerConfig.Set(StartBotTrainingAreaIndexKey, areaIndex);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".Region", cavebotArea.Position.Region);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".Z", cavebotArea.Position.Z);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".X", cavebotArea.Position.X);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".Y", cavebotArea.Position.Y);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".Radius", cavebotArea.Radius);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".PickupRadius", cavebotArea.PickupRadius);
        PlayerConfig.Set(StartBotTrainingAreaIndexKey + ".ScriptFile", cavebotArea.ScriptFile ?? string.Empty);

        Logger.Info("QuestQueueManager loaded selected cavebot settings.");
        return true;
    }
}

internal static class QuestQueueStorageKeys
{
    /// <summary>The saved cavebot areas, one "name|region|x|y|z|radius|pickup radius|script" entry each, ';'-separated.</summary>
    public const string CavebotPath = "vBot.AutoQuest.CavebotPath";
}
