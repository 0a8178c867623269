using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Spawn;

// Members the Default botbase's files call on the world model and the reference data, under the
// names they use; each forwards to what holds it.

namespace vBot.Default
{
    internal static class DefaultExtensions
    {
        public static void AddNew(this Dictionary<string, string> dictionary, string key, string value) => dictionary[key] = value;

        public static string ToStringShortAndInner(this Exception ex) =>
            ex.InnerException == null ? $"{ex.GetType().Name}: {ex.Message}" : $"{ex.GetType().Name}: {ex.Message} ({ex.InnerException.Message})";

        public static bool MoveTo(this Player player, Position destination, bool sleep, bool wait) => player.MoveTo(destination);

        public static bool TrySelectEntity(this SpawnedBionic entity) => entity.TrySelect();

        /// <summary>Drops the selection when the entity is the selected one.</summary>
        public static void TryToUnselectEntity(this SpawnedBionic entity)
        {
            if (Game.SelectedEntity == entity)
                Game.SelectedEntity = null;
        }

        public static string GetDisplayName(this RefObjItem item, bool displayRarity) => item.GetRealName(displayRarity);

        /// <summary>No quest reward table ships with the reference data, so no quest offers a choice.</summary>
        public static RefQuestReward GetQuestReward(this ReferenceManager references, uint questId) => null;

        public static List<RefQuestRewardItem> GetAllItemQuestSelectionRewards(this ReferenceManager references, uint questId) => new();

        /// <summary>The code name of the quest whose translated name is the text; null when none.</summary>
        public static string GetCodeNameFromNameString(this ReferenceManager references, string text) =>
            references.GetRefQuests().Values.FirstOrDefault(q => string.Equals(q.NameString, text, StringComparison.OrdinalIgnoreCase))?.CodeName;

        extension(ActiveQuest quest)
        {
            public RefQuest QuestDetails => quest.Quest;
        }
    }

    /// <summary>A quest's reward (reward tables are not part of the shipped reference data).</summary>
    internal sealed class RefQuestReward
    {
        public bool IsItemReward;
        public byte SelectionCount;
    }

    internal sealed class RefQuestRewardItem
    {
        public string OptionalItemCode;
        public string ItemCodeName;

        public RefObjItem GetRefItem() => Game.ReferenceManager?.GetRefItem(OptionalItemCode);

        public RefObjItem GetRefItemData() => Game.ReferenceManager?.GetRefItem(ItemCodeName);
    }
}

namespace vBot.Default.Extensions { }
