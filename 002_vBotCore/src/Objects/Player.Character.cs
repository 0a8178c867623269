namespace vBot.Core.Objects;

/// <summary>The character's points, stats and experience, as the main window's sidebar shows them.</summary>
public partial class Player
{
    public ulong Gold { get; set; }

    public uint SkillPoints { get; set; }

    /// <summary>The skill points the character has (Current and Max are both SkillPoints).</summary>
    public (uint Current, uint Max) Sp => (SkillPoints, SkillPoints);

    public AncestorId Ancestor { get; set; }

    public uint SkillExperience { get; set; }

    public ushort StatPoints { get; set; }

    public ushort Strength { get; set; }

    public ushort Intelligence { get; set; }

    public long Experience { get; set; }

    public long ExperienceToLevel { get; set; }

    public byte BerzerkPoints { get; set; }

    public bool Berzerking { get; set; }

    public bool CanEnterBerzerk => BerzerkPoints >= 5 && !Berzerking;

    public uint PhysicalAttackMin { get; set; }

    public uint PhysicalAttackMax { get; set; }

    public uint MagicalAttackMin { get; set; }

    public uint MagicalAttackMax { get; set; }

    public ushort PhysicalDefence { get; set; }

    public ushort MagicalDefence { get; set; }

    public ushort HitRate { get; set; }

    public ushort ParryRate { get; set; }

    public byte DailyPK { get; set; }

    public ushort TotalPK { get; set; }

    public uint PKPenaltyPoint { get; set; }

    public bool IsGameMaster { get; set; }

    public bool InCombat { get; set; }

    public bool InAction { get; set; }

    public bool Exchanging { get; set; }

    public bool CanAttack => State.LifeState == LifeState.Alive && !Exchanging;

    /// <summary>Experience into the current level and what the level needs, capped to int.</summary>
    public void GetExperience(ref int current, ref int maximum)
    {
        current = (int)Math.Min(Math.Max(0, Experience), int.MaxValue);
        maximum = (int)Math.Min(Math.Max(0, ExperienceToLevel), int.MaxValue);
    }
}
