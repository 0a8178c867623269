// Stand-in stall, part of the game server stand-in (Program.cs): create 0x70B1 [title] -> 0xB0B1 [1]
// (refused [2] with an empty title or a stall already up); destroy 0x70B2 -> 0xB0B2 [1]; changes
// 0x70BA [type, ...] -> 0xB0BA [1 | 2, type]: 1 price [stall slot, u16 qty, u64 price], 2 add
// [stall slot, inventory slot, u16 qty, u64 price] (the slot must hold that many and be free in the
// stall, 10 slots), 3 remove [stall slot], 5 open/close [bool]. One second after the stall opens with
// items, a buyer ("Stranger") buys the lowest stall slot: the pieces leave the inventory and the
// agent sends 0x30B7 [3, stall slot, buyer].
using vBot.Core.Network;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private sealed partial class Session
    {
        private readonly SortedDictionary<byte, (byte Slot, ushort Amount, ulong Price)> _stall = new();
        private bool _stallUp, _stallOpen;

        private void Stall(Packet packet)
        {
            switch (packet.Opcode)
            {
                case 0x70B1:
                    var ok = !_stallUp && packet.ReadString().Length > 0;
                    _stallUp |= ok;
                    Reply(0xB0B1, p => p.WriteByte((byte)(ok ? 1 : 2)));
                    return;
                case 0x70B2:
                    _stallUp = _stallOpen = false;
                    _stall.Clear();
                    Reply(0xB0B2, p => p.WriteByte(1));
                    return;
            }

            var type = packet.ReadByte();
            var done = _stallUp && type switch
            {
                1 => UpdateStallPrice(packet.ReadByte(), packet.ReadUShort(), packet.ReadULong()),
                2 => AddStallItem(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort(), packet.ReadULong()),
                3 => _stall.Remove(packet.ReadByte()),
                5 => SetStallOpen(packet.ReadBool()),
                _ => false
            };
            Reply(0xB0BA, p => { p.WriteByte((byte)(done ? 1 : 2)); p.WriteByte(type); });
        }

        private bool UpdateStallPrice(byte stallSlot, ushort amount, ulong price)
        {
            if (!_stall.TryGetValue(stallSlot, out var listed) || price == 0)
                return false;
            _stall[stallSlot] = (listed.Slot, listed.Amount, price);
            return true;
        }

        private bool AddStallItem(byte stallSlot, byte slot, ushort amount, ulong price)
        {
            if (stallSlot >= 10 || _stall.ContainsKey(stallSlot) || _stall.Values.Any(s => s.Slot == slot)
                || !_items.TryGetValue(slot, out var item) || amount == 0 || amount > item.Amount || price == 0)
                return false;
            _stall[stallSlot] = (slot, amount, price);
            return true;
        }

        private bool SetStallOpen(bool open)
        {
            _stallOpen = open;
            if (open && _stall.Count > 0)
                Task.Delay(1000).ContinueWith(_ => BuyFromStall());
            return true;
        }

        private void BuyFromStall()
        {
            if (!_stallOpen || _stall.Count == 0)
                return;
            var (stallSlot, listed) = (_stall.Keys.First(), _stall.Values.First());
            _stall.Remove(stallSlot);
            var item = _items[listed.Slot];
            if (item.Amount > listed.Amount) _items[listed.Slot] = (item.Id, (ushort)(item.Amount - listed.Amount));
            else _items.Remove(listed.Slot);
            Reply(0x30B7, p => { p.WriteByte(3); p.WriteByte(stallSlot); p.WriteString("Stranger"); });
        }
    }
}
