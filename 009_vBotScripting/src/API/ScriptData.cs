using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Skill;

namespace vBot.Scripting.API;

/// <summary>A copy of an active quest's state, handed to scripts.</summary>
public class QuestData
{
    public uint Id { get; }
    public string Name { get; }
    public QuestStatus Status { get; }
    public int RemainingTime { get; }

    internal QuestData(ActiveQuest quest)
    {
        Id = quest.Id;
        Name = quest.Quest?.NameString ?? string.Empty;
        Status = quest.Status;
        RemainingTime = quest.RemainingTime;
    }
}

/// <summary>A mastery of the player, handed to scripts.</summary>
public class MasteryInfoData
{
    public uint Id { get; }
    public byte Level { get; }
    public string Name { get; }

    internal MasteryInfoData(MasteryInfo mastery)
    {
        Id = mastery.Id;
        Level = mastery.Level;
        Name = mastery.Record?.Name ?? string.Empty;
    }
}

/// <summary>A skill of the player, handed to scripts.</summary>
public class SkillInfoData
{
    public uint Id { get; }
    public string Name { get; }

    internal SkillInfoData(SkillInfo skill)
    {
        Id = skill.Id;
        Name = skill.Record?.GetRealName() ?? string.Empty;
    }
}

/// <summary>
/// A party member's buff list in one buff group, stored in the player config as
/// "name:group:id,id,...;" (Serialize) and read back from one chunk without the ';'.
/// </summary>
public class BuffingPartyMember
{
    public string Name { get; set; }
    public string Group { get; set; }
    public List<uint> Buffs { get; set; } = new();

    public BuffingPartyMember() { }

    public BuffingPartyMember(string chunk)
    {
        var parts = chunk.Split(':');
        Name = parts[0];
        Group = parts[1];
        Buffs = parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToList();
    }

    public string Serialize() => $"{Name}:{Group}:{string.Join(",", Buffs ?? new List<uint>())};";
}
