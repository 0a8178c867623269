// Stand-in talk of the shop options, part of the game server stand-in (Program.cs): the spawned NPC's
// two vendor options, 0x7046 [npc, 4 | 5] (TalkOption BionicSellingAllWeapons / BionicSellingNormalItems),
// open its store as option 1 does (Shop.cs then takes buys and sales) -> 0xB046 [1, option];
// another NPC -> [2, u16 1].
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private sealed partial class Session
    {
        private void ShopTalk(Packet packet)
        {
            var npc = packet.ReadUInt();
            var option = packet.ReadByte();
            var ok = npc == NpcId;
            (_talkNpc, _talkOption) = ok ? (npc, StoreTalk) : (0u, (byte)0);
            Reply(Opcodes.NpcTalkResponse, p => { p.WriteByte((byte)(ok ? 1 : 2)); if (ok) p.WriteByte(option); else p.WriteUShort(1); });
        }
    }
}
