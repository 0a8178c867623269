using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components.Scripting;
using vBot.Core.Definitions;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Reference;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using vBot.Core.Utils;

namespace vBot.Core.Components
{
    /// <summary>
    /// The script-managed resurrection path.
    ///
    /// This manager owns the whole sequence — candidate selection, the approach walk, the bounded
    /// cast cadence, the per-body retry budget and attempt decay — and runs synchronously while it
    /// works, so no rule can preempt it mid-cast.
    /// </summary>
    public static partial class ResurrectionManager
    {
        private const int MaxRessRetries = 5;
        /// <summary>
        /// Each member is retried at most every 10 s, and attempts decay after 3 minutes.
        /// </summary>
        private const int RessRetryIntervalMs = 10 * 1000;
        private const int AttemptDecayMs = 3 * 60 * 1000;
        /// <summary>
        /// Casts are spaced 4.5 s apart.
        /// </summary>
        private const int CastSpacingMs = 45 * 100;
        private const int NotCastableGraceMs = 15 * 1000;
        private const int ApproachTimeoutMs = 30 * 1000;
        private const int ApproachRepathMs = 15 * 100;
        private const float ApproachMaxStepUnits = 45f;
        /// <summary>
        /// An unspawned member must show no HP for 1.5 s before it counts as dead.
        /// </summary>
        private const int UnspawnedDeathConfirmationMs = 15 * 100;
        private const int RecentBasicAttackWindowMs = 3 * 1000;
        /// <summary>
        /// How close the character walks before casting.
        /// </summary>
        private const float ApproachGoalUnits = 3.5f;
        /// <summary>
        /// A cast with no real range: short enough that we are walked right up to the corpse.
        /// </summary>
        private const float TightCastRangeUnits = 5f;
        private const float DefaultSkillRangeUnits = 15f;
        private const float DefaultGroupAreaRadiusUnits = 16f;
        private const int WarnThrottleMs = 30 * 1000;

        private static readonly object _sync = new object();
        /// <summary>
        /// Keyed by member name, ignoring case. Each member's attempt count, failure count,
        /// last-attempt time and unspawned-death timer are kept in these four maps.
        /// </summary>
        private static readonly Dictionary<string, int> _attempts =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> _dispatchFailures =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> _lastAttemptTick =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> _unspawnedDeadSinceTick =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private static string _approachMemberName;
        private static int _approachStartTick;
        private static int _lastMoveTick;
        private static int _lastCastTick;
        private static int _uncastableSinceTick;
        private static int _lastNoSkillWarnTick;
        private static int _lastNotCastableWarnTick;
        private static int _lastInterruptedBasicAttackTick;
        private static Party _trackedParty;
        /// <summary>
        /// Volatile so that a caller which fails to take the lock reads the latest result.
        /// </summary>
        private static volatile bool _pending;

        /// <summary>
        /// Called from the same script-tick path as every other action.
        /// </summary>
        /// <returns>
        /// Whether resurrection is still in progress.  The caller skips the rest of the
        /// prioritized action loop while this returns <c>true</c>, so no other action can leave
        /// a walk queued on top of the approach or interrupt the cast.
        /// </returns>
        public static bool Tick()
        {
            // TryEnter does not block. A caller that finds the lock taken gets the last published
            // result, so the action loop keeps deferring while another pass is still working.
            if (!Monitor.TryEnter(_sync))
            {
                return _pending;
            }

            try
            {
                _pending = TickInternal();
            }
            catch (Exception ex)
            {
                Log.Error(string.Concat("Script resurrection manager error: ", ex));
                // A failing pass reports no work, so an exception never leaves the action loop
                // stuck.
                _pending = false;
            }
            finally
            {
                Monitor.Exit(_sync);
            }

            return _pending;
        }

        /// <summary>
        /// Clears all tracking state so a reconnect or a fresh session starts clean.
        /// </summary>
        public static void Reset()
        {
            lock (_sync)
            {
                ClearAllState();
            }
        }

