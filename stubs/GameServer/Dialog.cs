// Stand-in talk of the shop options, part of the game server stand-in (Program.cs): the spawned NPC's
// two vendor options, 0x7046 [npc, 4 | 5] (TalkOption BionicSellingAllWeapons / BionicSellingNormalItems),
// open its store as option 1 does (Shop.cs then takes buys and sales) -> 0xB046 [1, option];
// another NPC -> [2, u16 1]. A talk option as the Default botbase's npc talk sends it, on the hidden table's
// opcode 67 [npc, option] (the stand-in returns the id), is answered the same way on 68.
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private sealed partial class Session
    {
        private void ShopTalk(Packet packet) => OptionTalk(packet, Opcodes.NpcTalkResponse, StoreTalk);

        /// <summary>[npc, option]: the spawned NPC's talk becomes the open one (as the store, or as the option sent).</summary>
        private void OptionTalk(Packet packet, ushort answer, byte? talk = null)
        {
            var npc = packet.ReadUInt();
            var option = packet.ReadByte();
            var ok = npc == NpcId;
            (_talkNpc, _talkOption) = ok ? (npc, talk ?? option) : (0u, (byte)0);
            Reply(answer, p => { p.WriteByte((byte)(ok ? 1 : 2)); if (ok) p.WriteByte(option); else p.WriteUShort(1); });
        }
    }
}
