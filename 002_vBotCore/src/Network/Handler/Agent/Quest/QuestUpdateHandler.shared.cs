/*
 * Reads an update type and a quest ID, then resolves the quest in the reference data. An unknown
 * quest is logged and nothing else happens. Otherwise the type is compared against
 * ConstantProvider values to mark a quest completed, remove it, or add or replace its entry in
 * Game.Player.QuestLog.ActiveQuests. A common event closes the call.
 */
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Event;
using vBot.Core.Objects.Quests;

namespace vBot.Core.Network.Handler.Agent.Quest;

internal class QuestUpdateHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(284);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        QuestUpdateType updateType = (QuestUpdateType)packet.ReadByte();
        uint num = packet.ReadUInt();
        RefQuest refQuest = vBot.Core.Client.ReferenceManager.ReferenceManagerInstance?.GetRefQuest(num);
        // Returning here also skips any trailing quest data and the closing event.
        if (refQuest == null)
        {
            Log.Warn((LogCategory)ConstantProvider.ned(12), $"\"Update Quest\" : Unable to process quest {num} since such quest doesn't exists in db.");
            return;
        }
        if ((byte)updateType == ConstantProvider.ned(8))
        {
            Log.Notify((LogCategory)ConstantProvider.ned(12), string.Concat("\"", refQuest?.CodeName, "\" quest status is set to completed."));
            ActiveQuest activeQuest = default;
            // A completed quest that is not in the active list returns at once, so neither
            // CompleteQuest nor the closing event fires.
            if (!Game.Player.QuestLog.ActiveQuests.TryGetValue(num, out activeQuest))
            {
                return;
            }
            activeQuest.Status = QuestStatus.Completed;
            // The changed entry is written back through the indexer. TryGetValue yields a copy if
            // ActiveQuest is a value type.
            Game.Player.QuestLog.ActiveQuests[num] = activeQuest;
            EventManager.FireEvent("CompleteQuest", num);
        }
        if ((byte)updateType == ConstantProvider.ned(7))
        {
            Log.Notify((LogCategory)ConstantProvider.ned(12), string.Concat("Quest status is set to none: ", refQuest?.CodeName));
            Game.Player.QuestLog.ActiveQuests.Remove(num);
            // RemoveQuest fires whether or not the ID was present.
            EventManager.FireEvent("RemoveQuest", num);
        }
        if ((byte)updateType == ConstantProvider.ned(0))
        {
            // QuestReader.tpt reads the rest of the quest record. Adding and updating store the
            // entry the same way, but only adding fires AddQuest.
            ActiveQuest value = QuestReader.tpt(packet, num);
            Game.Player.QuestLog.ActiveQuests[num] = value;
            EventManager.FireEvent("AddQuest", num);
            Log.Notify((LogCategory)ConstantProvider.ned(12), string.Concat("Quest has been added: ", value.Quest?.CodeName));
        }
        if ((byte)updateType == ConstantProvider.ned(6))
        {
            ActiveQuest objActvQuest = QuestReader.tpt(packet, num);
            Game.Player.QuestLog.ActiveQuests[num] = objActvQuest;
            Log.Notify(string.Concat("Quest update: ", objActvQuest.Quest?.CodeName));
        }
        // Every path that passes the quest lookup reaches this, except the early return for a
        // completed quest that is not active.
        EventManager.FireEvent("QuestUpdateCommon: test mode for updates.", Array.Empty<object>());
    }
}
