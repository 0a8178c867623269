namespace vBot.Core.Objects;

/// <summary>The character's points and experience, as the main window's sidebar shows them.</summary>
public partial class Player
{
    public ulong Gold { get; set; }

    public uint SkillPoints { get; set; }

    public ushort Strength { get; set; }

    public ushort Intelligence { get; set; }

    public ulong Experience { get; set; }

    public ulong ExperienceToLevel { get; set; }

    /// <summary>Experience into the current level and what the level needs, capped to int.</summary>
    public void GetExperience(ref int current, ref int maximum)
    {
        current = (int)Math.Min(Experience, int.MaxValue);
        maximum = (int)Math.Min(ExperienceToLevel, int.MaxValue);
    }
}
