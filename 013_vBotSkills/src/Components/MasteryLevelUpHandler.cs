using vBot.Core.Objects.Skill;
using vBot.Core.Event;
using vBot.Core.Network;

namespace vBot.Skills.Components;

/// <summary>
/// The server's answer to a mastery level-up (0xB0A2: 1, mastery id, new level; else an error):
/// the character's mastery takes the new level, which the masteries tab shows.
/// </summary>
internal sealed class MasteryLevelUpHandler : IPacketHandler
{
    public ushort Opcode => 0xB0A2;

    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1 || Game.Player == null)
            return;

        uint id = packet.ReadUInt();
        byte level = packet.ReadByte();
        MasteryInfo mastery = Game.Player.Skills.GetMastery(id);
        if (mastery == null)
            Game.Player.Skills.Masteries.Add(mastery = new MasteryInfo { Id = id });
        mastery.Level = level;
        SkillAutomation.ApplyMasteryLevel(level);
        EventManager.FireEvent("OnUpdateMastery", id, level);
    }
}
