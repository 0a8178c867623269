using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects.Skill;

namespace vBot.Core.Objects;

/// <summary>What the player does on the bot's request: walk, use items, berserk.</summary>
public partial class Player
{
    /// <summary>The equipment slot of arrows and bolts.</summary>
    private const byte AmmunitionSlot = 7;

    public static Player Instance => Game.Player;

    /// <summary>Asks the server to walk to the destination (region, world x, y, z as Packet.ReadPosition reads it); the movement packet it answers with moves the player.</summary>
    public bool MoveTo(Position destination)
    {
        if (State.LifeState == LifeState.Dead)
            return false;
        var packet = new Packet(Opcodes.Movement);
        packet.WriteByte(1);
        packet.WriteUShort(destination.Region.Id);
        packet.WriteSingle(destination.X);
        packet.WriteSingle(destination.Y);
        packet.WriteSingle(destination.Z);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }

    public void EnterBerzerkMode()
    {
        var packet = new Packet(Opcodes.Berzerk);
        packet.WriteByte(1);
        PacketManager.SendPacket(packet, PacketDestination.Server);
    }

    public bool UseHealthPotion() => UseItem(r => r.IsHpPotion);

    public bool UseManaPotion() => UseItem(r => r.IsMpPotion);

    public bool UseVigorPotion() => UseItem(r => r.IsAllPotion);

    public bool UseUniversalPill() => UseItem(r => r.IsUniversalPill);

    public bool UsePurificationPill() => UseItem(r => r.IsPurificationPill);

    public bool UseReturnScroll() => UseItem(r => r.CodeName != null && r.CodeName.StartsWith("ITEM_ETC_SCROLL_RETURN", StringComparison.OrdinalIgnoreCase));

    /// <summary>Puts the first arrows or bolts of the bag into the ammunition slot.</summary>
    public bool EquipAmmunition()
    {
        var item = Inventory.GetItem(i => i.Record != null && i.Record.IsAmmunition);
        return item != null && Inventory.MoveItem(item.Slot, AmmunitionSlot, item.Amount);
    }

    /// <summary>Arrows or bolts in the ammunition slot, and with the bag those in it too.</summary>
    public int GetAmmunitionAmount(bool includeBag)
    {
        int amount = Inventory.GetItemBySlot(AmmunitionSlot)?.Amount ?? 0;
        if (includeBag)
            amount += Inventory.GetItems(i => i.Record != null && i.Record.IsAmmunition).Sum(i => i.Amount);
        return amount;
    }

    /// <summary>The shard system (server setting) is off.</summary>
    public bool ShardSystemDisabled { get; private set; }

    public void DisableShardSystem(bool disabled) => ShardSystemDisabled = disabled;

    /// <summary>Running buffs without an end (toggles and auras).</summary>
    public List<SkillInfo> GetContinuousActiveBuffList()
    {
        lock (State.ActiveBuffsLock) return State.ActiveBuffs.Where(b => b.Duration == 0).ToList();
    }

    /// <summary>Skills of the mech transform, ride, radar and summon while one is running.</summary>
    public SkillInfo BionicMechTransform { get; set; }

    public SkillInfo BionicMechRide { get; set; }

    public SkillInfo BionicMechRadar { get; set; }

    public SkillInfo BionicMechSummon { get; set; }

    /// <summary>Uses the first bag item whose record matches; false when there is none.</summary>
    private bool UseItem(Func<RefObjItem, bool> match)
    {
        var item = Inventory.GetItem(i => i.Record != null && match(i.Record));
        return item != null && item.Use();
    }
}