        /// <summary>
        /// Interrupts a basic attack that started within the last few seconds, once per attack,
        /// so it does not hold up the resurrection.
        /// </summary>
        private static bool TryInterruptRecurringBasicAttack(int now)
        {
            int lastSkillTick = Kernel.BasicSkillUseTick();
            // Only a basic attack from the last 3 s is interrupted. Remembering its start tick
            // means the same attack is never interrupted twice.
            if (lastSkillTick == 0 || now - lastSkillTick > RecentBasicAttackWindowMs
                || lastSkillTick == _lastInterruptedBasicAttackTick)
            {
                return false;
            }

            _lastInterruptedBasicAttackTick = lastSkillTick;
            ClearApproach();
            Kernel.ClearBasicSkillWindow();
            Log.Error(Strings.ResurrectionPreemptedBasicAttack);
            return true;
        }

        private static bool IsRetryReady(string name, int now)
        {
            int lastAttempt;
            // A stored tick of zero counts as never attempted.
            return !_lastAttemptTick.TryGetValue(name, out lastAttempt)
                || lastAttempt == 0
                || (now - lastAttempt) >= RessRetryIntervalMs;
        }

        private static bool HasExhaustedRetries(string name)
        {
            int attempts;
            if (_attempts.TryGetValue(name, out attempts) && attempts >= MaxRessRetries)
            {
                return true;
            }
            if (_dispatchFailures.TryGetValue(name, out int dispatchFailures) && dispatchFailures >= MaxRessRetries)
            {
                return true;
            }
            return false;
        }

        private static void RegisterDispatchFailure(string name, int now)
        {
            int previous;
            _dispatchFailures.TryGetValue(name, out previous);
            _dispatchFailures[name] = previous + 1;
            // A failed dispatch also starts the retry interval, so the same member is not retried
            // for 10 s.
            _lastAttemptTick[name] = now;
        }

        private static void RemoveMemberTracking(string name)
        {
            _attempts.Remove(name);
            _lastAttemptTick.Remove(name);
            _unspawnedDeadSinceTick.Remove(name);
            _dispatchFailures.Remove(name);
            if (string.Equals(_approachMemberName, name, StringComparison.Ordinal))
            {
                ClearApproach();
            }
        }

        private static void ClearAllState()
        {
            _attempts.Clear();
            _lastAttemptTick.Clear();
            _unspawnedDeadSinceTick.Clear();
            _dispatchFailures.Clear();
            ClearApproach();
            _trackedParty = null;
            _pending = false;
            _lastCastTick = 0;
            _uncastableSinceTick = 0;
            _lastInterruptedBasicAttackTick = 0;
            _lastNoSkillWarnTick = 0;
            _lastNotCastableWarnTick = 0;
        }

        /// <summary>
        /// Drops any approach and resets the not-castable grace, then returns false so the caller
        /// resumes other actions.
        /// </summary>
        private static bool Idle()
        {
            ClearApproach();
            _uncastableSinceTick = 0;
            return false;
        }

        private static void ClearApproach()
        {
            _approachMemberName = null;
            _approachStartTick = 0;
            _lastMoveTick = 0;
        }

