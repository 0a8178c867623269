using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Objects.Skill;

/// <summary>The character's masteries and the skills it knows, as the character data fills them.</summary>
public class Skills
{
    public List<MasteryInfo> Masteries { get; } = new();

    public List<SkillInfo> KnownSkills { get; } = new();

    public MasteryInfo GetMasteryInfoById(uint masteryId) => Masteries.FirstOrDefault(m => m.Id == masteryId);

    public MasteryInfo GetMastery(uint masteryId) => GetMasteryInfoById(masteryId);

    public SkillInfo GetSkillByName(string name) => KnownSkills.FirstOrDefault(s => string.Equals(s.Record?.GetRealName(), name, StringComparison.OrdinalIgnoreCase));

    public SkillInfo GetSkillById(uint id) => KnownSkills.FirstOrDefault(s => s.Id == id);
}

/// <summary>A mastery the character has, with its level.</summary>
public class MasteryInfo
{
    public uint Id { get; set; }

    public byte Level { get; set; }

    public RefSkillMastery Record => Game.ReferenceManager?.GetRefSkillMastery(Id);

    public RefSkillMastery Mastery => Record;

    public RefSkillMastery RefMastery => Record;

    public RefSkillMastery Reference => Record;
}
