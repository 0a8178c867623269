using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Spawn;
using vBot.Quest.Data;

namespace vBot.Quest.Engine;

/// <summary>
/// Hands quests in at their NPC: a quest to deliver waits until its NPC (the end area's NPC code, else
/// the start area's) is spawned near the character; the NPC is selected and asked about quests
/// through the proxy, and the quest's entry of its menu chosen: that takes a quest the character does
/// not run yet and hands in one it runs. Manual commands (a mission, a command, a place, an object)
/// are kept until the next reset.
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
        System.Threading.Tasks.Task.Run(TryDeliver);
    }

    /// <summary>
    /// Talks to the NPC of the first pending quest in sight; true when the NPC took the choice. A quest
    /// taken stays pending (its quest update brings the next try); one handed in leaves.
    /// </summary>
    public bool TryDeliver()
    {
        if (!IsListening)
            return false;

        // One talk at a time: the quest update of a quest taken brings the next try.
        lock (_pending)
        {
            foreach (var quest in _pending.ToArray())
            {
                var npc = Game.ReferenceManager?.GetRefObjChar((quest.EndArea ?? quest.StartArea)?.NpcCode);
                if (npc == null || !SpawnManager.TryGetEntity<SpawnedEntity>(e => e.Id == npc.ID, out var entity))
                    continue;

                Game.SelectEntity(entity);
                var running = Game.Player?.QuestLog.ActiveQuests.TryGetValue(quest.Id, out var active) == true && active.Status != QuestStatus.Completed;
                if (!Choose(entity.UniqueId, quest.Key))
                    continue;
                if (!running)
                {
                    Log.Notify(LogCategory.Quest, $"Quest {quest.Name}: taken at {npc.GetRealName()}.");
                    return true;
                }

                _pending.Remove(quest);
                Log.Notify(LogCategory.Quest, $"Quest {quest.Name}: handed in at {npc.GetRealName()}.");
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Asks the NPC about quests (0x7046 [npc, 2]; the menu comes as 0x30D4 [4, title, count,
    /// entries]), then chooses the entry naming the quest (0x30D4 [5 + index]) and confirms ([5]).
    /// </summary>
    private static bool Choose(uint npcUniqueId, string key)
    {
        string[] menu = null;
        var menuCallback = new AwaitCallback(p =>
        {
            if (p.ReadByte() != 4)
                return AwaitCallbackResult.None;
            p.ReadString();
            menu = Enumerable.Range(0, p.ReadByte()).Select(_ => p.ReadString()).ToArray();
            return AwaitCallbackResult.Success;
        }, 0x30D4);
        PacketManager.AddCallback(menuCallback);
        var talk = new Packet(Opcodes.NpcTalk);
        talk.WriteUInt(npcUniqueId);
        talk.WriteByte(2);
        PacketManager.SendPacket(talk, PacketDestination.Server);
        menuCallback.AwaitResponse(3000);

        var index = Array.FindIndex(menu ?? new string[0], entry => key != null && entry.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
        if (index < 0)
            return false;
        foreach (var choice in new[] { (byte)(5 + index), (byte)5 })
        {
            var packet = new Packet(0x30D4);
            packet.WriteByte(choice);
            PacketManager.SendPacket(packet, PacketDestination.Server);
        }
        return true;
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