        /// <summary>
        /// Walks toward the corpse in bounded steps; a body that stays out of reach past the
        /// approach timeout is written off.
        /// </summary>
        private static void Approach(Candidate candidate, int now)
        {
            string name = candidate.Member.Name;
            if (!string.Equals(_approachMemberName, name, StringComparison.Ordinal))
            {
                // Switching targets restarts the approach timeout. A move tick of zero lets the
                // first step go out at once.
                _approachMemberName = name;
                _approachStartTick = now;
                _lastMoveTick = 0;
            }
            else if (now - _approachStartTick > ApproachTimeoutMs)
            {
                // A corpse that stayed out of reach this long is not getting resurrected right now; spending the whole
                // retry budget on it would lock every other body out, so it is written off.
                _attempts[name] = MaxRessRetries;
                // Stamping the tick lets PruneTracking decay the written-off count after
                // AttemptDecayMs, so the body becomes eligible again later.
                _lastAttemptTick[name] = now;
                Log.Write(string.Format(Strings.ResurrectionUnreachable, name,
                    ApproachTimeoutMs / 1000, AttemptDecayMs / 60000));
                ClearApproach();
                return;
            }

            // A walk already issued must finish.
            if (Kernel.Player.IsWalking)
            {
                // The script is deferred while a walk is in progress so that no new walk is
                // stacked on top of it.
                Kernel.DeferScript();
                return;
            }

            // A new step is issued at most once per ApproachRepathMs.
            if (now - _lastMoveTick < ApproachRepathMs)
            {
                return;
            }

            Position myPosition = Kernel.Player.Movement.Source;
            double distance = MathExtension.DistanceBetween(ref myPosition, candidate.Position);
            double remaining = distance - ApproachGoalUnits;
            // Movement stops once the body is within ApproachGoalUnits + 7.5 = 11 units. This
            // check also guarantees a distance above 11, so the division below never divides by
            // zero.
            if (remaining <= 7.5)
            {
                return;
            }

            double unitX = (candidate.Position.X - myPosition.X) / distance;
            double unitY = (candidate.Position.Y - myPosition.Y) / distance;
            // Each walk covers at most 45 units. At 100 units away, remaining is 96.5, so one step
            // lands 55 units from the body and later steps follow every 1.5 s.
            double step = Math.Min(ApproachMaxStepUnits, remaining);
            Position goal = new Position(
                myPosition.X + (float)(unitX * step),
                myPosition.Y + (float)(unitY * step),
                candidate.Position.Region);
            // The goal keeps the player's current height instead of the body's.
            goal.Z = myPosition.Z;

            Kernel.Player.MoveTo(goal);
            _lastMoveTick = now;
            Log.Debug(string.Format(Strings.ResurrectionApproaching, name, distance));
        }

        /// <returns>False when the group resurrection does not apply, so the caller falls back to single casts.</returns>
        private static bool TryGroupResurrect(List<Candidate> candidates, int now, SkillInfo groupSkill)
        {
            // The configured minimum is floored at 1, so a zero or negative setting still needs
            // one body.
            int minCount = PlayerConfig.Get<int>(ConfigKeys.GroupResurrectionMinTargets, 3);
            if (minCount < 1)
            {
                minCount = 1;
            }

            float radius = GetGroupAreaRadiusUnits(groupSkill);
            // Only bodies with a spawned player count toward the group threshold and get an
            // attempt charged.
            List<Candidate> inRange = candidates.FindAll(c => c.Player != null && c.Distance <= radius);
            if (inRange.Count < minCount)
            {
                return false;
            }

            if (!inRange.Exists(c => IsRetryReady(c.Member.Name, now)))
            {
                // True is returned even when nobody is due yet, so the caller waits for the group
                // cast instead of falling back to single casts.
                return true;
            }

            if (Kernel.Player.IsWalking)
            {
                Kernel.DeferScript();
                return true;
            }

            string reason;
            if (!SkillEvaluator.TryCast(groupSkill, 0u, false, false, out reason))
            {
                if (string.Equals(reason, GravityCore.Reasons.Recharging, StringComparison.Ordinal))
                {
                    return true;
                }

                // Any failure except recharging counts against every body in range. Either counter
                // reaching MaxRessRetries drops the body from selection.
                foreach (Candidate candidate in inRange)
                {
                    RegisterDispatchFailure(candidate.Member.Name, now);
                }
                Log.Write(string.Concat(Strings.ResurrectionWaitingRelease, reason));
                return true;
            }

            _lastCastTick = now;
            foreach (Candidate candidate in inRange)
            {
                string name = candidate.Member.Name;
                // Attempts only increase after a successful dispatch, and a success wipes that
                // member's dispatch failures.
                _attempts[name] = (_attempts.TryGetValue(name, out _) ? _attempts[name] : 0) + 1;
                _dispatchFailures.Remove(name);
                _lastAttemptTick[name] = now;
            }

            Log.Debug(string.Format(Strings.ResurrectionGroupDispatch, inRange.Count));
            return true;
        }

