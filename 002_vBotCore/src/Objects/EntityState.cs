using vBot.Core.Objects.Skill;

namespace vBot.Core.Objects;

/// <summary>An entity's states as the server reports them, and the buffs on it.</summary>
public class EntityState
{
    public LifeState LifeState { get; set; }

    public MotionState MotionState { get; set; }

    public HitState HitState { get; set; }

    public BadEffect BadEffects { get; set; }

    public BodyState BodyState { get; set; }

    public PvpState PvpState { get; set; }

    public BattleState BattleState { get; set; }

    public ScrollState ScrollState { get; set; }

    public object ActiveBuffsLock { get; } = new();

    /// <summary>Buffs on the entity; each one's Token is the server's id for that cast.</summary>
    public List<SkillInfo> ActiveBuffs { get; } = new();

    /// <summary>The NPC the player talks to (storage), or null.</summary>
    public Objects.Spawn.SpawnedNpc TalkingNpc { get; set; }

    /// <summary>The NPC dialog the player has open, or null.</summary>
    public NpcDialog Dialog { get; set; }

    /// <summary>Perks of the entity's items, by the item's unique id.</summary>
    public Dictionary<uint, ItemPerk> InventoryItemPerks { get; } = new();

    public bool TryGetActiveBuff(uint token, out SkillInfo buff)
    {
        lock (ActiveBuffsLock)
            buff = ActiveBuffs.Find(b => b.Token == token);
        return buff != null;
    }

    public void CloseDialog(NpcDialog dialog) => Dialog = dialog;
}

/// <summary>A talk with an NPC: the NPC asked for, and the close the client asked for.</summary>
public class NpcDialog
{
    public bool DialogLocked { get; set; }

    public Objects.Spawn.SpawnedNpc RequestedChatNpcToken { get; set; }

    public uint RequestedCloseNpcId { get; set; }
}
