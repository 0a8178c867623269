namespace vBot.Core.Components;

// What the Skills view asks of the skill rotation.
public static partial class SkillManager
{
    /// <summary>The skill order starts over (after the character's skills changed).</summary>
    public static void Refresh() => _skillOrderIndex = 1;
}
