/*
 * Gives scripts a read-only view of the spawned world. Each World member asks SpawnManager again
 * for one entity type: players, NPCs, monsters, dropped items or portals. A failed lookup becomes
 * an empty list, a null or zero rather than an exception. Matches are wrapped in EntityInfo,
 * NpcInfo, MonsterInfo, PortalInfo or DropInfo. The wrappers keep a reference to the spawned
 * object and read its fields on every property access instead of copying values at construction.
 * So a list returned earlier shows whatever that object holds when it is read.
 */
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Client;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Scripting.API;

public static class World
{
    /// <summary>
    /// Returns a new list on every call, so callers may change it without touching SpawnManager's
    /// collection.
    /// </summary>
    public static List<EntityInfo> GetPlayers()
    {
        if (!SpawnManager.TryGetEntities<SpawnedPlayer>(out var players))
            return [];

        return players.Select(e => new EntityInfo(e)).ToList();
    }

    /// <summary>
    /// Needs an exact name match, ignoring case: "bob" finds "Bob" but not "Bobby". Players whose
    /// Name is null are skipped, and the first match in enumeration order wins.
    /// </summary>
    public static EntityInfo? GetPlayer(string name)
    {
        if (!SpawnManager.TryGetEntities<SpawnedPlayer>(out var players))
            return null;

        var player = players.FirstOrDefault(p =>
            p.Name?.Equals(name, StringComparison.OrdinalIgnoreCase) == true);

        return player == null ? null : new EntityInfo(player);
    }

    /// <summary>
    /// Counts every spawned player, with no filter.
    /// </summary>
    public static int PlayerCount
    {
        get
        {
            if (!SpawnManager.TryGetEntities<SpawnedPlayer>(out var players))
                return 0;

            return players.Count();
        }
    }

    public static List<NpcInfo> GetNPCs()
    {
        if (!SpawnManager.TryGetEntities<SpawnedNpcNpc>(out var npcs))
            return [];

        return npcs.Select(e => new NpcInfo(e)).ToList();
    }

    /// <summary>
    /// Unlike GetPlayer, this is a case-insensitive substring match on the record's real name, so
    /// "guard" finds the first NPC whose name contains it. An NPC with no record or no real name
    /// never matches.
    /// </summary>
    public static NpcInfo? GetNPC(string name)
    {
        if (!SpawnManager.TryGetEntities<SpawnedNpcNpc>(out var npcs))
            return null;

        var npc = npcs.FirstOrDefault(n =>
            n.Record?.GetRealName()?.Contains(name, StringComparison.OrdinalIgnoreCase) == true);

        return npc == null ? null : new NpcInfo(npc);
    }

    public static int NPCCount
    {
        get
        {
            if (!SpawnManager.TryGetEntities<SpawnedNpcNpc>(out var npcs))
                return 0;

            return npcs.Count();
        }
    }

    public static List<MonsterInfo> GetMonsters()
    {
        if (!SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters))
            return [];

        return monsters.Select(e => new MonsterInfo(e)).ToList();
    }

    /// <summary>
    /// Alive here needs both LifeState.Alive and Health &gt; 0, which is stricter than
    /// EntityInfo.IsAlive, which checks only LifeState. The same filter is repeated in
    /// GetNearestMonster and AliveMonsterCount and should stay in step with it.
    /// </summary>
    public static List<MonsterInfo> GetAliveMonsters()
    {
        if (!SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters))
            return [];

        return monsters
            .Where(m => m.State?.LifeState == LifeState.Alive && m.Health > 0)
            .Select(e => new MonsterInfo(e))
            .ToList();
    }

    /// <summary>
    /// Applies the alive filter, then sorts by DistanceToPlayer. OrderBy is stable, so of two
    /// monsters at the same distance the earlier one in enumeration order is returned. Returns null
    /// when none is alive.
    /// </summary>
    public static MonsterInfo? GetNearestMonster()
    {
        if (!SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters))
            return null;

        var monster = monsters
            .Where(m => m.State?.LifeState == LifeState.Alive && m.Health > 0)
            .OrderBy(m => m.DistanceToPlayer)
            .FirstOrDefault();

        return monster == null ? null : new MonsterInfo(monster);
    }

    /// <summary>
    /// Returns every monster whose real name contains the text, ignoring case, whether alive or
    /// not.
    /// </summary>
    public static List<MonsterInfo> GetMonstersByName(string name)
    {
        if (!SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters))
            return [];

        return monsters
            .Where(m => m.Record?.GetRealName()?.Contains(name, StringComparison.OrdinalIgnoreCase) == true)
            .Select(e => new MonsterInfo(e))
            .ToList();
    }

    public static int MonsterCount
    {
        get
        {
            if (!SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters))
                return 0;

            return monsters.Count();
        }
    }

    /// <summary>
    /// Uses the same alive test as GetAliveMonsters, so it equals that list's Count without
    /// building the list.
    /// </summary>
    public static int AliveMonsterCount
    {
        get
        {
            if (!SpawnManager.TryGetEntities<SpawnedMonster>(out var monsters))
                return 0;

            return monsters.Count(m => m.State?.LifeState == LifeState.Alive && m.Health > 0);
        }
    }

    public static List<DropInfo> GetDrops()
    {
        if (!SpawnManager.TryGetEntities<SpawnedItem>(out var items))
            return [];

        return items.Select(e => new DropInfo(e)).ToList();
    }

    /// <summary>
    /// Orders drops by the distance of their source position to the player. No drop is filtered out
    /// first.
    /// </summary>
    public static DropInfo? GetNearestDrop()
    {
        if (!SpawnManager.TryGetEntities<SpawnedItem>(out var items))
            return null;

        var drop = items.OrderBy(d => d.Movement.Source.DistanceToPlayer()).FirstOrDefault();

        return drop == null ? null : new DropInfo(drop);
    }

    public static int DropCount
    {
        get
        {
            if (!SpawnManager.TryGetEntities<SpawnedItem>(out var items))
                return 0;

            return items.Count();
        }
    }

    /// <summary>
    /// Looks the id up directly, without enumerating, and returns null when SpawnManager has no
    /// SpawnedBionic under that id.
    /// </summary>
    public static EntityInfo? GetEntityById(uint uniqueId)
    {
        var entity = SpawnManager.GetEntity<SpawnedBionic>(uniqueId);

        return entity == null ? null : new EntityInfo(entity);
    }
    public static List<PortalInfo> GetPortals()
    {
        if (!SpawnManager.TryGetEntities<SpawnedPortal>(out var portals))
            return [];

        return portals.Select(e => new PortalInfo(e)).ToList();
    }
}

