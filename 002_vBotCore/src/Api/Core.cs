using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Api;

/// <summary>The world as the dialogs ask for it: the player, whether an NPC is still there.</summary>
public static class Core
{
    public static Player Me() => global::vBot.Core.Game.Player;

    /// <summary>True while the NPC is spawned near the player.</summary>
    public static bool NPCIsValid(SpawnedEntity npc) => npc != null && SpawnManager.TryGetEntity(npc.UniqueId, out _);
}

/// <summary>The game session's selection and NPC talk (vBot.Core.Game).</summary>
public static class Game
{
    public static SpawnedEntity SelectedEntity { get => global::vBot.Core.Game.SelectedEntity; set => global::vBot.Core.Game.SelectedEntity = value; }

    public static void BeginTalk(uint npcUniqueId, TalkOption option) => global::vBot.Core.Game.BeginTalk(npcUniqueId, option);

    public static void EndTalk(uint npcUniqueId) => global::vBot.Core.Game.EndTalk(npcUniqueId);
}

/// <summary>Pictures of the reference records.</summary>
public static class UI
{
    /// <summary>An item's icon; null for other records or a missing icon.</summary>
    public static Image GetResource(RefObjCommon record) => (record as RefObjItem)?.GetIcon();
}
