/*
 * Holds the server-reported state of one quest the character has in progress: counters, type,
 * status, remaining time, objectives and NPC ids. The Quest property looks up the static reference
 * record for Id from the reference manager each time it is read.
 */
using static vBot.Core.Network.Packet;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Objects.Quests 
{
    public struct ActiveQuest
    {
        public uint Id;

        public int AchievementAmount;
        public int RequiredShareParty;

        public byte Unknown1;
        public byte Unknown2;

        public QuestType Type;

        public int RemainingTime;
        public QuestStatus Status;

        public QuestObjective[] Objectives;

        public uint[] Npcs;

        public RefQuest Quest => vBot.Core.Game.ReferenceManager.GetRefQuest(Id);
    }
}