/// <summary>
/// Base wrapper shared by players, NPCs, monsters and portals. Every property reads through to the
/// wrapped SpawnedBionic when it is accessed.
/// </summary>
public class EntityInfo
{
    protected readonly SpawnedBionic _entity;

    internal EntityInfo(SpawnedBionic entity)
    {
        _entity = entity;
    }

    public uint UniqueId => _entity.UniqueId;
    public uint ModelId => _entity.Id;
    /// <summary>
    /// Virtual, so subclasses can change the name used by ToString and by PortalInfo.MatchesName.
    /// It falls back to "Unknown" when there is no record or real name.
    /// </summary>
    public virtual string Name => _entity.Record?.GetRealName() ?? "Unknown";
    public int Health => _entity.Health;
    public double Distance => _entity.DistanceToPlayer;
    public float X => _entity.Movement.Source.X;
    public float Y => _entity.Movement.Source.Y;
    /// <summary>
    /// Checks only LifeState; a monster can show IsAlive true with Health 0, and World's alive
    /// filters would leave it out.
    /// </summary>
    public bool IsAlive => _entity.State?.LifeState == LifeState.Alive;

    /// <summary>
    /// Passes the entity's TrySelect result straight back to the script.
    /// </summary>
    public bool Select() => _entity.TrySelect();

    public bool SetReturnPoint() => _entity.TrySetReturnPoint();

    public override string ToString() => $"{Name} (UniqueId: {UniqueId}, ModelId: {ModelId}, HP: {Health})";
}

public class NpcInfo : EntityInfo
{
    private readonly SpawnedNpcNpc _npc;

    internal NpcInfo(SpawnedNpcNpc npc) : base(npc)
    {
        _npc = npc;
    }

    public string CodeName => _npc.Record?.CodeName ?? string.Empty;
}

public class MonsterInfo : EntityInfo
{
    private readonly SpawnedMonster _monster;

    internal MonsterInfo(SpawnedMonster monster) : base(monster)
    {
        _monster = monster;
    }

    public bool IsAttackingPlayer => _monster.AttackingPlayer;
    public uint TargetId => _monster.TargetId;
    public int MaxHealth => _monster.MaxHealth;

    /// <summary>
    /// Rounds to the nearest whole percent and clamps to 0..100. For example, Health 37 of 120 is
    /// 30.83, which gives 31. A max of 0 or less returns 0 instead of dividing by zero.
    /// Math.Round's default rounds halves to even, so 1 of 200 (0.5) gives 0.
    /// </summary>
    public int HPPercent
    {
        get
        {
            var max = MaxHealth;
            if (max <= 0) return 0;
            return Math.Clamp((int)Math.Round(Health * 100.0 / max), 0, 100);
        }
    }

    public bool IsChampion => _monster.Rarity == MonsterRarity.Champion;
    /// <summary>
    /// True for any of the four unique rarities, solo or party, while IsUnique2 and IsUniqueParty
    /// each test a single value.
    /// </summary>
    public bool IsUnique => _monster.Rarity is MonsterRarity.Unique or MonsterRarity.Unique2 or MonsterRarity.UniqueParty or MonsterRarity.Unique2Party;
    public int Level => _monster.Record?.Level ?? 0;

