/*
 * Writes a skilldata table for three skills and gives SkillManager those skills, after a basic
 * attack, for general monsters. It then checks that GetNextSkill walks the skills in order, skips
 * one that is on cooldown, and falls back to the basic attack when no mana is left.
 */
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class SkillManagerTests
{
    [Fact]
    public void SkillOrder_GivesNextConfiguredSkill_AndSkipsOneOnCooldown()
    {
        var client = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vbot-skills-" + Guid.NewGuid().ToString("N"), "server_dep", "silkroad", "textdata"));
        File.WriteAllLines(Path.Combine(client.FullName, "skilldata.txt"), new[] { 101, 102, 103 }.Select(id =>
            $"1|{id}|0|SKILL_{id}|SKILL_{id}|1|1|0|0|500|1000|20000|0|1|1|257|0|1|10|1|0|a.png|SN_SKILL_{id}|"));
        // Three Parent steps lead from textdata back up to the temp root that
        // ReferenceManager.Load expects.
        ReferenceManager.Load(client.Parent!.Parent!.Parent!.FullName);
        Game.Player = new Player { Mana = 100 };
        // Any monster counts as the combat target.
        SkillManager.GetCombatSelection = () => new SpawnedMonster();
        var skills = new[] { 101u, 102u, 103u }.Select(id => new SkillInfo(id, true)).ToList();
        skills.Insert(0, SkillInfo.CreateBasicAttack());
        SkillManager.SetSkills(MonsterRarity.General, skills);

        Assert.Equal(101u, SkillManager.GetNextSkill().Id);
        // skills[2] is skill 102 because the basic attack was inserted at index 0; once its cast
        // is marked as sent it is on cooldown, so the order runs 101, 103, then back to 101.
        skills[2].MarkCastSent();
        Assert.Equal(103u, SkillManager.GetNextSkill().Id);
        Assert.Equal(101u, SkillManager.GetNextSkill().Id);

        // Nothing castable (no mana): the basic attack.
        Game.Player.Mana = 0;
        Assert.True(SkillManager.GetNextSkill().IsBasicAttack);
    }
}
