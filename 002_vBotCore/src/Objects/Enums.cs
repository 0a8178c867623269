namespace vBot.Core.Objects;

// The world model's enums, with the members their callers name; values as the server sends them.

public enum LifeState : byte
{
    Unknown = 0,
    Alive = 1,
    Dead = 2
}

public enum MotionState : byte
{
    None = 0,
    Walking = 2,
    Running = 3,
    Sit = 4
}

/// <summary>The entity's damage reaction; 8 is the knock-down the skill rotation waits out.</summary>
public enum HitState : byte
{
    None = 0,
    KnockBack = 1,
    KnockDown = 8
}

[Flags]
public enum BadEffect : uint
{
    None = 0,
    Frozen = 1,
    Stunned = 2,
    Sleep = 4,
    Petrify = 8,
    Bind = 16
}

public enum WeaponType : byte
{
    None = 0,
    Mage_Staff = 1
}

/// <summary>Monster classes; the Party ones are the class plus 16.</summary>
public enum MonsterRarity : byte
{
    General = 0,
    Champion = 1,
    Unique = 3,
    Giant = 4,
    Titan = 5,
    Elite = 6,
    EliteStrong = 7,
    Unique2 = 8,
    GeneralParty = 16,
    ChampionParty = 17,
    UniqueParty = 19,
    GiantParty = 20,
    TitanParty = 21,
    EliteParty = 22,
    Unique2Party = 24,
    // Categories the skill lists sort monsters into.
    Regular = 32,
    Potion,
    Supreme,
    Beasty,
    Draconian,
    Drainer,
    Frosty,
    Powerful,
    Spellcaller,
    Swarming
}

public enum ChatType : byte
{
    All = 1,
    Private = 2,
    AllGM = 3,
    Party = 4,
    Guild = 5,
    Global = 6,
    Notice = 7,
    Stall = 9,
    Union = 11,
    Academy = 16,
    Say = All,
    Local = All,
    PrivateMessage = Private,
    Trade = Global
}

public enum JobType : byte
{
    None = 0,
    Trader = 1,
    Thief = 2,
    Hunter = 3
}

public enum ItemAttributeGroup : byte
{
    Durability,
    PhysicalSpecialize,
    MagicalSpecialize,
    HitRatio,
    PhysicalDamage,
    MagicalDamage,
    Critical,
    BlockRatio,
    EvasionRatio,
    PhysicalDefense,
    MagicalDefense,
    PhysicalAbsorbRatio,
    MagicalAbsorbRatio
}

public enum BodyState : byte
{
    None = 0,
    Berzerk = 1,
    Untouchable = 2,
    Invincible = 3,
    Invisible = 4
}

public enum PvpState : byte
{
    None = 0,
    Purple = 1,
    Red = 2
}

public enum BattleState : byte
{
    None = 0,
    InBattle = 1
}

public enum ScrollState : byte
{
    None = 0,
    ReturnScroll = 1,
    JobScroll = 2
}

/// <summary>The character's ancestor line (the skills plug-in's learn checks); None for most.</summary>
public enum AncestorId : byte
{
    None
}