        /// <summary>
        /// Dead party members within <paramref name="resRange"/> whose bodies can be reached,
        /// sorted nearest first.  A member without a spawned body is only trusted after its party
        /// bar has shown no HP for a short while.
        /// </summary>
        private static List<Candidate> CollectCandidates(
            List<PartyMember> members,
            Position myPos,
            int resRange,
            int now)
        {
            int lostSinceTick;
            var candidates = new List<Candidate>();
            foreach (PartyMember member in members)
            {
                if (member == null || member.Name == null)
                {
                    continue;
                }

                // The player's own entry is never a candidate and loses any tracking it had.
                if (member.MemberId == Kernel.Player.Id
                    || string.Equals(member.Name, Kernel.Player.Name, StringComparison.OrdinalIgnoreCase))
                {
                    RemoveMemberTracking(member.Name);
                    continue;
                }

                if (HasExhaustedRetries(member.Name))
                {
                    continue;
                }

                SpawnedPlayer live = GetEntity(member);
                Position targetPosition;

                if (live != null)
                {
                    if (live.State.LifeState != LifeState.Dead)
                    {
                        _unspawnedDeadSinceTick.Remove(member.Name);
                        continue;
                    }

                    _unspawnedDeadSinceTick.Remove(member.Name);
                    // A spawned body whose own position has no region falls back to the
                    // party-reported position.
                    targetPosition = live.Movement.Source.Region.Id != 0
                        ? live.Movement.Source
                        : member.Position;
                }
                else
                {
                    if (GetPartyHpPercent(member) > 0)
                    {
                        _unspawnedDeadSinceTick.Remove(member.Name);
                        continue;
                    }

                    // The first time a member is unspawned with no HP, only the time is recorded.
                    // It becomes a candidate once that has held for 1.5 s, and any HP above zero
                    // cancels it.
                    if (!_unspawnedDeadSinceTick.TryGetValue(member.Name, out lostSinceTick))
                    {
                        _unspawnedDeadSinceTick[member.Name] = now;
                        continue;
                    }

                    if (now - lostSinceTick < UnspawnedDeathConfirmationMs)
                    {
                        continue;
                    }

                    targetPosition = member.Position;
                }

                if (!IsValidTargetPosition(targetPosition, myPos))
                {
                    continue;
                }

                double distance = MathExtension.DistanceBetween(ref myPos, targetPosition);
                if (distance > resRange)
                {
                    continue;
                }

                candidates.Add(new Candidate
                {
                    Member = member,
                    Player = live,
                    Position = targetPosition,
                    Distance = distance
                });
            }

            // Nearest first, so callers that take the head of the list pick the closest body.
            candidates.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            return candidates;
        }

