using vBot.Core.Event;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Network.Handler.Agent.World;

/// <summary>An entity came into sight: it is added to SpawnManager and OnSpawn&lt;kind&gt; fires with it.</summary>
internal class EntitySpawnHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.EntitySpawn;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var kind = packet.ReadByte();
        SpawnedEntity entity = kind switch
        {
            1 => new SpawnedMonster(),
            2 => new SpawnedNpcNpc(),
            3 => new SpawnedPlayer(),
            4 => new SpawnedItem(),
            5 => new SpawnedPortal(),
            _ => null
        };
        if (entity == null)
        {
            Log.Warn($"Spawn of unknown kind {kind} ignored.");
            return;
        }

        entity.UniqueId = packet.ReadUInt();
        entity.Id = packet.ReadUInt();
        entity.Position = packet.ReadPosition();
        switch (entity)
        {
            case SpawnedMonster monster:
                monster.Rarity = (MonsterRarity)packet.ReadByte();
                monster.Health = (int)packet.ReadUInt();
                monster.State.LifeState = LifeState.Alive;
                break;
            case SpawnedPlayer player:
                player.Name = packet.ReadString();
                player.JobType = (JobType)packet.ReadByte();
                player.Guild = packet.ReadString();
                player.State.LifeState = LifeState.Alive;
                break;
            case SpawnedItem item:
                item.Amount = packet.ReadUShort();
                item.OwnerJID = packet.ReadUInt();
                break;
            case SpawnedPortal portal:
                portal.OwnerName = packet.ReadString();
                break;
            case SpawnedBionic bionic:
                bionic.State.LifeState = LifeState.Alive;
                break;
        }

        SpawnManager.Add(entity);
        EventManager.FireEvent(kind switch { 1 => "OnSpawnMonster", 2 => "OnSpawnNpc", 3 => "OnSpawnPlayer", 4 => "OnSpawnItem", _ => "OnSpawnPortal" }, entity);
    }
}

/// <summary>An entity went out of sight: it leaves SpawnManager (and the selection) and OnDespawnEntity fires with it.</summary>
internal class EntityDespawnHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.EntityDespawn;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var uniqueId = packet.ReadUInt();
        if (!SpawnManager.TryGetEntity(uniqueId, out var entity))
            return;
        SpawnManager.Remove(uniqueId);
        if (Game.SelectedEntity?.UniqueId == uniqueId)
            Game.SelectedEntity = null;
        EventManager.FireEvent("OnDespawnEntity", entity);
    }
}

/// <summary>
/// The server's movement answer for an entity other than the player (the player's is the
/// navigation's MovementHandler): 1 with the destination and the start, or 0 with where it stopped.
/// A destination of the player's vehicle fires OnPlayerMove.
/// </summary>
internal class EntityMovementHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.EntityMovement;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var uniqueId = packet.ReadUInt();
        if (uniqueId == Game.Player?.UniqueId || !SpawnManager.TryGetEntity(uniqueId, out var entity))
            return;

        var movement = entity.Movement;
        if (packet.ReadByte() == 1)
        {
            movement.Destination = packet.ReadPosition();
            movement.Source = packet.ReadPosition();
            movement.HasDestination = true;
            movement.Moving = true;
            if (uniqueId == Game.Player?.Vehicle?.UniqueId)
                EventManager.FireEvent("OnPlayerMove");
        }
        else
        {
            movement.Source = packet.ReadPosition();
            movement.HasDestination = false;
            movement.Moving = false;
        }
    }
}

/// <summary>
/// An entity's life state: a dead monster fires OnKillMonster with its unique id, the player's
/// death OnPlayerDied; OnUpdateEntityLifeState fires for every entity.
/// </summary>
internal class EntityLifeStateHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.EntityLifeState;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var uniqueId = packet.ReadUInt();
        var state = (LifeState)packet.ReadByte();
        if (uniqueId == Game.Player?.UniqueId)
        {
            Game.Player.State.LifeState = state;
            if (state == LifeState.Dead)
                EventManager.FireEvent("OnPlayerDied");
        }
        else if (SpawnManager.TryGetEntity(uniqueId, out var entity))
        {
            entity.State.LifeState = state;
            if (state == LifeState.Dead && entity is SpawnedMonster)
                EventManager.FireEvent("OnKillMonster", uniqueId);
        }
        else
            return;

        EventManager.FireEvent("OnUpdateEntityLifeState", uniqueId);
    }
}
