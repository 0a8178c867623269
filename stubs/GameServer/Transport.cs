// Stand-in job transport, part of the game server stand-in (Program.cs): a level-1 character carries
// a transport ticket (item 6 of the sample itemdata.txt, in bag slot 43; its Param1 is the
// transport's reference id). Using it (0x704C [slot, uint target]) uses it up (0xB04C [1, slot, u16 0])
// and summons the transport: 0x30C8 (Opcodes.CosData) [uint unique id, uint reference id, uint owner,
// byte capacity 20, byte count 0]. With the NPC's store talk open the transport buys and sells:
// 0x7034 [19, uint transport, tab, slot, u16 amount, uint npc] -> 0xB034 [1, 19, uint transport, count,
// the new items] in free transport slots, MaxStack a slot, for the price times the amount;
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
            ushort error = !ok ? (ushort)1 : first == TransportBuy ? BuyToTransport(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort()) : SellFromTransport(packet.ReadByte(), packet.ReadUShort());
            if (error != 0)
                Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(2); p.WriteUShort(error); });
            return true;
        }

        private ushort BuyToTransport(byte tab, byte slot, ushort amount)
        {
            var shops = Shops.Value;
            var good = shops.Tab(PotionMerchant, tab).FirstOrDefault(g => g.SlotIndex == slot);
            var item = good == null ? null : shops.ItemOf(good.RefPackageItemCodeName);
            if (item == null || amount == 0 || !shops.Prices.TryGetValue(good!.RefPackageItemCodeName, out var price))
                return 1;
            if (Gold < price * amount)
                return 2;
            var perSlot = Math.Max((ushort)1, item.MaxStack);
            var free = Enumerable.Range(0, TransportCapacity).Select(s => (byte)s).Where(s => !_transportItems.ContainsKey(s)).ToList();
            var stacks = (amount + perSlot - 1) / perSlot;
            if (free.Count < stacks)
                return 3;
            var bought = Enumerable.Range(0, stacks).Select(i => (Slot: free[i], Item: (item.ID, (ushort)Math.Min(amount - i * perSlot, perSlot)))).ToList();
            foreach (var b in bought)
                _transportItems[b.Slot] = b.Item;
            Reply(Opcodes.ItemMoveResponse, p =>
            {
                p.WriteByte(1);
                p.WriteByte(TransportBuy);
                p.WriteUInt(_transportId);
                p.WriteByte((byte)bought.Count);
                foreach (var b in bought)
                    WriteItem(p, b.Slot, b.Item);
            });
            Gold -= price * amount;
            return 0;
        }

        private ushort SellFromTransport(byte slot, ushort amount)
        {
            var shops = Shops.Value;
            var package = _transportItems.TryGetValue(slot, out var item) ? shops.Prices.Keys.FirstOrDefault(code => shops.ItemOf(code)?.ID == item.Id) : null;
            if (package == null || amount == 0 || amount > item.Amount)
                return 1;
            var left = (ushort)(item.Amount - amount);
            if (left == 0) _transportItems.Remove(slot);
            else _transportItems[slot] = (item.Id, left);
            Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(1); p.WriteByte(TransportSell); p.WriteUInt(_transportId); p.WriteByte(slot); p.WriteUShort(left); });
            Gold += shops.Prices[package] / 2 * amount;
            return 0;
        }
    }
}
