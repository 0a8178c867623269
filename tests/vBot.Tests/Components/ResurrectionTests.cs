/*
 * Builds a small world in memory: a reference table with one resurrection skill, a player config
 * naming that skill, and a party of the player and a second member. That member is also spawned
 * three units away. ResurrectionManager.Tick must do nothing while the member is alive and cast
 * the skill once the member is dead, which the skill's cooldown then shows.
 */
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using Xunit;
using Region = vBot.Core.Objects.Region;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class ResurrectionTests
{
    [Fact]
    public void DeadPartyMemberInRange_IsResurrectedWithConfiguredSkill()
    {
        var root = Path.Combine(Path.GetTempPath(), "vbot-res-" + Guid.NewGuid().ToString("N"));
        var textdata = Directory.CreateDirectory(Path.Combine(root, "server_dep", "silkroad", "textdata")).FullName;
        // A single skilldata.txt row for skill id 301, the id the config names below.
        File.WriteAllText(Path.Combine(textdata, "skilldata.txt"), "1|301|0|SKILL_RES|SKILL_RES|1|1|0|0|500|1000|5000|0|0|0|257|0|1|10|1|0|a.png|SN_SKILL_RES|\n");
        ReferenceManager.Load(root);
        Kernel.BasePath = root;
        PlayerConfig.Load("Healer");
        PlayerConfig.Set("vBot.Party.Resurrection.Skill", 301u);
        var here = new Position(100f, 100f, new Region(25000));
        var res = new SkillInfo(301, true);
        Game.Player = new Player { Name = "Healer", Mana = 100, UniqueId = 1 };
        Game.Player.Movement.Source = here;
        Game.Player.Skills.KnownSkills.Add(res);
        // The party member and the spawned player share only their name; their ids differ (2 and
        // 77).
        Game.Party = new vBot.Core.Objects.Party.Party { Members = { new PartyMember { MemberId = 1, Name = "Healer", HealthMana = 0xFF }, new PartyMember { MemberId = 2, Name = "Bob", Position = here, HealthMana = 0xFF } } };
        var bob = new SpawnedPlayer { Name = "Bob", UniqueId = 77 };
        // Three units apart in the same region as the player.
        bob.Movement.Source = new Position(103f, 100f, new Region(25000));
        bob.State.LifeState = LifeState.Alive;
        SpawnManager.Add(bob);
        ResurrectionManager.Reset();
        try
        {
            // With the member alive, Tick returns false and casts nothing.
            Assert.False(ResurrectionManager.Tick());

            bob.State.LifeState = LifeState.Dead;
            Assert.True(ResurrectionManager.Tick());
            // The cast went out: the player's resurrection skill is now recharging.
            Assert.True(res.HasCooldown);
        }
        finally
        {
            // The spawn is removed and the party reset so later tests in the collection start
            // without them.
            SpawnManager.Remove(77);
            Game.Party = new vBot.Core.Objects.Party.Party();
        }
    }
}
