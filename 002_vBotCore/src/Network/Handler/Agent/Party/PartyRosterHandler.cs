/*
 * Rebuilds the party from a full roster. A new Party with an empty member list replaces Game.Party
 * before anything is read. The settings, a member count and each member record follow, and the
 * leader is then resolved from the leader ID read earlier.
 */
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyRosterHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(286);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        vBot.Core.Objects.Party.Party obj = new vBot.Core.Objects.Party.Party();
        obj.Members = new();
        // Because the replacement happens first, any earlier party state is gone even if parsing
        // stops partway.
        Game.Party = obj;
        // The first byte is skipped. When Game.ClientType exceeds 1, an extra uint is also
        // skipped so later reads stay aligned.
        packet.ReadByte();
        if ((byte)Game.ClientType > 1)
        {
            packet.ReadUInt();
        }
        uint num = packet.ReadUInt();
        Game.Party.Settings = (vBot.Core.Objects.Party.PartySettings)packet.ReadByte();
        // The count is one byte, so at most 255 members are read. A count of 0 leaves the list
        // empty.
        byte b = packet.ReadByte();
        for (int i = 0; i < b; i++)
        {
            Game.Party.Members.Add(vBot.Core.Objects.Party.PartyMember.FromPacket(packet));
        }
        // A leader ID that matches no parsed member sets LeaderId to 0.
        Game.Party.LeaderId = Game.Party.GetMemberById(num)?.MemberId ?? 0;
        EventManager.FireEvent("PartyUpdateGroupReAssigned: test mode for updates.", Array.Empty<object>());
    }
}
