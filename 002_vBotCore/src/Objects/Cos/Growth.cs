/*
 * Models a growth pet whose hunger drains by one point per configured interval in Update, raising
 * an event at each drop. The pet can be fed with the first hunger potion in the player's
 * inventory. Deserialize fills its state from a packet in a fixed field order, and Terminate asks
 * the server to dismiss it. Stamina and MaxStamina mirror the hunger values.
 */
using System;

using vBot.Core.Components;
using vBot.Core.Interfaces.Entities;
using vBot.Core.Event;
using vBot.Core.Network;

namespace vBot.Core.Objects.Cos;

public class Growth : Cos
{
    /// <summary>
    /// Tick count of the last hunger drop, compared against ConstantProvider.ned(215) in Update.
    /// </summary>
    private int _lastHungerTick;

    /// <summary>
    /// Current hunger points of the growth pet.
    /// </summary>
    public ushort CurrentHungerPoints { get; set; }

    /// <summary>
    /// Maximum hunger points for the growth pet.
    /// </summary>
    public ushort MaxHungerPoints => (ushort)ConstantProvider.ned(149);

    /// <summary>The growth pet's panel shows its hunger points as stamina.</summary>
    public ushort Stamina => CurrentHungerPoints;

    public ushort MaxStamina => MaxHungerPoints;

    /// <summary>The experience of the pet's level, from the level table.</summary>
    public ulong MaxExperience => (ulong)PlayerExperience.GetRequiredExperience(Game.Player, Level);

    /// <summary>
    /// Bit 0 of Settings marks offensive mode, so 3 gives true and 2 gives false.
    /// </summary>
    public bool IsOffensive 
        => (Settings & 1) == 1;

    /// <inheritdoc />
    public override void Deserialize(Packet packet)
    {
        // Reads must follow the packet's field order; the two unassigned byte reads only advance
        // past those fields.
        Experience = packet.ReadULong();
        Level = packet.ReadByte();
        CurrentHungerPoints = packet.ReadUShort();
        Settings = packet.ReadUInt();
        Name = packet.ReadString(ConstantProvider.ned(183));
        packet.ReadByte();
        OwnerUniqueId = packet.ReadUInt();
        packet.ReadByte();

        // An empty name is replaced with a localized default.
        if (string.IsNullOrEmpty(Name))
            Name = Lang.GetString(StringTable.ndx(49977), StringTable.ndx(50018), string.Empty);
    }

    public bool UseHungerPotion()
    {
        var inventory = Game.Player.Inventory;

        // A false return tells the caller that no hunger potion was found and nothing was used.
        var item = inventory.GetItem(p => p.Record != null && p.Record.IsHungerPotion);

        if (item == null)
            return false;

        item.UseTo(UniqueId);

        return true;
    }

    /// <inheritdoc />
    public override bool Terminate()
    {
        var packet = new Packet((ushort)ConstantProvider.ned(220));
        
        packet.WriteObject(UniqueId);
        
        PacketManager.SendPacket(packet, PacketDestination.Server);

        return true;
    }

    /// <inheritdoc />
    public override bool Update(int delta)
    {
        // Hunger drops only when more time than the configured interval has passed since the last
        // drop.
        if (Environment.TickCount - _lastHungerTick > ConstantProvider.ned(215))
        {
            var hungerPoints = CurrentHungerPoints;

            // Floored at 0 so the ushort never wraps to 65535.
            CurrentHungerPoints = (ushort)(hungerPoints > 0 ? hungerPoints - 1 : 0);

            _lastHungerTick = Environment.TickCount;

            EventManager.FireEvent(StringTable.ndx(50011));
        }
        return base.Update(delta);
    }
}
