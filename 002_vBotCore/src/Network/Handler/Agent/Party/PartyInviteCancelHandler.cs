/*
 * Clears the pending Game.AcceptanceRequest only when SharedSlot159.vir(Game.Party) returns true.
 * The dismissal event is raised in every case.
 */
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyInviteCancelHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(285);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        if (SharedSlot159.vir(Game.Party))
        {
            Game.AcceptanceRequest = null;
        }
        EventManager.FireEvent("PartyUpdateGroupDismissed: test mode for updates.", Array.Empty<object>());
    }
}
