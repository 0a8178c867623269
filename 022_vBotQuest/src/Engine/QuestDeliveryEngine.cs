using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Objects.Spawn;
using vBot.Quest.Data;

namespace vBot.Quest.Engine;

/// <summary>
/// Hands quests in at their NPC: a quest to deliver waits until its finishing NPC (the end area's
/// NPC code) is spawned near the character, then the NPC is selected through the proxy. Manual
/// commands (a mission, a command, a place, an object) are kept until the next reset.
/// </summary>
public class QuestDeliveryEngine
{
    private readonly List<QuestDefinition> _pending = new();
    private readonly Dictionary<uint, (string Key, string Command, float X, float Y, int MapId, uint ObjectId, bool On)> _commands = new();

    public bool IsListening { get; private set; } = true;

    public IReadOnlyList<QuestDefinition> Pending => _pending;

    public IReadOnlyDictionary<uint, (string Key, string Command, float X, float Y, int MapId, uint ObjectId, bool On)> Commands => _commands;

    public void Deliver(QuestDefinition quest)
    {
        if (!_pending.Contains(quest))
            _pending.Add(quest);
        TryDeliver();
    }

    /// <summary>Selects the NPC of each pending quest that is in sight; true when one was handed in.</summary>
    public bool TryDeliver()
    {
        if (!IsListening)
            return false;

        foreach (var quest in _pending.ToArray())
        {
            var npc = Game.ReferenceManager?.GetRefObjChar((quest.EndArea ?? quest.StartArea)?.NpcCode);
            if (npc == null || !SpawnManager.TryGetEntity<SpawnedEntity>(e => e.Id == npc.ID, out var entity))
                continue;

            Game.SelectEntity(entity);
            _pending.Remove(quest);
            Log.Notify(LogCategory.Quest, $"Quest {quest.Name}: handed in at {npc.GetRealName()}.");
            return true;
        }

        return false;
    }

    public void ApplyManualCommand(uint missionId, string missionKey, string command, float x, float y, int mapId, uint objectId, bool on)
    {
        _commands[missionId] = (missionKey, command, x, y, mapId, objectId, on);
    }

    public void ResetPending() => _commands.Clear();

    public void SetListening(bool listening) => IsListening = listening;

    public void Clear()
    {
        _pending.Clear();
        _commands.Clear();
    }

    public void Cancel()
    {
        _pending.Clear();
        SetListening(false);
    }
}
