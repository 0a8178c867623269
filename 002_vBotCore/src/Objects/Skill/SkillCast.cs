using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Objects.Skill;

/// <summary>Casting the player's skills: the cast packet, and which buffs run on the player.</summary>
internal static class MA
{
    internal static class SkillBot
    {
        internal static class Cast
        {
            /// <summary>The buff is running on the player.</summary>
            public static bool IsBuff(SkillInfo skill)
            {
                var state = Game.Player?.State;
                if (state == null) return false;
                lock (state.ActiveBuffsLock) return state.ActiveBuffs.Exists(b => b.Id == skill.Id);
            }

            /// <summary>A bad effect (stun, sleep, freeze ...) keeps the player from casting.</summary>
            public static bool IsDebuff(SkillInfo skill) => (Game.Player?.BadEffects ?? BadEffect.None) != BadEffect.None;

            /// <summary>A buff the server confirmed (token not 0) is added to the player's running buffs.</summary>
            public static void Update(SkillInfo skill, uint token)
            {
                var state = Game.Player?.State;
                if (state == null || token == 0) return;
                skill.MarkBuffApplied(token);
                lock (state.ActiveBuffsLock)
                    if (!state.ActiveBuffs.Contains(skill))
                        state.ActiveBuffs.Add(skill);
            }

            /// <summary>Puts the skill in the player's known skills in place of a lower level of it.</summary>
            public static void UpdateSkill(SkillInfo skill)
            {
                var known = Game.Player?.Skills.KnownSkills;
                if (known == null) return;
                known.RemoveAll(s => s.Id == skill.Id || (s.Record != null && skill.Record != null && s.Record.Basic_Group == skill.Record.Basic_Group));
                known.Add(skill);
            }

            /// <summary>Sends the cast (byte 1 action, byte 4 cast, uint skill id, byte target kind, uint target).</summary>
            public static void SendFor(uint target, SkillInfo skill, bool awaitResponse = true, bool useQueue = false) => ExecuteFor(target, skill);

            public static void ExecuteFor(uint target, SkillInfo skill)
            {
                var packet = new Packet(Opcodes.Action);
                packet.WriteByte(1);
                packet.WriteByte(4);
                packet.WriteUInt(skill.Id);
                packet.WriteByte((byte)(target == 0 ? 0 : 1));
                if (target != 0)
                    packet.WriteUInt(target);
                PacketManager.SendPacket(packet, PacketDestination.Server);
                skill.MarkCooldownAccepted();
            }

            /// <summary>Casts at a point: target kind 2, then the position.</summary>
            public static void SendAbilityFor(Position target, SkillInfo skill)
            {
                var packet = new Packet(Opcodes.Action);
                packet.WriteByte(1);
                packet.WriteByte(4);
                packet.WriteUInt(skill.Id);
                packet.WriteByte(2);
                packet.WriteUShort(target.Region.Id);
                packet.WriteSingle(target.X);
                packet.WriteSingle(target.Y);
                packet.WriteSingle(target.Z);
                PacketManager.SendPacket(packet, PacketDestination.Server);
                skill.MarkCooldownAccepted();
            }
        }
    }
}

/// <summary>The player's mana, as the skill checks read it.</summary>
internal static class MP
{
    public static int Current => Game.Player?.Mana ?? 0;
}

/// <summary>The player's job and masteries, as the skill checks read them.</summary>
internal static class Character
{
    public static JobType Job => Game.Player?.JobType ?? JobType.None;

    public static MasteryInfo GetMastery(JobType job, uint masteryId) => Game.Player?.Skills.GetMasteryInfoById(masteryId);
}
