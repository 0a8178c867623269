// Stand-in job transport, part of the game server stand-in (Program.cs): a level-1 character carries
// a transport ticket (item 6 of the sample itemdata.txt, in bag slot 43; its Param1 is the
// transport's reference id). Using it (0x704C [slot, uint target]) uses it up (0xB04C [1, slot, u16 0])
// and summons the transport: 0x30C8 (Opcodes.CosData) [uint unique id, uint reference id, uint owner,
// byte capacity 20, byte count 0]. With the NPC's store talk open the transport buys and sells:
// 0x7034 [19, uint transport, tab, slot, u16 amount, uint npc] -> 0xB034 [1, 19, uint transport, count,
// the new items] in the transport's partial stacks of the item, then free slots, MaxStack a slot, for the price times the amount;
// [20, uint transport, slot, u16 amount, uint npc] -> [1, 20, uint transport, slot, u16 left] for half
// the price a piece. Refusals as Shop.cs: [2, u16 error] (1 no such talk, transport, good or item,
// 2 too little gold, 3 no free slot).
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private const uint TransportTicket = 6;
    private const byte TransportCapacity = 20, TransportBuy = 19, TransportSell = 20;

    private sealed partial class Session
    {
        private readonly Dictionary<byte, (uint Id, ushort Amount)> _transportItems = new();
        private uint _transportId;

        /// <summary>A ticket's use or a transport's buy or sale; false leaves the packet to the other handlers.</summary>
        private bool Transport(Packet packet)
        {
            var first = packet.ReadByte();
            if (packet.Opcode == Opcodes.ItemUse ? !_items.TryGetValue(first, out var ticket) || ticket.Id != TransportTicket : first is not (TransportBuy or TransportSell))
            {
                packet.SeekRead(0);
                return false;
            }

            if (packet.Opcode == Opcodes.ItemUse)
            {
                _items.Remove(first);
                Reply(Opcodes.ItemUseResponse, p => { p.WriteByte(1); p.WriteByte(first); p.WriteUShort(0); });
                _transportId = _uniqueId + 500;
                _transportItems.Clear();
                var cos = (uint)(Shops.Value.Items.FirstOrDefault(i => i.ID == TransportTicket)?.Param1 ?? 0);
                Reply(Opcodes.CosData, p => { p.WriteUInt(_transportId); p.WriteUInt(cos); p.WriteUInt(_uniqueId); p.WriteByte(TransportCapacity); p.WriteByte(0); });
                return true;
            }

            var ok = packet.ReadUInt() == _transportId && _transportId != 0 && _talkNpc != 0 && _talkOption == StoreTalk;
            ushort error = !ok ? (ushort)1 : first == TransportBuy
                ? Buy(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort(), _transportItems, 0, TransportCapacity, TransportBuy, _transportId)
                : Sell(packet.ReadByte(), packet.ReadUShort(), _transportItems, TransportSell, _transportId);
            if (error != 0)
                Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(2); p.WriteUShort(error); });
            return true;
        }
    }
}
