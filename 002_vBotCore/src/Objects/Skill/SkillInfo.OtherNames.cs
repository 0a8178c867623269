using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Objects.Skill;

/// <summary>The other names callers reach a skill's record and state by.</summary>
public partial class SkillInfo
{
    public RefSkill Reference => Record;

    public RefSkill Data => Record;

    public RefSkill Skill => Record;

    public RefSkill Ref() => Record;

    public RefSkill GetReferenceSkill() => Record;

    public int GetCooldown() => CooldownRemaining;

    /// <summary>Off cooldown and castable now.</summary>
    public bool IsCastable() => !HasCooldown && CanBeCasted;

    public string GetName() => Name(Record);

    /// <summary>The skill's name text; empty without a record.</summary>
    private static string Name(RefSkill skill) => skill?.GetRealName() ?? string.Empty;
}
