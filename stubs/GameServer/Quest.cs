// Stand-in quests, part of the game server stand-in (Program.cs): the server's quest is the tutorial
// quest of the sample client (data/SampleClient questdata.txt, level 1), given and taken back by the
// Potion Merchant (NPC 2000). Each character's quest log lives as long as the stand-in, and is sent
// when the character enters the world as quest updates (opcode 284: byte type, uint quest id, then
// for an added quest byte type, int remaining time, byte status).
// Talking to the merchant about quests (0x7046 [npc, 2]) is answered 0xB046 [1] and the menu 0x30D4
// [4, title, count, code names]: the quests the character can take, then those it runs. A choice
// (0x30D4 [5 + index]) is answered 0x30D4 [1]; the confirm that follows (0x30D4 [5]) takes the quest
// (update 0: added, running) or hands a running one in (update 8: completed).
using vBot.Core.Network;
using vBot.Core.Objects.Quests;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private static readonly (uint Id, string Code, byte Level)[] ServerQuests = [(1, "QNO_CH_TUTORIAL_01", 1)];

    private static ushort QuestUpdate => (ushort)vBot.Core.ConstantProvider.ned(284);

    private sealed partial class Session
    {
        private uint[] _questMenu = [];
        private int _questChoice = -1;

        private Dictionary<uint, QuestStatus> QuestLog => _shared.Quests.GetOrAdd(_character!, _ => new Dictionary<uint, QuestStatus>());

        /// <summary>The character's quest log, one added quest each.</summary>
        private void SendQuestLog()
        {
            foreach (var quest in QuestLog.ToArray())
                SendQuest(quest.Key, quest.Value);
        }

        private void SendQuest(uint id, QuestStatus status) => Reply(QuestUpdate, p =>
        {
            p.WriteByte(0);
            p.WriteUInt(id);
            p.WriteByte((byte)QuestType.Normal);
            p.WriteInt(0);
            p.WriteByte((byte)status);
        });

        /// <summary>uint npc, byte 2: the merchant's quests for this character.</summary>
        private void QuestTalk(Packet packet)
        {
            var npc = packet.ReadUInt();
            Reply((ushort)(packet.Opcode + 0x4000), p => p.WriteByte(1));
            var log = QuestLog;
            _questChoice = -1;
            _questMenu = npc != _uniqueId + 200 ? [] : ServerQuests
                .Where(q => !log.ContainsKey(q.Id) && _level >= q.Level)
                .Concat(ServerQuests.Where(q => log.TryGetValue(q.Id, out var status) && status == QuestStatus.Running))
                .Select(q => q.Id).ToArray();
            Reply(0x30D4, p =>
            {
                p.WriteByte(4);
                p.WriteString("");
                p.WriteByte((byte)_questMenu.Length);
                foreach (var id in _questMenu)
                    p.WriteString(ServerQuests.First(q => q.Id == id).Code);
            });
        }

        /// <summary>byte 5 + index chooses a menu entry; the next byte 5 confirms it.</summary>
        private void QuestChoice(Packet packet)
        {
            var index = packet.ReadByte() - 5;
            if (_questChoice < 0)
            {
                if (index >= 0 && index < _questMenu.Length)
                {
                    _questChoice = index;
                    Reply(0x30D4, p => p.WriteByte(1));
                }
                return;
            }

            var id = _questMenu[_questChoice];
            _questChoice = -1;
            _questMenu = [];
            if (QuestLog.TryGetValue(id, out var status) && status == QuestStatus.Running)
            {
                QuestLog[id] = QuestStatus.Completed;
                Reply(QuestUpdate, p => { p.WriteByte(8); p.WriteUInt(id); });
            }
            else if (status == QuestStatus.None)
                SendQuest(id, QuestLog[id] = QuestStatus.Running);
        }
    }
}
