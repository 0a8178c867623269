using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Objects.Spawn;

/// <summary>A living entity: monster, NPC, pet or player.</summary>
public class SpawnedBionic : SpawnedEntity
{
    public int Health { get; set; }

    public int MaxHealth => Record?.MaxHealth ?? 0;

    public BadEffect BadEffects { get => State.BadEffects; set => State.BadEffects = value; }

    public float RawSpeed { get; set; }

    public bool IsAlive => State.LifeState != LifeState.Dead;

    /// <summary>The reference record of this entity, or null.</summary>
    public RefObjChar Record => Game.ReferenceManager?.GetCharObj(Id);

    public string CodeName => Record?.CodeName ?? string.Empty;

    public RefObjChar Details => Record;

    public RefObjChar ReferenceObject => Record;

    public RefObjChar RefObject => Record;

    public RefObjChar RefObj => Record;

    public RefObjChar RefObjCommon => Record;

    public string Name => Record?.GetRealName() ?? string.Empty;

    /// <summary>The server's status word for this entity (sent on a spawn update).</summary>
    public uint Status { get; private set; }

    public void UpdateState(uint status) => Status = status;

    /// <summary>Selects the entity (Game.SelectEntity).</summary>
    public bool TrySelect()
    {
        Game.SelectEntity(this);
        return true;
    }

    /// <summary>Asks the server to make this teleporter the player's return point.</summary>
    public bool TrySetReturnPoint()
    {
        var packet = new Packet(Opcodes.SetReturnPoint);
        packet.WriteUInt(UniqueId);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }
}

public class SpawnedMonster : SpawnedBionic
{
    public MonsterRarity Rarity { get; set; }

    /// <summary>The unique id of the entity the monster attacks; 0 for none.</summary>
    public uint TargetId { get; set; }

    public bool AttackingPlayer => TargetId != 0 && TargetId == Game.Player?.UniqueId;
}

public class SpawnedNpc : SpawnedBionic
{
    /// <summary>The unique id, as the NPC dialog compares it.</summary>
    public uint ID => UniqueId;
}

/// <summary>A plain NPC (shop, teleporter, quest giver).</summary>
public class SpawnedNpcNpc : SpawnedNpc
{
}

public class SpawnedPlayer : SpawnedBionic
{
    public new string Name { get; set; }

    public string Guild { get; set; }

    public JobType JobType { get; set; }

    /// <summary>Whether the player wears a job suit (trader, hunter or thief).</summary>
    public bool WearsJobSuite { get; set; }
}

/// <summary>An item lying on the ground.</summary>
public class SpawnedItem : SpawnedEntity
{
    public RefObjItem Record => Game.ReferenceManager?.GetRefItem(Id);

    public RefObjItem RefObjItem => Record;

    public uint Amount { get; set; }

    public uint OwnerJID { get; set; }

    public bool HasOwner => OwnerJID != 0;

    public ObjectRarity Rarity { get; set; }
}

/// <summary>A teleporter or gate; Links are the teleports it leads to.</summary>
public class SpawnedPortal : SpawnedBionic
{
    public string OwnerName { get; set; }

    public List<PortalLink> Links => Game.ReferenceManager == null ? new List<PortalLink>()
        : Game.ReferenceManager.GetTeleportLinks().Where(l => l.OwnerTeleport == Teleport?.ID)
            .Select(l => new PortalLink(l, Game.ReferenceManager.GetTeleports().FirstOrDefault(t => t.ID == l.TargetTeleport))).ToList();

    /// <summary>The teleport whose object this portal is.</summary>
    public RefTeleport Teleport => Game.ReferenceManager?.GetTeleports().FirstOrDefault(t => t.AssocRefObjId == Id);
}

public class PortalLink
{
    public PortalLink(RefTeleportLink link, RefTeleport target)
    {
        Link = link;
        Target = target;
    }

    public RefTeleportLink Link { get; }

    public RefTeleport Target { get; }
}
