/*
 * Runs one pass of party buffing each time Invoke is called. It reads the buff lists configured
 * for the current group and tries the player's own buffs first, then optional recovery casts on
 * hurt members, then each configured member's buffs in order. The pass ends at the first cast or
 * move that is started. Retry state is kept per member and skill under keys built by MakeKey:
 * TryCast and RecordFailure write it, and ClearAttempts, the active-buff check and ResetState
 * remove it. Refresh rebuilds configuredMembers from player config, and the subscribed events
 * either reset the routine or swap one skill id for another in every member's buff list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using BuffWeaponPreparationState = vBot.Core.Components.SkillManager.BuffWeaponPreparationState;

namespace vBot.Default.Bundle.PartyBuffing
{
    internal partial class PartyBuffer : BotRoutine
    {
        /// <summary>
        /// Refresh sets this for the length of the rebuild and clears it in a finally block. Invoke
        /// returns at once while it is set.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// Backs IsRunning. Invoke assigns it first thing in each pass, and the cast, recovery and
        /// move paths assign it again once they commit to an action.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Tick timestamp of when CanCast first saw the in-combat, non-busy state. Zero means not
        /// started, and leaving combat or ResetState puts it back to zero.
        /// </summary>
        private int idleSince;
        /// <summary>
        /// Tick timestamp of when CanCast first saw the Holder137.fth state. It restarts whenever
        /// Holder138.ftj returns a new non-zero target id.
        /// </summary>
        private int busySince;
        /// <summary>
        /// Tick of the last Holder139.ftl call on CanCast's idle path, so that call is rate-limited
        /// even while idling continues.
        /// </summary>
        private int lastRestartTick;
        /// <summary>
        /// Last non-zero id returned by Holder138.ftj. A different id counts as a new target and
        /// restarts busySince.
        /// </summary>
        private int lastTargetId;
        private const int PollIntervalMs = 300;
        private const int NoTargetTimeoutMs = 5000;
        /// <summary>
        /// Null until Refresh assigns it, and Invoke does nothing while it is null. Refresh swaps
        /// in a whole new list, while ReplaceSkill edits buff ids inside the current one.
        /// </summary>
        private List<BuffingPartyMember> configuredMembers;

        private const int FailedAttemptGapMs = 1500;
        private const int ActionTimeoutMs = 15000;
        private const int SmallStep = 5;
        private const int MediumStep = 25;
        private const int LargeStep = 150;
        private const float ShortRange = 6f;
        private const float MaxCastRange = 50f;
        private const int FailureCooldownMs = 2000;
        private const int ActivationTimeoutMs = 5000;

        #region Properties
        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// ClearAttempts finds these keys by the prefix of the name followed by the same separator,
        /// so the two must stay in step, or a member's retry state is never cleared.
        /// </summary>
        private static string MakeKey(string name, uint skillId)
        {
            return string.Concat(name, LocalizedStrings.cwo(24514), skillId.ToString());
        }

        /// <summary>
        /// Returns a fixed decoded flag for a null skill or record, with no caching and no logging.
        /// Otherwise it asks Holder087.fpl and caches the answer and its reason per skill id,
        /// together with the tick it was computed. A skill judged not to be a buff is logged once,
        /// and logged again only after it has been judged a buff in between.
        /// </summary>
        private bool IsBuffSkill(SkillInfo skill)
        {
            if (skill == null || skill.Record == null)
                return IntDecoder.cwu(2) != 0;

            bool isBuff;
            string reason = null;
            // The cached entry is reused only while it is younger than a decoded interval. The
            // TickCount subtraction stays correct across the counter's wraparound because int
            // arithmetic here is unchecked.
            if (buffCheckCache.TryGetValue(skill.Id, out var cached) && Environment.TickCount - cached.Item1 < IntDecoder.cwu(16))
            {
                isBuff = cached.Item2;
                reason = cached.Item3;
            }
            else
            {
                isBuff = Holder087.fpl(skill.Record, ref reason);
                buffCheckCache[skill.Id] = (Environment.TickCount, isBuff, reason);
            }
            if (!isBuff)
            {
                // HashSet.Add returns false when the id is already present, which is what limits
                // the log to once per skill.
                if (reportedSkips.Add(skill.Id))
                {
                    RefSkill refSkill = skill.Record;
                    string skillName = refSkill == null ? null : refSkill.GetRealName();
                    Log.Write((LogCategory)IntDecoder.cwu(12), $"{LocalizedStrings.cwo(24415)}{skillName}{LocalizedStrings.cwo(26541)}{reason}{LocalizedStrings.cwo(26489)}");
                }
            }
            else
            {
                // Dropping the id re-arms the one-time log in case the skill is later judged not
                // to be a buff again.
                reportedSkips.Remove(skill.Id);
            }
            return isBuff;
        }
        #endregion

        /// <summary>
        /// Tick of the last attempt for each member-and-skill key. TryCast waits out a backoff
        /// interval measured from this tick.
        /// </summary>
        private readonly Dictionary<string, int> lastAttemptTicks = new Dictionary<string, int>();
        /// <summary>
        /// Attempt count per key. It advances on both success and recorded failure, and past a
        /// decoded threshold it lengthens TryCast's wait.
        /// </summary>
        private readonly Dictionary<string, int> attemptCounts = new Dictionary<string, int>();
        /// <summary>
        /// Reach flag per member name from the previous pass. Invoke compares the old value with
        /// the new one to detect a member coming back into reach.
        /// </summary>
        private readonly Dictionary<string, bool> outOfReach = new Dictionary<string, bool>();
        /// <summary>
        /// Names already logged as beyond follow range. IsWithinRange logs only on adding a name,
        /// so each departure is logged once.
        /// </summary>
        private readonly HashSet<string> outOfRangeNames = new HashSet<string>();
        /// <summary>
        /// Tick of the last recovery action per member name. TryRecover skips a member until a
        /// decoded interval has passed.
        /// </summary>
        private readonly Dictionary<string, int> lastHealTicks = new Dictionary<string, int>();
        /// <summary>
        /// Per skill id: the tick of the check, the Holder087.fpl verdict and its reason.
        /// </summary>
        private readonly Dictionary<uint, (int, bool, string)> buffCheckCache = new Dictionary<uint, (int, bool, string)>();
        /// <summary>
        /// Skill ids whose not-a-buff message has already been logged.
        /// </summary>
        private readonly HashSet<uint> reportedSkips = new HashSet<uint>();

        /// <summary>
        /// Subscribes by event name. One event resets the routine, and the other hands an old and a
        /// new skill to ReplaceSkill.
        /// </summary>
        public PartyBuffer()
        {
            EventManager.SubscribeEvent(LocalizedStrings.cwo(28437), new Action(OnResetRequested));
            EventManager.SubscribeEvent(LocalizedStrings.cwo(28426), new Action<SkillInfo, SkillInfo>(ReplaceSkill));
        }

        public void Invoke()
        {
            uint stateId = 0;
            string stateText = null;
            int stateValue = 0;
            SkillInfo activeSkill = null;

            IsRunning = IntDecoder.cwu(0) != 0;
            if (isRefreshing)
                return;

            // Each guard below ends the pass without touching any retry state: a config switch, a
            // missing party or member list, and three Holder checks.
            if (!PlayerConfig.Get<bool>(LocalizedStrings.cwo(29018), IntDecoder.cwu(2) != 0))
                return;

            if (adn.ezw() == null || adn.ezw().Members == null || Holder097.fqf(Game.Player))
                return;

            if (Holder098.fqh(ref stateId, ref stateText, ref stateValue))
                return;

            if (Holder099.fqj())
                return;

            string groupName = PlayerConfig.Get<string>(LocalizedStrings.cwo(28968), LocalizedStrings.cwo(28939));
            // ToList takes a snapshot, so the loops below iterate a fixed copy even if the party
            // collection changes during the pass.
            List<PartyMember> partyMembers = adn.ezw().Members?.ToList();
            if (partyMembers == null)
                return;

            List<BuffingPartyMember> buffingMembers = configuredMembers;
            if (buffingMembers == null)
                return;

            // The player's own buffs come first. When CastOwnBuffs reports true, the pass ends
            // before any recovery or member buffing.
            if (CastOwnBuffs(groupName, buffingMembers))
                return;

            // Recovery casts on hurt members come before regular member buffs. A true result here
            // also ends the pass.
            if (TryRecover(partyMembers))
                return;

            // Keeps only party members whose name, compared without case, appears in the
            // configuration under the current group, also compared without case. Configured names
            // not in the party are never visited, and the order follows the party list.
            foreach (PartyMember member in partyMembers.Where(p => buffingMembers.Any(b => string.Equals(b.Group, groupName, StringComparison.OrdinalIgnoreCase) && string.Equals(b.Name, p.Name, StringComparison.OrdinalIgnoreCase))))
            {
                // The player is handled by CastOwnBuffs. This comparison is ordinal and
                // case-sensitive, unlike the group and name matching above.
                if (string.Equals(member.Name, Game.Player.Name))
                    continue;

                // A member who cannot be found as a spawned player gets a reach entry written and
                // is skipped for this pass.
                SpawnedPlayer spawned = Holder106.fqx(member);
                if (spawned == null)
                {
                    outOfReach[member.Name] = IntDecoder.cwu(2) != 0;
                    continue;
                }

                Position position = spawned.Position;
                float distance = (float)position.DistanceTo(Game.Player.Position);
                // Compares the distance against a decoded threshold. This threshold is separate
                // from the follow range checked by IsWithinRange.
                bool isOutOfReach = distance > IntDecoder.cww(2);
                outOfReach.TryGetValue(member.Name, out bool wasOutOfReach);
                outOfReach[member.Name] = isOutOfReach;

                // On the pass where a member goes from out of reach to within reach, all of that
                // member's backoff is cleared. Buffing then starts at once instead of waiting out
                // delays built up while the member was away.
                if (wasOutOfReach && !isOutOfReach)
                {
                    ClearAttempts(member.Name);
                    Log.Debug(LogCategory.Party, $"{LocalizedStrings.cwo(28926)}{member.Name}{LocalizedStrings.cwo(29390)}{distance.ToString(LocalizedStrings.cwo(28915))}{LocalizedStrings.cwo(29420)}");
                }

                if (!IsWithinRange(member.Name, distance))
                    continue;

                BuffingPartyMember settings = buffingMembers.Find(b => string.Equals(b.Group, groupName, StringComparison.OrdinalIgnoreCase) && string.Equals(b.Name, member.Name, StringComparison.OrdinalIgnoreCase));
                // Skips members with no settings or an empty buff list, and members whose life
                // state equals a decoded value.
                if (settings == null || settings.Buffs.Count == 0 || (int)spawned.State.LifeState == IntDecoder.cwu(1))
                    continue;

                foreach (uint skillId in settings.Buffs)
                {
                    SkillInfo skill = Game.Player.Skills.GetSkillById(skillId);
                    // HasCooldown is checked first, so IsBuffSkill and its caching and logging run
                    // only for skills that are off cooldown.
                    if (skill == null || skill.HasCooldown || !IsBuffSkill(skill) || skill.IsPassive)
                        continue;

                    // When Holder084.fpf reports true for the target's state, the key's count and
                    // tick are dropped. A later cast of this skill then starts with no backoff.
                    if (Holder084.fpf(spawned.State, skill, ref activeSkill))
                    {
                        attemptCounts.Remove(MakeKey(member.Name, skill.Id));
                        lastAttemptTicks.Remove(MakeKey(member.Name, skill.Id));
                        continue;
                    }

                    float range = GetSkillRange(skill);
                    if (distance > range)
                    {
                        // Target is beyond the skill's range. Holder123.fsf is given the member's
                        // position, the follow range, and a stop distance of the skill range minus
                        // a margin, never below a floor. If it starts moving, the pass ends.
                        // Otherwise the next skill is tried.
                        if (Holder123.fsf(Game.Player, spawned.Position, string.Concat(LocalizedStrings.cwo(30201), member.Name), GetFollowRange(), Math.Max(IntDecoder.cww(3), range - IntDecoder.cww(4))))
                        {
                            IsRunning = IntDecoder.cwu(2) != 0;
                            Log.Notify(LogCategory.Party, string.Concat(LocalizedStrings.cwo(30167), member.Name));
                            return;
                        }
                        continue;
                    }

                    string key = MakeKey(member.Name, skill.Id);
                    RefSkill refSkill = skill.Record;
                    string skillName = refSkill == null ? null : refSkill.GetRealName();
                    // The announcement is built up front but only logged if the cast is issued.
                    // Any true result from TryCast ends the pass.
                    if (TryCast(skill, spawned.UniqueId, key, string.Concat(LocalizedStrings.cwo(30096), skillName, LocalizedStrings.cwo(30065), member.Name), member.Name))
                        return;
                }
            }
        }

        /// <summary>
        /// Casts one skill on a target while keeping per-key backoff. It returns false without
        /// acting while the key's wait since its last attempt has not elapsed. In every other case
        /// it returns the decoded flag that callers treat as "stop this pass". The wait grows once
        /// the attempt count reaches a decoded threshold.
        /// </summary>
        private bool TryCast(SkillInfo skill, uint targetId, string key, string announcement, string targetName)
        {
            attemptCounts.TryGetValue(key, out int attemptCount);
            // The interval is chosen by the count alone. For example, once a key has been tried up
            // to the threshold, every later attempt uses the longer interval until the key is
            // cleared.
            int cooldown = attemptCount >= IntDecoder.cwu(12) ? IntDecoder.cwu(76) : IntDecoder.cwu(75);

            // A key with no recorded tick has no wait at all.
            if (lastAttemptTicks.TryGetValue(key, out int lastTick) && Environment.TickCount - lastTick < cooldown)
                return IntDecoder.cwu(0) != 0;

            IsRunning = IntDecoder.cwu(2) != 0;
            // A refusal from CanCast, or a Blocked preparation state, records nothing, so the next
            // pass retries the same key immediately.
            if (!CanCast())
                return IntDecoder.cwu(2) != 0;

            string reason = null;
            var state = Holder128.fsp(skill, ref reason);
            if (state == BuffWeaponPreparationState.Blocked)
                return IntDecoder.cwu(2) != 0;

            // RedHold is recorded as a failure, which advances the count and starts the backoff
            // interval.
            if (state == BuffWeaponPreparationState.RedHold)
            {
                RecordFailure(key, attemptCount, skill, targetName, reason);
                return IntDecoder.cwu(2) != 0;
            }

            string error = null;
            if (!Holder130.fst(skill, targetId, IntDecoder.cwu(0) != 0, IntDecoder.cwu(0) != 0, ref error))
            {
                // A failed cast with an empty error is only logged. No attempt is recorded, so no
                // backoff is added. A non-empty error goes to RecordFailure.
                if (string.IsNullOrEmpty(error))
                {
                    RefSkill refSkill = skill.Record;
                    string skillName = refSkill == null ? null : refSkill.GetRealName();
                    Log.Debug(LogCategory.Party, $"{LocalizedStrings.cwo(30968)}{skillName}{LocalizedStrings.cwo(31447)}{targetName}{LocalizedStrings.cwo(31450)}{error}");
                    return IntDecoder.cwu(2) != 0;
                }
                RecordFailure(key, attemptCount, skill, targetName, error);
                return IntDecoder.cwu(2) != 0;
            }

            // After a cast is issued, the tick is stored and the count advances by the same step
            // RecordFailure uses. Repeated casts on a target whose buff is never detected
            // therefore slow down over time.
            lastAttemptTicks[key] = Environment.TickCount;
            attemptCounts[key] = attemptCount + IntDecoder.cwu(2);
            Log.Notify(LogCategory.Party, announcement);
            // ResetState makes this same call on the player.
            Holder133.fsz(Game.Player);

            // The extra debug line is written only when the new count equals the threshold
            // exactly, so it appears once per streak until the key is cleared.
            if (attemptCount + IntDecoder.cwu(2) != IntDecoder.cwu(12))
                return IntDecoder.cwu(2) != 0;

            RefSkill castSkill = skill.Record;
            string castName = castSkill == null ? null : castSkill.GetRealName();
            Log.Debug(LogCategory.Party, $"{LocalizedStrings.cwo(31395)}{castName}{LocalizedStrings.cwo(31447)}{targetName}{LocalizedStrings.cwo(31304)}{LocalizedStrings.cwo(622)}{attemptCount + IntDecoder.cwu(2)}{LocalizedStrings.cwo(599)}{IntDecoder.cwu(77)}{LocalizedStrings.cwo(582)}");
            return IntDecoder.cwu(2) != 0;
        }

        /// <summary>
        /// Hard blocks come first: Holder134.ftb, a pet transfer, the game not ready, or an
        /// interaction in progress. Out of combat, both timers are zeroed and casting is allowed.
        /// In combat, the answer depends on how long the player has been busy or idle, measured
        /// with busySince and idleSince.
        /// </summary>
        private bool CanCast()
        {
            if (Holder134.ftb() ||
                SkillManager.PetTransferInProgress ||
                !Game.Ready ||
                Game.IsInteracting)
            {
                return IntDecoder.cwu(0) != 0;
            }

            if (!Game.Player.InCombat)
            {
                idleSince = IntDecoder.cwu(0);
                busySince = IntDecoder.cwu(0);
                return IntDecoder.cwu(2) != 0;
            }

            int now = Environment.TickCount;
            if (Holder137.fth())
            {
                idleSince = IntDecoder.cwu(0);
                int targetId = Holder138.ftj();
                // A new non-zero target restarts the busy timer, calls Holder139.ftl and refuses
                // this pass.
                if (targetId != 0 && targetId != lastTargetId)
                {
                    lastTargetId = targetId;
                    busySince = now;
                    Holder139.ftl();
                    Log.Debug(LogCategory.Party, LocalizedStrings.cwo(1409));
                    return IntDecoder.cwu(0) != 0;
                }

                if (busySince == 0)
                    busySince = now;
                // Otherwise the result compares the elapsed busy time with a decoded interval.
                return (now - busySince < IntDecoder.cwu(5) ? 1 : 0) == IntDecoder.cwu(0);
            }

            busySince = IntDecoder.cwu(0);
            if (idleSince == 0)
                idleSince = now;

            // Both conditions must hold. Holder139.ftl then runs at most once per interval,
            // however long the idle stretch lasts.
            if (now - idleSince >= IntDecoder.cwu(16) && now - lastRestartTick >= IntDecoder.cwu(16))
            {
                lastRestartTick = now;
                Holder139.ftl();
                Log.Debug(LogCategory.Party, LocalizedStrings.cwo(1575));
            }

            return IntDecoder.cwu(0) != 0;
        }

        /// <summary>
        /// Stores the tick and the advanced count under the key, exactly as a successful cast does,
        /// so failures and successes share one backoff count.
        /// </summary>
        private void RecordFailure(string key, int attemptCount, SkillInfo skill, string targetName, string reason)
        {
            int attempt = attemptCount + IntDecoder.cwu(2);
            lastAttemptTicks[key] = Environment.TickCount;
            attemptCounts[key] = attempt;
            RefSkill refSkill = skill.Record;
            string skillName = refSkill == null ? null : refSkill.GetRealName();
            Log.Debug(LogCategory.Party, $"{LocalizedStrings.cwo(2944)}{skillName}{LocalizedStrings.cwo(2861)}{targetName}{LocalizedStrings.cwo(2877)}{reason}{LocalizedStrings.cwo(2864)}{LocalizedStrings.cwo(2894)}{attempt}");
        }

        /// <summary>
        /// Compares the name against four fixed strings using a decoded StringComparison value.
        /// </summary>
        private static bool MatchesStatusName(string name)
        {
            return string.Equals(name, LocalizedStrings.cwo(2785), (StringComparison)IntDecoder.cwu(11)) ||
                   string.Equals(name, LocalizedStrings.cwo(2736), (StringComparison)IntDecoder.cwu(11)) ||
                   string.Equals(name, LocalizedStrings.cwo(2732), (StringComparison)IntDecoder.cwu(11)) ||
                   string.Equals(name, LocalizedStrings.cwo(2695), (StringComparison)IntDecoder.cwu(11));
        }

        /// <summary>
        /// Splits the member setting on a decoded separator character and parses each entry. An
        /// entry that throws is logged and skipped, so one bad entry does not discard the others.
        /// configuredMembers is replaced only after the loop, and the finally block clears
        /// isRefreshing even if something throws.
        /// </summary>
        public void Refresh()
        {
            isRefreshing = IntDecoder.cwu(2) != 0;
            try
            {
                List<BuffingPartyMember> members = new List<BuffingPartyMember>();
                string[] entries = PlayerConfig.Get<string>(LocalizedStrings.cwo(2655), string.Empty).Split(new[] { (char)IntDecoder.cwu(78) }, (StringSplitOptions)IntDecoder.cwu(2));
                for (int counter = IntDecoder.cwu(0); counter < entries.Length; counter += IntDecoder.cwu(2))
                {
                    string entry = entries[counter];
                    try
                    {
                        members.Add(new BuffingPartyMember(entry));
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(LogCategory.Party, string.Concat(LocalizedStrings.cwo(2606), entry, LocalizedStrings.cwo(3571), ex.ToStringShortAndInner()));
                    }
                }

                configuredMembers = members;
                ResetRoutine();
            }
            finally
            {
                isRefreshing = IntDecoder.cwu(0) != 0;
            }
        }

        public void Stop()
        {
            ResetRoutine();
        }

        /// <summary>
        /// Clears every timer, retry dictionary, cache and log-once set, and also the shared skill
        /// cooldowns. After this, every member and skill starts with no backoff.
        /// </summary>
        private void ResetState()
        {
            IsRunning = IntDecoder.cwu(0) != 0;
            idleSince = IntDecoder.cwu(0);
            busySince = IntDecoder.cwu(0);
            lastRestartTick = IntDecoder.cwu(0);
            lastTargetId = IntDecoder.cwu(0);
            lastAttemptTicks.Clear();
            attemptCounts.Clear();
            outOfReach.Clear();
            outOfRangeNames.Clear();
            lastHealTicks.Clear();
            buffCheckCache.Clear();
            reportedSkips.Clear();
            SkillInfo.ClearSharedCooldowns();
            Holder133.fsz(Game.Player);
        }

        /// <summary>
        /// Removes both tick and count entries whose key starts with the name plus the MakeKey
        /// separator, using an ordinal comparison. The ToList snapshot is needed because removing
        /// from a Dictionary while enumerating its Keys throws InvalidOperationException.
        /// </summary>
        private void ClearAttempts(string name)
        {
            foreach (string key in lastAttemptTicks.Keys.Where(k => k.StartsWith(string.Concat(name, LocalizedStrings.cwo(24514)), StringComparison.Ordinal)).ToList())
            {
                lastAttemptTicks.Remove(key);
                attemptCounts.Remove(key);
            }
        }

        private void OnResetRequested()
        {
            ResetRoutine();
        }

        /// <summary>
        /// Reads the follow-range setting with a decoded default and passes it, with two decoded
        /// values, to qm.dzw.
        /// </summary>
        private static float GetFollowRange()
        {
            return qm.dzw(PlayerConfig.Get<int>(LocalizedStrings.cwo(3521), IntDecoder.cwu(45)), IntDecoder.cwu(2), IntDecoder.cwu(6));
        }

        /// <summary>
        /// Returns whether the distance is within follow range. The first time a name is found
        /// beyond it, one debug line is written, and the name is removed again once the member is
        /// back in range.
        /// </summary>
        private bool IsWithinRange(string name, float distance)
        {
            float range = GetFollowRange();
            if (distance > range)
            {
                if (outOfRangeNames.Add(name))
                {
                    Log.Debug(LogCategory.Party, $"{LocalizedStrings.cwo(3449)}{name}{LocalizedStrings.cwo(3452)}{distance.ToString(LocalizedStrings.cwo(3484))}{LocalizedStrings.cwo(3415)}{range.ToString(LocalizedStrings.cwo(3484))}");
                }
                return IntDecoder.cwu(0) != 0;
            }

            outOfRangeNames.Remove(name);
            return IntDecoder.cwu(2) != 0;
        }

        /// <summary>
        /// Divides the record's Action_Range by a decoded scale. A missing record, or a
        /// non-positive result, falls back to a decoded default. Any other range is passed with two
        /// decoded bounds to Holder161.fvd.
        /// </summary>
        private static float GetSkillRange(SkillInfo skill)
        {
            RefSkill refSkill = skill.Record;
            float? scaled = refSkill?.Action_Range / IntDecoder.cww(5);
            float range = scaled.GetValueOrDefault(IntDecoder.cww(2));
            if (range <= IntDecoder.cww(0))
                return IntDecoder.cww(2);
            return Holder161.fvd(range, IntDecoder.cww(6), IntDecoder.cww(2));
        }

        /// <summary>
        /// Works like the member loop but targets the player with a decoded id and never moves. It
        /// runs only when the player's life state equals a decoded value and a configured entry
        /// exists for the player's name under the current group.
        /// </summary>
        private bool CastOwnBuffs(string groupName, List<BuffingPartyMember> members)
        {
            SkillInfo activeSkill = null;
            if ((int)Game.Player.State.LifeState != IntDecoder.cwu(2))
                return IntDecoder.cwu(0) != 0;

            BuffingPartyMember own = members.Find(b => string.Equals(b.Group, groupName, StringComparison.OrdinalIgnoreCase) &&
                                                      string.Equals(b.Name, Game.Player.Name, StringComparison.OrdinalIgnoreCase));
            if (own == null || own.Buffs.Count == 0)
                return IntDecoder.cwu(0) != 0;

            foreach (uint skillId in own.Buffs)
            {
                SkillInfo skill = Game.Player.Skills.GetSkillById(skillId);
                if (skill == null || skill.HasCooldown || !IsBuffSkill(skill) || skill.IsPassive)
                    continue;

                // When the skill's state is already detected on the player, the player's retry
                // state for it is cleared and the next skill is tried.
                if (Holder084.fpf(Game.Player.State, skill, ref activeSkill))
                {
                    string resetKey = MakeKey(Game.Player.Name, skill.Id);
                    attemptCounts.Remove(resetKey);
                    lastAttemptTicks.Remove(resetKey);
                    continue;
                }

                string key = MakeKey(Game.Player.Name, skill.Id);
                RefSkill refSkill = skill.Record;
                string skillName = refSkill == null ? null : refSkill.GetRealName();
                if (TryCast(skill, (uint)IntDecoder.cwu(0), key, string.Concat(LocalizedStrings.cwo(3253), skillName, LocalizedStrings.cwo(3217)), Game.Player.Name))
                    return IntDecoder.cwu(2) != 0;
            }

            return IntDecoder.cwu(0) != 0;
        }

        /// <summary>
        /// Rewrites every occurrence of the old skill id in every member's buff list and logs each
        /// change. The configuration is saved once at the end, and only if at least one id changed.
        /// A null argument, or no configuration loaded yet, does nothing.
        /// </summary>
        private void ReplaceSkill(SkillInfo oldSkill, SkillInfo newSkill)
        {
            if (oldSkill == null || newSkill == null || configuredMembers == null)
                return;

            bool changed = IntDecoder.cwu(0) != 0;
            foreach (BuffingPartyMember member in configuredMembers)
            {
                for (int counter = IntDecoder.cwu(0); counter < member.Buffs.Count; counter += IntDecoder.cwu(2))
                {
                    if (member.Buffs[counter] == oldSkill.Id)
                    {
                        member.Buffs[counter] = newSkill.Id;
                        RefSkill oldRef = oldSkill.Record;
                        string oldName = (oldRef == null ? null : oldRef.GetRealName()) ?? LocalizedStrings.cwo(4093);
                        RefSkill newRef = newSkill.Record;
                        string newName = (newRef == null ? null : newRef.GetRealName()) ?? LocalizedStrings.cwo(4093);
                        Log.Write((LogCategory)IntDecoder.cwu(56), $"{LocalizedStrings.cwo(4067)}{member.Name}{LocalizedStrings.cwo(4033)}{oldName}{LocalizedStrings.cwo(4030)}{newName}");
                        changed = IntDecoder.cwu(2) != 0;
                    }
                }
            }

            if (changed)
                SaveRoutine();
        }

        /// <summary>
        /// Concatenates each member's Serialize output without adding a separator of its own, then
        /// writes the result to player config.
        /// </summary>
        private void SaveMembers()
        {
            string text = "";
            foreach (BuffingPartyMember member in configuredMembers)
                text = string.Concat(text, member.Serialize());

            PlayerConfig.Set<string>(LocalizedStrings.cwo(3881), text);
        }

        private static bool CheckCondition()
        {
            return Holder177.fwj();
        }

        /// <summary>
        /// Optional recovery: if enabled, it looks for party members whose health share is below a
        /// configured threshold and casts the primary or secondary configured skill on them. At
        /// most one member is acted on per pass. A per-member tick in lastHealTicks throttles
        /// repeat attempts, and it returns false only when nothing was started or attempted.
        /// </summary>
        private bool TryRecover(List<PartyMember> members)
        {
            if (!PlayerConfig.Get<bool>(LocalizedStrings.cwo(3793), IntDecoder.cwu(0) != 0))
                return IntDecoder.cwu(0) != 0;

            int threshold = PlayerConfig.Get<int>(LocalizedStrings.cwo(3750), IntDecoder.cwu(70));
            uint primaryId = PlayerConfig.Get<uint>(LocalizedStrings.cwo(3719), (uint)IntDecoder.cwu(0));
            uint secondaryId = PlayerConfig.Get<uint>(LocalizedStrings.cwo(3681), (uint)IntDecoder.cwu(0));

            // When both skill ids are zero, nothing is configured, so recovery is skipped.
            if (primaryId == 0u && secondaryId == 0u)
                return IntDecoder.cwu(0) != 0;

            if ((int)Game.Player.State.LifeState != IntDecoder.cwu(2))
                return IntDecoder.cwu(0) != 0;

            SkillInfo primary = primaryId != 0u ? Game.Player.Skills.GetSkillById(primaryId) : null;
            SkillInfo secondary = secondaryId != 0u ? Game.Player.Skills.GetSkillById(secondaryId) : null;

            foreach (PartyMember member in members)
            {
                if (string.Equals(member.Name, Game.Player.Name))
                    continue;

                // Health is taken from a decoded bit mask of HealthMana multiplied by a decoded
                // factor. A result of zero is skipped, as is any value at or above the threshold.
                int hpPercent = (member.HealthMana & IntDecoder.cwu(77)) * IntDecoder.cwu(56);
                if (hpPercent == 0 || hpPercent >= threshold)
                    continue;

                SpawnedPlayer spawned = Holder106.fqx(member);
                if (spawned == null || (int)spawned.State.LifeState == IntDecoder.cwu(1))
                    continue;

                // Members acted on within a decoded interval are skipped, and the next member is
                // checked instead.
                if (lastHealTicks.TryGetValue(member.Name, out int lastTick) &&
                    Environment.TickCount - lastTick < IntDecoder.cwu(7))
                    continue;

                // The primary skill is preferred. The secondary is used only when the primary is
                // missing or on cooldown, and if neither is usable this member is skipped.
                SkillInfo skill = primary != null && !primary.HasCooldown
                    ? primary
                    : secondary != null && !secondary.HasCooldown
                        ? secondary
                        : null;

                if (skill == null || !IsBuffSkill(skill))
                    continue;

                Position targetPosition = spawned.Position;
                float distance = (float)targetPosition.DistanceTo(Game.Player.Position);
                // Shares outOfRangeNames with the buffing loop, so a member already logged as out
                // of range there is not logged again here.
                if (!IsWithinRange(member.Name, distance))
                    continue;

                float range = GetSkillRange(skill);
                if (distance > range)
                {
                    // If the move does not start, the next hurt member is tried instead of ending
                    // the pass.
                    if (!Holder123.fsf(Game.Player, spawned.Position, string.Concat(LocalizedStrings.cwo(3661), member.Name), GetFollowRange(), Math.Max(IntDecoder.cww(3), range - IntDecoder.cww(4))))
                        continue;

                    IsRunning = IntDecoder.cwu(2) != 0;
                    return IntDecoder.cwu(2) != 0;
                }

                IsRunning = IntDecoder.cwu(2) != 0;
                if (!CanCast())
                    return IntDecoder.cwu(2) != 0;

                string reason = null;
                var state = Holder128.fsp(skill, ref reason);
                if (state == BuffWeaponPreparationState.Blocked)
                    return IntDecoder.cwu(2) != 0;

                // RedHold sets the member's throttle tick and ends the pass, so the same member is
                // not retried until the interval passes.
                if (state == BuffWeaponPreparationState.RedHold)
                {
                    lastHealTicks[member.Name] = Environment.TickCount;
                    RefSkill heldSkill = skill.Record;
                    string heldName = heldSkill == null ? null : heldSkill.GetRealName();
                    Log.Debug(LogCategory.Party, string.Concat(LocalizedStrings.cwo(3659), heldName, LocalizedStrings.cwo(3646), reason));
                    return IntDecoder.cwu(2) != 0;
                }

                string error = null;
                if (!Holder130.fst(skill, spawned.UniqueId, IntDecoder.cwu(0) != 0, IntDecoder.cwu(0) != 0, ref error))
                {
                    // Only a failure with a non-empty error sets the throttle tick. A failure with
                    // an empty error lets the next pass try this member again at once.
                    if (!string.IsNullOrEmpty(error))
                        lastHealTicks[member.Name] = Environment.TickCount;

                    RefSkill failedSkill = skill.Record;
                    string failedName = failedSkill == null ? null : failedSkill.GetRealName();
                    Log.Debug(LogCategory.Party, $"{LocalizedStrings.cwo(3659)}{failedName}{LocalizedStrings.cwo(3630)}{member.Name}{LocalizedStrings.cwo(3646)}{error}");
                    return IntDecoder.cwu(2) != 0;
                }

                // A successful cast sets the throttle tick before the health value is announced.
                lastHealTicks[member.Name] = Environment.TickCount;
                Log.Notify(LogCategory.Party, $"{LocalizedStrings.cwo(3605)}{member.Name}{LocalizedStrings.cwo(3610)}{hpPercent}{LocalizedStrings.cwo(3612)}");
                return IntDecoder.cwu(2) != 0;
            }

            return IntDecoder.cwu(0) != 0;
        }
    }
}
