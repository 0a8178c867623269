/*
 * Tracks one skill's cooldown and buff timing for the bot, using the record the reference manager
 * returns for its Id. Cooldowns use a per-Id epoch kept in a static dictionary, so every instance
 * for the same skill sees the same cooldown. Buff timing uses per-instance ticks against a
 * duration parsed from the record's params. The cast layer stamps the cooldown epoch when it sends
 * a cast and moves or clears it again when the server answers. Casting itself is handed to
 * MA.SkillBot.Cast.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using vBot.Client;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Network.Core;
using vBot.Core.Network.Handler;
using vBot.Core.Network.Handler.Agent.Action;

namespace vBot.Core.Objects.Skill {
    public partial class SkillInfo
    {
        /// <summary>
        /// Buff duration in milliseconds, read once in the constructor, and zero when the marker is
        /// missing or the record's Basic_Activity is 0; compared with time since _lastCastTick.
        /// </summary>
        private readonly long _duration;

        /// <summary>
        /// Set only by MarkBuffApplied and cleared by Reset; zero means no applied buff is being
        /// tracked.
        /// </summary>
        private int _lastCastTick;
        private int _testTick;
        public bool Enabled;
        public uint Id;
        public bool IsBasicAttack;

        /// <summary>
        /// Keyed by skill Id; a missing entry reads as 0, the same as a reverted epoch.
        /// ClearSharedCooldowns wipes it for every skill at once.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, int> _cooldownTicksBySkillId = new();

        /// <summary>
        /// Cooldown epoch per skill ID, shared across all SkillInfo instances for the same skill.
        /// Prevents macros from creating separate SkillInfo instances per action thread,
        /// which would each have independent cooldown tracking.
        /// </summary>
        private int _cooldownTick
        {
            get => _cooldownTicksBySkillId.TryGetValue(Id, out var t) ? t : 0;
            set => _cooldownTicksBySkillId[Id] = value;
        }

        public static void ClearSharedCooldowns() => _cooldownTicksBySkillId.Clear();
        /// <summary>
        /// Chains to the enabled constructor, then registers this instance and its token with the
        /// cast layer.
        /// </summary>
        public SkillInfo(uint id, uint token) : this(id, true)
        {
            MA.SkillBot.Cast.Update(this, token);
        }

        public SkillInfo(uint id, bool enabled)
        {
            Id = id;
            RefSkill refSkill = Record;
            Enabled = enabled;

            if (refSkill != null && refSkill.Basic_Activity != 0)
            {
                int idxDuration = refSkill.Params.IndexOf("actCooldown.value:", StringComparison.Ordinal);
                // The 18 added to the index skips the marker text itself, so parsing starts at the
                // number that follows it.
                if (idxDuration != -1)
                    _duration = (uint)int.Parse(refSkill.Params.Substring(idxDuration + 18));
            }

        }

        public static SkillInfo CreateBasicAttack()
        {
            // Uses ushort.MaxValue as the Id. IsBasicAttack is set after construction, so the
            // constructor's record lookup still runs for that Id.
            var skill = new SkillInfo(ushort.MaxValue, true);
            skill.IsBasicAttack = true;
            return skill;
        }



        public RefSkill Record => Game.ReferenceManager.GetRefSkill(Id);

        public bool IsPassive
        {
            get
            {
                var skill = Record;
                if (IsBasicAttack || skill == null) return false;
                return skill.Basic_Activity == 1;
            }
        }

        public bool IsAttack
        {
            get
            {
                var skill = Record;
                if (IsBasicAttack || skill == null) return true;
                // A missing record counts as an attack. Otherwise the skill counts as an attack
                // only if its params carry the additional-damage entry.
                return skill.Params.Contains("HIT_ADDITIONAL_DAMAGE");
            }
        }

        public bool IsDot
        {
            get
            {
                var skill = Record;
                // A missing record counts as a DoT. Otherwise every check must pass: a non-null
                // code without "changeabstate", an overlap above 1, additional damage in params,
                // and an enemy monster or player target group.
                if (skill == null) return true;
                if (skill.Basic_Code == null || skill.Basic_Code.Contains("changeabstate") || skill.Action_Overlap <= 1)
                    return false;

                if (!skill.Params.Contains("HIT_ADDITIONAL_DAMAGE"))
                    return false;

                if (skill.TargetGroup_Enemy_M || skill.TargetGroup_Enemy_P)
                    return true;

                return false;
            }
        }

        public bool IsImbue
        {
            get
            {
                var skill = Record;
                if (!IsBasicAttack)
                {
                    if (skill != null && skill.Basic_Activity == 0) //buff
                        return skill.Params.Contains("HIT_ADDITIONAL_DAMAGE");
                    return false;
                }

                // The basic attack always counts as an imbue; other skills need Basic_Activity 0
                // and additional damage in params.
                return true;
            }
        }

        public bool HasCooldown
        {
            get
            {
                var skill = Record;
                if (!IsBasicAttack)
                {
                    if (skill == null) return true;
                    // With the epoch at 0 and a large TickCount, the elapsed time exceeds any
                    // cooldown, so a never-cast or reverted skill reads as ready. The basic attack
                    // and unknown records always report a cooldown.
                    return (Game.TickCount - _cooldownTick) < EffectiveCooldownMs(skill);
                }

                return true;
            }
        }

        public int CooldownRemaining
        {
            get
            {
                var skill = Record;
                if (!IsBasicAttack)
                {
                    if (skill == null)
                        return 0;
                    // Example: a cooldown of 1115 ms with 400 ms since the epoch gives 715; after
                    // 1115 ms it clamps to 0.
                    return Math.Max(0, EffectiveCooldownMs(skill) - (Game.TickCount - _cooldownTick));
                }

                return 0;
            }
        }

        private static int EffectiveCooldownMs(RefSkill record)
        {
            // Example: reuse 1000, preparing 200, casting 300, action 600 gives castTime 1100, so
            // the result is max(1000, 1100) + 15 = 1115 ms.
            int castTime = record.Action_PreparingTime + record.Action_CastingTime + record.Action_ActionDuration;
            return Math.Max(record.Action_ReuseDelay, castTime) + 15;
        }

        public bool CanNotBeCasted
        {
            get
            {
                // bad casting
                if (_lastCastTick == 0) return true;

                // The uint cast keeps the elapsed time non-negative when the int TickCount wraps
                // between the two reads. Returns true until _duration ms have passed since the
                // buff was applied.
                return (uint)(Game.TickCount - _lastCastTick) < _duration;
            }
        }

        /// <summary>
        /// is the skill actually buggard and the duration is higher than the actual cooldown duration
        /// </summary>
        [Obsolete]
        public bool Isbugged
        {
            get
            {
                // Compares elapsed time with _duration plus 130 ms; only after that window does
                // the result depend on _duration being above 1.
                if (_testTick == 0) return true;

                if ((uint)((Game.TickCount - _testTick)) > _duration + 130)
                {
                    return _duration > 1;
                }

                return true;
            }
        }

        public bool CanBeCasted
        {
            get
            {
                var skill = Record;
                // Returns false for the basic attack, any skill the cast layer treats as a buff, a
                // missing record, MP below the skill's cost, or a skill the cast layer flags as a
                // debuff.
                if (IsBasicAttack) return false;


                if (!MA.SkillBot.Cast.IsBuff(this))
                {
                    if (skill == null || MP.Current < skill.Consume_MP) return false;
                }
                else
                    return false;

                if (MA.SkillBot.Cast.IsDebuff(this))
                    return false;

                return true;
            }
        }

        public uint Token { get; set; }

        internal static SkillInfo FromPacket(Packet packet)
        {
            // C# evaluates arguments left to right, so the Id is read before the enabled flag,
            // matching the packet order.
            return new SkillInfo(packet.ReadUInt(), packet.ReadBool());
        }

        public void Update()
        {
            // Refreshes the skill in the cast layer first, then re-registers it with a zero token.
            MA.SkillBot.Cast.UpdateSkill(this);
            MA.SkillBot.Cast.Update(this, 0);
        }

        /// <summary>
        /// Optimistically marks the post-cast cooldown epoch the instant SendFor() accepts the cast,
        /// before the server responds. A duplicate SendFor() call in the same millisecond now sees
        /// this epoch and is correctly blocked, closing the race window between Network.Send()
        /// and the server's SkillSuccess / SkillError / SkillDelayed response.
        /// If the server rejects with ErrorReusedOutOfTime, call RevertPredictiveCooldown() to undo.
        /// </summary>
        public void MarkCooldownAccepted()
        {
            // _lastCastTick is NOT set here by design.
            _cooldownTick = Game.TickCount;
            var skill = Record;
            if (skill != null)
            {
                var cooldown = EffectiveCooldownMs(skill);
                
                BotCore.WriteLog($"[SKILL] Predictive cooldown: {Name(skill)} ID:{Id} " +
                    $"Reuse:{skill.Action_ReuseDelay}ms Casting:{skill.Action_CastingTime}ms " +
                    $"Preparing:{skill.Action_PreparingTime}ms Action:{skill.Action_ActionDuration}ms " +
                    $"Eff:{cooldown}ms LastCast:{_cooldownTick}");
            }
        }

        /// <summary>
        /// Marks a buff as applied only after the server/client state confirms it is active.
        /// Distinct from MarkCooldownAccepted, which predicts cooldown when the packet is sent.
        /// </summary>
        public void MarkBuffApplied(uint token = 0)
        {
            _lastCastTick = Game.TickCount;
            _testTick = Game.TickCount;

            if (token != 0)
                Token = token;

            var skill = Record;
            if (skill != null)
            {
                BotCore.WriteLog($"[SKILL] Buff applied: {Name(skill)} ID:{Id} Duration:{_duration}ms Token:{Token} Tick:{_lastCastTick}");
            }
        }
        public void MarkCastSent()
        {
            // Stamps the same shared epoch as MarkCooldownAccepted, so HasCooldown turns true for
            // every instance with this Id.
            _cooldownTick = Game.TickCount;

            var skill = Record;
            if (skill != null)
            {
                var cooldown = EffectiveCooldownMs(skill);
                BotCore.WriteLog($"[SKILL] Cast sent: {Name(skill)} ID:{Id} Cooldown:{cooldown}ms Tick:{_cooldownTick}");
            }
        }

        /// <summary>
        /// Reverts the optimistic cooldown epoch that was set in MarkCooldownAccepted().
        /// Call this when the server rejects a cast with ErrorReusedOutOfTime (0x10309).
        /// </summary>
        public void RevertPredictiveCooldown()
        {
            // Because the epoch is shared, this clears the cooldown for all instances of the
            // skill, not only this one.
            _cooldownTick = 0;
        }

        public void SetCoolDown(int milliseconds)
        {
            // Back-dates the epoch so the cooldown appears to have started that many ms ago.
            // Example: cooldown 1115 and milliseconds 300 leave 815 ms remaining.
            _cooldownTick = Game.TickCount - milliseconds;

            var skill = Record;
            var cooldown = skill != null ? EffectiveCooldownMs(skill) : 0;

            StringBuilder sb = new StringBuilder();
            sb.Append("[SKILL] Cooldown set: ");
            sb.Append(skill != null ? Name(skill) : null);
            sb.Append(" ID:");
            sb.Append(Id);
            sb.Append(" Cooldown:");
            sb.Append(cooldown);
            sb.Append("ms Remaining:");
            sb.Append(Math.Max(0, cooldown - milliseconds));
            sb.Append("ms ElapsedSinceCast:");
            sb.Append(milliseconds);
            sb.Append("ms LastCast:");
            sb.Append(_cooldownTick);
            
            BotCore.WriteLog(sb.ToString());
        }

        /// <summary>
        /// Called when the server explicitly rejected a local prediction as ReusedOutOfTime.
        /// Opens a short probe window so the next SendFor can go out; re-arms if it is rejected again.
        /// </summary>
        public void MarkServerRejectedCooldown(int probeWindowMs = 2000)
        {
            var skill = Record;
            if (IsBasicAttack || skill == null) return;

            var cooldown = EffectiveCooldownMs(skill);
            // Example: cooldown 5015 with the default 2000 gives recovery 2000 and elapsed 3015,
            // so the skill becomes ready in 2000 ms. With cooldown 1115, recovery is 1115 and
            // elapsed is 0, so the full cooldown applies.
            var recovery = Math.Min(cooldown, probeWindowMs);
            var elapsed = Math.Max(0, cooldown - recovery);
            _cooldownTick = Game.TickCount - elapsed;

            StringBuilder sb = new StringBuilder();
            sb.Append("[SKILL] Server rejected (ReusedOutOfTime): ");
            sb.Append(Name(skill));
            sb.Append(" ID:");
            sb.Append(Id);
            sb.Append(" CooldownMs:");
            sb.Append(cooldown);
            sb.Append(" ElapsedSinceCast:");
            sb.Append(elapsed);
            sb.Append("ms Recovery:");
            sb.Append(recovery);
            sb.Append("ms ReadyAt:");
            sb.Append(_cooldownTick + cooldown);
            
            BotCore.WriteLog(sb.ToString());
        }

        public void Reset()
        {
            // Clears only the buff tracking and token; the shared cooldown epoch is left
            // unchanged.
            _lastCastTick = 0;
            _testTick = 0;

            Token = 0;
        }

        public bool IsLowLevel()
        {
            var skill = Record;
            // The basic attack and unknown records count as low level, and a missing mastery
            // counts as not low.
            if (IsBasicAttack || skill == null) return true;
            var mastery = Character.GetMastery(Character.Job, (uint)skill.ReqCommon_Mastery1);

            if (mastery == null) return false;

            // True when the required level is more than 24 below the mastery level. Example:
            // mastery 60 with requirement 35 gives 35 < 36, true; requirement 36 gives false.
            return skill.ReqCommon_MasteryLevel1 < mastery.Level - 24;
        }

        public void Cast(uint target = 0, bool buff = false, bool awaitResponse = true)
        {
            // Non-buffs go through the queued SendFor path. Buffs go through ExecuteFor, which
            // ignores awaitResponse.
            if (!buff)
                MA.SkillBot.Cast.SendFor(target, this, awaitResponse: awaitResponse, useQueue: true);
            else
                MA.SkillBot.Cast.ExecuteFor(target, this);
        }

        public void CastFast(uint target = 0)
        {
            // Skips waiting for a response and passes no queue flag.
            MA.SkillBot.Cast.SendFor(target, this, awaitResponse: false);
        }

        public void CastAt(Position target)
        {
            MA.SkillBot.Cast.SendAbilityFor(target, this);
        }

        public long Duration => _duration;

        public long TimeRemaining
        {
            get
            {
                if (_lastCastTick != 0 && _duration != 0)
                {                    
                    // Example: duration 30000 with 12000 ms since the buff was applied gives
                    // 18000; the result clamps to 0 once the duration has passed.
                    return Math.Max(0, _duration - (uint)(Game.TickCount - _lastCastTick));
                }

                return 0;
            }
        }

        public override string ToString()
        {
            // Interpolating a null record yields an empty string.
            return $"{Record}";
        }
    }
}