        /// <summary>
        /// Drops retry/decay state for member names that are no longer dead party members — they
        /// left the party or are alive again — and lets attempt counts decay after
        /// <see cref="AttemptDecayMs"/>.
        /// </summary>
        private static void PruneTracking(List<PartyMember> members, int now)
        {
            int lastAttempt;
            // Nothing is tracked, so the party scan is skipped.
            if (_attempts.Count == 0 && _dispatchFailures.Count == 0 && _lastAttemptTick.Count == 0
                && _unspawnedDeadSinceTick.Count == 0)
            {
                return;
            }

            HashSet<string> deadMembers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (PartyMember member in members)
            {
                if (member == null || member.Name == null || member.MemberId == Kernel.Player.Id
                    || string.Equals(member.Name, Kernel.Player.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                SpawnedPlayer spawned = GetEntity(member);
                // Spawned members count as dead here when they are in any state other than Alive.
                // Unspawned ones count as dead while party HP reads zero.
                if (spawned != null ? spawned.State.LifeState != LifeState.Alive : GetPartyHpPercent(member) <= 0)
                {
                    deadMembers.Add(member.Name);
                }
            }

            // The keys are copied into a separate set first, because RemoveMemberTracking and the
            // decay branch remove entries from the very dictionaries being walked.
            HashSet<string> known = new HashSet<string>(_attempts.Keys, StringComparer.OrdinalIgnoreCase);
            known.UnionWith(_dispatchFailures.Keys);
            known.UnionWith(_lastAttemptTick.Keys);
            known.UnionWith(_unspawnedDeadSinceTick.Keys);
            foreach (string name in known)
            {
                if (!deadMembers.Contains(name))
                {
                    RemoveMemberTracking(name);
                }
                else if (_lastAttemptTick.TryGetValue(name, out lastAttempt) && (now - lastAttempt) > AttemptDecayMs)
                {
                    _attempts.Remove(name);
                    _dispatchFailures.Remove(name);
                    _lastAttemptTick.Remove(name);
                }
            }
        }

        /// <summary>
        /// A target without a region is skipped.  Outside dungeons every target counts as
        /// reachable; inside one, only a body in the same region at a similar height does.
        /// </summary>
        private static bool IsValidTargetPosition(Position targetPosition, Position playerPosition)
        {
            if (targetPosition.Region.Id == 0)
            {
                return false;
            }

            // When neither side is in a dungeon, region and height are not compared.
            if (!playerPosition.Region.IsDungeon && !targetPosition.Region.IsDungeon)
            {
                return true;
            }

            if (playerPosition.Region.Id != targetPosition.Region.Id)
            {
                return false;
            }

            // Inside a dungeon, a body more than 300 height units above or below the player is
            // skipped.
            if (Math.Abs(playerPosition.Y - targetPosition.Y) > 300)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Party HP as a whole percent, read from the member's packed health/mana field.
        /// </summary>
        private static int GetPartyHpPercent(PartyMember member)
        {
            // Only the low 10 bits are used, times ten. A value of 5 gives 50.
            return (10 * (member.HealthMana & 1023));
        }

        private static float GetSkillRangeUnits(SkillInfo skill)
        {
            int? reference = skill == null ? null : (int?)skill.Reference?.Action_Range;
            if (!reference.HasValue || reference <= 0)
            {
                return DefaultSkillRangeUnits;
            }

            // A range of 330 gives 15 units. A missing or non-positive range falls back to
            // DefaultSkillRangeUnits.
            return skill.Reference.Action_Range / 22.0f;
        }

        /// <summary>
        /// Radius of the group resurrection's area in position units, read from the skill's area
        /// parameter; <see cref="DefaultGroupAreaRadiusUnits"/> when the skill defines none.
        /// </summary>
        private static float GetGroupAreaRadiusUnits(SkillInfo skill)
        {
            RefSkill definition = skill == null ? null : skill.Reference;
            if (definition == null)
            {
                return DefaultGroupAreaRadiusUnits;
            }

            // Params is the record's text; its numbers are read as the parameter list.
            List<int> parameters = (definition.Params ?? string.Empty).Split('|', ',', ' ', ':').Select(p => int.TryParse(p, out int v) ? v : 0).ToList();
            int index = parameters.IndexOf((int)ReferenceParameter.AreaDamage);
            if (index < 0)
            {
                return DefaultGroupAreaRadiusUnits;
            }

            // The radius sits three entries after the area marker, so a list too short to hold it
            // uses the default.
            if (index + 3 >= parameters.Count)
            {
                return DefaultGroupAreaRadiusUnits;
            }

            int radius = parameters[index + 3];
            if (radius <= 0)
            {
                return DefaultGroupAreaRadiusUnits;
            }

            // The value is clamped to 2..10 units. A parameter of 110 gives 5, 22 gives 2 (raised
            // from 1), and 440 gives 10 (capped from 20).
            return Math.Max(2f, Math.Min(radius / 22f, 10f));
        }

        private sealed class Candidate
        {
            public PartyMember Member;
            public SpawnedPlayer Player;
            public Position Position;
            public double Distance;
        }
    }
}
