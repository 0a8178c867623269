/*
 * Chooses which configured skill a bot character casts next against its combat target, and reads
 * or replaces the per-rarity skill lists held in SkillConfig. GetNextSkill gets the target from
 * GetCombatSelection, picks a rarity list and logs that list through TraceRotationList. It then
 * selects a skill in one of three ways: a special skill for one hit state, a rotating skill order
 * whose position lives in the shared _skillOrderIndex, or a choice by distance. A result that is
 * null or listed in _baseSkills is replaced by the list's basic attack, and each step is reported
 * through ChatManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network.Handler.Agent.Action;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using vBot.Core.Statistics;

namespace vBot.Core.Components
{
    public static partial class SkillManager
    {
        /// <summary>
        /// Scans the rarity lists in dictionary order and returns the weapon required by the first
        /// non-basic skill that needs a weapon other than a staff. Returns None when SkillConfig is
        /// null or no skill qualifies.
        /// </summary>
        public static WeaponType GetAttackWeaponType()
        {
            if(SkillConfig == null)
            {
                return WeaponType.None;
            }

            foreach (var skillTypeList in SkillConfig.Values)
            {
                if(skillTypeList == null)
                {
                    continue;
                }

                foreach (var skill in skillTypeList)
                {
                    if(skill == null || skill.GetReferenceSkill() == null)
                    {
                        continue;
                    }

                    if (skill.IsBasicAttack)
                    {
                        continue;
                    }

                    var weaponType = skill.GetReferenceSkill().ReqCast_Weapon1;
                    if (weaponType == WeaponType.None || weaponType == WeaponType.Mage_Staff)
                    {
                        continue;
                    }

                    return weaponType;
                }
            }

            return WeaponType.None;
        }

        /// <summary>
        /// Only replaces the list of a rarity that already exists, so this never adds keys. The
        /// caller's list object itself is stored.
        /// </summary>
        public static void SetSkills(MonsterRarity monsterRarity, List<SkillInfo> skills)
        {
            if (SkillConfig == null || !SkillConfig.ContainsKey(monsterRarity))
            {
                return;
            }

            SkillConfig[monsterRarity] = skills;
        }

        /// <summary>
        /// callerFile is filled in automatically with the calling source file's path and is only
        /// used as a label in the rotation trace.
        /// </summary>
        public static SkillInfo GetNextSkill([CallerFilePath] string callerFile = "")
        {
            var entity = GetCombatSelection?.Invoke();
            if (entity == null) 
            {
                return null;
            }

            var rarity = MonsterRarity.General;

            // A monster uses its own rarity list only when that list has more than one entry.
            // Otherwise the General list is used.
            if(entity is SpawnedMonster monster && SkillConfig[monster.Rarity].Count > 1)
            {
                rarity = monster.Rarity;
            }

            var distance = entity.Movement.Source.DistanceTo(Character.Movement.Source);
            short targetRange = short.MaxValue;
            SkillInfo skillInfo = null;

            string trace = "unknown";

            TraceRotationList(rarity, distance, entity, callerFile);

            // When the target's hit state equals 8, the first non-basic skill whose reference
            // Params contain "25697" is picked. If none matches, the basic-attack fallback below
            // applies.
            if ((byte)entity.State.HitState == 8)
            {
                trace = "hwan-boss";
                skillInfo = SkillConfig[rarity].FirstOrDefault(p => !p.IsBasicAttack && p.GetReferenceSkill().Params.Contains("25697"));
            }
            else
            {
                if (Training.UseSkillOrder)
                {
                    trace = "skill-order";
                    var skillCount = SkillConfig[rarity].Count;
                    if (skillCount > 1)
                    {
                        // An index past the end restarts at 1, not 0. For example, with 4 entries
                        // an index of 4 becomes 1.
                        if (_skillOrderIndex >= skillCount)
                        {
                            _skillOrderIndex = 1;
                        }

                        var currentSlot = _skillOrderIndex;
                        var currentConfiguredSkill = SkillConfig[rarity][_skillOrderIndex];
                        if (!currentConfiguredSkill.IsBasicAttack)
                        {
                            var cooldown = currentConfiguredSkill.GetCooldown();
                            var refSkill = currentConfiguredSkill.GetReferenceSkill();
                            // If the current slot's skill has between 1 and 95 ms of cooldown left
                            // and MP would suffice, null is returned so the caller waits instead
                            // of moving to a later slot. This return also skips the basic-attack
                            // fallback.
                            if (cooldown > 1 && cooldown <= 95 && (refSkill == null || Character.CurMP >= refSkill.Consume_MP))
                            {
                                ChatManager.AddChatMessage(
                                    $"WAITING FOR SKILL COOLDOWN: {cooldown}ms on {currentConfiguredSkill.GetName()}");
                                return null;
                            }
                        }

                        // The slots are tried in wrapping order from the current one: with index 1
                        // and 4 entries, the order is 1, 2, 3, 0.
                        for (var offset = 0; offset < skillCount; offset++)
                        {
                            var slot = (_skillOrderIndex + offset) % skillCount;
                            var candidateConfiguredSkill = SkillConfig[rarity][slot];
                            if (!candidateConfiguredSkill.IsCastable())
                            {
                                ChatManager.AddChatMessage(
                                            $"SKIP COOLDOWN oder MANA: {slot} {candidateConfiguredSkill.GetName()} cd={candidateConfiguredSkill.GetCooldown()} mp={Character.CurMP} reqMp={candidateConfiguredSkill.GetReferenceSkill()?.Consume_MP}");
                                continue;
                            }
    
                            // The index moves past the chosen slot and wraps, so choosing slot 3
                            // of 4 makes the next search start at 0. If no slot is castable, the
                            // index stays unchanged and skillInfo stays null.
                            _skillOrderIndex = (slot + 1) % skillCount;
                            skillInfo = candidateConfiguredSkill;
                            break;
                        }

                        ChatManager.AddChatMessage(
                            $"SKILL ORDER: slot={currentSlot}, next={_skillOrderIndex}, selected={skillInfo?.GetName()}");
                    }
                }
                else
                {
                    // Below 18 distance units, the first castable entry from index 1 on is taken,
                    // and this can be the basic attack. Both distance branches skip index 0.
                    if (distance < 18)
                    {
                        trace = "melee";
                        for (var i = 1; i < SkillConfig[rarity].Count; i++)
                        {
                            var skill = SkillConfig[rarity][i];

                            if (skill.IsCastable())
                            {
                                skillInfo = skill;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Castable skill whose range is closest to the target distance
                        for (var i = 1; i < SkillConfig[rarity].Count; i++)
                        {
                            var skill = SkillConfig[rarity][i];

                            if (skill.IsCastable() && !skill.IsBasicAttack)
                            {
                                // The integer Action_Range / 10 is compared with the distance. For
                                // example, a range of 250 gives 25, and at distance 20.7 the gap
                                // is 4.3, which the short cast below stores as 4.
                                var range = Math.Abs(skill.GetReferenceSkill().Action_Range / 10 - distance);
                                if (targetRange > range)
                                {
                                    targetRange = (short)range;
                                    skillInfo = skill;
                                }
                            }
                        }
                    }
                }
            }

            if(skillInfo != null)
            {
                // Base skills fall back to the configured basic attack
                if (_baseSkills.Contains(skillInfo.Id))
                {
                    skillInfo = null;
                }
            }

            if (skillInfo == null)
            {
                // Stays null when the list holds no basic attack.
                skillInfo = SkillConfig[rarity].FirstOrDefault(s => s.IsBasicAttack);
            }

            ChatManager.AddChatMessage(
                $"Skill target selected ({trace}): {skillInfo?.GetName()}");
            return skillInfo;
        }

        /// <summary>
        /// Returns "none" for null, "basic-attack" for the basic attack, otherwise the reference
        /// skill's code name, or the skill Id when there is no reference skill.
        /// </summary>
        private static string SkillTraceName(SkillInfo skill)
        {
            if (skill == null)
            {
                return "none";
            }

            if (skill.IsBasicAttack)
            {
                return "basic-attack";
            }

            var refSkill = skill.GetReferenceSkill();
            return refSkill?.GetCodeName128() ?? skill.Id.ToString();
        }

        /// <summary>
        /// Logs every entry with its index, name and id, and adds cooldown and castability for
        /// non-basic skills. Only the caller's file name is kept. Any exception, such as a missing
        /// rarity key, is caught and logged, so tracing never stops skill selection.
        /// </summary>
        private static void TraceRotationList(MonsterRarity rarity, double distance, SpawnedEntity entity, string callerFile)
        {
            try
            {
                var skillOrder = SkillConfig[rarity];
                var storageKey = string.IsNullOrWhiteSpace(callerFile)
                    ? "unknown"
                    : System.IO.Path.GetFileName(callerFile);
                // This flag is read from PlayerConfig with a default of true, separately from the
                // Training.UseSkillOrder flag that GetNextSkill acts on.
                var useSkillOrder = PlayerConfig.Get("Scripting.Bot.UseSkillOrder", true);
                var orderText = string.Join(
                    " | ",
                    skillOrder.Select((s, i) => $"{i}:{s.GetName()}#{s.Id}{(s.IsBasicAttack ? "" : $" cd={s.GetCooldown()}ms castable={s.IsCastable()}")}"));

                ChatManager.AddChatMessage(
                    $"SKILL-ROTATION caller={storageKey}, rarity={rarity}, useSkillOrder={useSkillOrder}, curIndex={_skillOrderIndex}, distance={Math.Round(distance, 2)}, entODyn={entity.State.HitState}, entityId={entity.UniqueId}, order=[{orderText}]");
            }
            catch (Exception exception)
            {
                ChatManager.AddChatMessage("SKILL-ROTATION-ERROR " + exception.ToString());
            }
        }
    }
}
