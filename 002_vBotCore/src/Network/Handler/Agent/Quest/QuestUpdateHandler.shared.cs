using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Event;
using vBot.Core.Objects.Quests;

namespace vBot.Core.Network.Handler.Agent.Quest;

/// <summary>
/// Applies a quest status notice to the player's ActiveQuests, keyed by the quest ID read from the
/// packet.
/// </summary>
internal class QuestUpdateHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(284);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        // The packet begins with the update type byte and then the quest ID, so these two reads
        // must stay in this order.
        QuestUpdateType updateType = (QuestUpdateType)packet.ReadByte();
        uint num = packet.ReadUInt();
        RefQuest refQuest = vBot.Core.Client.ReferenceManager.ReferenceManagerInstance?.GetRefQuest(num);
        // An unknown quest ID stops processing before any state change, and the rest of the packet
        // is left unread.
        if (refQuest == null)
        {
            SharedSlot157.vin((LogCategory)ConstantProvider.ned(12), $"\"Update Quest\" : Unable to process quest {num} since such quest doesn't exists in db.");
            return;
        }
        if ((byte)updateType == ConstantProvider.ned(8))
        {
            Log.Notify((LogCategory)ConstantProvider.ned(12), string.Concat("\"", SharedSlot156.vil(refQuest), "\" quest status is set to completed."));
            ActiveQuest activeQuest = default;
            // If the quest is not among the active ones, the handler returns early, so the final
            // script event is not raised.
            if (!SharedSlot153.vif(SharedSlot152.vid(Game.Player).ActiveQuests, num, ref activeQuest))
            {
                return;
            }
            activeQuest.Status = QuestStatus.Completed;
            SharedSlot158.vip(SharedSlot152.vid(Game.Player).ActiveQuests, num, activeQuest);
            EventManager.FireEvent("CompleteQuest", num);
        }
        if ((byte)updateType == ConstantProvider.ned(7))
        {
            Log.Notify((LogCategory)ConstantProvider.ned(12), string.Concat("Quest status is set to none: ", SharedSlot156.vil(refQuest)));
            SharedSlot154.vih(SharedSlot152.vid(Game.Player).ActiveQuests, num);
            EventManager.FireEvent("RemoveQuest", num);
        }
        if ((byte)updateType == ConstantProvider.ned(0))
        {
            // For add and update, the rest of the packet is parsed by QuestReader.tpt using the ID
            // already read.
            ActiveQuest value = QuestReader.tpt(packet, num);
            SharedSlot152.vid(Game.Player).ActiveQuests[num] = value;
            EventManager.FireEvent("AddQuest", num);
            Log.Notify((LogCategory)ConstantProvider.ned(12), string.Concat("Quest has been added: ", SharedSlot156.vil(SharedSlot155.vij(ref value))));
        }
        if ((byte)updateType == ConstantProvider.ned(6))
        {
            ActiveQuest objActvQuest = QuestReader.tpt(packet, num);
            SharedSlot158.vip(SharedSlot152.vid(Game.Player).ActiveQuests, num, objActvQuest);
            Log.Notify(string.Concat("Quest update: ", SharedSlot156.vil(SharedSlot155.vij(ref objActvQuest))));
        }
        EventManager.FireEvent("QuestUpdateCommon: test mode for updates.", Array.Empty<object>());
    }
}
