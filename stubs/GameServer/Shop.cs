// Stand-in NPC shop and storage, part of the game server stand-in (Program.cs). The spawned NPC (the
// sample's potion merchant) keeps the shop of the sample reference data (data/SampleClient, looked for
// above the program's folder: refshopgroup, refshopgoods, refscrapofpackageitem, itemdata; the price of
// a package in refpricepolicyofitem.txt) and the character's storage (150 slots, empty at first).
// Talk 0x7046 [npc, option 1 store | 3 storage] -> 0xB046 [1, option] (a storage talk also sends the
// storage); 0x703C [npc, 0] opens the storage: 0x3047 [u64 gold], 0x3049 [capacity, count, items];
// 0x704B [npc] ends the talk -> 0xB04B [1]. Moves 0x7034 other than type 0 -> 0xB034:
// buy [8, tab, slot, u16 amount, npc] -> [1, 8, count, the changed bag slots with their new amounts]
// (the bag's stacks of the item topped up to MaxStack first, then free slots) for the price times the
// amount; sell [9, slot, u16 amount, npc] -> [1, 9, slot, u16 left] for half the price a piece;
// storage: move/stack [1, from, to, u16 amount, npc] -> [1, 1, from, to, u16 amount],
// deposit [2, inventory slot, storage slot, npc] and withdraw [3, storage slot, inventory slot, npc] ->
// [1, type, from, to]; gold withdraw [11, u64] and deposit [12, u64] -> [1, type, u64]. Gold changes
// also go out as Opcodes.Gold. A refused request gets [2, u16 error]: 1 no such talk, good or item,
// 2 too little gold, 3 no free slot.
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private const byte StoreTalk = 1, StorageTalk = 3, StorageCapacity = 150, BagEnd = 45;

    private static string? SampleClient()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        return null;
    }

    /// <summary>The lines of a sample textdata file, read with the core's record readers (not made the core's reference data).</summary>
    private static List<T> Table<T>(string file, Func<T, ReferenceParser, bool> load) where T : class, new() =>
        File.ReadAllLines(Path.Combine(SampleClient() ?? ".", "server_dep", "silkroad", "textdata", file)).Where(l => l.Length > 0 && !l.StartsWith("//"))
            .Select(l => { var r = new T(); try { return load(r, new ReferenceParser(l)) ? r : null; } catch (Exception) { return null; } })
            .Where(r => r != null).ToList()!;

    private sealed class ShopData
    {
        public readonly List<RefObjChar> Characters = Table<RefObjChar>("characterdata.txt", (r, p) => r.Load(p));
        public readonly List<RefShopGroup> Groups = Table<RefShopGroup>("refshopgroup.txt", (r, p) => r.Load(p));
        public readonly List<RefShopGood> Goods = Table<RefShopGood>("refshopgoods.txt", (r, p) => r.Load(p));
        public readonly List<RefPackageItemScrap> Packages = Table<RefPackageItemScrap>("refscrapofpackageitem.txt", (r, p) => r.Load(p));
        public readonly List<RefObjItem> Items = Table<RefObjItem>("itemdata.txt", (r, p) => { r.Load(p); return r.CodeName != null; });

        /// <summary>The price of a package, by its code name (refpricepolicyofitem.txt: Service|Country|Package|PaymentDevice|PreviousCost|Cost).</summary>
        public readonly Dictionary<string, ulong> Prices = File.ReadAllLines(Path.Combine(SampleClient() ?? ".", "server_dep", "silkroad", "textdata", "refpricepolicyofitem.txt"))
            .Where(l => !l.StartsWith("//")).Select(l => l.Split('|')).Where(f => f.Length >= 6 && f[0] == "1")
            .ToDictionary(f => f[2], f => ulong.Parse(f[5]), StringComparer.OrdinalIgnoreCase);

        /// <summary>The goods of the NPC's shop tab (the tab-th of its shop groups).</summary>
        public IEnumerable<RefShopGood> Tab(uint npcRefId, byte tab)
        {
            var code = Characters.FirstOrDefault(c => c.ID == npcRefId)?.CodeName;
            var group = Groups.Where(g => string.Equals(g.NPCCodeName, code, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(tab);
            return Goods.Where(g => group != null && string.Equals(g.RefShopGroupCodeName, group.CodeName, StringComparison.OrdinalIgnoreCase));
        }

        public RefObjItem? ItemOf(string package)
        {
            var code = Packages.FirstOrDefault(p => string.Equals(p.CodeName, package, StringComparison.OrdinalIgnoreCase))?.RefItemCodeName;
            return Items.FirstOrDefault(i => string.Equals(i.CodeName, code, StringComparison.OrdinalIgnoreCase));
        }
    }

    private static readonly Lazy<ShopData> Shops = new(() => new ShopData());

    private sealed partial class Session
    {
        private readonly Dictionary<byte, (uint Id, ushort Amount)> _storage = new();
        private ulong _storageGold, _gold;
        private string? _goldOf;
        private uint _talkNpc;
        private byte _talkOption;

        private uint NpcId => _uniqueId + 200;

        /// <summary>The gold the character data gave (1000 x the level it was selected at) until it changes here.</summary>
        private ulong Gold
        {
            get => _goldOf == _character ? _gold : 1000UL * byte.Parse(_character!.Substring(_user!.Length + 1));
            set { _gold = value; _goldOf = _character; Reply(Opcodes.Gold, p => p.WriteULong(value)); }
        }

        private void Talk(Packet packet)
        {
            var npc = packet.ReadUInt();
            switch (packet.Opcode)
            {
                case Opcodes.NpcTalk:
                    var option = packet.ReadByte();
                    var ok = npc == NpcId && option is StoreTalk or StorageTalk;
                    (_talkNpc, _talkOption) = ok ? (npc, option) : (0u, (byte)0);
                    Reply(Opcodes.NpcTalkResponse, p => { p.WriteByte((byte)(ok ? 1 : 2)); if (ok) p.WriteByte(option); else p.WriteUShort(1); });
                    if (ok && option == StorageTalk)
                        SendStorage();
                    break;
                case Opcodes.StorageOpen when npc == NpcId:
                    (_talkNpc, _talkOption) = (npc, StorageTalk);
                    SendStorage();
                    break;
                case Opcodes.StorageOpen:
                    Reply(Opcodes.StorageOpen + 0x4000, p => { p.WriteByte(2); p.WriteUShort(1); });
                    break;
                default:
                    var closed = npc == _talkNpc && npc != 0;
                    if (closed)
                        _talkNpc = 0;
                    Reply(Opcodes.NpcTalkEndResponse, p => p.WriteByte((byte)(closed ? 1 : 2)));
                    break;
            }
        }

        private void SendStorage()
        {
            Reply(Opcodes.StorageGold, p => p.WriteULong(_storageGold));
            Reply(Opcodes.StorageItems, p =>
            {
                p.WriteByte(StorageCapacity);
                p.WriteByte((byte)_storage.Count);
                foreach (var item in _storage)
                    WriteItem(p, item.Key, item.Value);
            });
        }

        private static void WriteItem(Packet p, byte slot, (uint Id, ushort Amount) item)
        {
            p.WriteByte(slot);
            p.WriteUInt(item.Id);
            p.WriteUShort(item.Amount);
            p.WriteUInt(0);
            p.WriteByte(0);
        }

        /// <summary>A shop or storage move (0x7034 of a type other than 0); false leaves the packet to MoveItem.</summary>
        private bool ShopMove(Packet packet)
        {
            var type = packet.ReadByte();
            if (type == 0)
            {
                packet.SeekRead(0);
                return false;
            }

            var store = _talkNpc != 0 && _talkOption == StoreTalk;
            var storage = _talkNpc != 0 && _talkOption == StorageTalk;
            ushort error = type switch
            {
                8 when store => Buy(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort(), _items, 13, BagEnd, 8),
                9 when store => Sell(packet.ReadByte(), packet.ReadUShort(), _items, 9),
                1 when storage => StorageMove(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort()),
                2 when storage => Transfer(_items, _storage, packet.ReadByte(), packet.ReadByte(), 0, StorageCapacity, type),
                3 when storage => Transfer(_storage, _items, packet.ReadByte(), packet.ReadByte(), 13, BagEnd, type),
                11 or 12 when storage => MoveGold(type, packet.ReadULong()),
                _ => 1
            };
            if (error != 0)
                Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(2); p.WriteUShort(error); });
            return true;
        }

        /// <summary>
        /// Buys into the slots first..end-1 of the container (the bag, or a transport whose id the answer
        /// names): the partial stacks of the item first, then free slots.
        /// </summary>
        private ushort Buy(byte tab, byte slot, ushort amount, Dictionary<byte, (uint Id, ushort Amount)> into, int first, int end, byte type, uint? transport = null)
        {
            var shops = Shops.Value;
            var good = shops.Tab(PotionMerchant, tab).FirstOrDefault(g => g.SlotIndex == slot);
            var item = good == null ? null : shops.ItemOf(good.RefPackageItemCodeName);
            if (item == null || amount == 0 || !shops.Prices.TryGetValue(good!.RefPackageItemCodeName, out var price))
                return 1;
            if (Gold < price * amount)
                return 2;
            var perSlot = Math.Max((ushort)1, item.MaxStack);
            var slots = Enumerable.Range(first, end - first).Select(s => (byte)s).Where(s => into.TryGetValue(s, out var had) && had.Id == item.ID && had.Amount < perSlot)
                .Concat(Enumerable.Range(first, end - first).Select(s => (byte)s).Where(s => !into.ContainsKey(s))).ToList();
            if (slots.Sum(s => perSlot - (into.TryGetValue(s, out var had) ? had.Amount : 0)) < amount)
                return 3;

            var bought = new List<(byte Slot, (uint, ushort) Item)>();
            for (int i = 0, left = amount; left > 0; i++)
            {
                var had = into.TryGetValue(slots[i], out var stack) ? stack.Amount : 0;
                var entry = (item.ID, (ushort)Math.Min(perSlot, had + left));
                left -= entry.Item2 - had;
                into[slots[i]] = entry;
                bought.Add((slots[i], entry));
            }
            Reply(Opcodes.ItemMoveResponse, p =>
            {
                p.WriteByte(1);
                p.WriteByte(type);
                if (transport is { } id)
                    p.WriteUInt(id);
                p.WriteByte((byte)bought.Count);
                foreach (var b in bought)
                    WriteItem(p, b.Slot, b.Item);
            });
            Gold -= price * amount;
            return 0;
        }

        /// <summary>Sells from the container's slot (the bag, or a transport whose id the answer names) for half the price a piece.</summary>
        private ushort Sell(byte slot, ushort amount, Dictionary<byte, (uint Id, ushort Amount)> from, byte type, uint? transport = null)
        {
            var shops = Shops.Value;
            if (!from.TryGetValue(slot, out var item) || amount == 0 || amount > item.Amount)
                return 1;
            var package = shops.Prices.Keys.FirstOrDefault(code => shops.ItemOf(code)?.ID == item.Id);
            if (package == null)
                return 1;
            var left = (ushort)(item.Amount - amount);
            if (left == 0) from.Remove(slot);
            else from[slot] = (item.Id, left);
            Reply(Opcodes.ItemMoveResponse, p =>
            {
                p.WriteByte(1);
                p.WriteByte(type);
                if (transport is { } id)
                    p.WriteUInt(id);
                p.WriteByte(slot);
                p.WriteUShort(left);
            });
            Gold += shops.Prices[package] / 2 * amount;
            return 0;
        }

        /// <summary>From one container's slot to a free slot of the other (inventory or storage).</summary>
        private ushort Transfer(Dictionary<byte, (uint Id, ushort Amount)> from, Dictionary<byte, (uint Id, ushort Amount)> to, byte source, byte target, byte first, byte end, byte type)
        {
            if (!from.TryGetValue(source, out var item))
                return 1;
            if (target < first || target >= end || to.ContainsKey(target))
                return 3;
            from.Remove(source);
            to[target] = item;
            Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(1); p.WriteByte(type); p.WriteByte(source); p.WriteByte(target); });
            return 0;
        }

        /// <summary>Within the storage: onto a free slot, onto the same item up to its MaxStack, else a swap.</summary>
        private ushort StorageMove(byte source, byte target, ushort amount)
        {
            if (source == target || target >= StorageCapacity || !_storage.TryGetValue(source, out var item) || amount == 0 || amount > item.Amount)
                return 1;
            if (!_storage.TryGetValue(target, out var other))
                _storage[target] = (item.Id, amount);
            else if (other.Id == item.Id)
            {
                amount = (ushort)Math.Min(amount, Math.Max(0, (Shops.Value.Items.FirstOrDefault(i => i.ID == item.Id)?.MaxStack ?? 1) - other.Amount));
                _storage[target] = (item.Id, (ushort)(other.Amount + amount));
            }
            else
            {
                (_storage[target], _storage[source]) = (item, other);
                amount = item.Amount;
            }
            if (other.Id == 0 || other.Id == item.Id)
            {
                if (amount == item.Amount) _storage.Remove(source);
                else _storage[source] = (item.Id, (ushort)(item.Amount - amount));
            }
            Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(1); p.WriteByte(1); p.WriteByte(source); p.WriteByte(target); p.WriteUShort(amount); });
            return 0;
        }

        /// <summary>11 takes gold out of the storage, 12 puts it in.</summary>
        private ushort MoveGold(byte type, ulong amount)
        {
            if (amount == 0 || amount > (type == 11 ? _storageGold : Gold))
                return 2;
            _storageGold = type == 11 ? _storageGold - amount : _storageGold + amount;
            Reply(Opcodes.ItemMoveResponse, p => { p.WriteByte(1); p.WriteByte(type); p.WriteULong(amount); });
            Gold = type == 11 ? Gold + amount : Gold - amount;
            return 0;
        }
    }
}
