// Stand-in alchemy, part of the game server stand-in (Program.cs). Its opcodes are the core's
// hidden-table ids, read through the same table the core sends them with (ConstantProvider.ned:
// 355 dismantle, 357 elixir fuse or cancel, 361 manufacture, 364 magic/attribute stone); each
// answer goes out on the request's opcode + 0x4000. An answer is [1, action, type, result, slot,
// uint item id, plus] with result 1 succeeded, 0 failed, 2 destroyed ([1, 1] for a cancel), or
// [2, ushort error]: 1 an empty slot or a slot named twice, 2 the target is not equipment (the
// sword is the stand-in's one piece of equipment), 3 a malformed request, 4 no free slot.
// Rules: a fuse uses up one piece of each other item named (elixir, powder, stone). An elixir raises
// the plus by one while the plus is below 4; at 4 and above it fails and the plus falls back to 0,
// unless a powder was named (the plus stays). A magic or attribute stone takes on equipment.
// Manufacture takes one piece of each of 2 or more materials and makes a sword (+0) in the first
// free slot. Dismantle destroys the piece of equipment. The plus is kept by slot (an item move does
// not carry it). A level-1 character comes with five tablets (the sample's recipe: a herb makes a
// sword) in its last bag slot.
using vBot.Core;
using vBot.Core.Network;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private static readonly ushort Dismantle = (ushort)ConstantProvider.ned(355), ElixirFuse = (ushort)ConstantProvider.ned(357),
        Manufacture = (ushort)ConstantProvider.ned(361), StoneFuse = (ushort)ConstantProvider.ned(364);
    private const uint Tablet = 6000;

    private static bool IsAlchemy(ushort opcode) => opcode == Dismantle || opcode == ElixirFuse || opcode == Manufacture || opcode == StoneFuse;

    private sealed partial class Session
    {
        private readonly Dictionary<byte, byte> _plus = new();

        private void Alchemy(Packet packet)
        {
            var answer = (ushort)(packet.Opcode + 0x4000);
            var action = packet.ReadByte();
            if (packet.Opcode == ElixirFuse && action == 1)
            {
                Reply(answer, p => { p.WriteByte(1); p.WriteByte(1); });
                return;
            }
            // Dismantle: [1, slot]; the others: [2, type, count, slots...].
            var type = packet.Opcode == Dismantle ? (byte)1 : packet.ReadByte();
            var slots = packet.Opcode == Dismantle ? [packet.ReadByte()] : packet.ReadBytes(packet.ReadByte());
            ushort error = slots.Length == 0 || slots.Distinct().Count() != slots.Length ? (ushort)3
                : slots.Any(s => !_items.ContainsKey(s)) ? (ushort)1
                : packet.Opcode != Manufacture && _items[slots[0]].Id != Sword ? (ushort)2
                : packet.Opcode == Manufacture && slots.Length < 2 ? (ushort)3 : (ushort)0;
            byte made = 0;
            if (error == 0 && packet.Opcode == Manufacture && !TryFreeSlot(out made))
                error = 4;
            if (error != 0)
            {
                Reply(answer, p => { p.WriteByte(2); p.WriteUShort(error); });
                return;
            }

            byte slot = slots[0], result = 1;
            if (packet.Opcode == Manufacture)
            {
                foreach (var material in slots)
                    TakeOne(material);
                _items[slot = made] = (Sword, 1);
                _plus[made] = 0;
            }
            else if (packet.Opcode == Dismantle)
            {
                _items.Remove(slot);
                _plus.Remove(slot);
                result = 2;
            }
            else
            {
                foreach (var used in slots.Skip(1))
                    TakeOne(used);
                _plus.TryGetValue(slot, out var plus);
                if (packet.Opcode == ElixirFuse)
                {
                    result = (byte)(plus < 4 ? 1 : 0);
                    _plus[slot] = result == 1 ? (byte)(plus + 1) : slots.Length > 2 ? plus : (byte)0;
                }
            }
            _plus.TryGetValue(slot, out var now);
            Reply(answer, p =>
            {
                p.WriteByte(1);
                p.WriteByte(2);
                p.WriteByte(type);
                p.WriteByte(result);
                p.WriteByte(slot);
                p.WriteUInt(_items.TryGetValue(slot, out var item) ? item.Id : Sword);
                p.WriteByte(now);
            });
        }

        private void TakeOne(byte slot)
        {
            var item = _items[slot];
            if (item.Amount <= 1) _items.Remove(slot);
            else _items[slot] = (item.Id, (ushort)(item.Amount - 1));
        }

        private bool TryFreeSlot(out byte slot)
        {
            for (slot = 13; slot < 45; slot++)
                if (!_items.ContainsKey(slot))
                    return true;
            return false;
        }
    }
}
