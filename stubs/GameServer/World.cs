// Stand-in world, part of the game server stand-in (Program.cs): the selected character comes with
// gold, skill points, experience, an inventory (HP herbs in two stacks, a sword; at level 1 also
// alchemy tablets, magic and attribute stones, see Alchemy.cs), a mastery and two
// skills of the sample client (data/SampleClient). Once the client has loaded the world the agent
// spawns around the character three monsters (the first walks toward it), an NPC, another player and
// an HP herb on the ground.
// It answers inventory moves (0x7034: moves, stacks up to 50 herbs, swaps) and item uses (0x704C:
// an HP herb heals 120 HP), selecting the other player makes that player invite the character to a
// party (accepting it sends the party's roster), and a skill cast on a monster (0x7074) kills it:
// its death, despawn, and 60 experience (level up every level x 100, the Exp_C of the sample's
// leveldata.txt). A pickup (0x7074 [1, 2, 1, item])
// of an item on the ground within PickupReach takes it off the ground (despawn) and into the bag: onto
// the first stack of it with room for all, else the first free slot, as 0xB034 [1, 6, slot, the item
// as picked up: id, u16 amount, durability 0, plus 0]; gold (a sample item whose code name starts with
// ITEM_ETC_GOLD) adds to the gold instead (slot 0xFE in that answer, and the new gold); out of reach
// or with no room nothing changes. A mastery level-up (0x70A2: mastery id, levels) raises the mastery
// while it stays at or below the character's level and answers 0xB0A2 [1, mastery id, new level],
// else [2].
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private const uint HpHerb = 5, Sword = 3633, Mangnyang = 1933, PotionMerchant = 2000;
    private const ushort HerbStack = 50;
    private const float PickupReach = 50f;
    private const uint Adventurer = 1907; // the sample's player character, which "Stranger" is

    private sealed partial class Session
    {
        private readonly Dictionary<byte, (uint Id, ushort Amount)> _items = new();
        private readonly HashSet<uint> _monsters = new();
        private readonly Dictionary<uint, (uint Id, ushort Amount, Position At)> _ground = new();
        private byte _level, _mastery;
        private long _experience;
        private int _health, _maxHealth;
        private uint _strangerId;

        private long ExperienceOfLevel => _level * 100L;

        /// <summary>What follows the position in the character data (see Opcodes.CharacterData).</summary>
        private void WriteDetails(Packet p, byte level)
        {
            _level = level;
            _maxHealth = _health = level * 100;
            _items.Clear();
            _items[6] = (Sword, 1);
            _items[13] = (HpHerb, 30);
            _items[14] = (HpHerb, 20);
            if (level == 1)
                _items[43] = (TransportTicket, 1); // see Transport.cs
            if (level == 1)
                _items[44] = (Tablet, 5);
            if (level == 1)
                (_items[41], _items[42]) = ((MagicStone, 10), (AttributeStone, 10));
            _health -= 50;

            p.WriteULong(1000UL * level);
            p.WriteUInt(10u * level);
            p.WriteLong(_experience = 40);
            p.WriteLong(ExperienceOfLevel);
            p.WriteUShort((ushort)(20 + level));
            p.WriteUShort((ushort)(20 + level));
            p.WriteByte(45);
            p.WriteByte((byte)_items.Count);
            foreach (var item in _items)
            {
                p.WriteByte(item.Key);
                p.WriteUInt(item.Value.Id);
                p.WriteUShort(item.Value.Amount);
                p.WriteUInt(item.Value.Id == Sword ? 60u : 0u);
                p.WriteByte(0);
            }
            p.WriteByte(1);
            p.WriteUInt(257);
            p.WriteByte(_mastery = level);
            p.WriteByte(2);
            foreach (var skill in new uint[] { 1, 3 })
            {
                p.WriteUInt(skill);
                p.WriteBool(true);
            }
        }

        /// <summary>0x70A2: the character's one mastery (257) goes up by the levels asked, up to the character's level.</summary>
        private void RaiseMastery(Packet packet)
        {
            uint mastery = packet.ReadUInt();
            byte levels = packet.ReadByte();
            bool ok = mastery == 257 && levels > 0 && _mastery + levels <= _level;
            if (ok)
                _mastery += levels;
            Reply(0xB0A2, p => { p.WriteByte((byte)(ok ? 1 : 2)); if (ok) { p.WriteUInt(mastery); p.WriteByte(_mastery); } });
        }

        /// <summary>The character's HP after the details took some off (an HP herb has something to heal).</summary>
        private void SendHealth() => Reply(Opcodes.EntityHealth, p => { p.WriteUInt(_uniqueId); p.WriteUInt((uint)_health); p.WriteUInt(_level * 50u); });

        /// <summary>Spawns the small world around the character.</summary>
        private void SpawnWorld()
        {
            var at = Current();
            for (uint i = 1; i <= 3; i++)
            {
                var id = _uniqueId + 100 + i;
                _monsters.Add(id);
                Spawn(1, id, Mangnyang, Near(at, 10f * i, 5f), p => { p.WriteByte((byte)MonsterRarity.General); p.WriteUInt(60); });
            }
            Spawn(2, _uniqueId + 200, PotionMerchant, Near(at, -15f, 0f), _ => { });
            _strangerId = _uniqueId + 300;
            Spawn(3, _strangerId, Adventurer, Near(at, 0f, 12f), p => { p.WriteString("Stranger"); p.WriteByte((byte)JobType.None); p.WriteString("Wanderers"); });
            var herb = _ground[_uniqueId + 400] = (HpHerb, 3, Near(at, 3f, -3f));
            Spawn(4, _uniqueId + 400, herb.Id, herb.At, p => { p.WriteUShort(herb.Amount); p.WriteUInt(0); });
            SpawnGates();
            // The first monster sets off toward the character.
            Reply(MoveAnswer, p => { p.WriteUInt(_uniqueId + 101); p.WriteByte(1); Write(p, Near(at, 5f, 2f)); Write(p, Near(at, 10f, 5f)); });
            SendHealth();
        }

        private static Position Near(Position at, float dx, float dy) => new(at.X + dx, at.Y + dy, at.Region) { Z = at.Z };

        private void Spawn(byte kind, uint uniqueId, uint refId, Position position, Action<Packet> rest) => Reply(Opcodes.EntitySpawn, p =>
        {
            p.WriteByte(kind);
            p.WriteUInt(uniqueId);
            p.WriteUInt(refId);
            Write(p, position);
            rest(p);
        });

        /// <summary>byte 0, from, to, amount: moved, stacked or swapped; anything else is refused (byte 2).</summary>
        private void MoveItem(Packet packet)
        {
            var type = packet.ReadByte();
            var from = packet.ReadByte();
            var to = packet.ReadByte();
            var amount = packet.ReadUShort();
            if (type != 0 || from == to || to >= 45 || !_items.TryGetValue(from, out var source) || amount == 0 || amount > source.Amount)
            {
                Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(2); p.WriteByte(1); });
                return;
            }

            if (!_items.TryGetValue(to, out var target))
            {
                _items[to] = (source.Id, amount);
                if (amount == source.Amount) _items.Remove(from);
                else _items[from] = (source.Id, (ushort)(source.Amount - amount));
            }
            else if (target.Id == source.Id && source.Id == HpHerb)
            {
                amount = (ushort)Math.Min(amount, HerbStack - target.Amount);
                _items[to] = (target.Id, (ushort)(target.Amount + amount));
                if (amount == source.Amount) _items.Remove(from);
                else _items[from] = (source.Id, (ushort)(source.Amount - amount));
            }
            else
            {
                _items[to] = source;
                _items[from] = target;
            }
            Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(1); p.WriteByte(0); p.WriteByte(from); p.WriteByte(to); p.WriteUShort(amount); });
        }

        /// <summary>byte slot, uint target: one piece is used up; an HP herb heals 120 HP.</summary>
        private void UseItem(Packet packet)
        {
            var slot = packet.ReadByte();
            if (!_items.TryGetValue(slot, out var item) || item.Id != HpHerb)
            {
                Reply(Opcodes.ItemUseResponse, p => { p.WriteByte(2); p.WriteByte(1); });
                return;
            }
            var left = (ushort)(item.Amount - 1);
            if (left == 0) _items.Remove(slot);
            else _items[slot] = (item.Id, left);
            Reply(Opcodes.ItemUseResponse, p => { p.WriteByte(1); p.WriteByte(slot); p.WriteUShort(left); });
            _health = Math.Min(_maxHealth, _health + 120);
            SendHealth();
        }

        /// <summary>Selecting the other player makes them invite the character (byte 3 party invitation, their id, byte settings).</summary>
        private void Select(uint uniqueId)
        {
            if (uniqueId == _strangerId && _strangerId != 0)
                Reply((ushort)vBot.Core.ConstantProvider.ned(172), p => { p.WriteByte(3); p.WriteUInt(_strangerId); p.WriteByte(1); });
        }

        /// <summary>An accepted invitation: the roster (byte 1, uint party id, uint leader, byte settings, the members).</summary>
        private void Answer(Packet packet)
        {
            if (packet.ReadByte() != 1 || packet.ReadByte() != 1 || _strangerId == 0)
                return;
            var at = Current();
            Reply((ushort)vBot.Core.ConstantProvider.ned(286), p =>
            {
                p.WriteByte(1);
                p.WriteUInt(1);
                p.WriteUInt(_strangerId);
                p.WriteByte(1);
                p.WriteByte(2);
                WriteMember(p, _strangerId, "Stranger", 30, Near(at, 0f, 12f));
                WriteMember(p, _uniqueId, _character!, _level, at);
            });
        }

        private static void WriteMember(Packet p, uint id, string name, byte level, Position at)
        {
            p.WriteUInt(id);
            p.WriteString(name);
            p.WriteUInt(0);
            p.WriteByte(level);
            p.WriteByte(0xAA);
            Write(p, at);
            p.WriteString("Wanderers");
            p.WriteUInt(257);
            p.WriteUInt(0);
        }

        /// <summary>byte 1, byte action, uint skill, byte target kind, uint target: a cast on a monster kills it.
        /// A pickup is [1, 2, 1, uint item]. A cancel ([2]) and a trace ([1, 3, 1, uint target]) change nothing here.</summary>
        private void Act(Packet packet)
        {
            if (packet.ReadByte() != 1 || packet.ReadByte() is var action && action == 3)
                return;
            if (action == 2)
            {
                if (packet.ReadByte() == 1)
                    PickUp(packet.ReadUInt());
                return;
            }
            packet.ReadUInt();
            if (packet.ReadByte() != 1)
                return;
            var target = packet.ReadUInt();
            if (!_monsters.Remove(target))
                return;
            Reply(Opcodes.EntityLifeState, p => { p.WriteUInt(target); p.WriteByte((byte)LifeState.Dead); });
            Reply(Opcodes.EntityDespawn, p => p.WriteUInt(target));
            _experience += 60;
            if (_experience >= ExperienceOfLevel)
            {
                _experience -= ExperienceOfLevel;
                _level++;
                _maxHealth = _health = _level * 100;
            }
            Reply(Opcodes.Experience, p => { p.WriteByte(_level); p.WriteLong(_experience); p.WriteLong(ExperienceOfLevel); });
            SendHealth();
        }

        /// <summary>The item on the ground within reach goes into the bag (or, gold, to the gold); see the top of the file.</summary>
        private void PickUp(uint id)
        {
            if (!_ground.TryGetValue(id, out var item) || Current().DistanceTo(item.At) > PickupReach)
                return;
            var record = Shops.Value.Items.FirstOrDefault(i => i.ID == item.Id);
            var gold = record?.CodeName.StartsWith("ITEM_ETC_GOLD", StringComparison.Ordinal) == true;
            var perSlot = Math.Max((ushort)1, record?.MaxStack ?? (ushort)1);
            var slots = Enumerable.Range(13, BagEnd - 13).Select(s => (byte)s).ToList();
            var slot = gold ? (byte)0xFE : slots.Where(s => _items.TryGetValue(s, out var had) && had.Id == item.Id && had.Amount + item.Amount <= perSlot)
                .Concat(slots.Where(s => !_items.ContainsKey(s))).DefaultIfEmpty((byte)0).First();
            if (slot == 0)
                return;
            _ground.Remove(id);
            Reply(Opcodes.EntityDespawn, p => p.WriteUInt(id));
            Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(1); p.WriteByte(6); WriteItem(p, slot, (item.Id, item.Amount)); });
            if (gold)
                Gold += item.Amount;
            else
                _items[slot] = (item.Id, (ushort)(item.Amount + (_items.TryGetValue(slot, out var stack) ? stack.Amount : 0)));
        }
    }
}
