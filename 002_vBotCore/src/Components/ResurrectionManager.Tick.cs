/*
 * Runs one pass of party resurrection inside a static partial class. Its tracking state lives in
 * fields shared across calls: attempt counts, dispatch failures, attempt and cast ticks, and
 * approach state. TickInternal checks the player and party, resets tracking when the party object
 * changes, and prunes tracking. It then loads the single and group skill ids from PlayerConfig and
 * gathers dead-member candidates within the configured range. After that it tries, in order:
 * interrupting a basic attack, a group resurrection, walking up to the first retry-ready body, and
 * finally a cast. Each exit either returns Idle() or returns true, which marks the pass as still
 * busy.
 */
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Components
{
    public static partial class ResurrectionManager
    {
        /// <summary>
        /// One pass: picks the nearest dead party member in range, walks up to the body and casts
        /// the configured resurrection (the group skill first when enough bodies lie together).
        /// True while a resurrection is in progress.
        /// </summary>
        private static bool TickInternal()
        {
            int now = Game.TickCount;
            Player player = Kernel.Player;
            Party party = Game.Party;
            // The bot does nothing while its own character is dead or there is no party list.
            if (player == null || party?.Members == null || player.State.LifeState == LifeState.Dead)
            {
                return Idle();
            }

            // A new party (reconnect, rejoin) starts without the old tracking.
            if (!ReferenceEquals(party, _trackedParty))
            {
                ClearAllState();
                _trackedParty = party;
            }

            // The member list is copied once, so pruning and candidate collection both work on the
            // same snapshot.
            List<PartyMember> members = party.Members.ToList();
            PruneTracking(members, now);

            // A configured id of 0 means unset, and FindSkill turns it into a null skill.
            SkillInfo skill = FindSkill(PlayerConfig.Get<uint>(ConfigKeys.ResurrectionSkill, 0));
            SkillInfo groupSkill = FindSkill(PlayerConfig.Get<uint>(ConfigKeys.GroupResurrectionSkill, 0));
            // The range defaults to 100 when no value is configured.
            List<Candidate> candidates = CollectCandidates(members, player.Movement.Source, PlayerConfig.Get<int>(ConfigKeys.ResurrectionRange, 100), now);
            if (candidates.Count == 0)
            {
                return Idle();
            }

            if (skill == null && groupSkill == null)
            {
                // The warning is logged at most once per WarnThrottleMs; between warnings the pass
                // goes idle without a message.
                if (now - _lastNoSkillWarnTick > WarnThrottleMs)
                {
                    _lastNoSkillWarnTick = now;
                    Log.Warn("A party member is dead, but no resurrection skill is configured.");
                }
                return Idle();
            }

            // When a basic attack is interrupted, the pass ends as busy before any resurrection
            // skill is tried.
            if (TryInterruptRecurringBasicAttack(now))
            {
                return true;
            }

            // The group skill is tried first; when it does not act, control falls through to the
            // single skill.
            if (groupSkill != null && TryGroupResurrect(candidates, now, groupSkill))
            {
                return true;
            }

            if (skill == null)
            {
                return Idle();
            }

            // Find returns the first ready candidate in list order, so the order from
            // CollectCandidates decides who is raised first. When none is ready the pass stays
            // busy and waits.
            Candidate target = candidates.Find(c => IsRetryReady(c.Member.Name, now));
            if (target == null)
            {
                return true;
            }

            // The bot walks up when the body is not spawned or lies beyond the larger of the skill
            // range and TightCastRangeUnits. For example, with a skill range of 10 and
            // TightCastRangeUnits of 20, it casts only within 20.
            if (target.Player == null || target.Distance > Math.Max(GetSkillRangeUnits(skill), TightCastRangeUnits))
            {
                Approach(target, now);
                return true;
            }

            ClearApproach();
            // Successive casts are kept at least CastSpacingMs apart.
            if (now - _lastCastTick < CastSpacingMs)
            {
                return true;
            }

            string name = target.Member.Name;
            if (!SkillEvaluator.TryCast(skill, target.Player.UniqueId, false, false, out string reason))
            {
                // A skill that is recharging counts as a plain wait: no try is spent and no
                // warning is logged.
                if (string.Equals(reason, GravityCore.Reasons.Recharging, StringComparison.Ordinal))
                {
                    return true;
                }

                // A skill that stays uncastable past the grace period costs the body one try.
                if (_uncastableSinceTick == 0)
                {
                    _uncastableSinceTick = now;
                }
                if (now - _lastNotCastableWarnTick > WarnThrottleMs)
                {
                    _lastNotCastableWarnTick = now;
                    Log.Warn($"Resurrection of {name} waits: {reason}");
                }
                // Only after NotCastableGraceMs has passed since the skill first became uncastable
                // is the failure charged to this member and the pass made idle.
                if (now - _uncastableSinceTick > NotCastableGraceMs)
                {
                    RegisterDispatchFailure(name, now);
                    return Idle();
                }
                return true;
            }

            // A cast clears the uncastable timer and adds one to the member's attempts; the first
            // cast sets it to 1. It also drops the member's dispatch failures and stamps the
            // attempt time.
            _uncastableSinceTick = 0;
            _lastCastTick = now;
            _attempts[name] = (_attempts.TryGetValue(name, out int attempts) ? attempts : 0) + 1;
            _dispatchFailures.Remove(name);
            _lastAttemptTick[name] = now;
            Log.Debug($"Resurrecting {name}.");
            return true;
        }

        /// <summary>The player's own copy of the skill, so its cooldown is the one the casts keep.</summary>
        private static SkillInfo FindSkill(uint id)
        {
            if (id == 0)
            {
                return null;
            }
            // Falls back to a new SkillInfo when the player has no skill list or does not know the
            // skill.
            return Kernel.Player.Skills?.GetSkillById(id) ?? new SkillInfo(id, true);
        }

        /// <summary>The member's spawned body, found by name.</summary>
        private static SpawnedPlayer GetEntity(PartyMember member) =>
            SpawnManager.TryGetEntity<SpawnedPlayer>(p => string.Equals(p.Name, member.Name, StringComparison.OrdinalIgnoreCase), out var player) ? player : null;
    }
}
