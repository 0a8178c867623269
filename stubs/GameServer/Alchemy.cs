// Stand-in alchemy, part of the game server stand-in (Program.cs). Its opcodes are the core's
// hidden-table ids, read through the same table the core sends them with (ConstantProvider.ned:
// 355 dismantle, 357 elixir fuse or cancel, 361 manufacture, 364 magic/attribute stone); each
// answer goes out on the request's opcode + 0x4000. An answer is [1, action, type, result, slot,
// uint item id, plus, ulong attributes (5 bits each), byte count, count x (uint magic option id,
// uint value)] with result 1 succeeded, 0 failed, 2 destroyed ([1, 1] for a cancel), or
// [2, ushort error]: 1 an empty slot or a slot named twice, 2 the target is not equipment (the
// sword is the stand-in's one piece of equipment), 3 a malformed request, 4 no free slot, 5 the
// stone does not fit the item.
// Rules: a fuse uses up one piece of each other item named (elixir, powder, stone). An elixir raises
// the plus by one while the plus is below 4; at 4 and above it fails and the plus falls back to 0,
// unless a powder was named (the plus stays). A stone (an alchemy item, TypeID3 15) raises what its
// Desc1 names by its Param1: a magic stone the item's option of that group (the option of the
// item's degree and type in magicoption.txt, up to its MaxValue), an attribute stone
// that attribute (the sword is a weapon: its slots go in the groups' order, Durability first; up to
// 31). It succeeds while the value is below the maximum; at the maximum it fails, nothing changes.
// Manufacture takes one piece of each of 2 or more materials and makes a sword (+0) in the first
// free slot. Dismantle destroys the piece of equipment. The plus is kept by slot (an item move does
// not carry it, nor the options). A level-1 character comes with five tablets (the sample's recipe:
// a herb makes a sword) in its last bag slot, ten magic stones (Damage +1, slot 41) and ten
// attribute stones (Durability +8, slot 42).
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private static readonly ushort Dismantle = (ushort)ConstantProvider.ned(355), ElixirFuse = (ushort)ConstantProvider.ned(357),
        Manufacture = (ushort)ConstantProvider.ned(361), StoneFuse = (ushort)ConstantProvider.ned(364);
    private const uint Tablet = 6000, MagicStone = 6001, AttributeStone = 6002;
    private static readonly Lazy<List<RefMagicOpt>> MagicOptions = new(() => Table<RefMagicOpt>("magicoption.txt", (r, p) => r.Load(p)));

    private static bool IsAlchemy(ushort opcode) => opcode == Dismantle || opcode == ElixirFuse || opcode == Manufacture || opcode == StoneFuse;

    private sealed partial class Session
    {
        private readonly Dictionary<byte, byte> _plus = new();
        private readonly Dictionary<byte, Dictionary<(byte Type, uint Key), uint>> _stoned = new();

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
            var raises = error == 0 && packet.Opcode == StoneFuse ? Raises(type, _items[slots[0]].Id, _items[slots[^1]].Id) : null;
            if (error == 0 && packet.Opcode == StoneFuse && (slots.Length != 2 || raises == null))
                error = 5;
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
                _stoned.Remove(made);
            }
            else if (packet.Opcode == Dismantle)
            {
                _items.Remove(slot);
                _plus.Remove(slot);
                _stoned.Remove(slot);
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
                else
                {
                    var (key, max, step) = raises!.Value;
                    var stoned = _stoned.TryGetValue(slot, out var values) ? values : _stoned[slot] = new();
                    stoned.TryGetValue((type, key), out var value);
                    result = (byte)(value < max ? 1 : 0);
                    stoned[(type, key)] = Math.Min(max, value + step);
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
                _stoned.TryGetValue(slot, out var stoned);
                var options = stoned?.Where(o => o.Key.Type == (byte)AlchemyType.MagicStone).ToList() ?? new();
                p.WriteULong(stoned?.Where(o => o.Key.Type == (byte)AlchemyType.AttributeStone).Aggregate(0UL, (bits, o) => bits | (ulong)o.Value << (int)(o.Key.Key * 5)) ?? 0);
                p.WriteByte((byte)options.Count);
                foreach (var option in options)
                {
                    p.WriteUInt(option.Key.Key);
                    p.WriteUInt(option.Value);
                }
            });
        }

        /// <summary>What the stone raises on the item (the magic option's id or the attribute's slot), up to what, by how much; null when it does not fit.</summary>
        private static (uint Key, uint Max, uint Step)? Raises(byte type, uint itemId, uint stoneId)
        {
            var item = Shops.Value.Items.FirstOrDefault(i => i.ID == itemId);
            var stone = Shops.Value.Items.FirstOrDefault(i => i.ID == stoneId);
            if (item == null || stone == null || stone.TypeID3 != 15)
                return null;
            if (type == (byte)AlchemyType.MagicStone)
                return MagicOptions.Value.FirstOrDefault(o => o.Group == stone.Desc1 && o.Level == item.Degree && o.TypeID3 == item.TypeID3 && o.TypeID4 == item.TypeID4) is { } option
                    ? (option.Id, (uint)option.MaxValue, (uint)stone.Param1) : null;
            return type == (byte)AlchemyType.AttributeStone && Enum.TryParse<ItemAttributeGroup>(stone.Desc1, out var group) && group <= ItemAttributeGroup.Critical
                ? ((uint)group, 31u, (uint)stone.Param1) : null;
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
