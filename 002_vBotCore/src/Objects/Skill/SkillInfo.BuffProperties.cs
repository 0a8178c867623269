namespace vBot.Core.Objects.Skill;

// What the Skills view's buff properties window shows of a skill.
public partial class SkillInfo
{
    public uint Cooldown => (uint)Math.Max(0, Record?.Action_ReuseDelay ?? 0);

    public bool HasRange => Record?.Action_Range > 0;

    public bool IsTargeted => Record?.Target_Required == true;

    /// <summary>A buff with no duration: it stays until turned off.</summary>
    public bool IsToggle => Record is { Basic_Activity: 0 } && _duration == 0;

    /// <summary>A party buff cast without a target.</summary>
    public bool IsAura => Record is { TargetGroup_Party: true, Target_Required: false };
}