    public int RarityId => (int)_monster.Rarity;
    public string RarityName => _monster.Rarity.ToString();
    public bool IsGeneral => _monster.Rarity == MonsterRarity.General;
    public bool IsGiant => _monster.Rarity == MonsterRarity.Giant;
    public bool IsTitan => _monster.Rarity == MonsterRarity.Titan;
    public bool IsElite => _monster.Rarity == MonsterRarity.Elite;
    public bool IsEliteStrong => _monster.Rarity == MonsterRarity.EliteStrong;
    public bool IsUnique2 => _monster.Rarity == MonsterRarity.Unique2;
    public bool IsGeneralParty => _monster.Rarity == MonsterRarity.GeneralParty;
    public bool IsChampionParty => _monster.Rarity == MonsterRarity.ChampionParty;
    public bool IsUniqueParty => _monster.Rarity == MonsterRarity.UniqueParty;
    public bool IsGiantParty => _monster.Rarity == MonsterRarity.GiantParty;
    public bool IsTitanParty => _monster.Rarity == MonsterRarity.TitanParty;
    public bool IsEliteParty => _monster.Rarity == MonsterRarity.EliteParty;
    public bool IsUnique2Party => _monster.Rarity == MonsterRarity.Unique2Party;
    public bool IsEvent => (int)_monster.Rarity == 255;
}

public class PortalInfo : EntityInfo
{
    private readonly SpawnedPortal _portal;

    internal PortalInfo(SpawnedPortal portal) : base(portal)
    {
        _portal = portal;
    }

    public string OwnerName => _portal.OwnerName ?? string.Empty;
    public string CodeName => _portal.Record?.CodeName ?? string.Empty;

    /// <summary>
    /// Searches ReferenceManager.TeleportData linearly for the entry tied to this portal's record
    /// ID. The search repeats on every read, and the result is empty when there is no record or no
    /// matching entry.
    /// </summary>
    public string ZoneName
    {
        get
        {
            var refChar = _portal.Record;
            if (refChar == null) return string.Empty;
            var teleport = ReferenceManager.TeleportData.FirstOrDefault(t => t.AssocRefObjId == refChar.ID);
            return teleport?.ZoneName ?? string.Empty;
        }
    }

    /// <summary>
    /// Builds a new list on every read, skipping null links, links without a target and targets
    /// with a blank zone name.
    /// </summary>
    public List<string> DestinationZones
    {
        get
        {
            var zones = new List<string>();
            if (_portal.Links == null) return zones;
            foreach (var link in _portal.Links)
            {
                var dest = link?.Target;
                if (dest != null && !string.IsNullOrWhiteSpace(dest.ZoneName))
                    zones.Add(dest.ZoneName);
            }
            return zones;
        }
    }

    /// <summary>
    /// A blank search never matches. Otherwise it tests, case-insensitively and in this order, the
    /// name, code name, own zone and each destination zone as substrings, and stops at the first
    /// hit. "town" matches a portal whose destination zone contains "Town".
    /// </summary>
    public bool MatchesName(string search)
    {
        if (string.IsNullOrWhiteSpace(search))
            return false;

        var cmp = StringComparison.OrdinalIgnoreCase;
        if ((Name ?? string.Empty).IndexOf(search, cmp) >= 0) return true;
        if (CodeName.IndexOf(search, cmp) >= 0) return true;
        if (ZoneName.IndexOf(search, cmp) >= 0) return true;
        foreach (var z in DestinationZones)
        {
            if (z.IndexOf(search, cmp) >= 0) return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the zone in brackets only when there is one: name "Gate" with zone "Harbor" gives "Gate
    /// (Harbor)", and with no zone just "Gate".
    /// </summary>
    public string DisplayLabel
    {
        get
        {
            var zone = ZoneName;
            return string.IsNullOrWhiteSpace(zone) ? Name : $"{Name} ({zone})";
        }
    }
}

/// <summary>
/// Stands apart from EntityInfo because a dropped item is a SpawnedItem, not a SpawnedBionic.
/// </summary>
public class DropInfo
{
    private readonly SpawnedItem _item;

    internal DropInfo(SpawnedItem item)
    {
        _item = item;
    }

    public uint UniqueId => _item.UniqueId;
    public string Name => _item.Record?.GetRealName() ?? "Unknown";
    /// <summary>
    /// Uses the source position's DistanceToPlayer(), the same measure GetNearestDrop sorts by.
    /// </summary>
    public double Distance => _item.Movement.Source.DistanceToPlayer();
    public float X => _item.Movement.Source.X;
    public float Y => _item.Movement.Source.Y;
    /// <summary>
    /// Needs a positive amount as well as a record flagged as gold.
    /// </summary>
    public bool IsGold => _item.Amount > 0 && _item.Record?.IsGold == true;
    public int Amount => (int)_item.Amount;

    public override string ToString() => $"{Name} x{Amount} (Distance: {Distance:F1})";
}
