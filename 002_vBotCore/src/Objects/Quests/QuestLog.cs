namespace vBot.Core.Objects.Quests;

/// <summary>The character's quests: the active ones by id, and the ids of those completed.</summary>
public class QuestLog
{
    public Dictionary<uint, ActiveQuest> ActiveQuests { get; } = new();

    public uint[] CompletedQuests { get; set; } = [];

    /// <summary>Asks the server to drop the quest; the quest update it answers with removes it.</summary>
    public void AbandonQuest(uint questId)
    {
        var packet = new Network.Packet(Network.Protocol.Opcodes.QuestAbandon);
        packet.WriteUInt(questId);
        Network.PacketManager.SendPacket(packet, Network.PacketDestination.Server);
    }
}

public enum QuestStatus : byte
{
    None = 0,
    Running = 1,
    WAITFORREWARD = 2,
    SUCCEEDED = 3,
    Completed = 4
}

public enum QuestType : byte
{
    Normal = 0,
    Party = 1
}

public struct QuestObjective
{
    public byte Id;
    public bool Completed;
    public string Name;
    public uint[] Values;
}
