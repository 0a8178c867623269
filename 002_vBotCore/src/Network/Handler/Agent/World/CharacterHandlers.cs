using vBot.Core.Event;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Network.Handler.Agent.World;

/// <summary>HP and MP of the player (OnUpdateHPMP) or of a spawned entity.</summary>
internal class EntityHealthHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.EntityHealth;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var uniqueId = packet.ReadUInt();
        var health = (int)packet.ReadUInt();
        var mana = (int)packet.ReadUInt();
        var player = Game.Player;
        if (uniqueId == player?.UniqueId)
        {
            player.Health = health;
            player.Mana = mana;
            EventManager.FireEvent("OnUpdateHPMP");
        }
        else if (SpawnManager.TryGetEntity<SpawnedBionic>(uniqueId, out var bionic))
            bionic.Health = health;
    }
}

/// <summary>The player's experience and level: OnUpdateExperience, and OnLevelUp with the new level when it rose.</summary>
internal class ExperienceHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.Experience;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var player = Game.Player;
        if (player == null)
            return;
        var level = packet.ReadByte();
        player.Experience = packet.ReadInt64();
        player.ExperienceToLevel = packet.ReadInt64();
        var leveledUp = level > player.Level;
        player.Level = level;
        EventManager.FireEvent("OnUpdateExperience");
        if (!leveledUp)
            return;
        Log.Notify(LogCategory.System, $"{player.Name} reached level {level}.");
        EventManager.FireEvent("OnLevelUp", level);
    }
}

internal class GoldHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.Gold;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (Game.Player == null)
            return;
        Game.Player.Gold = packet.ReadULong();
        EventManager.FireEvent("OnUpdateGold");
    }
}

/// <summary>
/// The server's answer to an inventory move: the move is applied to the inventory. A pickup (type 6,
/// then the item picked up as InventoryItem.FromPacket reads it) goes onto the slot's stack of the
/// same item, else into the slot, and OnPickupItem fires with it; at slot 0xFE it is gold, and
/// OnPickupGold fires with the amount (long).
/// </summary>
internal class ItemMoveResponseHandler : IPacketHandler
{
    public const byte PickupType = 6, GoldSlot = 0xFE;

    public ushort Opcode => Opcodes.ItemMoveResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1 || Game.Player == null)
            return;
        var type = packet.ReadByte();
        if (type == 0)
            Game.Player.Inventory.ApplyMove(packet.ReadByte(), packet.ReadByte(), packet.ReadUShort());
        if (type != PickupType)
            return;
        var item = InventoryItem.FromPacket(packet);
        if (item.Slot == GoldSlot)
        {
            EventManager.FireEvent("OnPickupGold", (long)item.Amount);
            return;
        }
        var stack = Game.Player.Inventory.GetItemBySlot(item.Slot);
        if (stack?.ItemId == item.ItemId)
            stack.Amount += item.Amount;
        else
            Game.Player.Inventory.Add(item);
        EventManager.FireEvent("OnPickupItem", item);
    }
}

/// <summary>The server's answer to an item use: the slot keeps the amount left.</summary>
internal class ItemUseResponseHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.ItemUseResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1 || Game.Player == null)
            return;
        Game.Player.Inventory.UpdateAmount(packet.ReadByte(), packet.ReadUShort());
    }
}
