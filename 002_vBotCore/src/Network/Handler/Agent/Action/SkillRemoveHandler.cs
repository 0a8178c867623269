/*
 * Processes a client-bound list of ended buff tokens. Each nonzero token is looked up first in the
 * player's active buffs, then in any spawned bionic holding it, and the matching skill id goes to
 * CancelSkill. CancelSkill acts only once the player has no active buff with that id and a nonzero
 * duration. It then cancels the matching owned skill, continuous buff and mech slots.
 */
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class SkillRemoveHandler : IPacketHandler
{
    public void Invoke(Packet packet)
    {
        // One count byte comes before that many 32-bit tokens, so a count of 0 reads nothing more.
        byte amount = packet.ReadUInt8();
        for (int i = 0; i < amount; i++)
        {
            uint targetToken = packet.ReadUInt32();

            // A zero token is still consumed from the packet but is skipped.
            if (targetToken == 0)
                continue;

            if (Core.Bot.Player.State.TryGetActiveBuff(targetToken, out var buff))
            {
                var refSkill = Game.ReferenceManager.GetRefSkill(buff);
                App.Core.Logger.Warning("The buff " + refSkill?.ServiceName + " has ended.");
                App.Core.Logger.Development("We've received the buff {0}.", buff);
                CancelSkill(buff.Id);
            }
            else
            {
                // The predicate finds the first bionic holding the token. The second lookup
                // fetches the buff itself, because the predicate throws it away.
                if (SpawnManager.TryGetEntity<SpawnedBionic>(x => x.State.TryGetActiveBuff(targetToken, out _), out var spawnedPet))
                    if (spawnedPet.State.TryGetActiveBuff(targetToken, out var skill))
                        CancelSkill(skill.Id);
            }
        }
    }

    private static void CancelSkill(uint skillId)
    {
        if (skillId == 0 || Core.Bot.Player is null)
            return;

        bool result;

        // The check runs under ActiveBuffsLock. If a buff with this id is still active with a
        // nonzero duration, nothing is cancelled.
        lock (Core.Bot.Player.State.ActiveBuffsLock)
            result = Core.Bot.Player.State.ActiveBuffs.Exists(x => x.Id == skillId && x.Duration != 0);

        if (result)
            return;

        var skill = Core.Bot.Character.GetOwnedSkill(skillId);
        if (skill != null)
            Core.Bot.Skill.Cancel(skill);

        var buffList = Core.Bot.Player.GetContinuousActiveBuffList();
        if (buffList != null)
        {
            var buff = buffList.Find(x => x.Id == skillId);
            if (buff != null)
                Core.Bot.Skill.Cancel(buff);
        }

        if (Core.Bot.Player.BionicMechTransform?.Id == skillId)
            Core.Bot.Skill.Cancel(Core.Bot.Player.BionicMechTransform);

        if (Core.Bot.Player.BionicMechRide?.Id == skillId)
            Core.Bot.Skill.Cancel(Core.Bot.Player.BionicMechRide);

        if (Core.Bot.Player.BionicMechRadar?.Id == skillId)
            Core.Bot.Skill.Cancel(Core.Bot.Player.BionicMechRadar);

        if (Core.Bot.Player.BionicMechSummon?.Id == skillId)
            Core.Bot.Skill.Cancel(Core.Bot.Player.BionicMechSummon);
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(366);
    public PacketDestination Destination => PacketDestination.Client;
}
