using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Objects.Cos;

/// <summary>A pet the player has summoned (transport, growth, fellow, ability pet).</summary>
public class Cos
{
    public uint UniqueId { get; set; }

    public uint UniqueID => UniqueId;

    public uint Id { get; set; }

    public string Name { get; set; }

    public byte Level { get; set; }

    public ulong Experience { get; set; }

    public uint Settings { get; set; }

    public uint OwnerUniqueId { get; set; }

    public int Health { get; set; }

    public int MaxHealth { get; set; }

    public int MaximumHealth => MaxHealth;

    /// <summary>The pet's spirit (skill) points.</summary>
    public int Spirit { get; set; }

    /// <summary>Set when the server took the pet away.</summary>
    public bool IsDespawned { get; set; }

    public RefObjChar Record => Game.ReferenceManager?.GetCharObj(Id);

    /// <summary>The pet as a spawned entity, while it is in sight.</summary>
    public SpawnedBionic Bionic => SpawnManager.GetEntity<SpawnedBionic>(UniqueId);

    public EntityState State => Bionic?.State;

    /// <summary>The items the pet carries (ability pets); its slots start at 0.</summary>
    public CharacterInventory Inventory { get; } = new CharacterInventory { BagStart = 0, Capacity = 0 };

    public CharacterInventory GetInventory() => Inventory;

    /// <summary>Sends the pet back (the pet's terminate request).</summary>
    public void Despawn() => Terminate();

    /// <summary>Mounts the transport: byte 1 (mount), uint the pet's unique id.</summary>
    public bool Mount()
    {
        var packet = new Packet((ushort)ConstantProvider.ned(221));
        packet.WriteByte(1);
        packet.WriteUInt(UniqueId);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }

    /// <summary>Reads the pet's own data that follows its unique id in the pet packet.</summary>
    public virtual void Deserialize(Packet packet)
    {
    }

    public virtual bool Terminate() => true;

    public virtual bool Dismount() => true;

    public virtual bool Update(int delta) => true;
}

/// <summary>A fellow pet: it levels and gets hungry like a growth pet.</summary>
public class Fellow : Growth
{
    public int Hunger => CurrentHungerPoints;

    public int SkillPoints { get; set; }

    public int MaxSkillPoints { get; set; }
}

/// <summary>An ability pet: it picks up items into its own bag.</summary>
public class Ability : Cos
{
    /// <summary>Moves an item from the pet's bag to the player's first free slot (move type 1, pet unique id, from, to).</summary>
    public void MoveItemToPlayer(byte slot)
    {
        var packet = new Packet(Network.Protocol.Opcodes.ItemMove);
        packet.WriteByte(1);
        packet.WriteUInt(UniqueId);
        packet.WriteByte(slot);
        packet.WriteByte(Game.Player?.Inventory.GetFreeSlot() ?? 0xFF);
        PacketManager.SendPacket(packet, PacketDestination.Server);
    }
}
